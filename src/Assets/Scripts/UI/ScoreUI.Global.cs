public partial class ScoreUI
{
    // Initial shows the page the score post answered, Home the page holding the player's best score,
    // Explicit the page given.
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
