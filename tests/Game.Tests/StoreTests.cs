/*
 * Launches the game as different store platforms, each time with the same data folder and, where a
 * test gives one, an asset folder holding feed files. Tests then check what the feed and saved
 * options turn on: the update message, ad texts, the rate prompt, the privacy box and the cloud
 * sync popup. Helpers write feed files, escape texts as "show" prints them, and finish the
 * tutorial board any number of times. Every folder made through NewDir is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using P = NorvitiaPlatform.PlatformType;

// Store builds (--platform): feed, rate prompt, privacy consent, update message, cloud sync.
public class StoreTests : IDisposable
{
    readonly List<string> dirs = new List<string>();
    readonly string data;

    public StoreTests()
    {
        data = NewDir();
    }

    public void Dispose()
    {
        foreach (string d in dirs)
            if (Directory.Exists(d))
                Directory.Delete(d, true);
    }

    string NewDir()
    {
        string d = Path.Combine(Path.GetTempPath(), "game-store-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        dirs.Add(d);
        return d;
    }

    // A feed folder of the test's own: <plat>_[full_]feed.txt with these options and ad sections.
    static string Feed(string folder, string file, string options)
    {
        // The file name is the platform prefix, such as "ios_", plus "feed.txt"; a "full_" in the
        // prefix marks the variant used once a pack is owned.
        string dir = Path.Combine(folder, "app", "feed", "mahjongsolitaireepic");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, file + "feed.txt"),
            "test feed\n[options]\n" + options + "\n[interstitial]\ninterstitial text\n[banner]\nbanner text\n");
        return folder;
    }

    Host Start(P platform, string assets = null)
    {
        Host h = new Host();
        if (assets != null)
            h.AssetFolder = assets;
        h.Start(data, platform);
        return h;
    }

    // A text as `show` prints it.
    static string Shown(string id)
    {
        // Escapes CRLF first, then any LF left, so both match the \n in "show" output.
        return Globals.textManager.GetText(id).Replace("\r\n", "\\n").Replace("\n", "\\n");
    }

    // Matches the open pairs of the board until none is left, then lets it finish.
    static void FinishBoard(Host h)
    {
        for (int i = 0; i < 20; i++)
        {
            // Takes tile lines with exactly five fields in the "open" state, groups them by the
            // fourth field (the type), and takes the third field (the name) of the first two tiles
            // in a group.
            string[] pair = h.Run("show").Split('\n').Select(l => l.Split(' '))
                .Where(p => p.Length == 5 && p[0] == "tile" && p[4] == "open")
                .GroupBy(p => p[3]).Where(g => g.Count() > 1).Select(g => g.Take(2).Select(p => p[2]).ToArray()).FirstOrDefault();
            if (pair == null)
                break;
            h.Run("tap " + pair[0]);
            h.Run("tap " + pair[1]);
            h.Run("wait 1");
        }
        // Waits for the finish to settle, then the board must report completed; this also fails if
        // 20 pairs did not clear it.
        h.Run("wait 3");
        Assert.Contains("board completed", h.Run("show"));
    }

    // The tutorial board (first launch) finished n times, restarting it in between.
    static void FinishTutorialBoards(Host h, int n, bool started = false)
    {
        if (!started)
        {
            h.Run("click ButtonTutorialMessage");
            h.Run("wait 2");
        }
        for (int i = 0; i < n; i++)
        {
            // When the tutorial board has already been finished once, each round begins with a
            // restart.
            if (i > 0 || started)
            {
                h.Run("click ButtonRestart");
                h.Run("wait 2");
            }
            FinishBoard(h);
        }
    }

    [Fact]
    public void FeedSetsAndSavesOnlineOptionsAndShowsANewUpdateOnce()
    {
        string feed = Feed(NewDir(), "windowsuniversal_", "showrating=2;updatecheck=117;");
        Host h = Start(P.WindowsUniversal, feed);
        h.Run("wait 2");
        // The feed's options bring up the update message and set showrating at once.
        Assert.Contains("LabelMessage: " + Shown("MESSAGE NEW UPDATE"), h.Run("show"));
        Assert.Equal(2, OnlineOptions.showrating);
        h.Run("click GoButtonOK");
        h.Run("quit");

        h = Start(P.WindowsUniversal, feed);
        h.Run("wait 2");
        // The update message is shown only once; the second launch with the same feed has no
        // message box.
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
        h.Run("quit");

        // No feed reachable: the options come from the save.
        h = Start(P.WindowsUniversal, NewDir());
        Assert.Equal(2, OnlineOptions.showrating);
        Assert.Equal(117, OnlineOptions.updatecheck);
    }

    [Fact]
    public void FeedIsFetchedAtMostOnceAnHourAndTheFullVariantOnceAPackIsOwned()
    {
        string feed = NewDir();
        Feed(feed, "ios_", "updatecheck=116;");
        Feed(feed, "ios_full_", "updatecheck=118;");
        Host h = Start(P.iOS, feed);
        h.Run("click GoButtonCancel");
        // Owning a pack makes the full variant the one to fetch.
        SceneMain.Instance.TheUpgradeBehaviour.UnlockPurchase("pack1", false);
        h.Run("pause");
        h.Run("resume");
        h.Run("wait 2");
        // Resuming within the hour does not fetch again, so the full variant's update has no
        // effect yet.
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
        h.Run("quit");

        h = Start(P.iOS, feed);
        h.Run("wait 2");
        // The next launch fetches the full variant, and its options bring up the update message.
        Assert.Contains("LabelMessage: " + Shown("MESSAGE NEW UPDATE"), h.Run("show"));
    }

    [Fact]
    public void FeedAdSectionsReachTheAdStandInsFromTheSixthFetchAndSixteenBoards()
    {
        string feed = Feed(NewDir(), "macappstore_", "updatecheck=116;");
        Host h = Start(P.MacAppStore, feed);
        h.Run("wait 2");
        // Each launch fetches once, so this second launch reaches five fetches and shows no ads
        // despite 16 boards.
        NorvitiaNetwork.Instance.SetAdCheckUsage(4);
        Globals.goalManager.NumCompletedBoards = 16;
        h.Run("quit");

        h = Start(P.MacAppStore, feed);
        h.Run("wait 2");
        Assert.Null(SceneMain.Instance.TheNorvitiaAdBanner.TextFile);
        Globals.goalManager.NumCompletedBoards = 15;
        h.Run("quit");

        h = Start(P.MacAppStore, feed);
        h.Run("wait 2");
        // The third launch makes six fetches but has only 15 boards, so there is still no banner.
        Assert.Null(SceneMain.Instance.TheNorvitiaAdBanner.TextFile);
        Globals.goalManager.NumCompletedBoards = 16;
        h.Run("quit");

        h = Start(P.MacAppStore, feed);
        h.Run("wait 2");
        // With seven fetches and 16 boards, both ad sections are loaded.
        Assert.Equal("banner text", SceneMain.Instance.TheNorvitiaAdBanner.TextFile);
        Assert.Equal("interstitial text", SceneMain.Instance.TheNorvitiaAdInterstitial.TextFile);
    }

    [Fact]
    public void RatePromptAfterEightBoardsYesOpensTheStoreAndUnlocksTheRateBoards()
    {
        Host h = Start(P.GooglePlay);
        h.Run("click GoButtonCancel");
        FinishTutorialBoards(h, 7);
        Assert.DoesNotContain("GoRate", h.Run("show"));
        FinishTutorialBoards(h, 1, true);
        // The prompt appears on the eighth finished board and not before; # in its text becomes
        // 50.
        Assert.Contains("GoRate/LabelMessageRate: " + Shown("rate message").Replace("#", "50"), h.Run("show"));

        h.Run("click ButtonRateYes");
        Assert.Equal(NorvitiaNetwork.ASKRATE_URL_ANDROID, Application.LastOpenedURL);
        h.Run("wait 2");
        // Yes opens the store's rate address, sets DidRate and adds the rate boards, 101-150 in
        // the message.
        Assert.Contains("LabelMessage: " + Shown("rate successfull").Replace("#", "101-150"), h.Run("show"));
        Assert.True(Globals.options.DidRate);
        Assert.Contains(SceneMain.Instance.TheBoardGroupList.ListAllBoardDataItems, b => b.BoardFile == "rate/rate-050");
        h.Run("quit");

        h = Start(P.GooglePlay);
        // The rate boards' number is restored from the save on the next launch.
        Assert.Equal(100, SceneMain.Instance.TheBoardGroupList.rateBoardNum);
    }

    [Theory]
    [InlineData(2, "ButtonRateMaybe", true)]
    [InlineData(1, "ButtonRateNo", false)]
    [InlineData(0, null, false)]
    public void RateLaterAsksAgainAfterEightMoreBoardsNoNeverAndTheFeedCanTurnItOff(int showrating, string answer, bool again)
    {
        Host h = Start(P.Amazon, Feed(NewDir(), "amazon_", "showrating=" + showrating + ";"));
        h.Run("click GoButtonCancel");
        FinishTutorialBoards(h, 8);
        string shown = h.Run("show");
        if (answer == null)
        {
            Assert.DoesNotContain("GoRate", shown);
        }
        else
        {
            // Feed value 2 shows the v2 text with a maybe button; value 1 shows the first text;
            // value 0 shows no prompt at all.
            Assert.Contains("LabelMessageRate: " + Shown(showrating == 2 ? "rate message v2" : "rate message").Replace("#", "50"), shown);
            h.Run("click " + answer);
            Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
        }
        // Eight more boards, counted on from the first eight; the prompt returns only after
        // "maybe".
        FinishTutorialBoards(h, 8, true);
        Assert.Equal(again, h.Run("show").Contains("GoRate/ButtonRateYes"));
        // None of these answers opens an address.
        Assert.Null(Application.LastOpenedURL);
    }

    [Fact]
    public void PrivacyBoxOnFirstLaunchOpensThePolicyThenAcceptClosesItForGood()
    {
        Host h = Start(P.GooglePlay);
        string privacy = "LabelMessage: " + Shown("ACCEPT PRIVACY POLICY").Replace("#", "Mahjong Epic");
        Assert.Contains(privacy, h.Run("show"));
        // Confirm opens the policy page and leaves the box up; only Cancel closes it.
        h.Run("click GoButtonConfirm");
        Assert.Equal("https://www.publisher.example/privacy/", Application.LastOpenedURL);
        Assert.Contains(privacy, h.Run("show"));
        h.Run("click GoButtonCancel");
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
        h.Run("quit");

        h = Start(P.GooglePlay);
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
    }

    [Fact]
    public void UpdateMessageShowsOnceOnASaveFromAnEarlierVersion()
    {
        Host h = Start(P.iOS);
        h.Run("click GoButtonCancel");
        // An older marker stands for a save from an earlier version.
        Globals.options.ShownUpdateMessage = "q";
        h.Run("quit");

        h = Start(P.iOS);
        Assert.Contains("LabelMessage: ^cFF0FNew in this version:", h.Run("show"));
        h.Run("click GoButtonOK");
        // A resize after OK does not bring the message back.
        h.Run("resize 1024 768");
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
        h.Run("quit");

        h = Start(P.iOS);
        Assert.DoesNotContain("panel PanelMessageBox", h.Run("show"));
    }

    // Privacy on the first launch, the update message on a later one from an older save.
    [Theory]
    [InlineData(P.Amazon, false, true, true)]
    [InlineData(P.WindowsUniversal, false, false, true)]
    [InlineData(P.MacAppStore, false, false, false)]
    [InlineData(P.MacAppStore, true, false, true)]
    [InlineData(P.PC, true, false, false)]
    public void PlatformsDecidePrivacyBoxUpdateMessageAndFeed(P platform, bool pack, bool privacy, bool update)
    {
        Host h = Start(platform);
        Assert.Equal(privacy, h.Run("show").Contains("panel PanelMessageBox"));
        h.Run("click GoButtonCancel");
        Globals.options.ShownUpdateMessage = "q";
        // Sets the pack flag, which decides the MacAppStore rows.
        Globals.options.KulKar = pack;
        h.Run("wait 2");
        h.Run("quit");

        h = Start(platform);
        h.Run("wait 2");
        Assert.Equal(update, h.Run("show").Contains("New in this version"));
        // Whether or not the message showed, the marker is updated on the second launch.
        Assert.Equal("r", Globals.options.ShownUpdateMessage);
        // After two launches every platform but PC counts two ad-check fetches; PC counts none.
        Assert.Equal(platform == P.PC ? 0 : 2, PlayerPrefs.GetInt(NorvitiaNetwork.KEY_ADSCHECKUSAGE));
    }

    [Fact]
    public void PcBuildNeverCountsBoardsForTheRatePrompt()
    {
        Host h = Start(P.PC);
        // PC has no privacy box, so the tutorial starts without Cancel.
        FinishTutorialBoards(h, 8);
        Assert.Equal(0, Globals.options.RateAskCount);
        Assert.DoesNotContain("GoRate", h.Run("show"));
    }

    [Fact]
    public void CloudSyncShowsAfterTheFirstEventAtMostFourTimes()
    {
        Host h = Start(P.iOS);
        h.Run("click GoButtonCancel");
        string synced = "PanelPopupMessage/LabelMessage: " + Shown("CLOUD SYNCED");
        const string send = "send KxLibraryiCloudEvents keyValueStoreDidChangeEvent kv";
        List<bool> popups = new List<bool>();
        // Six events, about six seconds apart: the popup shows from the second event through the
        // fifth, then no more.
        for (int i = 0; i < 6; i++)
        {
            h.Run(send);
            h.Run("wait 1");
            popups.Add(h.Run("show").Contains(synced));
            h.Run("wait 5");
        }
        Assert.Equal(new[] { false, true, true, true, true, false }, popups);
        h.Run("quit");

        // The first sync is behind it for good: the next launch shows its first event.
        h = Start(P.iOS);
        // On a new launch, the first event already shows the popup.
        h.Run(send);
        h.Run("wait 1");
        Assert.Contains(synced, h.Run("show"));
    }
}
