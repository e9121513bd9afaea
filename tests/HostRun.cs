using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as a person would: the host with a data folder, commands typed one a line; returns what it printed.
public static class HostRun
{
    public static string NewDataFolder()
    {
        // A new GUID folder per call keeps runs from sharing saved data.
        var path = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static string Run(string data, params string[] commands) => RunWith(data, null, commands);

    // With a seed the game plays the same way every run; a scoreboard address replaces the host's own server.
    public static string RunWith(string data, string scoreboard, params string[] commands)
    {
        // --seed 1 makes every run play the same way.
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Program.dll") + "\" --seed 1 --data \"" + data + "\"") {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        if (scoreboard != null) start.Environment["SCOREBOARD_URL"] = scoreboard;
        using var process = Process.Start(start);
        // Output is read before any command is written, so a full output pipe cannot block the
        // host while the test is still writing.
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands) {
            process.StandardInput.WriteLine(command);
        }
        // Closing input tells the host no more commands are coming, so it can exit.
        process.StandardInput.Close();
        // If the host has not exited after 120 s, the test fails.
        Assert.True(process.WaitForExit(120000), "the host did not end");
        return output.Result;
    }
}
