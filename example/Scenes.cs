/*
 * Builds the game's two scenes from code so that the emulated engine can load them by name.
 * Register hands both builders to SceneManager. Each builder creates inactive roots with Root and
 * hangs objects and components under them. Important references are set by hand, Fill and Complete
 * give the remaining plain public fields a child component through reflection, and Buttons turns
 * each Button* method into a clickable object that sends that method. Roots are switched on last,
 * in a set order, so every Awake runs with its fields already assigned. The Prefabs root is never
 * switched on, so templates stay asleep until the game copies them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using PathologicalGames;

/// <summary>
/// Builds the game's two scenes in code, the way the Unity scenes hold them: the objects, the
/// components and the references between them. Each scene is built under inactive roots and then
/// switched on, so every Awake sees its fields set.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The layer UiItem puts every button object on, so that button colliders live on one layer.
    /// </summary>
    public const int LAYER_GUI = 8;
    /// <summary>
    /// Used as the name of the accounts behaviour's access object, which is what the server
    /// receives.
    /// </summary>
    public const string ACCOUNTS_ACCESS_NAME = "NorvitiaAccountsAccess";

    /// <summary>
    /// One options item is made per entry, in this order, 100 units apart along x.
    /// </summary>
    public static readonly string[] Tilesets = { "classic1", "classic2", "classic3", "classic4", "classic5", "flags", "alphabet", "colors", "images", "food", "images2", "cards" };
    /// <summary>
    /// Backgrounds are numbered 1 to NUM_BACKGROUNDS and given ids "ScBackground-01" to
    /// "ScBackground-10".
    /// </summary>
    public const int NUM_BACKGROUNDS = 10;
    /// <summary>
    /// Backgrounds with a number of 7 or more are marked premium.
    /// </summary>
    public const int FIRST_PREMIUM_BACKGROUND = 7;

    // Component types the generic field filler makes for a null public field, on a child named
    // after the field. Everything else is set by hand.
    static readonly Type[] PlainTypes = {
        typeof(tk2dTextMesh), typeof(tk2dSprite), typeof(tk2dSlicedSprite), typeof(tk2dTiledSprite),
        typeof(tk2dUIItem), typeof(BoxCollider), typeof(AudioSource), typeof(tk2dUIScrollbar),
        typeof(tk2dUIScrollableArea), typeof(tk2dUIToggleControl), typeof(tk2dUITextInput),
        typeof(Keytk2dUITextInput), typeof(tk2dUIMask), typeof(GuiAnchor), typeof(TextBehavior),
        typeof(ProgressButton), typeof(tk2dFontData), typeof(tk2dSpriteCollectionData), typeof(DragRecognizer),
    };

    // The left edge column where generated buttons sit, off the board.
    const float BUTTON_X = -700f;

    /// <summary>
    /// Must run before LoadScene, since the scene names map to these builders.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterScene("SceneLoad", BuildSceneLoad);
        SceneManager.RegisterScene("SceneMain", BuildSceneMain);
    }

    // ---------------------------------------------------------------- SceneLoad

    public static void BuildSceneLoad()
    {
        // Prefabs is never activated, so the SpriteLoad template under it stays inactive.
        GameObject prefabs = Root("Prefabs");
        GameObject root = Root("SceneLoad");

        GameObject cam = Obj("CameraGame", root.transform);
        cam.transform.localPosition = new Vector3(0, 0, -10);
        Camera camera = cam.AddComponent<Camera>();
        tk2dCamera tk2dCam = cam.AddComponent<tk2dCamera>();
        tk2dCam.resolutionOverride = new[] { new tk2dCameraResolutionOverride() };

        SceneLoad sceneLoad = root.AddComponent<SceneLoad>();
        sceneLoad.CameraGame = camera;
        sceneLoad.tk2dCameraGame = tk2dCam;
        sceneLoad.TransformAnchor = Obj("Anchor", cam.transform).transform;
        sceneLoad.PrefabSpriteLoad = Obj("SpriteLoad", prefabs.transform);

        // Activating the root runs SceneLoad's Awake with its camera, anchor and prefab already
        // set.
        root.SetActive(true);
    }

    // ---------------------------------------------------------------- SceneMain

    public static void BuildSceneMain()
    {
        GameObject prefabs = Root("Prefabs");
        GameObject pool = Root("PoolMain");
        // The pool is named PoolMain.
        pool.AddComponent<SpawnPool>().poolName = "PoolMain";
        GameObject network = Root("NorvitiaNetwork");
        network.AddComponent<NorvitiaNetwork>();
        GameObject main = Root("Main");
        // SceneMain sits on its own root so that it can be activated after Main, once all the
        // objects it refers to are awake.
        GameObject sceneMainGo = Root("SceneMain");
        Transform m = main.transform;

        // Added while its root is inactive, so its fields can be set below before its Awake runs.
        SceneMain sm = sceneMainGo.AddComponent<SceneMain>();

        // Camera
        GameObject cam = Obj("CameraGame", m);
        cam.transform.localPosition = new Vector3(0, 0, -10);
        sm.CameraGame = cam.AddComponent<Camera>();
        sm.tk2dCameraGame = cam.AddComponent<tk2dCamera>();
        sm.tk2dCameraGame.resolutionOverride = new[] { new tk2dCameraResolutionOverride() };
        // The UI audio manager plays through an AudioSource on the camera; Show reports that
        // source's volume as the sound volume.
        cam.AddComponent<tk2dUIAudioManager>().audioSrc = cam.AddComponent<AudioSource>();

        // Sprite collections and fonts
        Transform assets = Obj("Assets", m).transform;
        sm.ScDataBackground = Add<tk2dSpriteCollectionData>(assets, "ScDataBackground");
        // The background collection is given a sprite size of 1024x768.
        sm.ScDataBackground.spriteSize = new Vector2(1024, 768);
        sm.ScDataTileset = Add<tk2dSpriteCollectionData>(assets, "ScDataTileset");
        sm.SpriteCollectionMain = Add<tk2dSpriteCollectionData>(assets, "SpriteCollectionMain");
        sm.SpriteCollectionBoards = Add<tk2dSpriteCollectionData>(assets, "SpriteCollectionBoards");
        sm.FontNormal = Add<tk2dFontData>(assets, "FontNormal");
        sm.FontNormal26 = Add<tk2dFontData>(assets, "FontNormal26");

        // Board
        Board board = Add<Board>(m, "Board");
        sm.TheBoard = board;
        board.TransformBackground = Obj("Background", board.transform).transform;
        board.TransformBackground.localPosition = new Vector3(0, 0, 10);
        sm.SpriteBackground = Add<tk2dSprite>(board.TransformBackground, "SpriteBackground");
        sm.SpriteBackground.Collection = sm.ScDataBackground;
        board.TransformTiles = Obj("Tiles", board.transform).transform;
        board.SpriteCollectionDataMain = sm.SpriteCollectionMain;
        // The tile template lives under the inactive Prefabs root.
        board.PrefabTile = TilePrefab(prefabs.transform);
        board.PrefabParticleMatch = Obj("ParticleMatch", prefabs.transform).transform;
        board.PrefabParticleMatch.gameObject.AddComponent<ParticleSystem>();

        // Undo list: shown at y 0 of its anchor, hidden at UNDO_LIST_HIDDEN.
        Transform undoAnchor = Obj("UndoAnchor", m).transform;
        undoAnchor.localPosition = new Vector3(560, 330, -5);
        sm.GoUndoList = Obj("GoUndoList", undoAnchor);
        // The undo list starts at the hidden position below its anchor at (560, 330).
        sm.GoUndoList.transform.localPosition = SceneMain.UNDO_LIST_HIDDEN;
        board.TransformUndoList = Obj("TransformUndoList", sm.GoUndoList.transform).transform;
        board.ColliderUndoList = board.TransformUndoList.gameObject.AddComponent<BoxCollider>();
        board.SpriteUndoBackground = Add<tk2dSlicedSprite>(board.TransformUndoList, "SpriteUndoBackground");

        // Heads-up labels and buttons
        Transform hud = Obj("Hud", m).transform;
        hud.localPosition = new Vector3(0, 0, -5);
        sm.TextTime = Add<tk2dTextMesh>(hud, "TextTime");
        sm.TextTimeShadow = Add<tk2dTextMesh>(sm.TextTime.transform, "TextTimeShadow");
        sm.TextMatchesLeft = Add<tk2dTextMesh>(hud, "TextMatchesLeft");
        sm.TextMatchesLeftShadow = Add<tk2dTextMesh>(sm.TextMatchesLeft.transform, "TextMatchesLeftShadow");
        sm.GoButtonMenu = Obj("GoButtonMenu", hud);
        sm.GoButtonMenu.transform.localPosition = new Vector3(-560, 340, 0);
        sm.GoButtonPuzzleMenu = Obj("GoButtonPuzzleMenu", hud);
        sm.GoButtonPuzzleMenu.transform.localPosition = new Vector3(-500, 340, 0);
        // Both menu buttons keep to the upper left corner at any window size.
        Anchor(sm.GoButtonMenu, sm, new Vector2(54, -44));
        Anchor(sm.GoButtonPuzzleMenu, sm, new Vector2(114, -44));
        sm.SpriteBlackBackground = Add<tk2dSlicedSprite>(hud, "SpriteBlackBackground");
        // The black backdrop starts switched off.
        sm.SpriteBlackBackground.gameObject.SetActive(false);
        sm.SpriteOverlayBlackBackground = Add<tk2dSlicedSprite>(hud, "SpriteOverlayBlackBackground");
        sm.FingerGesturesDragRecognizer = Add<DragRecognizer>(hud, "FingerGestures");

        // Always-on helpers
        sm.TheItemDownloadManager = Add<ItemDownloadManager>(m, "ItemDownloadManager");
        // No field keeps this one; it only has to exist in the scene.
        Add<KxLibraryiCloudEvents>(m, "KxLibraryiCloudEvents");
        sm.TheTutorial = BuildTutorial(m);

        // Panels (inactive until the game shows them)
        sm.TransformPanelRightStartup = Panel(m, "PanelRightStartup");
        // Each panel behaviour is added to its panel object, so it wakes only when the game shows
        // that panel.
        sm.TheStartupBehaviour = BuildStartup(sm.TransformPanelRightStartup);

        sm.TransformPanelRightBoardsGroups = Panel(m, "PanelRightBoardsGroups");
        sm.TransformPanelRightBoards = Panel(m, "PanelRightBoards");
        Transform prefabBoardItem = BoardItemPrefab(prefabs.transform);
        sm.TheBoardGroupList = BuildBoardGroupList(sm.TransformPanelRightBoardsGroups, prefabs.transform, prefabBoardItem);
        sm.TheBoardList = BuildBoardList(sm.TransformPanelRightBoards, prefabBoardItem);

        sm.TransformPanelRightGoals = Panel(m, "PanelRightGoals");
        sm.TheGoalList = BuildGoalList(sm.TransformPanelRightGoals, prefabs.transform);

        sm.TransformPanelRightOptions = Panel(m, "PanelRightOptions");
        sm.TheOptionsBehaviour = BuildOptions(sm.TransformPanelRightOptions);

        sm.TransformPanelRightUpgrade = Panel(m, "PanelRightUpgrade");
        sm.TheUpgradeBehaviour = PanelBehaviour<UpgradeBehaviour>(sm.TransformPanelRightUpgrade);
        sm.TransformPanelRightCredits = Panel(m, "PanelRightCredits");
        sm.TheCreditsBehaviour = PanelBehaviour<CreditsBehaviour>(sm.TransformPanelRightCredits);
        sm.TransformPanelRightShare = Panel(m, "PanelRightShare");
        sm.TheShareListBehaviour = PanelBehaviour<ShareListBehaviour>(sm.TransformPanelRightShare);
        sm.TransformPanelRightDaily = Panel(m, "PanelRightDaily");
        sm.TheDailyScreenBehaviour = PanelBehaviour<DailyScreenBehaviour>(sm.TransformPanelRightDaily);
        sm.TransformPanelRightHelp = Panel(m, "PanelRightHelp");
        sm.TheHelpBehaviour = PanelBehaviour<HelpBehaviour>(sm.TransformPanelRightHelp);
        // Done after PanelBehaviour, because Fill is what creates the help panel's scroll area and
        // scrollbar.
        LinkScroll(sm.TheHelpBehaviour.ScrollableArea, sm.TheHelpBehaviour.Scrollbar);
        sm.TransformPanelLeftGameMenu = Panel(m, "PanelLeftGameMenu");
        sm.TheGameMenuBehaviour = PanelBehaviour<GameMenuBehaviour>(sm.TransformPanelLeftGameMenu);
        // The menu button sprites made by Fill are given their sprite names.
        sm.TheGameMenuBehaviour.SpriteButtonBoards.SetSprite("menu-boards");
        sm.TheGameMenuBehaviour.SpriteButtonGoals.SetSprite("menu-goals");
        sm.TheGameMenuBehaviour.SpriteButtonOptions.SetSprite("menu-options");
        sm.TheGameMenuBehaviour.SpriteButtonUpgrade.SetSprite("menu-upgrade");
        sm.TransformPanelLeftPuzzleMenu = Panel(m, "PanelLeftPuzzleMenu");
        sm.ThePuzzleMenuBehaviour = PanelBehaviour<PuzzleMenuBehaviour>(sm.TransformPanelLeftPuzzleMenu);

        sm.TransformPanelRightNorvitiaAccounts = Panel(m, "PanelRightNorvitiaAccounts");
        // The accounts behaviour goes under Main, not under the panel, while its window content
        // goes under the panel.
        NorvitiaAccountsBehavior accounts = BuildAccounts(m, sm.TransformPanelRightNorvitiaAccounts);

        sm.TransformPanelMessageBox = Panel(m, "PanelMessageBox");
        sm.TheMessageBoxBehaviour = BuildMessageBox(sm.TransformPanelMessageBox);
        sm.TransformPanelPopupMessage = Panel(m, "PanelPopupMessage");
        sm.ThePopupMessageBehaviour = PanelBehaviour<PopupMessageBehaviour>(sm.TransformPanelPopupMessage);
        sm.TransformPanelPopupProgress = Panel(m, "PanelPopupProgress");
        sm.ThePopupProgressBehaviour = PanelBehaviour<PopupProgressBehaviour>(sm.TransformPanelPopupProgress);
        sm.TransformPanelStars = Panel(m, "PanelStars");
        sm.TheStarsBehaviour = PanelBehaviour<StarsBehaviour>(sm.TransformPanelStars);
        sm.TransformPanelFinished = Panel(m, "PanelFinished");
        sm.TransformPanelFinishedWindow = Obj("PanelFinishedWindow", sm.TransformPanelFinished).transform;
        // The behaviour sits on the panel, but its fields are filled under the window child, where
        // the Finished buttons also go.
        sm.TheFinishedBehaviour = sm.TransformPanelFinished.gameObject.AddComponent<FinishedBehaviour>();
        Fill(sm.TheFinishedBehaviour, sm.TransformPanelFinishedWindow);
        sm.TransformPanelNoMoreMatches = Panel(m, "PanelNoMoreMatches");
        sm.TransformPanelFps = Panel(m, "PanelFps");
        sm.TransformPanelUpsell = Panel(m, "PanelUpsell");
        // The upsell banner is a label with text id "UPSELL BANNER", and its TextBehavior is kept.
        sm.TextBehaviourUpsellBanner = Label(sm.TransformPanelUpsell, "TextBehaviourUpsellBanner", "UPSELL BANNER").GetComponent<TextBehavior>();
        sm.TransformPanelNorvitiaAdBanner = Panel(m, "PanelNorvitiaAdBanner");
        sm.TheNorvitiaAdBanner = sm.TransformPanelNorvitiaAdBanner.gameObject.AddComponent<NorvitiaAdBanner>();
        sm.TransformPanelNorvitiaAdInterstitial = Panel(m, "PanelNorvitiaAdInterstitial");
        sm.TheNorvitiaAdInterstitial = sm.TransformPanelNorvitiaAdInterstitial.gameObject.AddComponent<NorvitiaAdInterstitial>();

        // Sound and music live beside SceneMain: SoundCore's Awake looks SceneMain up.
        sm.TheSoundCore = BuildSoundCore(sceneMainGo.transform);
        sm.TheMusicPlayer = BuildMusicPlayer(sceneMainGo.transform);

        // One button per scene-wired Button* method, under the panel that shows it.
        Buttons(sm, hud, new Dictionary<string, object> {
            { "ButtonMenu", sm.GoButtonMenu },
            { "ButtonPuzzleMenu", sm.GoButtonPuzzleMenu },
            { "ButtonNext", sm.TransformPanelFinishedWindow },
            { "ButtonRestart", sm.TransformPanelFinishedWindow },
            { "ButtonBoards", sm.TransformPanelFinishedWindow },
            { "ButtonHint", sm.TransformPanelNoMoreMatches },
            { "ButtonShuffle", sm.TransformPanelNoMoreMatches },
            { "ButtonRestartBoard", sm.TransformPanelNoMoreMatches },
            { "ButtonUpsell", sm.TransformPanelUpsell },
            { "ButtonNorvitiaBannerAd", sm.TransformPanelNorvitiaAdBanner },
        });
        // The startup panel's play button goes on to the next board (the board list when there
        // is none yet).
        Button(sm.TheStartupBehaviour.GoButtonPlay, sm, "ButtonNext");
        // The tutorial message object becomes the ButtonTutorialTouch button; the startup
        // behaviour's other Button* methods go in the column under the panel.
        Buttons(sm.TheStartupBehaviour, sm.TransformPanelRightStartup, new Dictionary<string, object> {
            { "ButtonTutorialTouch", sm.TheStartupBehaviour.ButtonTutorialMessage },
        });
        Buttons(sm.TheBoardList, sm.TransformPanelRightBoards, null);
        Buttons(sm.TheBoardGroupList, sm.TransformPanelRightBoardsGroups, null);
        Buttons(sm.TheGoalList, sm.TransformPanelRightGoals, new Dictionary<string, object> {
            { "ButtonLeaderboards", sm.TheGoalList.GoButtonLeaderBoards },
        });
        Buttons(sm.TheOptionsBehaviour, sm.TransformPanelRightOptions, new Dictionary<string, object> {
            { "ButtonNorvitiaSaveAccount", sm.TheOptionsBehaviour.GoNorvitiaAccounts.transform },
            { "ButtonMoreGames", sm.TheOptionsBehaviour.GoMoreGames.transform },
        });
        Buttons(sm.TheUpgradeBehaviour, sm.TransformPanelRightUpgrade, null);
        Buttons(sm.TheDailyScreenBehaviour, sm.TransformPanelRightDaily, null);
        Buttons(sm.TheGameMenuBehaviour, sm.TransformPanelLeftGameMenu, null);
        Buttons(sm.ThePuzzleMenuBehaviour, sm.TransformPanelLeftPuzzleMenu, null);
        MessageBoxBehaviour mb = sm.TheMessageBoxBehaviour;
        // OK sends the same ButtonConfirm method as the confirm button.
        Button(mb.GoButtonOK, mb, "ButtonConfirm");
        // The three rate buttons become children named after their methods under GoRate.
        Buttons(mb, sm.TransformPanelMessageBox, new Dictionary<string, object> {
            { "ButtonConfirm", mb.GoButtonConfirm },
            { "ButtonCancel", mb.GoButtonCancel },
            { "ButtonRateYes", mb.GoRate.transform },
            { "ButtonRateNo", mb.GoRate.transform },
            { "ButtonRateMaybe", mb.GoRate.transform },
        });
        // Each accounts button goes under the content part that shows it, so it is active only
        // when that part is active.
        Buttons(accounts, sm.TransformPanelRightNorvitiaAccounts, new Dictionary<string, object> {
            { "ButtonRegister", accounts.contentRegister.transform },
            { "ButtonAlreadyHaveAccount", accounts.goTextAlreadyHaveAccount.transform },
            { "ButtonSubmitLogin", accounts.contentLogin.transform },
            { "ButtonRetrievePwd", accounts.contentLogin.transform },
            { "ButtonSubmitRetrievePwd", accounts.subcontentRetrievePwd.transform },
            { "ButtonCancelResendPwd", accounts.subcontentRetrievePwd.transform },
            { "ButtonDeleteAccount", accounts.contentManage.transform },
            { "ButtonResetProgress", accounts.contentManage.transform },
            { "ButtonConfirmChoiceYes", accounts.subcontentConfirmChoice.transform },
            { "ButtonConfirmChoiceNo", accounts.subcontentConfirmChoice.transform },
            { "ButtonDeleteAccount_Delete", accounts.subcontentDeleteAccount.transform },
            { "ButtonDeleteAccount_Remove", accounts.subcontentDeleteAccount.transform },
            { "ButtonDeleteAccount_Cancel", accounts.subcontentDeleteAccount.transform },
            { "ButtonRefresh", accounts.goRefreshButton },
            { "ButtonForceSave", accounts.goForceSaveButton },
            { "ButtonHelp", accounts.contentMainWindow.transform },
        });

        // The pool first (SceneMain's Awake loads the save and spawns list items), SceneMain last.
        pool.SetActive(true);
        network.SetActive(true);
        main.SetActive(true);
        sceneMainGo.SetActive(true);
    }

    /// <summary>
    /// Both message groups are built switched off, each with a background, a label and a shadow
    /// label under the label.
    /// </summary>
    static Tutorial BuildTutorial(Transform parent)
    {
        Tutorial t = Add<Tutorial>(parent, "Tutorial");
        t.GoTutorialMessage = Off(Obj("GoTutorialMessage", t.transform));
        t.GoTutorialUndoMessage = Off(Obj("GoTutorialUndoMessage", t.transform));
        t.SpriteTutorialBackground = Add<tk2dSlicedSprite>(t.GoTutorialMessage.transform, "SpriteTutorialBackground");
        t.LabelTutorialMessage = Add<tk2dTextMesh>(t.GoTutorialMessage.transform, "LabelTutorialMessage");
        t.LabelTutorialMessageShadow = Add<tk2dTextMesh>(t.LabelTutorialMessage.transform, "LabelTutorialMessageShadow");
        t.SpriteTutorialUndoBackground = Add<tk2dSlicedSprite>(t.GoTutorialUndoMessage.transform, "SpriteTutorialUndoBackground");
        t.LabelTutorialUndoMessage = Add<tk2dTextMesh>(t.GoTutorialUndoMessage.transform, "LabelTutorialUndoMessage");
        t.LabelTutorialUndoMessageShadow = Add<tk2dTextMesh>(t.LabelTutorialUndoMessage.transform, "LabelTutorialUndoMessageShadow");
        return t;
    }

    static StartupBehaviour BuildStartup(Transform panel)
    {
        StartupBehaviour s = panel.gameObject.AddComponent<StartupBehaviour>();
        s.TransformPanel = panel;
        s.SpriteLogo = Add<tk2dSprite>(panel, "SpriteLogo");
        s.SpriteLogo.SetSprite("logo");
        s.SpriteTitle = Add<tk2dSprite>(panel, "SpriteTitle");
        s.SpriteTitle.SetSprite("title");
        // The tutorial message object and label start switched off, and the shadow label sits
        // under the label.
        s.ButtonTutorialMessage = Off(Obj("ButtonTutorialMessage", panel));
        s.LabelTutorialMessage = Off(Label(panel, "LabelTutorialMessage", "tutorial touch")).GetComponent<tk2dTextMesh>();
        s.LabelTutorialShadowMessage = Label(s.LabelTutorialMessage.transform, "LabelTutorialShadowMessage", "tutorial touch").GetComponent<tk2dTextMesh>();
        s.CenterGuiAnchor = Add<GuiAnchor>(panel, "CenterGuiAnchor");
        // Fill runs after the hand-set fields, so it only adds the plain fields still null.
        Fill(s, panel);
        return s;
    }

    static BoardGroupList BuildBoardGroupList(Transform panel, Transform prefabs, Transform prefabBoardItem)
    {
        BoardGroupList g = panel.gameObject.AddComponent<BoardGroupList>();
        g.PrefabBoardItem = prefabBoardItem;

        // The group item template goes under Prefabs, so it stays inactive.
        GameObject groupItem = Obj("BoardGroupItem", prefabs);
        BoardGroupItem bgi = groupItem.AddComponent<BoardGroupItem>();
        bgi.uiItem = UiItem(groupItem);
        Fill(bgi, groupItem.transform);
        g.PrefabBoardGroupItem = groupItem.transform;

        GameObject headerItem = Obj("BoardHeaderItem", prefabs);
        Fill(headerItem.AddComponent<BoardHeaderItem>(), headerItem.transform);
        g.PrefabBoardHeaderItem = headerItem.transform;

        g.ScrollableArea = Add<tk2dUIScrollableArea>(panel, "ScrollableArea");
        // Complete gives the area a "Content" child, which becomes the parent of list items.
        Complete(g.ScrollableArea);
        g.TransformListParent = g.ScrollableArea.contentContainer.transform;
        g.ColliderScrollableArea = g.ScrollableArea.gameObject.AddComponent<BoxCollider>();
        // Fill creates the Scrollbar among other fields, so LinkScroll must follow it.
        Fill(g, panel);
        LinkScroll(g.ScrollableArea, g.Scrollbar);
        return g;
    }

    /// <summary>
    /// Same layout as the group list but without a collider; the six list buttons get their sprite
    /// names after Fill creates them.
    /// </summary>
    static BoardList BuildBoardList(Transform panel, Transform prefabBoardItem)
    {
        BoardList b = panel.gameObject.AddComponent<BoardList>();
        b.PrefabBoardItem = prefabBoardItem;
        b.ScrollableArea = Add<tk2dUIScrollableArea>(panel, "ScrollableArea");
        Complete(b.ScrollableArea);
        b.TransformListParent = b.ScrollableArea.contentContainer.transform;
        Fill(b, panel);
        LinkScroll(b.ScrollableArea, b.Scrollbar);
        b.SpriteButtonListAll.SetSprite("list-all");
        b.SpriteButtonListFinished.SetSprite("list-finished");
        b.SpriteButtonListUnfinished.SetSprite("list-unfinished");
        b.SpriteSelectedButtonListAll.SetSprite("list-all-selected");
        b.SpriteSelectedButtonListFinished.SetSprite("list-finished-selected");
        b.SpriteSelectedButtonListUnfinished.SetSprite("list-unfinished-selected");
        return b;
    }

    static GoalList BuildGoalList(Transform panel, Transform prefabs)
    {
        GoalList g = panel.gameObject.AddComponent<GoalList>();
        GameObject goalItem = Obj("GoalItem", prefabs);
        GoalItem gi = goalItem.AddComponent<GoalItem>();
        // The goal item template is filled first, then its obtained mark gets the "check" sprite.
        Fill(gi, goalItem.transform);
        gi.SpriteObtained.SetSprite("check");
        g.PrefabGoalItem = goalItem.transform;
        g.ScrollableArea = Add<tk2dUIScrollableArea>(panel, "ScrollableArea");
        Complete(g.ScrollableArea);
        g.TransformListParent = g.ScrollableArea.contentContainer.transform;
        // The collider sits on the scrollable area's own object.
        g.ColliderScrollableArea = g.ScrollableArea.gameObject.AddComponent<BoxCollider>();
        Fill(g, panel);
        LinkScroll(g.ScrollableArea, g.Scrollbar);
        return g;
    }

    /// <summary>
    /// Options holds an outer scroll area whose content carries two horizontal strips (tilesets,
    /// backgrounds) and a set of checkbox rows; Fill adds the rest under that content.
    /// </summary>
    static OptionsBehaviour BuildOptions(Transform panel)
    {
        OptionsBehaviour o = panel.gameObject.AddComponent<OptionsBehaviour>();
        o.ScrollableArea = Add<tk2dUIScrollableArea>(panel, "ScrollableArea");
        Complete(o.ScrollableArea);
        Transform content = o.ScrollableArea.contentContainer.transform;

        o.ListTilesetItems = new List<TilesetItem>();
        o.ScrollableAreaTileset = Add<tk2dUIScrollableArea>(content, "ScrollableAreaTileset");
        o.ScrollableAreaTileset.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
        Complete(o.ScrollableAreaTileset);
        for (int i = 0; i < Tilesets.Length; i++)
        {
            GameObject go = Obj("Tileset-" + Tilesets[i], o.ScrollableAreaTileset.contentContainer.transform);
            // Tilesets are laid out at x 0, 100, … 1100 in the order of the Tilesets array.
            go.transform.localPosition = new Vector3(i * 100, 0, 0);
            TilesetItem item = go.AddComponent<TilesetItem>();
            item.uiItem = UiItem(go);
            item.Tileset = Tilesets[i];
            Fill(item, go.transform);
            item.SpriteSelected.SetSprite("selected");
            item.SpriteDownload.SetSprite("download");
            o.ListTilesetItems.Add(item);
        }

        o.ListBackgroundItems = new List<BackgroundItem>();
        o.ScrollableAreaBackground = Add<tk2dUIScrollableArea>(content, "ScrollableAreaBackground");
        o.ScrollableAreaBackground.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
        Complete(o.ScrollableAreaBackground);
        // Backgrounds start at 1, so they are laid out at x 100 to 1000; for example, background 7
        // is "ScBackground-07" and is premium.
        for (int i = 1; i <= NUM_BACKGROUNDS; i++)
        {
            string id = "ScBackground-" + i.ToString("00");
            GameObject go = Obj("Background-" + id, o.ScrollableAreaBackground.contentContainer.transform);
            go.transform.localPosition = new Vector3(i * 100, 0, 0);
            BackgroundItem item = go.AddComponent<BackgroundItem>();
            item.uiItem = UiItem(go);
            item.Background = id;
            item.IsPremium = i >= FIRST_PREMIUM_BACKGROUND;
            Fill(item, go.transform);
            item.SpriteSelected.SetSprite("selected");
            item.SpriteDownload.SetSprite("download");
            o.ListBackgroundItems.Add(item);
        }
        // An empty array, so code that loops over these objects finds none.
        o.GoNonBuiltInBackgrounds = new GameObject[0];

        // The checkbox rows, laid out by OnShow; a click on a row flips its toggle.
        o.ListSortItems = new List<Transform>();
        foreach (string name in new[] { "SortOnStars", "QuickMatch", "MatchesLeft", "Time", "Shadows", "Notifications", "Fullscreen", "GameCenter", "RelevantAdsConsent" })
        {
            GameObject row = Obj("Checkbox" + name, content);
            tk2dUIItem item = UiItem(row);
            // The Fullscreen row sends CheckedFullscreen, and every other row sends
            // ClickedCheckbox.
            Button(row, o, name == "Fullscreen" ? "CheckedFullscreen" : "ClickedCheckbox");
            tk2dUIToggleControl toggle = row.AddComponent<tk2dUIToggleControl>();
            toggle.uiItem = item;
            // The field names are built from the row name. SetField ignores names the behaviour
            // lacks, so a row without matching fields only gets its object.
            SetField(o, "ItemCheckbox" + name, item);
            // The collider here is the 16x16 box UiItem added to the row.
            SetField(o, "ColliderCheckbox" + name, row.GetComponent<BoxCollider>());
            SetField(o, "Toggle" + name, toggle);
            SetField(o, "GoCheckbox" + name, row);
            o.ListSortItems.Add(row.transform);
        }
        // Both fields refer to the same row object.
        o.GoItemRelevantAdsConsent = o.GoCheckboxRelevantAdsConsent;

        // Fill runs after the rows, so the checkbox fields already set are kept.
        Fill(o, content);
        LinkScroll(o.ScrollableArea, o.Scrollbar);
        return o;
    }

    static NorvitiaAccountsBehavior BuildAccounts(Transform parent, Transform panel)
    {
        // The behaviour stays awake while its panel is hidden: it registers itself in Awake and
        // talks to the server in the background.
        NorvitiaAccountsBehavior a = Add<NorvitiaAccountsBehavior>(parent, "NorvitiaAccounts");
        // Both ids start at -1.
        a.id = -1;
        a.did2 = -1;
        // Its name goes to the accounts server as the AccessKey.
        a.accessObject = Obj(ACCOUNTS_ACCESS_NAME, a.transform);

        a.contentMainWindow = Obj("contentMainWindow", panel);
        Transform w = a.contentMainWindow.transform;
        // The register, login and manage contents, and their sub-parts, start switched off; only
        // the main window object is active.
        a.contentRegister = Off(Obj("contentRegister", w));
        a.inputRegisterEmail = TextInput<tk2dUITextInput>(a.contentRegister.transform, "inputRegisterEmail");
        a.goTextAlreadyHaveAccount = Obj("goTextAlreadyHaveAccount", a.contentRegister.transform);
        a.contentLogin = Off(Obj("contentLogin", w));
        a.inputLoginEmail = TextInput<tk2dUITextInput>(a.contentLogin.transform, "inputLoginEmail");
        a.inputLoginPassword = TextInput<tk2dUITextInput>(a.contentLogin.transform, "inputLoginPassword");
        a.subcontentRetrievePwd = Off(Obj("subcontentRetrievePwd", a.contentLogin.transform));
        a.inputRetrievePwdEmail = TextInput<tk2dUITextInput>(a.subcontentRetrievePwd.transform, "inputRetrievePwdEmail");
        a.contentManage = Off(Obj("contentManage", w));
        a.textAccountEmail = Add<tk2dTextMesh>(a.contentManage.transform, "textAccountEmail");
        a.subcontentDeleteAccount = Off(Obj("subcontentDeleteAccount", a.contentManage.transform));
        a.subcontentConfirmChoice = Off(Obj("subcontentConfirmChoice", a.contentManage.transform));
        a.textConfirmQuestion = Add<tk2dTextMesh>(a.subcontentConfirmChoice.transform, "textConfirmQuestion");
        a.textConfirmYes = Add<tk2dTextMesh>(a.subcontentConfirmChoice.transform, "textConfirmYes");
        a.textConfirmNo = Add<tk2dTextMesh>(a.subcontentConfirmChoice.transform, "textConfirmNo");
        a.goRefreshButton = Off(Obj("goRefreshButton", w));
        a.goForceSaveButton = Off(Obj("goForceSaveButton", w));
        a.spriteBackgroundWaiting = Add<tk2dSlicedSprite>(panel, "spriteBackgroundWaiting");
        a.spriteBackgroundWaiting.gameObject.SetActive(false);
        // The progress button is filled by hand because Add does not call Complete; its progress
        // sprite then starts off.
        a.progress = Add<ProgressButton>(a.spriteBackgroundWaiting.transform, "progress");
        Fill(a.progress, a.progress.transform);
        a.progress.transProgressSprite.gameObject.SetActive(false);
        a.transUpdatePopup = Off(Obj("transUpdatePopup", panel)).transform;
        a.textUpdatePopup = Add<tk2dTextMesh>(a.transUpdatePopup, "textUpdatePopup");
        // Fill runs last, so every field set above is kept.
        Fill(a, panel);
        return a;
    }

    static MessageBoxBehaviour BuildMessageBox(Transform panel)
    {
        MessageBoxBehaviour b = panel.gameObject.AddComponent<MessageBoxBehaviour>();
        b.SpriteBlackBackground = Add<tk2dSlicedSprite>(panel, "SpriteBlackBackground");
        b.SpriteBlackBackground.gameObject.SetActive(false);
        b.TransformWindow = Obj("Window", panel).transform;
        Transform w = b.TransformWindow;
        b.LabelMessage = Add<tk2dTextMesh>(w, "LabelMessage");
        b.GoButtonConfirm = Obj("GoButtonConfirm", w);
        b.LabelButtonConfirm = Add<tk2dTextMesh>(b.GoButtonConfirm.transform, "LabelButtonConfirm");
        b.GoButtonCancel = Obj("GoButtonCancel", w);
        b.LabelButtonCancel = Add<tk2dTextMesh>(b.GoButtonCancel.transform, "LabelButtonCancel");
        b.GoButtonOK = Obj("GoButtonOK", w);
        b.LabelButtonOK = Add<tk2dTextMesh>(b.GoButtonOK.transform, "LabelButtonOK");
        b.GoRate = Obj("GoRate", w);
        b.LabelMessageRate = Add<tk2dTextMesh>(b.GoRate.transform, "LabelMessageRate");
        b.GoTextInput = Obj("GoTextInput", w);
        // The message box uses the Keytk2dUITextInput kind of input, completed with a label and
        // cursor by TextInput.
        b.TextInput = TextInput<Keytk2dUITextInput>(b.GoTextInput.transform, "TextInput");
        b.LabelTextCursor = Add<tk2dTextMesh>(b.GoTextInput.transform, "LabelTextCursor");
        return b;
    }

    static SoundCore BuildSoundCore(Transform parent)
    {
        SoundCore s = Add<SoundCore>(parent, "SoundCore");
        // Every public AudioClip field gets a half-second clip named after the field.
        foreach (FieldInfo f in typeof(SoundCore).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType == typeof(AudioClip))
            {
                f.SetValue(s, AudioClip.Create(f.Name, 0.5f));
            }
        }
        // Four sources are added on the same object.
        s.AudioSources = new AudioSource[4];
        for (int i = 0; i < s.AudioSources.Length; i++)
        {
            s.AudioSources[i] = s.gameObject.AddComponent<AudioSource>();
        }
        return s;
    }

    static MusicPlayer BuildMusicPlayer(Transform parent)
    {
        MusicPlayer p = Add<MusicPlayer>(parent, "MusicPlayer");
        p.TheAudioSource = p.gameObject.AddComponent<AudioSource>();
        // Two clips of 120 and 150 seconds; Show prints the playing clip's name.
        p.Songs = new AudioClip[] { AudioClip.Create("Song1", 120f), AudioClip.Create("Song2", 150f) };
        return p;
    }

    // ---------------------------------------------------------------- prefabs

    static Transform TilePrefab(Transform prefabs)
    {
        GameObject go = Obj("Tile", prefabs);
        // Each tile is tagged "Tile". Its box collider's centre is the point Host's tap projects
        // to the screen.
        go.tag = "Tile";
        Tile tile = go.AddComponent<Tile>();
        tile.TheBoxCollider = go.AddComponent<BoxCollider>();
        tile.SpriteTile = Add<tk2dSprite>(go.transform, "SpriteTile");
        return go.transform;
    }

    static Transform BoardItemPrefab(Transform prefabs)
    {
        // The board item template is an inactive button under Prefabs, and Fill adds its plain
        // fields.
        GameObject go = Obj("BoardItem", prefabs);
        BoardItem item = go.AddComponent<BoardItem>();
        item.uiItem = UiItem(go);
        Fill(item, go.transform);
        return go.transform;
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // Created inactive so that nothing under it wakes until the builder activates it.
        go.SetActive(false);
        return go;
    }

    static GameObject Obj(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // worldPositionStays false keeps the new object's local position at zero under its parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static T Add<T>(Transform parent, string name) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>A panel transform, switched off and parked at the hidden height.</summary>
    static Transform Panel(Transform parent, string name)
    {
        GameObject go = Off(Obj(name, parent));
        // The panel is parked at the hidden y, 5 units toward the camera.
        go.transform.localPosition = new Vector3(0, NorvitiaPanel.HIDDEN_Y, -5);
        return go.transform;
    }

    static T PanelBehaviour<T>(Transform panel) where T : MonoBehaviour
    {
        // Fill runs right after, so the behaviour's plain fields exist before its panel is first
        // shown.
        T b = panel.gameObject.AddComponent<T>();
        Fill(b, panel);
        return b;
    }

    /// <summary>A text mesh whose text comes from the text file by id.</summary>
    static GameObject Label(Transform parent, string name, string textId)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<tk2dTextMesh>();
        // TextBehavior fetches the text by id.
        go.AddComponent<TextBehavior>().TextID = textId;
        return go;
    }

    /// <summary>Pins go to the screen's upper left corner, offset in world units.</summary>
    static void Anchor(GameObject go, SceneMain sm, Vector2 offset)
    {
        // The anchor uses SceneMain's game camera to work out the corner; the offset is in world
        // units.
        GuiAnchor a = go.AddComponent<GuiAnchor>();
        a.CameraGame = sm.CameraGame;
        a.tk2dCamera = sm.tk2dCameraGame;
        a.anchorHorizontal = GuiAnchor.AnchorHorizontal.Left;
        a.anchorVertical = GuiAnchor.AnchorVertical.Upper;
        a.anchorOffset = offset;
    }

    static T TextInput<T>(Transform parent, string name) where T : tk2dUITextInput
    {
        // Complete gives the input a label with a MeshRenderer and a switched-off cursor.
        T input = Add<T>(parent, name);
        Complete(input);
        return input;
    }

    /// <summary>A tk2d button's parts on go: the item and its collider on the GUI layer.</summary>
    static tk2dUIItem UiItem(GameObject go)
    {
        // An existing collider and item are reused. Otherwise a 16x16x1 box is added, and the item
        // is added only if missing, so calling this twice adds nothing more.
        go.layer = LAYER_GUI;
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null)
        {
            box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(16, 16, 1);
        }
        tk2dUIItem item = go.GetComponent<tk2dUIItem>();
        return item != null ? item : go.AddComponent<tk2dUIItem>();
    }

    /// <summary>Makes go a button that sends method to target's object when clicked.</summary>
    static tk2dUIItem Button(GameObject go, Component target, string method)
    {
        // When clicked, the item sends the method name to the target's GameObject.
        tk2dUIItem item = UiItem(go);
        item.sendMessageTarget = target.gameObject;
        item.SendMessageOnClickMethodName = method;
        return item;
    }

    /// <summary>
    /// One button per Button* method of the behaviour (no parameter, or one tk2dUIItem). The map
    /// names where it goes: a GameObject becomes the button itself, a Transform gets a child named
    /// after the method; others get a child of parent, in a column off the left edge.
    /// </summary>
    static void Buttons(MonoBehaviour target, Transform parent, Dictionary<string, object> map)
    {
        // Counts buttons placed as new children, both column and mapped ones, so the third one
        // sits at y 300 − 40 = 260.
        int n = 0;
        foreach (MethodInfo mi in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            ParameterInfo[] ps = mi.GetParameters();
            // Kept are methods whose name starts with Button, that return void, and that take no
            // parameter or one tk2dUIItem; the rest are skipped.
            if (!mi.Name.StartsWith("Button") || mi.ReturnType != typeof(void) || ps.Length > 1 || (ps.Length == 1 && ps[0].ParameterType != typeof(tk2dUIItem)))
            {
                continue;
            }
            object place;
            if (map != null && map.TryGetValue(mi.Name, out place) && place is GameObject)
            {
                // A GameObject in the map becomes the button itself and takes no place in the
                // column.
                Button((GameObject)place, target, mi.Name);
                continue;
            }
            // A map value must be a GameObject or a Transform; anything else would make this cast
            // throw.
            Transform under = map != null && map.TryGetValue(mi.Name, out place) ? (Transform)place : parent;
            GameObject go = Obj(mi.Name, under);
            go.transform.localPosition = new Vector3(BUTTON_X, 300 - 20 * n++, -1);
            Button(go, target, mi.Name);
        }
    }

    static void LinkScroll(tk2dUIScrollableArea area, tk2dUIScrollbar bar)
    {
        // The scrollbar must already exist, so callers run this after Fill.
        area.scrollBar = bar;
    }

    static void SetField(object target, string name, object value)
    {
        // Only public instance fields are looked up; a name that is not found is quietly ignored.
        FieldInfo f = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
        if (f != null)
        {
            f.SetValue(target, value);
        }
    }

    /// <summary>
    /// For each null public field of a plain type (labels, sprites, buttons, colliders, scroll
    /// parts...), a child named after the field holding that component. Prefab and runtime-only
    /// fields are left alone.
    /// </summary>
    static void Fill(Component target, Transform parent)
    {
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Fields starting with Prefab, LastActiveButton and trans are left for the builders or
            // for runtime.
            if (f.Name.StartsWith("Prefab") || f.Name == "LastActiveButton" || f.Name == "trans")
            {
                continue;
            }
            // Fields that hold no Unity object (lists, strings, numbers) come out null here too,
            // but they are skipped below because their type is not matched.
            UnityEngine.Object current = f.GetValue(target) as UnityEngine.Object;
            if (current != null)
            {
                continue;
            }
            // A field typed tk2dBaseSprite gets a tk2dSprite.
            Type t = f.FieldType == typeof(tk2dBaseSprite) ? typeof(tk2dSprite) : f.FieldType;
            if (t == typeof(GameObject))
            {
                f.SetValue(target, Obj(f.Name, parent));
            }
            else if (t == typeof(Transform))
            {
                f.SetValue(target, Obj(f.Name, parent).transform);
            }
            else if (Array.IndexOf(PlainTypes, t) >= 0)
            {
                // The component goes on a new child named after the field, and Complete adds the
                // parts that type needs.
                Component c = Obj(f.Name, parent).AddComponent(t);
                Complete(c);
                f.SetValue(target, c);
            }
        }
    }

    /// <summary>The parts a plain component needs before it can work.</summary>
    static void Complete(Component c)
    {
        // Adds whatever each kind needs before it can work: a button's collider and layer, a
        // scroll area's Content child, a text input's label and cursor, a text mesh for
        // TextBehavior.
        if (c is tk2dUIItem)
        {
            UiItem(c.gameObject);
        }
        else if (c is tk2dUIScrollableArea)
        {
            ((tk2dUIScrollableArea)c).contentContainer = Obj("Content", c.transform);
        }
        else if (c is tk2dUITextInput)
        {
            tk2dUITextInput input = (tk2dUITextInput)c;
            input.inputLabel = Add<tk2dTextMesh>(c.transform, "Label");
            input.inputLabel.gameObject.AddComponent<MeshRenderer>();
            // The cursor starts switched off.
            input.cursor = Off(Obj("Cursor", c.transform));
        }
        else if (c is TextBehavior)
        {
            c.gameObject.AddComponent<tk2dTextMesh>();
        }
        else if (c is ProgressButton)
        {
            // A progress button's own plain fields are filled under it, so Fill and Complete call
            // each other one level down.
            Fill(c, c.transform);
        }
    }
}
