/*
 * Drives the menus, board lists, daily screen, goals, upgrade, message boxes, keys, resizing and
 * board catalogue through text commands sent to a Host. Assertions read the text that show prints
 * and the static SceneMain and Globals state. The constructor starts, quits and starts again on a
 * fresh folder, so every test begins on a launch past the tutorial; Dispose quits and deletes that
 * folder. Run, Menu, Play and Has compose commands and checks. The tests after the rules marker
 * set board data or options directly before opening a menu, so the printed lists reflect those
 * values.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Menus and lists (issue 9) and the board catalogue (issue 7), on a second launch (no tutorial).
public class MenuTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named folder, so saves from one test do not reach
    /// another.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "game-menus-" + Guid.NewGuid().ToString("N"));
    readonly Host host = new Host();
    static SceneMain Sm => SceneMain.Instance;
    /// <summary>
    /// Red is the colour suffix that show prints after a highlighted game-menu entry; M prefixes a
    /// game-menu button, so M + "Goals" clicks PanelLeftGameMenu/ButtonGoals.
    /// </summary>
    const string Red = " (color 0.73 0.11 0.16)", M = "click PanelLeftGameMenu/Button";

    public MenuTests()
    {
        // The first Start runs the tutorial; quitting and starting again on the same folder gives
        // the second-launch state without it.
        host.Start(data);
        host.Run("quit");
        host.Start(data);
    }

    public void Dispose()
    {
        host.Run("quit");
        Directory.Delete(data, true);
    }

    /// <summary>
    /// Runs the commands in order and joins every output, so Has can find text printed by any step,
    /// not only the last.
    /// </summary>
    string Run(params string[] commands) => string.Concat(commands.Select(host.Run));

    /// <summary>
    /// Opens the game menu, clicks the named entry and returns all outputs, ending with the show
    /// dump.
    /// </summary>
    string Menu(string entry) => Run("click GoButtonMenu", M + entry, "show");

    // Each part is in s, or (with a leading '!') is not.
    static void Has(string s, params string[] parts)
    {
        // A part starting with '!' asserts that the rest is absent; the part itself is passed as
        // the failure message, so a failing check names which part broke.
        foreach (string p in parts)
            Assert.True(p[0] == '!' ? !s.Contains(p.Substring(1)) : s.Contains(p), p);
    }

    /// <summary>
    /// Turns both CRLF and a lone LF into a literal backslash-n, matching how show prints
    /// multi-line labels.
    /// </summary>
    static string T(string id) => Globals.textManager.GetText(id).Replace("\r\n", "\\n").Replace("\n", "\\n");

    // Board n of the first group; a match starts its clock.
    void Play(int n, bool match = false)
    {
        Menu("Boards");
        // Item-001 in the groups list is the first group; in its board list Item-(n-1) is board n,
        // so Play(3) clicks Item-002. The two-second wait comes before any check of the board.
        Run("click Content/Item-001", "click Content/Item-" + (n - 1).ToString("000"), "wait 2");
        if (match)
        {
            // Takes two open tiles sharing a sprite name and taps both to make one match; First
            // throws and fails the test if no open pair exists.
            var pair = Sm.TheBoard.BoardList.Where(t => t.State == Tile.TILE_STATE.OPEN)
                .GroupBy(t => t.SpriteTile.spriteName).First(g => g.Count() > 1).ToArray();
            Run("tap " + pair[0].name, "tap " + pair[1].name, "wait 1");
        }
    }

    /// <summary>
    /// A fingerprint of the deal: sprite names in BoardList order, compared before and after a
    /// shuffle.
    /// </summary>
    string Dealt() => string.Join(" ", Sm.TheBoard.BoardList.Select(t => t.SpriteTile.spriteName));

    [Fact]
    public void GameMenuOpensPanelsHighlightsShufflesCloses()
    {
        Has(Menu("Goals"), "panel PanelLeftGameMenu", "panel PanelRightGoals", "menu-goals" + Red);
        // After switching to Options the goals entry is followed straight by a newline, with no
        // colour suffix, so only the current entry is highlighted.
        Has(Run(M + "Options", "show"), "panel PanelRightOptions", "menu-goals\n", "menu-options" + Red);
        Has(Run(M + "Upgrade", "show"), "panel PanelRightUpgrade");
        Has(Run(M + "Boards", "show"), "panel PanelRightBoardsGroups");
        Has(Run(M + "Close", "wait 1", "show"), "!panel PanelLeftGameMenu", "!panel PanelRightBoardsGroups", "!" + Red);
        Play(1);
        string dealt = Dealt();
        // The shuffle must both set HasUsedShuffle and change the sprite order captured just
        // before it.
        Has(Run("click GoButtonMenu", M + "Shuffle", "wait 2", "show"), "!panel PanelLeftGameMenu");
        Assert.True(Sm.TheBoard.HasUsedShuffle && dealt != Dealt());
    }

    [Fact]
    public void BoardGroupsListDailyGroupsUpsellAndOpenTheirBoards()
    {
        // Item-000 is the daily entry, Items 001 to 007 the seven groups of one hundred boards,
        // Item-008 the upsell, and no premium header shows without a pack.
        Has(Menu("Boards"), "Item-000/TextBoardNumber: Daily board", "Item-001/LabelDescription: Boards 1-100",
            "Item-007/LabelDescription: Boards 601-700", "Item-008/TextBoardNumber: More boards", "!Premium boards");
        // The second group lists boards 101 to 200 as Item-000 to Item-099.
        Has(Run("click Content/Item-002", "show"), "panel PanelRightBoards\n", "Item-000/TextBoardNumber: 101", "Item-099/TextBoardNumber: 200");
    }

    [Fact]
    public void BoardListFiltersShowsResultsStartsABoardAndAsksWhilePlaying()
    {
        Play(2);
        // Sending FinishedBoard to Board completes board 2 without playing it, so its best time is
        // 00:00.
        Run("send Board FinishedBoard", "wait 1");
        Menu("Boards");
        Has(Run("click Content/Item-001", "click ButtonListFinished", "show"), "list-finished-selected", "Item-000/TextBoardNumber: 2\n",
            "Item-000/TextBestTime: 00:00", "Item-000/SpriteStar: stars-111", "!Content/Item-001/");
        // Clearing the stars in place and filtering again shows the star sprite is hidden when no
        // star was earned.
        Sm.TheBoardList.ListCurrentBoardData[0].CompletedStars = new bool[3];
        Has(Run("click ButtonListFinished", "show"), "Item-000/TextBoardNumber: 2\n", "!Item-000/SpriteStar");
        // The Unfinished filter leaves 99 boards; with board 2 gone, board 100 ends up as
        // Item-098.
        Has(Run("click ButtonListUnfinished", "show"), "Item-098/TextBoardNumber: 100");
        Run("click ButtonListAll");
        Play(3, true);
        Menu("Boards");
        // With board 3 started and its clock running from a match, choosing board 5 (Item-004)
        // asks first; cancel keeps board 3 loaded and confirm loads board 5.
        Has(Run("click Content/Item-001", "click Content/Item-004", "show"), T("message load board"));
        Run("click GoButtonCancel");
        Assert.Equal("standard/003", Sm.TheBoardList.CurrentBoardData.BoardFile);
        Has(Run("click Content/Item-004", "click GoButtonConfirm", "wait 1", "show"), "board playing tiles");
        Assert.Equal("standard/005", Sm.TheBoardList.CurrentBoardData.BoardFile);
    }

    [Fact]
    public void DailyScreenPicksADayPlaysItAndCountsForDailyGoals()
    {
        Menu("Boards");
        string today = "LabelDate: " + DateTime.Today.ToString("yyyy-MM-dd");
        Has(Run("click Content/Item-000", "show"), "panel PanelRightDaily", today);
        // Two steps back then three forward would be tomorrow, yet the label shows today, so
        // stepping forward stops at today.
        Has(Run("click ButtonPreviousDay", "click ButtonPreviousDay", "show"), "LabelDate: " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"));
        Has(Run("click ButtonNextDay", "click ButtonNextDay", "click ButtonNextDay", "show"), today);
        Assert.Matches("board playing tiles [1-9]", Run("click ButtonPlay", "wait 2", "show"));
        // Play loads the board that GetDailyBoardPath returns for today.
        Assert.Equal(Sm.TheBoardGroupList.GetDailyBoardPath(DateTime.Today), Sm.TheBoardList.CurrentBoardData.BoardFile);
        Run("send Board FinishedBoard", "wait 1");
        // Finishing it counts one daily exclusive board and obtains the first daily goal; Next
        // after the finish window returns to the daily screen with the stars shown.
        Assert.True(Globals.goalManager.NumDailyExclusiveCompletedBoards == 1 && Globals.goalManager.GoalDailyExclusive1.Obtained);
        Has(Run("click PanelFinishedWindow/ButtonNext", "show"), "panel PanelRightDaily", "PanelRightDaily/SpriteStars: stars-111");
    }

    [Fact]
    public void GoalsListDescriptionsRewardsProgressTicksAndStars()
    {
        Assert.False(Globals.goalManager.CheckGoals());
        Has(Menu("Goals"), "Item-000/LabelGoalDescription: Complete 3 boards.", "Item-000/LabelGoalReward: Reward: 1",
            "Item-000/LabelGoalProgress: Progress: 0 / 3", "PanelRightGoals/LabelStars: 0", "!SpriteObtained");
        Play(1, true); // a time above zero for the fastest-time goal (Item-015)
        Run("send Board FinishedBoard", "wait 1");
        // One finished board moves the three-board goal to 1 / 3 without ticking it, while the
        // fastest-time goal (Item-015) is ticked.
        Has(Menu("Goals"), "Item-000/LabelGoalProgress: Progress: 1 / 3", "Item-015/SpriteObtained: check", "!Item-000/SpriteObtained",
            "LabelStars: " + Globals.options.StarsCount);
        Assert.True(Globals.options.StarsCount >= 3);
    }

    [Fact]
    public void UpgradeTellsTheUnpaidPlayerAndUnlocksNothing()
    {
        string before = Menu("Boards");
        Has(Run("click Content/Item-008", "show"), "panel PanelRightUpgrade");
        // The buy fails with the purchase-failed text; no pack flag is set, the catalogue stays at
        // 700 boards and the upsell entry remains.
        Has(Run("click ButtonBuyPack1", "show"), "LabelMessage: " + T("PURCHASE FAILED"));
        Run("click GoButtonOK");
        Assert.False(Sm.TheUpgradeBehaviour.KjoptEnPakke() || Globals.options.KulKar);
        Assert.Equal(700, Sm.TheBoardGroupList.ListAllBoardDataItems.Count);
        Has(Run(M + "Boards", "show"), "Item-007/LabelDescription: Boards 601-700", "Item-008/TextBoardNumber: More boards");
    }

    [Fact]
    public void CreditsHelpAndShareOpenFromOptionsAndClose()
    {
        Menu("Options");
        // Credits and share close through the game menu's Close, help through Escape; each needs a
        // wait before the panel is gone.
        Has(Run("click ButtonCredits", "show"), "panel PanelRightCredits");
        Has(Run(M + "Close", "wait 1", "show"), "!panel PanelRightCredits");
        Menu("Options");
        Has(Run("click ButtonHelp", "show"), "panel PanelRightHelp", "PanelRightHelp/LabelStars: " + T("HELP STARS"));
        Has(Run("key Escape", "wait 1", "show"), "!panel PanelRightHelp");
        Menu("Options");
        Has(Run("click ButtonMoreGames", "show"), "panel PanelRightShare");
        Has(Run(M + "Close", "wait 1", "show"), "!panel PanelRightShare");
    }

    [Fact]
    public void MessageBoxesQueueAndAnswerAndPopupsFollowOneAnother()
    {
        var answers = new System.Collections.Generic.List<string>();
        MessageBoxBehaviour mb = Sm.TheMessageBoxBehaviour;
        // The second box is queued behind the first; each callback receives the answer, CONFIRM or
        // CANCEL, once its box is answered.
        mb.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "first", "OK", "", "", r => answers.Add("first " + r));
        mb.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, "second", "Yes", "No", "", r => answers.Add("second " + r));
        // An OK-type box shows no cancel button; the YES_NO box labels its cancel button with the
        // given No text.
        Has(Run("show"), "LabelMessage: first", "!GoButtonCancel");
        Has(Run("click GoButtonOK", "show"), "LabelMessage: second", "LabelButtonCancel: No");
        Has(Run("click GoButtonCancel", "show"), "!panel PanelMessageBox");
        Assert.Equal(new[] { "first CONFIRM", "second CANCEL" }, answers);

        // Popups also queue: at 0.5 s the first is between its shown and hidden positions with the
        // icon rotation at identity, by 1.5 s it rests at y 0, by 5.5 s the second has replaced
        // it, and by 10.5 s none remains.
        Sm.ThePopupMessageBehaviour.Show("popup one", "check", false);
        Sm.ThePopupMessageBehaviour.Show("popup two", "cross", false);
        Run("wait 0.5");
        Assert.InRange(Sm.TransformPanelPopupMessage.localPosition.y, 1, SceneMain.POSITION_TOP_SMALL_PANEL_HIDE.y - 1);
        Assert.Equal(Quaternion.identity, Sm.ThePopupMessageBehaviour.TransformIcon.localRotation);
        Has(Run("wait 1", "show"), "PanelPopupMessage/LabelMessage: popup one");
        Assert.Equal(0, Sm.TransformPanelPopupMessage.localPosition.y, 1);
        Has(Run("wait 4", "show"), "PanelPopupMessage/LabelMessage: popup two");
        Has(Run("wait 5", "show"), "!panel PanelPopupMessage");
    }

    [Fact]
    public void EscapeClosesTheTopThingFirst()
    {
        Menu("Upgrade");
        // Both buy clicks open a box each, so the first Escape still leaves one box and the second
        // returns to the upgrade panel.
        Run("click ButtonBuyPack1", "click ButtonBuyPack2");
        Has(Run("key Escape", "show"), "panel PanelMessageBox");
        Has(Run("key Escape", "show"), "!panel PanelMessageBox", "panel PanelRightUpgrade");
        Run(M + "Boards", "click Content/Item-001");
        // Escape backs out in layers: board list to groups, then the whole menu; with nothing
        // open, Escape opens the game menu again.
        Has(Run("key Escape", "show"), "panel PanelRightBoardsGroups");
        Has(Run("key Escape", "wait 1", "show"), "!panel PanelLeftGameMenu", "!panel PanelRightBoardsGroups");
        Has(Run("key Escape", "wait 1", "show"), "panel PanelLeftGameMenu");
        Run("key Escape", "wait 1");
        Play(1);
        // While a board is played, the Menu key opens the puzzle menu instead of the game menu.
        Has(Run("key Menu", "wait 1", "show"), "panel PanelLeftPuzzleMenu");
        Has(Run("key Escape", "wait 1", "show"), "!panel PanelLeftPuzzleMenu");

        // Android's back: nothing to close, so the second press sends the game to the back.
        host.Run("quit");
        host.Start(data, NorvitiaPlatform.PlatformType.GooglePlay);
        // Standard error is captured and restored in finally; Has then searches the output
        // together with the captured log for moveTaskToBack.
        TextWriter err = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        string s;
        try { s = Run("key Escape", "wait 1", "show", "key Escape"); }
        finally { Console.SetError(err); }
        Has(s + log, "!panel PanelLeftGameMenu", "moveTaskToBack");
    }

    [Fact]
    public void ResizeLaysOutAgainRestartsTheBoardAndFullscreenOffSizesTheWindow()
    {
        Play(1, true);
        // Scale is 1.20 at the default screen; at 1024x768 it becomes 1.10, the main panel's hide
        // position sits at y 394, the menu button at (-202, 148), and the board still shows 142 of
        // 144 tiles left after the one match from Play.
        Has(Run("show"), "scale 1.20");
        Has(Run("resize 1024 768", "wait 1", "show"), "screen 1024x768", "board playing tiles 144 left 142", "scale 1.10");
        Assert.Equal(394f, SceneMain.POSITION_MAIN_PANEL_HIDE.y, 0);
        Assert.Equal(new Vector3(-202, 148, 0), Sm.GoButtonMenu.transform.localPosition);
        Menu("Options");
        // Fullscreen on fills 1920x1080; turning it off sizes the window to 1382x864.
        Has(Run("click CheckboxFullscreen", "wait 1", "show"), "screen 1920x1080 fullscreen");
        Has(Run("click CheckboxFullscreen", "wait 1", "show"), "screen 1382x864\n");
    }

    [Fact]
    public void AnAnchorOnTheGoalsListGivesItTheScreenHeight()
    {
        tk2dUIScrollableArea area = Sm.TheGoalList.ScrollableArea;
        // A GuiAnchor added at runtime with a subtract of 100 must set the goals list's visible
        // length to the camera's screen height minus 100 after a resize.
        GuiAnchor anchor = area.gameObject.AddComponent<GuiAnchor>();
        anchor.tk2dUIScrollableArea = area;
        anchor.tk2dUIScrollableAreaVisibleAreaLengthSubtract = 100;
        Menu("Goals");
        Run("resize 1024 768", "wait 1");
        Assert.Equal(Mathf.Abs(Sm.tk2dCameraGame.ScreenExtents.height) - 100, area.VisibleAreaLength);
    }

    [Fact]
    public void OneBoardOfEachCatalogueFolderLoads()
    {
        // One board path per catalogue folder; each must reach PLAYING with a positive even tile
        // count and as many tileset- sprites as tiles in the board.
        foreach (string file in new[] { "standard/050", "premium/premium-250", "rate/rate-050", "secret/secret-050",
            "new/new-1800", "premium2/premium2-200", "premium3/premium3-200", "daily/daily-430" })
        {
            Sm.TheBoard.CreateBoard(file, false);
            host.Run("wait 2");
            int n = Sm.TheBoard.NumTilesInBoard;
            Assert.True(Sm.TheBoard.BoardState == Board.BOARD_STATE.PLAYING && n > 0 && n % 2 == 0, file);
            Assert.Equal(n, Sm.TheBoard.BoardList.Count(t => t.SpriteTile.spriteName.StartsWith("tileset-")));
        }
    }

    // ---- the rules the jobs rest on

    [Fact]
    public void GroupPercentageIsTheShareOfStarsEarnedAndAtLeastOne()
    {
        var all = Sm.TheBoardGroupList.ListAllBoardDataItems;
        // Boards 1-50 and 201-300 get three stars and board 101 one: group 1 shows 150 of 300
        // stars as 50%, group 2's 1 of 300 is raised to 1%, group 3 shows 100% with its markup
        // prefix, and group 4 has no progress label.
        for (int i = 0; i < 300; i++)
        {
            bool full = i < 50 || i >= 200;
            all[i].CompletedStars = new[] { full, full, full || i == 100 };
        }
        Has(Menu("Boards"), "Item-001/LabelProgress: 50%", "Item-002/LabelProgress: 1%", "Item-003/LabelProgress: ^cFF0F100%", "!Item-004/LabelProgress");
    }

    [Fact]
    public void SortOnStarsListsFewestStarsFirstThenByNumber()
    {
        var all = Sm.TheBoardGroupList.ListAllBoardDataItems;
        // Boards 1 to 3 are completed with 3, 2 and 1 stars, so sorting on stars lists the 97
        // boards without stars first, numbers 4 to 100, then 3, 2, 1.
        for (int i = 0; i < 3; i++)
        {
            all[i].Completed = true;
            all[i].CompletedStars = new[] { true, i < 2, i < 1 };
        }
        Globals.options.SortOnStars = true;
        Menu("Boards");
        Run("click Content/Item-001");
        var shown = Sm.TheBoardList.ListCurrentBoardData.Select(b => b.BoardNumber);
        Assert.Equal(Enumerable.Range(4, 97).Concat(new[] { 3, 2, 1 }), shown);
    }

    [Fact]
    public void DailyBoardPathFollowsTheDateAndTheWindowHoldsEachDayOnce()
    {
        BoardGroupList g = Sm.TheBoardGroupList;
        // These cases fit daily-((d + 1) mod 430 + 1) for day offset d from start: d = -1 gives
        // 001, start plus 23 hours is still d = 0 and gives 002, d = 428 gives 430 and d = 429
        // wraps to 001.
        DateTime start = new DateTime(2017, 11, 21), today = DateTime.Today;
        Assert.Equal("daily/daily-001", g.GetDailyBoardPath(start.AddDays(-1)));
        Assert.Equal("daily/daily-002", g.GetDailyBoardPath(start.AddHours(23)));
        Assert.Equal("daily/daily-430", g.GetDailyBoardPath(start.AddDays(428)));
        Assert.Equal("daily/daily-001", g.GetDailyBoardPath(start.AddDays(429)));

        // The daily list holds one item per day from the first of the month twelve months back
        // through today, and SelectDate clamps a date before or after that window to its nearest
        // end.
        DateTime first = new DateTime(today.Year, today.Month, 1).AddMonths(-12);
        Assert.Equal((today - first).Days + 1, g.ListAllDailyBoardDataItems.Count);
        Assert.True(g.ListAllDailyBoardDataItems[g.GetDailyBoardPath(first)].IsDailyExclusive);
        DailyScreenBehaviour screen = Sm.TheDailyScreenBehaviour;
        screen.SelectDate(first.AddDays(-3));
        Assert.Equal(first, screen.SelectedDate);
        screen.SelectDate(today.AddDays(3));
        Assert.Equal(today, screen.SelectedDate);
    }

    [Theory]
    [InlineData(false, false, false, false, 700)]
    [InlineData(true, true, false, false, 700)]
    [InlineData(true, false, false, false, 2100)]
    [InlineData(false, false, true, false, 900)]
    [InlineData(true, false, true, true, 2500)]
    public void OwnedPacksAddBoardsAndThePremiumHeaderAndDropTheUpsell(bool p1, bool revoked1, bool p2, bool p3, int boards)
    {
        // KjoptEnPakke is expected when pack 1 is held unrevoked or pack 2 or 3 is held,
        // KjoptAllePakker only with all three; the rows imply pack 1 adds 1400 boards and packs 2
        // and 3 add 200 each, e.g. 700 + 1400 + 200 + 200 = 2500.
        Options o = Globals.options;
        o.KulKar = p1;
        o.RevokedKulKar = revoked1;
        o.KulKar2 = p2;
        o.KulKar3 = p3;
        UpgradeBehaviour u = Sm.TheUpgradeBehaviour;
        Assert.Equal((p1 && !revoked1) || p2 || p3, u.KjoptEnPakke());
        Assert.Equal(p1 && !revoked1 && p2 && p3, u.KjoptAllePakker());
        // ForceSetup rebuilds the catalogue after the flags change, so the count reflects them.
        Sm.TheBoardGroupList.ForceSetup();
        Assert.Equal(boards, Sm.TheBoardGroupList.ListAllBoardDataItems.Count);
        string s = Menu("Boards");
        Assert.Equal(u.KjoptEnPakke(), s.Contains("Premium boards"));
        Assert.Equal(!u.KjoptAllePakker(), s.Contains("More boards"));
        // Each hundred boards is one group line, so 2500 boards give 7 + 18 = 25 lines.
        Assert.Equal(7 + (boards - 700) / 100, s.Split('\n').Count(l => l.Contains("LabelDescription: Boards ")));
    }
}
