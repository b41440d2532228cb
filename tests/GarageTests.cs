/*
 * Drives the garage screen end to end through PlayerRun. PlayerRun plays a list of text commands
 * ("press", "show", "key", "type", "frames", "seconds") against the player and returns everything
 * it printed. Each test starts from a fresh data folder from NewDataDir, so money, cars and
 * settings begin at their defaults. Checks that something was saved run Again on the same folder
 * and read that launch's output. Shows turns each "show" dump into a list of lines, so a bare
 * string given to Assert.Contains or DoesNotContain must equal a whole line, while lambdas match
 * by prefix or suffix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The garage, through the player as a new user meets it; then the rules it rests
/// on. The garage's cars: G6 (owned), MI (500) and CV6 (15000); money starts at 750, an ad pays 500.
/// </summary>
public class GarageTests
{
    /// <summary>
    /// Colour text that a dump prints after a button's name and before its width. The tests below
    /// see it when the price is above the money held: CV6 at 15000 against 750, or an upgrade at
    /// 600 against 450.
    /// </summary>
    private const string Red = "#FF0000C0";
    /// <summary>
    /// Printed instead when the money covers the price, as with MI at 500 against 750, or a 600
    /// upgrade against 950.
    /// </summary>
    private const string Green = "#9DFF00C0";

    /// <summary>
    /// A later launch with the same data: straight to the garage.
    /// </summary>
    private static string Again(string dataDir, params string[] commands)
    {
        // Starts a second launch on an existing folder: twelve frames run before the given
        // commands, which then act on whatever the earlier run saved.
        return PlayerRun.Run(dataDir, new[] { "frames 12" }.Concat(commands).ToArray());
    }

    /// <summary>
    /// The lines each `show` printed, in order.
    /// </summary>
    private static List<string>[] Shows(string output)
    {
        return PlayerRun.Shows(output).Select(s => s.Split('\n').ToList()).ToArray();
    }

    private static string Car(List<string> show)
    {
        // First throws when no line starts with "car ", so every dump passed here must show a car;
        // CarSelectionWrapsRound also checks there is exactly one such line.
        return show.First(l => l.StartsWith("car "));
    }

    private static string[] Ads(int count)
    {
        // One ad is four commands: open the money prompt, accept, let one frame pass so the reward
        // lands, then close the reward warning. Ads(11) is 44 commands and adds 11 × 500 = 5500,
        // taking 750 to 6250.
        return Enumerable.Repeat(new[] { "press AddMoneyButton", "press WidgetYesNoButtonYes", "frames 1", "press WarningWidgetOkButton" }, count).SelectMany(c => c).ToArray();
    }

    [Fact]
    public void CarSelectionShowsEachCarAndPlayNeedsAnOwnedOne()
    {
        // Next moves from G6 to MI. Play on the unowned MI leaves the hint at car selection; only
        // after Previous brings back the owned G6 does Play reach game mode selection. The speed
        // bar widths, 270 and 300, differ per car.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "show", "press NextCarButton", "press PlayButton", "show", "press PreviousCarButton", "press PlayButton", "show"));
        Assert.StartsWith("car G6 ", Car(s[0]));
        Assert.Contains("SpeedValue #FFFFFFFF w=270", s[0]);
        Assert.DoesNotContain(s[0], l => l.StartsWith("LockImage"));
        Assert.StartsWith("car MI ", Car(s[1]));
        Assert.Contains("SpeedValue #FFFFFFFF w=300", s[1]);
        Assert.Contains(s[1], l => l.StartsWith("LockImage"));
        Assert.Contains("BuyPriceLabel: 500", s[1]);
        Assert.Contains("PlayButtonLabel:  #808080FF", s[1]);
        Assert.Contains("HintLabel: CAR SELECTION", s[1]);
        Assert.Contains("HintLabel: GAME MODE SELECTION", s[2]);
    }

    [Fact]
    public void BuyingTheCheapCarTakesItsPriceAndKeepsIt()
    {
        var dir = PlayerRun.NewDataDir();
        // Answering No leaves money at 750 and the lock on; answering Yes takes 500, leaving 250.
        // The relaunch needs one Next press to reach MI again, which is still unlocked.
        var s = Shows(PlayerRun.InGarage(dir, "press NextCarButton", "press BuyButton", "press WidgetYesNoButtonNo", "show", "press BuyButton", "press WidgetYesNoButtonYes", "show"));
        Assert.Contains("MoneyLabel: 750", s[0]);
        Assert.DoesNotContain("WidgetYesNo", s[0]);
        Assert.Contains(s[0], l => l.StartsWith("LockImage"));
        Assert.Contains("MoneyLabel: 250", s[1]);
        Assert.DoesNotContain(s[1], l => l.StartsWith("LockImage"));
        var again = Shows(Again(dir, "press NextCarButton", "show"))[0];
        Assert.StartsWith("car MI ", Car(again));
        Assert.Contains("MoneyLabel: 250", again);
        Assert.DoesNotContain(again, l => l.StartsWith("LockImage"));
    }

    [Fact]
    public void TheDearCarShowsARedButtonAndNoDialog()
    {
        // Previous from the first car wraps to the last, CV6; at 15000 against 750 the buy button
        // is red and pressing it opens no confirmation.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press PreviousCarButton", "press BuyButton", "show"))[0];
        Assert.StartsWith("car CV6 ", Car(s));
        Assert.Contains("BuyButton " + Red + " w=100", s);
        Assert.DoesNotContain("WidgetYesNo", s);
    }

    [Fact]
    public void AnUpgradeMovesItsBarAndIsSaved()
    {
        var dir = PlayerRun.NewDataDir();
        // The first speed level costs 300: 750 − 300 = 450, and the bar grows from 270 to 330. The
        // next level costs 600, more than 450, so its button turns red and the third press opens
        // no dialog.
        var s = Shows(PlayerRun.InGarage(dir, "show", "press UpgradeSpeedButton", "press WidgetYesNoButtonYes", "show", "press UpgradeSpeedButton", "show"));
        Assert.Contains("UpgradeSpeedPrice: 300", s[0]);
        Assert.Contains("MoneyLabel: 450", s[1]);
        Assert.Contains("SpeedValue #FFFFFFFF w=330", s[1]);
        Assert.Contains("UpgradeSpeedPrice: 600", s[1]);
        Assert.Contains("UpgradeSpeedButton " + Red + " w=100", s[1]);
        Assert.DoesNotContain("WidgetYesNo", s[2]);
        Assert.Contains("SpeedValue #FFFFFFFF w=330", Shows(Again(dir, "show"))[0]);
    }

    [Fact]
    public void AColourIsPreviewedPutBackAndBoughtFor6000()
    {
        var dir = PlayerRun.NewDataDir();
        var pickRed = new[] { "press ChangeColorButton", "press ColorWidgetColorButton(Clone)#4", "press ColorWidgetApplyColorButton", "show" };
        // Six colour buttons are offered. With 750 the apply only previews: the car turns red
        // while money stays 750, and closing the widget brings the white paint back. After 11 ads
        // money is 6250; the same pick then pays 6000, leaving 250, closes the widget and is still
        // on the car after a relaunch.
        var s = Shows(PlayerRun.InGarage(dir, pickRed.Concat(new[] { "press ColorWidgetCloseButton", "show" }).Concat(Ads(11)).Concat(pickRed).ToArray()));
        Assert.Equal(6, s[0].Count(l => l.StartsWith("ColorWidgetColorButton")));
        Assert.EndsWith("color=#FF0000FF", Car(s[0]));
        Assert.Contains("MoneyLabel: 750", s[0]);
        Assert.EndsWith("color=#FFFFFFFF", Car(s[1]));
        Assert.DoesNotContain(s[1], l => l.StartsWith("ColorWidget "));
        Assert.Contains("MoneyLabel: 250", s[2]);
        Assert.DoesNotContain(s[2], l => l.StartsWith("ColorWidget "));
        Assert.EndsWith("color=#FF0000FF", Car(Shows(Again(dir, "show"))[0]));
    }

    [Fact]
    public void ThePlateNeedsFiveOnlineWins()
    {
        // With no online wins the plate button only warns, and the plate label keeps its default
        // text.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press LicensePlateButton", "show"))[0];
        Assert.Contains("WarningWidgetDescriptionLabel: To modify license plate, you need to win 5 online races!", s);
        Assert.Contains("LicensePlateGarageLabel: Player", s);
    }

    [Fact]
    public void FromFiveWinsTheKeyboardSavesTheTrimmedPlateOnTheCar()
    {
        var dir = PlayerRun.NewDataDir();
        // Writes the prefs file directly, one tab-separated key and encoded value per line. The
        // launch then starts with consent accepted and five multiplayer wins, the count the plate
        // warning names.
        File.WriteAllLines(Path.Combine(dir, "playerprefs.txt"), new[]
        {
            Registry.KeyConsentAccepted + "\t" + EncoderDecoder.EncodeInt(1),
            Registry.KeyMultiplayerWinCount + "\t" + EncoderDecoder.EncodeInt(5),
        });
        // The typed text has spaces on both sides; the plate kept is the 15-character "SPEED KING
        // 2000", not the 18-character trimmed "SPEED KING 2000 XL". The later launch prints it on
        // LicensePlateLabel.
        var s = Shows(Again(dir, "press LicensePlateButton", "type   SPEED KING 2000 XL  ", "show"))[0];
        Assert.Contains("LicensePlateGarageLabel: SPEED KING 2000", s);
        Assert.Contains("LicensePlateLabel: SPEED KING 2000", Again(dir, "show"));
    }

    [Fact]
    public void OptionsToggleAndCloseSavesThem()
    {
        var dir = PlayerRun.NewDataDir();
        // The first dump records the starting values: Mirrors Off, Sound On and Transmission Auto.
        // Each press flips one, and closing the widget saves them, so the relaunch reads On, Off
        // and Manual.
        var s = Shows(PlayerRun.InGarage(dir, "press OptionsButton", "show", "press OptionsWidgetMirrorsButton", "press OptionsWidgetSoundButton",
            "press OptionsWidgetTransmissionButton", "press OptionsWidgetCloseButton"))[0];
        Assert.Contains("OptionsWidgetMirrorsButtonLabel: Off", s);
        Assert.Contains("OptionsWidgetSoundButtonLabel: On", s);
        Assert.Contains("OptionsWidgetTransmissionButtonLabel: Auto", s);
        var again = Shows(Again(dir, "press OptionsButton", "show"))[0];
        Assert.Contains("OptionsWidgetMirrorsButtonLabel: On", again);
        Assert.Contains("OptionsWidgetSoundButtonLabel: Off", again);
        Assert.Contains("OptionsWidgetTransmissionButtonLabel: Manual", again);
    }

    [Fact]
    public void TheIconSignsOutAndTheButtonsSignInFirst()
    {
        // Signed in on the first run; signed out, the first press signs in and the next one opens.
        var all = PlayerRun.InGarage(PlayerRun.NewDataDir(), "seconds 0.6", "show", "press LeaderboardsButton", "press AchievementsButton",
            "press SignInOutSprite", "seconds 0.6", "show", "press AchievementsButton", "press LeaderboardsButton");
        var s = Shows(all);
        // The icon offers the opposite action: SignOut while signed in, SignIn once the press has
        // signed out.
        Assert.Contains(s[0], l => l.StartsWith("SignInOutSprite ") && l.EndsWith("sprite=SignOut"));
        Assert.Contains(s[1], l => l.StartsWith("SignInOutSprite ") && l.EndsWith("sprite=SignIn"));
        var output = all.Split('\n');
        Assert.Equal(2, output.Count(l => l == "social: leaderboards none"));
        Assert.Single(output, "social: achievements none");
    }

    [Fact]
    public void SavedGamesRoundTrip()
    {
        // Save and load go through the same confirmation button; the "frames 2" steps let the
        // cloud check and the write finish before the next press.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press SavedGamesButton", "show", "frames 2", "press SavedGamesSaveButton",
            "press SaveConfirmationYesButton", "frames 2", "show", "press WarningWidgetOkButton", "press UpgradeSpeedButton",
            "press WidgetYesNoButtonYes", "press SavedGamesButton", "frames 2", "show", "press SavedGamesLoadButton",
            "press SaveConfirmationYesButton", "show"));
        Assert.Contains("WarningWidgetDescriptionLabel: Checking cloud, please wait...", s[0]);
        Assert.Contains("WarningWidgetDescriptionLabel: Saved to cloud successfully!", s[1]);
        // After the 300 upgrade the local money is 450, but the cloud still holds the 750 and the
        // single car saved before it. Loading then restores 750, and the speed price goes back to
        // 300.
        Assert.Contains("SavedGamesLocalMoneyLabel: 450", s[2]);
        Assert.Contains("SavedGamesCloudMoneyLabel: 750", s[2]);
        Assert.Contains("SavedGamesCloudCarCountLabel: 1", s[2]);
        Assert.Contains("WarningWidgetDescriptionLabel: Loaded from cloud successfully!", s[3]);
        Assert.Contains("MoneyLabel: 750", s[3]);
        Assert.Contains("UpgradeSpeedPrice: 300", s[3]);
    }

    [Fact]
    public void AnAdPaysItsCoins()
    {
        var dir = PlayerRun.NewDataDir();
        // One frame after accepting is enough for the 500 reward: 750 + 500 = 1250, still there on
        // relaunch.
        var s = Shows(PlayerRun.InGarage(dir, "press AddMoneyButton", "show", "press WidgetYesNoButtonYes", "frames 1", "show"));
        Assert.Contains("WidgetYesNoDescLabel: Watch a Video Ad and get coins?", s[0]);
        Assert.Contains("WarningWidgetDescriptionLabel: You have won 500 cash!", s[1]);
        Assert.Contains("MoneyLabel: 1250", s[1]);
        Assert.Contains("MoneyLabel: 1250", Shows(Again(dir, "show"))[0]);
    }

    [Fact]
    public void TheRateButtonShowsOnALaterVisitWith5000()
    {
        // Nine ads bring money to 5250, past 5000, yet the first dump has no rate button. It
        // appears only after a race (two Play presses, 100 frames) and a return through pause to
        // the garage. Cancel hides the rate widget but keeps the button; Rate opens a store URL
        // and removes the button.
        var output = PlayerRun.InGarage(PlayerRun.NewDataDir(), Ads(9).Concat(new[] { "show", "press PlayButton", "press PlayButton", "frames 100",
            "press PauseButton", "press GarageButton", "press WidgetYesNoButtonYes", "frames 5", "press RateButtonNon",
            "press RateWidgetNonButtonCancel", "show", "press RateButtonNon", "press RateWidgetNonButtonRate", "show" }).ToArray());
        var s = Shows(output);
        Assert.DoesNotContain("RateButtonNon", s[0]);
        Assert.Contains("RateButtonNon", s[1]);
        Assert.DoesNotContain("RateWidgetNon", s[1]);
        Assert.Contains("url: market://details?id=com.calralio.racing", output);
        Assert.DoesNotContain("RateButtonNon", s[2]);
    }

    [Fact]
    public void EscapeOpensTheQuitDialog()
    {
        // Escape opens the quit dialog and Cancel closes it. The commercial button logs an
        // analytics line and opens a store URL. Quit ends the run, so the final show never prints
        // and only two dumps exist.
        var output = PlayerRun.InGarage(PlayerRun.NewDataDir(), "key Escape", "show", "press QuitWidgetCancelButton", "show", "key Escape",
            "press QuitWidgetCommercialButton", "key Escape", "press QuitWidgetQuitButton", "show");
        var s = Shows(output);
        Assert.Contains("analytics: CommercialHosted CommercialShown ParkingOnline", output);
        Assert.Contains("QuitWidget", s[0]);
        Assert.DoesNotContain("QuitWidget", s[1]);
        Assert.Contains("url: market://details?id=com.calralio.parking", output);
        Assert.Equal(2, s.Length);
        Assert.EndsWith("quit", output.TrimEnd());
    }

    [Fact]
    public void TenPressesOnTheMoneyLabelShowTheFrameRate()
    {
        var dir = PlayerRun.NewDataDir();
        // Nine presses change nothing; the tenth turns the counter on. Every frame is 0.02 s, so
        // the rate reads 1 / 0.02 = 50.00, and a relaunch keeps the counter on.
        var presses = Enumerable.Repeat("press MoneyLabel", 9).ToArray();
        var s = Shows(PlayerRun.InGarage(dir, presses.Concat(new[] { "show", "press MoneyLabel", "frames 30", "show" }).ToArray()));
        Assert.DoesNotContain(s[0], l => l.StartsWith("FPS"));
        Assert.Contains("FPS: 50.00 FPS", s[1]);
        Assert.Contains("FPS: 50.00 FPS", Shows(Again(dir, "frames 30", "show"))[0]);
    }

    [Fact]
    public void PlaySingleLoadsTheRaceAndMultiplayerNeedsSignIn()
    {
        // Signing out first makes Multiplayer fail: Play then shows a login warning while
        // Multiplayer stays selected. all[0] comes before that, so s starts from the second dump.
        // Escape clears the warning; Single Player then Play shows the blocker and loading bar,
        // and the road1 scene loads within five frames.
        var output = PlayerRun.InGarage(PlayerRun.NewDataDir(), "press SignInOutSprite", "press PlayButton", "show",
            "press GameModeMultiplayerButton", "press PlayButton", "show", "key Escape", "press GameModeSinglePlayerButton", "show", "press PlayButton",
            "show", "frames 5");
        var all = Shows(output);
        var s = all.Skip(1).ToArray();
        Assert.Contains("GameModeSinglePlayerButton #00FF00FF w=100 sprite=FlatBold", all[0]);
        Assert.Contains("WarningWidgetDescriptionLabel: In order to play online race, you must login to games services.", s[0]);
        Assert.Contains("GameModeMultiplayerButton #00FF00FF w=100 sprite=FlatBold", s[0]);
        Assert.DoesNotContain("WarningWidget", s[1]);
        Assert.Contains("GameModeSinglePlayerButton #00FF00FF w=100 sprite=FlatBold", s[1]);
        Assert.Contains("GuiBlocker", s[2]);
        Assert.Contains(s[2], l => l.StartsWith("LoadingBar"));
        Assert.Contains("scene road1", output);
    }

    [Fact]
    public void UpgradesGoLevelByLevelUntilNoneIsLeft()
    {
        // One ad gives 1250, so after the 300 upgrade the remaining 950 covers the 600 level and
        // its button is green. Paying it leaves 350 and the bar reaches 390. Speed then offers no
        // more levels, and the handling upgrade at 300 is shown next.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), Ads(1).Concat(new[] { "press UpgradeSpeedButton", "press WidgetYesNoButtonYes",
            "show", "press UpgradeSpeedButton", "press WidgetYesNoButtonYes", "show" }).ToArray()));
        Assert.Contains("UpgradeSpeedPrice: 600", s[0]);
        Assert.Contains("UpgradeSpeedButton " + Green + " w=100", s[0]);
        Assert.Contains("MoneyLabel: 350", s[1]);
        Assert.Contains("SpeedValue #FFFFFFFF w=390", s[1]);
        Assert.DoesNotContain(s[1], l => l.StartsWith("UpgradeSpeed"));
        Assert.Contains("UpgradeHandlingPrice: 300", s[1]);
    }

    [Fact]
    public void PricesComeFromTheCarAndItsUpgrades()
    {
        // MI at 500 is green against 750. After buying it, money is 250 and MI's first speed level
        // costs 350, not G6's 300, so that button is red.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press NextCarButton", "show", "press BuyButton", "press WidgetYesNoButtonYes", "show"));
        Assert.Contains("BuyButton " + Green + " w=100", s[0]);
        Assert.Contains("UpgradeSpeedPrice: 350", s[1]);
        Assert.Contains("UpgradeSpeedButton " + Red + " w=100", s[1]);
    }

    [Fact]
    public void CarSelectionWrapsRound()
    {
        // Three Next presses go to MI, to CV6 and back to G6, and only one car is shown at a time;
        // Previous from G6 wraps to CV6.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press NextCarButton", "press NextCarButton", "press NextCarButton", "show",
            "press PreviousCarButton", "show"));
        Assert.StartsWith("car G6 ", Car(s[0]));
        Assert.Single(s[0], l => l.StartsWith("car "));
        Assert.StartsWith("car CV6 ", Car(s[1]));
    }

    [Fact]
    public void TheCloudSlotKeepsMoneyCarsAndUpgrades()
    {
        var save = new[] { "press SavedGamesButton", "frames 2", "press SavedGamesSaveButton", "press SaveConfirmationYesButton", "frames 2", "press WarningWidgetOkButton" };
        var load = new[] { "press SavedGamesButton", "frames 2", "press SavedGamesLoadButton", "press SaveConfirmationYesButton", "press WarningWidgetOkButton" };
        // Money trace: 1250 after one ad, 750 after MI, then 400 after MI's 350 speed level, and
        // that state is saved. Two Next presses return to G6, whose 300 upgrade spends down to
        // 100. Loading restores 400 and G6's 300 price, and MI comes back owned with no speed
        // upgrade on offer.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), Ads(1).Concat(new[] { "press NextCarButton", "press BuyButton", "press WidgetYesNoButtonYes",
            "press UpgradeSpeedButton", "press WidgetYesNoButtonYes" }).Concat(save).Concat(new[] { "press NextCarButton", "press NextCarButton",
            "press UpgradeSpeedButton", "press WidgetYesNoButtonYes" }).Concat(load).Concat(new[] { "show", "press NextCarButton", "show" }).ToArray()));
        Assert.Contains("MoneyLabel: 400", s[0]);
        Assert.Contains("UpgradeSpeedPrice: 300", s[0]);
        Assert.StartsWith("car MI ", Car(s[1]));
        Assert.DoesNotContain(s[1], l => l.StartsWith("LockImage") || l.StartsWith("UpgradeSpeed"));
    }

    [Fact]
    public void BackClosesTheTopDialogFirst()
    {
        // Three dialogs stack: Options, Colour, then the plate warning. Each Escape closes the
        // topmost; the fourth, with none left, opens the quit dialog.
        var s = Shows(PlayerRun.InGarage(PlayerRun.NewDataDir(), "press OptionsButton", "press ChangeColorButton", "press LicensePlateButton",
            "key Escape", "show", "key Escape", "show", "key Escape", "show", "key Escape", "show"));
        Assert.DoesNotContain("WarningWidget", s[0]);
        Assert.Contains("OptionsWidget", s[0]);
        Assert.DoesNotContain("OptionsWidget", s[1]);
        Assert.Contains(s[1], l => l.StartsWith("ColorWidget "));
        Assert.DoesNotContain(s[2], l => l.StartsWith("ColorWidget "));
        Assert.DoesNotContain("QuitWidget", s[2]);
        Assert.Contains("QuitWidget", s[3]);
    }
}
