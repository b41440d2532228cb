using UnityEngine;

/// <summary>
/// Lays out the garage scene: GuiInGarage with its screen objects as placeholders, grouped under
/// their dialogs and buttons as the editor's scene had them, GarageManager, the car repository and
/// the upgrades.
/// </summary>
public static class GarageScene
{
    /// <summary>
    /// Where GuiInGarage's objects sit, as rows for SceneBuilder.Group.
    /// </summary>
    private static readonly string[][] Groups =
    {
        new[] { "WidgetYesNo", "WidgetYesNo" },
        new[] { "WarningWidget", "WarningWidget" },
        new[] { "QuitWidget", "QuitWidget" },
        new[] { "RateWidgetNon", "RateWidgetNon" },
        new[] { "OptionsWidget", "OptionsWidget" },
        // Its Save, Load and Close buttons and Local and Cloud labels; not SavedGamesButton.
        new[] { "SavedGamesWidget", "SavedGamesS", "SavedGamesL", "SavedGamesC" },
        new[] { "SaveConfirmationWidget", "SaveConfirmation" },
        new[] { "GameModeMenu", "GameMode" },
        new[] { "MapSelectionMenu", "MapSelectionTrack" },
        new[] { "MapSelectionMenuTimeTrial", "MapSelectionTimeTrial" },
        new[] { "MultiplayerMenu", "MultiplayerRandom", "MultiplayerFriend" },
        new[] { "MultiplayerSetupProgressWidget", "MultiplayerSetupProgress" },
        new[] { "ColorWidget", "ColorWidget" },
        new[] { "PlayButton", "PlayButtonLabel" },
        new[] { "BackButton", "BackButtonLabel" },
        new[] { "AddMoneyButton", "AddMoneyButtonSprite" },
        new[] { "LockImage", "Buy" },
        new[] { "UpgradeSpeedButton", "UpgradeSpeedPrice" },
        new[] { "UpgradeHandlingButton", "UpgradeHandlingPrice" },
        new[] { "UpgradeBrakingButton", "UpgradeBrakingPrice" },
        new[] { "UpgradeNitroButton", "UpgradeNitroPrice" },
        new[] { "LicensePlateButton", "LicensePlateLabel" },
        new[] { "BottomLeftButtonsGroup", "OptionsButton", "SavedGamesButton", "LeaderboardsButton", "AchievementsButton" },
        new[] { "Screen", "Speed", "Handling", "Braking", "Nitro", "Upgrade", "ChangeColorButton", "LicensePlateButton" },
        new[] { "TopLeftGrouping", "Screen" }
    };

    public static void Build()
    {
        GuiInGarage gui = SceneBuilder.Create<GuiInGarage>("GuiInGarage");

        // The stat bars and the colour buttons measure the width of their parent's sprite.
        UISprite screen = new GameObject("Screen").AddComponent<UISprite>();
        screen.width = 600;
        screen.transform.parent = gui.transform;
        gui.ColorWidget.AddComponent<UISprite>().width = 600;

        // The template colour button: the garage copies it once per colour.
        gui.ColorWidgetColorButton.gameObject.AddComponent<ColorUIButton>();
        gui.ColorWidgetColorButton.width = 60;
        gui.ColorWidgetColorButton.height = 60;

        gui.FPS.AddComponent<UILabel>();
        gui.FPS.AddComponent<HudFps>();

        // The garage starts in single player and a random match, so their buttons start highlighted.
        foreach (UISprite button in new[] { gui.GameModeSinglePlayerButton, gui.MultiplayerRandomButton })
        {
            button.color = Color.green;
            button.spriteName = "FlatBold";
        }

        SceneBuilder.Group(gui.transform, Groups);

        SceneBuilder.Hide("WidgetYesNo", "WarningWidget", "QuitWidget", "RateWidgetNon", "OptionsWidget",
            "SavedGamesWidget", "SaveConfirmationWidget", "ColorWidget", "RateButtonNon", "GameModeMenu",
            "MapSelectionMenu", "MapSelectionMenuTimeTrial", "MultiplayerMenu", "MultiplayerSetupProgressWidget",
            "MultiplayerSetupProgressFailLabel", "GuiBlocker");

        new GameObject("GarageManager").AddComponent<GarageManager>();
        Cars.BuildRepository();
        Cars.BuildUpgrades();
    }
}
