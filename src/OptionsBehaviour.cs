/*
 * Drives the options panel: OnShow copies saved settings from Globals.options into the sliders and
 * toggles, lays out the optional checkbox rows and may start a scroll-in animation, and OnHide
 * writes the toggles back, saves, and refreshes the board and HUD. The volume sliders bypass that
 * cycle and write through at once via handlers hooked in OnEnable. Background and tileset picks go
 * through SelectedBackground and SelectedTileset, which either load directly, ask first, or start
 * a download with a progress popup. SelectLoadedBackground and SelectLoadedTileset then apply the
 * texture and mark the chosen item, and the IsDownloading flags make the finished popup appear
 * only after a download. The language button steps through a fixed language cycle and refreshes
 * all localized text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OptionsBehaviour : NorvitiaPanel
{
    /// <summary>
    /// Used both as the vertical spacing between rows laid out in OnShow and as the collider height
    /// given to each checkbox in UpdateUiElements, so changing it moves rows and resizes hit areas
    /// together.
    /// </summary>
    public const float ITEM_HEIGHT = 52;

    public tk2dBaseSprite SpriteFlag;

    public tk2dUIScrollbar ScollBarMusic;
    public tk2dUIScrollbar ScollBarSound;

    public tk2dUIToggleControl ToggleShadows;
    public tk2dUIToggleControl ToggleTime;

    public tk2dTextMesh LabelButtonLanguage;

    public GameObject GoMoreGames;

    /// <summary>
    /// Each checkbox row pairs a UI item with its box collider; UpdateUiElements refits both, and
    /// either may be null when the row is absent.
    /// </summary>
    public tk2dUIItem ItemCheckboxSortOnStars;
    public BoxCollider ColliderCheckboxSortOnStars;

    public tk2dUIItem ItemCheckboxQuickMatch;
    public BoxCollider ColliderCheckboxQuickMatch;

    public tk2dUIItem ItemCheckboxMatchesLeft;
    public BoxCollider ColliderCheckboxMatchesLeft;

    public tk2dUIItem ItemCheckboxTime;
    public BoxCollider ColliderCheckboxTime;

    public tk2dUIItem ItemCheckboxShadows;
    public BoxCollider ColliderCheckboxShadows;

    public tk2dUIItem ItemCheckboxNotifications;
    public BoxCollider ColliderCheckboxNotifications;

    public tk2dUIItem ItemCheckboxFullscreen;
    public BoxCollider ColliderCheckboxFullscreen;
    /// <summary>
    /// Row roots for options that depend on the build or platform; Awake destroys them and sets
    /// them to null when the option does not apply.
    /// </summary>
    public GameObject GoCheckboxFullscreen;

    public tk2dUIItem ItemCheckboxGameCenter;
    public BoxCollider ColliderCheckboxGameCenter;
    public GameObject GoCheckboxGameCenter;

    public tk2dUIItem ItemCheckboxRelevantAdsConsent;
    public BoxCollider ColliderCheckboxRelevantAdsConsent;
    public GameObject GoCheckboxRelevantAdsConsent;

    public tk2dUIToggleControl ToggleRelevantAdsConsent;
    public tk2dUIToggleControl ToggleFullscreen;
    public tk2dUIToggleControl ToggleSortOnStars;
    public tk2dUIToggleControl ToggleQuickMatch;
    public tk2dUIToggleControl ToggleMatchesLeft;
    public tk2dUIToggleControl ToggleNotifications;
    public tk2dUIToggleControl ToggleGameCenter;

    public tk2dUIScrollableArea ScrollableAreaBackground;
    public tk2dUIScrollableArea ScrollableAreaTileset;
    /// <summary>
    /// Optional background items; they are not referenced anywhere in this class.
    /// </summary>
    public GameObject[] GoNonBuiltInBackgrounds;

    public tk2dUIScrollableArea ScrollableArea;
    public tk2dUIScrollbar Scrollbar;

    public BoxCollider ColliderSliderMusic;
    public BoxCollider ColliderSliderSound;

    public GameObject GoNorvitiaAccounts;
    public GameObject GoItemRelevantAdsConsent;

    public override Transform GetPanelTransform() { return SceneMain.Instance.TransformPanelRightOptions; }
    public override PANEL_TYPE GetPanelType() { return PANEL_TYPE.MAIN; }
    public override bool HasAds() { return false; }

    /// <summary>
    /// Item whose selection marker is currently shown; swapped in SelectLoadedBackground.
    /// </summary>
    [HideInInspector]
    public BackgroundItem CurrentBackgroundItem;

    [HideInInspector]
    public TilesetItem CurrentTilesetItem;

    /// <summary>
    /// Holds the pick while the mobile-data confirmation box is open, so MessageBoxBackgroundReply
    /// knows which item to download.
    /// </summary>
    [HideInInspector]
    public BackgroundItem AskBackgroundItem;

    [HideInInspector]
    public List<BackgroundItem> ListBackgroundItems;

    [HideInInspector]
    public List<TilesetItem> ListTilesetItems;

    //Scroll-view items
    [HideInInspector]
    public List<Transform> ListSortItems;

    /// <summary>
    /// Set when a download is started from this panel, and cleared by SelectLoadedTileset, which
    /// shows the finished popup only while it is set.
    /// </summary>
    [HideInInspector]
    public bool IsDownloadingTileset;

    [HideInInspector]
    public bool IsDownloadingBackground;

    /// <summary>
    /// Once the user confirms the language prompt, this stays true for the life of this component,
    /// so later presses cycle the language without asking.
    /// </summary>
    private bool askedChangeLanguage = false;
    /// <summary>
    /// Becomes true once the background strip has been found away from its start positions, and is
    /// never reset, so the scroll-in animation stops after the user has scrolled.
    /// </summary>
    private bool hasMovedScrollbars = false;

    /// <summary>
    /// Count of active rows placed by the last OnShow, used to size the scroll content.
    /// </summary>
    private int numSortItems;

    private void Awake() {
        //Disable fullscreen checkbox if not Standalone PC Build.
        if (!Globals.IsStandalonePcBuild()) {
            // Destroy is deferred to the end of the frame, so the row is first removed from the
            // layout list and detached from its parent to keep it out of this frame's layout and
            // hierarchy.
            ListSortItems.Remove(GoCheckboxFullscreen.transform);
            GoCheckboxFullscreen.transform.parent = null;
            Destroy(GoCheckboxFullscreen);
            GoCheckboxFullscreen = null;
        }

        //Disable GameCenter checkbox if Game Center is not available.
        if (!KxGameSocial.Instance.HasGameCenter()) {
            // This row is destroyed immediately but stays in ListSortItems; the null check in
            // OnShow's layout loop skips it because a destroyed object compares equal to null.
            DestroyImmediate(GoCheckboxGameCenter);
            GoCheckboxGameCenter = null;
        }

        if (!Globals.CanShowPrivacyPolicyConsent()) {
            ListSortItems.Remove(GoCheckboxRelevantAdsConsent.transform);
            GoCheckboxRelevantAdsConsent.transform.parent = null;
            Destroy(GoCheckboxRelevantAdsConsent);
            GoCheckboxRelevantAdsConsent = null;
        }
    }

    public override void OnShow()
    {
        // Clears the shared swipe list before this panel's scroll areas are used.
        tk2dUIScrollableArea.ActiveSwipeList = null;

        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay) {
            // Play Pass builds drop both the more-games button and the ads-consent item; each is
            // null-checked because OnShow runs on every showing and the objects are gone after the
            // first.
            if (Globals.IsGooglePlayPass) {
                if (GoMoreGames != null) {
                    DestroyImmediate(GoMoreGames);
                    GoMoreGames = null;
                }

                if (GoItemRelevantAdsConsent != null) {
                    DestroyImmediate(GoItemRelevantAdsConsent);
                    GoItemRelevantAdsConsent = null;
                }
            }
        }

        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore) {
            //remove more games button on Mac App Store builds.
            if (GoMoreGames != null) {
                DestroyImmediate(GoMoreGames);
                GoMoreGames = null;
            }
        }

        // Each control is refreshed from saved options on every showing, so edits abandoned
        // elsewhere never linger in the UI.
        if (ScollBarMusic != null) { ScollBarMusic.Value = Globals.options.MusicVolume; }

        if (ScollBarSound != null) { ScollBarSound.Value = Globals.options.SoundVolume; }

        if (ToggleShadows != null) { ToggleShadows.IsOn = Globals.options.DarkenLockedTiles; }

        if (ToggleTime != null) { ToggleTime.IsOn = Globals.options.ShowTime; }

        if (ToggleSortOnStars != null) { ToggleSortOnStars.IsOn = Globals.options.SortOnStars; }

        if (ToggleQuickMatch != null) { ToggleQuickMatch.IsOn = Globals.options.QuickMatch; }

        if (ToggleMatchesLeft != null) { ToggleMatchesLeft.IsOn = Globals.options.ShowMatchesLeft; }

        if (ToggleNotifications != null) { ToggleNotifications.IsOn = Globals.options.Notifications; }

        if (LabelButtonLanguage != null) { LabelButtonLanguage.text = Globals.textManager.GetText("LANGUAGENAME"); }

        if (LabelButtonLanguage != null) { LabelButtonLanguage.Commit(); }

        if (ToggleRelevantAdsConsent != null) { ToggleRelevantAdsConsent.IsOn = Globals.options.relevantAdsConsent; }

        // Reads the live screen state instead of a saved option, since fullscreen is toggled
        // directly by CheckedFullscreen.
        if (ToggleFullscreen != null) { ToggleFullscreen.IsOn = Screen.fullScreen; }

        if (ToggleGameCenter != null) { ToggleGameCenter.IsOn = Globals.options.UseGameSocial; }

        // The accounts row is shown only when the online flag equals exactly 1.
        if (GoNorvitiaAccounts != null) { GoNorvitiaAccounts.SetActive(OnlineOptions.krxaccenabled == 1); }

        if (ScrollableAreaBackground != null)
        {
            // After the scroll-in animation the background area rests at 0 or 0.5, so any other
            // value means the user has moved it.
            if (ScrollableAreaBackground.Value != 0 && ScrollableAreaBackground.Value != 0.5f)
            {
                hasMovedScrollbars = true;
            }
        }

        if (!hasMovedScrollbars)
        {
            // Stopping by name first ensures only one animation runs if the panel is shown again
            // within its 0.1 second delay.
            StopCoroutine("ThreadScrollIn");
            StartCoroutine("ThreadScrollIn");
        }

        // The flag sprite name is built from the language code, e.g. "flag-" plus the stored code.
        SpriteFlag.SetSprite("flag-" + Globals.options.Language);

        UpdateUiElements();

        // Refitting runs again after a quarter second, likely because label sizes are not settled
        // on the first pass.
        Invoke("UpdateUiElements", 0.25f);

        //Position sort-items
        float ypos = -552;

        numSortItems = 0;
        for (int i = 0; i < ListSortItems.Count; i++)
        {
            Transform t = ListSortItems[i];
            // Skips destroyed entries and rows whose own active flag is off, so hidden rows leave
            // no gap.
            if (t != null && t.gameObject.activeSelf)
            {
                t.localPosition = new Vector3(0, ypos, 0);
                ypos -= ITEM_HEIGHT;
                numSortItems++;
            }
        }

        float bottomPad = 0;

        // Content height is the fixed 564 header plus one ITEM_HEIGHT per placed row, e.g. 564 + 9
        // × 52 = 1032.
        ScrollableArea.ContentLength = 564 + numSortItems * ITEM_HEIGHT + bottomPad;
        ScrollableArea.VisibleAreaLength = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;

        // Makes one mouse-wheel step scroll about 25 units whatever the content height, e.g. 25 /
        // 1032 ≈ 0.024 of the range.
        Scrollbar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = (25f / ScrollableArea.ContentLength);

        //reset the scroll position
        Scrollbar.Value = 0.0f;
    }

    public override void OnShowFinished()
    {
        UpdateUiElements();
    }

    public override void OnHide()
    {
        // The old value is kept so the board's tile states are rebuilt only when this setting
        // actually changed.
        bool darkenLocked = Globals.options.DarkenLockedTiles;

        if (ToggleShadows != null)
        {
            Globals.options.DarkenLockedTiles = ToggleShadows.IsOn;
        }

        if (ToggleTime != null)
        {
            Globals.options.ShowTime = ToggleTime.IsOn;
        }

        if (ToggleSortOnStars != null)
        {
            Globals.options.SortOnStars = ToggleSortOnStars.IsOn;
        }

        if (ToggleQuickMatch != null)
        {
            Globals.options.QuickMatch = ToggleQuickMatch.IsOn;
        }

        if (ToggleMatchesLeft != null)
        {
            Globals.options.ShowMatchesLeft = ToggleMatchesLeft.IsOn;
        }

        if (ToggleNotifications != null)
        {
            Globals.options.Notifications = ToggleNotifications.IsOn;
        }

        if (ToggleRelevantAdsConsent != null)
        {
            Globals.options.relevantAdsConsent = ToggleRelevantAdsConsent.IsOn;
        }

        if (ToggleGameCenter != null)
        {
            Globals.options.UseGameSocial = ToggleGameCenter.IsOn;
        }

        // Saving happens after every toggle has been copied back, so the save includes all edits
        // made while the panel was open.
        Globals.saveManager.Save(true, true);

        if (darkenLocked != Globals.options.DarkenLockedTiles)
        {
            SceneMain.Instance.TheBoard.UpdateTilesetStates();
        }

        SceneMain.Instance.TextTime.gameObject.SetActive(Globals.options.ShowTime);

        // Matches-left text is recomputed only during play; its visibility is applied afterwards
        // in every case.
        if (SceneMain.Instance.TheBoard != null && SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
        {
            SceneMain.Instance.TheBoard.SetMatchesLeftText();
        }
        SceneMain.Instance.TextMatchesLeft.gameObject.SetActive(Globals.options.ShowMatchesLeft);
    }

    /// <summary>
    /// Fakes a swipe on the two picker strips: it jumps each to a start value, presses, sets a
    /// negative swipe velocity and releases, so the strips glide in. It waits 0.1 seconds first,
    /// likely so the panel has started showing.
    /// </summary>
    IEnumerator ThreadScrollIn()
    {
        yield return new WaitForSeconds(0.1f);

        ScrollableAreaBackground.Value = 0.5f;
        ScrollableAreaBackground.BackgroundButtonDown();
        ScrollableAreaBackground.isSwipeScrollingInProgress = true;
        ScrollableAreaBackground.swipeCurrVelocity = -50;
        ScrollableAreaBackground.BackgroundButtonRelease();

        ScrollableAreaTileset.Value = 1f;
        ScrollableAreaTileset.BackgroundButtonDown();
        ScrollableAreaTileset.isSwipeScrollingInProgress = true;
        ScrollableAreaTileset.swipeCurrVelocity = -26;
        ScrollableAreaTileset.BackgroundButtonRelease();
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable as a pair, so the handlers are never attached twice
    /// across enable cycles.
    /// </summary>
    private void OnEnable()
    {
        ScollBarMusic.OnScroll += MusicOnScroll;
        ScollBarSound.OnScroll += SoundOnScroll;
    }

    private void OnDisable()
    {
        ScollBarMusic.OnScroll -= MusicOnScroll;
        ScollBarSound.OnScroll -= SoundOnScroll;
    }

    /// <summary>
    /// Refits the hit areas of each checkbox row: FixColliderBounds runs on the item, then the
    /// collider is widened by 60 and set to ITEM_HEIGHT tall and 0.02 deep. It is called from
    /// OnShow, OnShowFinished, after a language change and after a fullscreen toggle.
    /// </summary>
    private void UpdateUiElements()
    {
        if (ItemCheckboxTime != null)
        {
            Globals.FixColliderBounds(ItemCheckboxTime);
        }

        if (ColliderCheckboxTime != null)
        {
            ColliderCheckboxTime.size = new Vector3(ColliderCheckboxTime.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxShadows != null)
        {
            Globals.FixColliderBounds(ItemCheckboxShadows);
        }

        if (ColliderCheckboxShadows != null)
        {
            ColliderCheckboxShadows.size = new Vector3(ColliderCheckboxShadows.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxSortOnStars != null)
        {
            Globals.FixColliderBounds(ItemCheckboxSortOnStars);
        }

        if (ColliderCheckboxSortOnStars != null)
        {
            ColliderCheckboxSortOnStars.size = new Vector3(ColliderCheckboxSortOnStars.size.x + 60, ITEM_HEIGHT, 0.02f);
        }
        if (ItemCheckboxQuickMatch != null)
        {
            Globals.FixColliderBounds(ItemCheckboxQuickMatch);
        }

        if (ColliderCheckboxQuickMatch != null)
        {
            ColliderCheckboxQuickMatch.size = new Vector3(ColliderCheckboxQuickMatch.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxMatchesLeft != null)
        {
            Globals.FixColliderBounds(ItemCheckboxMatchesLeft);
        }

        if (ColliderCheckboxMatchesLeft != null)
        {
            ColliderCheckboxMatchesLeft.size = new Vector3(ColliderCheckboxMatchesLeft.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxNotifications != null)
        {
            Globals.FixColliderBounds(ItemCheckboxNotifications);
        }

        if (ColliderCheckboxNotifications != null)
        {
            ColliderCheckboxNotifications.size = new Vector3(ColliderCheckboxNotifications.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxRelevantAdsConsent != null)
        {
            Globals.FixColliderBounds(ItemCheckboxRelevantAdsConsent);
        }

        if (ColliderCheckboxRelevantAdsConsent != null)
        {
            ColliderCheckboxRelevantAdsConsent.size = new Vector3(ColliderCheckboxRelevantAdsConsent.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxGameCenter != null)
        {
            Globals.FixColliderBounds(ItemCheckboxGameCenter);
        }

        if (ColliderCheckboxGameCenter != null)
        {
            ColliderCheckboxGameCenter.size = new Vector3(ColliderCheckboxGameCenter.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ItemCheckboxFullscreen != null)
        {
            Globals.FixColliderBounds(ItemCheckboxFullscreen);
        }

        if (ColliderCheckboxFullscreen != null)
        {
            ColliderCheckboxFullscreen.size = new Vector3(ColliderCheckboxFullscreen.size.x + 60, ITEM_HEIGHT, 0.02f);
        }

        if (ColliderSliderSound != null)
        {
            // The slider colliders get a fixed 240 × 40 size instead of one derived from their
            // content.
            ColliderSliderSound.size = new Vector3(240, 40, 0);
        }
        if (ColliderSliderMusic != null)
        {
            ColliderSliderMusic.size = new Vector3(240, 40, 0);
        }
    }

    void MusicOnScroll(tk2dUIScrollbar scrollbar)
    {
        // Values below 0.05 are stored as full silence, e.g. 0.04 becomes 0 and 0.05 stays 0.05;
        // the music player then reads the stored value.
        Globals.options.MusicVolume = (scrollbar.Value >= 0.05f) ? scrollbar.Value : 0.0f;
        SceneMain.Instance.TheMusicPlayer.UpdateVolume();
    }

    void SoundOnScroll(tk2dUIScrollbar scrollbar)
    {
        Globals.options.SoundVolume = (scrollbar.Value >= 0.05f) ? scrollbar.Value : 0.0f;
        // The UI click sound source is set straight from the slider value.
        tk2dUIAudioManager.Instance.audioSrc.volume = scrollbar.Value;
    }

    /// <summary>
    /// Finds the first item whose name matches, ignoring case, by a linear scan; returns null when
    /// none matches. The tileset lookup below works the same way.
    /// </summary>
    public BackgroundItem FindBackgroundItem(string background)
    {
        for (int i = 0; i < ListBackgroundItems.Count; i++)
        {
            BackgroundItem di = ListBackgroundItems[i];
            if (di.Background.ToLower() == background.ToLower())
            {
                return di;
            }
        }

        return null;
    }

    public TilesetItem FindTilesetItem(string tileset)
    {
        for (int i = 0; i < ListTilesetItems.Count; i++)
        {
            TilesetItem di = ListTilesetItems[i];
            if (di.Tileset.ToLower() == tileset.ToLower())
            {
                return di;
            }
        }

        return null;
    }

    /// <summary>
    /// Picking the current item only closes the menu. Otherwise the order is: a premium item with
    /// KjoptIngenPakker true gets an upgrade prompt; an uncached downloadable item is downloaded
    /// according to network type; anything else is loaded at once.
    /// </summary>
    public void SelectedBackground(BackgroundItem background)
    {
        if (CurrentBackgroundItem == background)
        {
            SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
            return;
        }

        // The premium check comes first, so a premium item that is also downloadable is never
        // downloaded here.
        if (background.IsPremium && SceneMain.Instance.TheUpgradeBehaviour.KjoptIngenPakker())
        {
            SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("background premium"), Globals.textManager.GetText("OK"), "", "", MessageBoxBackgroundPremiumReply);
        }
        else if (background.IsDownloadable && !background.IsFileCached())
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("background no internet"), Globals.textManager.GetText("OK"), "", "", null);
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                IsDownloadingBackground = true;
                SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("background downloading"), "progress", true, false, null);
                StartLoadingBackground(background);
                SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                // On mobile data the user is asked first; the item is stored so the reply handler
                // can start the same download.
                AskBackgroundItem = background;
                SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("background ask download"), Globals.textManager.GetText("Yes"), Globals.textManager.GetText("No"), "", MessageBoxBackgroundReply);
            }
        }
        else
        {
            // Cached or built-in items load without a popup, and IsDownloadingBackground stays
            // false, so no finished message follows.
            StartLoadingBackground(background);
        }
    }

    /// <summary>
    /// These two hand off to the download manager; the loaded texture comes back through
    /// SelectLoadedTileset or SelectLoadedBackground.
    /// </summary>
    public void StartLoadingTileset(TilesetItem tileset)
    {
        SceneMain.Instance.TheItemDownloadManager.DownloadTileset(tileset);
    }

    public void StartLoadingBackground(BackgroundItem background)
    {
        SceneMain.Instance.TheItemDownloadManager.DownloadBackground(background);
    }

    /// <summary>
    /// Only a confirm opens the upgrade flow; any other result just dismisses the box.
    /// </summary>
    public void MessageBoxBackgroundPremiumReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            SceneMain.Instance.TheGameMenuBehaviour.ButtonUpgrade();
        }
    }

    public void MessageBoxBackgroundReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            IsDownloadingBackground = true;
            SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("background downloading"), "progress", true, true, null);
            StartLoadingBackground(AskBackgroundItem);
            SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
        }
    }

    /// <summary>
    /// Applies a loaded background: it shows the finished popup if a download was pending, moves
    /// the selection marker from the old item to the new one, stores the name in options, and puts
    /// the texture on the background's first material.
    /// </summary>
    public void SelectLoadedBackground(Texture2D t, BackgroundItem dbi)
    {
        if (IsDownloadingBackground)
        {
            IsDownloadingBackground = false;
            SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("background finished"), "check", false, false, null);
        }

        if (CurrentBackgroundItem != null)
        {
            CurrentBackgroundItem.SpriteSelected.gameObject.SetActive(false);
        }

        CurrentBackgroundItem = dbi;
        CurrentBackgroundItem.SpriteSelected.gameObject.SetActive(true);

        Globals.options.Background = CurrentBackgroundItem.Background;

        SceneMain.Instance.ScDataBackground.inst.materialInsts[0].mainTexture = t;

        // The menu is closed only while this panel is showing.
        if (SceneMain.Instance.TheOptionsBehaviour.PanelState == PANEL_STATE.SHOWING)
        {
            SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
        }
    }

    /// <summary>
    /// Applies a loaded tileset like SelectLoadedBackground does, then has the scene load it. On
    /// the first call after startup it also loads the local board save and may open the startup
    /// panel.
    /// </summary>
    public void SelectLoadedTileset(Texture2D t, TilesetItem dti)
    {
        if (IsDownloadingTileset)
        {
            IsDownloadingTileset = false;
            SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("download finished"), "check", false, false, null);
        }

        if (CurrentTilesetItem != null)
        {
            CurrentTilesetItem.SpriteSelected.gameObject.SetActive(false);
        }

        CurrentTilesetItem = dti;
        CurrentTilesetItem.SpriteSelected.gameObject.SetActive(true);

        Globals.options.Tileset = CurrentTilesetItem.Tileset;


        SceneMain.Instance.ScDataTileset.inst.materialInsts[0].mainTexture = t;

        SceneMain.Instance.LoadTileset(CurrentTilesetItem);

        // The startupLoadTileset flag makes this startup path run only once, whichever call gets
        // here first.
        if (!SceneMain.Instance.startupLoadTileset)
        {
            SceneMain.Instance.startupLoadTileset = true;

            // While the tutorial touch message is up, the saved board is not loaded here.
            if (!SceneMain.Instance.TheTutorial.TutorialTouchMessage)
            {
                SceneMain.Instance.TheBoard.Load(NorvitiaSave.SaveType.Local);

                // A board still in state NONE after loading means there is no saved game, so the
                // startup panel and main menu are shown instead.
                if (SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.NONE)
                {
                    SceneMain.Instance.TheStartupBehaviour.Setup();
                    SceneMain.Instance.TransformPanelRightStartup.gameObject.SetActive(true);
                    SceneMain.Instance.TheGameMenuBehaviour.Activate(-1.0f);
                    SceneMain.Instance.GoButtonMenu.SetActive(true);
                    SceneMain.Instance.GoButtonPuzzleMenu.SetActive(false);
                }
            }
        }

        if (SceneMain.Instance.TheGameMenuBehaviour.PanelState == PANEL_STATE.SHOWING)
        {
            SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
        }
    }

    /// <summary>
    /// Same flow as SelectedBackground but simpler: there is no premium check, and any reachable
    /// network, mobile data included, downloads at once without asking.
    /// </summary>
    public void SelectedTileset(TilesetItem tileset)
    {
        if (CurrentTilesetItem == tileset)
        {
            SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
            return;
        }

        if (tileset.IsDownloadable && !tileset.IsFileCached())
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("download no internet"), Globals.textManager.GetText("OK"), "", "", null);
            }
            else
            {
                IsDownloadingTileset = true;
                SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("downloading"), "progress", true, false, null);
                StartLoadingTileset(tileset);
                SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
            }
        }
        else
        {
            StartLoadingTileset(tileset);
        }
    }

    /// <summary>
    /// Toggles the live screen mode rather than a saved option. The switch does not finish at once,
    /// so colliders are refitted again after three seconds.
    /// </summary>
    public void CheckedFullscreen()
    {
        ClickedCheckbox();
        Screen.fullScreen = !Screen.fullScreen;
        Invoke("UpdateUiElements", 3.0f);
    }

    /// <summary>
    /// Plays the tile-match sound as click feedback for checkbox presses.
    /// </summary>
    public void ClickedCheckbox()
    {
        SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundTileMatch, false);
    }

    /// <summary>
    /// The first press shows a yes/no prompt, and only a confirm changes the language.
    /// </summary>
    public void ButtonLanguage()
    {
        if (!askedChangeLanguage)
        {
            SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("CHANGE LANGUAGE"), Globals.textManager.GetText("Yes"), Globals.textManager.GetText("No"), "", MessageBoxChangeLanguageReply);
        }
        else
        {
            ChangeLanguage();
        }
    }

    public void MessageBoxChangeLanguageReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            askedChangeLanguage = true;
            ChangeLanguage();
        }
    }

    /// <summary>
    /// Moves one step through a fixed cycle, Chinese → Danish → … → Swedish → Chinese, e.g. English
    /// becomes Finnish. Any language not listed falls back to English, the initial value.
    /// </summary>
    public void ChangeLanguage()
    {
        Globals.GAME_LANGUAGE_TYPE language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH;
        switch (Globals.gameLanguage)
        {
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_CHINESE:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DANISH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DANISH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DUTCH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DUTCH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FINNISH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FINNISH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FRENCH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FRENCH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_GERMAN;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_GERMAN:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ITALIAN;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ITALIAN:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_JAPANESE;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_JAPANESE:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_KOREAN;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_KOREAN:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_NORWEGIAN;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_NORWEGIAN:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_BRAZIL_PORTUGUESE;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_BRAZIL_PORTUGUESE:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_RUSSIAN;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_RUSSIAN:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_AMERICAN_SPANISH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_AMERICAN_SPANISH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_SWEDISH;
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_SWEDISH:
                language = Globals.GAME_LANGUAGE_TYPE.LANGUAGE_CHINESE;
                break;
        }

        Globals.gameLanguage = language;

        // The stored language code is derived from the new gameLanguage, so it must be set after
        // the assignment above.
        Globals.options.Language = Globals.GetLanguageString();

        SpriteFlag.SetSprite("flag-" + Globals.options.Language);

        UpdateLanguage();
    }

    /// <summary>
    /// Order matters here: the game language is applied before the text manager refreshes, so
    /// lookups return the new language. Then the label, all localized text and the window layout
    /// update, and the checkbox colliders are refitted because label widths change.
    /// </summary>
    public void UpdateLanguage()
    {
        Globals.SetGameLanguage();

        Globals.textManager.Refresh();
        Globals.ReplacePcBuildText();

        LabelButtonLanguage.text = Globals.textManager.GetText("LANGUAGENAME");
        LabelButtonLanguage.Commit();

        Globals.UpdateAllLocalizedText();
        SceneMain.Instance.ResizedWindow(false);
        UpdateUiElements();
    }

    /// <summary>
    /// Opens the privacy policy page in the browser and logs an analytics event for the tap.
    /// </summary>
    public void ButtonPrivacyPolicy()
    {
        Application.OpenURL("https://www.norvitia.com/privacy/");
        SceneMain.Instance.AnalyticsLogEvent("Tapped Options", "Privacy Policy");
    }

    void ButtonCredits()
    {
        SceneMain.Instance.TheCreditsBehaviour.Activate(0.01f);
    }

    void ButtonHelp()
    {
        SceneMain.Instance.TheHelpBehaviour.Activate(0.01f);
    }

    /// <summary>
    /// Play Pass builds on Google Play open the website instead of the share list.
    /// </summary>
    void ButtonMoreGames()
    {
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay)
        {
            if (Globals.IsGooglePlayPass)
            {
                Application.OpenURL("https://www.norvitia.com/");
                return;
            }
        }

        SceneMain.Instance.TheShareListBehaviour.Activate(0.01f);
    }

    public void ButtonNorvitiaSaveAccount()
    {
        // The accounts panel may not exist, so nothing happens when it is null.
        if (Globals.norvitiaAccountsBehavior != null)
        {
            Globals.norvitiaAccountsBehavior.Activate(-1);
        }
    }

    public void ButtonResetBoards()
    {
        SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("RESET BOARDS MESSAGE"), Globals.textManager.GetText("Yes"), Globals.textManager.GetText("No"), "", MessageBoxResetBoardsReply);
    }

    /// <summary>
    /// On confirm, the boards are cleared and then saved at once, so the reset persists even if the
    /// app quits before the panel closes.
    /// </summary>
    public void MessageBoxResetBoardsReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            SceneMain.Instance.TheBoardGroupList.ClearBoards();
            Globals.saveManager.Save(true, true);
        }
    }
}
