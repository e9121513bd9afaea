public partial class ScoreUI
{
    public void FillScoresGlobal(string mode, GlobalScorePosition position, int page) { }
    public void ScoreboardLoadFail() { }
}
