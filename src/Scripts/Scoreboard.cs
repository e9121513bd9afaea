using System.Collections;

public static class Scoreboard
{
    public static int PageSize = 10;

    public static IEnumerator PostScore(IScoreboardHandler handler, string mode, string id, HighScore score) { yield break; }
    public static IEnumerator ResetScores(string id) { yield break; }
}
