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
        var output = HostRun.Run(data, commands.SelectMany(c => c == "show" ? new[] { c, "endshow" } : new[] { c }).ToArray());
        Assert.DoesNotContain("Error:", output);
        Assert.DoesNotContain("No active button", output);
        return output.Split("Unknown command endshow\n")[..^1];
    }

    public static string[] Repeat(int times, params string[] commands) => Enumerable.Repeat(commands, times).SelectMany(c => c).ToArray();

    // Where the first line for `what` (e.g. "critter Goose", "critter Goose Walking", "nut Walnut") shows it.
    public static (float X, float Y) At(string show, string what)
    {
        var match = Regex.Match(show, "^" + Regex.Escape(what) + @"(?: \w+)? at \((-?[\d.]+), (-?[\d.]+)\)", RegexOptions.Multiline);
        Assert.True(match.Success, $"No {what} in:\n{show}");
        return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    // Where a fired nut of that kind is (not the one waiting in the slingshot at -8.5, 1.5).
    public static (float X, float Y) Fired(string show, string nut) => At(show.Replace("nut " + nut + " at (-8.5, 1.5)", ""), "nut " + nut);

    public static string Text(string show, string name)
    {
        var match = Regex.Match(show, "^text " + name + ": (.*)$", RegexOptions.Multiline);
        Assert.True(match.Success, $"No text {name} in:\n{show}");
        return match.Groups[1].Value;
    }

    public static int Number(string show, string name) => int.Parse(Text(show, name));
}

public class EndlessTests
{
    static string[] Play(params string[][] commands) => Park.Shows(HostRun.NewDataFolder(), commands.SelectMany(c => c).ToArray());

    [Fact]
    public void CrittersWalkAndAHitNutKillsOneForItsPoints()
    {
        var s = Play(Park.Endless, new[] {
            "wait 1", "show", "wait 1", "show",
            "hold 0.6", "wait 0.5", "show", "wait 1", "hold 0.2", "wait 0.5", "show", "wait 1", "show" });
        Assert.Equal("Endless", Park.Text(s[0], "Mode"));
        Assert.Equal((3, 0), (Park.Number(s[0], "Lives"), Park.Number(s[0], "Score")));
        Assert.True(Park.At(s[1], "critter Goose Walking").X > Park.At(s[0], "critter Goose Walking").X);

        // The fired nut's place goes to the next one, and a new next one comes up.
        Assert.Equal(("Walnut", "Acorn"), (Park.Text(s[1], "Nut"), Park.Text(s[1], "NextNut")));
        Assert.Equal(("Acorn", "Coconut"), (Park.Text(s[2], "Nut"), Park.Text(s[2], "NextNut")));
        Assert.Equal("Coconut", Park.Text(s[3], "Nut"));

        // Half a second after leaving, the walnut held 0.6 s is ahead of the acorn held 0.2 s.
        Assert.True(Park.Fired(s[2], "Walnut").X > Park.Fired(s[3], "Acorn").X + 1);

        // The acorn hits the goose, worth 2 points.
        Assert.Contains("critter Goose Dying", s[4]);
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
        Assert.Contains("obstacle Wall at (3.4, 0.0)", s[0]);
        Assert.DoesNotContain("obstacle Puddle", s[0]);
        // The coconut (the third) did the same with a puddle.
        Assert.Equal((3.4f, 0.3f), Park.Fired(s[1], "Coconut"));
        Assert.Contains("obstacle Puddle at (3.4, 0.0)", s[1]);

        // The wall holds the goose in front of it.
        Assert.Equal("Pistachio", Park.Text(s[2], "Nut"));
        Assert.Contains("obstacle Wall at (3.4, 0.0)", s[3]);
        Assert.Equal(2.5f, Park.At(s[3], "critter Goose Walking").X);
        Assert.Equal(2.5f, Park.At(s[4], "critter Goose Walking").X);

        // The pistachio comes down short of the chicken and its blast knocks it out from 2 away.
        Assert.Contains("critter Chicken Walking", s[4]);
        var pistachio = Park.Fired(s[5], "Pistachio");
        var chicken = Park.At(s[5], "critter Chicken Dying");
        Assert.Equal(0.3f, pistachio.Y);
        Assert.InRange(chicken.X - pistachio.X, 1.5f, 2.5f);
        Assert.Equal(Park.Number(s[4], "Score") + 2, Park.Number(s[5], "Score"));
    }
}
