/*
 * Tests the game's global leaderboard against a local ScoreboardServer, which the constructor
 * starts and Dispose stops; xUnit makes a new instance for each test, so each test has its own
 * server. Scores are seeded by posting JSON straight to the server. The game is then driven
 * through ScavengerTests.Shows with the server's address. Results are checked both in what the
 * game shows and in the server's "home" answer for the player's id.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

public class LeaderboardTests : IDisposable
{
    // The scoreboard's answer is in by the next frame.
    const string Answer = "wait 0.1";

    /// <summary>
    /// Answers the first-start name modal with the name Sam and sharing on; the Sam headings and
    /// the server's name checks below rely on this.
    /// </summary>
    static readonly string[] Name = { "set nameField Sam", "set nameShareToggle true", "click ButtonName" };

    // From the menu: the tutorial skipped starts an Endless game; two shots (seed 1) score, then three critters cross.
    static readonly string[] EndlessToGameOver = {
        "click ButtonPlay", "wait 1", "back", "click ButtonAccept", "wait 1",
        "wait 3", "hold 0.3", "wait 3", "hold 0.3", "wait 50", Answer,
    };

    /// <summary>
    /// One client for all tests; each request goes to the current test's server through
    /// _server.Url.
    /// </summary>
    static readonly HttpClient Http = new HttpClient();
    /// <summary>
    /// Built with the game's Scoreboard.PageSize; the scrolling test expects ranks 11 to 20 on one
    /// page.
    /// </summary>
    readonly ScoreboardServer _server = new ScoreboardServer(Scoreboard.PageSize);

    public LeaderboardTests() => _server.Start();

    public void Dispose() => _server.Stop();

    /// <summary>
    /// Builds the JSON by interpolation, so ids and names go in as they are; those used here are
    /// plain letters and digits. EnsureSuccessStatusCode makes a refused post fail the test at
    /// once.
    /// </summary>
    void Post(string mode, string id, string name, int score)
    {
        var body = $"{{\"id\":\"{id}\",\"name\":\"{name}\",\"score\":{score},\"time\":{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}}}";
        Http.PostAsync(_server.Url + "scores/" + mode, new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Returns the raw JSON text, which the tests search for the score and for the "self":true mark
    /// on the player's row.
    /// </summary>
    string Home(string mode, string id) => Http.GetStringAsync(_server.Url + "scores/" + mode + "?position=home&id=" + id).Result;

    // A data folder whose player has the id "lcl.me" (the local account's id is "lcl." and the folder's userid).
    static string PlayerMe()
    {
        var data = HostRun.NewDataFolder();
        File.WriteAllText(Path.Combine(data, "userid"), "me");
        return data;
    }

    [Fact]
    public void GameOverPostsTheScoreAndShowsTheGlobalTable()
    {
        // A rival at 1000 is expected to stay above what two shots can score, so the player's row
        // should come second.
        Post("endless", "rival", "Rival", 1000);
        var over = ScavengerTests.Shows(PlayerMe(), _server.Url, Name, EndlessToGameOver, new[] { "show" })[0];
        int score = ScavengerTests.Number(over, @"text OverScore: (\d+)");
        Assert.True(score > 0);
        Assert.Contains("text rowTitle: Global", over);
        Assert.Contains("text heading: Rival", over);
        Assert.Matches($@"text rank: 2\ntext heading: Sam · [\d-]+\ntext score: {score}\n", over);
        // The score shown on the game over screen must also be the one the server received for
        // lcl.me.
        Assert.Contains($"\"score\":{score},", Home("endless", "lcl.me"));
        Assert.Contains("\"name\":\"Sam\",\"self\":true", Home("endless", "lcl.me"));
    }

    [Fact]
    public void LeaderboardShowsEveryPlayerByModeAndScrolls()
    {
        // 25 Endless scores: 24 others and the player's at rank 15, so three pages with the player's on the second.
        for (int i = 1; i <= 24; i++) Post("endless", "p" + i, "P" + i.ToString("00"), i < 15 ? 1000 - i : 900 - i);
        // 950 falls between P14 at 1000 - 14 = 986 and P15 at 900 - 15 = 885, so the player is
        // rank 15.
        Post("endless", "lcl.me", "Sam", 950);
        // A Scavenger score, to check that modes are listed apart.
        Post("scavenger", "scav", "Scav", 77);
        // The first show is the player's page; down reaches the last page, two ups reach the
        // first, tertiary goes back to the player's page, and the mode switch loads the Scavenger
        // table.
        var s = ScavengerTests.Shows(PlayerMe(), _server.Url, Name, new[] {
            "click ButtonProgress", "click ButtonLeaderboard", Answer, "show",
            "click ButtonScrollGlobalDown", Answer, "show",
            "click ButtonScrollGlobalUp", Answer, "click ButtonScrollGlobalUp", Answer, "show",
            "tertiary", Answer, "show",
            "set mode Scavenger", Answer, "show" });

        Assert.Contains("text rowTitle: Global", s[0]);
        Assert.Contains("text rank: 11\ntext heading: P11", s[0]);
        Assert.Contains("text rank: 15\ntext heading: Sam", s[0]);
        Assert.Contains("text rank: 20\ntext heading: P19", s[0]);

        Assert.Contains("text rank: 25\ntext heading: P24", s[1]);
        Assert.DoesNotContain("text rank: 26", s[1]);
        Assert.Contains("button ButtonScrollGlobalDown (disabled)", s[1]);

        Assert.Contains("text rank: 1\ntext heading: P01", s[2]);
        Assert.Contains("text rank: 10\ntext heading: P10", s[2]);
        Assert.Contains("button ButtonScrollGlobalUp (disabled)", s[2]);

        Assert.Contains("text rank: 15\ntext heading: Sam", s[3]);

        Assert.Contains("text rank: 1\ntext heading: Scav", s[4]);
        Assert.DoesNotContain("heading: P", s[4]);
    }

    [Fact]
    public void TurningSharingOffOffersToRemoveThePlayersScores()
    {
        Post("endless", "lcl.me", "Sam", 50);
        Post("scavenger", "lcl.me", "Sam", 60);
        Post("endless", "other", "Other", 40);
        var data = PlayerMe();
        var keep = ScavengerTests.Shows(data, _server.Url, Name, new[] { "click ButtonSettings", "set shareScores false", "show", "click ButtonNoReset", Answer });
        Assert.Contains("button ButtonReset", keep[0]);
        Assert.Contains("button ButtonNoReset", keep[0]);
        Assert.Contains("\"self\":true", Home("endless", "lcl.me"));

        // The previous run left sharing off, so it is turned on and off again to bring back the
        // offer, which Reset now accepts.
        ScavengerTests.Shows(data, _server.Url, new[] { "click ButtonSettings", "set shareScores true", "set shareScores false", "click ButtonReset", Answer });
        Assert.DoesNotContain("\"self\":true", Home("endless", "lcl.me"));
        Assert.DoesNotContain("\"self\":true", Home("scavenger", "lcl.me"));
        Assert.Contains("\"name\":\"Other\"", Home("endless", "lcl.me"));
    }

    [Fact]
    public void UnreachableServerShowsFailureAndTheGameGoesOn()
    {
        // Port 1 on the loopback address gets no answer, so the table fails to load, both in the
        // menu and on game over; the game must still restart.
        var s = ScavengerTests.Shows(HostRun.NewDataFolder(), "http://127.0.0.1:1/", Name, new[] {
            "click ButtonProgress", "click ButtonLeaderboard", Answer, "show", "back" }, EndlessToGameOver, new[] { "show", "click ButtonRestart", "show" });
        Assert.Contains("text loadingFailed: The leaderboard couldn't be loaded", s[0]);
        Assert.Contains("text Title: Game Over", s[1]);
        Assert.Contains("text loadingFailed: The leaderboard couldn't be loaded", s[1]);
        Assert.Contains("text Lives: 3", s[2]);
    }
}
