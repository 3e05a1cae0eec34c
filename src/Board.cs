/*
 * Runs one tile-matching board: it reads a layout of stacked tiles, deals pairs of types onto it
 * in an order that keeps a clearing sequence, and turns taps, drags and pinches into selections,
 * matches, undo scrolling and zoom. Each tile is held both in the BoardTiles grid and in
 * BoardList; CheckTileLocks decides from grid neighbours which tiles are free, and UpdateBoard
 * follows every match, undo and load with that check and a count of the pairs still available. A
 * match flies the pair into the undo column with tweens and records an UndoMatch, the tween
 * callbacks settle the tiles afterwards, and UndoTo plays the same path backwards. Progress goes
 * to and comes from NorvitiaSave keys, and when no pair is left the board is either redealt or
 * scored and closed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Board : NorvitiaMonoBehaviour
{
    public const int AD_BOARDS = 5;

    /// <summary>
    /// NONE is the state before any board is dealt; PLAYING is the only state in which Update runs
    /// the timer, tap detection and undo inertia; COMPLETED makes Tap, OnDrag and OnPinch return at
    /// once.
    /// </summary>
    public enum BOARD_STATE
    {
        NONE,
        PLAYING,
        COMPLETED
    }
    
    /// <summary>
    /// TransformTiles parents the tiles still on the board and TransformUndoList the matched pairs;
    /// tiles are reparented between the two as they are matched and undone. ColliderUndoList is
    /// resized by UpdateUndoList to cover the undo column, so a drag starting on it can be told
    /// apart from a board drag.
    /// </summary>
    public Transform TransformTiles;
    public Transform TransformUndoList;
    public Transform TransformBackground;
    public BoxCollider ColliderUndoList;

    /// <summary>
    /// Size of the BoardTiles grid. The lock checks treat a tile as two columns wide and also look
    /// one row up and down, so tiles can sit at half-tile offsets in this grid.
    /// </summary>
    public const int NUM_LAYERS = 9;
    public const int NUM_ROWS = 16;
    public const int NUM_COLUMNS = 36;
    /// <summary>
    /// LoadBoard splits board text on this exact pair, so text with bare line feeds would arrive as
    /// a single line and load no layers.
    /// </summary>
    public const string NEWLINE = "\r\n";

    /// <summary>
    /// Depths used in flight: MATCH_FLY_Z is added to the undo column's z for a pair being matched,
    /// MATCH_PARTICLE_Z places the match particles in front, and UNDO_FLY_Z is the local z of tiles
    /// flying back to the board.
    /// </summary>
    public const float MATCH_FLY_Z = -1f;
    public const float MATCH_PARTICLE_Z = -3.75f;
    /// <summary>
    /// UNDO_SPACE_WIDTH is the undo collider's width; UNDO_TILE_OFFSET is the x distance left and
    /// right of centre at which the two tiles of one undo row sit.
    /// </summary>
    public const float UNDO_SPACE_WIDTH = 90f;
    public const float UNDO_TILE_OFFSET = 16f;
    public const float UNDO_FLY_Z = -4.6f;

    /// <summary>
    /// Durations in seconds: phase 1 is the spline toward the meeting point plus the shrink, phase
    /// 2 the slide into the undo slot, and the quick time is the whole fade when QuickMatch is on.
    /// </summary>
    public const float MATCH_TIME_PHASE1 = 0.7f;
    public const float MATCH_TIME_PHASE2 = 0.6f;
    public const float MATCH_TIME_QUICK = 0.4f;

    /// <summary>
    /// Smallest size of the undo background sprite; its height grows by how far the undo list is
    /// dragged past its start.
    /// </summary>
    public const float UNDO_BACKGROUND_WIDTH = 72f;
    public const float UNDO_BACKGROUND_HEIGHT = 54f;

    public Transform PrefabTile;
    public Transform PrefabParticleMatch;

    /// <summary>
    /// Load casts a saved int straight to this enum, using 1 (ALL) when nothing is saved.
    /// </summary>
    public enum LIST_TYPE
    {
        ALL = 1,
        FINISHED = 2,
        UNFINISHED = 3,
    }

    /// <summary>
    /// MaxZoomOut is the smallest scale a pinch allows; StartBoard replaces the 1.0 with the
    /// fit-to-screen scale, and ClampBoardPosition measures the pan range from it. MaxZoomIn caps
    /// pinch zoom at twice the unit scale.
    /// </summary>
    private float MaxZoomOut = 1.0f;
    private float MaxZoomIn = 2.0f;

    /// <summary>
    /// Indexed [layer, row, column]; a tile is stored only at its own cell, and CanTileBeMoved
    /// reads neighbouring cells to find blockers.
    /// </summary>
    public Tile[,,] BoardTiles = new Tile[Board.NUM_LAYERS, Board.NUM_ROWS, Board.NUM_COLUMNS];
    /// <summary>
    /// BoardList holds every tile of the current board, matched or not, in load order;
    /// MatchableList is rebuilt by each CheckTileLocks call from tiles whose IsMatchable returns
    /// true; SpawnedList keeps the pooled tiles for ClearSpawnedItems to despawn.
    /// </summary>
    public List<Tile> BoardList = new List<Tile>();
    public List<Tile> MatchableList = new List<Tile>();
    public List<Tile> SpawnedList = new List<Tile>();
    /// <summary>
    /// Pairs still in their match tween. While it is non-empty, CreateBoard and an unforced Shuffle
    /// return without acting, and tapped tiles with MatchAnimation set are ignored.
    /// </summary>
    public List<TilePairAnimation> ListAnimationTileMatch = new List<TilePairAnimation>();

    /// <summary>
    /// BoardTime counts seconds of play and only advances once StartedTime is set by the first
    /// match; LastSetTime is the whole second last written to the clock text, so the text is
    /// rebuilt once per second rather than every frame.
    /// </summary>
    public float BoardTime;
    public bool StartedTime;
    public int LastSetTime;
    /// <summary>
    /// Bounding box of the tiles' OriginalPosition values, filled in by StartBoard and used to fit
    /// and centre the board.
    /// </summary>
    public Rect BoardSize = new Rect(0f, 0, 0, 0);

    /// <summary>
    /// UndoList is ordered oldest first; UpdateUndoList draws the last entry at the top.
    /// ListAnimationTileUndo holds pairs flying back to the board, and Tap does no hit test while
    /// it has entries.
    /// </summary>
    public List<UndoMatch> UndoList = new List<UndoMatch>();
    public List<TilePairAnimation> ListAnimationTileUndo = new List<TilePairAnimation>();
    /// <summary>
    /// HasUsedHint and HasUsedShuffle each cost a star in FinishedBoard. StarTime is the limit in
    /// seconds for the time star; -1 means StartBoard still has to compute it.
    /// </summary>
    public bool HasUsedHint;
    public bool HasUsedShuffle;
    public int StarTime;

    /// <summary>
    /// Fit scales from StartBoard, saved with the game. ResetScale is set by Shuffle so the next
    /// StartBoard reapplies these instead of refitting.
    /// </summary>
    private float OriginalBoardScale;
    private float OriginalBackgroundScale;
    private bool ResetScale;

    /// <summary>
    /// NumShufflesUsed also counts forced redeals, which do not set HasUsedShuffle; both counters
    /// are saved and sent with the completion analytics.
    /// </summary>
    public int NumShufflesUsed;
    public int NumHintsUsed;

    public Board.BOARD_STATE BoardState = Board.BOARD_STATE.NONE;
    /// <summary>
    /// NumTilesLeft counts tiles not yet matched, NumTilesInBoard the tiles in play (matched pairs
    /// removed by Shuffle are subtracted), and NumMatches the pairs that can be taken right now.
    /// </summary>
    public int NumTilesLeft;
    public int NumTilesInBoard;
    public int NumMatches;

    public tk2dSpriteCollectionData SpriteCollectionDataMain;

    /// <summary>
    /// isGenerating stays true from the start of GenerateBoard until FinishedGenerating runs after
    /// the drop animation. hitSound alternates the two tap sounds. failedGenerating allows one
    /// reload of the board file after a failed deal.
    /// </summary>
    public bool isGenerating;
    public bool hitSound;
    private bool failedGenerating;

    /// <summary>
    /// The undo list can be dragged between UndoListPositionStartY and UndoListPositionEndY.
    /// TweenUndoSpring is the running spring-back tween, and UndoListVelocity the inertia applied
    /// each frame by UpdatePlaying after a drag ends.
    /// </summary>
    public float UndoListPositionStartY;
    public float UndoListPositionEndY;
    public bool IsDraggingUndoList;
    public KxTween.Tween TweenUndoSpring;
    public float UndoListVelocity;
    public tk2dSlicedSprite SpriteUndoBackground;
    /// <summary>
    /// The one tile in SELECTED state, or null; a second tap of the same type matches it.
    /// </summary>
    public Tile SelectedTile;
    /// <summary>
    /// True only while a pinch is in progress; taps and drags are ignored meanwhile.
    /// </summary>
    public bool IsZooming;
    /// <summary>
    /// Tap detection state: UpdatePlaying sets DidTap and LastTapTime while the button is held,
    /// OnDrag sets DidOtherGesture, and a release without another gesture becomes a Tap.
    /// </summary>
    public float LastTapTime;
    public bool DidTap;
    public bool DidOtherGesture;

    /// <summary>
    /// The puzzle menu button is shown only while a board is being played.
    /// </summary>
    public void Show()
    {
        trans.gameObject.SetActive(true);
        SceneMain.Instance.GoUndoList.SetActive(true);
        SceneMain.Instance.GoButtonMenu.SetActive(true);
        SceneMain.Instance.GoButtonPuzzleMenu.SetActive(this.BoardState == Board.BOARD_STATE.PLAYING);
    }

    /// <summary>
    /// Does nothing unless a main panel is open, so the board stays visible when no panel is
    /// covering it.
    /// </summary>
    public void Hide()
    {
        if (SceneMain.Instance.CurrentMainPanel != null)
        {
            trans.gameObject.SetActive(false);
            SceneMain.Instance.GoUndoList.SetActive(false);
            SceneMain.Instance.GoButtonMenu.SetActive(false);
            SceneMain.Instance.GoButtonPuzzleMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Restores an in-progress board from the save: counters and scales first, then every tile from
    /// its saved cell, type and state, then the undo entries linked back to those tiles. The board
    /// is kept off screen until StartBoard places it.
    /// </summary>
    public void Load(NorvitiaSave.SaveType saveType)
    {
        // An exception anywhere inside ends Load without rethrowing.
        try
        {
            // Only the local save is restored from.
            if (saveType != NorvitiaSave.SaveType.Local)
            {
                return;
            }

            if (NorvitiaSave.GetBool("s.s.state", false, saveType))
            {
                string boardFile = NorvitiaSave.GetString("s.s.board", "", saveType);
                // A saved tutorial board is not resumed.
                if (boardFile == "standard/tutorial")
                {
                    return;
                }

                this.BoardState = Board.BOARD_STATE.PLAYING;
                // ClearBoard empties grid, lists and pool before the saved tiles are spawned into
                // them.
                this.ClearBoard();

                this.StartedTime = false;
                this.BoardTime = NorvitiaSave.GetFloat("s.s.time", 0f, saveType, NorvitiaSave.OverwriteWith.Lowest);
                // Truncated so the clock text shows the saved whole second and UpdatePlaying only
                // rewrites it when the next second starts.
                this.LastSetTime = (int)this.BoardTime;
                this.SetTimeText();
                this.HasUsedHint = NorvitiaSave.GetBool("s.s.usedhint", false, saveType);
                this.HasUsedShuffle = NorvitiaSave.GetBool("s.s.usedshuffle", false, saveType);
                this.StarTime = NorvitiaSave.GetInt("s.s.startime", -1, saveType);
                this.NumShufflesUsed = NorvitiaSave.GetInt("s.s.numshufflesused", 0, saveType);
                this.NumHintsUsed = NorvitiaSave.GetInt("s.s.numhintsused", 0, saveType);
                // When no value is saved the current scale is kept as the default.
                this.OriginalBoardScale = NorvitiaSave.GetFloat("s.s.boardscale", OriginalBoardScale, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
                this.OriginalBackgroundScale = NorvitiaSave.GetFloat("s.s.backgroundscale", OriginalBackgroundScale, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
                
                int boardListType = NorvitiaSave.GetInt("s.s.boardlist", 1, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
                SceneMain.Instance.TheBoardList.ListType = (LIST_TYPE)boardListType;
                SceneMain.Instance.TheBoardList.ShowList(SceneMain.Instance.TheBoardList.ListType);
                SceneMain.Instance.TheBoardList.SetCurrentBoard(boardFile);
                
                
                PathologicalGames.SpawnPool pool = PathologicalGames.PoolManager.Pools["PoolMain"];
                // Each entry is "layer-row-column-type-state"; for example "2-7-14-5-1" is a tile
                // of type 5 at layer 2, row 7, column 14, restored with state 1. Empty segments
                // from a stray separator are dropped by RemoveEmptyEntries.
                string[] tiles = NorvitiaSave.GetString("s.s.tiles", "", saveType).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tiles.Length; i++)
                {
                    string[] tile = tiles[i].Split(new string[] { "-" }, StringSplitOptions.None);
                    int layer = int.Parse(tile[0]);
                    int row = int.Parse(tile[1]);
                    int col = int.Parse(tile[2]);
                    int type = int.Parse(tile[3]);
                    int state = int.Parse(tile[4]);
                    Transform trans = pool.Spawn(this.PrefabTile);
                    trans.parent = this.TransformTiles;
                    // Names come out as "Tile 02-07-14", matching the names LoadBoard gives.
                    trans.name = string.Format("Tile {0:D2}-{1:D2}-{2:D2}", layer, row, col);
                    this.BoardTiles[layer, row, col] = trans.GetComponent<Tile>();
                    this.BoardTiles[layer, row, col].Setup(layer, row, col);
                    this.NumTilesInBoard++;

                    this.BoardTiles[layer, row, col].TileType = type;
                    // OriginalTileType is set to the same value so SetTileset can remap from it
                    // later.
                    this.BoardTiles[layer, row, col].OriginalTileType = type;
                    this.BoardTiles[layer, row, col].SetupSprite();
                    this.BoardTiles[layer, row, col].SetState((Tile.TILE_STATE)state);
                    this.BoardList.Add(this.BoardTiles[layer, row, col]);
                    this.SpawnedList.Add(this.BoardTiles[layer, row, col]);
                }

                // Starts from every restored tile; each undo entry below takes two off.
                this.NumTilesLeft = NumTilesInBoard;

                // Each entry is the six cell numbers of tile A then tile B; entries are in save
                // order, oldest first, so the undo column is rebuilt in the same order.
                string[] undos = NorvitiaSave.GetString("s.s.undos", "", saveType).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < undos.Length; j++)
                {
                    string[] undo = undos[j].Split(new string[] { "-" }, StringSplitOptions.None);
                    int layerA = int.Parse(undo[0]);
                    int rowA = int.Parse(undo[1]);
                    int colA = int.Parse(undo[2]);
                    int layerB = int.Parse(undo[3]);
                    int rowB = int.Parse(undo[4]);
                    int colB = int.Parse(undo[5]);

                    UndoMatch um = new UndoMatch();
                    um.TileA = this.BoardTiles[layerA, rowA, colA];
                    um.TileB = this.BoardTiles[layerB, rowB, colB];
                    um.TileA.UndoMatch = um;
                    um.TileB.UndoMatch = um;
                    // -1 marks an entry restored from the save rather than matched in this
                    // session.
                    um.TimeMatched = -1f;
                    this.UndoList.Add(um);

                    this.NumTilesLeft -= 2;
                }
                
                // Lays out the undo column, recomputes locks and the count of pairs left for the
                // restored tiles.
                this.UpdateBoard();
                // Parks the tiles far off screen; StartBoard later sets TransformTiles' position
                // and drops them into place.
                this.TransformTiles.SetY(5000f);

                // If the scene's late startup has not run yet, showing the board is left to a
                // later ShowLoadedBoard call.
                if (SceneMain.Instance.hasRunLateStartStartup)
                {
                    this.ShowLoadedBoard();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void ShowLoadedBoard()
    {
        // StartBoard overwrites OriginalBoardScale and OriginalBackgroundScale with a fresh fit,
        // so the saved values are read again afterwards.
        this.StartBoard(false);

        this.OriginalBoardScale = NorvitiaSave.GetFloat("s.s.boardscale", this.OriginalBoardScale, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
        this.OriginalBackgroundScale = NorvitiaSave.GetFloat("s.s.backgroundscale", this.OriginalBackgroundScale, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
    }

    public void Save()
    {
        // Written even when not playing, so the next Load sees false and restores nothing.
        NorvitiaSave.SetBool("s.s.state", this.BoardState == Board.BOARD_STATE.PLAYING);

        if (this.BoardState == Board.BOARD_STATE.PLAYING)
        {
            if (SceneMain.Instance.TheBoardList.CurrentBoardData != null)
                NorvitiaSave.SetString("s.s.board", SceneMain.Instance.TheBoardList.CurrentBoardData.BoardFile);
            NorvitiaSave.SetFloat("s.s.time", this.BoardTime);
            NorvitiaSave.SetBool("s.s.usedhint", this.HasUsedHint);
            NorvitiaSave.SetBool("s.s.usedshuffle", this.HasUsedShuffle);
            NorvitiaSave.SetInt("s.s.startime", this.StarTime);
            NorvitiaSave.SetInt("s.s.numshufflesused", this.NumShufflesUsed);
            NorvitiaSave.SetInt("s.s.numhintsused", this.NumHintsUsed);
            NorvitiaSave.SetFloat("s.s.boardscale", this.OriginalBoardScale);
            NorvitiaSave.SetFloat("s.s.backgroundscale", this.OriginalBackgroundScale);

            // A selected tile is saved as OPEN; this also clears the live selection.
            if (this.SelectedTile != null)
            {
                this.SelectedTile.SetState(Tile.TILE_STATE.OPEN);
                this.SelectedTile = null;
            }

            if (this.BoardList != null)
            {
                System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
                // Tiles are written with their original cell, current type and state as an int, in
                // BoardList order, so Load spawns the same set in the same order.
                for (int i = 0; i < BoardList.Count; i++)
                {
                    Tile tile = BoardList[i];
                    if (tile != null)
                    {
                        strBuild.AppendFormat("{0}-{1}-{2}-{3}-{4}",
                        tile.OriginalLayer, tile.OriginalRow, tile.OriginalColumn,
                        tile.TileType, (int)tile.State);
                        // A separator follows every entry except the one at the last index.
                        if (i != BoardList.Count - 1)
                            strBuild.Append("|");
                    }
                }
                NorvitiaSave.SetString("s.s.tiles", strBuild.ToString());
            }
            if (this.UndoList != null)
            {
                System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
                // Undo entries are written oldest first, using each tile's original cell so Load
                // can find it in the grid.
                for (int i = 0; i < UndoList.Count; i++)
                {
                    UndoMatch um = UndoList[i];
                    if (um != null)
                    {
                        strBuild.AppendFormat("{0}-{1}-{2}-{3}-{4}-{5}",
                        um.TileA.OriginalLayer, um.TileA.OriginalRow, um.TileA.OriginalColumn,
                        um.TileB.OriginalLayer, um.TileB.OriginalRow, um.TileB.OriginalColumn);
                        if (i != UndoList.Count - 1)
                            strBuild.Append("|");
                    }
                }
                NorvitiaSave.SetString("s.s.undos", strBuild.ToString());
            }
        }
    }

    // Custom Gestures -------------------------
    public void Tap(Vector2 pos)
    {
        // Called by UpdatePlaying when a press ends without another gesture. The tap is dropped
        // during a tutorial touch message, on a finished board, behind a main panel, mid-pinch,
        // and while undo tweens are still running.
        LastTapTime = Time.time;
        DidTap = false;

        if (SceneMain.Instance.TheTutorial.TutorialTouchMessage)
        {
            return;
        }

        if (this.BoardState == Board.BOARD_STATE.COMPLETED)
        {
            return;
        }

        if (SceneMain.Instance.CurrentMainPanel != null)
        {
            return;
        }

        if (!this.IsZooming)
        {
            Vector3 screenPosition = new Vector3(pos.x, pos.y, 0f);
            // Converts the touch to world space so the tile raycast starts at the same point the
            // player sees.
            Vector3 worldPosition = SceneMain.Instance.CameraGame.ScreenToWorldPoint(screenPosition);

            if (ListAnimationTileUndo.Count == 0)
            {
                CheckTileHitColliders(worldPosition);
            }
        }
    }

    // Custom Gestures -------------------------
    public void OnDrag(DragGesture gesture)
    {
        // World units per screen pixel, used to turn pixel deltas into movement; for example 768
        // units of screen height over 1536 pixels gives 0.5.
        float newScale = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height / SceneMain.Instance.CameraGame.pixelHeight;

        if (SceneMain.Instance.TheTutorial.TutorialTouchMessage)
        {
            return;
        }

        if (this.BoardState == Board.BOARD_STATE.COMPLETED)
        {
            return;
        }

        if (SceneMain.Instance.CurrentMainPanel != null)
        {
            return;
        }

        if (!this.IsZooming)
        {
            Vector3 screenPosition = new Vector3(gesture.Position.x, gesture.Position.y, 0f);
            Vector3 worldPosition = SceneMain.Instance.CameraGame.ScreenToWorldPoint(screenPosition);

            // A drag over the undo column scrolls the list only while the puzzle menu panel is
            // showing; otherwise such a drag moves nothing.
            if (CheckDragHitColliders(worldPosition) == ColliderUndoList)
            {
                if (SceneMain.Instance.ThePuzzleMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
                {
                    // The spring tween and any inertia are stopped so they do not fight the
                    // finger.
                    CleanSpringUndoList();
                    UndoListVelocity = 0f;
                    var pos = TransformUndoList.localPosition.y + gesture.DeltaMove.y * newScale;
                    pos = Mathf.Clamp(pos, UndoListPositionStartY, UndoListPositionEndY);
                    TransformUndoList.localPosition = new Vector3(TransformUndoList.localPosition.x, pos, TransformUndoList.localPosition.z);
                    IsDraggingUndoList = true;
                    DidOtherGesture = true;
                    // The background stretches by the drag distance: 30 units past the start gives
                    // 54 + 30 = 84, and anything below the start stays at 54.
                    float barHeight = UNDO_BACKGROUND_HEIGHT + (pos - UndoListPositionStartY);
                    SpriteUndoBackground.dimensions = new Vector2(UNDO_BACKGROUND_WIDTH, barHeight < UNDO_BACKGROUND_HEIGHT ? UNDO_BACKGROUND_HEIGHT : barHeight);
                    SceneMain.Instance.HidePanelNoMoreMatches(false);
                }
            }
            else if (!IsDraggingUndoList)
            {
                // The board is panned, then ClampBoardPosition pulls it back inside the range
                // allowed at the current zoom.
                Vector3 newPos = trans.localPosition += new Vector3(gesture.DeltaMove.x * newScale, gesture.DeltaMove.y * newScale, 0f);
                ClampBoardPosition(newPos);
            }
        }

        // On release the last frame's delta becomes the undo list's inertia, which UpdatePlaying
        // decays.
        if (gesture.State == GestureRecognitionState.Ended)
        {
            if(IsDraggingUndoList)
            {
                UndoListVelocity = gesture.DeltaMove.y * newScale;
            }
            IsDraggingUndoList = false;
        }
    }

    // Custom Gestures -------------------------
    public void OnPinch(PinchGesture gesture)
    {
        if (SceneMain.Instance.TheTutorial.TutorialTouchMessage)
        {
            return;
        }

        if (this.BoardState == Board.BOARD_STATE.COMPLETED)
        {
            return;
        }

        // The first pinch event only starts the gesture and is not applied.
        if (gesture.State == GestureRecognitionState.Started)
        {
            return;
        }

        if (SceneMain.Instance.CurrentMainPanel != null)
        {
            return;
        }

        // Delta is scaled four times stronger on PC; a delta of 40 on mobile adds 40 * 0.0025 =
        // 0.1 to the scale.
        float newScale = trans.localScale.x + (gesture.Delta * (Globals.IsPcBuild() ? 0.01f : 0.0025f));
        newScale = Mathf.Clamp(newScale, this.MaxZoomOut, this.MaxZoomIn);
        trans.localScale = new Vector3(newScale, newScale, newScale);
        // The pan range depends on the scale, so the position is clamped again after zooming.
        this.ClampBoardPosition(trans.localPosition);

        // Cleared by any state other than InProgress, which lets taps and drags through again.
        this.IsZooming = gesture.State == GestureRecognitionState.InProgress;
    }

    /// <summary>
    /// Limits panning to the extra area a zoom creates: at MaxZoomOut the range is zero and the
    /// board is pinned to (0, 0). With a screen 1024 wide, scale 1.5, MaxZoomOut 1 and background
    /// scale 1, the width is 1024 * 0.5 = 512 and x is held within -256 to 256. Coordinates are
    /// truncated to whole units.
    /// </summary>
    private void ClampBoardPosition(Vector3 newPos)
    {
        float xZoomSpace = trans.localScale.x - this.MaxZoomOut;

        float soloWidth = SceneMain.Instance.tk2dCameraGame.ScreenExtents.width * xZoomSpace * this.TransformBackground.localScale.x;
        float soloHeight = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height * xZoomSpace * this.TransformBackground.localScale.y;
        Rect boardSize = new Rect(-(soloWidth / 2.0f), -(soloHeight / 2.0f), soloWidth, soloHeight);
        newPos = new Vector3((int)Mathf.Clamp(newPos.x, boardSize.xMin, boardSize.xMax), (int)Mathf.Clamp(newPos.y, boardSize.yMin, boardSize.yMax), newPos.z);

        trans.localPosition = newPos;
    }

    /// <summary>
    /// Returns the first collider hit by a ray from the point along +z, or null when nothing is
    /// hit.
    /// </summary>
    private Collider CheckDragHitColliders(Vector3 position)
    {
        RaycastHit hit;
        if (Physics.Raycast(position, Vector3.forward, out hit))
        {
            return hit.collider;
        }

        return null;
    }

    /// <summary>
    /// Resolves a tap into selecting, matching, undoing or shaking tiles. Hits are sorted so the
    /// most reachable tile is looked at first, and the first unlocked tile in that order decides
    /// the action. Any exception inside is caught and the tap is dropped.
    /// </summary>
    private void CheckTileHitColliders(Vector3 position)
    {
        try
        {
            {
                RaycastHit hitTop;
                // A hit on the layer given by mask 256, other than the two menu buttons, takes the
                // tap and no tile is checked.
                if (Physics.Raycast(position, Vector3.forward, out hitTop, float.PositiveInfinity, 256) && hitTop.collider != null && hitTop.collider.name != SceneMain.Instance.GoButtonMenu.name && hitTop.collider.name != SceneMain.Instance.GoButtonPuzzleMenu.name)
                {
                    return;
                }
            }

            RaycastHit[] hits = Physics.RaycastAll(position, Vector3.forward);
            if (hits != null && hits.Length > 0)
            {
                Tile secondSelectedTile = null;
                Tile lockedTile = null;

                bool didMatch = false;
                bool hasHit = false;
                bool hasShownLockedTile = false;
                bool hasHitMatched = false;

                List<RaycastHit> sortedHits = new List<RaycastHit>(hits);
                // Colliders without a Tile sort first. Tiles sort by priority, highest first:
                // layer, plus 1 if unlocked, plus the inverse of the 2D distance to the collider
                // centre. A locked layer-2 tile 10 units away scores 2.1 and an open layer-1 tile
                // 5 units away scores 2.2, so the open tile is tried first.
                sortedHits.Sort((x, y) =>
                {
                    Tile tileX = x.transform.GetComponent<Tile>();
                    Tile tileY = y.transform.GetComponent<Tile>();
                    if (tileX == null)
                    {
                        return -1;
                    }
                    if (tileY == null)
                    {
                        return 1;
                    }

                    float priorityX = tileX.Layer + (tileX.State == Tile.TILE_STATE.LOCKED ? 0f : 1f) + 1f / Vector2.Distance(position, x.collider.bounds.center);
                    float priorityY = tileY.Layer + (tileY.State == Tile.TILE_STATE.LOCKED ? 0f : 1f) + 1f / Vector2.Distance(position, y.collider.bounds.center);
                    return priorityY.CompareTo(priorityX);
                });

                // Locked tiles are only remembered for a shake; the first tile that is not locked
                // ends the search by selecting, matching or undoing.
                for (int i = 0; i < sortedHits.Count; ++i)
                {
                    RaycastHit hit = sortedHits[i];
                    if (hit.collider != null && hit.collider.tag == "Tile")
                    {
                        Tile tile = hit.collider.gameObject.GetComponent<Tile>();
                        // Tiles still in their match tween are skipped.
                        if (tile != null && tile.MatchAnimation == null)
                        {
                            hasHit = true;

                            if (tile.State == Tile.TILE_STATE.LOCKED)
                            {
                                if (lockedTile == null)
                                {
                                    lockedTile = tile;
                                }
                                hasShownLockedTile = true;
                            }
                            else
                            {
                                hasHitMatched = true;
                                // Tapping a tile already in the undo column undoes back to and
                                // including its pair, but only while the puzzle menu panel is
                                // showing; either way the search stops here.
                                if (tile.State == Tile.TILE_STATE.MATCHED)
                                {
                                    //board panel is visible, undo to this tile
                                    if (SceneMain.Instance.ThePuzzleMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
                                    {
                                        this.StopAllTileMatchAnimations();
                                        this.UndoTo(tile.UndoMatch);
                                    }
                                    break;
                                }
                                else if (this.SelectedTile == null)
                                {
                                    this.SelectedTile = tile;
                                    this.SelectedTile.SetState(Tile.TILE_STATE.SELECTED);
                                    this.SelectedTile.CreateSelectedZoom();
                                    this.PlayTileHitSound();
                                    break;
                                }
                                else if (this.SelectedTile != tile)
                                {
                                    // Same type as the selected tile makes the match, refreshes
                                    // locks and may autosave.
                                    if (this.SelectedTile.TileType == tile.TileType)
                                    {
                                        this.CreateMatch(this.SelectedTile, tile);
                                        this.SelectedTile = null;
                                        this.UpdateBoard();
                                        AutoSaveBoard();
                                        didMatch = true;
                                        break;
                                    }
                                    else if (secondSelectedTile == null)
                                    {
                                        secondSelectedTile = tile;
                                    }
                                }
                            }
                        }
                    }
                }

                // Locked tiles shake, together with every tile recorded as blocking the first of
                // them, only if no unlocked tile was hit.
                if (hasShownLockedTile && !hasHitMatched)
                {
                    if (lockedTile != null)
                    {
                        for (int i = 0; i < lockedTile.ListBeingLockedBy.Count; ++i)
                        {
                            Tile blocker = lockedTile.ListBeingLockedBy[i];
                            if (blocker != null)
                            {
                                blocker.CreateTweenShake();
                            }
                        }

                        lockedTile.CreateTweenShake();
                    }
                }

                // Compared as ints so a fraction of a unit away from the start does not start
                // another spring.
                if (hasHit && (int)TransformUndoList.localPosition.y != (int)this.UndoListPositionStartY)
                {
                    this.SpringUndoListTo(this.UndoListPositionStartY);
                }

                if (!didMatch)
                {
                    // With no match made, the selection moves to the fallback tile.
                    if (secondSelectedTile != null)
                    {
                        this.SelectedTile.SetState(Tile.TILE_STATE.OPEN);
                        this.SelectedTile = secondSelectedTile;
                        this.SelectedTile.SetState(Tile.TILE_STATE.SELECTED);
                        this.SelectedTile.CreateSelectedZoom();
                        this.PlayTileHitSound();
                    }
                }
            }

            // After any tap the bar panels are activated again, and with no board dealt the game
            // menu is opened when it is hidden and the no-more-matches panel is not showing.
            if (SceneMain.Instance.CurrentExtraBarPanel != null && SceneMain.Instance.TransformPanelNoMoreMatches.gameObject.activeSelf == false)
            {
                SceneMain.Instance.CurrentExtraBarPanel.Activate();
            }
            if (SceneMain.Instance.CurrentBarPanel != null)
            {
                SceneMain.Instance.CurrentBarPanel.Activate();
            }
            else if (this.BoardState == Board.BOARD_STATE.NONE && SceneMain.Instance.TheGameMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.HIDING && SceneMain.Instance.TransformPanelNoMoreMatches.gameObject.activeSelf == false)
            {
                SceneMain.Instance.TheGameMenuBehaviour.Activate();
            }
        }
        catch (Exception)
        {
        }
    }

	public void AutoSaveBoard(){
		// Counts matched tiles, not pairs, so the save runs after every 20 pairs: 80 matched tiles
		// saves, 82 does not.
		int numMatched = NumTilesInBoard - NumTilesLeft;
		if(numMatched >= 40 && numMatched % 40 == 0){
			Globals.saveManager.Save(false, true);
			PlayerPrefs.Save();
		}
	}

    public void UpdateTilesetStates()
    {
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            Tile tile = this.BoardList[i];
            if (tile != null)
            {
                // Each tile's own state is passed back to SetState, so whatever SetState does for
                // that state runs again.
                tile.SetState(tile.State);
            }
        }
    }

    public void SetTileset()
    {
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            Tile tile = this.BoardList[i];
            if (tile != null)
            {
                // Types are remapped to fit a tileset with fewer images. Types are 1-based, so the
                // modulo is taken of the type minus one and the one is added back; a result of 0
                // still becomes 1. For example, with 36 images type 40 becomes 4 and type 36 stays
                // 36. OriginalTileType is kept, so switching back restores the dealt types.
                tile.TileType = (tile.OriginalTileType - 1) % SceneMain.Instance.TheTileset.NumTiles + 1;
                if (tile.TileType == 0)
                {
                    tile.TileType = 1;
                }

                tile.SetupSprite();
                tile.CalculateOriginalPosition();
            }
        }
    }

    private void PlayTileHitSound()
    {
        // Alternates between the two hit sounds on each call.
        SceneMain.Instance.PlaySoundClip(this.hitSound ? SceneMain.Instance.TheSoundCore.SoundTileHit1 : SceneMain.Instance.TheSoundCore.SoundTileHit2);
        this.hitSound = !this.hitSound;
    }

    private IEnumerator CreateParticleMatch(Vector3 pos)
    {
        // Waits until just before phase 1 ends, 0.7 - 0.05 = 0.65 seconds, so the burst appears as
        // the pair meets.
        yield return new WaitForSeconds(MATCH_TIME_PHASE1 - 0.05f);
        Vector3 position = pos;
        position.z = MATCH_PARTICLE_Z;
        var spawn = PathologicalGames.PoolManager.Pools["PoolMain"].Spawn(this.PrefabParticleMatch.gameObject.GetComponent<ParticleSystem>(), position, Quaternion.identity);
		// A pooled particle system may still hold old particles, so it is stopped and cleared
		// before playing.
		spawn.Stop(true);
		spawn.Clear(true);
		spawn.Play(true);
    }

    /// <summary>
    /// Starts the match animation for a pair, marks both tiles MATCHED, appends an UndoMatch and
    /// starts the clock. The tween callbacks later place the tiles in the undo column; until then
    /// the entry's IsFlying keeps UpdateUndoList from moving them.
    /// </summary>
    public void CreateMatch(Tile a, Tile b)
    {
        this.StartedTime = true;
        // Counted at once, not when the animation ends, so CheckMatchesLeft and AutoSaveBoard see
        // the new total.
        this.NumTilesLeft -= 2;

        // Quick mode only fades both sprites to invisible in place under the undo column;
        // TweenCompletedTileMatch sets their colour back to white.
        if (Globals.options.QuickMatch)
        {
            TilePairAnimation animation = new TilePairAnimation();
            animation.TileA = a;
            animation.TileB = b;
            animation.TileA.trans.parent = TransformUndoList;
            animation.TileB.trans.parent = TransformUndoList;
            animation.TileA.trans.SetZ(TransformUndoList.position.z + MATCH_FLY_Z);
            animation.TileB.trans.SetZ(TransformUndoList.position.z + MATCH_FLY_Z);
            animation.TweenTileA = new KxTweenSequence(animation.TileA.SpriteTile.gameObject, this.TweenCompletedTileMatch);
            animation.TweenTileB = new KxTweenSequence(animation.TileB.SpriteTile.gameObject, this.TweenCompletedTileMatch);
            animation.TweenTileA.Add(Board.MATCH_TIME_QUICK, KxTweenItem.KXTWEENITEM_TYPE.SPRITECOLOR, Vector3.zero, Globals.COLOR_INVISIBLE, 0, KxTween.Quadratic.EaseIn);
            animation.TweenTileB.Add(Board.MATCH_TIME_QUICK, KxTweenItem.KXTWEENITEM_TYPE.SPRITECOLOR, Vector3.zero, Globals.COLOR_INVISIBLE, 0, KxTween.Quadratic.EaseIn);
            animation.TweenTileA.Play();
            animation.TweenTileB.Play();
            this.ListAnimationTileMatch.Add(animation);

            a.MatchAnimation = animation;
            b.MatchAnimation = animation;
        }
        else
        {
            TilePairAnimation animation = new TilePairAnimation();
            animation.TileA = a;
            animation.TileB = b;
            animation.TileA.trans.SetZ(TransformUndoList.position.z + MATCH_FLY_Z);
            animation.TileB.trans.SetZ(TransformUndoList.position.z + MATCH_FLY_Z);

            // Normal mode: each tile swings 80 units outward on its own side, then in toward the
            // midpoint, stopping MatchOffset short of it. With A at x 100, B at x 300 and an
            // offset of 10, A goes through 20 and ends at 190, B through 380 and ends at 210.
            float offset = SceneMain.Instance.TheTileset.MatchOffset;
            Vector3 posA = animation.TileA.trans.position;
            Vector3 posB = animation.TileB.trans.position;
            Vector3 posA1 = Vector3.zero;
            Vector3 posB1 = Vector3.zero;
            Vector3 posA2 = Vector3.zero;
            Vector3 posB2 = Vector3.zero;

            float offsetA = 0f;
            float offsetB = 0f;
            float zA = 0f;
            float zB = 0f;

            if (posA.x < posB.x)
            {
                posA1.x = posA.x - 80f;
                posB1.x = posB.x + 80f;
                offsetA = -offset;
                offsetB = offset;
                zA = 0f;
                zB = 0.01f;//for some reason need to add random stacking value so they don't show behind other tiles in rare case tween keeps it hovering above
            }
            else
            {
                posA1.x = posA.x + 80f;
                posB1.x = posB.x - 80f;
                offsetA = offset;
                offsetB = -offset;
                zA = 0.01f;
                zB = 0f;
            }

            posA2 = Vector2.Lerp(posA, posB, 0.5f);
            posB2 = posA2;

            posA2.x += offsetA;
            posB2.x += offsetB;
            // The outward waypoints share the meeting point's y, so each tile rises or falls to
            // the midpoint's height while swinging out.
            posA1.y = posA2.y;
            posB1.y = posB2.y;

            posA.z = TransformUndoList.position.z + MATCH_FLY_Z + zA;
            posB.z = TransformUndoList.position.z + MATCH_FLY_Z + zB;
            posA1.z = TransformUndoList.position.z + MATCH_FLY_Z + zA;
            posB1.z = TransformUndoList.position.z + MATCH_FLY_Z + zB;
            posA2.z = TransformUndoList.position.z + MATCH_FLY_Z + zA;
            posB2.z = TransformUndoList.position.z + MATCH_FLY_Z + zB;

            //get scale to add to sequence of tween
            float scaleA = SceneMain.Instance.TheTileset.UndoScale;
            Vector3 sA = new Vector3(scaleA, scaleA, scaleA);

            //get scale
            var tempParentA = animation.TileA.trans.parent;
            var tempScaleA = animation.TileA.trans.localScale;
            animation.TileA.trans.parent = this.TransformUndoList;
            animation.TileA.trans.localScale = sA;
            animation.TileA.trans.parent = tempParentA;
            sA = animation.TileA.trans.localScale;
            animation.TileA.trans.localScale = tempScaleA;

            // The start and outward points are passed twice and once respectively, giving a
            // four-point spline that holds the outward swing before curving in.
            KxSpline.Add(animation.TileA.gameObject, Board.MATCH_TIME_PHASE1, new Vector3[] { posA, posA1, posA1, posA2 }, KxTween.Quadratic.EaseIn, null);
            KxSpline.Add(animation.TileB.gameObject, Board.MATCH_TIME_PHASE1, new Vector3[] { posB, posB1, posB1, posB2 }, KxTween.Quadratic.EaseIn, null);
            animation.TweenTileA = new KxTweenSequence(animation.TileA.gameObject, this.TweenCompletedTileMatch);
            animation.TweenTileB = new KxTweenSequence(animation.TileB.gameObject, this.TweenCompletedTileMatch);
            // Shrinks over phase 1 after a 0.05 second delay; when this step finishes
            // TweenScaleTileOnComplete reparents the tile to the undo column.
            animation.TweenTileA.Add(Board.MATCH_TIME_PHASE1, KxTweenItem.KXTWEENITEM_TYPE.SCALE, sA, Color.white, 0.05f, KxTween.Quadratic.EaseIn, this.TweenScaleTileOnComplete);
            animation.TweenTileB.Add(Board.MATCH_TIME_PHASE1, KxTweenItem.KXTWEENITEM_TYPE.SCALE, sA, Color.white, 0.05f, KxTween.Quadratic.EaseIn, this.TweenScaleTileOnComplete);

            StartCoroutine(CreateParticleMatch(Vector2.Lerp(posA, posB, 0.5f)));

            // Phase 2 slides each tile to its own side of an undo row, local to the undo column
            // after the reparent: the left tile to -16, the right to +16.
            if (posA.x < posB.x)
            {
                offsetA = -Board.UNDO_TILE_OFFSET;
                offsetB = Board.UNDO_TILE_OFFSET;
            }
            else
            {
                offsetA = Board.UNDO_TILE_OFFSET;
                offsetB = -Board.UNDO_TILE_OFFSET;
            }

            animation.TweenTileA.Add(Board.MATCH_TIME_PHASE2, KxTweenItem.KXTWEENITEM_TYPE.POSITION,
                                     new Vector3(offsetA, 0f, Board.MATCH_FLY_Z + zA), Color.white, 0,
                                     KxTween.Sine.EaseInOut);
            animation.TweenTileB.Add(Board.MATCH_TIME_PHASE2, KxTweenItem.KXTWEENITEM_TYPE.POSITION,
                                     new Vector3(offsetB, 0f, Board.MATCH_FLY_Z + zB), Color.white, 0,
                                     KxTween.Sine.EaseInOut);
            animation.TweenTileA.Play();
            animation.TweenTileB.Play();
            this.ListAnimationTileMatch.Add(animation);

            a.MatchAnimation = animation;
            b.MatchAnimation = animation;
        }

        // MATCHED is set after the tweens are made; CheckTileLocks and IsTileTypeSet then treat
        // both cells as empty.
        a.SetState(Tile.TILE_STATE.MATCHED);
        b.SetState(Tile.TILE_STATE.MATCHED);

        UndoMatch undo = new UndoMatch();
        undo.TileA = a;
        undo.TileB = b;
        undo.TileA.UndoMatch = undo;
        undo.TileB.UndoMatch = undo;
        // IsFlying keeps UpdateUndoList from snapping these tiles into place until both tweens
        // finish.
        undo.IsFlying = true;
        undo.TimeMatched = Time.time;
        this.UndoList.Add(undo);

        this.UpdateUndoList();

        // Matches on the tutorial board are not reported to the goal manager.
        if (SceneMain.Instance.TheBoardList.CurrentBoardData != SceneMain.Instance.TheBoardGroupList.TutorialBoardData)
        {
            Globals.goalManager.SetMatchedTile(this.UndoList);
        }

        if (SceneMain.Instance.CurrentBarPanel == null && Globals.options.QuickMatch == false)
        {
            SceneMain.Instance.ShowUndoList();
        }

        SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundTileMatch);
        if (Globals.options.QuickMatch == false)
        {
            // The second sound is timed to play 0.1 seconds before phase 1 ends; quick mode has
            // only the first.
            Invoke("PlaySoundTileMatch2", Board.MATCH_TIME_PHASE1 - 0.1f);
        }

        if (SceneMain.Instance.TheTutorial.TutorialMatchMessage)
        {
            SceneMain.Instance.TheTutorial.Match();
        }

        if (SceneMain.Instance.TheTutorial.TutorialLastMessage)
        {
            SceneMain.Instance.TheTutorial.LastMatch();
        }
    }

    /// <summary>
    /// Reparents a shrunk tile to the undo column so its phase-2 position tween is measured in that
    /// column's space.
    /// </summary>
    void TweenScaleTileOnComplete(KxTweenSequence kts)
    {
        if (kts != null && kts.target != null)
        {
            kts.target.transform.parent = this.TransformUndoList;
        }
    }

    public void PlaySoundTileMatch2()
    {
        SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundTileMatch2);
    }

    /// <summary>
    /// Drops the bookkeeping of every running match animation so an undo can take those tiles
    /// straight away; the tweens themselves are not touched here.
    /// </summary>
    public void StopAllTileMatchAnimations()
    {
        for (int i = 0; i < this.ListAnimationTileMatch.Count; ++i)
        {
            TilePairAnimation anim = this.ListAnimationTileMatch[i];
            if (anim != null)
            {
                anim.TileA.MatchAnimation = null;
                anim.TileB.MatchAnimation = null;
                // The pair is already in the undo list since CreateMatch; it only stops flying.
                anim.TileA.UndoMatch.IsFlying = false;
            }
        }
        this.ListAnimationTileMatch.Clear();
    }

    /// <summary>
    /// Called whenever any undo tween finishes; only pairs whose two tweens are both complete are
    /// settled. Each settled tile returns OPEN to its place under TransformTiles at unit scale, and
    /// once no pair is left in flight UpdateBoard relocks the board.
    /// </summary>
    public void TweenCompletedTileUndo()
    {
        // Finished pairs are collected first and removed afterwards, so the list is not changed
        // while it is being iterated.
        List<TilePairAnimation> toRemove = new List<TilePairAnimation>();
        for (int i = 0; i < this.ListAnimationTileUndo.Count; ++i)
        {
            TilePairAnimation anim = this.ListAnimationTileUndo[i];
            if (anim != null)
            {
                if (anim.TweenTileA.isComplete && anim.TweenTileB.isComplete)
                {
                    toRemove.Add(anim);
                    anim.TileA.SetState(Tile.TILE_STATE.OPEN);
                    anim.TileB.SetState(Tile.TILE_STATE.OPEN);
                    anim.TileA.trans.parent = TransformTiles;
                    anim.TileB.trans.parent = TransformTiles;
                    anim.TileA.trans.localPosition = anim.TileA.OriginalPosition;
                    anim.TileB.trans.localPosition = anim.TileB.OriginalPosition;
                    anim.TileA.trans.localScale = Vector3.one;
                    anim.TileB.trans.localScale = Vector3.one;
                    anim.TileA.UndoMatch = null;
                    anim.TileB.UndoMatch = null;
                }
            }
        }

        for (int i = 0; i < toRemove.Count; ++i)
        {
            this.ListAnimationTileUndo.Remove(toRemove[i]);
        }

        if (this.ListAnimationTileUndo.Count == 0)
        {
            this.UpdateBoard();
        }
    }

    /// <summary>
    /// Called whenever any match tween finishes; only pairs whose two tweens are complete are
    /// settled, after which UpdateUndoList places them in their rows.
    /// </summary>
    public void TweenCompletedTileMatch()
    {
        List<TilePairAnimation> toRemove = new List<TilePairAnimation>();
        for (int i = 0; i < this.ListAnimationTileMatch.Count; ++i)
        {
            TilePairAnimation anim = this.ListAnimationTileMatch[i];
            if (anim != null)
            {
                if (anim.TweenTileA.isComplete && anim.TweenTileB.isComplete)
                {
                    toRemove.Add(anim);
                    anim.TileA.MatchAnimation = null;
                    anim.TileB.MatchAnimation = null;
                    if (Globals.options.QuickMatch)
                    {
                        anim.TileA.SpriteTile.color = Color.white;
                        anim.TileB.SpriteTile.color = Color.white;
                    }
                    anim.TileA.UndoMatch.IsFlying = false;
                }
            }
        }
        for (int i = 0; i < toRemove.Count; ++i)
        {
            this.ListAnimationTileMatch.Remove(toRemove[i]);
        }

        this.UpdateUndoList();

        // The undo column is hidden again only in normal mode, once no match animation is left, no
        // extra bar panel is open and the no-more-matches panel is hidden.
        if (!Globals.options.QuickMatch && SceneMain.Instance.CurrentExtraBarPanel == null && ListAnimationTileMatch.Count == 0 && SceneMain.Instance.TransformPanelNoMoreMatches.gameObject.activeSelf == false)
        {
            SceneMain.Instance.HideUndoList();
        }
    }

    /// <summary>
    /// Order matters: CheckTileLocks rebuilds MatchableList, which CheckMatchesLeft then counts,
    /// and the text shows the new count.
    /// </summary>
    public void UpdateBoard()
    {
        this.UpdateUndoList();

        List<Tile> freeTiles = this.CheckTileLocks(this.BoardList);
        this.CheckMatchesLeft(freeTiles);

        this.SetMatchesLeftText();
    }

    /// <summary>
    /// Stops any spring tween so a new one or a drag does not compete with it.
    /// </summary>
    public void CleanSpringUndoList()
    {
        if (this.TweenUndoSpring != null)
        {
            this.TweenUndoSpring.Stop();
            this.TweenUndoSpring = null;
        }
    }

    public void SpringUndoListTo(float toPositionY)
    {
        this.CleanSpringUndoList();
        // Eases the undo column to the given y over one second, keeping x and z.
        this.TweenUndoSpring = KxTween.Sine.EaseOutSine(KxTween.TweenXYZ.Add(TransformUndoList.gameObject, 1f, new Vector3(TransformUndoList.localPosition.x, toPositionY, TransformUndoList.localPosition.z)));
    }

    /// <summary>
    /// Undoes matches from the newest back to and including toUndoMatch; if that entry is not in
    /// the list, every match is undone. Each pair flies back for one second and is settled by
    /// TweenCompletedTileUndo. The tutorial step is only advanced when removeTutorial is true.
    /// </summary>
    public void UndoTo(UndoMatch toUndoMatch, bool removeTutorial = true)
    {
        List<UndoMatch> toRemove = new List<UndoMatch>();
        this.UnselectSelectedTile();

        for (int i = UndoList.Count - 1; i >= 0; i--)
        {
            UndoMatch um = UndoList[i];
            toRemove.Add(um);

            // A tile whose cell has changed is put back at its original cell and the grid entry
            // restored.
            if (um.TileA.Layer != um.TileA.OriginalLayer || um.TileA.Row != um.TileA.OriginalRow || um.TileA.Column != um.TileA.OriginalColumn)
            {
                um.TileA.Layer = um.TileA.OriginalLayer;
                um.TileA.Row = um.TileA.OriginalRow;
                um.TileA.Column = um.TileA.OriginalColumn;
                um.TileA.CalculateOriginalPosition();
                this.BoardTiles[um.TileA.Layer, um.TileA.Row, um.TileA.Column] = um.TileA;
            }

            if (um.TileB.Layer != um.TileB.OriginalLayer || um.TileB.Row != um.TileB.OriginalRow || um.TileB.Column != um.TileB.OriginalColumn)
            {
                um.TileB.Layer = um.TileB.OriginalLayer;
                um.TileB.Row = um.TileB.OriginalRow;
                um.TileB.Column = um.TileB.OriginalColumn;
                um.TileB.CalculateOriginalPosition();
                this.BoardTiles[um.TileB.Layer, um.TileB.Row, um.TileB.Column] = um.TileB;
            }

            TilePairAnimation animation = new TilePairAnimation();
            animation.TileA = um.TileA;
            animation.TileB = um.TileB;
            animation.TileA.trans.parent = TransformTiles;
            animation.TileB.trans.parent = TransformTiles;
            // Tiles fly at UNDO_FLY_Z so they pass in front of the board.
            animation.TileA.trans.SetZ(UNDO_FLY_Z);
            animation.TileB.trans.SetZ(UNDO_FLY_Z);
            animation.TweenTileA = new KxTweenSequence(animation.TileA.gameObject, this.TweenCompletedTileUndo);
            animation.TweenTileB = new KxTweenSequence(animation.TileB.gameObject, this.TweenCompletedTileUndo);
            animation.TweenTileA.Add(1f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(animation.TileA.OriginalPosition.x, animation.TileA.OriginalPosition.y, UNDO_FLY_Z), Color.white, 0, KxTween.Sine.EaseInOut);
            animation.TweenTileB.Add(1f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(animation.TileB.OriginalPosition.x, animation.TileB.OriginalPosition.y, UNDO_FLY_Z), Color.white, 0, KxTween.Sine.EaseInOut);
            animation.TweenTileA.Play();
            animation.TweenTileB.Play();
			// Scale goes back to 1 over the same second as the position tween.
			KxTween.Sine.EaseInOutSine(KxTween.TweenSXYZ.Add(animation.TileA.gameObject, 1, 1f));
			KxTween.Sine.EaseInOutSine(KxTween.TweenSXYZ.Add(animation.TileB.gameObject, 1, 1f));
            this.ListAnimationTileUndo.Add(animation);

            if (um == toUndoMatch) break;
        }

        // Entries are collected during the walk and removed afterwards.
        for (int i = 0; i < toRemove.Count; i++)
            UndoList.Remove(toRemove[i]);
        // Recomputed from what remains: a 144-tile board with 10 undo entries left has 124 tiles
        // left.
        this.NumTilesLeft = this.NumTilesInBoard - this.UndoList.Count * 2;
        this.UpdateUndoList();

        if (removeTutorial && SceneMain.Instance.TheTutorial.TutorialUndoMessage)
        {
            SceneMain.Instance.TheTutorial.Undoed();
        }
    }

    /// <summary>
    /// Lays out the undo column with the newest entry at y 0 and each older one UndoListHeight
    /// lower. Entries still flying keep their row but their tiles are not moved. The collider
    /// covers all rows plus 50 units; with a row height of 20 and 4 entries it is 130 tall, centred
    /// 30 below the top.
    /// </summary>
    public void UpdateUndoList()
    {
        float currentUndoY = 0f;
        this.ColliderUndoList.size = new Vector3(UNDO_SPACE_WIDTH, (this.UndoList.Count * SceneMain.Instance.TheTileset.UndoListHeight) + (this.UndoList.Count == 0 ? 0f : 50f), 1f);
        this.ColliderUndoList.center = new Vector3(0, this.UndoList.Count == 0 ? 0f : -(SceneMain.Instance.TheTileset.UndoListHeight / 2f * (this.UndoList.Count - 1)), -2f);

        // The drag range lets the column scroll up until the oldest row reaches the start
        // position.
        this.UndoListPositionEndY = this.UndoList.Count == 1 ? this.UndoListPositionStartY : this.UndoListPositionStartY + (SceneMain.Instance.TheTileset.UndoListHeight * (this.UndoList.Count - 1));

        Vector3 newScale = new Vector3(SceneMain.Instance.TheTileset.UndoScale, SceneMain.Instance.TheTileset.UndoScale, SceneMain.Instance.TheTileset.UndoScale);
        for (int i = UndoList.Count - 1; i >= 0; i--)
        {
            UndoMatch um = UndoList[i];
            if (um.IsFlying == false)
            {
                um.TileA.trans.parent = TransformUndoList;
                um.TileA.trans.localPosition = new Vector3(-UNDO_TILE_OFFSET, currentUndoY, 0f);
                um.TileA.trans.localScale = newScale;
                um.TileB.trans.parent = TransformUndoList;
                um.TileB.trans.localPosition = new Vector3(UNDO_TILE_OFFSET, currentUndoY, 0f);
                um.TileB.trans.localScale = newScale;
            }
            currentUndoY -= SceneMain.Instance.TheTileset.UndoListHeight;
        }
    }

    /// <summary>
    /// Counts the pairs available among matchable tiles and, when there are none, decides between
    /// redealing, finishing the board and showing the no-more-matches panel.
    /// </summary>
    public void CheckMatchesLeft(List<Tile> openTiles)
    {
        // Indexed by tile type, so types run from 1 to NumTiles and index 0 is left for unassigned
        // tiles.
        int[] matchCheckup = new int[SceneMain.Instance.TheTileset.NumTiles + 1];

        bool canMove = false;
        for (int i = 0; i < this.MatchableList.Count; ++i)
        {
            matchCheckup[this.MatchableList[i].TileType]++;
        }

        this.NumMatches = 0;
        for (int i = 0; i < SceneMain.Instance.TheTileset.NumTiles + 1; ++i)
        {
            if (matchCheckup[i] >= 2)
            {
                canMove = true;
                // Each type adds its count halved: three free tiles of one type give one pair,
                // four give two.
                this.NumMatches += matchCheckup[i] / 2;
            }
        }

        if (canMove == false)
        {
            List<Tile> tilesLeft = new List<Tile>();
            int[] lastTileLeft = null;
            int[] lastTileRight = null;
            bool noTilesLeft = true;
            bool badMatch = true;
            // Checks whether every unmatched tile sits in one of just two stacks. Each stack is
            // kept as [row, column, extra tiles]; a tile at a third place clears badMatch.
            for (int i = 0; i < this.BoardList.Count; ++i)
            {
                Tile tile = this.BoardList[i];
                if (tile != null && tile.State != Tile.TILE_STATE.MATCHED)
                {
                    noTilesLeft = false;
                    tilesLeft.Add(tile);
                    if (lastTileLeft == null)
                    {
                        lastTileLeft = new int[] { tile.OriginalRow, tile.OriginalColumn, 0 };
                    }
                    else if (lastTileRight == null)
                    {
                        lastTileRight = new int[] { tile.OriginalRow, tile.OriginalColumn, 0 };
                    }
                    else if (lastTileLeft[0] == tile.OriginalRow && lastTileLeft[1] == tile.OriginalColumn)
                    {
                        lastTileLeft[2]++;
                    }
                    else if (lastTileRight[0] == tile.OriginalRow && lastTileRight[1] == tile.OriginalColumn)
                    {
                        lastTileRight[2]++;
                    }
                    else
                    {
                        badMatch = false;
                    }
                }
            }

            // NumTilesLeft is set from the unmatched tiles actually found.
            this.NumTilesLeft = tilesLeft.Count;

            // The board counts as stuck if exactly two tiles remain without a move, or if
            // everything sits in two piles of different height. In that case the leftovers are
            // laid out flat and redealt. When no unmatched tile is left at all, noTilesLeft stays
            // true and the board is finished.
            if (tilesLeft.Count == 2 || lastTileLeft != null && lastTileRight != null && badMatch && lastTileLeft[2] != lastTileRight[2])
            {
                // The leftover tiles are laid flat in one row and a forced shuffle redeals their
                // types, then the player is told.
                this.ResetUnsolvableTiles(tilesLeft);
                this.Shuffle(true);
                SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("message unsolvable", ""), "slider-thumb", false);
            }
            else if (noTilesLeft)
            {
                this.FinishedBoard();
            }
            else
            {
				SceneMain.Instance.ShowPanelNoMoreMatches();
			}
        }
        else
        {
            // With a pair available, the no-more-matches panel is hidden.
            SceneMain.Instance.HidePanelNoMoreMatches(true);
		}
    }

    /// <summary>
    /// Forces every running match animation to end, then lays the given tiles out flat in one row
    /// on layer 0. Returns false and logs if anything throws, which GenerateBoard takes as a failed
    /// redeal.
    /// </summary>
    bool ResetUnsolvableTiles(List<Tile> tilesLeft)
    {
        try
        {
            for (int i = 0; i < this.ListAnimationTileMatch.Count; ++i)
            {
                TilePairAnimation anim = this.ListAnimationTileMatch[i];
                if (anim != null)
                {
                    if (anim.TweenTileA != null && anim.TweenTileA.currentKxTween != null)
                    {
                        // onComplete is cleared before forcing the end, so TweenCompletedTileMatch
                        // is not run for these pairs.
                        anim.TweenTileA.onComplete = null;
                        anim.TweenTileA.currentKxTween.Skip();
                        anim.TweenTileA.Complete();
                    }

                    if (anim.TweenTileB != null && anim.TweenTileB.currentKxTween != null)
                    {
                        anim.TweenTileB.onComplete = null;
                        anim.TweenTileB.currentKxTween.Skip();
                        anim.TweenTileB.Complete();
                    }

                    try
                    {
                        // Spline and tween components are removed from both tiles and their
                        // sprites so nothing keeps moving them after the relayout.
                        KxSpline spline = anim.TileA.trans.GetComponent<KxSpline>();
                        if (spline != null)
                        {
                            GameObject.DestroyImmediate(spline);
                        }
                        spline = anim.TileB.trans.GetComponent<KxSpline>();
                        if (spline != null)
                        {
                            GameObject.DestroyImmediate(spline);
                        }

                        KxTween.Tween[] tweens = anim.TileA.trans.GetComponents<KxTween.Tween>();
                        if (tweens != null)
                        {
                            foreach (var c in tweens)
                            {
                                if (c != null)
                                {
                                    GameObject.DestroyImmediate(c);
                                }
                            }
                        }

                        tweens = anim.TileB.trans.GetComponents<KxTween.Tween>();
                        if (tweens != null)
                        {
                            foreach (var c in tweens)
                            {
                                if (c != null)
                                {
                                    GameObject.DestroyImmediate(c);
                                }
                            }
                        }

                        if (anim.TileA.SpriteTile != null)
                        {
                            KxTween.Tween tween = anim.TileA.SpriteTile.GetComponent<KxTween.Tween>();
                            if (tween != null)
                            {
                                GameObject.DestroyImmediate(tween);
                            }
                        }
                        if (anim.TileB.SpriteTile != null)
                        {
                            KxTween.Tween tween = anim.TileB.SpriteTile.GetComponent<KxTween.Tween>();
                            if (tween != null)
                            {
                                GameObject.DestroyImmediate(tween);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    anim.TileA.MatchAnimation = null;
                    anim.TileB.MatchAnimation = null;
                    if (Globals.options.QuickMatch)
                    {
                        anim.TileA.SpriteTile.color = Color.white;
                        anim.TileB.SpriteTile.color = Color.white;
                    }
                    if(anim.TileA.UndoMatch != null)
                        anim.TileA.UndoMatch.IsFlying = false;
                }
            }
            this.ListAnimationTileMatch.Clear();

            // Tiles are placed two columns apart on row 7, centred on column 17: four tiles get
            // columns 15, 17, 19 and 21. The columns stay inside the 36-column grid only while
            // there are at most 13 tiles.
            for (int i = 0; i < tilesLeft.Count; ++i)
            {
                Tile tile = tilesLeft[i];
                this.BoardTiles[tile.Layer, tile.Row, tile.Column] = null;
                tile.Layer = 0;
                tile.Row = (Board.NUM_ROWS / 2) - 1;
                tile.Column = ((Board.NUM_COLUMNS / 2) - 1) - (tilesLeft.Count / 2) + (i * 2);
                // The original cell is overwritten too, so undo and save use the new layout.
                tile.OriginalLayer = tile.Layer;
                tile.OriginalRow = tile.Row;
                tile.OriginalColumn = tile.Column;
                tile.CalculateOriginalPosition();
                this.BoardTiles[tile.Layer, tile.Row, tile.Column] = tile;
            }
        }
        catch (Exception)
        {
            Globals.Log("ResetUnsolvableTiles failed.");
            return false;
        }
        return true;
    }
	
	public int CalculateStarTime()
	{
		// About 2.4 seconds per tile, rounded up past the next multiple of ten: 144 tiles gives
		// 345.6, truncated to 345, then (34 + 1) * 10 = 350 seconds. An exact multiple still moves
		// up, so 50 tiles gives 130.
		return ((int)(NumTilesInBoard * 2.4f) / 10 + 1) * 10;
	}
	
    /// <summary>
    /// Scores a cleared board: records the best time, awards up to three stars, merges them with
    /// the stars earned before, reports goals, social score and analytics, and saves.
    /// </summary>
    public void FinishedBoard()
    {
        bool hasNoBoard = SceneMain.Instance.TheBoardList.CurrentBoardData == null;

        if (!hasNoBoard)
        {
            SceneMain.Instance.TheBoardList.CurrentBoardData.Completed = true;
            // -1 marks a board never completed, so the first time always counts.
            if ((int)this.BoardTime < SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedTime ||
                SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedTime == -1)
            {
                SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedTime = (int)this.BoardTime;
            }
        }

        // The first star is always given; the second needs no hint and no shuffle; the third needs
        // no hint and a time at or under StarTime.
        bool[] stars = new bool[] { true, !this.HasUsedHint && !this.HasUsedShuffle, !this.HasUsedHint && (int)this.BoardTime <= this.StarTime };

        if (SceneMain.Instance.CurrentBarPanel != null)
        {
            SceneMain.Instance.CurrentBarPanel.Hide(0.5f, true);
        }
        SceneMain.Instance.GoButtonPuzzleMenu.SetActive(false);
        if (stars[0]) { SceneMain.Instance.TheStarsBehaviour.AddStars(1); }
        if (stars[1]) { SceneMain.Instance.TheStarsBehaviour.AddStars(1); }
        if (stars[2]) { SceneMain.Instance.TheStarsBehaviour.AddStars(1); }
        SceneMain.Instance.TheStarsBehaviour.Show(true);

        // Stars from earlier completions are kept, so a worse run never removes one.
        bool[] completedStars = new bool[] {
                (!hasNoBoard && SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedStars[0]) || stars[0],
                (!hasNoBoard && SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedStars[1]) || stars[1],
                (!hasNoBoard && SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedStars[2]) || stars[2]
        };

        // From here Tap, OnDrag and OnPinch ignore input and Update stops the clock.
        this.BoardState = Board.BOARD_STATE.COMPLETED;
        SceneMain.Instance.ShowPanelFinished(stars);

        bool showReview = true;
        if (!hasNoBoard)
        {
            SceneMain.Instance.TheBoardList.CurrentBoardData.CompletedStars = completedStars;
        }

        if (SceneMain.Instance.TheBoardList.CurrentBoardData != SceneMain.Instance.TheBoardGroupList.TutorialBoardData)
        {
            Globals.goalManager.SetCompletedBoard(SceneMain.Instance.TheBoardList.CurrentBoardData);
        }

        SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundBoardFinished);

        if (SceneMain.Instance.TheTutorial != null)
        {
            SceneMain.Instance.TheTutorial.CloseTutorial();
        }

        if (NorvitiaNetwork.Instance != null)
        {
            NorvitiaNetwork.Instance.AskRate(showReview);
        }
        
        KxGameSocial.Instance.ReportScore();

        if (!hasNoBoard)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Board", SceneMain.Instance.TheBoardList.CurrentBoardData.BoardNumber);
            // Time is reported in 15-second buckets rounded up: 100 seconds becomes 105, and
            // exactly 90 also becomes 105.
            parameters.Add("Time", ((int)this.BoardTime / 15 * 15) + 15);
            parameters.Add("Shuffles", this.NumShufflesUsed);
            parameters.Add("Hints", this.NumHintsUsed);
            SceneMain.Instance.AnalyticsLogEventWithParameters("Completed Board", parameters);
		}

		if(Globals.norvitiaAccountsBehavior != null){
			Globals.norvitiaAccountsBehavior.ResetForceSaveTime();
		}

		Globals.saveManager.Save(true, true);
    }

    /// <summary>
    /// Resets every tile held in the grid, despawns all spawned tiles and empties the undo list,
    /// leaving NumTilesInBoard at zero for the next load.
    /// </summary>
    public void ClearBoard()
    {
        this.NumTilesInBoard = 0;

        this.BoardList.Clear();
        for (int layer = 0; layer < Board.NUM_LAYERS; ++layer)
        {
            for (int row = 0; row < Board.NUM_ROWS; ++row)
            {
                for (int col = 0; col < Board.NUM_COLUMNS; ++col)
                {
                    if (this.BoardTiles[layer, row, col] != null)
                    {
                        this.BoardTiles[layer, row, col].Reset();
                        this.BoardTiles[layer, row, col] = null;
                    }
                }
            }
        }

        this.ClearSpawnedItems();

        this.UndoList.Clear();
    }

    public void ClearSpawnedItems()
    {
        PathologicalGames.SpawnPool pool = PathologicalGames.PoolManager.Pools["PoolMain"];
        for (int i = 0; i < this.SpawnedList.Count; ++i)
        {
            // IsSpawned skips tiles that Shuffle has already despawned while they were still
            // listed here.
            if (this.SpawnedList[i] != null && pool.IsSpawned(this.SpawnedList[i].trans))
            {
                pool.Despawn(this.SpawnedList[i].trans);
            }
        }
        this.SpawnedList.Clear();
    }

    /// <summary>
    /// Redeals the tile types of the tiles not yet matched. Matched pairs are removed from the
    /// board for good, so the board shrinks by two tiles per undo entry. Unless forced, it refuses
    /// while generating or animating, and it marks the shuffle as used. Returns false when nothing
    /// was done.
    /// </summary>
    public bool Shuffle(bool force = false)
    {
        if (this.BoardList == null || (this.BoardList != null && this.BoardList.Count == 0))
        {
            return false;
        }

        if (!force)
        {
            if (this.isGenerating)
            {
                return false;
            }
            if (this.ListAnimationTileUndo.Count != 0)
            {
                return false;
            }
            if (this.ListAnimationTileMatch.Count != 0)
            {
                return false;
            }
        }

        this.UnselectSelectedTile();

        // Despawn tiles from pool
        PathologicalGames.SpawnPool pool = PathologicalGames.PoolManager.Pools["PoolMain"];
        // Each matched pair is taken out of the grid and BoardList and returned to the pool; cells
        // are only cleared when the tile has a valid position.
        for (int i = UndoList.Count - 1; i >= 0; i--)
        {
            UndoMatch um = UndoList[i];
            if (um != null && um.TileA != null && um.TileB != null)
            {
                if (um.TileA.Layer != -1 && um.TileA.Row != -1 && um.TileA.Column != -1)
                {
                    this.BoardTiles[um.TileA.Layer, um.TileA.Row, um.TileA.Column] = null;
                }
                if (um.TileB.Layer != -1 && um.TileB.Row != -1 && um.TileB.Column != -1)
                {
                    this.BoardTiles[um.TileB.Layer, um.TileB.Row, um.TileB.Column] = null;
                }

                pool.Despawn(um.TileA.trans);
                pool.Despawn(um.TileB.trans);
                this.BoardList.Remove(um.TileA);
                this.BoardList.Remove(um.TileB);
                um.TileA.Reset();
                um.TileB.Reset();
                um.TileA = null;
                um.TileB = null;
            }
            this.NumTilesInBoard -= 2;
        }

        this.UndoList.Clear();
        this.UpdateUndoList();

        // The remaining tiles are reset so GenerateBoard can deal them new types.
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            Tile tile = this.BoardList[i];
            if (tile != null)
            {
                tile.ResetForShuffle();
            }
        }

        // Makes StartBoard reuse the saved fit scales instead of refitting the smaller board.
        this.ResetScale = true;
        // GenerateBoard has no yield before its end, so the whole deal and StartBoard run inside
        // this call.
        StopAllCoroutines();
        StartCoroutine(this.GenerateBoard());

        if (!force)
        {
            this.HasUsedShuffle = true;
        }

        this.NumShufflesUsed++;

        return true;
    }

    public void UnselectSelectedTile()
    {
        if (this.SelectedTile != null)
        {
            this.SelectedTile.SetState(Tile.TILE_STATE.OPEN);
            this.SelectedTile = null;
        }
    }

    /// <summary>
    /// Counts locked tiles that taking this pair would free. Both tiles are briefly marked MATCHED,
    /// which IsTileTypeSet treats as empty, and their dependents are tested without touching the
    /// lock lists; the old states are then put back. A tile locked by both tiles of the pair is
    /// counted once for each.
    /// </summary>
    public int CalculateHowManyTilesWillBeUnlocked(Tile[] match)
    {
        int unlockCount = 0;

        Tile.TILE_STATE tempStateA = match[0].State;
        Tile.TILE_STATE tempStateB = match[1].State;

        match[0].State = Tile.TILE_STATE.MATCHED;
        match[1].State = Tile.TILE_STATE.MATCHED;

        for (int l = 0; l < match[0].ListTilesLocked.Count; ++l)
        {
            if (match[0].ListTilesLocked[l].State == Tile.TILE_STATE.LOCKED && this.CanTileBeMoved(match[0].ListTilesLocked[l], false, false))
            {
                unlockCount++;
            }
        }

        for (int l = 0; l < match[1].ListTilesLocked.Count; ++l)
        {
            if (match[1].ListTilesLocked[l].State == Tile.TILE_STATE.LOCKED && this.CanTileBeMoved(match[1].ListTilesLocked[l], false, false))
            {
                unlockCount++;
            }
        }

        match[0].State = tempStateA;
        match[1].State = tempStateB;

        return unlockCount;
    }

    /// <summary>
    /// True when the pair is already in the list in either order.
    /// </summary>
    public bool HintCheck(List<Tile[]> listMatches, Tile tileA, Tile tileB)
    {
        for (int i = 0; i < listMatches.Count; ++i)
        {
            Tile[] match = listMatches[i];
            if (((match[0] == tileA && match[1] == tileB) || (match[1] == tileA && match[0] == tileB)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Highlights one available pair, preferring the pair that frees the most locked tiles; on a
    /// tie the earliest pair found wins. With no pairs counted, the no-more-matches panel is shown
    /// instead and no hint is spent.
    /// </summary>
    public void Hint()
    {
        if (this.NumMatches <= 0)
        {
            SceneMain.Instance.ShowPanelNoMoreMatches();
            return;
        }

        // Builds every unordered same-type pair from the matchable tiles once each.
        List<Tile[]> matches = new List<Tile[]>();
        for (int i = 0; i < this.MatchableList.Count; i++)
        {
            Tile tileA = this.MatchableList[i];

            for (int j = 0; j < this.MatchableList.Count; j++)
            {
                Tile tileB = this.MatchableList[j];

                if (tileA != tileB && tileA.TileType == tileB.TileType && !HintCheck(matches, tileA, tileB))
                {
                    matches.Add(new Tile[] { tileA, tileB });
                }
            }
        }

        Tile[] unlockMatch = null;
        int unlockCount = 0;
        for (int i = 0; i < matches.Count; ++i)
        {
            Tile[] match = matches[i];

            int countCurrentMatch = 0;

            // The first pair seeds the best count so a pair is picked even when none frees
            // anything.
            if (unlockMatch == null)
            {
                unlockMatch = match;
                unlockCount = this.CalculateHowManyTilesWillBeUnlocked(unlockMatch);
            }

            countCurrentMatch = CalculateHowManyTilesWillBeUnlocked(match);

            if (countCurrentMatch > unlockCount)
            {
                unlockMatch = match;
                unlockCount = countCurrentMatch;
            }
        }

        if (unlockMatch != null)
        {
            // Both tiles are tinted cyan before the hint tween runs.
            unlockMatch[0].SpriteTile.color = new Color(0, 1, 1, 1);
            unlockMatch[1].SpriteTile.color = new Color(0, 1, 1, 1);
            unlockMatch[0].CreateTweenHint();
            unlockMatch[1].CreateTweenHint();

            this.HasUsedHint = true;
            this.NumHintsUsed++;
            SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundHint);
        }
    }

    /// <summary>
    /// Spawns a tile for each '1' in a board layout read from Resources. After the first line, each
    /// line starting with "Layer" is followed by 16 row lines, each read for 36 characters; layers
    /// are numbered in the order their headers appear. Types are left for GenerateBoard to deal.
    /// </summary>
    public void LoadBoard(string fileName)
    {
        this.ClearBoard();
        Globals.Log("Loading board: " + fileName);

        string[] lines = null;
        string tempLine = "";
        int currentLine = 0;
        int currentLayer = 0;
        PathologicalGames.SpawnPool pool = PathologicalGames.PoolManager.Pools["PoolMain"];

        TextAsset mapFile = (TextAsset)Resources.Load("boards/" + fileName);

        lines = mapFile.text.Split(new string[] { Board.NEWLINE }, StringSplitOptions.None);

        // The first line is skipped, and the loop stops before the last line.
        currentLine++;
        while (currentLine < lines.GetUpperBound(0))
        {
            tempLine = lines[currentLine];
            if (tempLine.StartsWith("Layer"))
            {
                for (int row = 0; row < Board.NUM_ROWS; ++row)
                {
                    currentLine++;
                    tempLine = lines[currentLine];
                    for (int col = 0; col < Board.NUM_COLUMNS; ++col)
                    {
                        if (tempLine[col] == '1')
                        {
                            Transform trans = pool.Spawn(this.PrefabTile);
                            trans.parent = this.TransformTiles;
                            trans.name = string.Format("Tile {0:D2}-{1:D2}-{2:D2}", currentLayer, row, col);
                            this.BoardTiles[currentLayer, row, col] = trans.GetComponent<Tile>();
                            this.BoardTiles[currentLayer, row, col].Setup(currentLayer, row, col);
                            this.NumTilesInBoard++;
                            this.BoardList.Add(this.BoardTiles[currentLayer, row, col]);
                            this.SpawnedList.Add(this.BoardTiles[currentLayer, row, col]);
                        }
                        else
                        {
                            this.BoardTiles[currentLayer, row, col] = null;
                        }
                    }
                }
                currentLayer++;
            }
            currentLine++;
        }
        // A fresh board starts with every tile unmatched.
        this.NumTilesLeft = this.NumTilesInBoard;
    }

    /// <summary>
    /// Starts a new game on the named layout, unless a match or undo animation is still running.
    /// The board is loaded, dealt and dropped into place within this call, then the clock and
    /// counters are reset and the state becomes PLAYING.
    /// </summary>
    public void CreateBoard(string board, bool screenshot = false)
    {
        if (this.ListAnimationTileUndo.Count != 0)
        {
            return;
        }
        if (this.ListAnimationTileMatch.Count != 0)
        {
            return;
        }

        this.LoadBoard(board);
        // -1 makes StartBoard compute a new star time for this layout.
        this.StarTime = -1;
        StopAllCoroutines();
        StartCoroutine(this.GenerateBoard(screenshot));
        SceneMain.Instance.HidePanelFinished();
		CleanGame();

		this.BoardState = Board.BOARD_STATE.PLAYING;
        SceneMain.Instance.TheTutorial.CloseTutorial();
    }
	
	public void CleanGame()
	{
		this.StartedTime = false;
        this.BoardTime = 0f;
        this.LastSetTime = 0;
        this.HasUsedHint = false;
        this.HasUsedShuffle = false;
        this.NumShufflesUsed = 0;
        this.NumHintsUsed = 0;
        SceneMain.Instance.TextTime.text = "00:00";
        SceneMain.Instance.TextTime.Commit();
        SceneMain.Instance.TextTimeShadow.text = "00:00";
        SceneMain.Instance.TextTimeShadow.Commit();
        SceneMain.Instance.GoButtonMenu.SetActive(true);
        SceneMain.Instance.GoButtonPuzzleMenu.SetActive(true);
    }

    /// <summary>
    /// Deals types in pairs to tiles that are free at that moment, then marks them MATCHED so that
    /// the tiles under and beside them count as free for the next pair. Taking the pairs in reverse
    /// order of dealing therefore always clears the board. A dead end restarts the whole deal; too
    /// many random picks end with a forced redeal, a reload or a crash log.
    /// </summary>
    private IEnumerator GenerateBoard(bool screenshot = false)
    {
        Globals.Log("Starting Generation...");
        this.isGenerating = true;
        // One slot per allowed use of a type. With 36 types and 144 tiles there are 36 * (144 / 72
        // + 1) = 108 slots, so each type can be dealt up to three pairs, enough for the 72 pairs
        // needed.
        bool[] usedTileTypes = new bool[SceneMain.Instance.TheTileset.NumTiles * ((this.NumTilesInBoard / (SceneMain.Instance.TheTileset.NumTiles * 2)) + 1)];
        List<Tile> openTiles = new List<Tile>(this.BoardList);
        int failsCount = 0;
        int cycleCount = 0;
        for (int i = 0; i < this.NumTilesInBoard; i += 2)
        {
            int currentTileType = -1;
            while (currentTileType == -1)
            {
                cycleCount++;
                // cycleCount is not reset when the deal restarts, so the 1000 random picks are a
                // budget for the whole generation.
                if (cycleCount > 1000)
                {
                    if (ResetUnsolvableTiles(this.BoardList))
                    {
                        Shuffle(true);
                        SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("message unsolvable", ""), "slider-thumb", false);
                    }
                    else
                    {
                        // The board file is reloaded once; a second failure on the same board is
                        // written to the crash log.
                        if (!failedGenerating && SceneMain.Instance.TheBoardList.CurrentBoardData != null)
                        {
                            failedGenerating = true;
                            CreateBoard(SceneMain.Instance.TheBoardList.CurrentBoardData.BoardFile);
                        }
                        else if (failedGenerating && SceneMain.Instance.TheBoardList.CurrentBoardData != null)
                        {
                            NorvitiaExceptionHandler.Instance.CrashLog("Error ResetUnsolvableTiles: '" + SceneMain.Instance.TheBoardList.CurrentBoardData.BoardFile + "', " + Globals.options.Tileset);
                        }
                    }
                    yield break;
                }
                // A random unused slot is taken and turned into a type; slot 40 with 36 types
                // gives type 5.
                int random = kTools.Random(0, usedTileTypes.Length - 1);
                if (!usedTileTypes[random])
                {
                    usedTileTypes[random] = true;
                    currentTileType = (random % SceneMain.Instance.TheTileset.NumTiles) + 1;
                }
            }

            // Locks are recomputed only over tiles not yet dealt; dealt tiles are MATCHED and no
            // longer block.
            List<Tile> checkOpenTiles = this.CheckTileLocks(openTiles);

            // Fewer than two free tiles is a dead end: types, states and slots are all reset and
            // the deal starts again.
            if (checkOpenTiles.Count < 2)
            {
                failsCount++;
                openTiles = new List<Tile>(this.BoardList);
                usedTileTypes = new bool[SceneMain.Instance.TheTileset.NumTiles * ((this.NumTilesInBoard / (SceneMain.Instance.TheTileset.NumTiles * 2)) + 1)];
                this.ResetTileStates(Tile.TILE_STATE.NONE);
                this.ResetTileTypes(-1);
                // The loop then adds 2, so i restarts at 1; an even tile count still gets N / 2
                // more pair iterations, the same as starting from 0.
                i = -1;
            }
            else
            {
                Tile tileA = checkOpenTiles[kTools.Random(0, checkOpenTiles.Count - 1)];
                checkOpenTiles.Remove(tileA);

                Tile tileB = checkOpenTiles[kTools.Random(0, checkOpenTiles.Count - 1)];
                checkOpenTiles.Remove(tileB);

                tileA.TileType = currentTileType;
                tileB.TileType = currentTileType;

                tileA.OriginalTileType = currentTileType;
                tileB.OriginalTileType = currentTileType;

                tileA.State = Tile.TILE_STATE.MATCHED;
                tileB.State = Tile.TILE_STATE.MATCHED;

                tileA.SetupSprite(screenshot);
                tileB.SetupSprite(screenshot);

                openTiles.Remove(tileA);
                openTiles.Remove(tileB);
            }
        }
        // All tiles are set OPEN again, and UpdateBoard then locks the ones that are covered.
        this.ResetTileStates(Tile.TILE_STATE.OPEN);
        this.UpdateBoard();

        this.StartBoard(screenshot);
        failedGenerating = false;
        Globals.Log("Finished Generation!" + (failsCount > 0 ? " Failed " + failsCount + " times" : ""));
        yield return null;
    }

    /// <summary>
    /// Undoes every match back to the oldest without advancing the tutorial, then resets the clock
    /// and counters.
    /// </summary>
    public void RestartBoard()
    {
        if (this.UndoList.Count >= 1)
        {
            UndoTo(this.UndoList[0], false);
        }
		
		CleanGame();
    }
	
    /// <summary>
    /// Fits and centres the board on screen and drops the unmatched tiles into place. The fit scale
    /// becomes the smallest zoom, and after a shuffle the saved scale is used instead.
    /// FinishedGenerating runs once the drop is over.
    /// </summary>
    public void StartBoard(bool screenshot = false)
    {
        if (this.BoardList == null || (this.BoardList != null && this.BoardList.Count == 0))
        {
            return;
        }

        // The box starts at the first tile's position and is widened by every tile in the loop.
        if (this.BoardList[0] != null)
        {
            this.BoardSize.yMax = this.BoardList[0].OriginalPosition.y;
            this.BoardSize.yMin = this.BoardList[0].OriginalPosition.y;
            this.BoardSize.xMax = this.BoardList[0].OriginalPosition.x;
            this.BoardSize.xMin = this.BoardList[0].OriginalPosition.x;
        }

        float dropTime = screenshot ? 0.1f : 0.8f;

        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            if (this.BoardList[i] == null)
                continue;

            if (this.BoardList[i].OriginalPosition.y < this.BoardSize.yMin)
            {
                this.BoardSize.yMin = this.BoardList[i].OriginalPosition.y;
            }
            if (this.BoardList[i].OriginalPosition.y > this.BoardSize.yMax)
            {
                this.BoardSize.yMax = this.BoardList[i].OriginalPosition.y;
            }
            if (this.BoardList[i].OriginalPosition.x < this.BoardSize.xMin)
            {
                this.BoardSize.xMin = this.BoardList[i].OriginalPosition.x;
            }
            if (this.BoardList[i].OriginalPosition.x > this.BoardSize.xMax)
            {
                this.BoardSize.xMax = this.BoardList[i].OriginalPosition.x;
            }

            if (this.BoardList[i].State != Tile.TILE_STATE.MATCHED)
            {
                // Each unmatched tile starts 470 units above its place and falls there; delays
                // step by 1 / count seconds, so the whole drop is staggered over about one second.
                this.BoardList[i].trans.localPosition = this.BoardList[i].OriginalPosition - new Vector3(0, -470f, 0);
                KxTween.Quadratic.EaseInQuad(KxTween.FluentSyntax.Delay(KxTween.TweenXYZ.Add(this.BoardList[i].gameObject, dropTime, this.BoardList[i].OriginalPosition), screenshot ? 0f : (i * (1f / this.BoardList.Count))));
            }
        }

        float screenHeight = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;
        float screenWidth = SceneMain.Instance.tk2dCameraGame.ScreenExtents.width;
		
		if(GuiAnchoriPhoneX.IsiPhoneX()){
			screenHeight -= 15;
			screenWidth -= 50;
		}

        // Fits the box plus one tile of margin on each side, less 0.02. A screen 1024 wide, a
        // board 600 wide and tiles 40 wide give 1024 / 680 - 0.02 = 1.486, which the clamp below
        // brings down to 1.
        float boardScaleX = screenWidth / (this.BoardSize.width + (SceneMain.Instance.TheTileset.TileWidth * 2f));
        float boardScaleY = screenHeight / (this.BoardSize.height + (SceneMain.Instance.TheTileset.TileHeight * 2f));

        boardScaleX -= 0.02f;//htc border hack
        boardScaleY -= 0.02f;//htc border hack
        float boardScale = 1f;
		float clampScale = 1f;
		if(Globals.Is4x){
			clampScale = 1.2f;
		}
		
		// Scale is capped at 1, or 1.2 when Globals.Is4x is set, and the smaller of the two axes
		// is used so the whole board fits.
		if(boardScaleY > clampScale){
			boardScaleY = clampScale;
		}
		
		if(boardScaleX > clampScale){
			boardScaleX = clampScale;
		}
		
		boardScale = boardScaleX < boardScaleY ? boardScaleX : boardScaleY;
		trans.localScale = new Vector3(boardScale, boardScale, boardScale);

		int addY = 0;
		if(GuiAnchoriPhoneX.IsiPhoneX()){
			addY = 8;
		}
		
        // Moves the tiles so the middle of the box lands at the origin: x becomes -(xMin + xMax) /
        // 2 and y becomes -(yMin + yMax) / 2, plus addY.
        this.TransformTiles.localPosition = new Vector3((int)-((this.BoardSize.width + (this.BoardSize.x * 2f)) / 2f),
                                                        (int)((this.BoardSize.height / 2f) - (this.BoardSize.height + this.BoardSize.y)) + addY,
                                                        0f);
        trans.localPosition = Vector3.zero;
        // The background is scaled by the inverse so it keeps its screen size whatever the board
        // scale.
        float newScale = 1f / boardScale;
        TransformBackground.localScale = new Vector3(newScale, newScale, newScale);

        // The fit scale becomes the smallest zoom, so a pinch cannot shrink the board below
        // fitting the screen.
        this.MaxZoomOut = boardScale;
        if (this.StarTime == -1)
        {
            this.StarTime = this.CalculateStarTime();
        }

        // A zero saved scale means none has been computed yet, and the fresh fit is kept instead.
        if (this.ResetScale && OriginalBoardScale != 0 && OriginalBackgroundScale != 0)
        {
            this.ResetScale = false;
            trans.localScale = new Vector3(OriginalBoardScale, OriginalBoardScale, OriginalBoardScale);
            TransformBackground.localScale = new Vector3(OriginalBackgroundScale, OriginalBackgroundScale, OriginalBackgroundScale);
            this.MaxZoomOut = OriginalBoardScale;
        }
        else
        {
            OriginalBoardScale = boardScale;
            OriginalBackgroundScale = newScale;
        }
        
        SceneMain.Instance.PlaySoundClip(SceneMain.Instance.TheSoundCore.SoundShuffle);
        // The delay is the drop time plus one second of stagger (count times 1 / count), so 1.8
        // seconds in normal play.
        Invoke("FinishedGenerating", dropTime + (screenshot ? 0f : this.BoardList.Count * (1f / this.BoardList.Count)));
    }

    /// <summary>
    /// Ends the generating phase. The background reminder is offered only once, after four
    /// completed boards, and only if the background or tileset has never been changed.
    /// </summary>
    private void FinishedGenerating()
    {
        this.isGenerating = false;

        if (!Globals.options.HasChangedBackgroundTileset && !Globals.options.ShownReminderChangeBackground && Globals.goalManager.NumCompletedBoards >= 4)
        {
            Globals.options.ShownReminderChangeBackground = true;
            SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("MESSAGE REMINDER BACKGROUND", ""), Globals.textManager.GetText("Yes", ""), Globals.textManager.GetText("No", ""), "", MessageBoxBackgroundChangeReply);
        }
    }

    public void MessageBoxBackgroundChangeReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        // Yes opens the options, opening the game menu first when it is hidden.
        if (result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)//Yes
        {
            if (SceneMain.Instance.TheGameMenuBehaviour.PanelState == NorvitiaPanel.PANEL_STATE.HIDING)
            {
                SceneMain.Instance.TheGameMenuBehaviour.Activate();
            }
            SceneMain.Instance.TheGameMenuBehaviour.ButtonOptions();
        }
    }

    /*
     * Reset tile states for the current board.
     * Does nothing if there is no current board.
     */
    private void ResetTileStates(Tile.TILE_STATE theState)
    {
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            // SetState is used rather than assigning State, so each tile goes through its usual
            // state change.
            this.BoardList[i].SetState(theState);
        }
    }
    /*
     * Reset tile types for the current board.
     * Does nothing if there is no current board.
     */
    private void ResetTileTypes(int theType)
    {
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            // GenerateBoard passes -1 to mark every tile as not yet dealt.
            this.BoardList[i].TileType = theType;
            this.BoardList[i].OriginalTileType = theType;
        }
    }

    /*
    * Clear the lock lists of every tile on the board.
    */
    private void ResetListTilesLocked()
    {
        for (int i = 0; i < this.BoardList.Count; ++i)
        {
            this.BoardList[i].ListTilesLocked.Clear();
            this.BoardList[i].ListBeingLockedBy.Clear();
        }
    }

    /*
     * Check the current lock status of the given tiles.
     */
    private List<Tile> CheckTileLocks(List<Tile> checkList)
    {
        // Locks or unlocks each given tile from its current neighbours and returns the tiles that
        // are free. Every lock list on the board is cleared first and rebuilt for the checked
        // tiles, and MatchableList is rebuilt from them.
        List<Tile> freeList = new List<Tile>();

        this.MatchableList.Clear();
        this.ResetListTilesLocked();

        for (int i = 0; i < checkList.Count; ++i)
        {
            Tile tile = checkList[i];
            // A blocked tile is locked; a free tile is unlocked only if it was LOCKED, so SELECTED
            // and MATCHED states are kept.
            if (this.CanTileBeMoved(tile, false, true) == false)
            {
                tile.SetState(Tile.TILE_STATE.LOCKED);
            }
            else if (tile.State == Tile.TILE_STATE.LOCKED)
            {
                tile.SetState(Tile.TILE_STATE.OPEN);
            }

            if (tile.State != Tile.TILE_STATE.LOCKED)
            {
                freeList.Add(tile);
            }

            // A tile goes into MatchableList by IsMatchable alone, whatever was decided above.
            if (tile.IsMatchable())
            {
                this.MatchableList.Add(tile);
            }
        }

        return freeList;
    }

    /// <summary>
    /// A cell counts as occupied only if it holds a tile that is not MATCHED, so matched tiles
    /// never block anything.
    /// </summary>
    public bool IsTileTypeSet(Tile theTile)
    {
        return theTile != null && theTile.State != Tile.TILE_STATE.MATCHED;
    }

    /*
     * Check if a tile can be moved to the left or right.
     * customCheck skips the side checks and only checks the layer above.
     */
    public bool CanTileBeMoved(Tile tile, bool customCheck, bool addToLockedList)
    {
        // A tile is free unless it has a neighbour two columns away on both sides, or anything on
        // the layer above within one row and one column. The right side is only looked at once the
        // left is blocked. With addToLockedList, each blocker found is recorded in both
        // directions; because || stops at the first true check, at most one blocker per group of
        // three cells is recorded, and left blockers are recorded even when the right side turns
        // out free.
        int layer = tile.Layer;
        int row = tile.Row;
        int col = tile.Column;
        bool blockedLeft = false;
        bool canMove = true;

        if (customCheck == false)
        {
            // Left side checks are skipped in columns 0 and 1, so a tile there is never blocked on
            // that side.
            if (col > 1)
            {
                if (this.CanTileBeMovedCheck(addToLockedList, tile, layer, row - 1, col - 2) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer, row, col - 2) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer, row + 1, col - 2))
                {
                    blockedLeft = true;
                }
            }

            if (blockedLeft)
            {
                blockedLeft = false;
                if (col < Board.NUM_COLUMNS - 3)
                {
                    if (this.CanTileBeMovedCheck(addToLockedList, tile, layer, row - 1, col + 2) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer, row, col + 2) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer, row + 1, col + 2))
                    {
                        canMove = false;
                    }
                }
            }
        }
        // A tile on the top layer has no layer above to check.
        if (layer < Board.NUM_LAYERS - 1)
        {
            if (col > 0)
            {
                if (this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row - 1, col - 1) ||
                this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row, col - 1) ||
                this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row + 1, col - 1))
                {
                    canMove = false;
                }
            }
            if (col < Board.NUM_COLUMNS - 2)
            {
                if (this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row - 1, col + 1) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row, col + 1) ||
                    this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row + 1, col + 1))
                {
                    canMove = false;
                }
            }
            if (this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row - 1, col) ||
                this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row, col) ||
                this.CanTileBeMovedCheck(addToLockedList, tile, layer + 1, row + 1, col))
            {
                canMove = false;
            }
        }

        // blockedLeft is just a gate here. The result is whether the tile can be taken, and a blocked
        // tile returns false.
        return canMove;
    }

    /// <summary>
    /// Row bounds are checked here; column and layer bounds are left to CanTileBeMoved's guards
    /// before each call.
    /// </summary>
    public bool CanTileBeMovedCheck(bool doAdd, Tile sourceTile, int theLayer, int theRow, int theColumn)
    {
        if (theRow >= 0 && theRow < Board.NUM_ROWS && this.IsTileTypeSet(this.BoardTiles[theLayer, theRow, theColumn]))
        {
            if (doAdd)
            {
                this.BoardTiles[theLayer, theRow, theColumn].ListTilesLocked.Add(sourceTile);
                sourceTile.ListBeingLockedBy.Add(this.BoardTiles[theLayer, theRow, theColumn]);
            }
            return true;
        }
        return false;
    }

    public void SetMatchesLeftText()
    {
        SceneMain.Instance.TextMatchesLeft.text = this.NumMatches.ToString();
        SceneMain.Instance.TextMatchesLeft.Commit();
        SceneMain.Instance.TextMatchesLeftShadow.text = SceneMain.Instance.TextMatchesLeft.text;
        SceneMain.Instance.TextMatchesLeftShadow.Commit();
    }

    public void SetTimeText()
    {
        // Minutes and seconds from whole seconds: 125 shows "02:05". Minutes are not capped, so
        // 6000 seconds shows "100:00".
        SceneMain.Instance.TextTime.text = string.Format("{0:00}:{1:00}", this.LastSetTime / 60, this.LastSetTime % 60);
        SceneMain.Instance.TextTime.Commit();
        SceneMain.Instance.TextTimeShadow.text = SceneMain.Instance.TextTime.text;
        SceneMain.Instance.TextTimeShadow.Commit();
    }

    public void Update()
    {
        if (this.BoardState == Board.BOARD_STATE.PLAYING)
            UpdatePlaying();
    }

    public void UpdatePlaying()
    {
        // LastTapTime is refreshed on every frame the button is held, so the 0.5 second test below
        // measures from the last held frame rather than from the press.
        if (Input.GetMouseButton(0))
        {
            LastTapTime = Time.time;
            DidTap = true;
        }
        else if (DidTap)
        {
            // A drag or other gesture during the press turns the release into no tap.
            if (DidTap && Time.time - LastTapTime < 0.5f && !DidOtherGesture)
            {
                Tap(Input.mousePosition);
            }
            DidTap = false;
            DidOtherGesture = false;
        }

        if (this.StartedTime == true)// game time running
        {
            // The clock pauses while a main panel is open.
            if (IsShowingRightPanel() == false)
            {
                this.BoardTime += Time.deltaTime;
                if ((int)this.BoardTime != this.LastSetTime)
                {
                    this.LastSetTime = (int)this.BoardTime;
                    this.SetTimeText();
                }
            }
        }

        if (this.UndoListVelocity != 0f)
        {
            // Inertia moves the list by velocity * deltaTime * 50 per frame, clamped to the drag
            // range; at velocity 2 and a 0.016 second frame it moves 1.6 units.
            float newPos = this.TransformUndoList.localPosition.y + (this.UndoListVelocity * tk2dUITime.deltaTime * 50f);
            newPos = Mathf.Clamp(newPos, UndoListPositionStartY, UndoListPositionEndY);
            TransformUndoList.localPosition = new Vector3(TransformUndoList.localPosition.x, newPos, TransformUndoList.localPosition.z);
            if (this.UndoListVelocity > 0.1f || this.UndoListVelocity < -0.1f)
            {
                // The velocity decays toward zero by deltaTime * 5 of itself each frame: 2 becomes
                // 1.84 at 0.016 seconds.
                this.UndoListVelocity = Mathf.Lerp(this.UndoListVelocity, 0f, tk2dUITime.deltaTime * 5f);
            }
            else
            {
                this.UndoListVelocity = 0f;
                // Once the velocity is small it is stopped and the position rounded to the nearest
                // whole unit so the tiles land on whole units.
                newPos = newPos % 1f >= 0.5f ? (int)newPos + 1 : (int)newPos;
                this.TransformUndoList.localPosition = new Vector3(TransformUndoList.localPosition.x, newPos, TransformUndoList.localPosition.z);
            }
            float barHeight = UNDO_BACKGROUND_HEIGHT + (newPos - UndoListPositionStartY);
            SpriteUndoBackground.dimensions = new Vector2(UNDO_BACKGROUND_WIDTH, barHeight < UNDO_BACKGROUND_HEIGHT ? UNDO_BACKGROUND_HEIGHT : barHeight);
        }
    }

    public bool IsShowingRightPanel()
    {
        return SceneMain.Instance.CurrentMainPanel != null;
    }
}
