using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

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

    /// <summary>
    /// A first launch: the consent accepted, a second for the intro to load the garage; then the
    /// commands.
    /// </summary>
    public static string InGarage(string dataDir, params string[] commands)
    {
        return Run(dataDir, new[] { "press AcceptButton", "seconds 1" }.Concat(commands).ToArray());
    }

    /// <summary>
    /// The output of each `show`, in order.
    /// </summary>
    public static string[] Shows(string output)
    {
        return output.Split("\nscene: ").Skip(1).ToArray();
    }
}
