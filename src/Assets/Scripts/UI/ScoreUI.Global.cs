public partial class ScoreUI
{
    // Initial shows the page the score post answered; Home with page 0 loads the page holding the
    // player's best score, Home with another page (scrolling) and Explicit load that page.
    public void FillScoresGlobal(string mode, GlobalScorePosition position, int page)
    {
        _globalMode = mode;
        loadingSpinner.SetActive(true);
        loadingFailed.SetActive(false);
        ClearScores();

        if (position == GlobalScorePosition.Initial) {
            if (_initialFailure) {
                ScoreboardLoadFail();
                return;
            }
            if (_coroutine != null) {
                // ScoreboardPostSuccess/Fail comes back here
                return;
            }
            if (_initialScores != null) {
                SetHighScores(_initialScores, -1, _initialPage, false);
                return;
            }
            // Nothing was posted: show the player's page
            position = GlobalScorePosition.Home;
        }
        else if (position == GlobalScorePosition.Home && page != 0) {
            position = GlobalScorePosition.Explicit;
        }

        if (_coroutine != null) {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(Scoreboard.LoadScores(this, mode, Platform.CurrentAccount().ID, position, page));
    }

    public void ScoreboardLoadFail()
    {
        ClearScores();
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(true);
    }
}
