/*
 * Tests the game end to end through a Host that takes text commands (click, tap, wait, drag,
 * pinch, show, quit) and returns their output, then reads live state through the SceneMain
 * singleton. Each test starts on a fresh data folder and usually opens with Tutorial, which plays
 * the first-launch board and moves on to board 001. Pairs, Match and Play choose and tap open
 * pairs of tiles. Free and Solve re-implement the locking rule and a depth-first solver, so locks
 * and every shuffle can be checked independently of the board's own code. The last two tests drive
 * the tween classes directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tile.TILE_STATE;

// Playing a board (issue 8), and the tween library flying a tile (issue 4).
public class PlayTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own empty data folder and
    /// never sees another test's save.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "game-play-" + Guid.NewGuid().ToString("N"));
    readonly Host host = new Host();
    /// <summary>
    /// Expression-bodied, so each read fetches the current instance; after a restart these point at
    /// the new scene, not a stale one.
    /// </summary>
    static SceneMain Sm => SceneMain.Instance;
    static Board B => SceneMain.Instance.TheBoard;

    public void Dispose()
    {
        // Quits the running game before the folder it wrote into is deleted along with all its
        // contents.
        host.Run("quit");
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>
    /// Runs the commands in order and joins their outputs, so a "show" anywhere in the list adds
    /// its listing to the result.
    /// </summary>
    string Run(params string[] commands) => string.Concat(commands.Select(host.Run));
    /// <summary>
    /// Drops the first five characters of the object name; what remains is the id form that taps
    /// use, such as 01-07-13.
    /// </summary>
    static string Name(Tile t) => t.name.Substring(5);
    static string Text(string id) => Globals.textManager.GetText(id).Replace("\r\n", "\\n");
    static bool Shown(Transform t) => t.gameObject.activeSelf;
    static int Unmatched => B.BoardList.Count(t => t.State != MATCHED);
    static string File => Sm.TheBoardList.CurrentBoardData.BoardFile;
    /// <summary>
    /// Opens the puzzle menu and waits, then, if a button is named, clicks it in the menu's left
    /// panel and waits again; the returned text holds the output of every step.
    /// </summary>
    string Menu(string button = null) =>
        Run("click GoButtonPuzzleMenu", "wait 1") + (button == null ? "" : Run("click PanelLeftPuzzleMenu/" + button, "wait 1"));
    string Shuffle() => Run("click GoButtonMenu", "click PanelLeftGameMenu/ButtonShuffle", "wait 3");

    // First launch: the prompt and the tutorial's pairs (its layout forces the deal), then board 001.
    void Tutorial(bool next = true, bool last = true)
    {
        host.Start(data);
        // Taps the tutorial's two fixed pairs by id; the third pair, which ends the tutorial, is
        // tapped only when last is true.
        Run("click ButtonTutorialMessage", "wait 2", "tap 01-07-13", "tap 01-07-17", "tap 00-07-12", "tap 00-07-18", "wait 1");
        if (last) Run("tap 00-07-14", "tap 00-07-16", "wait 3");
        if (next) Run("click ButtonNext", "wait 3");
    }

    // The open equal pairs, the one that frees most tiles first.
    static List<Tile[]> Pairs()
    {
        // Builds each unordered pair of same-type matchable tiles once (j > i), so three open
        // tiles of one type give three pairs. The sort is stable, so ties keep the order of
        // MatchableList.
        List<Tile> open = B.MatchableList;
        return open.SelectMany((a, i) => open.Skip(i + 1).Where(b => b.TileType == a.TileType).Select(b => new[] { a, b }))
            .OrderByDescending(p => B.CalculateHowManyTilesWillBeUnlocked(p)).ToList();
    }

    void Match(Tile[] p) => Run("tap " + Name(p[0]), "tap " + Name(p[1]));

    // The best (or worst) pair until the board is finished or stuck.
    void Play(bool best)
    {
        // Pairs is rebuilt after every match. The loop ends when the board leaves PLAYING, meaning
        // it is finished, or when no pair is open, meaning it is stuck.
        for (List<Tile[]> p; B.BoardState == Board.BOARD_STATE.PLAYING && (p = Pairs()).Count > 0; )
            Match(best ? p[0] : p.Last());
        Run("wait 2");
    }

    void DragUndoList(int dy)
    {
        // Starts the drag at the centre of the undo list's collider in screen pixels and moves it
        // only vertically by dy.
        Vector3 p = Sm.CameraGame.WorldToScreenPoint(B.ColliderUndoList.bounds.center);
        Run("drag " + (int)p.x + " " + (int)p.y + " 0 " + dy, "wait 1");
    }

    // The tutorial's rule: free when nothing lies on it and its left or right side is open.
    static bool Free(Tile t, List<Tile> left)
    {
        // any(dl, dc) asks whether a remaining tile sits dl layers up, within one row, and either
        // within one column (dc 0) or exactly dc columns over. A tile never blocks itself, because
        // its own layer, or its own column, never fits these tests.
        Func<int, int, bool> any = (dl, dc) => left.Any(o => o.Layer == t.Layer + dl && Math.Abs(o.Row - t.Row) <= 1 &&
            (dc == 0 ? Math.Abs(o.Column - t.Column) <= 1 : o.Column == t.Column + dc));
        // Locked if anything overlaps from the layer above, or if both side neighbours exist. A
        // tile at column 10 with neighbours at 8 and 12 is locked; remove the one at 12 and it is
        // free.
        return !any(1, 0) && !(any(0, -2) && any(0, 2));
    }

    [Fact]
    public void TutorialSteps()
    {
        // Stops before the tutorial's last pair, so its final message is still on screen.
        Tutorial(false, false);
        Assert.Contains("LabelTutorialMessage: " + Text("tutorial last"), Run("show"));
        Run("tap 00-07-14", "tap 00-07-16", "wait 3");
        Assert.DoesNotContain("LabelTutorialMessage", Run("show"));
        Assert.False(Sm.TheTutorial.IsActive);
        // Once the tutorial ends, the game menu button shows and the puzzle menu button is hidden.
        Assert.Equal((true, false), (Sm.GoButtonMenu.activeSelf, Sm.GoButtonPuzzleMenu.activeSelf));

        Run("click ButtonNext", "wait 3");
        Match(Pairs()[0]);
        Match(Pairs()[0]);
        string hint = "LabelTutorialUndoMessage: " + Text("tutorial undo");
        Menu();
        Assert.Contains(hint, Run("show"));
        Menu("ButtonClose");
        // The undo hint is still there after the menu is closed and reopened; only an undo
        // dismisses it.
        Assert.Contains(hint, Menu() + Run("show"));
        // Tapping a tile of the second undo entry undoes that match, leaving one entry, and this
        // undo is what clears the hint.
        Run("tap " + Name(B.UndoList[1].TileA), "wait 2");
        string after = Menu() + Run("show");
        Assert.Equal(1, B.UndoList.Count);
        Assert.Contains("panel PanelLeftPuzzleMenu", after);
        Assert.DoesNotContain("LabelTutorialUndoMessage", after);
    }

    [Fact]
    public void SelectAndMatch()
    {
        Tutorial();
        Tile[] pair = Pairs()[0];
        Tile other = B.MatchableList.First(t => t.TileType != pair[0].TileType);
        // A locked tile whose lockers all lie on its own layer is held only by its sides, so it
        // stays locked through every tap below.
        Tile locked = B.BoardList.First(t => t.State == LOCKED && t.ListBeingLockedBy.All(o => o.Layer == t.Layer));
        Run("tap " + Name(pair[0]));
        Assert.Contains("tile " + pair[0].name + " " + pair[0].SpriteTile.spriteName + " selected tint 0 1 0", Run("show"));
        // Tapping a tile of another type moves the selection to it, which puts the first tile back
        // to OPEN. The tap on a locked tile only starts a shake; no move is made and the clock
        // stays at zero.
        Run("tap " + Name(other), "tap " + Name(locked));
        Assert.Equal(new[] { OPEN, SELECTED, LOCKED }, new[] { pair[0].State, other.State, locked.State });
        Assert.NotNull(locked.TweenShake);
        Assert.Equal((0, "00:00"), (B.UndoList.Count, Sm.TextTime.text));

        Run("tap " + Name(pair[0]), "tap " + Name(pair[1]), "wait 2");
        Assert.All(pair, t => Assert.Equal((MATCHED, B.TransformUndoList), (t.State, t.transform.parent)));
        Assert.Single(B.UndoList);
        // Matches left counts floor(n/2) for each type among the matchable tiles; a type with
        // three open tiles adds one.
        Assert.Equal(B.MatchableList.GroupBy(t => t.TileType).Sum(g => g.Count() / 2).ToString(), Sm.TextMatchesLeft.text);
        Assert.Equal((true, string.Format("00:{0:00}", (int)B.BoardTime)), (B.BoardTime >= 2f, Sm.TextTime.text));
    }

    [Fact]
    public void HintFreesMostOrShowsNoMoreMatches()
    {
        Tutorial();
        int most = B.CalculateHowManyTilesWillBeUnlocked(Pairs()[0]);
        Menu("ButtonHint");
        // The hint tints exactly two tiles cyan; they must share a type and free as many tiles as
        // the best pair.
        Tile[] hinted = B.BoardList.Where(t => t.SpriteTile.color == new Color(0, 1, 1, 1)).ToArray();
        Assert.Equal((2, hinted[0].TileType), (hinted.Length, hinted[1].TileType));
        Assert.Equal(most, B.CalculateHowManyTilesWillBeUnlocked(hinted));

        Play(false);
        // After this drag the no-more-matches panel is hidden, so the hint button can be pressed
        // again.
        DragUndoList(20);
        Assert.False(Shown(Sm.TransformPanelNoMoreMatches));
        Run("click PanelLeftPuzzleMenu/ButtonHint", "wait 1");
        // With nothing left to match, the hint brings the panel back, and the hint count stays at
        // 1 even though hint was pressed twice.
        Assert.Equal((true, 1), (Shown(Sm.TransformPanelNoMoreMatches), B.NumHintsUsed));
    }

    [Fact]
    public void ShuffleFromEitherMenu()
    {
        Tutorial();
        Match(Pairs()[0]);
        Match(Pairs()[0]);
        Run("wait 2");
        Menu("ButtonShuffle");
        // Shuffling deals only the 140 tiles still on the board (144 minus two pairs) and clears
        // the undo list.
        Assert.Equal((0, 140, 140), (B.UndoList.Count, B.NumTilesInBoard, Unmatched));
        Assert.Equal(NorvitiaPanel.PANEL_STATE.HIDING, Sm.ThePuzzleMenuBehaviour.PanelState);
        // Types are recorded so the second shuffle, from the game menu, can be shown to change the
        // deal.
        int[] types = B.BoardList.Select(t => t.TileType).ToArray();
        Run("wait 2");
        Shuffle();
        Assert.Equal(2, B.NumShufflesUsed);
        Assert.NotEqual(types, B.BoardList.Select(t => t.TileType).ToArray());
    }

    [Fact]
    public void UndoPutsBackThePairAndEveryLaterOne()
    {
        Tutorial();
        for (int i = 0; i < 3; i++) Match(Pairs()[0]);
        Run("wait 2");
        Menu();
        UndoMatch[] undo = B.UndoList.ToArray();
        float h = Sm.TheTileset.UndoListHeight;
        // The newest entry sits at 0 and each older one is one UndoListHeight lower: three entries
        // give -2h, -h and 0.
        Assert.Equal(new[] { -2 * h, -h, 0 }, undo.Select(u => u.TileA.transform.localPosition.y));
        DragUndoList(30);
        float y = B.TransformUndoList.localPosition.y;
        Assert.True(y > B.UndoListPositionStartY && y <= B.UndoListPositionEndY);

        // Undoing the second entry also undoes every later one, leaving only the first: 144 - 2 =
        // 142 tiles left.
        Run("tap " + Name(undo[1].TileB), "wait 2");
        Assert.Equal((undo[0], 1, 142), (B.UndoList[0], B.UndoList.Count, B.NumTilesLeft));
        Assert.All(undo.Skip(1).SelectMany(u => new[] { u.TileA, u.TileB }), t => Assert.Equal(
            (true, B.TransformTiles, t.OriginalPosition), (t.State != MATCHED, t.transform.parent, t.transform.localPosition)));
    }

    [Fact]
    public void RestartAsksThenResetsOrRedeals()
    {
        Tutorial();
        var types = B.BoardList.ToDictionary(t => t.name, t => t.TileType);
        Match(Pairs()[0]);
        Match(Pairs()[0]);
        Menu("ButtonRestart");
        // Restart first asks for confirmation, and the board is untouched until the player
        // confirms.
        Assert.Contains("LabelMessage: " + Text("RESTART BOARD MESSAGE"), Run("show"));
        Assert.Equal(2, B.UndoList.Count);
        Run("click GoButtonConfirm", "wait 2");
        // Without a shuffle, a restart keeps every tile's type at its name and only resets the
        // matches and the clock.
        Assert.Equal(types, B.BoardList.ToDictionary(t => t.name, t => t.TileType));
        Assert.Equal((0, 144, 0f), (B.UndoList.Count, Unmatched, B.BoardTime));

        Match(Pairs()[0]);
        Run("wait 2");
        Shuffle();
        Assert.Equal(142, B.NumTilesInBoard);
        Menu("ButtonRestart");
        Run("click GoButtonConfirm", "wait 3");
        // After a shuffle has shrunk the board to 142 tiles, a restart brings back all 144 and
        // clears the shuffle flag.
        Assert.Equal((144, false), (Unmatched, B.HasUsedShuffle));
    }

    [Fact]
    public void NoMoreMatchesPanel()
    {
        Tutorial();
        Play(false);
        Transform panel = Sm.TransformPanelNoMoreMatches;
        // Worst-first play ends stuck, and the panel then sits shown at y 0.
        Assert.Equal((true, 0f), (Shown(panel), panel.localPosition.y));
        UndoMatch last = B.UndoList.Last();
        Run("tap " + Name(last.TileA), "wait 2");
        Assert.False(Shown(panel));
        // Re-matching the undone pair gets stuck again and brings the panel back.
        Match(new[] { last.TileA, last.TileB });
        Run("wait 2");
        Assert.True(Shown(panel));
        Run("click PanelNoMoreMatches/ButtonShuffle", "wait 3");
        // The panel's own Shuffle hides it; NumMatches above 0 shows the new deal has open pairs.
        Assert.Equal((false, true), (Shown(panel), B.NumMatches > 0));
    }

    [Fact]
    public void FinishShowsStarsSavesReportsGoalsAndGoesNext()
    {
        Tutorial();
        Assert.Equal("standard/001", File);
        Play(true);
        string shown = Run("show");
        Assert.Contains("panel PanelFinished", shown);
        Assert.Contains("SpriteStars: stars-111", shown);
        Assert.Contains("panel PanelPopupMessage", shown);
        Assert.True(Globals.goalManager.GoalFastGamer1.Obtained);
        // The save packs the stars as the 10^8, 10^7 and 10^6 digits and the time in seconds below
        // them: three stars in 45 s gives 111000045.
        Assert.Equal(111000000 + (int)B.BoardTime, NorvitiaSave.GetInt("s.b.standard-001", -1));
        Run("click ButtonNext", "wait 3");
        Assert.Equal(("standard/002", Board.BOARD_STATE.PLAYING), (File, B.BoardState));
    }

    [Fact]
    public void PinchZoomsAndDragPansWithinLimits()
    {
        Tutorial();
        Transform board = B.transform;
        float fit = board.localScale.x;
        Run("pinch 30");
        // 30 pinch units add 0.3 to the fitted scale.
        Assert.Equal(fit + 0.3f, board.localScale.x, 3);
        Run("pinch 1000", "drag 600 400 200 100");
        // A large pinch stops at scale 2, and a positive drag then moves the board up and right.
        Assert.Equal((2f, true), (board.localScale.x, board.localPosition.x > 0 && board.localPosition.y > 0));
        Run("drag 600 400 -5000 0");
        // Panning stops at half the screen width times the extra scale (2 - fit), times the
        // background's scale.
        float room = Sm.tk2dCameraGame.ScreenExtents.width * (2f - fit) * B.TransformBackground.localScale.x / 2f;
        Assert.Equal(-(int)room, (int)board.localPosition.x);
        Run("pinch -1000");
        // Pinching all the way back restores the fitted scale and re-centres the board at zero.
        Assert.Equal((fit, Vector3.zero), (board.localScale.x, board.localPosition));
    }

    [Fact]
    public void LocksFollowTheRuleAndEveryRedealIsSolvable()
    {
        // The states worst-first play leads to, and the re-deals of what it leaves.
        Tutorial();
        for (int round = 0; round < 3; round++)
        {
            // The body runs before each Match, so every check sees the board as it is just before
            // the next worst-first match, up to 15 a round.
            for (int i = 0; i < 15 && Pairs().Count > 0; i++, Match(Pairs().Last()))
            {
                List<Tile> left = B.BoardList.Where(t => t.State != MATCHED).ToList();
                Assert.All(left, t => Assert.Equal(Free(t, left), t.State != LOCKED));
            }
            Run("wait 2");
            Shuffle();
            // Every shuffle must be solvable by the independent solver; on failure, the message
            // gives how many tiles were dealt.
            Assert.True(Solve(B.BoardList.ToList(), new HashSet<string>()), "deal of " + B.BoardList.Count);
        }
    }

    // Depth first, the pair leaving most tiles free first; a type with all its tiles free goes whole.
    static bool Solve(List<Tile> left, HashSet<string> seen)
    {
        // A type whose remaining tiles are all free can be cleared in any order, since removing
        // tiles only frees others, so it is taken out with no branching.
        for (IGrouping<int, Tile> g; (g = left.GroupBy(t => t.TileType).FirstOrDefault(k => k.All(t => Free(t, left)))) != null; )
            left = left.Where(t => t.TileType != g.Key).ToList();
        if (left.Count == 0) return true;
        // Gives up with false once more than 20000 states have been seen; a state met before,
        // keyed by the remaining names in order, is not searched again.
        if (seen.Count > 20000 || !seen.Add(string.Join(",", left.Select(t => t.name)))) return false;
        List<Tile> free = left.Where(t => Free(t, left)).ToList();
        // Tries each free same-type pair, the results that leave the most tiles free first; Any
        // stops at the first branch that solves.
        return free.SelectMany((a, i) => free.Skip(i + 1).Where(b => b.TileType == a.TileType)
            .Select(b => left.Where(t => t != a && t != b).ToList())).OrderByDescending(r => r.Count(t => Free(t, r))).Any(r => Solve(r, seen));
    }

    [Theory]
    [InlineData("", "111")]
    [InlineData("hint", "100")]
    [InlineData("shuffle", "101")]
    [InlineData("slow", "110")]
    public void StarsFromHintShuffleAndTime(string use, string stars)
    {
        Tutorial(false);
        // Restarts the finished tutorial board, whose star time is 20 s, so each row plays a short
        // board.
        Run("click ButtonRestart", "wait 3");
        int before = Globals.options.StarsCount;
        Assert.Equal((20, "standard/tutorial"), (B.StarTime, File));
        if (use == "hint") Menu("ButtonHint");
        if (use == "shuffle") Shuffle();
        Match(Pairs()[0]);
        // Waits past the 20 s star time, which costs the star the "slow" row expects to lose.
        if (use == "slow") Run("wait 21");
        Play(true);
        Assert.Contains("SpriteStars: stars-" + stars, Run("show"));
        // Stars earned add to the total, one per '1': "101" adds 2.
        Assert.Equal(before + stars.Count(c => c == '1'), Globals.options.StarsCount);
    }

    [Fact]
    public void TweenFliesATileAlongItsCurveAndCallsBackOnce()
    {
        host.Start(data);
        Run("click ButtonTutorialMessage", "wait 2", "tap 01-07-13", "tap 01-07-17");
        Tile a = B.BoardList.First(t => t.name.EndsWith("01-07-13"));
        KxSpline spline = a.GetComponent<KxSpline>();
        KxTweenSequence flight = B.ListAnimationTileMatch[0].TweenTileA;
        // Wraps the current step's callback and the sequence's completion to count how often each
        // runs, passing on to the originals.
        KxTween.Tween scaling = flight.currentKxTween;
        KxTween.Callback step = scaling.OnComplete;
        Action done = flight.onComplete;
        int steps = 0, calls = 0;
        scaling.OnComplete = () => { steps++; step(); };
        flight.onComplete = () => { calls++; done(); };
        Run("wait 0.3");
        Vector3 p = a.transform.position;
        // Mid-flight, the tile lies within 0.5 of a point sampled on the spline at 1001 even
        // steps.
        Assert.True(Enumerable.Range(0, 1001).Min(i => Vector3.Distance(spline.GetPoint(i / 1000f), p)) < 0.5f);
        // The tile is more than 5 units farther from the end point than the start is, so the curve
        // swings out rather than taking a straight line.
        Assert.True(Vector3.Distance(p, spline.Points[3]) > Vector3.Distance(spline.Points[0], spline.Points[3]) + 5f);

        Run("wait 2");
        // Each callback ran once, and the tile rests in the undo list at -UNDO_TILE_OFFSET with
        // the undo scale.
        Assert.Equal((1, 1, B.TransformUndoList, new Vector3(-Board.UNDO_TILE_OFFSET, 0, 0), Sm.TheTileset.UndoScale),
            (steps, calls, a.transform.parent, a.transform.localPosition, a.transform.localScale.x));
        Assert.Empty(a.GetComponents<MonoBehaviour>().Where(c => c is KxSpline || c is KxTween.Tween));
    }

    [Fact]
    public void ASequenceDestroyedByAStepCallbackRunsNoFurtherStep()
    {
        host.Start(data);
        GameObject go = new GameObject("Tweened");
        int done = 0;
        KxTweenSequence s = new KxTweenSequence(go, () => done++);
        // This step's callback destroys the sequence as soon as the step ends.
        s.Add(0.1f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(5, 0, 0), Color.white, 0, KxTween.Linear.EaseNone, seq => seq.Destroy());
        s.Add(0.1f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(9, 0, 0), Color.white, 0, KxTween.Linear.EaseNone);
        s.Play();
        Run("wait 1");
        // The second step never runs, so x stays at 5; the completion callback is not called, yet
        // isComplete reads true.
        Assert.Equal((5f, 0, true), (go.transform.localPosition.x, done, s.isComplete));
    }
}
