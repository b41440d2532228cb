/*
 * Runs the in-race heads-up display and menus. Start connects each on-screen button's
 * GuiEventForwarder Pressed event to a handler and subscribes to GameManager, AdmobHandler and
 * NetworkUtils.Rtm events. Each frame, Update turns held-button flags, keys and tilt into calls on
 * the user's car, refreshes speed, nitro, combo, countdown and multiplayer results, and moves the
 * minimap. GameManager state changes switch between the pause menu, the running HUD and the
 * single-player or multiplayer finish widgets. Scene changes go through LoadLevel, and its pending
 * operation makes Update only draw the loading bar from then on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake publishes the one expected instance through Instance. Almost all behaviour is driven by
/// Unity callbacks, GuiEventForwarder presses and GameManager, AdmobHandler and Rtm events, not by
/// outside calls.
/// </summary>
public class GuiInGame : MonoBehaviour {

    public UILabel DebugLabel;
    public GameObject GuiBlocker;
    public GameObject UnderMenu;
    public GameObject OverMenu;
    public GameObject BrokenGlass;
    public GameObject Demo;
    public GameObject NotDemo;
              
    public UISprite LoadingIcon;
    public UISprite LoadingBar;
    public UILabel SpeedLabel;
    public UILabel GearLabel;
    public UILabel CountdownLabel;
    public UILabel WaitingForOpponentLabel;
    public UILabel ScoreLabel;
    public UILabel ScorePlusLabel;

    public GameObject Combo;
    public UILabel ComboLabel;
    public UISprite ComboStatus;

    public UIWidget BrakeButton;
    public UIWidget GasButton;  
    public UIWidget PauseButton;
    public UIWidget HornButton;
    public UIWidget NitroButton;
    public UISprite NitroFillSprite;
    public GameObject NitroFullLabel;
    public UIWidget ShiftUpButton;
    public UIWidget ShiftDownButton;

    public GameObject MinimapParentForManualGear;
    public GameObject MinimapParentForAutoGear;

    public UIWidget Minimap;
    public UIWidget MinimapSizeReference;

    public UISprite MinimapUserCar; 
    public UISprite MinimapOpponentCar;
   
    public UITweener TopMenu;
    public UITweener BottomMenu;
    public UIWidget PlayButton;
    public UILabel PlayButtonLabel;
    public UIWidget RestartButton;
    public UIWidget GarageButton;
    public UIWidget OptionsButton;
    public UILabel StatusLabel;

    public UISprite MusicButton;
    public UISprite MusicOffSprite;

    public UISprite LeaderboardsButton;
    public UISprite AchievementsButton;
                      
    public GameObject WidgetYesNo;
    public UILabel WidgetYesNoTitleLabel;
    public UILabel WidgetYesNoDescLabel;
    public GameObject WidgetYesNoButtonYes;
    public GameObject WidgetYesNoButtonNo;

    public GameObject FinishedWidget;
    public UILabel FinishedWidgetScoreLabel;
    public UILabel FinishedWidgetMoneyLabel;
    public UISprite FinishedWidgetShareButton;
    public UISprite FinishedWidgetQuitButton;
    public UISprite FinishedWidgetRestartButton;
    public UISprite FinishedWidgetLeaderboardsButton;
    public UILabel FinishedWidgetFPSLabel;

    public GameObject WatchVideoWidget;
    public UISprite WatchVideoWidgetWatchButton;
    public UISprite WatchVideoWidgetCancelButton;
    
    public GameObject MultiplayerFinishedWidget;
    public UILabel    MultiplayerFinishedTrackNameLabel;

    public UISprite   MultiplayerFinishedUserFrameSprite;
    public UILabel    MultiplayerFinishedUserOvertakesMoneyLabel;
    public UILabel    MultiplayerFinishedUserFinishedMoneyLabel;
    public UILabel    MultiplayerFinishedUserTotalMoneyLabel;
    public UILabel    MultiplayerFinishedUserFinishedMoneyLabel_ ;
    public UILabel    MultiplayerFinishedUserNameLabel;
    public GameObject MultiplayerFinishedUserWinnerLabel;
    public UILabel    MultiplayerFinishedUserStatusLabel;

    public UISprite   MultiplayerFinishedOpponentFrameSprite;
    public UILabel    MultiplayerFinishedOpponentOvertakesMoneyLabel;
    public UILabel    MultiplayerFinishedOpponentFinishedMoneyLabel;
    public UILabel    MultiplayerFinishedOpponentFinishedMoneyLabel_ ;
    public UILabel    MultiplayerFinishedOpponentTotalMoneyLabel;
    public UILabel    MultiplayerFinishedOpponentNameLabel;
    public GameObject MultiplayerFinishedOpponentWinnerLabel;
    public UILabel    MultiplayerFinishedOpponentStatusLabel;

    public UISprite   MultiplayerFinishedWidgetQuitButton;
    public UISprite   MultiplayerFinishedWidgetRaceAgainButton;

    public GameObject MultiplayerReadyWidget;
    public UILabel    MultiplayerReadyUserNameLabel;
    public UILabel    MultiplayerReadyOpponentNameLabel;

    public GameObject OptionsWidget;
    public UISprite OptionsWidgetMirrorsButton;
    public UILabel  OptionsWidgetMirrorsButtonLabel ;
    public UISprite OptionsWidgetSoundButton;
    public UILabel  OptionsWidgetSoundButtonLabel;
    public UISprite OptionsWidgetTransmissionButton;
    public UILabel  OptionsWidgetTransmissionButtonLabel;
    public UISprite OptionsWidgetCloseButton;

    public GameObject DisconnectedWidget;
    public UISprite   DisconnectedWidgetGarageButton;

    public AudioSource BeepSound;
    public AudioSource BeepSoundPitch;

    public GameObject FPS;


    private Color32         mYellow = new Color32(255, 195, 0, 255);       
    /// <summary>
    /// Held-state flags written by the touch forwarders' Pressed(bool) callbacks, and for nitro
    /// also by the N key. Update reads them every frame to give the car continuous input and to
    /// tint the buttons.
    /// </summary>
    private bool            mGasPressed;
    private bool	        mBrakePressed;
    private bool            mHornPressed;
    private bool	        mNitroPressed;
    /// <summary>
    /// Lets Update call FirstUpdate exactly once, on the first frame after Start.
    /// </summary>
    private bool            mFirstUpdate = true;
    /// <summary>
    /// Action the shared yes/no dialog performs when Yes is pressed. The Open*Widget methods set
    /// it, and CloseWidget resets it to Non.
    /// </summary>
    private EnWidgetFunction    mWidgetFunction;
    /// <summary>
    /// Null until LoadLevel starts a scene load. After that, Update only animates the loading bar
    /// and returns before any race logic.
    /// </summary>
    private AsyncOperation  mLoadLevelOp;
    /// <summary>
    /// Score popup animation that is currently running, kept so the next overtake can stop it
    /// before starting a new one.
    /// </summary>
    private Coroutine       mLastScorePlusCoroutine;
    /// <summary>
    /// Set when a rewarded-video continue has been granted. A later fatal crash in the same race
    /// then ends the game with no second offer.
    /// </summary>
    private bool            mContinueSecondChanceUsed;
    private bool            mCharboostRewardVideoCompleted;
    /// <summary>
    /// Translucent tints for the horn and nitro buttons: white while released, gray while held.
    /// </summary>
    private readonly Color  SemiWhite = new Color(1f, 1f, 1f, 0.55f);
    private readonly Color  SemiGray = new Color(0.5f, 0.5f, 0.5f, 0.55f);
    private readonly Color32 ScoreLabelOrange = new Color32(255, 195, 0, 255);
    /// <summary>
    /// Used for the average-FPS readout at the finish, which is frames counted in Update divided by
    /// unscaled seconds since Start. For example, 1800 frames over 60 s gives 30.
    /// </summary>
    private float           mUnscaledTimeAtStart;
    private int             mUpdateCounter;

    /// <summary>
    /// Cleared just before a rewarded video is shown and set by the reward callback. One real
    /// second after the video closes it is checked to decide whether the race must end.
    /// </summary>
    private bool mAdmobRewarded;
    /// <summary>
    /// Last countdown value Update saw. It starts at -1, so the first non-negative SecondsToStart
    /// counts as a change and beeps.
    /// </summary>
    private int mOldSecondsToStart = -1;
    /// <summary>
    /// Set while ShareScreenshot runs, so further share presses are ignored until the share
    /// activity has been started.
    /// </summary>
    private bool mIsProcessingScreenshotShare;

    public static GuiInGame Instance 
    { 
        get; 
        private set; 
    }

    void Awake()
    {
        // Awake runs before Start on scene objects, so other components can already read Instance
        // in their own Start.
        Instance = this;
    }

    /// <summary>
    /// Subscribes every handler and sets the starting visibility of widgets. It needs
    /// GameManager.Instance to exist, and it needs every referenced forwarder except
    /// LeaderboardsButton and AchievementsButton to be assigned. The forwarders pass a bool that
    /// the handlers treat as the press state; most buttons act only on true.
    /// </summary>
    void Start()
    {
        BrakeButton.GetComponent<GuiEventForwarder>().Pressed += OnBrakePressed;
        GasButton.GetComponent<GuiEventForwarder>().Pressed += OnGasPressed;        
        PauseButton.GetComponent<GuiEventForwarder>().Pressed += OnPausePressed;
        HornButton.GetComponent<GuiEventForwarder>().Pressed += OnHornPressed;
        NitroButton.GetComponent<GuiEventForwarder>().Pressed += OnNitroPressed;
        ShiftUpButton.GetComponent<GuiEventForwarder>().Pressed += OnShiftUpPressed;
        ShiftDownButton.GetComponent<GuiEventForwarder>().Pressed += OnShiftDownPressed;
        PlayButton.GetComponent<GuiEventForwarder>().Pressed += PlayButton_Pressed;
        RestartButton.GetComponent<GuiEventForwarder>().Pressed += RestartButton_Pressed;
        GarageButton.GetComponent<GuiEventForwarder>().Pressed += GarageButton_Pressed;
        OptionsButton.GetComponent<GuiEventForwarder>().Pressed += OptionsButton_Pressed;
        OptionsWidgetMirrorsButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetMirrorsButton_Pressed;
        OptionsWidgetSoundButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetSoundButton_Pressed;
        OptionsWidgetTransmissionButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetTransmissionButton_Pressed;
        OptionsWidgetCloseButton.GetComponent<GuiEventForwarder>().Pressed += OptionsWidgetCloseButton_Pressed;
        MusicButton.GetComponent<GuiEventForwarder>().Pressed += MusicButton_Pressed;
        
        // The finish widget's leaderboard button and the optional top-level one share a handler.
        // The top-level ones may be unassigned, hence the null checks.
        FinishedWidgetLeaderboardsButton.GetComponent<GuiEventForwarder>().Pressed += LeaderboardsButton_Pressed;
        if (null != LeaderboardsButton)
        {
            LeaderboardsButton.GetComponent<GuiEventForwarder>().Pressed += LeaderboardsButton_Pressed;
        }
        if (null != AchievementsButton)
        {
            AchievementsButton.GetComponent<GuiEventForwarder>().Pressed += AchievementsButton_Pressed;
        }

        WidgetYesNoButtonYes.GetComponent<GuiEventForwarder>().Pressed += WidgetYesButton_Pressed;
        WidgetYesNoButtonNo.GetComponent<GuiEventForwarder>().Pressed += WidgetNoButton_Pressed;

        FinishedWidgetShareButton.GetComponent<GuiEventForwarder>().Pressed += FinishedWidgetShareButton_Pressed;
        FinishedWidgetQuitButton.GetComponent<GuiEventForwarder>().Pressed += FinishedWidgetQuitButton_Pressed;
        FinishedWidgetRestartButton.GetComponent<GuiEventForwarder>().Pressed += FinishedWidgetRestartButton_Pressed;

        WatchVideoWidgetWatchButton.GetComponent<GuiEventForwarder>().Pressed += WatchVideoWidgetWatchButton_Pressed;
        WatchVideoWidgetCancelButton.GetComponent<GuiEventForwarder>().Pressed += WatchVideoWidgetCancelButton_Pressed;

        MultiplayerFinishedWidgetQuitButton.GetComponent<GuiEventForwarder>().Pressed += MultiplayerFinishedWidgetQuitButton_Pressed;
        MultiplayerFinishedWidgetRaceAgainButton.GetComponent<GuiEventForwarder>().Pressed += MultiplayerFinishedWidgetRaceAgainButton_Pressed;

        DisconnectedWidgetGarageButton.GetComponent<GuiEventForwarder>().Pressed += DisconnectedWidgetGarageButton_Pressed;

        // GameStateChanged drives the menu switching in OnGameStateChanged, and OverTook drives
        // the score popup.
        GameManager.Instance.GameStateChanged += OnGameStateChanged;
        GameManager.Instance.OverTook += OnOverTook;
        FinishedWidget.SetActive(false);
        WaitingForOpponentLabel.gameObject.SetActive(false);
        FinishedWidgetFPSLabel.gameObject.SetActive(false);
        ScorePlusLabel.gameObject.SetActive(false);
        BrokenGlass.SetActive(false);

        FPS.SetActive(Registry.ShowFPS);

        // AdmobHandler is accessed through its type, so these are static events. OnDestroy removes
        // them so they stop calling into this destroyed component.
        AdmobHandler.OnRewarded += OnAdmobRewarded;
        AdmobHandler.OnRewardedVideoClosed += OnAdmobRewardedClosed;        
        AdmobHandler.HideBanner();

        // Demo and NotDemo are sibling roots, and exactly one of them is shown depending on the
        // game mode.
        bool isDemo = GameManager.GameMode == GameManager.EnGameMode.Demo;
        Demo.SetActive(isDemo);
        NotDemo.SetActive(!isDemo);

        StatusLabel.gameObject.SetActive(false);

        // Registry.Music is used as an on/off switch: a value above 0.5 means full master volume,
        // and anything else mutes.
        if (Registry.Music > 0.5f) {
			AudioListener.volume = 1f;
		} else {
			AudioListener.volume = 0f;
		}
		  

        UpdateGuiForSound();
        // The minimap stays hidden until a multiplayer race reaches Running, where SetupMinimap
        // shows it.
        Minimap.gameObject.SetActive(false);
        UpdateGuiForTransmission();

        Combo.SetActive(false);
        // Multiplayer has no pause button. Only single-player listens for fatal crashes, which
        // lead into the second-chance flow.
        if(GameManager.GameMode == GameManager.EnGameMode.Multi)
        {
            PauseButton.gameObject.SetActive(false);
        }
        else
        { 
            GameManager.Instance.FatalCrashedSinglePlayer += OnFatalCrashedSinglePlayer;
            GameManager.Instance.FatalCrashedSinglePlayerPre += OnFatalCrashedSinglePlayerPre;            
        }

        // Rtm can be null when there is no network session. OnDestroy repeats the same check
        // before unsubscribing.
        if (NetworkUtils.Rtm != null)
        {
            NetworkUtils.Rtm.ParticipantDisconnectedEvent += OnParticipantDisconnected;
            NetworkUtils.Rtm.LeftRoomEvent += OnLeftRoomEvent;
        }

        UpdateGuiForMirrors();

        // Baseline for the elapsed time in the FPS readout. Unscaled time keeps pauses that alter
        // timeScale from skewing it.
        mUnscaledTimeAtStart = Time.unscaledTime;
    }

	/// <summary>
	/// The reward was granted: record it so the close handler does not end the race, then continue
	/// at once.
	/// </summary>
	void OnAdmobRewarded(int amount) {
		mAdmobRewarded = true;
        ContinueSecondChance();
    }

    /// <summary>
    /// The close callback can arrive before the reward callback, so the decision is delayed in a
    /// coroutine.
    /// </summary>
    void OnAdmobRewardedClosed() {
        StartCoroutine(OnAdmobRewardedClosedCoroutine());
    }

    /// <summary>
    /// Waits one real-time second, regardless of Time.timeScale. If OnAdmobRewarded has not fired
    /// by then, the fake pause is undone and the race ends.
    /// </summary>
    IEnumerator OnAdmobRewardedClosedCoroutine() {
        yield return new WaitForSecondsRealtime(1f);
        if (!mAdmobRewarded) {
            GameManager.Instance.ResumeFake();
            GameManager.Instance.FinishGame();
        }
    }

    /// <summary>
    /// Acts only while the race is Running. The race ends unless three things hold: the continue is
    /// unused, a rewarded video is available, and the car's z is below 0. In that case the race is
    /// fake-paused and the watch-video offer opens. Example: after one continue, the next crash
    /// goes straight to FinishGame.
    /// </summary>
    void OnFatalCrashedSinglePlayer()
    {
        if (GameManager.Instance.RaceState == GameManager.EnRaceState.Running) {
            if (mContinueSecondChanceUsed) {
                GameManager.Instance.FinishGame();
            } else if (HasVideoReward()) {
                if (GameManager.Instance.UserCar.transform.position.z < 0) {
                    GameManager.Instance.PauseFake();
                    Analytics.SendEvent(Analytics.EventCategory.Commercial, Analytics.EventAction.RewaredVideoProposedInGame, Registry.CurrentCar);
                    WatchVideoWidget.SetActive(true);
                } else {
                    GameManager.Instance.FinishGame();
                }
            } else {
                GameManager.Instance.FinishGame();
            }
        }
    }

    /// <summary>
    /// Raised ahead of the crash decision, so the cracked-glass overlay is already visible while
    /// the offer is shown. ContinueSecondChance hides it again.
    /// </summary>
    void OnFatalCrashedSinglePlayerPre()
    {
        BrokenGlass.SetActive(true);      
    }
    
    /// <summary>
    /// Leaving the room enables the disconnected widget's garage button as the way back.
    /// </summary>
    void OnLeftRoomEvent()
    {
        DisconnectedWidgetGarageButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// With the opponent gone there is nobody to rematch, so the race-again button is hidden and
    /// the status text explains why.
    /// </summary>
    void OnParticipantDisconnected(RtmParticipant participant)
    {
        MultiplayerFinishedOpponentStatusLabel.text = "Opponent left the race";
        MultiplayerFinishedWidgetRaceAgainButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes only the static and Rtm subscriptions that Start added. The same Rtm null check
    /// applies.
    /// </summary>
    void OnDestroy()
    {
        AdmobHandler.OnRewarded -= OnAdmobRewarded;
        AdmobHandler.OnRewardedVideoClosed -= OnAdmobRewardedClosed; 

        if (NetworkUtils.Rtm != null)
        {
            NetworkUtils.Rtm.ParticipantDisconnectedEvent -= OnParticipantDisconnected;
            NetworkUtils.Rtm.LeftRoomEvent -= OnLeftRoomEvent;
        }
    }

    /// <summary>
    /// Hides the loading visuals left from the scene load. In Demo mode it also opens the over-menu
    /// with the bottom menu sliding in right away.
    /// </summary>
    void FirstUpdate()
    {
        LoadingIcon.gameObject.SetActive(false);
        LoadingBar.gameObject.SetActive(false);

        if(GameManager.GameMode == GameManager.EnGameMode.Demo)
        {
            UnderMenu.SetActive(false);
            OverMenu.SetActive(true);
            BottomMenu.PlayForward();
        }
    }

    /// <summary>
    /// Order matters. The loading branch returns early, so no input or HUD work runs during a scene
    /// change. Keyboard input runs before HandleGyro, which then overwrites Steer from the
    /// accelerometer.
    /// </summary>
    void Update()
    {
        mUpdateCounter++;

        if (mFirstUpdate)
        {
            mFirstUpdate = false;
            FirstUpdate();
        }



       
        if(null != mLoadLevelOp)
        {
            // Maps load progress onto a 1280-unit bar centred on 0, with the icon at -640 +
            // 1280·p. The added 0.05 leaves a 64-unit bar at zero progress. For example, progress
            // 0.45 gives p = 0.5, icon x = 0 and bar width 640.
            float w = 1280f;
            float percent = mLoadLevelOp.progress + 0.05f;
            LoadingIcon.transform.localPosition = new Vector3(
                -w / 2f + w * percent, 
                LoadingBar.transform.localPosition.y, 
                LoadingBar.transform.localPosition.z);

            LoadingBar.width = (int)(w * percent);            
            return;
        }


        // In multiplayer, this reloads the race once both sides have asked for a rematch.
        DetectRaceAgain();


        TakeKeyboardInput();
      
        HandleGyro();


        // While held, gas and brake feed input every frame, and the button tint shows the held
        // state.
        if(mGasPressed)
        {
            GameManager.Instance.UserCar.TakeInputThrottle();
            GasButton.color = Color.gray;
        }
        else
        {
            GasButton.color = Color.white;
        }

        if(mBrakePressed)
        {
            GameManager.Instance.UserCar.TakeInputBrake();
            BrakeButton.color = Color.gray;
        }
        else
        {
            BrakeButton.color = Color.white;
        }

        if(mHornPressed)
        {
            HornButton.color = SemiGray;
        }
        else
        {
            HornButton.color = SemiWhite;
        }

        // Nitro fires only while it is held, the tank is above 0 and the race is Running. It also
        // applies throttle. The nitro sound object is switched off in every other frame, so
        // releasing the button or running dry silences it.
        if( mNitroPressed && 
            GameManager.Instance.UserCar.NitroValue > 0f && 
            GameManager.Instance.RaceState == GameManager.EnRaceState.Running)
        {
            GameManager.Instance.UserCar.TakeInputNitro();
            GameManager.Instance.UserCar.TakeInputThrottle();
            NitroButton.color = SemiGray;
            GameManager.Instance.NitroSound.SetActive(true);
        }
        else
        {
            NitroButton.color = SemiWhite;
            GameManager.Instance.NitroSound.SetActive(false);
        }

        // Nitro and combo widgets refresh only on odd frames; the minimap below uses even frames.
        if(Time.frameCount % 2 == 1)
        {
            // NitroValue is divided by 100, so for example 40 fills the bar to 0.4.
            NitroFillSprite.fillAmount = GameManager.Instance.UserCar.NitroValue / 100f;
            NitroFullLabel.SetActive(GameManager.Instance.UserCar.IsNitroFull);

            float remTime = GameManager.Instance.ComboRemainingTimeNormalized;
            int currCombo = GameManager.Instance.CurrentCombo;

            // The combo badge appears only while its timer runs and the combo is above 1. For
            // example, a combo of 3 shows "3x" with the ring filled to the remaining time.
            Combo.SetActive(remTime > 0f && currCombo > 1);
            ComboStatus.fillAmount = remTime;
            ComboLabel.text = string.Format("{0}x", currCombo);
        }

        UpdateTelemetry(); 



        if (GameManager.Instance.RaceState == GameManager.EnRaceState.Starting)
        {
            CountdownLabel.text = GameManager.Instance.SecondsToStart.ToString();
            // In multiplayer the digits stay hidden until the opponent reports ready. The
            // get-ready widget is re-opened on every frame of the Starting state.
            if (GameManager.GameMode == GameManager.EnGameMode.Multi)
            {
                CountdownLabel.gameObject.SetActive(NetworkUtils.OpponentIsReady);
                OpenMultiplayerGetReadyWidget();
            }
            else
            {
                CountdownLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            CountdownLabel.gameObject.SetActive(false);
        }


        // Beeps once each time SecondsToStart changes while it is non-negative, except in Demo.
        // Zero plays the pitched variant. For example, 3, 2 and 1 each play BeepSound, 0 plays
        // BeepSoundPitch, and negative values play nothing.
        if( null != BeepSound &&
            GameManager.GameMode != GameManager.EnGameMode.Demo &&  
            GameManager.Instance.SecondsToStart >= 0 &&
            GameManager.Instance.SecondsToStart != mOldSecondsToStart)
        {
            if (GameManager.Instance.SecondsToStart == 0)
            {
                BeepSoundPitch.Play();
            }
            else
            {
                BeepSound.Play();
            }
        }
        // Recorded after the check, so the next frame compares against this frame's value.
        mOldSecondsToStart = GameManager.Instance.SecondsToStart;


        if (GameManager.GameMode == GameManager.EnGameMode.Multi)
        {
            if (GameManager.Instance.RaceState == GameManager.EnRaceState.Starting)
            { 
                WaitingForOpponentLabel.gameObject.SetActive(!NetworkUtils.OpponentIsReady);
            }
            else
            {
                WaitingForOpponentLabel.gameObject.SetActive(false);
            }

            // The finish widget is refreshed every frame while it is open. Changes in
            // GameManager's session money, the winner or the opponent's race-again flag therefore
            // show without reopening it.
            if (MultiplayerFinishedWidget.activeSelf)
            {
                if (NetworkUtils.OpponentWantsRaceAgain)
                {
                    MultiplayerFinishedOpponentStatusLabel.text = "Opponent is ready!";
                }

                bool isUserWinner = GameManager.Instance.MultiplayerWinner == GameManager.EnWinner.User;
                bool isOppoWinner = GameManager.Instance.MultiplayerWinner == GameManager.EnWinner.Opponent;

                MultiplayerFinishedUserWinnerLabel.gameObject.SetActive(isUserWinner);
                MultiplayerFinishedOpponentWinnerLabel.gameObject.SetActive(isOppoWinner);

                MultiplayerFinishedUserOvertakesMoneyLabel.text = GameManager.Instance.SessionOvertakeMoney.ToString();
                MultiplayerFinishedUserFinishedMoneyLabel.text = GameManager.Instance.SessionFinishedMoney.ToString();
                MultiplayerFinishedUserTotalMoneyLabel.text = GameManager.Instance.SessionTotalMoney.ToString();

                MultiplayerFinishedOpponentOvertakesMoneyLabel.text = GameManager.Instance.SessionOvertakeMoneyOpponent.ToString();
                MultiplayerFinishedOpponentFinishedMoneyLabel.text = GameManager.Instance.SessionFinishedMoneyOpponent.ToString();
                MultiplayerFinishedOpponentTotalMoneyLabel.text = GameManager.Instance.SessionTotalMoneyOpponent.ToString();

                // The winner's bonus row reads "Winner Bonus". With no winner, both rows read
                // "Finish Bonus".
                if (isUserWinner)
                {
                    MultiplayerFinishedUserFinishedMoneyLabel_.text = "Winner Bonus";
                    MultiplayerFinishedOpponentFinishedMoneyLabel_.text = "Finish Bonus";                    
                }
                else if(isOppoWinner)
                {
                    MultiplayerFinishedUserFinishedMoneyLabel_.text = "Finish Bonus";
                    MultiplayerFinishedOpponentFinishedMoneyLabel_.text = "Winner Bonus";                    
                }
                else
                {
                    MultiplayerFinishedUserFinishedMoneyLabel_.text = "Finish Bonus";
                    MultiplayerFinishedOpponentFinishedMoneyLabel_.text = "Finish Bonus";           
                }

                // Only the loser's frame is tinted. With no winner, neither frame changes.
                if(isUserWinner)
                {
                    MultiplayerFinishedOpponentFrameSprite.color = new Color32(152, 67, 67, 255);                    
                }
                if(isOppoWinner)
                {
                    MultiplayerFinishedUserFrameSprite.color = new Color32(152, 67, 67, 255);
                }
            }
            else if(GameManager.Instance.RaceState == GameManager.EnRaceState.Running)
            {
                if(Time.frameCount % 2 == 0)
                {
                    HandleMinimap();
                }
            }
        }
    }

    /// <summary>
    /// Runs when the app is sent to the background. A running single-player race is paused, while
    /// in multiplayer the disconnected widget opens. Nothing happens when the app resumes.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            if (GameManager.GameMode == GameManager.EnGameMode.Single)
            {
                if(GameManager.Instance.RaceState == GameManager.EnRaceState.Running)
                {
                    Pause();
                }
            }
            else if (GameManager.GameMode == GameManager.EnGameMode.Multi)
            {
                DisconnectedWidget.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Tilt steering: the accelerometer x value (in g) is multiplied by 6 and clamped to [-1, 1],
    /// so about ±0.17 g already gives full lock. For example, x = 0.1 steers 0.6.
    /// </summary>
    private void HandleGyro()
    {
        if (null == GameManager.Instance.UserCar)
        {
            return;
        }

        GameManager.Instance.UserCar.Steer = Mathf.Clamp(Input.acceleration.x * 6f, -1f, 1f);
    }

    /// <summary>
    /// This check runs every frame while Finished. RestartRace sets the load operation, after which
    /// Update returns before reaching here, so the restart fires once. The match start values are
    /// reset first so the reloaded race starts from cleared values.
    /// </summary>
    private void DetectRaceAgain()
    {
        if (GameManager.GameMode == GameManager.EnGameMode.Multi &&
            GameManager.Instance.RaceState == GameManager.EnRaceState.Finished)
        {
            if (NetworkUtils.UserWantsRaceAgain &&
                NetworkUtils.OpponentWantsRaceAgain)
            {
                NetworkUtils.ResetMatchStartValues();
                RestartRace();
            }
        }
    }

    private void TakeKeyboardInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while the disconnected widget or either finish widget is up, and
            // it closes the options or the yes/no dialog if one is open. Otherwise, Demo asks to
            // quit the app, Multi asks to leave for the garage, and single-player toggles between
            // Paused and Running.
            if (DisconnectedWidget.gameObject.activeSelf)
            {
                return;
            }

            if (FinishedWidget.gameObject.activeSelf)
            {
                return;
            }

            if (MultiplayerFinishedWidget.gameObject.activeSelf)
            {
                return;
            }

            if (OptionsWidget.activeSelf)
            {
                OptionsWidget.SetActive(false);
                return;
            }

            if (WidgetYesNo.activeSelf)
            {
                CloseWidget();
                return;
            }

            if (GameManager.GameMode == GameManager.EnGameMode.Demo)
            {
                OpenQuitWidget();
                return;
            }                                                              
            else if (GameManager.GameMode == GameManager.EnGameMode.Multi)
            {
                OpenQuitToGarageWidget();
                return;
            }                
            
            if (GameManager.Instance.RaceState == GameManager.EnRaceState.Paused)
            {
                Resume();
            }
            else if (GameManager.Instance.RaceState == GameManager.EnRaceState.Running)
            {                
                Pause();
            }
        }

        // Everything below this point drives the car, so it is skipped when no car exists.
        if(null == GameManager.Instance.UserCar)
        {
            return;
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            GameManager.Instance.UserCar.TakeInputThrottle();
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            GameManager.Instance.UserCar.TakeInputLeft();
        }

        if(Input.GetKey(KeyCode.RightArrow))
        {
            GameManager.Instance.UserCar.TakeInputRight();
        }

        if(Input.GetKey(KeyCode.DownArrow))
        {
            GameManager.Instance.UserCar.TakeInputBrake();
        }

        // The horn sounds on key release. Nitro mirrors a held button: N down sets the flag and N
        // up clears it, and the nitro block in Update reads it.
        if (Input.GetKeyUp(KeyCode.H))
        {
            GameManager.Instance.UserCar.Horn();
        }

        if( Input.GetKeyDown(KeyCode.N) )
        {
            mNitroPressed = true;
        }

        if(Input.GetKeyUp(KeyCode.N))
        {
            mNitroPressed = false;
        }

        if(Input.GetKeyUp(KeyCode.F1))
        {          
            // The screenshot file is named from the local time to the second, for example
            // 2024-01-31-18-05-09.png.
            ScreenCapture.CaptureScreenshot(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png");            
        }

        // A and Z shift gears once per key release.
        if(Input.GetKeyUp(KeyCode.A))
        {
            GameManager.Instance.UserCar.ShiftUp();
        }

        if(Input.GetKeyUp(KeyCode.Z))
        {
            GameManager.Instance.UserCar.ShiftDown();
        }
    }

    private void UpdateTelemetry()
    {
        RoarCar userCar = GameManager.Instance.UserCar;
        if (null != userCar)
        {
           // Shows the absolute forward speed truncated to an integer, followed by the gear. For
           // example, -12.7 km/h in gear 1 shows "12 / 1".
           SpeedLabel.text = string.Format("{0} / {1}", (int)Mathf.Abs(userCar.ForwardSpeedKmh), userCar.Gear);
        }
    }

    private void OnBrakePressed(bool pressed)
    {
        mBrakePressed = pressed;
    }

    private void OnGasPressed(bool pressed)
    {
        mGasPressed = pressed;
    }

    /// <summary>
    /// Pauses only on press and only outside multiplayer, where the button is also hidden.
    /// </summary>
    void OnPausePressed(bool pressed)
    {
        if (pressed && 
            GameManager.GameMode != GameManager.EnGameMode.Multi)
        {
            Pause();
        }
    }

    /// <summary>
    /// The horn sounds once per press. The held flag only changes the button tint.
    /// </summary>
    private void OnHornPressed(bool pressed)
    {
        mHornPressed = pressed;
        if(mHornPressed)
        {
            GameManager.Instance.UserCar.Horn();
        }
    }

    private void OnNitroPressed(bool pressed)
    {
        mNitroPressed = pressed;
    }

    private void OnShiftUpPressed(bool pressed)
    {
        if(pressed)
        {
            GameManager.Instance.UserCar.ShiftUp();
        }
    }

    private void OnShiftDownPressed(bool pressed)
    {
        if(pressed)
        {
            GameManager.Instance.UserCar.ShiftDown();
        }
    }

    /// <summary>
    /// In Demo this button leaves for the garage. Otherwise it is the pause menu's RESUME button.
    /// </summary>
    void PlayButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            if(GameManager.GameMode == GameManager.EnGameMode.Demo)
            {
                GoToGarage();
            }
            else
            {
                Resume();                
            }
        }
    }

    /// <summary>
    /// After the finish the race restarts at once. Mid-race a confirmation dialog opens first.
    /// </summary>
    void RestartButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            if(GameManager.Instance.RaceState == GameManager.EnRaceState.Finished)
            {
                RestartRace();
            }
            else
            {
                OpenRestartWidget(); 
            }
        }
    }

    /// <summary>
    /// The same rule applies: a finished race goes straight to the garage, and mid-race asks for
    /// confirmation first.
    /// </summary>
    void GarageButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            if (GameManager.Instance.RaceState == GameManager.EnRaceState.Finished)
            {
                GoToGarage();
            }
            else
            {
                OpenQuitToGarageWidget();
            }
        }
    }

    void OptionsButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            OptionsWidget.gameObject.SetActive(true);
        }
    }

    void MusicButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            // Toggles around the same 0.5 threshold that Start and UpdateGuiForSound use.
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
    /// Keeps Registry.Music, the master volume and both sound indicators in step. Music is always
    /// written as exactly 0 or 1.
    /// </summary>
    void SetSoundActive(bool active)
    {
        if (active) {
            Registry.Music = 1f;
			AudioListener.volume = 1f;
		} else {
			Registry.Music = 0f;
			AudioListener.volume = 0f;
		}
        UpdateGuiForSound();
    }

    void LeaderboardsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                NetworkUtils.Rtm.OpenLeaderboardUI();
            }
        }
    }

    void AchievementsButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            if (null != NetworkUtils.Rtm)
            {
                NetworkUtils.Rtm.OpenAchievementsUI();
            }
        }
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
            MusicOffSprite.gameObject.SetActive(false);
            OptionsWidgetSoundButtonLabel.text = "On";
        }
        else
        {
            MusicOffSprite.gameObject.SetActive(true);
            OptionsWidgetSoundButtonLabel.text = "Off";
        }
    }

    /// <summary>
    /// Manual gears show the shift buttons, so the minimap is moved under a different anchor for
    /// each mode. Its local position is zeroed so it sits on the new anchor's origin.
    /// </summary>
    void UpdateGuiForTransmission()
    {
        if (Registry.AutomaticTransmisson)
        {
            ShiftUpButton.gameObject.SetActive(false);
            ShiftDownButton.gameObject.SetActive(false);
            OptionsWidgetTransmissionButtonLabel.text = "Auto";
            Minimap.transform.parent = MinimapParentForAutoGear.transform;
            Minimap.transform.localPosition = Vector3.zero;
        }
        else
        {
            ShiftUpButton.gameObject.SetActive(true);
            ShiftDownButton.gameObject.SetActive(true);
            OptionsWidgetTransmissionButtonLabel.text = "Manual";
            Minimap.transform.parent = MinimapParentForManualGear.transform;
            Minimap.transform.localPosition = Vector3.zero;
        }
    }

    void OptionsWidgetMirrorsButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            // The new setting reaches the car's mirror camera at once if a car exists. The label
            // is refreshed either way.
            Registry.MirrorsActive = !Registry.MirrorsActive;

            if (null != GameManager.Instance.UserCar)
            {
                GameManager.Instance.UserCar.SetMirrorCamActive(Registry.MirrorsActive);
            }

            UpdateGuiForMirrors();
        }
    }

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

    void OptionsWidgetTransmissionButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            // The toggle only changes the registry value and the HUD layout; nothing here informs
            // the car.
            Registry.AutomaticTransmisson = !Registry.AutomaticTransmisson;
            UpdateGuiForTransmission();
        }
    }

    void OptionsWidgetCloseButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            // Option changes are written to storage when this panel closes.
            Registry.Save();
            OptionsWidget.gameObject.SetActive(false);
        }
    }

    void FinishedWidgetShareButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            if(mIsProcessingScreenshotShare) {
                return;
            }
            StartCoroutine(ShareScreenshot());
        }
    }

    void FinishedWidgetQuitButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            FinishedWidget.SetActive(false);
            
            GoToGarage();
        }
    }

    void FinishedWidgetRestartButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            FinishedWidget.SetActive(false);

			RestartRace();
        }
    }

    /// <summary>
    /// The race stays fake-paused from the crash until the reward or close callbacks run. If the
    /// video is no longer available, the race ends right away.
    /// </summary>
    void WatchVideoWidgetWatchButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            WatchVideoWidget.gameObject.SetActive(false);
            Analytics.SendEvent(Analytics.EventCategory.Commercial, Analytics.EventAction.RewaredVideoStartedInGame, Registry.CurrentCar);
            if (HasVideoReward()) {
                PlayVideoReward();
            }  else {
                GameManager.Instance.FinishGame();
            }
        }
    }

    /// <summary>
    /// Declining undoes the fake pause and then ends the race.
    /// </summary>
    void WatchVideoWidgetCancelButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            WatchVideoWidget.gameObject.SetActive(false);
            GameManager.Instance.ResumeFake();
            GameManager.Instance.FinishGame();
        }
    }

    void MultiplayerFinishedWidgetQuitButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            MultiplayerFinishedWidget.SetActive(false);

            GoToGarage();
        }
    }

    /// <summary>
    /// Announces the rematch request and hides the button so it cannot be sent twice.
    /// DetectRaceAgain reloads the race once both flags are set.
    /// </summary>
    void MultiplayerFinishedWidgetRaceAgainButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            NetworkUtils.RaceAgain();
            MultiplayerFinishedUserStatusLabel.gameObject.SetActive(true);
            MultiplayerFinishedWidgetRaceAgainButton.gameObject.SetActive(false);
        }
    }

    void DisconnectedWidgetGarageButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            DisconnectedWidget.gameObject.SetActive(false);

            GoToGarage();
        }
    }

    void WidgetYesButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            // With Non nothing happens. QuitGame leaves the dialog open because the application is
            // closing.
            switch(mWidgetFunction)
            {
                case EnWidgetFunction.Restart:
                    CloseWidget();
                    RestartRace();
                    break;
                case EnWidgetFunction.QuitToGarage:
                    CloseWidget();
                    GoToGarage();
                    break;
                case EnWidgetFunction.QuitGame:
                    Application.Quit();
                    break;
            }
        }
    }

    void WidgetNoButton_Pressed(bool pressed)
    {
        if(pressed)
        {
            CloseWidget();
        }
    }

    /// <summary>
    /// Grants the one continue per race: hides the cracked glass, undoes the fake pause and tells
    /// GameManager to carry on from the crash.
    /// </summary>
    private void ContinueSecondChance()
    {
        mContinueSecondChanceUsed = true;
        BrokenGlass.SetActive(false);
       
        GameManager.Instance.ResumeFake();
        GameManager.Instance.ContinueAfterCrashSingleplayer = true;
    }

    private bool HasVideoReward() {
        return AdmobHandler.IsRewardedVideoAvailable();
		
	}

    /// <summary>
    /// Availability is checked again because time passes between the offer and the press. The
    /// reward flag is cleared before showing, so the close handler judges only this video.
    /// </summary>
    private void PlayVideoReward() {
        if (AdmobHandler.IsRewardedVideoAvailable()) {
            AdmobHandler.ConsiderInterstitialAsShown();
            mAdmobRewarded = false;
			AdmobHandler.ShowRewardedVideo();
        }
    }

    /// <summary>
    /// The three Open*Widget methods share one dialog and differ only in text and the pending
    /// action.
    /// </summary>
    private void OpenRestartWidget()
    {
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Restart";
        WidgetYesNoDescLabel.text = "Are you sure you want to restart the race?";
        mWidgetFunction = EnWidgetFunction.Restart;
    }

    private void OpenQuitToGarageWidget()
    {
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Quit";
        WidgetYesNoDescLabel.text = "Are you sure you want to quit to the garage?";
        mWidgetFunction = EnWidgetFunction.QuitToGarage;
    }

    private void OpenQuitWidget()
    {
        WidgetYesNo.SetActive(true);
        WidgetYesNoTitleLabel.text = "Quit";
        WidgetYesNoDescLabel.text = "Are you sure you want to quit the game?";
        mWidgetFunction = EnWidgetFunction.QuitGame;
    }

    /// <summary>
    /// Resetting the action to Non keeps a stale choice from running if the dialog is shown without
    /// an Open*Widget call.
    /// </summary>
    private void CloseWidget()
    {
        WidgetYesNo.SetActive(false);
        mWidgetFunction = EnWidgetFunction.Non;
    }

    private void SetupMinimap()
    {
        Minimap.gameObject.SetActive(true);
    }

    /// <summary>
    /// Maps world progress from Stage1 to the finish line onto the minimap height, centred on 0: y
    /// = (|z - stage1| / length)·h - h/2. Lateral x is scaled so ±6 world units reach half the
    /// reference width. For example, with length 1000 and h 200, a car 250 past Stage1 gets y =
    /// -50; with width 100, x = 3 gives 25.
    /// </summary>
    private void HandleMinimap()
    {
        if (null != NetworkUtils.Opponent.Entity)
        {
            float finishZ = GameManager.Instance.FinishLine.transform.position.z;
            float stage1Z = GameManager.Instance.Stage1.position.z;
            float moveWidthClamp = 6f;
            float mmSizeWidth = MinimapSizeReference.width / 2f;
            float totalTrackLength = Mathf.Abs(finishZ - stage1Z);
            float mmSizeHeight = MinimapSizeReference.height;

            float localDeltaZ = Mathf.Abs(GameManager.Instance.UserCar.transform.position.z - stage1Z);
            float oppoDeltaZ = Mathf.Abs(NetworkUtils.Opponent.Entity.transform.position.z - stage1Z);

            float playerZ = (localDeltaZ / totalTrackLength) * mmSizeHeight - mmSizeHeight / 2f;
            float opponentZ = (oppoDeltaZ / totalTrackLength) * mmSizeHeight - mmSizeHeight / 2f;

            Vector3 mmUserPos = MinimapUserCar.transform.localPosition;
            float mmUserX = mmSizeWidth *  (GameManager.Instance.UserCar.transform.position.x / moveWidthClamp);
            MinimapUserCar.transform.localPosition = new Vector3(mmUserX, playerZ, mmUserPos.z);

            Vector3 mmOpponentPos = MinimapOpponentCar.transform.localPosition;
            float mmOpponentX = mmSizeWidth * (NetworkUtils.Opponent.Entity.transform.position.x / moveWidthClamp);
            MinimapOpponentCar.transform.localPosition = new Vector3(mmOpponentX, opponentZ, mmOpponentPos.z);            
        }
    }

    private void OnGameStateChanged()
    {
        // The status label is hidden on every change and only the paused branch shows it again.
        StatusLabel.gameObject.SetActive(false);

        if (GameManager.Instance.RaceState == GameManager.EnRaceState.Paused)
        {
            UnderMenu.SetActive(false);
            OverMenu.SetActive(true);
            BottomMenu.PlayForward();

            PlayButtonLabel.text = "RESUME";

            StatusLabel.gameObject.SetActive(true);
            StatusLabel.text = "GAME PAUSED";
            
            // A banner ad is shown while paused and hidden again when the race runs.
            AdmobHandler.ShowBanner();
        }
        else if (GameManager.Instance.RaceState == GameManager.EnRaceState.Running)
        {
            UnderMenu.SetActive(true);
            BottomMenu.PlayReverse();
            MultiplayerReadyWidget.SetActive(false);

            // Turns off the cars' showcase cameras used by the get-ready and finish screens.
            if (null != GameManager.Instance.UserCar)
            {
                GameManager.Instance.UserCar.SetShowCamActive(false);
            }

            AdmobHandler.HideBanner();

            if (GameManager.GameMode == GameManager.EnGameMode.Multi)
            {
                SetupMinimap();

                if (null != NetworkUtils.Opponent.Entity)
                {
                    RemoteCar rc = NetworkUtils.Opponent.Entity.GetComponent<RemoteCar>();
                    if (null != rc)
                    {
                        rc.SetShowCamActive(false);
                    }
                }
            }
        }
        else if (GameManager.Instance.RaceState == GameManager.EnRaceState.Finished)
        {
            UnderMenu.SetActive(false);

            if(GameManager.GameMode == GameManager.EnGameMode.Multi)
            {                          
                OpenMultiplayerFinishedWidget();
            }
            else
            {
                // The finish buttons stay hidden until ShowAdCoroutine has waited out any
                // interstitial, so the player cannot leave while it loads or shows.
                SetFinishedWidgetButtons(false);
                FinishedWidget.SetActive(true);
                FinishedWidgetScoreLabel.text = GameManager.Instance.Score.ToString();
                FinishedWidgetMoneyLabel.text = GameManager.Instance.SessionTotalMoney.ToString();

                if(Registry.ShowFPS)
                {
                    FinishedWidgetFPSLabel.gameObject.SetActive(true);
                    // For example, 1800 frames in 60 s reads "Average FPS is 30 in 60.00 secs".
                    float secs = Time.unscaledTime - mUnscaledTimeAtStart;
                    int avgfps = (int)(mUpdateCounter / secs);
                    FinishedWidgetFPSLabel.text = string.Format("Average FPS is {0} in {1:0.00} secs", avgfps, secs);
                }

                StartCoroutine(ShowAdCoroutine());
            }

            // On any finish the car's showcase camera turns on and the saved license plate is
            // applied.
            if (null != GameManager.Instance.UserCar)
            {
                GameManager.Instance.UserCar.SetShowCamActive(true);
                GameManager.Instance.UserCar.SetLicensePlate(Registry.LicensePlate);
            }

        }                        
    }

    private void SetFinishedWidgetButtons(bool enabled)
    {
        FinishedWidgetQuitButton.gameObject.SetActive(enabled);
        FinishedWidgetRestartButton.gameObject.SetActive(enabled);
        FinishedWidgetLeaderboardsButton.gameObject.SetActive(enabled);
    }

    void OpenMultiplayerFinishedWidget()
    {
        // The user's name is always filled in. Opponent details are filled only when an opponent
        // and their car entity exist.
        MultiplayerFinishedWidget.SetActive(true);
        MultiplayerFinishedUserNameLabel.text = NetworkUtils.User.Name;

        if (null != NetworkUtils.Opponent)
        {
            MultiplayerFinishedOpponentNameLabel.text = NetworkUtils.Opponent.Name;

            if (null != NetworkUtils.Opponent.Entity)
            {
                RemoteCar rc = NetworkUtils.Opponent.Entity.GetComponent<RemoteCar>();
                if (null != rc)
                {
                    rc.SetShowCamActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Called on every frame of the multiplayer countdown, so it repeatedly applies the same
    /// widget, names and showcase cameras.
    /// </summary>
    void OpenMultiplayerGetReadyWidget()
    {
        MultiplayerReadyWidget.SetActive(true);
        MultiplayerReadyUserNameLabel.text = NetworkUtils.User.Name;
        MultiplayerReadyOpponentNameLabel.text = NetworkUtils.Opponent.Name;

        if (null != GameManager.Instance.UserCar)
        {
            GameManager.Instance.UserCar.SetShowCamActive(true);
            GameManager.Instance.UserCar.SetLicensePlate(Registry.LicensePlate);
        }

        if (null != NetworkUtils.Opponent.Entity)
        {
            RemoteCar rc = NetworkUtils.Opponent.Entity.GetComponent<RemoteCar>();
            if (null != rc)
            {
                rc.SetShowCamActive(true);
            }
        } 
    }

    /// <summary>
    /// A new overtake stops any popup still animating, so only one label moves at a time.
    /// </summary>
    void OnOverTook(bool isLeft)
    {
        ScoreLabel.text = GameManager.Instance.Score.ToString();

        if(null != mLastScorePlusCoroutine)
        {
            StopCoroutine(mLastScorePlusCoroutine);
        }
        mLastScorePlusCoroutine = StartCoroutine(ScorePlusCoroutine(isLeft));
    }

    /// <summary>
    /// Starts the popup 260 units left or right, matching the side of the overtake. It is green
    /// when nitro input is active and orange otherwise. It then rises one unit per frame for 100
    /// frames while its alpha falls; for example, at frame 50 it sits at y 50 with alpha 0.5. The
    /// timing counts frames, so it lasts longer at low frame rates.
    /// </summary>
    IEnumerator ScorePlusCoroutine(bool isLeft)
    {
        float x = 0f;
        if(isLeft)
        {
            x = -260f;
        }
        else
        { 
            x = 260f;
        }        

        ScorePlusLabel.gameObject.transform.localPosition = new Vector3(x, 0f, 0f);

        if(GameManager.Instance.UserCar.NitroInput > 0f)
        {
            ScorePlusLabel.color = Color.green;
        }
        else
        {
            ScorePlusLabel.color = ScoreLabelOrange;
        }
        

        ScorePlusLabel.text = string.Format("+{0}", GameManager.Instance.LastOvertookScore);
        ScorePlusLabel.alpha = 1f;
        ScorePlusLabel.gameObject.SetActive(true);
        for(int i = 0; i < 100; i++)
        {
            yield return null;
            ScorePlusLabel.gameObject.transform.localPosition = new Vector3(x, i, 0f);            
            ScorePlusLabel.alpha = (100 - i) / 100f;
        }
        ScorePlusLabel.gameObject.SetActive(false);
    }    

    /// <summary>
    /// WaitForSeconds uses scaled time. An interstitial is shown only if more than 50 seconds have
    /// passed since the last one, and the coroutine waits until it is dismissed. The finish buttons
    /// are enabled at the end in every case.
    /// </summary>
    private IEnumerator ShowAdCoroutine()
    {
        yield return new WaitForSeconds(1f);

        if(AdmobHandler.SecondsPassedLastTimeInterstitialShown > 50f)
        {
            AdmobHandler.ShowInterstitial();
            while(AdmobHandler.InterstitialVisible)
            { 
                yield return true;
            }
        }

        SetFinishedWidgetButtons(true);
    }

    private void Pause()
    {        
        GameManager.Instance.PauseGame();
    }

    private void Resume()
    {
        GameManager.Instance.ResumeGame();
    }

    /// <summary>
    /// Reloads the current scene by name, which rebuilds the race from scratch.
    /// </summary>
    private void RestartRace()
    {
        LoadLevel(Application.loadedLevelName);
    }

    private void GoToGarage()
    {
        // In multiplayer the room is left before the scene changes.
        if (GameManager.GameMode == GameManager.EnGameMode.Multi)
        {
            NetworkUtils.Rtm.LeaveRoom();
        }

        LoadLevel("garage");
    }

    /// <summary>
    /// Starts the asynchronous load that Update then tracks, shows the loading bar with its icon at
    /// the left screen edge, and activates GuiBlocker.
    /// </summary>
    private void LoadLevel(string levelName)
    {
        mLoadLevelOp = Application.LoadLevelAsync(levelName);
        LoadingIcon.gameObject.SetActive(true);
        LoadingBar.gameObject.SetActive(true);
        LoadingIcon.transform.localPosition = new Vector3(-NGUITools.screenSize.x / 2f, LoadingIcon.transform.localPosition.y, LoadingIcon.transform.localPosition.z);
        GuiBlocker.SetActive(true);
    }

    public void DebugLog(string text)
    {
    }

    private enum EnWidgetFunction
    {
        /// <summary>
        /// Non means no action is pending.
        /// </summary>
        Non,
        Restart,
        QuitToGarage,
        QuitGame
    }

    /// <summary>
    /// Waiting for the end of the frame lets the capture include the finished UI. The destination
    /// uses the same file name under persistentDataPath. The capture is written after its frame, so
    /// an earlier file is removed first and the share waits until the new one exists. The flag is
    /// cleared once the share activity has been started.
    /// </summary>
    public IEnumerator ShareScreenshot() {
        // Set before the first yield so presses during the capture are ignored.
        mIsProcessingScreenshotShare = true;

        yield return new WaitForEndOfFrame();

        string filename = "racing-screenshot.png";
        string destination = System.IO.Path.Combine(Application.persistentDataPath, filename);
        System.IO.File.Delete(destination);
        ScreenCapture.CaptureScreenshot(filename);
        while (false == System.IO.File.Exists(destination))
        {
            yield return null;
        }

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + destination );
       
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "Racing Online");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "https://play.google.com/store/apps/details?id=com.calralio.racing");
        intentObject.Call<AndroidJavaObject>("setType", "image/png");

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");      
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");

        currentActivity.Call ("startActivity", intentObject);

        mIsProcessingScreenshotShare = false;
    }
}
