/*
 * Exercises the options panel through Host commands and the static SceneMain and Globals state,
 * most tests first booting through the tutorial so a board is in play. Helpers restart on the same
 * data folder to prove settings persist, or delete its cache subfolder to prove downloaded
 * tilesets and backgrounds are fetched again. Checks read the text that show prints, files in the
 * cache, the last opened URL and the standard error log. One test maps the image host to an empty
 * folder through the GAME_HOSTS environment variable and turns EngineHost.InternetReachable off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The options panel: volumes, checkboxes, language, tileset, background, reset boards, links.
public class OptionsTests : IDisposable
{
    /// <summary>
    /// No constructor starts the game, so each test chooses its own launch and platform; Dispose
    /// checks the folder exists before deleting it.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "game-options-" + Guid.NewGuid().ToString("N"));
    readonly Host host = new Host();

    public void Dispose()
    {
        host.Run("quit");
        if (Directory.Exists(data))
            Directory.Delete(data, true);
    }

    // A first launch played through the tutorial; the next board is then being played.
    void Boot(NorvitiaPlatform.PlatformType platform = NorvitiaPlatform.PlatformType.PC)
    {
        host.Start(data, platform);
        // The six taps make the tutorial board's matches by tile name; the waits come before Next,
        // which moves on to the following board.
        Do("click ButtonTutorialMessage", "wait 2", "tap 01-07-13", "tap 01-07-17", "tap 00-07-12",
           "tap 00-07-18", "tap 00-07-14", "tap 00-07-16", "wait 3", "click ButtonNext", "wait 2");
    }

    // Runs the commands and returns what the last one printed.
    string Do(params string[] commands)
    {
        // Outputs of earlier commands are discarded; with no commands the result is empty.
        string last = "";
        foreach (string c in commands)
            last = host.Run(c);
        return last;
    }

    void Restart()
    {
        host.Run("quit");
        // Same folder, so saved options and downloaded files carry over into the new start.
        host.Start(data);
    }

    // A start after the device has cleared the app's cache.
    void StartWithoutCache()
    {
        host.Run("quit");
        // Only the cache subfolder is removed; saved options stay, so the start must fetch the
        // chosen images again.
        Directory.Delete(Path.Combine(data, "cache"), true);
        host.Start(data);
    }

    // Opens the options panel from the game menu, then runs the commands.
    string Options(params string[] then)
    {
        // Clicks the menu button only when the options button is not already shown, so a menu that
        // is already open gets no second click.
        if (!host.Run("show").Contains("button PanelLeftGameMenu/ButtonOptions"))
            host.Run("click GoButtonMenu");
        string shown = Do("click ButtonOptions", "wait 1", "show");
        Assert.Contains("panel PanelRightOptions", shown);
        // With follow-up commands, only what the last one printed is returned.
        return then.Length > 0 ? Do(then) : shown;
    }

    const string Row = "Content/Checkbox";

    static string Text(string id) => Globals.textManager.GetText(id);
    static string Msg(string id) => "LabelMessage: " + Text(id);
    bool Cached(string file) => File.Exists(Path.Combine(data, "cache", file));
    static Board TheBoard => SceneMain.Instance.TheBoard;
    static BoardData Board1 => SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems[0];

    [Fact]
    public void VolumesSetMusicAndUiSoundAreSavedAndSongsFollowEachOther()
    {
        Boot();
        // A music value of 0.03 is shown as 0.00 while 0.05 is kept; sound stays at 0.80.
        Assert.Contains(" playing volume 0.00 sound volume 0.80", Options("scroll ScollBarMusic 0.03", "scroll ScollBarSound 0.8", "show"));
        Assert.Contains(" playing volume 0.05 sound volume 0.80", Do("scroll ScollBarMusic 0.05", "show"));
        host.Run("click ButtonClose");
        Restart();
        Assert.Contains(" playing volume 0.05 sound volume 0.80", host.Run("show"));
        Assert.Contains("ScollBarMusic: 0.05", Options());

        AudioSource music = SceneMain.Instance.TheMusicPlayer.TheAudioSource;
        AudioClip first = music.clip;
        // Waiting past the clip's length plus one second must leave a different clip playing.
        host.Run("wait " + (first.length + 1));
        Assert.NotSame(first, music.clip);
        Assert.Contains("music " + music.clip.name + " playing", host.Run("show"));
    }

    [Fact]
    public void RandomSongsSkipAnEmptySlotAndStartOverOnceEachSongPlayed()
    {
        host.Start(data);
        MusicPlayer player = SceneMain.Instance.TheMusicPlayer;
        AudioClip a = AudioClip.Create("A", 2f), b = AudioClip.Create("B", 2f);
        player.Songs = new[] { a, null, b };
        player.PickRandomSong = true;
        player.PreviousSongs.Clear();
        player.TheAudioSource.clip = null;
        // Each song plays once in 3.5 s; the next pick would come after 4 s.
        var heard = new HashSet<AudioClip>();
        // Superset requires heard to be a subset of {a, b}, so the null slot is never found
        // playing at any sample, and PreviousSongs must be empty again once both played.
        for (int i = 0; i < 7; i++)
        {
            host.Run("wait 0.5");
            heard.Add(player.TheAudioSource.clip);
        }
        Assert.Superset(new HashSet<AudioClip> { a, b }, heard);
        Assert.Empty(player.PreviousSongs);
    }

    [Fact]
    public void CheckboxesApplyWhenThePanelClosesAndAreSaved()
    {
        Boot();
        // A locked tile starts tinted with the tileset's ColorDarken; Shadows off must turn it
        // white, but only after Close.
        Tile locked = TheBoard.BoardList.First(t => t.State == Tile.TILE_STATE.LOCKED);
        Assert.Equal(SceneMain.Instance.TheTileset.ColorDarken, locked.SpriteTile.color);
        Options();
        foreach (string box in new[] { "QuickMatch", "Time", "MatchesLeft", "Shadows", "SortOnStars", "Fullscreen" })
            host.Run("click Checkbox" + box);
        string open = host.Run("show");
        Assert.Contains(Row + "QuickMatch: on", open);
        Assert.Contains(Row + "Shadows: off", open);
        // While the panel is open the time text is still absent, yet the fullscreen click has
        // already taken effect.
        Assert.DoesNotContain("text Hud/TextTime:", open);
        Assert.True(Screen.fullScreen);

        string shown = Do("click ButtonClose", "wait 1", "show");
        Assert.Contains("text Hud/TextTime: ", shown);
        Assert.Contains("text Hud/TextMatchesLeft: " + TheBoard.NumMatches, shown);
        Assert.Equal(Color.white, locked.SpriteTile.color);

        // Quick match: the pair fades where it lies instead of flying.
        Tile[] pair = TheBoard.BoardList.Where(t => t.State == Tile.TILE_STATE.OPEN)
            .GroupBy(t => t.TileType).First(g => g.Count() > 1).ToArray();
        Tile a = pair[0];
        Do("tap " + a.name, "tap " + pair[1].name);
        Assert.Same(TheBoard.TransformUndoList, a.transform.parent);
        Assert.Null(a.GetComponent<KxSpline>());
        Assert.InRange(a.SpriteTile.color.a, 0f, 0.99f);

        Restart();
        string saved = Options();
        foreach (string box in new[] { "QuickMatch", "Time", "MatchesLeft", "SortOnStars" })
            Assert.Contains(Row + box + ": on", saved);
        // After restart the four checked boxes are back on and Shadows stays off.
        Assert.Contains(Row + "Shadows: off", saved);
    }

    [Fact]
    public void FullscreenCheckboxIsOnlyInPcBuildsAndLeavesNoGap()
    {
        Boot(NorvitiaPlatform.PlatformType.GooglePlay);
        string shown = Options();
        Assert.DoesNotContain("CheckboxFullscreen", shown);
        Assert.Contains(Row + "QuickMatch: off", shown);
        float[] rows = SceneMain.Instance.TheOptionsBehaviour.ListSortItems.Where(t => t != null).Select(t => t.localPosition.y).ToArray();
        // On GooglePlay the fullscreen row is absent and the remaining rows sit at -552 minus 52
        // per row, so no gap is left where it was.
        Assert.Equal(Enumerable.Range(0, rows.Length).Select(i => -552f - 52 * i), rows);
    }

    [Fact]
    public void LanguageButtonAsksThenStepsToTheNextLanguage()
    {
        Boot();
        // The language button first asks; cancel keeps English, confirm steps to Finnish, where
        // every localized label changes text and the flag follows, and the next click steps to
        // French without asking.
        Assert.Contains(Msg("CHANGE LANGUAGE"), Options("click ButtonLanguage", "show"));
        Assert.Contains("LabelButtonLanguage: English", Do("click GoButtonCancel", "show"));
        var labels = Globals.ListLocalizeText.Select(t => t.GetComponent<tk2dTextMesh>()).ToList();
        string[] english = labels.Select(l => l.text).ToArray();
        string fi = Do("click ButtonLanguage", "click GoButtonConfirm", "show");
        Assert.Contains("LabelButtonLanguage: Suomi", fi);
        Assert.Contains("SpriteFlag: flag-finnish", fi);
        Assert.All(labels, l => Assert.DoesNotContain(l.text, english));
        Assert.Contains("LabelButtonLanguage: Français", Do("click ButtonLanguage", "show"));
        host.Run("click ButtonClose");
        Restart();
        Assert.Contains("SpriteFlag: flag-french", Options());
    }

    [Fact]
    public void LanguageWalkStepsThroughAllFifteenAndBackToEnglish()
    {
        Boot();
        Options();
        TextWriter err = Console.Error;
        var log = new StringWriter();
        var banners = new HashSet<string>();
        Console.SetError(log);
        try
        {
            // Only the first step confirms the question; fifteen steps in total lead back to
            // English, each language giving a distinct banner text.
            Do("click ButtonLanguage", "click GoButtonConfirm");
            for (int i = 0; i < 15; i++)
            {
                string shown = Do(i > 0 ? "click ButtonLanguage" : "wait 0", "show");
                string lang = Globals.options.Language;
                string file = File.ReadAllText(AppContext.BaseDirectory + "Resources/text/" + lang + ".txt");
                // The expected button label is the line after [LANGUAGENAME] in that language's
                // text file.
                Assert.Contains("LabelButtonLanguage: " + file.Split("[LANGUAGENAME]\r\n")[1].Split("\r\n")[0], shown);
                Assert.Contains("SpriteFlag: flag-" + lang, shown);
                foreach (TextBehavior t in Globals.ListLocalizeText)
                    Assert.Equal(Text(t.TextID), t.GetComponent<tk2dTextMesh>().text);
                banners.Add(Text("UPSELL BANNER"));
            }
        }
        finally
        {
            Console.SetError(err);
        }
        Assert.Equal("english", Globals.options.Language);
        Assert.Equal(15, banners.Count);
        // No text lookup during the walk may log Missing Text ID on the captured standard error.
        Assert.DoesNotContain("Missing Text ID", log.ToString());
    }

    [Fact]
    public void TilesetDownloadsIsCachedAndTheBoardRedealsItsSprites()
    {
        Boot();
        // A tile with OriginalTileType above 35 shows its type mod 35 under alphabet, e.g. type 40
        // as tileset-05, and its original number again under classic1.
        Tile tile = TheBoard.BoardList.First(t => t.OriginalTileType > 35);
        string before = "tile " + tile.name + " tileset-" + tile.OriginalTileType.ToString("D2");
        Assert.Contains(before, host.Run("show"));
        string shown = Options("click Tileset-alphabet", "show");
        Assert.Contains(Msg("downloading"), shown);
        Assert.Contains("images tileset alphabet tile 14.5x21 texture 16x16", shown);
        Assert.Contains("tile " + tile.name + " tileset-" + (tile.OriginalTileType % 35).ToString("D2"), shown);
        // The downloaded tileset is stored in the cache as a -4x png file.
        Assert.True(Cached("tilesets/sctileset-alphabet-4x.png"));

        host.Run("wait 10");
        shown = Options("click Tileset-classic1", "show");
        Assert.Contains("images tileset classic1 tile 14.5x21.5 texture 4x4", shown);
        Assert.Contains(before, shown);
        Assert.DoesNotContain("panel PanelPopupMessage", shown);

        Assert.Contains("images tileset alphabet", Options("click Tileset-alphabet", "show"));
        // With the cache removed, the start fetches alphabet again and stores it anew.
        StartWithoutCache();
        Assert.Contains("images tileset alphabet tile 14.5x21 texture 16x16", Do("wait 1", "show"));
        Assert.True(Cached("tilesets/sctileset-alphabet-4x.png"));
    }

    [Fact]
    public void BackgroundDownloadsIsCachedAndPremiumOnesAskForTheUpgradeUntilAPackIsOwned()
    {
        Boot();
        string shown = Options("click Background-ScBackground-03", "show");
        Assert.Contains(Msg("background downloading"), shown);
        Assert.Contains("background ScBackground-03 texture 16x8", shown);
        Assert.True(Cached("backgrounds/scbackground-03-4x.jpg"));

        // With the cache cleared, a start shows the default, then fetches the chosen one again.
        StartWithoutCache();
        Assert.Contains("background ScBackground-03 texture 16x8", Do("wait 1", "show"));
        Assert.True(Cached("backgrounds/scbackground-03-4x.jpg"));
        Restart();
        Assert.Contains("background ScBackground-03 texture 16x8", host.Run("show"));

        // A premium background without a pack asks for the upgrade; OK opens the upgrade panel,
        // keeps background 03 and caches nothing, while KulKar set lets 08 load.
        Assert.Contains(Msg("background premium"), Options("click Background-ScBackground-08", "show"));
        shown = Do("click GoButtonOK", "show");
        Assert.Contains("panel PanelRightUpgrade", shown);
        Assert.Contains("background ScBackground-03 texture 16x8", shown);
        Assert.False(Cached("backgrounds/scbackground-08-4x.jpg"));

        Globals.options.KulKar = true;
        Assert.Contains("background ScBackground-08 texture 16x8", Options("click Background-ScBackground-08", "show"));
    }

    [Fact]
    public void CachedImagesLoadWithoutTheServerAndOfflineRefusesOthers()
    {
        Boot();
        // The flags tileset is downloaded and cached first; GAME_HOSTS then points the image host
        // at an empty local folder, so every fetch misses.
        string empty = Directory.CreateDirectory(Path.Combine(data, "no-server")).FullName;
        Options("click Tileset-flags", "wait 10");
        Options("click Tileset-classic1");
        Environment.SetEnvironmentVariable("GAME_HOSTS", "cdn.gamestudio.example=" + empty);

        // A miss the server cannot answer: told, nothing changes.
        Assert.Contains(Msg("download failed"), Options("click Tileset-colors", "wait 6", "show"));
        Assert.Equal("classic1", Globals.options.Tileset);
        Assert.False(Cached("tilesets/sctileset-colors-4x.png"));
        host.Run("wait 10");

        // Offline: a cached tileset still loads, others are refused.
        EngineHost.InternetReachable = false;
        Assert.Contains("images tileset flags tile 13.5x20 texture 16x16", Options("click Tileset-flags", "show"));
        Assert.Contains(Msg("download no internet"), Options("click Tileset-cards", "show"));
        string shown = Do("click GoButtonOK", "click Background-ScBackground-02", "show");
        Assert.Contains(Msg("background no internet"), shown);
        Assert.Contains("images tileset flags tile 13.5x20 texture 16x16, background ScBackground-01 texture 4x4", shown);
    }

    [Fact]
    public void ResetBoardsAsksThenClearsEveryResultAndSaves()
    {
        Boot();
        // SetSaveInt marks board 1 completed, and the restart shows that state was saved.
        Board1.SetSaveInt(111000045);
        Restart();
        BoardData board = Board1;
        Assert.True(board.Completed);
        Assert.Contains(Msg("RESET BOARDS MESSAGE"), Options("click ButtonResetBoards", "show"));
        host.Run("click GoButtonCancel");
        Assert.True(board.Completed);
        // Confirm clears the result at once, and the later restart shows the reset was saved.
        Do("click ButtonResetBoards", "click GoButtonConfirm");
        Assert.False(board.Completed);
        Restart();
        Assert.False(Board1.Completed);
    }

    [Fact]
    public void PrivacyPolicyOpensItsAddressAndCreditsHelpMoreGamesTheirPanels()
    {
        Boot();
        Options("click ButtonPrivacyPolicy");
        // Application.LastOpenedURL records the address the privacy button opened.
        Assert.Equal("https://www.norvitia.com/privacy/", Application.LastOpenedURL);
        Assert.Contains("panel PanelRightCredits", Do("click ButtonCredits", "show"));
        // Only the first line of the help stars text is compared.
        Assert.Contains("text PanelRightHelp/LabelStars: " + Text("HELP STARS").Split("\r\n")[0], Options("click ButtonHelp", "show"));
        Assert.Contains("panel PanelRightShare", Options("click ButtonMoreGames", "show"));
    }
}
