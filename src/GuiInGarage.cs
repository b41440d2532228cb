/*
 * Runs the garage menu screen. Start hooks every NGUI button's GuiEventForwarder.Pressed event to
 * a handler. The handlers open and close popups and step through a small menu state machine: car
 * selection, game mode, multiplayer choice, then matchmaking status. The last step loads a race
 * scene asynchronously. Money, owned cars, colors, options and the license plate live in the
 * static Registry; handlers that change them call Registry.Save and RefreshGui so labels, upgrade
 * buttons and stat bars stay current. Cloud saves, sign-in and room connection arrive as
 * NetworkUtils.Rtm events, which Start subscribes and OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Start calls GetComponent on almost every serialized field below with no null checks, so each one
/// must be assigned in the scene or Start throws before the menu is set up.
/// </summary>
public class GuiInGarage : MonoBehaviour
{
    /// <summary>
    /// The garage screens. SetMenuState turns each value into one visible menu group, and
    /// mMenuState holds the current value.
    /// </summary>
    public enum EnMenuState
    {
        CarSelection,
        GameModeSelection,
        MapSelection,
        MultiplayerSelection,
        MultiplayerStatus
    }

    /// <summary>
    /// Tells WidgetYesButton_Pressed what the shared yes/no popup should do. Non means nothing is
    /// pending, and CloseWidget sets it back to Non after every answer.
    /// </summary>
    private enum EnWidgetFunction
    {
        Non,
        Upgrade,
        BuyCar,
        WatchAd
    }

    /// <summary>
    /// One confirmation popup serves both directions, so the chosen direction is kept here between
    /// pressing Save or Load and pressing Yes.
    /// </summary>
    private enum EnSavedGamesAction
    {
        SaveToCloud,
        LoadFromCloud
    }

    /// <summary>
    /// Read by Next when leaving the multiplayer choice: Friend sends an invite through
    /// InviteFriend1v1, anything else starts QuickMatch1v1.
    /// </summary>
    private enum EnMultiplayerType
    {
        Random,
        Friend
    }

    /// <summary>
    /// Switched on by LoadGame once the race scene starts loading, alongside the loading icon and
    /// bar.
    /// </summary>
    public GameObject GuiBlocker;

    public UISprite PlayButton;
    public UILabel PlayButtonLabel;

    public UISprite LoadingIcon;
    public UISprite LoadingBar;

    public UILabel MoneyLabel;
    public UISprite AddMoneyButton;
    public UISprite AddMoneyButtonSprite;

    public UISprite BackButton;
    public UILabel BackButtonLabel;

    public UISprite OptionsButton;
    public UISprite SavedGamesButton;
    public UISprite LeaderboardsButton;
    public UISprite AchievementsButton;
    public GameObject BottomLeftButtonsGroup;

    public UILabel HintLabel;

    public UISprite NextCarButton;
    public UISprite PreviousCarButton;

    /// <summary>
    /// Shown by RefreshGui whenever the current car is not in Registry.OwnedCars.
    /// </summary>
    public UISprite LockImage;

    public UISprite BuyButton;
    public UILabel BuyPriceLabel;
    public UISprite ChangeColorButton;

    /// <summary>
    /// Each stat row has a bar whose width RefreshGui sets to the car's score times the parent
    /// sprite's width, plus a potential marker positioned along the same parent.
    /// </summary>
    public UISprite SpeedValue;
    public UISprite SpeedPotential;
    public UISprite UpgradeSpeedButton;
    public UILabel UpgradeSpeedPrice;

    public UISprite HandlingValue;
    public UISprite HandlingPotential;
    public UISprite UpgradeHandlingButton;
    public UILabel UpgradeHandlingPrice;

    public UISprite BrakingValue;
    public UISprite BrakingPotential;
    public UISprite UpgradeBrakingButton;
    public UILabel UpgradeBrakingPrice;

    public UISprite NitroValue;
    public UISprite NitroPotential;
    public UISprite UpgradeNitroButton;
    public UILabel UpgradeNitroPrice;

    public GameObject TopLeftGrouping;

    public GameObject WidgetYesNo;
    public UILabel WidgetYesNoTitleLabel;
    public UILabel WidgetYesNoDescLabel;
    public GameObject WidgetYesNoButtonYes;
    public GameObject WidgetYesNoButtonNo;

    public GameObject WarningWidget;
    public UILabel WarningWidgetTitleLabel;
    public UILabel WarningWidgetDescriptionLabel;
    public GameObject WarningWidgetOkButton;

    public GameObject QuitWidget;
    public GameObject QuitWidgetQuitButton;
    public GameObject QuitWidgetCancelButton;
    public GameObject QuitWidgetCommercialButton;

    public GameObject RateWidgetNon;
    public GameObject RateWidgetNonButtonRate;
    public GameObject RateWidgetNonButtonCancel;

    public GameObject OptionsWidget;
    public UISprite OptionsWidgetMirrorsButton;
    public UILabel OptionsWidgetMirrorsButtonLabel;
    public UISprite OptionsWidgetSoundButton;
    public UILabel OptionsWidgetSoundButtonLabel;
    public UISprite OptionsWidgetTransmissionButton;
    public UILabel OptionsWidgetTransmissionButtonLabel;
    public UISprite OptionsWidgetCloseButton;

    public GameObject SavedGamesWidget;
    public UISprite SavedGamesSaveButton;
    public UISprite SavedGamesLoadButton;
    public UISprite SavedGamesCloseButton;
    public UILabel SavedGamesLocalMoneyLabel;
    public UILabel SavedGamesLocalCarCountLabel;
    public UILabel SavedGamesCloudMoneyLabel;
    public UILabel SavedGamesCloudCarCountLabel;

    public GameObject SaveConfirmationWidget;
    public UISprite SaveConfirmationYesButton;
    public UISprite SaveConfirmationNoButton;
    public UILabel SaveConfirmationLabel;

    public GameObject GameModeMenu;
    public UISprite GameModeSinglePlayerButton;
    public UISprite GameModeMultiplayerButton;

    public GameObject MapSelectionMenu;
    public UISprite MapSelectionTrackLongYardButton;
    public UISprite MapSelectionTrackThrillButton;

    public GameObject MapSelectionMenuTimeTrial;
    public UISprite MapSelectionTimeTrialTrackLongYardButton;
    public UISprite MapSelectionTimeTrialTrackThrillButton;
    public UISprite MapSelectionTimeTrialTrackThrill2Button;

    public GameObject MultiplayerMenu;
    public UISprite MultiplayerRandomButton;
    public UISprite MultiplayerFriendButton;

    public GameObject MultiplayerSetupProgressWidget;
    public UILabel MultiplayerSetupProgressLabel;
    public GameObject MultiplayerSetupProgressFailLabel;
    public GameObject MultiplayerSetupProgressProgressSprite;

    public GameObject ColorWidget;
    public UISprite ColorWidgetColorButton;
    public UISprite ColorWidgetApplyColorButton;
    public UISprite ColorWidgetCloseButton;

    public UISprite SignInOutSprite;

    public GameObject RateButtonNon;

    public AudioClip MoneySound;

    public GameObject LicensePlateButton;
    public UILabel LicensePlateLabel;

    public string InfoLink;

    /// <summary>
    /// Turned on or off in RefreshGui to match Registry.ShowFPS, which the hidden money-label
    /// gesture toggles.
    /// </summary>
    public GameObject FPS;

    /// <summary>
    /// Null until LoadGame starts a scene load. While it is set, Update moves the loading bar and
    /// icon from its progress and skips the Escape and Print key handling.
    /// </summary>
    private AsyncOperation mLoadLevelOp;
    /// <summary>
    /// Works together with mAboutToUpgrade: both are written when a popup opens and cleared by
    /// CloseWidget, so a Yes only acts on what the current popup was opened for.
    /// </summary>
    private EnWidgetFunction mWidgetFunction;
    private string mAboutToUpgrade;

    /// <summary>
    /// Set by the Save or Load button before SaveConfirmationWidget is shown, then read by
    /// SaveConfirmationYesButton_Pressed.
    /// </summary>
    private EnSavedGamesAction mSavedGamesAction;

    /// <summary>
    /// On-screen keyboard opened by LicensePlateButton_Pressed. Update polls it each frame until
    /// done, stores the text, then sets this back to null.
    /// </summary>
    private TouchScreenKeyboard mKeyboard;

    /// <summary>
    /// A color the player has previewed on the car but not paid for. Null means nothing has been
    /// picked since the color widget opened, and ColorWidgetApplyColorButton_Pressed then does
    /// nothing.
    /// </summary>
    private ColorInfo mColorToBeApplied;

    /// <summary>
    /// Counts presses on the money label. It is never reset on a timer, so ten presses spread over
    /// any length of time on this screen toggle the FPS display.
    /// </summary>
    private int mMoneyLabelButtonPressCount;

    /// <summary>
    /// Holds its default, the first enum value CarSelection, until Start calls SetMenuState.
    /// </summary>
    private EnMenuState mMenuState;
    /// <summary>
    /// Screens to return to on Back. SetMenuState pushes the current screen only when asked to, and
    /// Back pops one.
    /// </summary>
    private Stack<EnMenuState> mPreviousMenuState;

    /// <summary>
    /// Defaults to Random until the friend button is pressed, so Next starts a quick match if the
    /// player never picks.
    /// </summary>
    private EnMultiplayerType mMultiplayerType;

    /// <summary>
    /// Makes Update run its one-time setup on the first frame only.
    /// </summary>
    private bool mFirstUpdate = true;

    /// <summary>
    /// Affordable upgrade or buy buttons are tinted green and unaffordable ones red, both at alpha
    /// 192 of 255. The buttons stay pressable either way.
    /// </summary>
    private Color UpgradeValidButtonColor = new Color32(157, 255, 0, 192);
    private Color UpgradeInvalidButtonColor = new Color32(255, 0, 0, 192);

    /// <summary>
    /// Scene name passed to LoadSceneAsync. Every caller of LoadGame assigns it first (Next or
    /// Rtm_RoomConnectedEvent), so this initial value is only a default.
    /// </summary>
    private string mTrackName = "t1";

    /// <summary>
    /// One-time setup. It wires all handlers, builds the color palette and applies saved audio. It
    /// sets the first menu screen and single-player mode, then connects to the online service if
    /// present. Finally it syncs option labels and starts the polling coroutines.
    /// mPreviousMenuState has to be created first, because button handlers and Back use it.
    /// </summary>
    private void Start()
    {
        mPreviousMenuState = new Stack<EnMenuState>();

        // Each button carries a GuiEventForwarder whose Pressed event passes a bool. Every handler
        // below acts only when that bool is true.
        PlayButton.GetComponent<GuiEventForwarder>().Pressed += PlayButton_Pressed;
        AddMoneyButton.GetComponent<GuiEventForwarder>().Pressed += AddMoneyButton_Pressed;

        NextCarButton.GetComponent<GuiEventForwarder>().Pressed += NextCarButton_Pressed;
        PreviousCarButton.GetComponent<GuiEventForwarder>().Pressed += PreviousCarButton_Pressed;

        BackButton.GetComponent<GuiEventForwarder>().Pressed += BackButton_Pressed;
        OptionsButton.GetComponent<GuiEventForwarder>().Pressed += OptionsButton_Pressed;
        SavedGamesButton.GetComponent<GuiEventForwarder>().Pressed += SavedGamesButton_Pressed;
        LeaderboardsButton.GetComponent<GuiEventForwarder>().Pressed += LeaderboardsButton_Pressed;
        AchievementsButton.GetComponent<GuiEventForwarder>().Pressed += AchievementsButton_Pressed;

        UpgradeSpeedButton.GetComponent<GuiEventForwarder>().Pressed += UpgradeSpeedButton_Pressed;
        UpgradeHandlingButton.GetComponent<GuiEventForwarder>().Pressed += UpgradeHandlingButton_Pressed;
        UpgradeBrakingButton.GetComponent<GuiEventForwarder>().Pressed += UpgradeBrakingButton_Pressed;
        UpgradeNitroButton.GetComponent<GuiEventForwarder>().Pressed += UpgradeNitroButton_Pressed;

        BuyButton.GetComponent<GuiEventForwarder>().Pressed += BuyButton_Pressed;
        ChangeColorButton.GetComponent<GuiEventForwarder>().Pressed += ChangeColorButton_Pressed;
        MoneyLabel.GetComponent<GuiEventForwarder>().Pressed += MoneyLabelButton_Pressed;

        WidgetYesNoButtonYes.GetComponent<GuiEventForwarder>().Pressed += WidgetYesButton_Pressed;
        WidgetYesNoButtonNo.GetComponent<GuiEventForwarder>().Pressed += WidgetNoButton_Pressed;

        WarningWidgetOkButton.GetComponent<GuiEventForwarder>().Pressed += WarningWidgetOkButton_Pressed;

        QuitWidgetCancelButton.GetComponent<GuiEventForwarder>().Pressed += QuitWidgetCancelButton_Pressed;
        QuitWidgetQuitButton.GetComponent<GuiEventForwarder>().Pressed += QuitWidgetQuitButton_Pressed;
        QuitWidgetCommercialButton.GetComponent<GuiEventForwarder>().Pressed += QuitWidgetCommercialButton_Pressed;

        RateButtonNon.GetComponent<GuiEventForwarder>().Pressed += RateButtonNon_Pressed;
        RateWidgetNonButtonRate.GetComponent<GuiEventForwarder>().Pressed += RateWidgetNonButtonRate_Pressed;
        RateWidgetNonButtonCancel.GetComponent<GuiEventForwarder>().Pressed += RateWidgetNonButtonCancel_Pressed;

        OptionsWidgetMirrorsButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetMirrorsButton_Pressed;
        OptionsWidgetSoundButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetSoundButton_Pressed;
        OptionsWidgetTransmissionButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetTransmissionButton_Pressed;
        OptionsWidgetCloseButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetCloseButton_Pressed;

        SavedGamesSaveButton.GetComponent<GuiEventForwarder>().Pressed += SavedGamesSaveButton_Pressed;
        SavedGamesLoadButton.GetComponent<GuiEventForwarder>().Pressed += SavedGamesLoadButton_Pressed;
        SavedGamesCloseButton.GetComponent<GuiEventForwarder>().Pressed += SavedGamesCloseButton_Pressed;

        SaveConfirmationYesButton.GetComponent<GuiEventForwarder>().Pressed += SaveConfirmationYesButton_Pressed;
        SaveConfirmationNoButton.GetComponent<GuiEventForwarder>().Pressed += SaveConfirmationNoButton_Pressed;

        GameModeSinglePlayerButton.GetComponent<GuiEventForwarder>().Pressed += GameModeSinglePlayerButton_Pressed;
        GameModeMultiplayerButton.GetComponent<GuiEventForwarder>().Pressed += GameModeMultiplayerButton_Pressed;

        MapSelectionTrackLongYardButton.GetComponent<GuiEventForwarder>().Pressed += MapSelectionTrackLongYardButton_Pressed;
        MapSelectionTrackThrillButton.GetComponent<GuiEventForwarder>().Pressed += MapSelectionTrackThrillButton_Pressed;

        MapSelectionTimeTrialTrackLongYardButton.GetComponent<GuiEventForwarder>().Pressed += MapSelectionTimeTrialTrackLongYardButton_Pressed;
        MapSelectionTimeTrialTrackThrillButton.GetComponent<GuiEventForwarder>().Pressed += MapSelectionTimeTrialTrackThrillButton_Pressed;
        MapSelectionTimeTrialTrackThrill2Button.GetComponent<GuiEventForwarder>().Pressed += MapSelectionTimeTrialTrackThrill2Button_Pressed;

        MultiplayerRandomButton.GetComponent<GuiEventForwarder>().Pressed += MultiplayerRandomButton_Pressed;
        MultiplayerFriendButton.GetComponent<GuiEventForwarder>().Pressed += MultiplayerFriendButton_Pressed;

        SignInOutSprite.GetComponent<GuiEventForwarder>().Pressed += SignInOutSprite_Pressed;

        LicensePlateButton.GetComponent<GuiEventForwarder>().Pressed += LicensePlateButton_Pressed;

        // Must run before any color is chosen, since it gives every palette button its color and
        // press handler.
        SetupColorWidget();

        // OnRewarded is reached through the class name, so it is a static event. OnDestroy removes
        // the handler, otherwise the static event would keep calling this component after the
        // scene is gone.
        AdmobHandler.HideBanner();
        AdmobHandler.OnRewarded += OnAdmobRewarded;

        // Registry.Music above 0.5 counts as sound on. SetSoundActive only ever stores 0 or 1, so
        // in practice this is an on/off flag.
        if (Registry.Music > 0.5f)
        {
            AudioListener.volume = 1f;
        }
        else
        {
            AudioListener.volume = 0f;
        }

        // False keeps the starting screen off the back stack. Back on CarSelection then opens the
        // quit popup instead of popping.
        SetMenuState(EnMenuState.CarSelection, false);

        // GameManager.GameMode is static, and Rtm_RoomConnectedEvent sets it to Multi before a
        // race. Resetting it here makes each visit to the garage start in single-player.
        GameManager.GameMode = GameManager.EnGameMode.Single;

        // With no Rtm object, every online feature is skipped. The button handlers below also
        // check for null before using it.
        if (NetworkUtils.Rtm != null)
        {
            NetworkUtils.Rtm.RoomConnectedEvent += Rtm_RoomConnectedEvent;
            NetworkUtils.Rtm.SavedGamesLoadedEvent += Rtm_SavedGamesLoadedEvent;
            NetworkUtils.Rtm.SavedGamesWrittenEvent += Rtm_SavedGamesWrittenEvent;
            NetworkUtils.Rtm.SavedGamesCanceled += Rtm_SavedGamesCanceledEvent;

            // On the very first run the connect is interactive and the mirrors default is chosen.
            // Both the cleared flag and the mirrors choice are saved, so later runs take the
            // silent-connect branch.
            if (Registry.IsGameFirstRun)
            {
                NetworkUtils.Rtm.Connect();
                Registry.IsGameFirstRun = false;
                //Is high resolution then default mirrors on
                if (Screen.height > 1000)
                {
                    // Screens taller than 1000 pixels, for example 1080, start with mirrors on; a
                    // 720-pixel screen starts with them off.
                    Registry.MirrorsActive = true;
                }
                else
                {
                    Registry.MirrorsActive = false;
                }
                Registry.Save();
            }
            else
            {
                NetworkUtils.Rtm.ConnectSilent();
            }
        }

        UpdateGuiForSound();
        UpdateGuiForMirrors();
        UpdateGuiForTransmission();

        // Shows the stored plate. Update changes the plate and this label once an on-screen
        // keyboard edit finishes.
        LicensePlateLabel.text = Registry.LicensePlate;

        // The ad sprite stays hidden until WatchAdsButtonCoroutine first checks availability, 0.3
        // seconds after Start.
        AddMoneyButtonSprite.gameObject.SetActive(false);
        StartCoroutine(WatchAdsButtonCoroutine());

        StartCoroutine(HalfSecCoroutine());

        // The rate button appears only when the game has not been rated, this is not the first
        // garage load of the run, and money is at least 5000.
        if(!Registry.GameRated && !GarageManager.GarageFirstLoadInThisRun && Registry.Money>=5000)
        {
            RateButtonNon.SetActive(true);
        }

        // Cleared after the rate check above, so that check sees the real first-load value. Every
        // later garage load in the same run counts as a return.
        GarageManager.GarageFirstLoadInThisRun = false;
    }

    /// <summary>
    /// Removes the handlers Start added to the static ad event and the Rtm events. Events that
    /// outlive this scene would otherwise keep calling a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        AdmobHandler.OnRewarded -= OnAdmobRewarded;

        if (NetworkUtils.Rtm != null)
        {
            NetworkUtils.Rtm.RoomConnectedEvent -= Rtm_RoomConnectedEvent;
            NetworkUtils.Rtm.SavedGamesLoadedEvent -= Rtm_SavedGamesLoadedEvent;
            NetworkUtils.Rtm.SavedGamesWrittenEvent -= Rtm_SavedGamesWrittenEvent;
            NetworkUtils.Rtm.SavedGamesCanceled -= Rtm_SavedGamesCanceledEvent;
        }
    }

    /// <summary>
    /// Fills the color widget with one button per entry in UpgradeManager.Instance.Colors, laid out
    /// in rows. The template button is used for the first color and cloned for the rest. Example
    /// with a parent width of 600 and button width of 50: startX = -300 + 60 = -240 and the step is
    /// 75, so buttons sit at x = -240 through 210. The next x, 285, passes 600/2 - 20 = 280, so the
    /// row wraps and y drops from 73 by 1.5 times the button height.
    /// </summary>
    private void SetupColorWidget()
    {
        ColorWidgetCloseButton.GetComponent<GuiEventForwarder>().Pressed += ColorWidgetCloseButton_Pressed;
        ColorWidgetApplyColorButton.GetComponent<GuiEventForwarder>().Pressed += ColorWidgetApplyColorButton_Pressed;

        Transform parent = ColorWidgetColorButton.transform.parent;
        UIWidget parentWidget = parent.GetComponent<UIWidget>();

        bool first = true;

        float startX = -parentWidget.width/2 + ColorWidgetColorButton.width*1.2f;
        float startY = 73;
        float posX = startX;
        float posY = startY;

        foreach(ColorInfo color in UpgradeManager.Instance.Colors)
        {
            ColorUIButton colorButton = null;

            //Create first button also
            if (first)
            {
                // The template needs a ColorUIButton component. If Colors is empty, the template
                // keeps its scene color and gets no handler.
                colorButton = ColorWidgetColorButton.GetComponent<ColorUIButton>();
                first = false;
            }
            else
            {
                //Create other buttons
                GameObject colorButtonObject = Object.Instantiate(ColorWidgetColorButton.gameObject);
                colorButton = colorButtonObject.GetComponent<ColorUIButton>();
                // Setting Transform.parent keeps the clone's world transform. Its local scale and
                // rotation are therefore copied from the template again so every button matches.
                colorButton.transform.parent = parent;

                colorButton.transform.localScale = ColorWidgetColorButton.transform.localScale;
                colorButton.transform.localEulerAngles = ColorWidgetColorButton.transform.localEulerAngles;
            }

            colorButton.Color = color;
            colorButton.GetComponent<UISprite>().color = color.Color;
            // Every palette button shares this one handler, which finds the pressed button through
            // GuiEventForwarder.Sender.
            colorButton.Pressed += ColorWidgetColorButton_Pressed;

            colorButton.transform.localPosition = new Vector3(posX, posY, 0);
            posX += ColorWidgetColorButton.width*1.5f;

            // The test runs after the step, so it decides where the next button goes. A row wraps
            // as soon as the next x would pass 20 units inside the right edge.
            if (posX > parentWidget.width/2 - 20)
            {
                posX = startX;
                posY -= ColorWidgetColorButton.height*1.5f;
            }
        }
    }

    /// <summary>
    /// Only previews the color on the car and remembers it. Nothing is charged or saved until the
    /// apply button, and CloseColorWidget puts the saved color back if the player leaves.
    /// </summary>
    void ColorWidgetColorButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            // The 'as' cast gives null for any sender that is not a ColorUIButton, and such
            // presses are ignored.
            ColorUIButton button = GuiEventForwarder.Sender as ColorUIButton;
            if (null != button)
            {
                mColorToBeApplied = button.Color;
                GarageManager.Instance.CurrentCar.SetBodyColor(button.Color.Color);
            }
        }
    }

    /// <summary>
    /// Polls every 0.3 seconds for as long as this component lives, because ad availability can
    /// change at any time. Unity stops the loop when the object is destroyed.
    /// </summary>
    IEnumerator WatchAdsButtonCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.3f);
            AddMoneyButtonSprite.gameObject.SetActive(AdmobHandler.IsRewardedVideoAvailable());
        }
    }

    /// <summary>
    /// Keeps the sign-in button sprite in step with the authentication state at most 0.5 seconds
    /// late. That covers sign-in changes made by the press handler or by the service itself.
    /// </summary>
    IEnumerator HalfSecCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            if (NetworkUtils.Rtm != null)
            {
                if (NetworkUtils.Rtm.IsAuthenticated())
                {
                    SignInOutSprite.spriteName = "SignOut";
                }
                else
                {
                    SignInOutSprite.spriteName = "SignIn";
                }
            }
        }
    }

    /// <summary>
    /// Follows the OpenSavedGamesUI request made by SavedGamesButton_Pressed. It closes the
    /// "checking cloud" warning and opens the saved games popup, filling in cloud values from
    /// SavedGamesHelper next to local money and owned-car count for comparison.
    /// </summary>
    private void Rtm_SavedGamesLoadedEvent()
    {
        WarningWidget.SetActive(false);

        SavedGamesWidget.SetActive(true);

        SavedGamesCloudMoneyLabel.text = SavedGamesHelper.CloudMoney.ToString();
        SavedGamesCloudCarCountLabel.text = SavedGamesHelper.CloudCarCount.ToString();

        SavedGamesLocalMoneyLabel.text = Registry.Money.ToString();
        SavedGamesLocalCarCountLabel.text = Registry.OwnedCars.Count.ToString();
    }

    /// <summary>
    /// Arrives after SaveConfirmationYesButton_Pressed asked Rtm to write. The saved games popup
    /// closes and a success warning opens.
    /// </summary>
    private void Rtm_SavedGamesWrittenEvent()
    {
        SavedGamesWidget.SetActive(false);

        OpenWarningWidgetAsSavedToCloud();
    }

    /// <summary>
    /// A canceled saved-games request closes both the popup and the "checking cloud" warning opened
    /// by SavedGamesButton_Pressed.
    /// </summary>
    private void Rtm_SavedGamesCanceledEvent()
    {
        SavedGamesWidget.SetActive(false);
        WarningWidget.SetActive(false);
    }

    private void OnAdmobRewarded(int amount)
    {
        RewardForWatching(amount);
    }

    /// <summary>
    /// The amount comes from the ad callback. RefreshGui runs before the reward popup so the money
    /// label already shows the new total when the popup appears.
    /// </summary>
    private void RewardForWatching(int amount)
    {
        Registry.Money += amount;
        RefreshGui();
        OpenWarningWidgetAsAdReward(amount);
        Registry.Save();
        PlayMoneySound();
    }

    private void PlayMoneySound()
    {
        if(null!=MoneySound)
        {
            AudioSource.PlayClipAtPoint(MoneySound, Vector3.zero);
        }
    }

    /// <summary>
    /// Raised after Next starts a quick match or friend invite. On success the race scene is loaded
    /// in multiplayer mode; LoadGame still requires the current car to be owned. On failure the
    /// fail label shows only while the status screen is open, so a late failure after Back does not
    /// change another screen.
    /// </summary>
    private void Rtm_RoomConnectedEvent(bool success)
    {
        if (success)
        {
            mTrackName = "road1";
            MultiplayerSetupProgressProgressSprite.SetActive(false);
            GameManager.GameMode = GameManager.EnGameMode.Multi;
            LoadGame();
        }
        else
        {
            if (mMenuState == EnMenuState.MultiplayerStatus)
            {
                MultiplayerSetupProgressFailLabel.gameObject.SetActive(true);
                MultiplayerSetupProgressProgressSprite.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only records which upgrade was offered. The purchase happens in WidgetYesButton_Pressed, and
    /// CloseWidget clears the name again.
    /// </summary>
    private void OpenUpgradeWidget(string upgradeName)
    {
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Upgrade";
        WidgetYesNoDescLabel.text = "Do you want to upgrade?";
        mAboutToUpgrade = upgradeName;
        mWidgetFunction = EnWidgetFunction.Upgrade;
    }

    /// <summary>
    /// The lock image is hidden while the popup asks. CloseWidget's RefreshGui shows it again if
    /// the car is still not owned.
    /// </summary>
    private void OpenBuyCarWidget()
    {
        LockImage.gameObject.SetActive(false);
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Buy";
        WidgetYesNoDescLabel.text = "Do you want to buy this car?";
        mWidgetFunction = EnWidgetFunction.BuyCar;
    }

    private void OpenWatchAdConfirmationWidget()
    {
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Video";
        WidgetYesNoDescLabel.text = "Watch a Video Ad and get coins?";
        mWidgetFunction = EnWidgetFunction.WatchAd;
    }

    /// <summary>
    /// Clears any earlier preview so the apply button cannot charge for a color picked in a
    /// previous visit.
    /// </summary>
    private void OpenColorWidget()
    {
        mColorToBeApplied = null;
        ColorWidget.SetActive(true);
    }

    /// <summary>
    /// Puts the car back to the color name stored in Registry, which undoes an unpaid preview.
    /// After a purchase, SetCarColor has already stored the new name, so the car keeps the bought
    /// color.
    /// </summary>
    private void CloseColorWidget()
    {
        string color = Registry.GetCarColor(GarageManager.Instance.CurrentCar.name);
        Color savedColor = UpgradeManager.Instance.GetColor(color);
        GarageManager.Instance.CurrentCar.SetBodyColor(savedColor);

        mColorToBeApplied = null;
        ColorWidget.SetActive(false);
    }

    /// <summary>
    /// Each time the quit popup opens, an analytics event is sent, paired with the click event in
    /// QuitWidgetCommercialButton_Pressed.
    /// </summary>
    private void OpenQuitWidget()
    {
        QuitWidget.SetActive(true);

        Analytics.SendEvent(Analytics.EventCategory.CommercialHosted, Analytics.EventAction.CommercialShown, "ParkingOnline");
    }

    /// <summary>
    /// Resets the pending action so a later Yes press cannot repeat it. RefreshGui then redraws
    /// money, lock image and buttons after any purchase.
    /// </summary>
    private void CloseWidget()
    {
        WidgetYesNo.SetActive(false);
        mAboutToUpgrade = null;
        mWidgetFunction = EnWidgetFunction.Non;

        RefreshGui();
    }

    #region Quit Widget Functions
    void QuitWidgetCancelButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            QuitWidget.SetActive(false);
        }
    }

    void QuitWidgetQuitButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Application.Quit();
        }
    }

    void QuitWidgetCommercialButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            QuitWidget.SetActive(false);

            Analytics.SendEvent(Analytics.EventCategory.CommercialHosted, Analytics.EventAction.CommercialClickedFromQuit, "ParkingOnline");

            // Hides the quit popup, logs the click and opens an external URL; the app keeps
            // running.
            Application.OpenURL("market://details?id=com.calralio.parking");
        }
    }
    #endregion

    #region Game Mode Menu Functions
    /// <summary>
    /// The mode is stored in GameManager as soon as the button is pressed, and Next reads it. The
    /// green tint plus bold sprite marks the chosen button, and the other button is reset to white
    /// and plain.
    /// </summary>
    private void GameModeSinglePlayerButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            GameManager.GameMode = GameManager.EnGameMode.Single;

            GameModeSinglePlayerButton.color = Color.green;
            GameModeSinglePlayerButton.spriteName = "FlatBold";

            GameModeMultiplayerButton.color = Color.white;
            GameModeMultiplayerButton.spriteName = "Flat";
        }
    }

    private void GameModeMultiplayerButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            GameManager.GameMode = GameManager.EnGameMode.Multi;

            GameModeSinglePlayerButton.color = Color.white;
            GameModeSinglePlayerButton.spriteName = "Flat";

            GameModeMultiplayerButton.color = Color.green;
            GameModeMultiplayerButton.spriteName = "FlatBold";
        }
    }
    #endregion

    #region Map Selection Menu Functions

    /// <summary>
    /// The chosen track is kept only as the button tint. Next compares these colors with
    /// Color.green to pick the scene, so the exact color value matters.
    /// </summary>
    private void MapSelectionTrackLongYardButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            MapSelectionTrackLongYardButton.color = Color.green;
            MapSelectionTrackLongYardButton.spriteName = "FlatBold";

            MapSelectionTrackThrillButton.color = Color.white;
            MapSelectionTrackThrillButton.spriteName = "Flat";
        }
    }

    private void MapSelectionTrackThrillButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            MapSelectionTrackLongYardButton.color = Color.white;
            MapSelectionTrackLongYardButton.spriteName = "Flat";

            MapSelectionTrackThrillButton.color = Color.green;
            MapSelectionTrackThrillButton.spriteName = "FlatBold";
        }
    }

    /// <summary>
    /// Radio behavior across three buttons: the pressed one turns green and bold, and the other two
    /// go back to white and plain.
    /// </summary>
    private void MapSelectionTimeTrialTrackLongYardButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            MapSelectionTimeTrialTrackLongYardButton.color = Color.green;
            MapSelectionTimeTrialTrackLongYardButton.spriteName = "FlatBold";

            MapSelectionTimeTrialTrackThrillButton.color = Color.white;
            MapSelectionTimeTrialTrackThrillButton.spriteName = "Flat";

            MapSelectionTimeTrialTrackThrill2Button.color = Color.white;
            MapSelectionTimeTrialTrackThrill2Button.spriteName = "Flat";
        }
    }

    private void MapSelectionTimeTrialTrackThrillButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            MapSelectionTimeTrialTrackLongYardButton.color = Color.white;
            MapSelectionTimeTrialTrackLongYardButton.spriteName = "Flat";

            MapSelectionTimeTrialTrackThrillButton.color = Color.green;
            MapSelectionTimeTrialTrackThrillButton.spriteName = "FlatBold";

            MapSelectionTimeTrialTrackThrill2Button.color = Color.white;
            MapSelectionTimeTrialTrackThrill2Button.spriteName = "Flat";
        }
    }

    private void MapSelectionTimeTrialTrackThrill2Button_Pressed(bool pressed)
    {
        if (pressed)
        {
            MapSelectionTimeTrialTrackLongYardButton.color = Color.white;
            MapSelectionTimeTrialTrackLongYardButton.spriteName = "Flat";

            MapSelectionTimeTrialTrackThrillButton.color = Color.white;
            MapSelectionTimeTrialTrackThrillButton.spriteName = "Flat";

            MapSelectionTimeTrialTrackThrill2Button.color = Color.green;
            MapSelectionTimeTrialTrackThrill2Button.spriteName = "FlatBold";
        }
    }

    #endregion

    #region Multiplayer Menu Functions
    /// <summary>
    /// Stores the choice for Next and shows it with the same green/bold versus white/plain
    /// convention as the other choice buttons.
    /// </summary>
    void MultiplayerRandomButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            mMultiplayerType = EnMultiplayerType.Random;

            MultiplayerRandomButton.color = Color.green;
            MultiplayerRandomButton.spriteName = "FlatBold";

            MultiplayerFriendButton.color = Color.white;
            MultiplayerFriendButton.spriteName = "Flat";
        }
    }

    void MultiplayerFriendButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            mMultiplayerType = EnMultiplayerType.Friend;

            MultiplayerRandomButton.color = Color.white;
            MultiplayerRandomButton.spriteName = "Flat";

            MultiplayerFriendButton.color = Color.green;
            MultiplayerFriendButton.spriteName = "FlatBold";
        }
    }
    #endregion

    #region Sign In Out Functions

    /// <summary>
    /// Signs out when authenticated, otherwise starts an interactive connect. The button sprite is
    /// not changed here; HalfSecCoroutine updates it on its next tick.
    /// </summary>
    private void SignInOutSprite_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                if (NetworkUtils.Rtm.IsAuthenticated())
                {
                    //SignOut
                    NetworkUtils.Rtm.SignOut();
                }
                else
                {
                    //SignIn
                    NetworkUtils.Rtm.Connect();
                }
            }
        }
    }

    #endregion

    #region License Plate Functions
    /// <summary>
    /// Editing the plate needs at least five multiplayer wins, otherwise a warning explains the
    /// rule. The keyboard opens with the current plate as text, and Update picks up the result.
    /// </summary>
    void LicensePlateButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (Registry.MultiplayerWinCount >= 5)
            {
                mKeyboard = TouchScreenKeyboard.Open(Registry.LicensePlate);
            }
            else
            {
                OpenWarningWidgetAsLicensePlateWarning();
            }
        }
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Shows one screen: it optionally pushes the current screen for Back, resets the back label
    /// and ad-button tint, then sets every menu group for the new screen. mMenuState is assigned
    /// last, so the push stores the screen being left. Example: Next on CarSelection pushes
    /// CarSelection, then shows GameModeSelection.
    /// </summary>
    private void SetMenuState(EnMenuState state, bool addCurrentToPrevious)
    {
        if (addCurrentToPrevious)
        {
            mPreviousMenuState.Push(mMenuState);
        }

        BackButtonLabel.text = "BACK";
        // Black is the normal tint. The MultiplayerStatus case turns it grey, matching
        // AddMoneyButton_Pressed ignoring presses in that state.
        AddMoneyButtonSprite.color = Color.black;

        switch (state)
        {
            case EnMenuState.CarSelection:
                TopLeftGrouping.SetActive(true);
                BottomLeftButtonsGroup.SetActive(true);

                BackButton.gameObject.SetActive(false);
                PlayButton.gameObject.SetActive(true);
                NextCarButton.gameObject.SetActive(true);
                PreviousCarButton.gameObject.SetActive(true);

                GameModeMenu.SetActive(false);
                MapSelectionMenu.SetActive(false);
                MapSelectionMenuTimeTrial.SetActive(false);
                MultiplayerMenu.SetActive(false);
                MultiplayerSetupProgressWidget.SetActive(false);

                HintLabel.text = "CAR SELECTION";
                break;
            case EnMenuState.GameModeSelection:
                TopLeftGrouping.SetActive(false);
                BottomLeftButtonsGroup.SetActive(false);

                BackButton.gameObject.SetActive(true);
                PlayButton.gameObject.SetActive(true);
                NextCarButton.gameObject.SetActive(false);
                PreviousCarButton.gameObject.SetActive(false);

                GameModeMenu.SetActive(true);
                MapSelectionMenu.SetActive(false);
                MapSelectionMenuTimeTrial.SetActive(false);
                MultiplayerMenu.SetActive(false);
                MultiplayerSetupProgressWidget.SetActive(false);

                HintLabel.text = "GAME MODE SELECTION";
                break;
            case EnMenuState.MapSelection:
                TopLeftGrouping.SetActive(false);
                BottomLeftButtonsGroup.SetActive(false);

                BackButton.gameObject.SetActive(true);
                PlayButton.gameObject.SetActive(true);
                NextCarButton.gameObject.SetActive(false);
                PreviousCarButton.gameObject.SetActive(false);

                GameModeMenu.SetActive(false);
                MapSelectionMenu.SetActive(true);
                MapSelectionMenuTimeTrial.SetActive(false);
                MultiplayerMenu.SetActive(false);
                MultiplayerSetupProgressWidget.SetActive(false);

                HintLabel.text = "TRACK SELECTION";
                break;
            case EnMenuState.MultiplayerSelection:
                TopLeftGrouping.SetActive(false);
                BottomLeftButtonsGroup.SetActive(false);

                BackButton.gameObject.SetActive(true);
                PlayButton.gameObject.SetActive(true);
                NextCarButton.gameObject.SetActive(false);
                PreviousCarButton.gameObject.SetActive(false);

                GameModeMenu.SetActive(false);
                MapSelectionMenu.SetActive(false);
                MapSelectionMenuTimeTrial.SetActive(false);
                MultiplayerMenu.SetActive(true);
                MultiplayerSetupProgressWidget.SetActive(false);

                HintLabel.text = "MULTIPLAYER";
                break;
            // Each entry to the status screen hides the fail label and shows the spinner again,
            // clearing any earlier failure. Back is labeled CANCEL because Back leaves the room
            // from here.
            case EnMenuState.MultiplayerStatus:
                TopLeftGrouping.SetActive(false);
                BottomLeftButtonsGroup.SetActive(false);

                BackButton.gameObject.SetActive(true);
                PlayButton.gameObject.SetActive(false);
                NextCarButton.gameObject.SetActive(false);
                PreviousCarButton.gameObject.SetActive(false);

                GameModeMenu.SetActive(false);
                MapSelectionMenu.SetActive(false);
                MapSelectionMenuTimeTrial.SetActive(false);
                MultiplayerMenu.SetActive(false);
                MultiplayerSetupProgressWidget.SetActive(true);

                HintLabel.text = "MULTIPLAYER";
                BackButtonLabel.text = "CANCEL";

                MultiplayerSetupProgressFailLabel.gameObject.SetActive(false);
                MultiplayerSetupProgressProgressSprite.SetActive(true);

                AddMoneyButtonSprite.color = new Color32(128,128, 128, 255);
                break;
        }

        mMenuState = state;
    }

    /// <summary>
    /// Carries out the action the popup was opened for, then always calls CloseWidget. That resets
    /// the action so the same Yes cannot fire twice.
    /// </summary>
    private void WidgetYesButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            switch(mWidgetFunction)
            {
                case EnWidgetFunction.Upgrade:
                    if(!string.IsNullOrEmpty(mAboutToUpgrade))
                    {
                        // UpgradeCar reports whether the upgrade went through. The sound and
                        // Registry.Save only follow a true result, while the GUI is refreshed
                        // either way.
                        bool upgraded = UpgradeManager.Instance.UpgradeCar(mAboutToUpgrade, GarageManager.Instance.CurrentCar);

                        if(upgraded)
                        {
                            PlayMoneySound();
                            Registry.Save();
                        }

                        RefreshGui();
                    }
                    break;
                case EnWidgetFunction.BuyCar:
                    // Funds are checked again at confirmation because money can change while the
                    // popup is open, for example through an ad reward. The price is then deducted
                    // here.
                    if (Registry.Money >= GarageManager.Instance.CurrentCar.Price)
                    {
                        Registry.Money -= GarageManager.Instance.CurrentCar.Price;
                        PlayMoneySound();

                        // The Contains check keeps OwnedCars free of duplicate names if the same
                        // car is bought again.
                        if (!Registry.OwnedCars.Contains(GarageManager.Instance.CurrentCar.name))
                        {
                            Registry.OwnedCars.Add(GarageManager.Instance.CurrentCar.name);
                        }

                        Registry.Save();
                    }

                    RefreshGui();
                    break;
                case EnWidgetFunction.WatchAd:
                    // The ad may have become unavailable since the popup opened. Coins are not
                    // added here; they arrive later through OnAdmobRewarded.
                    if(AdmobHandler.IsRewardedVideoAvailable())
                    {
                        AdmobHandler.ShowRewardedVideo();
                    }
                    break;
            }

            CloseWidget();
        }
    }

    private void WidgetNoButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            CloseWidget();
        }
    }

    private void WarningWidgetOkButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            WarningWidget.SetActive(false);
        }
    }

    #region Rate Widget Functions

    void RateButtonNon_Pressed(bool pressed)
    {
        if (pressed)
        {
            RateWidgetNon.SetActive(true);
        }
    }

    void RateWidgetNonButtonRate_Pressed(bool pressed)
    {
        if (pressed)
        {
            // Setting GameRated and saving stops Start from showing the rate button on later
            // garage loads, and the button is hidden now as well.
            Application.OpenURL("market://details?id=com.calralio.racing");

            RateWidgetNon.SetActive(false);
            Registry.GameRated = true;
            Registry.Save();

            RateButtonNon.SetActive(false);
            RefreshGui();
        }
    }

    void RateWidgetNonButtonCancel_Pressed(bool pressed)
    {
        if (pressed)
        {
            RateWidgetNon.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Ignored on the matchmaking status screen, where SetMenuState also greys the ad sprite.
    /// </summary>
    private void AddMoneyButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (mMenuState != EnMenuState.MultiplayerStatus)
            {
                OpenWatchAdConfirmationWidget();
            }
        }
    }

    private void PlayButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Next();
        }
    }

    /// <summary>
    /// Does nothing unless there is a current car and it is owned. The owned car becomes
    /// Registry.CurrentCar and is saved, then LoadSceneAsync starts on mTrackName. The loading
    /// visuals and GuiBlocker are shown, and Update moves them with mLoadLevelOp.progress.
    /// </summary>
    private void LoadGame()
    {
        if(null!=GarageManager.Instance.CurrentCar)
        {
            if (Registry.OwnedCars.Contains(GarageManager.Instance.CurrentCar.name))
            {
                Registry.CurrentCar = GarageManager.Instance.CurrentCar.name;
                Registry.Save();

                SignInOutSprite.gameObject.SetActive(false);

                mLoadLevelOp = SceneManager.LoadSceneAsync(mTrackName);

                LoadingIcon.gameObject.SetActive(true);
                LoadingBar.gameObject.SetActive(true);

                // Puts the loading icon at the left edge, -screenSize.x / 2, before Update starts
                // moving it right.
                LoadingIcon.transform.localPosition = new Vector3(-NGUITools.screenSize.x / 2f, LoadingIcon.transform.localPosition.y, LoadingIcon.transform.localPosition.z);

                GuiBlocker.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Each car change redraws ownership, lock, prices and stat bars for the newly selected car.
    /// </summary>
    private void NextCarButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            GarageManager.Instance.NextCar();
            RefreshGui();
        }
    }

    private void PreviousCarButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            GarageManager.Instance.PreviousCar();
            RefreshGui();
        }
    }

    /// <summary>
    /// Opens the confirmation only when the car has a next speed upgrade and money covers its
    /// price; otherwise the press does nothing. IsNextUpgradeAvailable fills upgradeName through
    /// the ref argument. The three handlers below follow the same pattern for other stats.
    /// </summary>
    private void UpgradeSpeedButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != GarageManager.Instance.CurrentCar)
            {
                string upgradeName = null;
                if (UpgradeManager.Instance.IsNextUpgradeAvailable(GarageManager.Instance.CurrentCar.name, UpgradeManager.EnUpgradeType.Speed, ref upgradeName))
                {
                    int price = UpgradeManager.Instance.GetUpgradePrice(upgradeName);
                    if (Registry.Money >= price)
                    {
                        OpenUpgradeWidget(upgradeName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same checks as the speed button, for the handling upgrade.
    /// </summary>
    private void UpgradeHandlingButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != GarageManager.Instance.CurrentCar)
            {
                string upgradeName = null;
                if (UpgradeManager.Instance.IsNextUpgradeAvailable(GarageManager.Instance.CurrentCar.name, UpgradeManager.EnUpgradeType.Handling, ref upgradeName))
                {
                    int price = UpgradeManager.Instance.GetUpgradePrice(upgradeName);
                    if (Registry.Money >= price)
                    {
                        OpenUpgradeWidget(upgradeName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same checks as the speed button, for the braking upgrade.
    /// </summary>
    private void UpgradeBrakingButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != GarageManager.Instance.CurrentCar)
            {
                string upgradeName = null;
                if (UpgradeManager.Instance.IsNextUpgradeAvailable(GarageManager.Instance.CurrentCar.name, UpgradeManager.EnUpgradeType.Braking, ref upgradeName))
                {
                    int price = UpgradeManager.Instance.GetUpgradePrice(upgradeName);
                    if (Registry.Money >= price)
                    {
                        OpenUpgradeWidget(upgradeName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same checks as the speed button, for the nitro upgrade.
    /// </summary>
    private void UpgradeNitroButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != GarageManager.Instance.CurrentCar)
            {
                string upgradeName = null;
                if (UpgradeManager.Instance.IsNextUpgradeAvailable(GarageManager.Instance.CurrentCar.name, UpgradeManager.EnUpgradeType.Nitro, ref upgradeName))
                {
                    int price = UpgradeManager.Instance.GetUpgradePrice(upgradeName);
                    if (Registry.Money >= price)
                    {
                        OpenUpgradeWidget(upgradeName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The popup opens only when money covers the price. WidgetYesButton_Pressed checks again
    /// before deducting.
    /// </summary>
    private void BuyButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (Registry.Money >= GarageManager.Instance.CurrentCar.Price)
            {
                OpenBuyCarWidget();
            }
        }
    }

    private void ChangeColorButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            OpenColorWidget();
        }
    }

    /// <summary>
    /// Ten presses on the money label toggle the FPS display and save the setting. The counter then
    /// restarts from zero.
    /// </summary>
    void MoneyLabelButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            mMoneyLabelButtonPressCount++;
            if(mMoneyLabelButtonPressCount>=10)
            {
                mMoneyLabelButtonPressCount = 0;

                Registry.ShowFPS = !Registry.ShowFPS;
                Registry.Save();

                RefreshGui();
            }
        }
    }

    void ColorWidgetCloseButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            CloseColorWidget();
        }
    }

    /// <summary>
    /// Charges 6000 to make the previewed color permanent. Nothing happens without a preview, when
    /// the preview matches the saved color name, or when money is short; in those cases the widget
    /// stays open. Example: money 7000 and a new color leaves 1000, stores the name, closes the
    /// widget and refreshes the money label.
    /// </summary>
    void ColorWidgetApplyColorButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != mColorToBeApplied)
            {
                string color = Registry.GetCarColor(GarageManager.Instance.CurrentCar.name);
                if (!mColorToBeApplied.Name.Equals(color))
                {
                    if (Registry.Money >= 6000)
                    {
                        Registry.Money -= 6000;
                        PlayMoneySound();

                        Registry.SetCarColor(GarageManager.Instance.CurrentCar.name, mColorToBeApplied.Name);
                        Registry.Save();
                        // Closing after SetCarColor means the restore step in CloseColorWidget
                        // reads the new saved name and keeps the bought color.
                        CloseColorWidget();
                        RefreshGui();
                    }
                }
            }
        }
    }

    private void BackButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Back();
        }
    }

    private void OptionsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            OptionsWidget.SetActive(true);
        }
    }

    /// <summary>
    /// When signed in, a "checking cloud" warning is shown before the saved games UI opens.
    /// Rtm_SavedGamesLoadedEvent or Rtm_SavedGamesCanceledEvent later closes it. When not signed
    /// in, the press only starts an interactive connect.
    /// </summary>
    private void SavedGamesButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                if (NetworkUtils.Rtm.IsAuthenticated())
                {
                    OpenWarningWidgetAsCheckingCloud();
                    NetworkUtils.Rtm.OpenSavedGamesUI();
                }
                else
                {
                    NetworkUtils.Rtm.Connect();
                }
            }
        }
    }

    /// <summary>
    /// Stores only 1 or 0, and the 0.5 threshold used elsewhere turns that back into on or off. The
    /// listener volume changes at once, and the label is redrawn.
    /// </summary>
    void SetSoundActive(bool active)
    {
        if (active)
        {
            Registry.Music = 1f;
            AudioListener.volume = 1f;
        }
        else
        {
            Registry.Music = 0f;
            AudioListener.volume = 0f;
        }

        UpdateGuiForSound();
    }

    void UpdateGuiForMirrors()
    {
        if(Registry.MirrorsActive)
        {
            OptionsWidgetMirrorsButtonLabel.text = "On";
        }
        else
        {
            OptionsWidgetMirrorsButtonLabel.text = "Off";
        }
    }

    void UpdateGuiForSound()
    {
        if (Registry.Music > 0.5f)
        {
            OptionsWidgetSoundButtonLabel.text = "On";
        }
        else
        {
            OptionsWidgetSoundButtonLabel.text = "Off";
        }
    }

    /// <summary>
    /// Flips the flag in Registry without saving. OptionsWidgetCloseButton_Pressed saves it,
    /// together with the sound and transmission settings.
    /// </summary>
    void ChangeMirrorsActive()
    {
        Registry.MirrorsActive = !Registry.MirrorsActive;
        UpdateGuiForMirrors();
    }

    void UpdateGuiForTransmission()
    {
        if(Registry.AutomaticTransmisson)
        {
            OptionsWidgetTransmissionButtonLabel.text = "Auto";
        }
        else
        {
            OptionsWidgetTransmissionButtonLabel.text = "Manual";
        }
    }

    void OptionsWidgetMirrorsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            ChangeMirrorsActive();
        }
    }

    /// <summary>
    /// Toggles using the same 0.5 threshold as Start and UpdateGuiForSound.
    /// </summary>
    void OptionsWidgetSoundButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (Registry.Music > 0.5f)
            {
                SetSoundActive(false);
            }
            else
            {
                SetSoundActive(true);
            }
        }
    }

    /// <summary>
    /// Flips the transmission setting and its label. As with mirrors, saving waits for the options
    /// close button.
    /// </summary>
    void OptionsWidgetTransmissionButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Registry.AutomaticTransmisson = !Registry.AutomaticTransmisson;

            UpdateGuiForTransmission();
        }
    }

    /// <summary>
    /// The single point where option changes are written with Registry.Save before the options
    /// popup hides.
    /// </summary>
    void OptionsWidgetCloseButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Registry.Save();
            OptionsWidget.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Records the direction and asks for confirmation. The saved games popup is hidden so only one
    /// popup is open, and Back would close the confirmation.
    /// </summary>
    private void SavedGamesSaveButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            mSavedGamesAction = EnSavedGamesAction.SaveToCloud;
            SaveConfirmationLabel.text = "Cloud data will be overwritten. Continue?";
            SaveConfirmationWidget.SetActive(true);
            SavedGamesWidget.SetActive(false);
        }
    }

    private void SavedGamesLoadButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            mSavedGamesAction = EnSavedGamesAction.LoadFromCloud;
            SaveConfirmationLabel.text = "Local data will be overwritten. Continue?";
            SaveConfirmationWidget.SetActive(true);
            SavedGamesWidget.SetActive(false);
        }
    }

    void SavedGamesCloseButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            SavedGamesWidget.SetActive(false);
        }
    }

    /// <summary>
    /// Save asks Rtm to write, and success comes back through Rtm_SavedGamesWrittenEvent. Load
    /// calls SavedGamesHelper.SaveToRegistry right away, then reports success and refreshes the
    /// money label and buttons.
    /// </summary>
    void SaveConfirmationYesButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            SaveConfirmationWidget.SetActive(false);

            if (mSavedGamesAction == EnSavedGamesAction.SaveToCloud)
            {
                if (null != NetworkUtils.Rtm)
                {
                    NetworkUtils.Rtm.SaveToCloud();
                }
            }
            else if (mSavedGamesAction == EnSavedGamesAction.LoadFromCloud)
            {
                SavedGamesHelper.SaveToRegistry();
                OpenWarningWidgetAsLoadedFromCloud();
                RefreshGui();
            }
        }
    }

    void SaveConfirmationNoButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            SaveConfirmationWidget.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the leaderboards when signed in, otherwise starts an interactive connect; the player
    /// has to press again after signing in.
    /// </summary>
    private void LeaderboardsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                if (NetworkUtils.Rtm.IsAuthenticated())
                {
                    NetworkUtils.Rtm.OpenLeaderboardUI();
                }
                else
                {
                    NetworkUtils.Rtm.Connect();
                }
            }
        }
    }

    private void AchievementsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                if (NetworkUtils.Rtm.IsAuthenticated())
                {
                    NetworkUtils.Rtm.OpenAchievementsUI();
                }
                else
                {
                    NetworkUtils.Rtm.Connect();
                }
            }
        }
    }

    /// <summary>
    /// The back button and the bottom-left button group are shown alternately.
    /// </summary>
    private void SetBackButtonVisible(bool visible)
    {
        BottomLeftButtonsGroup.SetActive(!visible);
        BackButton.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Each frame: one-time setup on the first frame, the play label tint, the loading bar or the
    /// Escape and Print keys, the spinner, and finishing any keyboard edit. The first-frame block
    /// hides the loading visuals and draws the GUI once, deferred from Start to the first Update.
    /// </summary>
    void Update()
    {
        if (mFirstUpdate)
        {
            mFirstUpdate = false;

            LoadingIcon.gameObject.SetActive(false);
            LoadingBar.gameObject.SetActive(false);
            RefreshGui();
        }

        UpdateNextButtonColor();

        if (null != mLoadLevelOp)
        {
            // The bar uses a fixed width of 1280 units, and 0.05 is added so it is visible at zero
            // progress. Example: progress 0.45 becomes 0.5, giving a 640-wide bar and an icon x of
            // -640 + 640 = 0.
            float width = 1280;
            float progress = mLoadLevelOp.progress+0.05f;
            LoadingIcon.transform.localPosition = new Vector3(-width / 2f + width * progress, LoadingBar.transform.localPosition.y, LoadingBar.transform.localPosition.z);
            LoadingBar.width = (int)(width * progress);
        }
        else if(Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape behaves like the back button. Because this is an else-branch of the loading
            // check, it is ignored once a scene is loading.
            Back();
        }
        else if(Input.GetKeyUp(KeyCode.Print))
        {
            // Saves a screenshot named from the local time, for example 2024-01-31-18-05-09.png,
            // when Print is released.
            ScreenCapture.CaptureScreenshot(System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png");
        }

        // The spinner turns by -120 degrees per second about z for as long as it is active.
        if (MultiplayerSetupProgressProgressSprite.activeSelf)
            MultiplayerSetupProgressProgressSprite.transform.Rotate(0, 0, -Time.deltaTime * 120);

        if(null!=mKeyboard)
        {
            if(mKeyboard.done)
            {
                // An empty or null result is stored as an empty string. Other text is trimmed and
                // cut to 15 characters, so "  AB 123  " becomes "AB 123". The plate is saved,
                // shown on the label and applied to the current car, then mKeyboard is cleared so
                // this runs once.
                string license = mKeyboard.text;
                if (string.IsNullOrEmpty(license))
                {
                    license = string.Empty;
                }
                else
                {
                    license = license.Trim();
                    if(license.Length>15)
                    {
                        license = license.Substring(0, 15);
                    }
                }

                Registry.LicensePlate = license;
                Registry.Save();

                LicensePlateLabel.text = Registry.LicensePlate;

                if (null != GarageManager.Instance.CurrentCar)
                {
                    GarageManager.Instance.CurrentCar.SetLicensePlateGarage(Registry.LicensePlate);
                }

                mKeyboard = null;
            }
        }
    }

    /// <summary>
    /// Closes the topmost thing, checking in order: warning, options, color widget (restoring the
    /// saved color), quit, saved games, save confirmation and rate popups. With none open, on
    /// CarSelection it closes the yes/no popup or else opens the quit popup. On any other screen it
    /// leaves the room when on the status screen, then returns to the previous screen.
    /// </summary>
    private void Back()
    {
        if (WarningWidget.activeSelf)
        {
            WarningWidget.SetActive(false);
        }
        else if (OptionsWidget.activeSelf)
        {
            OptionsWidget.SetActive(false);
        }
        else if (ColorWidget.activeSelf)
        {
            CloseColorWidget();
        }
        else if (QuitWidget.activeSelf)
        {
            QuitWidget.SetActive(false);
        }
        else if (SavedGamesWidget.activeSelf)
        {
            SavedGamesWidget.SetActive(false);
        }
        else if (SaveConfirmationWidget.activeSelf)
        {
            SaveConfirmationWidget.SetActive(false);
        }
        else if (RateWidgetNon.activeSelf)
        {
            RateWidgetNon.SetActive(false);
        }
        else
        {
            if (mMenuState == EnMenuState.CarSelection)
            {
                if(WidgetYesNo.activeSelf)
                {
                    CloseWidget();
                }
                else
                {
                    OpenQuitWidget();
                }
            }
            else
            {
                if (mMenuState == EnMenuState.MultiplayerStatus)
                {
                    if (null != NetworkUtils.Rtm)
                    {
                        NetworkUtils.Rtm.LeaveRoom();
                    }
                }

                // An empty history falls back to car selection, so Back never fails on an empty
                // stack.
                EnMenuState state = EnMenuState.CarSelection;
                if (mPreviousMenuState.Count > 0)
                {
                    state = mPreviousMenuState.Pop();
                }

                // False keeps the popped screen from being pushed again, which would make Back
                // bounce between two screens.
                SetMenuState(state, false);
            }
        }
    }

    /// <summary>
    /// Moves forward from the current screen. Nothing happens without a current car.
    /// </summary>
    private void Next()
    {
        if (null != GarageManager.Instance.CurrentCar)
        {
            switch (mMenuState)
            {
                case EnMenuState.CarSelection:
                    // An unowned car cannot go further; UpdateNextButtonColor greys the play label
                    // to show it.
                    if (Registry.OwnedCars.Contains(GarageManager.Instance.CurrentCar.name))
                    {
                        SetMenuState(EnMenuState.GameModeSelection, true);
                    }
                    break;
                case EnMenuState.GameModeSelection:
                    // Multiplayer needs an Rtm object and an authenticated player. Without either,
                    // a warning explains the login requirement and the screen stays.
                    if (GameManager.GameMode == GameManager.EnGameMode.Multi)
                    {
                        if (null != NetworkUtils.Rtm)
                        {
                            if (NetworkUtils.Rtm.IsAuthenticated())
                            {
                                SetMenuState(EnMenuState.MultiplayerSelection, true);
                            }
                            else
                            {
                                OpenWarningWidgetAsMultiplayerWarning();
                            }
                        }
                        else
                        {
                            OpenWarningWidgetAsMultiplayerWarning();
                        }
                    }
                    else if (GameManager.GameMode == GameManager.EnGameMode.Single)
                    {
                        // Single-player goes straight to the race scene without the track choice
                        // screen.
                        mTrackName = "road1";
                        LoadGame();
                    }
                    break;
                case EnMenuState.MultiplayerSelection:
                    // The status screen is shown before matchmaking starts, so the spinner and
                    // label are visible at once. The variant comes from the scene name, and the
                    // result arrives through Rtm_RoomConnectedEvent.
                    SetMenuState(EnMenuState.MultiplayerStatus, true);

                    uint variant = GameManager.GenerateMultiplayerVariant("road1");
                    if (mMultiplayerType == EnMultiplayerType.Friend)
                    {
                        MultiplayerSetupProgressLabel.text = "Waiting for your friend to accept...";
                        NetworkUtils.InviteFriend1v1(variant);
                    }
                    else
                    {
                        MultiplayerSetupProgressLabel.text = "Searching for an opponent...";
                        NetworkUtils.QuickMatch1v1(variant);
                    }
                    break;
                case EnMenuState.MapSelection:
                    // The track choice is read back from the button tints. With no green button
                    // the fallback scene name is used.
                    if(MapSelectionTrackLongYardButton.color==Color.green)
                    {
                        mTrackName = "s";
                    }
                    else if (MapSelectionTrackThrillButton.color == Color.green)
                    {
                        mTrackName = "t1";
                    }
                    else
                    {
                        mTrackName = "road1";
                    }
                    LoadGame();
                    break;
            }
        }
    }

    private void OpenWarningWidgetAsMultiplayerWarning()
    {
        WarningWidgetTitleLabel.text = "Warning";
        WarningWidgetDescriptionLabel.text = "In order to play online race, you must login to games services.";
        WarningWidget.SetActive(true);
    }

    private void OpenWarningWidgetAsLicensePlateWarning()
    {
        WarningWidgetTitleLabel.text = "License Plate";
        WarningWidgetDescriptionLabel.text = "To modify license plate, you need to win 5 online races!";
        WarningWidget.SetActive(true);
    }

    private void OpenWarningWidgetAsAdReward(int amount)
    {
        WarningWidgetTitleLabel.text = "Reward";
        WarningWidgetDescriptionLabel.text = string.Format("You have won {0} cash!",amount);
        WarningWidget.SetActive(true);
    }

    private void OpenWarningWidgetAsSavedToCloud()
    {
        WarningWidgetTitleLabel.text = "Save";
        WarningWidgetDescriptionLabel.text = "Saved to cloud successfully!";
        WarningWidget.SetActive(true);
    }

    private void OpenWarningWidgetAsLoadedFromCloud()
    {
        WarningWidgetTitleLabel.text = "Load";
        WarningWidgetDescriptionLabel.text = "Loaded from cloud successfully!";
        WarningWidget.SetActive(true);
    }

    private void OpenWarningWidgetAsCheckingCloud()
    {
        WarningWidgetTitleLabel.text = "Saved Games";
        WarningWidgetDescriptionLabel.text = "Checking cloud, please wait...";
        WarningWidget.SetActive(true);
    }

    /// <summary>
    /// Called every frame. The label shows black for an owned car and grey for an unowned one.
    /// </summary>
    private void UpdateNextButtonColor()
    {
        if (null != GarageManager.Instance.CurrentCar)
        {
            if (Registry.OwnedCars.Contains(GarageManager.Instance.CurrentCar.name))
            {
                PlayButtonLabel.color = Color.black;
            }
            else
            {
                PlayButtonLabel.color = new Color32(128, 128, 128, 255);
            }
        }
    }

    /// <summary>
    /// Redraws money, FPS visibility and the current car's panel. An owned car shows its upgrade
    /// buttons and hides the lock. An unowned car hides the upgrades and shows the lock, its price
    /// and a green or red buy button. The stat bars are drawn in both cases.
    /// </summary>
    private void RefreshGui()
    {
        MoneyLabel.text = Registry.Money.ToString();
        FPS.SetActive(Registry.ShowFPS);
        if (null != GarageManager.Instance.CurrentCar)
        {
            if (Registry.OwnedCars.Contains(GarageManager.Instance.CurrentCar.name))
            {
                RefreshUpgradeButton(UpgradeSpeedButton, UpgradeSpeedPrice, UpgradeManager.EnUpgradeType.Speed);
                RefreshUpgradeButton(UpgradeHandlingButton, UpgradeHandlingPrice, UpgradeManager.EnUpgradeType.Handling);
                RefreshUpgradeButton(UpgradeBrakingButton, UpgradeBrakingPrice, UpgradeManager.EnUpgradeType.Braking);
                RefreshUpgradeButton(UpgradeNitroButton, UpgradeNitroPrice, UpgradeManager.EnUpgradeType.Nitro);

                LockImage.gameObject.SetActive(false);
            }
            else
            {
                UpgradeSpeedButton.gameObject.SetActive(false);
                UpgradeHandlingButton.gameObject.SetActive(false);
                UpgradeBrakingButton.gameObject.SetActive(false);
                UpgradeNitroButton.gameObject.SetActive(false);

                LockImage.gameObject.SetActive(true);

                BuyPriceLabel.text = GarageManager.Instance.CurrentCar.Price.ToString();

                if (Registry.Money >= GarageManager.Instance.CurrentCar.Price)
                {
                    BuyButton.color = UpgradeValidButtonColor;
                }
                else
                {
                    BuyButton.color = UpgradeInvalidButtonColor;
                }
            }

            // Width of the parent bar sprite. Example: width 200 and SpeedScore 0.4 give an
            // 80-wide value bar. A potential of 0.7 puts the marker at 0.7 * 200 - 100 = 40,
            // measured from the parent's center.
            float width = SpeedValue.transform.parent.GetComponent<UISprite>().width;

            SpeedValue.width = (int)(GarageManager.Instance.CurrentCar.SpeedScore * width);
            SpeedPotential.transform.localPosition = new Vector3(GarageManager.Instance.CurrentCar.SpeedScorePotential * width - width / 2f, 0, 0);
            
            width = HandlingValue.transform.parent.GetComponent<UISprite>().width;

            HandlingValue.width = (int)(GarageManager.Instance.CurrentCar.HandlingScore * width);
            HandlingPotential.transform.localPosition = new Vector3(GarageManager.Instance.CurrentCar.HandlingScorePotential * width - width / 2f, 0, 0);

            width = BrakingValue.transform.parent.GetComponent<UISprite>().width;

            BrakingValue.width = (int)(GarageManager.Instance.CurrentCar.BrakingScore * width);
            BrakingPotential.transform.localPosition = new Vector3(GarageManager.Instance.CurrentCar.BrakingScorePotential * width - width / 2f, 0, 0);

            width = NitroValue.transform.parent.GetComponent<UISprite>().width;

            NitroValue.width = (int)(GarageManager.Instance.CurrentCar.NitroScore * width);
            NitroPotential.transform.localPosition = new Vector3(GarageManager.Instance.CurrentCar.NitroScorePotential * width - width / 2f, 0, 0);
        }
    }

    /// <summary>
    /// Hides the button when the car has no next upgrade of this type. Otherwise it shows the
    /// button with the price, tinted green when affordable and red when not. The press handlers
    /// repeat the affordability check, so a red button does nothing.
    /// </summary>
    private void RefreshUpgradeButton(UISprite upgradeButton, UILabel upgradePriceLabel, UpgradeManager.EnUpgradeType upgradeType)
    {
        if (null != GarageManager.Instance.CurrentCar)
        {
            string upgradeName = null;
            if (UpgradeManager.Instance.IsNextUpgradeAvailable(GarageManager.Instance.CurrentCar.name, upgradeType, ref upgradeName))
            {
                upgradeButton.gameObject.SetActive(true);
                int price = UpgradeManager.Instance.GetUpgradePrice(upgradeName);
                upgradePriceLabel.text = price.ToString();

                if (Registry.Money >= price)
                {
                    upgradeButton.color = UpgradeValidButtonColor;
                }
                else
                {
                    upgradeButton.color = UpgradeInvalidButtonColor;
                }
            }
            else
            {
                upgradeButton.gameObject.SetActive(false);
            }
        }
    }

    #endregion
}
