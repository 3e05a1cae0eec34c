/*
 * Checks what survives a restart of the Host on the same data folder: a board in progress, board
 * results, goals and options, the packed result number, and the merge of an account save with the
 * local one. Saves are made by quitting, or in one case by starting again without quitting.
 * Helpers open board 1, tap a pair that never leaves the board stuck, and cut "show" output down
 * to the lines being compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
    readonly Host host = new Host();

    public void Dispose()
    {
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    [Fact]
    public void BoardInProgressComesBackAfterQuitOrKillButTheTutorialDoesNot()
    {
        // The tutorial board is still playing when the game quits, yet the next launch comes back
        // with no board.
        host.Start(data);
        host.Run("click ButtonTutorialMessage");
        host.Run("wait 2");
        Assert.Contains("board playing", host.Run("show"));
        host.Run("quit");
        host.Start(data);
        Assert.Contains("board none", host.Run("show"));

        Board b = OpenBoard1();
        for (int i = 0; i < 3; i++)
        {
            Match(b);
        }
        host.Run("click GoButtonPuzzleMenu");
        host.Run("click ButtonHint");
        host.Run("wait 2");
        string before = BoardLines(host.Run("show"));
        // Snapshots time, flags, star time, hint count and undo order, which the reload must
        // restore unchanged.
        object[] state = { b.BoardTime, b.HasUsedHint, b.HasUsedShuffle, b.StarTime, b.NumHintsUsed, Undos(b) };
        Assert.True(b.HasUsedHint && b.BoardTime > 0 && b.StarTime > 0);
        // Three matches leave 144 - 6 = 138 tiles.
        Assert.Contains(" left 138 ", before);
        host.Run("quit");

        host.Start(data);
        b = SceneMain.Instance.TheBoard;
        // Compared through BoardLines, so a hint tint still fading on either launch makes no
        // difference.
        Assert.Equal(before, BoardLines(host.Run("show")));
        Assert.Equal(state, new object[] { b.BoardTime, b.HasUsedHint, b.HasUsedShuffle, b.StarTime, b.NumHintsUsed, Undos(b) });
        Assert.Equal("standard/001", SceneMain.Instance.TheBoardList.CurrentBoardData.BoardFile);

        // Killed without quitting: what is left is the save written at every 40th matched tile.
        while (b.NumTilesLeft > 144 - 42)
        {
            Match(b);
        }
        // A new Start without "quit" stands for a killed process.
        host.Start(data);
        Assert.Contains("board playing tiles 144 left 104 ", host.Run("show"));
    }

    [Fact]
    public void ResultsGoalsStarsAndOptionsComeBackAfterQuit()
    {
        host.Start(data);
        // A first launch that quits right away, so the next launch shows the startup panel rather
        // than the tutorial.
        host.Run("quit");
        host.Start(data);
        Board b = OpenBoard1();
        while (b.BoardState == Board.BOARD_STATE.PLAYING)
        {
            Match(b);
        }
        host.Run("wait 3");
        string won = host.Run("show");
        // The star sprite and time are read from the finished window, to be compared with the
        // board list after the restart.
        string stars = Value(won, "PanelFinishedWindow/SpriteStars: ");
        string time = Value(won, "PanelFinishedWindow/LabelTime: ");
        host.Run("click GoButtonMenu");
        host.Run("click ButtonOptions");
        // Toggles the time display on, and the restart must keep this option.
        host.Run("click CheckboxTime");
        host.Run("click PanelLeftGameMenu/ButtonClose");
        string goals = GoalLines();
        Assert.Contains("SpriteObtained: check", goals);
        host.Run("quit");

        host.Start(data);
        Assert.True(Globals.options.ShowTime);
        Assert.True(SceneMain.Instance.TextTime.gameObject.activeInHierarchy);
        Assert.Equal(goals, GoalLines());
        host.Run("click ButtonBoards");
        host.Run("click Item-001");
        string list = host.Run("show");
        // Item-000 in group 001's list is board 1, and it must show the same stars and time the
        // finished window showed.
        Assert.Equal(stars, Value(list, "Content/Item-000/SpriteStar: "));
        Assert.Equal(time, Value(list, "Content/Item-000/TextBestTime: "));
    }

    [Fact]
    public void PackedBoardResultKeepsStarsAndTime()
    {
        BoardData bd = new BoardData();
        bd.CompletedStars = new[] { true, false, true };
        bd.CompletedTime = 45;
        // Star i sits at digit 10^(6+i) and the time below a million: stars {true, false, true}
        // and 45 s give 100000000 + 1000000 + 45 = 101000045.
        Assert.Equal(101000045, bd.GetSaveInt());

        BoardData read = new BoardData();
        // 11000307 sets the 10^7 and 10^6 digits, so stars 0 and 1 are set and the time is 307.
        read.SetSaveInt(11000307);
        Assert.Equal(new[] { true, true, false }, read.CompletedStars);
        Assert.Equal(307, read.CompletedTime);
        Assert.True(read.Completed);
        Assert.Equal(2, read.GetNumCompletedStars());
        // -1 is the value for no result: not completed, no stars and time -1.
        read.SetSaveInt(-1);
        Assert.False(read.Completed);
        Assert.Equal(new[] { false, false, false }, read.CompletedStars);
        Assert.Equal(-1, read.CompletedTime);
    }

    [Fact]
    public void AccountSaveMergesWithTheLocalOneByEachKeysRule()
    {
        host.Start(data);
        // Quotes, a backslash, a separator, a non-ASCII letter, a newline and a control character
        // must all survive the JSON and the encryption unchanged.
        string odd = "a\"b\\c|d-é\n\u0001";
        Dictionary<string, object> local = new Dictionary<string, object>
        {
            { "s.o.StarsCount", 10 }, { "s.stats.FastestTimeOnAnyBoard", 54 }, { "s.o.DidRate", false },
            { "s.o.FirstLaunch", false }, { "s.o.ShowTime", false }, { "s.o.Tileset", "classic1" },
            { "s.o.RegistrationKey", "" }, { "s.o.QuickMatch", true }, { "s.g.combo1", true },
            { "s.b.standard-001", 1000045 }, { "s.b.standard-003", 1000100 },
        };
        Dictionary<string, object> account = new Dictionary<string, object>
        {
            { "s.o.StarsCount", 25 }, { "s.stats.FastestTimeOnAnyBoard", 80 }, { "s.o.DidRate", true },
            { "s.o.FirstLaunch", true }, { "s.o.ShowTime", true }, { "s.o.Tileset", "flags" },
            { "s.o.Background", "ScBackground-05" },
            { "s.o.RegistrationKey", odd }, { "s.o.MusicVolume", 0.25f.ToString() }, { "s.g.combo1", false },
            { "s.b.standard-001", 110000060 }, { "s.b.standard-002", 111000070 }, { "s.o.InstallDate", -3 },
        };
        foreach (KeyValuePair<string, object> kv in local)
        {
            Globals.saveManager.AddSavegameItem(kv.Key, kv.Value, NorvitiaSave.SaveType.Local);
        }
        // Taking Background out of the local list leaves it missing, so the account's value has to
        // be taken.
        Globals.saveManager.ListSaveItems.Remove("s.o.Background");
        // The account save is written where the loader reads it: JSON, encrypted with the
        // manager's key under "k.save".
        PlayerPrefs.SetString("k.save", kEncryption.Encrypt(SimpleJson.encode(account), NorvitiaSaveManager.ENCRYPT_KEY));
        Globals.saveManager.Load(NorvitiaSave.SaveType.NorvitiaAccounts);

        Options o = Globals.options;
        Assert.Equal(25, o.StarsCount);                                   // highest
        Assert.Equal(54, Globals.goalManager.FastestTimeOnAnyBoard);      // lowest
        Assert.True(o.DidRate);                                           // either
        Assert.False(o.FirstLaunch);                                      // both
        Assert.True(o.ShowTime);                                          // the account's
        Assert.Equal("classic1", o.Tileset);                              // a set local string stays
        Assert.Equal("ScBackground-05", o.Background);                    // a missing one takes the account's
        Assert.Equal(odd, o.RegistrationKey);                             // an empty one takes the account's
        Assert.True(o.QuickMatch);                                        // missing in the account
        // The account stores the volume as a string, which the merge reads back as a float.
        Assert.Equal(0.25f, o.MusicVolume);
        Assert.Equal(-3, o.InstallDate);
        // The goal is obtained on the local side only, and it stays obtained.
        Assert.True(Globals.goalManager.ListGoals.First(g => g.ID == "combo1").Obtained);
        Assert.Equal(111000045, Result("standard/001").GetSaveInt());      // each star from either side, lower time
        Assert.Equal(111000070, Result("standard/002").GetSaveInt());
        // A result only the local side has is kept, and a board on neither side stays not
        // completed.
        Assert.Equal(1000100, Result("standard/003").GetSaveInt());
        Assert.False(Result("standard/004").Completed);
    }

    static BoardData Result(string file)
    {
        return SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems.First(bd => bd.BoardFile == file);
    }

    /// <summary>From the startup panel of a later launch to board 1 of the first group.</summary>
    Board OpenBoard1()
    {
        host.Run("click GoButtonPlay");
        host.Run("click Item-001");
        host.Run("click PanelRightBoards/ScrollableArea/Content/Item-000");
        host.Run("wait 3");
        Board b = SceneMain.Instance.TheBoard;
        Assert.Equal(Board.BOARD_STATE.PLAYING, b.BoardState);
        return b;
    }

    /// <summary>Taps an open pair: the last two of a type first, so the board never gets stuck.</summary>
    void Match(Board b)
    {
        List<Tile> open = null;
        foreach (IGrouping<int, Tile> g in b.BoardList.Where(t => t.State != Tile.TILE_STATE.MATCHED).GroupBy(t => t.TileType))
        {
            List<Tile> o = g.Where(t => t.State == Tile.TILE_STATE.OPEN).ToList();
            // Takes any type with two open tiles, but prefers a type whose remaining tiles are all
            // open; matching such a pair can never strand the last tiles of a type.
            if (o.Count >= 2 && (open == null || o.Count == g.Count()))
            {
                open = o;
            }
        }
        // Fails the test rather than tapping when no pair is open.
        Assert.NotNull(open);
        host.Run("tap " + open[0].name);
        host.Run("tap " + open[1].name);
        host.Run("wait 0.5");
    }

    static string Undos(Board b)
    {
        return string.Join(",", b.UndoList.Select(u => u.TileA.name + "+" + u.TileB.name));
    }

    static string BoardLines(string show)
    {
        // A tile line without the hint's passing tint.
        return string.Join("\n", show.Split('\n').Where(l => l.StartsWith("board ") || l.StartsWith("tile "))
            .Select(l => l.StartsWith("tile ") ? string.Join(" ", l.Split(' ').Take(5)) : l));
    }

    string GoalLines()
    {
        host.Run("click GoButtonMenu");
        host.Run("click ButtonGoals");
        // Keeps the goals panel's lines but not the scrollbar lines.
        return string.Join("\n", host.Run("show").Split('\n').Where(l => l.Contains("PanelRightGoals/") && !l.StartsWith("scrollbar")));
    }

    static string Value(string show, string key)
    {
        // Takes the text after the key on the first line that holds it; First throws when no line
        // does.
        string line = show.Split('\n').First(l => l.Contains(key));
        return line.Substring(line.IndexOf(key) + key.Length);
    }
}
