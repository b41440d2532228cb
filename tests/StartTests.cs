/*
 * Drives the player through scripted launches and checks its text output: the consent dialog on a
 * first launch, quitting, the intro loading the garage with a growing loading bar, and money saved
 * to playerprefs.txt across launches. Each test makes a new data directory. Passing the same
 * directory to several Run calls is what lets a later launch see what an earlier one saved.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The consent dialog, the intro, and settings kept across launches.
/// </summary>
public class StartTests
{
    [Fact]
    public void FirstLaunchShowsConsentAndAcceptLoadsIntroThenLaterLaunchesSkipIt()
    {
        var data = PlayerRun.NewDataDir();
        var first = PlayerRun.Run(data, "show", "press ReadPrivacyPolicyButton", "press AcceptButton", "frames 2");
        Assert.Contains("\nDialog\n", first);
        Assert.Contains("url: http://studio.example/privacy-policy", first);
        Assert.Contains("scene intro", first);

        var second = PlayerRun.Run(data, "frames 2", "show");
        Assert.Contains("scene intro", second);
        Assert.DoesNotContain("\nDialog\n", second);
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        var output = PlayerRun.Run(PlayerRun.NewDataDir(), "press QuitButton", "show");
        Assert.Contains("\nquit\n", output);
        Assert.DoesNotContain("Dialog", output);
    }

    [Fact]
    public void IntroLoadsTheGarageWithTheBarMoving()
    {
        var output = PlayerRun.Run(PlayerRun.NewDataDir(), "press AcceptButton", "frames 1", "show", "frames 1", "show", "frames 10", "show");
        // Takes the number after "w=" on each LoadingBar line. The first two shows come after one
        // and then two frames, so the second width must be larger than the first.
        var widths = output.Split('\n').Where(l => l.StartsWith("LoadingBar ")).Select(l => int.Parse(l.Substring(l.IndexOf("w=") + 2))).ToList();
        Assert.True(widths.Count >= 2 && widths[1] > widths[0], output);
        Assert.Contains("scene garage", output);
        Assert.Contains("MoneyLabel: 750", output);
    }

    [Fact]
    public void SettingsAreSavedEncodedLoadedOnTheNextLaunchAndMalformedValuesFallBackToDefaults()
    {
        var data = PlayerRun.NewDataDir();
        PlayerRun.InGarage(data, "press AddMoneyButton", "press WidgetYesNoButtonYes", "frames 3");
        var prefs = Path.Combine(data, "playerprefs.txt");
        var lines = File.ReadAllLines(prefs);
        // The prefs file must hold neither the raw 1250 nor the G6 form as a value, yet the next
        // launch still reads 1250 back.
        Assert.DoesNotContain(lines, l => l.EndsWith("\t1250") || l.EndsWith("\tG6"));
        Assert.Contains("MoneyLabel: 1250", PlayerRun.Run(data, "seconds 1", "show"));

        // Only the entry keyed 5 is corrupted, so the consent record survives and the dialog stays
        // hidden while money returns to the 750 default.
        File.WriteAllLines(prefs, lines.Select(l => l.StartsWith("5\t") ? "5\t%%not-encoded" : l));
        var output = PlayerRun.Run(data, "seconds 1", "show");
        Assert.DoesNotContain("\nDialog\n", output);
        Assert.Contains("MoneyLabel: 750", output);
    }
}
