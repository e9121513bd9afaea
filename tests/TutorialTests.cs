using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class TutorialTests
{
    static readonly string[] Start = { "click ButtonName", "click ButtonPlay", "wait 1" };

    static readonly string[] Hints = {
        "Hold to pull back the slingshot, let go to fire!",
        "Critters want to cross the park. Hit this one!",
        "Every hit scores points. Hit the walking critter!",
        "Some critters hurry. Aim ahead and hit the runner!",
        "Acorns are your everyday nut. Hit a critter with one!",
        "A coconut is next in line. Hit a critter with it!",
        "A walnut is next in line. Hit a critter with it!",
        "A pistachio is next in line. Hit a critter with it!",
        "Powerups float down on parachutes. Shoot the heart for an extra life!",
        "Shoot the coin to collect it!",
        "In Scavenger mode you spend coins between rounds. Buy an upgrade or close the shop.",
        "You're ready. Have fun!",
    };

    static string[] Play(string data, params string[][] commands) => Park.Shows(data, commands.SelectMany(c => c).ToArray());

    /// <summary>
    /// A show with no hint line gives "", because a failed match's group value is empty.
    /// </summary>
    static string Hint(string show) => Regex.Match(show, "^text Hint: (.*)$", RegexOptions.Multiline).Groups[1].Value;

    [Fact]
    public void PlayOnAFreshStartOpensTheTutorialWithItsFirstHint()
    {
        var s = Play(HostRun.NewDataFolder(), Start, new[] { "show" });
        Assert.Equal(Hints[0], Hint(s[0]));
        // The tutorial offers no mode choice and shows no lives.
        Assert.DoesNotContain("button ButtonEndless", s[0]);
        Assert.DoesNotContain("text Lives", s[0]);
    }

    [Fact]
    public void PlayingThroughShowsEachStepsHintAndEndsInTheGame()
    {
        var data = HostRun.NewDataFolder();
        var s = Play(data, Start, new[] {
            "show", "hold 0.1", "show", "wait 2.5", "hold 0.1", "show", "wait 1.2", "show", "hold 0.3", "wait 0.5" },
            Park.Repeat(44, "hold 0.1", "wait 0.5", "show"),
            new[] { "hold 0.7", "wait 1.5", "show", "hold 0.7", "wait 1.5", "show",
                "click ButtonContinue", "show", "click ButtonClose", "show", "wait 5", "show" });
        // Any shot moves on from the slingshot step; the next one stands still at 0.
        Assert.Equal(Hints[0], Hint(s[0]));
        Assert.Equal(Hints[1], Hint(s[1]));
        Assert.Equal((0f, 0.5f), Park.At(s[1], "critter Squirrel Walking"));
        // A shot hides the hint; one that comes down without a hit shows it again.
        Assert.Equal("", Hint(s[2]));
        Assert.Equal(Hints[1], Hint(s[3]));
        Assert.Equal((0f, 0.5f), Park.At(s[3], "critter Squirrel Walking"));

        // Each hit critter brings the next step: walking, running, then one step for each nut.
        var hints = s[4..48].Select(Hint).Where(hint => hint != "").Distinct();
        // Several shows can hold the same hint, and between steps it may be hidden; Distinct and
        // the filter leave one of each step.
        Assert.Equal(Hints[2..9], hints);
        // One point for each of seven hits: the standing critter, the walker, the runner and the
        // four nuts.
        Assert.Equal(7, Park.Number(s[47], "Score"));

        // The heart gives a life, the coin goes to the round's coins, then the shop.
        Assert.Equal(Hints[9], Hint(s[48]));
        // 3 lives plus the heart.
        Assert.Equal(4, Park.Number(s[48], "Lives"));
        Assert.Equal(Hints[10], Hint(s[49]));
        Assert.Contains("text collectedText: $1", s[49]);
        Assert.Contains("button ButtonClose", s[50]);
        Assert.Equal(Hints[11], Hint(s[51]));

        // Then the game: Endless, from the start.
        Assert.Equal("", Hint(s[52]));
        // The tutorial's score and lives don't carry into the game.
        Assert.Equal(("Endless", 3, 0), (Park.Text(s[52], "Mode"), Park.Number(s[52], "Lives"), Park.Number(s[52], "Score")));
        // After the tutorial, Play offers the mode choice.
        Assert.Contains("button ButtonEndless", Park.Shows(data, "click ButtonPlay", "show")[0]);
    }

    [Fact]
    public void BackAsksToSkipDecliningPlaysOnAndAcceptingEndsTheTutorial()
    {
        var s = Play(HostRun.NewDataFolder(), Start, new[] {
            "hold 0.1", "back", "show", "wait 1", "show", "click ButtonDecline", "show", "wait 0.5", "show",
            "back", "back", "show", "back", "click ButtonAccept", "wait 1", "show" });
        Assert.Contains("text Title: Skip the tutorial?", s[0]);
        Assert.Contains("button ButtonAccept", s[0]);
        Assert.Contains("button ButtonDecline", s[0]);
        // The question holds the park still.
        Assert.Equal(Park.Fired(s[0], "Acorn"), Park.Fired(s[1], "Acorn"));

        // Declining (or Back again) closes the question and plays on.
        Assert.DoesNotContain("Skip the tutorial?", s[2]);
        Assert.Equal(Hints[1], Hint(s[2]));
        // Once it is declined, shots are fired again.
        Assert.NotEqual(Park.Fired(s[2], "Acorn"), Park.Fired(s[3], "Acorn"));
        Assert.DoesNotContain("Skip the tutorial?", s[4]);
        Assert.Equal(Hints[1], Hint(s[4]));

        // Accepting ends it in the game.
        Assert.Equal("", Hint(s[5]));
        Assert.Equal("Endless", Park.Text(s[5], "Mode"));
        Assert.Equal(3, Park.Number(s[5], "Lives"));
    }

    [Fact]
    public void ASkippedTutorialIsSeenFromThenOnAndAtTheNextStart()
    {
        var data = HostRun.NewDataFolder();
        var s = Play(data, Start, new[] { "back", "click ButtonAccept", "wait 1",
            "back", "click ButtonMainMenu", "wait 1", "click ButtonPlay", "show", "click ButtonNewGame", "show" });
        Assert.Contains("button ButtonResume", s[0]);
        Assert.Contains("button ButtonEndless", s[1]);
        Assert.Contains("button ButtonScavenger", s[1]);

        // A new run on the same folder is the next start.
        var next = Park.Shows(data, "click ButtonPlay", "show", "click ButtonNewGame", "click ButtonEndless", "wait 1", "show");
        Assert.Contains("button ButtonResume", next[0]);
        Assert.Equal("", Hint(next[1]));
        Assert.Equal("Endless", Park.Text(next[1], "Mode"));
    }

    [Fact]
    public void AnEscapedCritterOrOneHitWithAnotherNutIsSetUpAgain()
    {
        var s = Play(HostRun.NewDataFolder(), Start, new[] { "hold 0.3", "wait 3", "show", "wait 13", "show" },
            Park.Repeat(19, "hold 0.1", "wait 0.5"), new[] { "show", "wait 2.1", "hold 0.1", "wait 1", "show", "wait 2", "show" });
        // The walking critter crosses the park: a life less, and a new one sets out.
        Assert.Equal(Hints[2], Hint(s[0]));
        Assert.Equal(3, Park.Number(s[0], "Lives"));
        Assert.Equal(Hints[2], Hint(s[1]));
        Assert.Equal(2, Park.Number(s[1], "Lives"));
        // The critter that escaped is replaced by one starting far to the left.
        Assert.True(Park.At(s[1], "critter Squirrel Walking").X < -9);

        // In the coconut step the acorn still goes first: its hit scores, but the step sets up a new critter.
        Assert.Equal(Hints[5], Hint(s[2]));
        // The acorn is loaded and the coconut comes next.
        Assert.Equal(("Acorn", "Coconut"), (Park.Text(s[2], "Nut"), Park.Text(s[2], "NextNut")));
        Assert.Contains("critter Squirrel Dying", s[3]);
        // A hit scores one point even when it doesn't complete the step.
        Assert.Equal(Park.Number(s[2], "Score") + 1, Park.Number(s[3], "Score"));
        Assert.Equal(Hints[5], Hint(s[4]));
        Assert.True(Park.At(s[4], "critter Squirrel Walking").X < -8);
    }
}
