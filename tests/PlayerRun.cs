using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the built player as its own process, as a person would: the commands go to its standard
/// input, and its output comes back whole.
/// </summary>
public static class PlayerRun
{
    public static string NewDataDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "racing-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Run(string dataDir, params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = dataDir,
        };
        info.Environment["PLAYER_DATA"] = dataDir;

        using (var process = Process.Start(info))
        {
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120000))
            {
                process.Kill();
            }

            return output + error.Result;
        }
    }
}
