/*
 * Tests the main menu and its pages by running the host on fresh data folders and matching the
 * lines that show prints with regular expressions. FirstRun gets past the first-start name modal,
 * so the commands begin at the menu. Values returns the first capture of each matching whole line,
 * in order, dropping a trailing carriage return that the end-of-line anchor would otherwise keep.
 * Some tests write data files before the run to start from a known saved state. Several tests run
 * the host twice on one folder to check what a second start keeps.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MainMenuTests
{
    // A first start where the player confirms the name modal, then the commands.
    static string FirstRun(string data, params string[] commands) =>
        HostRun.Run(data, new[] { "set nameField Sam", "click ButtonName" }.Concat(commands).ToArray());

    // What the shows printed for the matching lines, in order.
    static string[] Values(string output, string pattern) =>
        Regex.Matches(output, "^" + pattern + "$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.TrimEnd('\r')).ToArray();

    /// <summary>
    /// Puts the escaped start in the capture group and lets .* take the rest of the line, so every
    /// line across all shows that begins with start counts once.
    /// </summary>
    static int Count(string output, string start) => Values(output, "(" + Regex.Escape(start) + ").*").Length;

    [Fact]
    public void FirstStartAsksForANameOnce()
    {
        var data = HostRun.NewDataFolder();
        // The name is left empty; the second run shows it saved as Anonymous. The name modal is
        // counted once, because the show after confirming no longer lists it.
        var first = HostRun.Run(data, "show", "set nameField ", "set nameShareToggle true", "click ButtonName", "show");
        Assert.Equal(1, Count(first, "button ButtonName"));
        var second = HostRun.Run(data, "show", "click ButtonSettings", "show");
        Assert.DoesNotContain("button ButtonName", second);
        Assert.DoesNotContain("button ButtonShareYes", second);
        Assert.DoesNotContain("button ButtonInfoOkay", second);
        Assert.Contains("input nameEdit: Anonymous", second);
        Assert.Contains("toggle shareScores: true", second);

        // An older version's data: a name, but no answer about sharing yet.
        data = HostRun.NewDataFolder();
        // Only a name and no sharing answer, so the next start asks just the sharing question, and
        // asks it only once.
        File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"localName\":\"Kim\"}");
        var asked = HostRun.Run(data, "show", "click ButtonShareYes", "show");
        Assert.Equal(1, Count(asked, "button ButtonShareYes"));
        Assert.Contains("text shareField: Share your scores on the global leaderboard?", asked);
        Assert.DoesNotContain("button ButtonName", asked);
        var next = HostRun.Run(data, "show", "click ButtonSettings", "show");
        Assert.DoesNotContain("button ButtonShareYes", next);
        Assert.Contains("input nameEdit: Kim", next);
        Assert.Contains("toggle shareScores: true", next);
    }

    [Fact]
    public void PlayStartsTheTutorialUntilItIsSeenThenOffersTheModes()
    {
        var data = HostRun.NewDataFolder();
        // Back then Accept skip the tutorial; that alone makes the next start's Play offer the two
        // modes instead.
        var first = FirstRun(data, "click ButtonPlay", "wait 1", "show", "back", "click ButtonAccept", "wait 1");
        Assert.Contains("text Hint: Hold to pull back the slingshot, let go to fire!", first);
        Assert.DoesNotContain("button ButtonPlay", first);
        var second = HostRun.Run(data, "click ButtonPlay", "wait 1", "show");
        Assert.Equal(new[] { "Endless", "Scavenger" }, Values(second, "text titleText: (.*)"));
        Assert.Contains("button ButtonEndless", second);
        Assert.Contains("button ButtonScavenger", second);
        Assert.DoesNotContain("text Hint:", second);
    }

    [Fact]
    public void SettingsAreKeptForTheNextStart()
    {
        var data = HostRun.NewDataFolder();
        var first = FirstRun(data, "click ButtonSettings", "set theme Japan", "set quality Low", "set weather false", "set sound Minimal",
            "set soundMusic false", "set fullscreen false", "set nameEdit Kim", "set shareScores true", "show");
        // Turning sharing on gives no reset offer; only turning it off, in the second run, brings
        // one up.
        Assert.DoesNotContain("button ButtonReset", first);
        var second = HostRun.Run(data, "click ButtonSettings", "show", "set shareScores false", "show");
        Assert.Contains("dropdown theme: Japan [", second);
        Assert.Contains("dropdown quality: Low [", second);
        Assert.Contains("dropdown sound: Minimal [", second);
        Assert.Contains("toggle weather: false", second);
        Assert.Contains("toggle fullscreen: false", second);
        Assert.Contains("toggle soundMusic: false", second);
        Assert.Contains("input nameEdit: Kim", second);
        // One shareScores line for each show: true as saved, then false after the change.
        Assert.Equal(new[] { "true", "false" }, Values(second, "toggle shareScores: (.*)"));
        Assert.Equal(1, Count(second, "button ButtonReset"));
        Assert.Equal(1, Count(second, "button ButtonNoReset"));
    }

    [Fact]
    public void NutopediaShowsEveryTabAndStepsThroughEntries()
    {
        var output = FirstRun(HostRun.NewDataFolder(), "click ButtonNutopedia", "show", "click ButtonNext", "show", "click ButtonPrev", "click ButtonPrev", "show",
            "click ButtonCritters", "show", "click ButtonPowerups", "show", "click ButtonUpgrades", "show", "click ButtonNext", "show",
            "click ButtonPrev", "click ButtonPrev", "show", "click ButtonNuts", "show");
        // Traced: Acorn, Next to Coconut, Prev twice wraps to Pistachio, the last nut; each tab
        // opens at its first entry; upgrades go 1/40, 2/40, then two Prevs wrap to 40/40; back on
        // Nuts the list starts again at Acorn.
        Assert.Equal(new[] { "Acorn", "Coconut", "Pistachio", "Hamster", "Life", "1/40", "2/40", "40/40", "Acorn" },
            Values(output, "text entry(?:Name|Page): (.*)"));
        Assert.Equal(new[] { "Pacemaker", "Aspirin" }, Values(output, "text title: (.*)").Take(2));
        Assert.Contains("text entryPoints: +1", output);
    }

    [Fact]
    public void CreditsShowsItsTwoTabs()
    {
        var output = FirstRun(HostRun.NewDataFolder(), "click ButtonCredits", "show", "click ButtonTesters", "show", "click ButtonTeam", "show");
        // The Team text appears twice, because the last click returns to the Team tab.
        Assert.Equal(new[] { "Example Studio: design, code, art and sound", "Thanks to everyone who played the test builds", "Example Studio: design, code, art and sound" },
            Values(output, "text Text: (.*)"));
    }

    [Fact]
    public void ProgressListsAchievementsStatsAndScoresPerMode()
    {
        var data = HostRun.NewDataFolder();
        // longest is in seconds, so 75 shows as 01:15; nothing is saved for Scavenger, which shows
        // zeros.
        File.WriteAllText(Path.Combine(data, "endless_stats.json"), "{\"games\":3,\"longest\":75,\"nuts\":40,\"hits\":12,\"bounces\":2}");
        File.WriteAllText(Path.Combine(data, "endless_scores.json"), "{\"scores\":[{\"score\":42,\"time\":1700049600}]}");
        // Three shows: the achievement list, the Endless stats with their score table, then the
        // same page for Scavenger.
        var output = FirstRun(data, "click ButtonProgress", "show", "click ButtonStats", "show", "set mode Scavenger", "show");
        var titles = Values(output, "text title: (.*)");
        Assert.Equal(16, titles.Length);
        Assert.Equal("That's Nuts", titles[0]);
        Assert.Equal(16, Count(output, "text progress: 0%"));
        Assert.Equal(new[] { "3 | 01:15", "0 | 00:00" }, Values(output, "text Stats0: (.*)"));
        Assert.Equal(new[] { "40 | 12 | 2", "0 | 0 | 0" }, Values(output, "text Stats1: (.*)"));
        // Twenty rank lines in all across the shows: the saved score first, every other row shown
        // as --.
        Assert.Equal(new[] { "1" }.Concat(Enumerable.Repeat("--", 19)), Values(output, "text rank: (.*)"));
        Assert.Equal(new[] { "42" }.Concat(Enumerable.Repeat("--", 19)), Values(output, "text score: (.*)"));
        Assert.StartsWith("Sam · 2023-11-1", Values(output, "text heading: (.*)")[0]);
        Assert.Equal(new[] { "Endless", "Endless", "Scavenger" }, Values(output, @"dropdown mode: (\w+) .*"));
    }

    [Fact]
    public void BackReturnsToTheMenuAndQuitEndsTheProgram()
    {
        // Credits then Back returns to the menu; the three link buttons print OpenURL lines; back
        // on the menu asks to quit, and Quit ends the program, so the last show adds no lines and
        // the two version lines come from the shows before it.
        var output = FirstRun(HostRun.NewDataFolder(), "click ButtonCredits", "click ButtonBack", "show",
            "click ButtonWeb", "click ButtonInstagram", "click ButtonBluesky", "back", "show", "click ButtonQuit", "show");
        Assert.Contains("button ButtonPlay", output);
        Assert.DoesNotContain("button ButtonTeam", output);
        Assert.Equal(new[] { "https://www.examplestudio.example", "https://www.instagram.com/examplestudio/", "https://bsky.app/profile/examplestudio.example" },
            Values(output, "OpenURL: (.*)"));
        Assert.Equal(1, Count(output, "text Title: Quit the game?"));
        Assert.Equal(2, Count(output, "text version: v1.0d"));
    }

    [Fact]
    public void InputActionsMoveThroughTheMenuAndPages()
    {
        // nav left and right step through entries as Prev and Next do. pageleft and pageright
        // change tabs and wrap: two pagelefts from Critters reach Upgrades, the last tab. After
        // back, nav down and submit reach Play, which starts the tutorial.
        var output = FirstRun(HostRun.NewDataFolder(), "click ButtonNutopedia", "nav right", "show", "nav left", "nav left", "show",
            "pageright", "show", "pageleft", "pageleft", "show", "pageright", "show", "back", "show", "nav down", "submit", "wait 1", "show");
        Assert.Equal(new[] { "Coconut", "Pistachio", "Hamster", "1/40", "Acorn" }, Values(output, "text entry(?:Name|Page): (.*)"));
        // Five shows are taken inside the Nutopedia, each listing its Nuts tab button; the menu
        // show lists Play once.
        Assert.Equal(5, Count(output, "button ButtonNuts"));
        Assert.Equal(1, Count(output, "button ButtonPlay"));
        Assert.Contains("text Hint: Hold to pull back the slingshot, let go to fire!", output);
    }
}
