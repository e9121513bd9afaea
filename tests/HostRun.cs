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
        var path = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static string Run(string data, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Program.dll") + "\" --data \"" + data + "\"") {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands) {
            process.StandardInput.WriteLine(command);
        }
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(120000), "the host did not end");
        return output.Result;
    }
}
