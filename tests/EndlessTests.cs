using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Plays the game through the host (seed 1, so every run plays the same way) and reads what `show` prints.
static class Park
{
    // A fresh player: the name modal, then Play starts the tutorial, which is skipped into an Endless game.
    public static readonly string[] Endless = { "click ButtonName", "click ButtonPlay", "wait 1", "back", "click ButtonAccept", "wait 1" };

    // Runs the host on a data folder; returns what each `show` printed (with the messages before it), in order.
    // "endshow" is no command: the host answers it with a line naming it, which marks where a show ends.
    public static string[] Shows(string data, params string[] commands)
    {
        // Each show is followed by "endshow", which the host rejects with a line that marks where
        // that show's output ends.
        var output = HostRun.Run(data, commands.SelectMany(c => c == "show" ? new[] { c, "endshow" } : new[] { c }).ToArray());
        // A host error or a click that found no button fails the test here, even if no later
        // assert looks at it.
        Assert.DoesNotContain("Error:", output);
        Assert.DoesNotContain("No active button", output);
        // Split on the marker: everything printed after the last show is the final piece, and
        // [..^1] drops it. So there is one entry per show, in order.
        return output.Split("Unknown command endshow\n")[..^1];
    }

    /// <summary>
    /// The whole group is repeated in order. Repeat(2, "a", "b") gives a, b, a, b.
    /// </summary>
    public static string[] Repeat(int times, params string[] commands) => Enumerable.Repeat(commands, times).SelectMany(c => c).ToArray();

    // Where the first line for `what` (e.g. "critter Goose", "critter Goose Walking", "nut Walnut") shows it.
    public static (float X, float Y) At(string show, string what)
    {
        // The optional extra word lets "critter Goose" match a line such as "critter Goose Walking
        // at (...)". Multiline makes ^ match at each line start, and only the first matching line
        // counts.
        var match = Regex.Match(show, "^" + Regex.Escape(what) + @"(?: \w+)? at \((-?[\d.]+), (-?[\d.]+)\)", RegexOptions.Multiline);
        Assert.True(match.Success, $"No {what} in:\n{show}");
        // The host prints '.' as the decimal point. Invariant culture stops a comma-decimal locale
        // from misreading the value.
        return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    // Each critter on the screen: kind and state (e.g. "Goose Walking"), and where.
    public static (string Name, float X, float Y)[] Critters(string show) =>
        Regex.Matches(show, @"^critter (\w+ \w+) at \((-?[\d.]+), (-?[\d.]+)\)", RegexOptions.Multiline)
            .Select(m => (m.Groups[1].Value, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture))).ToArray();

    // Where a fired nut of that kind is (not the one waiting in the slingshot at -8.5, 1.5).
    public static (float X, float Y) Fired(string show, string nut) => At(show.Replace("nut " + nut + " at (-8.5, 1.5)", ""), "nut " + nut);

    /// <summary>
    /// The name is put into the pattern unescaped, so callers pass plain words. $ ends the capture
    /// at the line end.
    /// </summary>
    public static string Text(string show, string name)
    {
        var match = Regex.Match(show, "^text " + name + ": (.*)$", RegexOptions.Multiline);
        Assert.True(match.Success, $"No text {name} in:\n{show}");
        return match.Groups[1].Value;
    }

    /// <summary>
    /// A text that is not a whole number makes int.Parse throw, which fails the test.
    /// </summary>
    public static int Number(string show, string name) => int.Parse(Text(show, name));

    /// <summary>
    /// Reads a percentage line such as "fill Clock: 40%" and returns 40.
    /// </summary>
    public static int Fill(string show, string name)
    {
        var match = Regex.Match(show, "^fill " + name + @": (\d+)%$", RegexOptions.Multiline);
        Assert.True(match.Success, $"No fill {name} in:\n{show}");
        return int.Parse(match.Groups[1].Value);
    }
}

public class EndlessTests
{
    /// <summary>
    /// Every call uses a new data folder, so no saved game, settings or scores carry over between
    /// tests.
    /// </summary>
    static string[] Play(params string[][] commands) => Park.Shows(HostRun.NewDataFolder(), commands.SelectMany(c => c).ToArray());

    [Fact]
    public void CrittersWalkAndAHitNutKillsOneForItsPoints()
    {
        var s = Play(Park.Endless, new[] {
            "wait 1", "show", "wait 1", "show",
            "hold 0.6", "wait 0.5", "show", "wait 1", "hold 0.2", "wait 0.5", "show", "wait 1", "show" });
        Assert.Equal("Endless", Park.Text(s[0], "Mode"));
        // A new Endless game starts with 3 lives and a score of 0.
        Assert.Equal((3, 0), (Park.Number(s[0], "Lives"), Park.Number(s[0], "Score")));
        // Critters enter from the left, so a growing X means the goose walked in the second
        // between the shows.
        Assert.True(Park.At(s[1], "critter Goose Walking").X > Park.At(s[0], "critter Goose Walking").X);

        // The fired nut's place goes to the next one, and a new next one comes up.
        Assert.Equal(("Walnut", "Acorn"), (Park.Text(s[1], "Nut"), Park.Text(s[1], "NextNut")));
        // After the walnut is fired, the acorn moves up from next to current, and the coconut
        // becomes next.
        Assert.Equal(("Acorn", "Coconut"), (Park.Text(s[2], "Nut"), Park.Text(s[2], "NextNut")));
        Assert.Equal("Coconut", Park.Text(s[3], "Nut"));

        // Half a second after leaving, the walnut held 0.6 s is ahead of the acorn held 0.2 s.
        Assert.True(Park.Fired(s[2], "Walnut").X > Park.Fired(s[3], "Acorn").X + 1);

        // The acorn hits the goose, worth 2 points.
        Assert.Contains("critter Goose Dying", s[4]);
        // The score was 0 before, so 2 is exactly the goose's worth.
        Assert.Equal(2, Park.Number(s[4], "Score"));
    }

    [Fact]
    public void CoconutLeavesAPuddleWalnutAWallAndPistachioExplodes()
    {
        var s = Play(Park.Endless, new[] {
            "hold 0.4", "wait 0.5", "hold 0.7", "wait 0.5", "hold 0.4", "wait 0.5", "show",
            "hold 0.7", "wait 0.5", "hold 0.7", "wait 0.5", "show",
            "hold 0.7", "wait 0.5", "hold 0.7", "wait 0.5", "wait 1", "show",
            "hold 0.1", "wait 0.5", "show", "wait 0.5", "show", "wait 1.5", "show" });
        // The walnut (the first nut) came to rest at 3.4 and left a wall there.
        Assert.Equal((3.4f, 0.3f), Park.Fired(s[0], "Walnut"));
        // The nut rests at y 0.3, but the obstacle it leaves sits on the ground at y 0.0.
        Assert.Contains("obstacle Wall at (3.4, 0.0)", s[0]);
        // The walnut leaves only a wall, never a puddle.
        Assert.DoesNotContain("obstacle Puddle", s[0]);
        // The coconut (the third) did the same with a puddle.
        Assert.Equal((3.4f, 0.3f), Park.Fired(s[1], "Coconut"));
        Assert.Contains("obstacle Puddle at (3.4, 0.0)", s[1]);

        // The wall holds the goose in front of it.
        Assert.Equal("Pistachio", Park.Text(s[2], "Nut"));
        Assert.Contains("obstacle Wall at (3.4, 0.0)", s[3]);
        // The goose stays at 2.5 in two shows taken a second apart, held in front of the wall at
        // 3.4.
        Assert.Equal(2.5f, Park.At(s[3], "critter Goose Walking").X);
        Assert.Equal(2.5f, Park.At(s[4], "critter Goose Walking").X);

        // The pistachio comes down short of the chicken and its blast knocks it out from 2 away.
        Assert.Contains("critter Chicken Walking", s[4]);
        var pistachio = Park.Fired(s[5], "Pistachio");
        var chicken = Park.At(s[5], "critter Chicken Dying");
        // A y of 0.3 means the pistachio is resting on the ground, not still in flight.
        Assert.Equal(0.3f, pistachio.Y);
        // A gap of 1.5 to 2.5 allows for the chicken's position on either side of "2 away".
        Assert.InRange(chicken.X - pistachio.X, 1.5f, 2.5f);
        // Comparing with the show before isolates the chicken's 2 points from earlier hits.
        Assert.Equal(Park.Number(s[4], "Score") + 2, Park.Number(s[5], "Score"));
    }

    [Fact]
    public void EscapesCostLivesParachutersLandAndBonusCrittersComeWithTheScore()
    {
        // 190 shots of 0.2 s keep the left of the park clear for 133 s; then the critters are left alone.
        var s = Play(Park.Endless, Park.Repeat(190, "hold 0.2", "wait 0.4", "show"), Park.Repeat(12, "wait 1", "show"));
        foreach (var bonus in new[] { "Grasshopper Jumping", "Hawk Flying", "Mangolin Rolling" }) {
            var first = Array.FindIndex(s, show => show.Contains("critter " + bonus));
            Assert.True(first >= 0, bonus + " never came");
            // No bonus critter appears before the score is at least 10.
            Assert.True(Park.Number(s[first], "Score") >= 10, bonus + " came before the score reached 10");
        }
        Assert.InRange(Park.At(s.First(show => show.Contains("critter Hawk")), "critter Hawk").Y, 4, 6);

        // The hawk flies off the right edge: a life less.
        var last = Array.FindLastIndex(s, show => show.Contains("critter Hawk Flying"));
        // The last show with the hawk has it past x 9. In the next show it is gone and one life
        // has been lost.
        Assert.True(Park.At(s[last], "critter Hawk").X > 9);
        Assert.DoesNotContain("critter Hawk", s[last + 1]);
        Assert.Equal(Park.Number(s[last], "Lives") - 1, Park.Number(s[last + 1], "Lives"));

        // A critter comes down by parachute, then walks on.
        var fall = Array.FindIndex(s, 190, show => show.Contains(" Falling at"));
        Assert.True(fall > 0, "no critter came down");
        var kind = Park.Critters(s[fall]).First(c => c.Name.EndsWith(" Falling")).Name.Split(' ')[0];
        // For each show from the fall on, this takes the first critter of that kind, following a
        // single critter through its states.
        var faller = s[fall..].SelectMany(show => Park.Critters(show).Where(c => c.Name.StartsWith(kind + " ")).Take(1)).ToArray();
        Assert.True(faller[0].Y > 5);
        // Distinct keeps the order things were first seen, so the three states must appear in this
        // order.
        Assert.Equal(new[] { kind + " Falling", kind + " WalkingDitching", kind + " Walking" }, faller.Select(c => c.Name).Distinct().Take(3));
        // Once it has landed, the critter walks at y 0.5.
        Assert.Equal(0.5f, faller.First(c => c.Name == kind + " Walking").Y);
    }

    [Fact]
    public void HitPowerupsStopTimeKillEveryCritterAndGiveALife()
    {
        var s = Play(Park.Endless, new[] {
            "wait 12", "show", "hold 0.7", "wait 1", "show", "wait 1", "show", "wait 5.5", "show",
            "hold 0.7", "wait 1", "show", "wait 11", "show", "hold 0.7", "wait 1.2", "show" });
        // The clock stops the critters for 5 s, its fill running down meanwhile.
        Assert.Contains("powerup Clock", s[0]);
        // The clock's fill shows only while the clock is running, not while the powerup is just on
        // screen.
        Assert.DoesNotContain("fill Clock", s[0]);
        // Tuple equality means the squirrel did not move at all during the stop.
        Assert.Equal(Park.At(s[1], "critter Squirrel"), Park.At(s[2], "critter Squirrel"));
        Assert.True(Park.Fill(s[2], "Clock") < Park.Fill(s[1], "Clock"));
        // After 5.5 s more the clock has run out, and the squirrel walks on.
        Assert.DoesNotContain("fill Clock", s[3]);
        Assert.True(Park.At(s[3], "critter Squirrel").X > Park.At(s[2], "critter Squirrel").X);

        // Death knocks out every critter.
        Assert.Contains("powerup Death", s[3]);
        // There are exactly three critters on screen, and every one is dying.
        Assert.Equal(3, Park.Critters(s[4]).Length);
        Assert.All(Park.Critters(s[4]), critter => Assert.EndsWith(" Dying", critter.Name));

        // Life gives one.
        Assert.Contains("powerup Life", s[5]);
        // The Life powerup adds exactly one life.
        Assert.Equal(Park.Number(s[5], "Lives") + 1, Park.Number(s[6], "Lives"));
    }

    [Fact]
    public void GameOverShowsTheGameAndKeepsItsStatsAndHighScore()
    {
        var data = HostRun.NewDataFolder();
        // The data folder is kept so that the later run can read what this game saved.
        var s = Park.Shows(data, Park.Endless.Concat(new[] { "wait 1", "hold 0.3", "wait 3", "hold 0.3", "wait 25", "show", "wait 5", "show" }).ToArray());
        Assert.Equal((1, 2), (Park.Number(s[0], "Lives"), Park.Number(s[0], "Score")));
        // On game over the in-game lives text is gone.
        Assert.DoesNotContain("text Lives", s[1]);
        // OverTime is mm:ss, so 31 s of play shows as "00:31".
        Assert.Equal(("2", "2", "00:31", "1"), (Park.Text(s[1], "OverScore"), Park.Text(s[1], "OverNuts"), Park.Text(s[1], "OverTime"), Park.Text(s[1], "OverRank")));
        Assert.Contains("button ButtonRestart", s[1]);
        Assert.Contains("button ButtonMainMenu", s[1]);
        // Row 1 of the score table: the default name, a date of digits and dashes, and the score.
        const string Top = "text rank: 1\ntext heading: Anonymous · [0-9-]+\ntext score: 2\n";
        Assert.Matches(Top, s[1]);

        // At the next start, Progress lists the first game's achievement, then the stats and the score table.
        var menu = Park.Shows(data, "click ButtonProgress", "show", "click ButtonStats", "show");
        Assert.Matches("text title: That's Nuts\ntext description: .*\ntext progress: Completed\n", menu[0]);
        Assert.Equal("1 | 00:31", Park.Text(menu[1], "Stats0"));   // games, longest
        Assert.Equal("2 | 1 | 1", Park.Text(menu[1], "Stats1"));   // nuts, hits, most critters hit by one nut
        Assert.Matches(Top, menu[1]);
    }

    [Fact]
    public void BackPausesAndResumesRestartStartsOverAndTheMenuKeepsTheGame()
    {
        var s = Play(Park.Endless, new[] {
            "wait 5", "hold 0.3", "wait 17", "show", "back", "show", "wait 1", "show", "back", "wait 0.5", "show",
            "back", "show", "click ButtonMainMenu", "wait 1", "click ButtonPlay", "show", "click ButtonResume", "wait 0.5", "show",
            "back", "click ButtonRestart", "show" });
        Assert.Equal((2, 2), (Park.Number(s[0], "Lives"), Park.Number(s[0], "Score")));
        foreach (var button in new[] { "ButtonResume", "ButtonRestart", "ButtonMainMenu" }) {
            Assert.Contains("button " + button, s[1]);
        }
        // The pause menu shows Resume, Restart and Main Menu, but not Upgrades.
        Assert.DoesNotContain("button ButtonUpgrades", s[1]);
        Assert.DoesNotContain("text Lives", s[1]);
        // While paused, the dog does not move across the wait 1.
        Assert.Equal(Park.At(s[1], "critter Dog"), Park.At(s[2], "critter Dog"));

        // Back again: playing on.
        Assert.DoesNotContain("button ButtonResume", s[3]);
        Assert.Equal(2, Park.Number(s[3], "Lives"));
        Assert.True(Park.At(s[3], "critter Dog").X > Park.At(s[2], "critter Dog").X);

        // Main Menu keeps the game: Play offers it back, and Resume brings back its score, lives and critters.
        Assert.Contains("button ButtonResume", s[5]);
        Assert.Contains("button ButtonNewGame", s[5]);
        Assert.Equal(("Endless", 2, 2), (Park.Text(s[5], "Mode"), Park.Number(s[5], "Score"), Park.Number(s[5], "Lives")));
        Assert.Equal((2, 2), (Park.Number(s[6], "Lives"), Park.Number(s[6], "Score")));
        var (before, after) = (Park.Critters(s[4]), Park.Critters(s[6]));
        Assert.NotEmpty(before);
        // The same critters come back in the same order.
        Assert.Equal(before.Select(c => c.Name), after.Select(c => c.Name));
        // After 0.5 s of play each one is at most 0.3 further right and never behind, so they
        // resumed where they were left.
        Assert.All(before.Zip(after), pair => Assert.InRange(pair.Second.X - pair.First.X, 0, 0.3f));

        // Restart: a new game.
        Assert.Equal((3, 0), (Park.Number(s[7], "Lives"), Park.Number(s[7], "Score")));
        // Restart removes every critter and closes the pause menu.
        Assert.DoesNotContain("critter", s[7]);
        Assert.DoesNotContain("button ButtonRestart", s[7]);

        // Switching to another app keeps the game, even when the app is then closed.
        var data = HostRun.NewDataFolder();
        // Losing focus saves the game. Input ends right after, which closes the host.
        var left = Park.Shows(data, Park.Endless.Concat(new[] { "wait 5", "hold 0.3", "wait 3", "show", "focus false" }).ToArray())[0];
        var next = Park.Shows(data, "click ButtonPlay", "show")[0];
        Assert.Contains("button ButtonResume", next);
        Assert.Equal((Park.Number(left, "Score"), Park.Number(left, "Lives")), (Park.Number(next, "Score"), Park.Number(next, "Lives")));
    }

    [Fact]
    public void SoundAndMusicButtonsCycleAndAreKeptForTheNextStart()
    {
        var data = HostRun.NewDataFolder();
        // Each click moves the sound setting from Full to None, and then to Minimal.
        var first = Park.Shows(data, Park.Endless.Concat(new[] { "show", "click ButtonSound", "show", "click ButtonSound", "show" }).ToArray());
        Assert.Equal(("Sound: Full", "Music: On"), Labels(first[0]));
        Assert.Equal("Sound: None", Labels(first[1]).Sound);
        Assert.Equal("Sound: Minimal", Labels(first[2]).Sound);

        // Each start from here on is a new game from the Play page: each button's last change is kept.
        string[] NextStart() => Park.Shows(data, "click ButtonPlay", "click ButtonEndless", "wait 1", "show", "click ButtonSound", "click ButtonMusic", "show");
        var second = NextStart();
        Assert.Equal(("Sound: Minimal", "Music: On"), Labels(second[0]));
        // From Minimal, the next click wraps sound back to Full, and music goes from On to Off.
        Assert.Equal(("Sound: Full", "Music: Off"), Labels(second[1]));
        Assert.Equal(("Sound: Full", "Music: Off"), Labels(NextStart()[0]));
    }

    static (string Sound, string Music) Labels(string show) =>
        (Regex.Match(show, "Sound: \\w+").Value, Regex.Match(show, "Music: \\w+").Value);

    [Fact]
    public void AFinishedGameRestartsFreshAndIsNotKeptForTheMenu()
    {
        // With no shots, 28 s is enough for the game to end.
        var s = Play(Park.Endless, new[] {
            "wait 28", "show", "click ButtonRestart", "show", "wait 32", "show", "click ButtonMainMenu", "wait 1", "click ButtonPlay", "show" });
        Assert.Contains("text OverScore", s[0]);
        Assert.Equal((3, 0), (Park.Number(s[1], "Lives"), Park.Number(s[1], "Score")));
        Assert.DoesNotContain("text OverScore", s[1]);
        Assert.DoesNotContain("critter", s[1]);
        Assert.Contains("text OverScore", s[2]);
        Assert.Contains("button ButtonEndless", s[3]);
        // A finished game is not offered for Resume, so Play goes to the mode choice.
        Assert.DoesNotContain("button ButtonResume", s[3]);
    }
}
