/*
 * Runs the single main game scene and routes everything through one component. Awake loads saves
 * once per process. Start applies options, tileset and background, then starts the LateStart
 * coroutine, which lays out panels and restores a saved board. Buttons, the Escape and Menu keys
 * and gestures are forwarded to the board, menu and message-box behaviours. Update watches for
 * window size and fullscreen changes and replays LateStart in resize mode. Shared static hide
 * positions, computed in SetupPositions from the camera extents, give the start and end points of
 * every panel slide tween.
 */
using UnityEngine;
using System.Collections;
using KxTween;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class SceneMain : MonoBehaviour
{
    /// <summary>
    /// Sets the horizontal hide offsets in SetupPositions. With the 10-unit margin, side panels
    /// park at x = ±110.
    /// </summary>
    public const float LEFT_MENU_WIDTH = 100;
    /// <summary>
    /// End point of the undo-list hide tween: 60 units below its shown position at the local
    /// origin.
    /// </summary>
    public static Vector3 UNDO_LIST_HIDDEN = new Vector3(0, -60, 0);

    /// <summary>
    /// These all-zero initial values are only placeholders. SetupPositions overwrites the hide
    /// positions from the camera's screen extents in Start and again on every LateStart, so tweens
    /// started before Start would target the origin.
    /// </summary>
    public static Vector3 POSITION_BAR_PANEL_SHOW = new Vector3(0, 0, 0);
    public static Vector3 POSITION_BAR_PANEL_HIDE = new Vector3(0, 0, 0);
    
    public static Vector3 POSITION_EXTRA_BAR_PANEL_SHOW = new Vector3(0, 0, 0);
    public static Vector3 POSITION_EXTRA_BAR_PANEL_HIDE = new Vector3(0, 0, 0);
    
    public static Vector3 POSITION_MAIN_PANEL_SHOW = new Vector3(0, 0, 0);
    public static Vector3 POSITION_MAIN_PANEL_HIDE = new Vector3(0, 0, 0);

    public static Vector3 POSITION_BOTTOM_PANEL_HIDE = new Vector3(0, 0, 0);
    public static Vector3 POSITION_BOTTOM_SMALL_PANEL_HIDE = new Vector3(0, 0, 0);
    public static Vector3 POSITION_TOP_SMALL_PANEL_HIDE = new Vector3(0, 0, 0);

    /// <summary>
    /// Used for panels that are switched off instantly rather than slid out, parking them far above
    /// any screen.
    /// </summary>
    public static Vector3 POSITION_COMPLETELY_HIDDEN = new Vector3(0, 5000, 0);
    public static Vector3 POSITION_HINT_HIDDEN = new Vector3(0, 0, 0);

    /// <summary>
    /// Cached by the Instance getter. It stays null, and the scene is searched again on the next
    /// access, until a SceneMain exists.
    /// </summary>
    private static SceneMain s_Instance = null;
    public static SceneMain Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(SceneMain)) as SceneMain;
            }

            return s_Instance;
        }
    }

    public GameObject PrefabSceneLoad;

    public Camera CameraGame;
    public tk2dCamera tk2dCameraGame;
    public tk2dSprite SpriteBackground;
    public Tileset TheTileset;
    public Board TheBoard;
    public BoardList TheBoardList;
    public BoardGroupList TheBoardGroupList;
    public GoalList TheGoalList;
    public OptionsBehaviour TheOptionsBehaviour;
    public UpgradeBehaviour TheUpgradeBehaviour;
    public CreditsBehaviour TheCreditsBehaviour;
    public GameMenuBehaviour TheGameMenuBehaviour;
    public PuzzleMenuBehaviour ThePuzzleMenuBehaviour;
    public MessageBoxBehaviour TheMessageBoxBehaviour;
    public HelpBehaviour TheHelpBehaviour;
    public PopupMessageBehaviour ThePopupMessageBehaviour;
    public StarsBehaviour TheStarsBehaviour;
    public StartupBehaviour TheStartupBehaviour;
    public ItemDownloadManager TheItemDownloadManager;
    public FinishedBehaviour TheFinishedBehaviour;
    public DailyScreenBehaviour TheDailyScreenBehaviour;
    public PopupProgressBehaviour ThePopupProgressBehaviour;
    
    public NorvitiaAdInterstitial TheNorvitiaAdInterstitial;
    public NorvitiaAdBanner TheNorvitiaAdBanner;

    public ShareListBehaviour TheShareListBehaviour;

    public string TheBackground;
    /// <summary>
    /// Captured in Start before FirstLaunch is cleared, so LateStart can still tell that this run
    /// was the first launch.
    /// </summary>
    bool wasFirstLaunch = false;
    /// <summary>
    /// Set in Start and consumed once in LateStart, which shows the update message box and clears
    /// the flag.
    /// </summary>
    bool showUpdateMessage = false;

    public tk2dTextMesh TextTime;
    public tk2dTextMesh TextTimeShadow;
    public tk2dTextMesh TextMatchesLeft;
    public tk2dTextMesh TextMatchesLeftShadow;
    public DragRecognizer FingerGesturesDragRecognizer;

    public tk2dFontData FontNormal;
    public tk2dFontData FontNormal26;

    public SoundCore TheSoundCore;
    public MusicPlayer TheMusicPlayer;

    public Transform TransformPanelRightBoards;
    public Transform TransformPanelRightBoardsGroups;
    public Transform TransformPanelRightOptions;
    public Transform TransformPanelRightGoals;
    public Transform TransformPanelRightUpgrade;
    public Transform TransformPanelRightCredits;
    public Transform TransformPanelRightStartup;
    public Transform TransformPanelRightHelp;
    public Transform TransformPanelRightShare;
    public Transform TransformPanelRightDaily;
    public Transform TransformPanelRightNorvitiaAccounts;

    public Transform TransformPanelLeftGameMenu;
    public Transform TransformPanelLeftPuzzleMenu;

    public Transform TransformPanelNoMoreMatches;
    public Transform TransformPanelFinished;
    public Transform TransformPanelFps;
    public Transform TransformPanelMessageBox;
    public Transform TransformPanelPopupMessage;
    public Transform TransformPanelPopupProgress;
    public Transform TransformPanelStars;
    public tk2dSlicedSprite SpriteBlackBackground;
    /// <summary>
    /// Holds the running overlay fade so that a second FadeOutOverlayBlack can skip and stop it
    /// instead of running two alpha tweens on one sprite.
    /// </summary>
    private KxTween.Tween TweenFadeoutBlack;
    public tk2dSlicedSprite SpriteOverlayBlackBackground;

    public GameObject GoButtonMenu;
    public GameObject GoButtonPuzzleMenu;

    public Transform TransformPanelFinishedWindow;
    public Transform TransformPanelUpsell;
    public Transform TransformPanelNorvitiaAdBanner;
    public Transform TransformPanelNorvitiaAdInterstitial;

    public tk2dSpriteCollectionData ScDataBackground;
    public tk2dSpriteCollectionData ScDataTileset;
    public tk2dSpriteCollectionData SpriteCollectionMain;
    public tk2dSpriteCollectionData SpriteCollectionBoards;

    /// <summary>
    /// Counts Escape presses that reached the exit branch of UpdateKeys. InvokeResetExitTaps zeroes
    /// it 5 seconds after each press.
    /// </summary>
    private int numBackExitTapped = 0;

    public TextBehavior TextBehaviourUpsellBanner;
    public Tutorial TheTutorial;
    public GameObject GoUndoList;
    public Tween TweenUndoList;
    /// <summary>
    /// True from the moment ShowUndoList starts its tween until HideUndoList starts one. It does
    /// not wait for the tween to finish.
    /// </summary>
    public bool IsShowingUndoList;

    /// <summary>
    /// Last seen Screen.fullScreen value. UpdateResize compares it each frame to detect a
    /// fullscreen toggle.
    /// </summary>
    private bool wasFullscreen;
    /// <summary>
    /// When true, UpdateResize only records the first pixel-size change instead of calling
    /// ResizedWindow. Nothing here sets it to true.
    /// </summary>
    private bool firstResize;
    public NorvitiaPanel CurrentBarPanel;
    public NorvitiaPanel CurrentExtraBarPanel;
    public NorvitiaPanel CurrentMainPanel;
    public bool startupLoadTileset;
    public bool hasRunLateStartStartup;

    /// <summary>
    /// Unity calls this with true when the app goes to the background and with false when it
    /// returns.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Skips the pause save during the first 5 seconds after launch, which is before
            // Start's own save has normally run.
            if (Time.time > 5)
            {
                if(Globals.saveManager != null)
                    Globals.saveManager.Save(false, true);
            }
        }
        else
        {
            // On resume, a cloud save is fetched only when an account exists. The feed is checked
            // again and the startup overlay is hidden at once, so a pending fade is not replayed.
            if (Globals.norvitiaAccountsBehavior != null && Globals.norvitiaAccountsBehavior.hasAccount)
                Globals.norvitiaAccountsBehavior.ServerGetSave();
            
            NorvitiaNetwork.Instance.CheckFeed();
            
            SpriteOverlayBlackBackground.gameObject.SetActive(false);
            
            CheckAppShortcutTapiOS();
        }
    }

    /// <summary>
    /// Saves with the same arguments as the pause save, so progress survives a normal quit.
    /// </summary>
    void OnApplicationQuit()
    {
        if (Globals.saveManager != null)
            Globals.saveManager.Save(false, true);
    }

    /// <summary>
    /// Globals.saveManager is static, so this guard loads saves, language and text only once per
    /// process, even if the scene is loaded again.
    /// </summary>
    private void Awake()
    {
        if (Globals.saveManager == null)
        {
            Globals.saveManager = new NorvitiaSaveManager();
            // The local save is loaded first. A scheduled cloud load then runs after it, and the
            // flag is cleared so the cloud load happens only once.
            Globals.saveManager.Load(NorvitiaSave.SaveType.Local);
            if (Globals.ScheduledCloudLoad)
            {
                Globals.saveManager.Load(NorvitiaSave.SaveType.Cloud);
                Globals.ScheduledCloudLoad = false;
            }

            // Language is set after loading because it can depend on loaded options. The text
            // manager is refreshed so later GetText calls use that language.
            Globals.SetGameLanguage();
            Globals.textManager.Refresh();
            Globals.ReplacePcBuildText(); //LANGSLUT
        }
    }

    /// <summary>
    /// The order matters. Resolution scale must be set before SetupPositions reads the screen
    /// extents, and options must be applied before the first-launch screens and the update-message
    /// check read Globals.options.
    /// </summary>
    void Start()
    {
        // Fade-out screen
        FadeOutOverlayBlack();

        tk2dUIManager.KxCheckForModification();
        Globals.SetGameResolutionScale(CameraGame, tk2dCameraGame);

        SetupPositions();
        NorvitiaIapSystem.Instance.UpdatePurchasedItems();
        SetupOptions();

        NorvitiaNetwork.Instance.CheckFeed();

        // On the very first launch the board list is prepared, and the startup panel is shown with
        // the touch tutorial message flagged.
        if (Globals.options.FirstLaunch)
        {
            wasFirstLaunch = true;

            AnalyticsLogEvent("NorvitiaPlatform", NorvitiaPlatform.platformType.ToString());

            TheBoardList.OnShow();
            TheTutorial.TutorialTouchMessage = true;
            TheStartupBehaviour.Setup();
            TransformPanelRightStartup.gameObject.SetActive(true);
            TheStartupBehaviour.ShowTutorialMessage();
        }

        if (Globals.norvitiaAccountsBehavior != null)
        {
            Globals.norvitiaAccountsBehavior.CallbackGameplayHasBeenFetched = CallbackForGameplaySaveFetched; // Call this only for single player
            Globals.norvitiaAccountsBehavior.CallbackBeforeGameplayHasBeenFetched = CallbackBeforeGameplayHasBeenFetched;
        }

        ProcessNotifications();

        Destroy(TransformPanelFps.gameObject);

        // Fullscreen handling
        wasFullscreen = Screen.fullScreen;

        // ShownUpdateMessage is set to UPDATE_VERSION on every path, so the message is considered
        // at most once per version. It is only shown if an update message exists, this is not the
        // first launch, it was not shown for this version yet, and either boards are not limited
        // or KjoptEnPakke returns true.
        if (Globals.HasUpdateMessage() && !Globals.options.FirstLaunch && Globals.options.ShownUpdateMessage != Globals.UPDATE_VERSION)
        {
            if (!Globals.HasLimitedStandardBoards() || Instance.TheUpgradeBehaviour.KjoptEnPakke())
            {
                Globals.options.ShownUpdateMessage = Globals.UPDATE_VERSION;
                showUpdateMessage = true;
            }
            else
                Globals.options.ShownUpdateMessage = Globals.UPDATE_VERSION;
        }
        else
            Globals.options.ShownUpdateMessage = Globals.UPDATE_VERSION;

        // FirstLaunch is cleared only after the update-message check above has read it.
        if (Globals.options.FirstLaunch)
            Globals.options.FirstLaunch = false;

        // Persists the cleared FirstLaunch flag and ShownUpdateMessage right away, so a crash
        // before the next save does not replay first-launch screens.
        Globals.saveManager.Save(false, false);

        // Seeds the size that UpdateResize compares against, so the initial window size is not
        // reported as a resize on the first Update.
        CurrentWindowWidth = CameraGame.pixelWidth;
        CurrentWindowHeight = CameraGame.pixelHeight;

        // resetMacOsWindow flips to true the first time, so SetWindowSize runs once across
        // launches, as long as options are saved.
        if (!Globals.options.resetMacOsWindow)
        {
            Globals.options.resetMacOsWindow = true;
            SetWindowSize();
        }
        
        StartCoroutine(LateSetupAds());

        // Started by string name so that ResizedWindow can stop it with
        // StopCoroutine("LateStart"). The array is {startup, fromInitialFullscreen}, and here the
        // startup branch is chosen.
        StartCoroutine("LateStart", new bool[2] { true, false });
    }

    IEnumerator LateSetupAds()
    {
        yield return new WaitForSeconds(1);

        yield return new WaitForSeconds(1);
    }

    public void CallbackForGameplaySaveFetched(bool success)
    {
    }

    public void CallbackBeforeGameplayHasBeenFetched()
    {
    }

    void ProcessNotifications()
    {
    }

    /// <summary>
    /// param[0] marks the startup run from Start. param[1] is true when a fullscreen change
    /// triggered the resize. Both LateStart runs and resize runs relayout the panels and GUI
    /// anchors.
    /// </summary>
    IEnumerator LateStart(bool[] param)
    {
        // Layout runs once at once and again after two end-of-frame waits plus 0.1 s, so the
        // positions and background scale use the screen extents as they stand after those frames.
        LateStartCode();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        LateStartCode();

        // Each anchor is set up in its own try block, so a null or failing anchor does not stop
        // the rest of the list.
        foreach (GuiAnchor guiAnchor in Globals.ListGuiAnchor)
        {
            try
            {
                if (guiAnchor != null)
                    guiAnchor.Setup();
            }
            catch
            {
            }
        }

        // Startup run: a board is rebuilt from the save only when the saved bool "s.s.state" is
        // true. The startup flag is set afterwards.
        if (param[0])
        {
            if(NorvitiaSave.GetBool("s.s.state", false))
                TheBoard.ShowLoadedBoard();

            hasRunLateStartStartup = true;
            Invoke("LateResetFullscreen", 1);
        }
        else if (TheBoard.BoardState == Board.BOARD_STATE.PLAYING && !param[1])
        {
            // Resize run: a board in play is restarted so its tiles fit the new layout. Resizes
            // caused by a fullscreen change pass param[1] true and skip this step.
            TheBoard.StartBoard(false);
        }

        // The privacy prompt is offered only on the first launch. Every other run marks consent as
        // already asked, so it can never appear on a later start.
        if (!Globals.options.askedAdsConsent && wasFirstLaunch)
        {
            Globals.options.askedAdsConsent = true;

            if (Globals.CanShowPrivacyPolicyMessage())
            {
                // In the title text, "#" is replaced with the game name. The first button leads to
                // the policy page, and the second button accepts.
                TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACCEPT PRIVACY POLICY").Replace("#", "Mahjong Epic"), Globals.textManager.GetText("VIEW PRIVACY POLICY"), Globals.textManager.GetText("ACCEPT"), "", MessageBoxAdsConsent);
            }
        }
        else
        {
            Globals.options.askedAdsConsent = true;
        }

        // Runs after the consent prompt has been queued. The text depends on KjoptEnPakke at the
        // time it is shown.
        if (showUpdateMessage)
        {
            showUpdateMessage = false;
            TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Instance.TheUpgradeBehaviour.KjoptEnPakke() ? Globals.UPDATE_MESSAGE : Globals.UPDATE_MESSAGE_FREE, Globals.textManager.GetText("OK"), "", "", null);
        }
    }

    protected void LateStartCode()
    {
        SetupPositions();

        // Resize background
        SetBackgroundScale();
    }

    protected void LateResetFullscreen()
    {
    }

    /// <summary>
    /// Example with ScreenExtents.height = 640: the main panel hides at y 650 and the bottom panel
    /// at y -650. Small panels hide at y -330 and +330. Bar panels hide at x -110 and x +110.
    /// </summary>
    void SetupPositions()
    {
        POSITION_BAR_PANEL_HIDE = new Vector3(-(LEFT_MENU_WIDTH + 10), 0, 0);
        POSITION_EXTRA_BAR_PANEL_HIDE = new Vector3(LEFT_MENU_WIDTH + 10, 0, 0);

        POSITION_MAIN_PANEL_HIDE = new Vector3(0, tk2dCameraGame.ScreenExtents.height + 10, 0);
        POSITION_BOTTOM_PANEL_HIDE = new Vector3(0, -(tk2dCameraGame.ScreenExtents.height + 10), 0);
        POSITION_BOTTOM_SMALL_PANEL_HIDE = new Vector3(0, -(tk2dCameraGame.ScreenExtents.height / 2.0f + 10), 0);
        POSITION_TOP_SMALL_PANEL_HIDE = new Vector3(0, (tk2dCameraGame.ScreenExtents.height / 2f) + 10, 0);

        POSITION_HINT_HIDDEN = new Vector3(LEFT_MENU_WIDTH + 10, 0, 0);
    }

    /// <summary>
    /// Applies the volumes and the HUD toggles from Globals.options, then selects a background. A
    /// background missing from the options list falls back to the default.
    /// </summary>
    public void SetupOptions()
    {
        if (TheMusicPlayer != null)
            TheMusicPlayer.UpdateVolume();

        tk2dUIAudioManager.Instance.audioSrc.volume = Globals.options.SoundVolume;

        TextTime.gameObject.SetActive(Globals.options.ShowTime);
        TextMatchesLeft.gameObject.SetActive(Globals.options.ShowMatchesLeft);
        
        BackgroundItem item = TheOptionsBehaviour.FindBackgroundItem(Globals.options.Background);
        
        if (item != null)
        {
            item.Init();
            // A downloadable background that is not cached yet is preceded by the default, so the
            // default stays selected when there is no network to fetch the chosen one.
            if (item.IsDownloadable && !item.IsFileCached())
            {
                LoadBackground(Globals.OPTION_DEFAULT_BACKGROUND);

                if (Application.internetReachability != NetworkReachability.NotReachable)
                    LoadBackground(Globals.options.Background);
            }
            else
                LoadBackground(Globals.options.Background);
        }
        else
            LoadBackground(Globals.OPTION_DEFAULT_BACKGROUND);
    }

    public void CheckAppShortcutTapiOS()
    {

    }

    void OnTap(TapGesture gesture)
    {

    }

    /// <summary>
    /// Drags and pinches go straight to the board. Taps are accepted and dropped.
    /// </summary>
    void OnDrag(DragGesture gesture)
    {
        TheBoard.OnDrag(gesture);
    }

    public void OnPinch(PinchGesture gesture)
    {
        TheBoard.OnPinch(gesture);
    }

    /// <summary>
    /// CONFIRM here is the "view policy" button. After opening the page, CancelClose keeps the box
    /// open so the user can still accept.
    /// </summary>
    public void MessageBoxAdsConsent(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            Application.OpenURL("https://www.publisher.example/privacy/");
            TheMessageBoxBehaviour.CancelClose = true;
        }
    }

    /// <summary>
    /// Does nothing while the tutorial match message is up. The game menu is activated only from
    /// the HIDING state, and the tutorial is told when a menu opens during the menu-message step.
    /// </summary>
    public void ButtonMenu()
    {
        if (!Instance.TheTutorial.TutorialMatchMessage)
        {
            if (Instance.TheGameMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.HIDING)
                Instance.TheGameMenuBehaviour.Activate(-1);

            if (Instance.TheTutorial.TutorialMenuMessage)
                Instance.TheTutorial.ShowingMenu();
        }
    }

    public void ButtonPuzzleMenu()
    {
        if (!Instance.TheTutorial.TutorialMatchMessage)
        {
            if (Instance.ThePuzzleMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.HIDING)
                Instance.ThePuzzleMenuBehaviour.Activate(-1);

            if (Instance.TheTutorial.TutorialMenuMessage)
                Instance.TheTutorial.ShowingMenu();
        }
    }

    public void ButtonNorvitiaBannerAd()
    {
        if (TheNorvitiaAdBanner != null)
            TheNorvitiaAdBanner.ButtonClickedAd();
    }

    /// <summary>
    /// Refused while a main panel is current. Otherwise the game menu is opened first if needed,
    /// and the upgrade panel goes over it.
    /// </summary>
    public void ButtonUpsell()
    {
        if (CurrentMainPanel != null)
            return;

        if (TheGameMenuBehaviour.PanelState != NorvitiaPanel.PANEL_STATE.SHOWING)
            TheGameMenuBehaviour.Activate(-1);

        TheUpgradeBehaviour.Activate(-1);
    }

    public void ButtonHint()
    {
        if (TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
            TheBoard.Hint();
    }

    public void ButtonShuffle()
    {
        TheGameMenuBehaviour.ButtonShuffle();
    }

    public void ButtonBoards()
    {
        // The 0.01 argument is passed to Activate instead of the -1 used by most other calls.
        if (TheGameMenuBehaviour.PanelState != NorvitiaPanel.PANEL_STATE.SHOWING)
        {
            TheGameMenuBehaviour.Activate(0.01f);
        }

        // With no current board the list scroll is reset to the top before the board groups open.
        if (Instance.TheBoardList.CurrentBoardData == null)
            Instance.TheBoardList.LastScrollbarIndex = 0;

        Instance.TheBoardGroupList.Activate(0.01f);
    }

    public void ButtonRestartBoard()
    {
        if (TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
        {
            TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("RESTART BOARD MESSAGE"), Globals.textManager.GetText("Yes"), Globals.textManager.GetText("No"), "", MessageBoxRestartBoardReply);
        }
    }

    /// <summary>
    /// Rebuilds the board from its file, which deals a new layout, and records the board as played.
    /// With no current board it opens the board list at the top instead.
    /// </summary>
    public void ButtonRestart()
    {
        if (TheBoard != null && TheBoardList.CurrentBoardData != null)
        {
            TheBoard.CreateBoard(TheBoardList.CurrentBoardData.BoardFile, false);
            Globals.goalManager.SetPlayedBoard();
        }
        else
        {
            Instance.TheBoardList.LastScrollbarIndex = 0;
            ButtonBoards();
        }
    }

    public void ButtonNext()
    {
        // Ignored while tile-match animations are running.
        if (TheBoard.ListAnimationTileMatch.Count > 0)
            return;

        if (Instance.TheBoardList.CurrentBoardData == null)
        {
            Instance.TheBoardList.LastScrollbarIndex = 0;
            ButtonBoards();
        }
        else
        {
            // A daily-exclusive board has no next board in the list, so the boards view and daily
            // screen open instead of SelectNextBoard.
            if(Instance.TheBoardList.CurrentBoardData != null && Instance.TheBoardList.CurrentBoardData.IsDailyExclusive)
            {
                ButtonBoards();
                Instance.TheDailyScreenBehaviour.Activate(-1);
                    
            }
            else
                TheBoardList.SelectNextBoard();
        }
    }

    public void MessageBoxRestartBoardReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            // After a shuffle, the board is rebuilt from its file through ButtonRestart. Otherwise
            // RestartBoard is used. The puzzle menu is activated afterwards in both cases.
            if (TheBoard.HasUsedShuffle)
            {
                ButtonRestart();
            }
            else
            {
                TheBoard.RestartBoard();
            }

            Instance.ThePuzzleMenuBehaviour.Activate(-1);
        }
    }

    public void LoadTileset(string tileset)
    {
        // "classic" is treated as an alias for "classic1". An ID with no matching item selects
        // nothing.
        if (tileset == "classic")
            tileset = "classic1";

        TilesetItem item = TheOptionsBehaviour.FindTilesetItem(tileset);

        if (item != null)
        {
            item.Init();
            TheOptionsBehaviour.SelectedTileset(item);
        }
    }

    public void LoadBackground(string background)
    {
        BackgroundItem item = TheOptionsBehaviour.FindBackgroundItem(background);

        if (item != null)
        {
            item.Init();
            TheOptionsBehaviour.SelectedBackground(item);
        }
    }

    /// <summary>
    /// The scale is worked out from the first resolution override's auto-scale mode. Example: with
    /// mode None, a screen height of 640 and a sprite 512 units high, the scale is 1.25. Both the
    /// ClosestMultipleOfTwo and the fit modes clamp the scale to at least 1, so the background is
    /// never shrunk. A mode not listed keeps the scale at 1.
    /// </summary>
    public void SetBackgroundScale()
    {
        float scale = 1.0f;
        if (tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.None)
        {
            scale = tk2dCameraGame.ScreenExtents.height / SpriteBackground.CurrentSprite.GetBounds().size.y;
        }
        else if (tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.ClosestMultipleOfTwo)
        {
            scale = tk2dCameraGame.ScreenExtents.height / SpriteBackground.CurrentSprite.GetBounds().size.y;
            if (scale < 1)
                scale = 1;
        }
        else if (tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitHeight || tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitWidth)
        {
            // FitWidth divides the screen height by the sprite width, and FitHeight divides the
            // screen width by it. Example: FitHeight with width 960 and sprite width 1024 gives
            // 0.9375, which is raised to 1.
            scale = ((tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitWidth) ? tk2dCameraGame.ScreenExtents.height : tk2dCameraGame.ScreenExtents.width) / SpriteBackground.CurrentSprite.GetBounds().size.x;
            if (scale < 1)
                scale = 1;
        }

        SpriteBackground.scale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Builds a fresh Tileset holding per-tileset layout metrics, picking one of two value sets by
    /// whether the current tk2d platform equals TK2DSYSTEM_4X. An ID matching no case keeps the
    /// defaults of a new Tileset.
    /// </summary>
    public void SetTileset(string tileset)
    {
        bool isPcBuild = Globals.IsPcBuild();
        bool is4x = tk2dSystem.CurrentPlatform == Globals.TK2DSYSTEM_4X;

        TheTileset = new Tileset();
        TheTileset.ID = tileset.ToLower();

        // The ID is lowercased first, so case labels must be lowercase.
        string key = TheTileset.ID;
        switch (key)
        {
            case "classic":
            case "classic1":
                {
                    TheTileset.TileWidth = is4x ? 14.5f : 18;
                    TheTileset.TileHeight = is4x ? 21.5f : 27;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 42 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    // On PC builds the fixed collider is replaced by one derived from the tile
                    // size. Example for classic1 without 4x: 18*2+5 = 41 wide and 27*2.2+5 = 64.4
                    // high. With 4x: 14.5*2+5 = 34 by 21.5*2+5 = 48.
                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1.5f, 0) : new Vector3(3, 0, 0);
                    }
                }
                break;
            case "classic2":
                {
                    TheTileset.TileWidth = is4x ? 13.75f : 21;
                    TheTileset.TileHeight = is4x ? 17 : 26;
                    TheTileset.TileLayerWidth = is4x ? 0 : 0;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 6;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.95f : 0.7f;
                    TheTileset.MatchOffset = is4x ? 13 : 15;
                    TheTileset.UndoListHeight = is4x ? 38 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(43, 50, 1) : new Vector3(66, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2.2f + 5, 1) : new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(1, 0.5f, 0) : new Vector3(1.5f, 1, 0);
                    }
                }
                break;
            case "classic3":
                {
                    TheTileset.TileWidth = is4x ? 14.25f : 18;
                    TheTileset.TileHeight = is4x ? 21.5f : 26;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 42 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(2, 0.5f, 0) : new Vector3(4, 0, 0);
                    }
                }
                break;
            case "classic4":
                {
                    TheTileset.TileWidth = is4x ? 10.25f : 20.5f;
                    TheTileset.TileHeight = is4x ? 14 : 28;
                    TheTileset.TileLayerWidth = is4x ? 0 : 0;
                    TheTileset.TileLayerHeight = is4x ? 4.5f : 9;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 1 : 0.68f;
                    TheTileset.MatchOffset = is4x ? 10.5f : 14;
                    TheTileset.UndoListHeight = is4x ? 35 : 45;

                    TheTileset.ColliderSize = is4x ? new Vector3(32, 43, 1) : new Vector3(60, 82, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2.1f + 5, 1) : new Vector3(TheTileset.TileWidth * 2.15f + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(1, 0.5f, 0) : new Vector3(2, 2, 0);
                    }
                }
                break;
            case "classic5":
                {
                    TheTileset.TileWidth = is4x ? 14.25f : 18;
                    TheTileset.TileHeight = is4x ? 21.5f : 26;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 42 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(2, 0.5f, 0) : new Vector3(4, 0, 0);
                    }
                }
                break;
            case "flags":
                {
                    TheTileset.TileWidth = is4x ? 13.5f : 17.5f;
                    TheTileset.TileHeight = is4x ? 20 : 26.5f;
                    TheTileset.TileLayerWidth = is4x ? 4 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.9f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 42 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(45, 59, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    // Darkening is 0.25 here, compared with 0.5 for most other tilesets.
                    TheTileset.ColorDarken = new Color(0.25f, 0.25f, 0.25f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(2.5f, 1, 0) : new Vector3(2, 0, 0);
                    }
                }
                break;
            case "alphabet":
                {
                    TheTileset.TileWidth = is4x ? 14.5f : 18;
                    TheTileset.TileHeight = is4x ? 21 : 27;
                    TheTileset.TileLayerWidth = is4x ? 3.5f : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    // This tileset uses 35 tile kinds, and cards uses 52. Most others use 42.
                    TheTileset.NumTiles = 35;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 42 : 44;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2.1f + 5, TheTileset.TileHeight * 2 + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(2, 0.5f, 0) : new Vector3(4, 0, 0);
                    }
                }
                break;
            case "colors":
                {
                    TheTileset.TileWidth = is4x ? 14.5f : 17.5f;
                    TheTileset.TileHeight = is4x ? 16 : 19;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 4 : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 12 : 13;
                    TheTileset.UndoListHeight = is4x ? 32 : 34;

                    TheTileset.ColliderSize = is4x ? new Vector3(50, 48, 1) : new Vector3(60, 58, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 1, 0) : new Vector3(1, 1, 0);
                    TheTileset.ColorDarken = new Color(0.25f, 0.25f, 0.25f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1, 0) : new Vector3(4, 1, 0);
                    }
                }
                break;
            case "images":
                {
                    TheTileset.TileWidth = is4x ? 15 : 19;
                    TheTileset.TileHeight = is4x ? 22 : 28;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 13 : 14;
                    TheTileset.UndoListHeight = is4x ? 43 : 46;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1.5f, 0) : new Vector3(3, 0, 0);
                    }
                    
                }
                break;
            case "food":
                {
                    TheTileset.TileWidth = is4x ? 15 : 19;
                    TheTileset.TileHeight = is4x ? 22 : 28;
                    TheTileset.TileLayerWidth = is4x ? 1 : 2;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 13 : 14;
                    TheTileset.UndoListHeight = is4x ? 43 : 46;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2 + 5, 1) : new Vector3(TheTileset.TileWidth * 2 + 5, TheTileset.TileHeight * 2.2f + 5, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1.5f, 0) : new Vector3(3, 0, 0);
                    }
                }
                break;
            case "images2":
                {
                    TheTileset.TileWidth = is4x ? 15f : 19;
                    TheTileset.TileHeight = is4x ? 22.5f : 28;
                    TheTileset.TileLayerWidth = is4x ? 3 : 4;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 42;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 13 : 14;
                    TheTileset.UndoListHeight = is4x ? 43 : 46;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 4, TheTileset.TileHeight * 2 + 4, 1) : new Vector3(TheTileset.TileWidth * 2 + 4, TheTileset.TileHeight * 2.2f + 4, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1.5f, 0) : new Vector3(3, 0, 0);
                    }
                }
                break;
            case "cards":
                {
                    TheTileset.TileWidth = is4x ? 16 : 21;
                    TheTileset.TileHeight = is4x ? 23 : 30;
                    TheTileset.TileLayerWidth = is4x ? 4 : 5;
                    TheTileset.TileLayerHeight = is4x ? 3.5f : 5;
                    TheTileset.NumTiles = 52;
                    TheTileset.UndoScale = is4x ? 0.85f : 0.75f;
                    TheTileset.MatchOffset = is4x ? 13 : 14;
                    TheTileset.UndoListHeight = is4x ? 43 : 46;

                    TheTileset.ColliderSize = is4x ? new Vector3(48, 62, 1) : new Vector3(60, 78, 1);
                    TheTileset.ColliderCenter = is4x ? new Vector3(1, 0, 0) : new Vector3(1, 0, 0);
                    TheTileset.ColorDarken = new Color(0.5f, 0.5f, 0.5f, 1);

                    if (isPcBuild) // LANGSLUT
                    {
                        TheTileset.ColliderSize = is4x ? new Vector3(TheTileset.TileWidth * 2 + 4, TheTileset.TileHeight * 2 + 4, 1) : new Vector3(TheTileset.TileWidth * 2 + 4, TheTileset.TileHeight * 2.2f + 4, 1);
                        TheTileset.ColliderCenter = is4x ? new Vector3(3, 1.5f, 0) : new Vector3(3, 0, 0);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The order matters. The board needs the new Tileset before SetTileset. Unused assets are
    /// unloaded after the swap so the old tileset's sprites can be released. An active game
    /// rebuilds its undo list and tile states and is restarted with the new metrics.
    /// </summary>
    public void LoadTileset(TilesetItem tileset)
    {
        SetTileset(tileset.Tileset);

        TheBoard.SetTileset();
        Resources.UnloadUnusedAssets();

        if (TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
            TheBoard.UpdateUndoList();

        TheBoard.UpdateTilesetStates();

        if (TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
            TheBoard.StartBoard(false);
    }

    /// <summary>
    /// The activeSelf guard keeps repeated calls from restarting the slide. The panel starts at the
    /// small bottom hide position and rises to the origin over 1 s, keeping its z.
    /// </summary>
    public void ShowPanelNoMoreMatches()
    {
        if (!TransformPanelNoMoreMatches.gameObject.activeSelf)
        {
            TransformPanelNoMoreMatches.SetWithCurrentZ(POSITION_BOTTOM_SMALL_PANEL_HIDE);
            TransformPanelNoMoreMatches.gameObject.SetActive(true);
            TweenXYZ.Add(TransformPanelNoMoreMatches.gameObject, 1.0f, new Vector3(0, 0, TransformPanelNoMoreMatches.localPosition.z)).EaseOutSine();

            if (ThePuzzleMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.HIDING)
                ThePuzzleMenuBehaviour.Activate(-1);

            ShowUndoList(0);
        }
    }

    /// <summary>
    /// Slides down from above the screen over 1 s, darkens the board to half black and shows the
    /// stars. The time text is hidden until HidePanelFinished restores it from options.
    /// </summary>
    public void ShowPanelFinished(bool[] newStars)
    {
        if (!TransformPanelFinished.gameObject.activeSelf)
        {
            TransformPanelFinished.SetWithCurrentZ(POSITION_MAIN_PANEL_HIDE);
            TransformPanelFinished.gameObject.SetActive(true);
            TweenXYZ.Add(TransformPanelFinished.gameObject, 1.0f, new Vector3(0, 0, TransformPanelFinished.localPosition.z)).EaseOutSine();

            FadeInBlack();
            TheFinishedBehaviour.Show(newStars);
            TheStarsBehaviour.Show(true);
            TextTime.gameObject.SetActive(false);

            if (Globals.HasLimitedStandardBoards() && Instance.TheUpgradeBehaviour.KjoptIngenPakker())
            {

                // Banner ads apply only when standard boards are limited and KjoptIngenPakker
                // holds. The check below needs at least 7 completed boards and a count divisible
                // by adInterval. With 2 this shows on boards 8, 10, 12 and so on; with 1 it shows
                // on every board from 7 on. The banner also has to be ready.
                int adInterval = NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.WindowsUniversal ? 1 : 2; // Show banner ad every board on Windows Universal, every 2nd board elsewhere

                if (Globals.goalManager.NumCompletedBoards >= adInterval && Globals.goalManager.NumCompletedBoards % adInterval == 0 && Globals.goalManager.NumCompletedBoards >= 7)
                {
                    if (TheNorvitiaAdBanner != null && TheNorvitiaAdBanner.IsReady)
                        TransformPanelNorvitiaAdBanner.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// No exit tween here: the panel is switched off and parked at the completely-hidden position.
    /// The banner and upsell panels are always closed too.
    /// </summary>
    public void HidePanelFinished()
    {
        TransformPanelFinished.gameObject.SetActive(false);
        TransformPanelFinished.SetWithCurrentZ(POSITION_COMPLETELY_HIDDEN);
        FadeOutBlack();
        TheStarsBehaviour.Hide();
        TextTime.gameObject.SetActive(Globals.options.ShowTime);
        TransformPanelNorvitiaAdBanner.gameObject.SetActive(false);
        TransformPanelUpsell.gameObject.SetActive(false);
        TransformPanelUpsell.SetWithCurrentZ(POSITION_COMPLETELY_HIDDEN);
    }

    /// <summary>
    /// The panel is deactivated only in the tween callback, after the 0.5 s slide down. Because it
    /// stays active during the slide, a ShowPanelNoMoreMatches call in that window is ignored.
    /// </summary>
    public void HidePanelNoMoreMatches(bool hideUndoList)
    {
        if (TransformPanelNoMoreMatches.gameObject.activeSelf)
        {
            TransformPanelNoMoreMatches.gameObject.SetActive(true);
            var tween = TweenXYZ.Add(TransformPanelNoMoreMatches.gameObject, 0.5f, new Vector3(POSITION_BOTTOM_SMALL_PANEL_HIDE.x, POSITION_BOTTOM_SMALL_PANEL_HIDE.y, TransformPanelNoMoreMatches.localPosition.z)).EaseOutSine().Then(new Callback(TweenCompletedHidePanelNoMoreMatches));

            if (hideUndoList)
                HideUndoList();
        }
    }

    public void TweenCompletedHidePanelNoMoreMatches()
    {
        TransformPanelNoMoreMatches.gameObject.SetActive(false);
    }

    public void MakeScreenBlack()
    {
        SpriteBlackBackground.color = new Color(0, 0, 0, 1);
        SpriteBlackBackground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Alpha goes from 0 to 0.5 over 1 s, so the board behind stays half visible.
    /// </summary>
    public void FadeInBlack()
    {
        SpriteBlackBackground.color = new Color(0, 0, 0, 0);
        SpriteBlackBackground.gameObject.SetActive(true);
        KxTween.TweenTKSpriteCA.Add(SpriteBlackBackground.gameObject, 1.0f, new Color(0, 0, 0, 0.5f));
    }

    /// <summary>
    /// Fades to alpha 0 over 0.5 s. The callback then deactivates the sprite, so MakeScreenBlack or
    /// FadeInBlack must reactivate it.
    /// </summary>
    public void FadeOutBlack()
    {
        KxTween.TweenTKSpriteCA.Add(SpriteBlackBackground.gameObject, 0.5f, new Color(0, 0, 0, 0.0f)).Then(new Callback(TweenFadeOutBlackCompleted));
    }

    /// <summary>
    /// The overlay is reset to opaque black, held for 0.75 s and then faded over 1.5 s, so it
    /// clears 2.25 s after the call.
    /// </summary>
    public void FadeOutOverlayBlack()
    {
        if (SpriteOverlayBlackBackground == null)
            return;

        if (TweenFadeoutBlack != null)
        {
            TweenFadeoutBlack.Skip();
            TweenFadeoutBlack.Stop();
            TweenFadeoutBlack = null;
        }

        SpriteOverlayBlackBackground.color = Color.black;

        TweenFadeoutBlack = KxTween.TweenTKSpriteCA.Add(SpriteOverlayBlackBackground.gameObject, 1.5f, new Color(0, 0, 0, 0.0f)).Delay(0.75f).Then(new Callback(TweenFadeOutOverlayBlackCompleted));
    }

    public void TweenFadeOutBlackCompleted()
    {
        SpriteBlackBackground.gameObject.SetActive(false);
    }

    public void TweenFadeOutOverlayBlackCompleted()
    {
        SpriteOverlayBlackBackground.gameObject.SetActive(false);
    }

    /// <summary>
    /// The previous undo-list tween is stopped first so the show and hide tweens never run
    /// together. The list moves to its local origin over 0.5 s after the optional delay.
    /// </summary>
    public void ShowUndoList(float delay = 0)
    {
        if (TweenUndoList != null)
        {
            TweenUndoList.Stop();
            TweenUndoList = null;
        }

        IsShowingUndoList = true;
        TweenUndoList = TweenXYZ.Add(GoUndoList, 0.5f, Vector3.zero).Delay(delay).EaseOutSine();
    }

    public void HideUndoList()
    {
        // Refused while match animations run, so IsShowingUndoList stays true and the list stays
        // visible.
        if (TheBoard.ListAnimationTileMatch.Count > 0)
            return;

        if (TweenUndoList != null)
        {
            TweenUndoList.Stop();
            TweenUndoList = null;
        }

        IsShowingUndoList = false;
        TweenUndoList = TweenXYZ.Add(GoUndoList, 0.25f, UNDO_LIST_HIDDEN).EaseOutSine();
    }

    /// <summary>
    /// Takes the next source from the sound core rather than creating one. A spatialBlend of 0
    /// plays the clip as 2D regardless of position. The source is returned so a looping clip can be
    /// stopped by the caller.
    /// </summary>
    public AudioSource PlaySoundClip(AudioClip theSound, bool loop = false)
    {
        AudioSource audioSource = TheSoundCore.GetNextAudioSource();
        audioSource.clip = theSound;
        audioSource.loop = loop;
        audioSource.spatialBlend = 0f;
        TheSoundCore.PlaySound(audioSource);
        return audioSource;
    }

    public void AnalyticsLogEvent(string name, string parameter)
    {
    }

    public void AnalyticsLogEventWithParameters(string eventName, Dictionary<string, object> eventParameters)
    {
    }

    /// <summary>
    /// Start fills these before the first Update. The -1 values only apply until then.
    /// </summary>
    private float CurrentWindowWidth = -1;
    private float CurrentWindowHeight = -1;

    /// <summary>
    /// Any LateStart still waiting is stopped, and it is run again in resize mode, so rapid resizes
    /// lead to a single relayout.
    /// </summary>
    public void ResizedWindow(bool fromInitialFullscreen)
    {
        Globals.SetGameResolutionScale(CameraGame, tk2dCameraGame);

        StopCoroutine("LateStart");
        StartCoroutine("LateStart", new bool[2] { false, fromInitialFullscreen });

        Globals.Log("Resized window.");
    }

    private void Update()
    {
        UpdateKeys();
        UpdateResize();
    }

    /// <summary>
    /// Pixel size is polled every frame because no resize event is used. A fullscreen toggle
    /// restarts ThreadWaitFullscreen, so several toggles are handled once, 0.75 s after the last
    /// one.
    /// </summary>
    private void UpdateResize()
    {
        if (CameraGame.pixelWidth != CurrentWindowWidth || CameraGame.pixelHeight != CurrentWindowHeight)
        {
            CurrentWindowWidth = CameraGame.pixelWidth;
            CurrentWindowHeight = CameraGame.pixelHeight;

            if (firstResize)
            {
                firstResize = false;
            }
            else
            {
                ResizedWindow(false);
            }
        }

        if ((wasFullscreen != Screen.fullScreen))
        {
            wasFullscreen = Screen.fullScreen;
            StopCoroutine("ThreadWaitFullscreen");
            StartCoroutine("ThreadWaitFullscreen");
        }
    }

    /// <summary>
    /// After the wait the window gets its default windowed size, or fullscreen at the last entry of
    /// Screen.resolutions. ResizedWindow(true) then relayouts without restarting the board.
    /// </summary>
    IEnumerator ThreadWaitFullscreen()
    {
        yield return new WaitForSeconds(0.75f);

        if (!Screen.fullScreen)
        {
            SetWindowSize();
        }
        else
        {
            Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height, true);
        }

        ResizedWindow(true);
    }

    /// <summary>
    /// Uses 80% of the desktop height and a 1.6 width ratio. Example: a 1080 desktop gives height
    /// 864 and width (int)1382.4 = 1382.
    /// </summary>
    void SetWindowSize()
    {
        int height = (int)(SceneLoad.desktopResolution.height * 0.8f);
        Screen.SetResolution((int)(height * 1.6f), height, false);
    }

    void InvokeResizedWindow()
    {
        ResizedWindow(true);
    }

    void InvokeResetExitTaps()
    {
        numBackExitTapped = 0;
    }

    public enum DelayedActionType {
        Seconds,
        EndOfFrame,
        OneFrame
    }

    /// <summary>
    /// Must be run with StartCoroutine. OneFrame yields 0, which resumes on the next frame. The
    /// action runs after the chosen wait and is skipped when it is null.
    /// </summary>
    public IEnumerator DelayedCoroutine(System.Action theAction, DelayedActionType theType = DelayedActionType.Seconds, float seconds = 0.0f)
    {
        switch (theType)
        {
            case DelayedActionType.Seconds:
                yield return new WaitForSeconds(seconds);
                break;
            case DelayedActionType.OneFrame:
                yield return 0;
                break;
            case DelayedActionType.EndOfFrame:
                yield return new WaitForEndOfFrame();
                break;
        }

        if (theAction != null)
        {
            theAction();
        }
    }

    void UpdateKeys()
    {
        // Escape is handled by the first match in this order: message box, board list (back to
        // groups), an open puzzle menu, an open game menu, PC builds (game menu), and otherwise
        // the exit counter.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (TheMessageBoxBehaviour.IsActive)
            {
                TheMessageBoxBehaviour.ButtonBack();
            }
            else if (TheBoardList.IsActive)
            {
                TheBoardGroupList.Activate(-1);
            }
            else if (ThePuzzleMenuBehaviour.IsActive && ThePuzzleMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
            {
                ThePuzzleMenuBehaviour.Activate(-1);
            }
            else if (TheGameMenuBehaviour.IsActive && TheGameMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
            {
                TheGameMenuBehaviour.Activate(-1);
            }
            else if(Globals.IsPcBuild())
            {
                TheGameMenuBehaviour.Activate(-1);
            }
            else
            {
                // Each press schedules its own reset 5 s later. Two presses within 5 s of the
                // first one send the Android activity to the background instead of quitting.
                Invoke("InvokeResetExitTaps", 5);
                numBackExitTapped += 1;

                if (numBackExitTapped >= 2)
                {
                    var activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    var activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
                    var result = activity.Call<bool>("moveTaskToBack", true);
                }
            }
        }

        // The Menu key toggles the puzzle menu only outside the tutorial and while its button is
        // visible in the hierarchy.
        if (Input.GetKeyUp(KeyCode.Menu) && !TheTutorial.IsActive && !TheTutorial.TutorialTouchMessage && GoButtonPuzzleMenu.activeInHierarchy)
        {
            ThePuzzleMenuBehaviour.Activate(-1);
        }
    }
}
