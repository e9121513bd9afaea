public partial class ScoreUI
{
    void SetHighScores(HighScore[] scores, int highlight, int page, bool local) { }
}
