/*
 * Checks that saved games, finished-game stats and settings survive a restart, and that the
 * weighted random draws follow their weights. Every persistence test first calls Restart to point
 * the game at a new, empty data folder. It writes through the singletons and then calls Restart
 * again with the same folder, so the next Instance access reads the files back. Tests that corrupt
 * or edit a file do so between those two calls.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RuleTests
{
    // As at the next start: the singletons forget what they hold and read the data folder again.
    static string Restart(string folder = null)
    {
        folder ??= HostRun.NewDataFolder();
        Application.persistentDataPath = folder;
        foreach (var type in new[] { typeof(SaveData), typeof(Stats), typeof(Settings) }) {
            // Clearing the private static _Instance field through reflection is what makes the
            // next Instance access build a new object instead of returning the cached one.
            type.GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        return folder;
    }

    [Fact]
    public void SavedGameReadsBackOnlyWhenValidAndUnchanged()
    {
        var folder = Restart();
        var save = SaveData.Instance;
        save.valid = true;
        save.world.score = 1234;
        save.world.lives = 2;
        save.world.money = 45;
        save.world.round = 3;
        save.critters.instances[0].type = CritterType.Squirrel;
        save.critters.instances[0].data.points = 2;
        save.critters.instances[0].data.position = new Vector3(1.5f, 0f, 0f);
        save.Save();

        Restart(folder);
        var read = SaveData.Instance;
        Assert.True(read.valid);
        Assert.Equal((1234, 2, 45, 3), (read.world.score, read.world.lives, read.world.money, read.world.round));
        Assert.Equal(CritterType.Squirrel, read.critters.instances[0].type);
        Assert.Equal(2, read.critters.instances[0].data.points);
        Assert.Equal(1.5f, read.critters.instances[0].data.position.x);
        Assert.Equal(CritterType.Invalid, read.critters.instances[1].type);

        // Swapping one digit inside the file must be caught: the game reads back as invalid, with
        // the score at 0 rather than 9234.
        var path = Path.Combine(folder, "save.json");
        Assert.Contains("1234", File.ReadAllText(path));
        File.WriteAllText(path, File.ReadAllText(path).Replace("1234", "9234"));
        Restart(folder);
        Assert.False(SaveData.Instance.valid);
        Assert.Equal(0, SaveData.Instance.world.score);

        // A truncated document must not throw; it loads as an invalid save.
        File.WriteAllText(path, "{\"valid\":tru");
        Restart(folder);
        Assert.False(SaveData.Instance.valid);

        // Where the decimal separator is a comma, numbers are still written and read with a dot.
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // The group separator is also set to a dot, so a writer that used this culture would turn
        // 1.5 into "1,5"; only invariant formatting reads back as 1.5 and 2.25.
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSeparator = ".";
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = culture;
        try {
            Restart(folder);
            SaveData.Instance.valid = true;
            SaveData.Instance.critters.instances[0].type = CritterType.Squirrel;
            SaveData.Instance.critters.instances[0].data.position = new Vector3(1.5f, 0f, 0f);
            SaveData.Instance.slingshot.instances[0].type = NutType.Acorn;
            SaveData.Instance.slingshot.instances[0].data.angular[0] = 2.25f;
            SaveData.Instance.Save();
            Restart(folder);
            Assert.True(SaveData.Instance.valid);
            Assert.Equal(1.5f, SaveData.Instance.critters.instances[0].data.position.x);
            Assert.Equal(2.25f, SaveData.Instance.slingshot.instances[0].data.angular[0]);
        }
        finally {
            // Restored in finally so a failed assert cannot leave the comma culture in place for
            // later tests.
            CultureInfo.CurrentCulture = before;
        }

        // A save written with valid false reads back as a blank game, and the score of 77 is not
        // kept.
        SaveData.Instance.valid = false;
        SaveData.Instance.world.score = 77;
        SaveData.Instance.Save();
        Restart(folder);
        Assert.False(SaveData.Instance.valid);
        Assert.Equal(0, SaveData.Instance.world.score);
    }

    [Fact]
    public void FinishedGamesRankAndAreKeptInTheStats()
    {
        var folder = Restart();
        // AddGame returns the rank the score took on the board, or -1 when it did not get on. Its
        // arguments after the score add up into nuts, hits and bounces, and the last one feeds
        // longest as a maximum.
        var stats = Stats.Instance;
        Assert.Equal(0, stats.AddGame("endless", new HighScore("Sam", 50), 10, 4, 2, 30));
        Assert.Equal(1, stats.AddGame("endless", new HighScore("Sam", 20), 5, 1, 3, 90));
        Assert.Equal(0, stats.AddGame("endless", new HighScore("Sam", 60), 1, 1, 0, 10));
        // Seven more scores, 103 to 109, fill the board to PageSize entries: 109 down to 103, then
        // 60, 50 and 20.
        for (int i = 3; i < Scoreboard.PageSize; i++) {
            stats.AddGame("endless", new HighScore("Sam", 100 + i), 0, 0, 0, 1);
        }
        // A score of 5 is below every entry on a full board, so it is rejected with -1.
        Assert.Equal(-1, stats.AddGame("endless", new HighScore("Sam", 5), 0, 0, 0, 1));
        // A score of 30 beats only 20, so it takes the last slot and pushes 20 off the board.
        Assert.Equal(Scoreboard.PageSize - 1, stats.AddGame("endless", new HighScore("Sam", 30), 0, 0, 0, 1));

        Restart(folder);
        var games = Stats.Instance.StatsForMode("endless");
        // Rejected games still count: 3 + 7 + 2 = 12 games, nuts 10 + 5 + 1 = 16, hits 4 + 1 + 1 =
        // 6, bounces 2 + 3 = 3, and longest is 90, the largest last argument.
        Assert.Equal((Scoreboard.PageSize + 2, 90, 16, 6, 3), (games.games, games.longest, games.nuts, games.hits, games.bounces));
        var scores = Stats.Instance.ScoresForMode("endless").scores.Select(s => s.score).ToArray();
        Assert.Equal(new[] { 109, 108, 107, 106, 105, 104, 103, 60, 50, 30 }, scores);
        Assert.Equal(0, Stats.Instance.StatsForMode("scavenger").games);

        // An older version's unprefixed files are read for the first mode only.
        folder = Restart();
        File.WriteAllText(Path.Combine(folder, "stats.json"), "{\"games\":4,\"longest\":61,\"nuts\":9,\"hits\":3,\"bounces\":1}");
        // The second argument decides whether the unprefixed stats.json is read for that mode.
        Stats.Instance.Load("endless", true);
        Stats.Instance.Load("scavenger", false);
        Assert.Equal(4, Stats.Instance.StatsForMode("endless").games);
        Assert.Equal(0, Stats.Instance.StatsForMode("scavenger").games);
    }

    [Fact]
    public void SettingsAreKeptForTheNextStart()
    {
        var folder = Restart();
        var settings = Settings.Instance;
        // These are the defaults of a new data folder.
        Assert.True(settings.ShowInfo);
        Assert.False(settings.TutorialSeen);
        settings.Sound = SoundLevel.Minimal;
        settings.SoundMusic = false;
        settings.Weather = false;
        settings.Theme = ThemeType.Japan;
        settings.RenderQuality = QualityLevel.Low;
        settings.TutorialSeen = true;
        settings.ShareScores = true;
        settings.ShareScoresConsent = true;
        settings.Save();
        // ClearInfo is called after Save, yet ShowInfo is false after the restart, so ClearInfo
        // must write the change itself.
        settings.ClearInfo();

        Restart(folder);
        settings = Settings.Instance;
        Assert.Equal((SoundLevel.Minimal, false, false, ThemeType.Japan, QualityLevel.Low), (settings.Sound, settings.SoundMusic, settings.Weather, settings.Theme, settings.RenderQuality));
        Assert.True(settings.TutorialSeen);
        Assert.True(settings.ShareScores);
        Assert.True(settings.ShareScoresConsent);
        Assert.False(settings.ShowInfo);

        // A corrupt settings file falls back to the defaults: full sound, music and weather on,
        // the Park theme, and the tutorial not yet seen.
        File.WriteAllText(Path.Combine(folder, "settings.json"), "{\"theme\":");
        Restart(folder);
        settings = Settings.Instance;
        Assert.Equal((SoundLevel.Full, true, true, ThemeType.Park, false), (settings.Sound, settings.SoundMusic, settings.Weather, settings.Theme, settings.TutorialSeen));
    }

    [Fact]
    public void QuasiRandomDrawsFollowTheWeightsWithoutStreaks()
    {
        // The generator draws from the shared Unity Random state, so seeding it makes the 3000
        // draws repeatable.
        Random.InitState(11);
        var random = new QuasiRandomInt(3, 0.2f);
        random.SetInitial(0, 2f);
        // Value 1 gets weight 0 and is never drawn. The expected 1900 to 2100 zeros, about two
        // thirds of 3000, fit weight 2 for value 0 against weight 1 for value 2.
        random.SetInitial(1, 0f);
        random.Reset();
        var draws = Enumerable.Range(0, 3000).Select(_ => random.Generate()).ToArray();
        Assert.DoesNotContain(1, draws);
        Assert.InRange(draws.Count(d => d == 0), 1900, 2100);

        var coin = new QuasiRandomInt(2, 0.2f);
        int run = 1, longest = 1, last = coin.Generate();
        for (int i = 0; i < 2000; i++) {
            int next = coin.Generate();
            run = next == last ? run + 1 : 1;
            longest = System.Math.Max(longest, run);
            last = next;
        }
        // An evenly weighted coin never repeats the same side more than four times in a row across
        // 2001 draws.
        Assert.InRange(longest, 1, 4);

        random.Reset();
        // The coin draws moved the shared Random state, so Reset alone is not enough; seeding
        // again afterwards must reproduce the first 50 draws.
        Random.InitState(11);
        Assert.Equal(draws.Take(50), Enumerable.Range(0, 50).Select(_ => random.Generate()));
    }
}
