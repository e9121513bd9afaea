public partial class ScoreUI
{
    /// <summary>
    /// Fills one row per entry, up to the row count. highlight is a row index (-1 for none), and
    /// page is zero-based.
    /// </summary>
    void SetHighScores(HighScore[] scores, int highlight, int page, bool local)
    {
        ClearScores();
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(false);
        rowTitle.text = local ? "Local" : "Global";

        int count = 0;
        for (int i = 0; i < _scoreRows.Length && i < scores.Length; i++) {
            var score = scores[i];
            // Entries with zero score and zero time count as empty and leave their row cleared;
            // row indices still follow entry indices.
            if (score.score == 0 && score.time == 0) {
                continue;
            }
            count++;

            var row = _scoreRows[i];
            // For example, page 2 with rowCount 10 and i = 3 gives rank 24.
            int rank = page * rowCount + i + 1;
            // In global lists the player's own entries are also marked through score.self.
            bool current = i == highlight || (!local && score.self);
            var color = current ? scoreCurrent : (rank == 1 ? scoreTop : scoreNormal);
            var style = current ? _boldStyle : _normalStyle;
            string name = local ? Platform.CurrentAccount().Name : score.name;

            if (current) {
                row.background.color = rowCurrent;
            }
            row.rank.text = rank.ToString();
            row.heading.text = string.Format("{0} · {1:yyyy-MM-dd}", name, Platform.ConvertTimestamp(score.time));
            row.score.text = score.score.ToString();
            row.rank.color = row.heading.color = row.score.color = color;
            row.rank.fontStyle = row.heading.fontStyle = row.score.fontStyle = style;
        }

        if (!local) {
            _globalPage = page;
            // A page with fewer than rowCount filled entries counts as the last one and disables
            // scrolling down; page 0 disables scrolling up.
            _globalLast = count < rowCount;
            for (int i = 0; i < scrollUp.Length; i++) {
                scrollUp[i].SetDisabled(page == 0);
            }
            for (int i = 0; i < scrollDown.Length; i++) {
                scrollDown[i].SetDisabled(_globalLast);
            }
            scrollFrame[_vertical ? 1 : 0].SetActive(true);
        }
    }
}
