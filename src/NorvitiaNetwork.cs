/*
 * Talks to a remote feed server. It downloads a per-platform feed text file or code text file,
 * parses it, and passes the results to the online options, to the interstitial and banner ad
 * objects, or to unlocks and counters. CheckFeed and CheckCode each stop every coroutine on this
 * object. They then start DownloadFile, which stores its request in downloadingFile, plus a waiter
 * coroutine that polls that same field once per second until the request is done, then parses the
 * text. The object survives scene loads and is reached through the lazily found Instance. AskRate
 * counts calls and, past a threshold, shows the rate message box after a one-second delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;

/// <summary>
/// Interacts with Norvitia server.
/// </summary>
public class NorvitiaNetwork : MonoBehaviour {
    public const string ASKRATE_URL_IOS = "itms-apps://itunes.apple.com/app/id687207809?action=write-review";
    public const string ASKRATE_URL_AMAZON = "http://www.amazon.com/gp/mas/dl/android?p=com.norvitia.android.mahjongsolitaireepic";
    public const string ASKRATE_URL_ANDROID = "market://details?id=com.norvitia.android.mahjongsolitaireepic";
    public const string ASKRATE_URL_MACAPPSTORE = "macappstore://itunes.apple.com/us/app/mahjong-solitaire-epic/id687208243?ls=1&mt=12";
    public const string ASKRATE_URL_WINDOWSUNIVERSAL = "http://www.tilegames.example/mahjong/";
    /// <summary>
    /// Number of counted AskRate calls needed before the prompt can appear. RateAskCount keeps
    /// growing past it, so once 8 is reached every later qualifying call shows the prompt again.
    /// </summary>
    public const int ASKRATE_COUNT = 8;
    public const string FEED_URL_SUFFIX = "mahjongsolitaireepic";
    /// <summary>
    /// Number of feed parses, stored in PlayerPrefs under KEY_ADSCHECKUSAGE, before ad sections are
    /// handed on. For example, parses 1 to 5 skip the ads and parse 6 onward pass them, provided at
    /// least 16 boards are completed.
    /// </summary>
    public const int ADSCHECK_COUNT = 6;
    public const string KEY_ADSCHECKUSAGE = "FeedAdsCheckUsage";
    
    /// <summary>
    /// Starts one hour in the past so the very first CheckFeed passes the 60-minute throttle at
    /// once.
    /// </summary>
    DateTime lastCheckTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));

    /// <summary>
    /// Shared between DownloadFile, which assigns it, and the waiter coroutines, which read it and
    /// set it back to null when done. Only one request is tracked at a time.
    /// </summary>
    private UnityWebRequest downloadingFile = null;

    private static NorvitiaNetwork s_Instance;

	public void Awake() {
		// Keeps this object, its lastCheckTime and any running download alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}

    /// <summary>
    /// Get the only NorvitiaNetwork instance.
    /// </summary>
	public static NorvitiaNetwork Instance
	{
		get
		{
            // FindObjectOfType runs only while the cache is null, such as on first access or after
            // the object was destroyed, since Unity's == treats a destroyed object as null.
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(NorvitiaNetwork)) as NorvitiaNetwork;
                // Outside the editor a missing object is not logged; callers simply receive null.
                if (s_Instance == null && Application.isEditor)
                {
                    Debug.Log("Could not locate a NorvitiaNetwork object. You have to have exactly one NorvitiaNetwork in the scene.");
                }
            }

			return s_Instance;
		}
	}

    /// <summary>
    /// Returns at once for non-rate builds. Each call made while RateShow is set increments
    /// RateAskCount even when showMessage is false, so silent calls still move the count toward
    /// ASKRATE_COUNT.
    /// </summary>
    public void AskRate(bool showMessage)
    {
        if (!Globals.IsRateBuild())
        {
            return;
        }
        if (Globals.options.RateShow)
        {
            Globals.options.RateAskCount++;

            // All three are required: the local count, the server option showrating of at least 1,
            // and the caller's flag.
            if (Globals.options.RateAskCount >= ASKRATE_COUNT && OnlineOptions.showrating >= 1 && showMessage)
            {
                // Ends any earlier pending prompt, so only one delayed prompt runs. It also ends
                // any feed or code waiter coroutine running on this object.
                StopAllCoroutines();
                StartCoroutine(ThreadShowMessageBox());
            }
        }
    }

    IEnumerator ThreadShowMessageBox()
    {
        // The message box might not be visible right away when we win, if there is 
        // a congratulations message first.
        yield return new WaitForSeconds(1f);
        SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.RATE, "", "", "", "", null);
    }

    /// <summary>
    /// Platforms without a case (PC, Web, AmazonUnderground, None) get an empty string.
    /// </summary>
    public string GetUrlRateReview()
    {
        string strUrl = "";
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.iOS:
                strUrl = ASKRATE_URL_IOS;
                break;
            case NorvitiaPlatform.PlatformType.Amazon:
                strUrl = ASKRATE_URL_AMAZON;
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                strUrl = ASKRATE_URL_ANDROID;
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                strUrl = ASKRATE_URL_WINDOWSUNIVERSAL;
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                strUrl = ASKRATE_URL_MACAPPSTORE;
                break;
        }
        return strUrl;
    }

    // Every game id will have its own subdirectory.
    public string GetFeedUrlPrefix()
    {
        // No slash is added between feedurl and the suffix, so feedurl must end with one. For
        // example, "base/" yields "base/mahjongsolitaireepic/".
        return OnlineOptions.feedurl + FEED_URL_SUFFIX + "/";
    }

    /// <summary>
    /// Builds prefix + platform prefix + optional "full_" + "feed.txt". For example, GooglePlay
    /// with KjoptEnPakke() true gives "...android_full_feed.txt", while PC has no platform prefix
    /// and gives "...feed.txt".
    /// </summary>
    private string GetUrlCheckFeed()
    {
        string platformPrefix = "";
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.Amazon:
                platformPrefix = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                platformPrefix = "android_";
                break;
            case NorvitiaPlatform.PlatformType.iOS:
                platformPrefix = "ios_";
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                platformPrefix = "macappstore_";
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                platformPrefix = "windowsuniversal_";
                break;
        }
        // "full_" is inserted only when TheUpgradeBehaviour.KjoptEnPakke() returns true.
        return GetFeedUrlPrefix()
            + platformPrefix + (SceneMain.Instance.TheUpgradeBehaviour.KjoptEnPakke() ? "full_" : "") + "feed.txt";
	}

    /// <summary>
    /// Same naming scheme as GetUrlCheckFeed, but the file name ends in "code.txt".
    /// </summary>
    private string GetUrlCheckCode()
    {
        string platformPrefix = "";
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.Amazon:
                platformPrefix = "amazon_";
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
                platformPrefix = "android_";
                break;
            case NorvitiaPlatform.PlatformType.iOS:
                platformPrefix = "ios_";
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                platformPrefix = "macappstore_";
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                platformPrefix = "windowsuniversal_";
                break;
        }
        return GetFeedUrlPrefix()
            + platformPrefix + (SceneMain.Instance.TheUpgradeBehaviour.KjoptEnPakke() ? "full_" : "") + "code.txt";
    }

	/// <summary>
	/// Guards run in order: feed feature flag, reachability, then the hourly throttle.
	/// </summary>
	public void CheckFeed()
	{
        if (!Globals.HasNorvitiaFeed())
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        // Don't check too often, it takes time to send the request too.
        TimeSpan ts = DateTime.Now.Subtract(lastCheckTime);
        // A check 59 minutes after the last one returns here; one at 60 minutes or later proceeds.
        if (ts.TotalMinutes < 60)
        {
            return;
        }
        // Updated before the request is sent, so a failed download still blocks further checks for
        // an hour.
        lastCheckTime = DateTime.Now;

        // Rewrites the value stored in OnlineOptions itself, so every later URL built from it uses
        // https.
        if (OnlineOptions.feedurl.Contains("http://"))
        {
            // Make this secure :).
            OnlineOptions.feedurl = OnlineOptions.feedurl.Replace("http://", "https://");
        }

		string strUrl = GetUrlCheckFeed();
        if (!String.IsNullOrEmpty(strUrl))
        {
            Globals.Log("Checking Feed... ");
            // Stops the previous waiter so it cannot pick up the new request. It also cancels a
            // pending rate prompt.
            StopAllCoroutines();
            // StartCoroutine runs DownloadFile up to its first yield right away, so
            // downloadingFile is already set when the waiter below makes its first null check.
            StartCoroutine(DownloadFile(strUrl));
            StartCoroutine(WaitForDownloadFeed());
        }
	}

    /// <summary>
    /// Unlike CheckFeed, this has no hourly throttle and no http-to-https rewrite; each call issues
    /// a new request.
    /// </summary>
    public void CheckCode()
    {
        if (!Globals.HasNorvitiaCode())
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        string strUrl = GetUrlCheckCode();
        if (!String.IsNullOrEmpty(strUrl))
        {
            StopAllCoroutines();
            StartCoroutine(DownloadFile(strUrl));
            StartCoroutine(WaitForDownloadCode());
        }
    }


    /// <summary>
    /// The request is assigned before the yield so the waiters can poll it; this coroutine only
    /// waits for completion and reads nothing.
    /// </summary>
    IEnumerator DownloadFile(string file)
	{
        // Note: We are not allowed to download more than 1-2 times per hour,
        // so don't use this method lightly!
        downloadingFile = UnityWebRequest.Get(Globals.GetHttpsUrl(file));
        yield return downloadingFile.SendWebRequest();
	}

	/// <summary>
	/// Polls once per second. The field is checked again after the wait because it may have been
	/// cleared in the meantime. The loop ends once the request is done, whether or not it
	/// succeeded.
	/// </summary>
	private IEnumerator WaitForDownloadFeed()
	{
        bool finished = false;
		while (!finished) 
		{
            if (downloadingFile == null)
            {
                break;
            }
			yield return new WaitForSeconds(1);
            if (downloadingFile == null)
            {
                break;
            }
			if (downloadingFile.isDone)
			{
                string strError = downloadingFile.error;
                // The body is read only when there is no error; otherwise the contents are an
                // empty string.
                string strFileContents = (String.IsNullOrEmpty(strError)) ? downloadingFile.downloadHandler.text : "";
				finished = true;
                downloadingFile.Dispose();
                // Cleared after Dispose so nothing reads the disposed request.
                downloadingFile = null;
                // A response whose text contains "internal server error", in any letter case, is
                // treated as a failure and logged.
                if (strError == null && strFileContents != null
                    && !strFileContents.ToLower().Contains("internal server error"))
				{
					ProcessTextFile(strFileContents);
					break;
				}
                else
                {
                    Globals.Log("Feed failed... " + strError);
                }

			}

		}

	}
    /// <summary>
    /// Same polling scheme as WaitForDownloadFeed, but successful text goes to ProcessTextFileCode
    /// and failures are not logged.
    /// </summary>
    private IEnumerator WaitForDownloadCode()
    {
        bool finished = false;
        while (!finished)
        {
            if (downloadingFile == null)
            {
                break;
            }
            yield return new WaitForSeconds(1);
            if (downloadingFile == null)
            {
                break;
            }
            if (downloadingFile.isDone)
            {
                string strError = downloadingFile.error;
                string strFileContents = (String.IsNullOrEmpty(strError)) ? downloadingFile.downloadHandler.text : "";
                finished = true;
                downloadingFile = null;
                if (strError == null && strFileContents != null
                    && !strFileContents.ToLower().Contains("internal server error"))
                {
                    ProcessTextFileCode(strFileContents);
                }
            }
        }
    }

    /// <summary>
    /// Sections start with a header line beginning with "[" and run until the next "[" line or the
    /// end of the text. A header containing "interstitial", "banner" or "options", in any case,
    /// selects where the body goes, and a later section of the same kind overwrites an earlier one.
    /// For example, the lines "v1", "[banner]", "a", "b", "[options]", "x" give banner "a\nb" and
    /// options "x".
    /// </summary>
    private void ProcessTextFile(string fileContents)
	{
		// File Contents can sometimes return an error message, if the server is down.  We can't trust anything downloaded
		// from the server before we do some basic error checking.

		//-----------------------------------------------------------
		// First: Check for basic errors.  Garbage content.
		//-----------------------------------------------------------

        if (fileContents != "")
        {
			// After these three replacements only "\n" separates lines. The split keeps empty
			// entries, so blank lines remain as empty strings.
			fileContents = fileContents.Replace("\n\n", "\n");
			fileContents = fileContents.Replace("\r\n", "\n");
			fileContents = fileContents.Replace("\r", "\n");
			string[] fileLines = fileContents.Split (new string[]{"\n" }, StringSplitOptions.None);

			string firstEntry = "";
			string secondEntry = "";
			string section = "";
			string interstitial = "";
			string banner = "";
            string options = "";

			int CurrentLineIdx = 0;
			while (CurrentLineIdx <= fileLines.GetUpperBound (0)) 
			{
				if (CurrentLineIdx == 0)
				{
					// First line in file does not matter.
					CurrentLineIdx++;
				}
				else
				{
					// The inner loop consumes a section body and leaves CurrentLineIdx on the next
					// header, so this line is normally a header. A non-header line, for example
					// one before the first header, leaves section unchanged.
					firstEntry = fileLines [CurrentLineIdx];
					CurrentLineIdx++;
					if (firstEntry.StartsWith ("[") && CurrentLineIdx <= fileLines.GetUpperBound (0))
					{
						secondEntry = fileLines [CurrentLineIdx];
						section = "";
						// Collects body lines joined by "\n" until the next line that starts with
						// "[". At end of file it stops with secondEntry set to empty.
						while (!secondEntry.StartsWith("["))
						{
							if (!String.IsNullOrEmpty (section)) {
								section += "\n";
							}
							section += secondEntry;
							CurrentLineIdx++;
							if (CurrentLineIdx > fileLines.GetUpperBound (0))
							{
								secondEntry = "";
								break;
							}
							secondEntry = fileLines [CurrentLineIdx];

						}
					}
					// Empty body lines add trailing newlines; for example, the lines "a" and ""
					// first give "a\n", which this loop trims back to "a".
					while (section.EndsWith ("\r") || section.EndsWith ("\n"))
					{
						// Last line in a section.
						section = section.Remove (section.Length - 1);
					}
                    if (firstEntry.ToLower().Contains("interstitial"))
                    {
                        interstitial = section;
                    }
                    if (firstEntry.ToLower().Contains("banner"))
                    {
                        banner = section;
                    }
                    if (firstEntry.ToLower().Contains("options"))
                    {
                        options = section;
                    }

				}

			}

			//-----------------------------------------------------------
			// OK, everything is loaded into interstitial and banner now.
			// Actually send them to their respective classes.
			//-----------------------------------------------------------
            if (!String.IsNullOrEmpty(options))
            {
                // Options are applied before the update check so that updatecheck below reflects
                // this feed.
                OnlineOptions.ProcessText(options);
            }

            // Prompts only when the remote value is above 1, above VERSIONCODE, and different from
            // LastUpdateCheck. For example, VERSIONCODE 40, updatecheck 42 and LastUpdateCheck 41
            // show the message and store 42, so a later feed that still says 42 shows nothing.
            if (OnlineOptions.updatecheck > 1)
            {
                if (Globals.VERSIONCODE < OnlineOptions.updatecheck) {
                    if (Globals.options.LastUpdateCheck != OnlineOptions.updatecheck) {
                        // It's not the same as the last update check.
                        // This should get reset when you load the game.
                        // But only when there is an actual internet connection and 
                        // the update check goes through.
                        Globals.options.LastUpdateCheck = OnlineOptions.updatecheck;

                        SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK
                           , Globals.textManager.GetText("MESSAGE NEW UPDATE"), Globals.textManager.GetText("OK"), "", "", null);
                    }
                }
            }
            // PlayerPrefs.GetInt returns 0 for a missing key, so the first parse stores 1. The
            // counter rises on every parse of non-empty text.
            int usage = PlayerPrefs.GetInt(KEY_ADSCHECKUSAGE);
            usage++;
            SetAdCheckUsage(usage);
            // Both conditions are needed; for example, usage 6 with 15 completed boards still
            // skips the ads.
            if (usage >= ADSCHECK_COUNT && Globals.goalManager.NumCompletedBoards >= 16)
            {
                // Let one of these load first.
                if (!String.IsNullOrEmpty(interstitial))
                {
                    SceneMain.Instance.TheNorvitiaAdInterstitial.ProcessTextFile(interstitial);
                }
                if (!String.IsNullOrEmpty(banner))
                {
                    SceneMain.Instance.TheNorvitiaAdBanner.ProcessTextFile(banner);
                }
            }

        }
    }

    public void SetAdCheckUsage(int checkUsage)
    {
        // Setting this below ADSCHECK_COUNT holds back ad sections again until enough further
        // parses have happened.
        PlayerPrefs.SetInt(KEY_ADSCHECKUSAGE, checkUsage);
    }

    #region Enable codes.
    /// <summary>
    /// Reads remote codes from code.txt in the game's feed folder.
    /// Each line is key=value; known keys unlock packs or set stars and completed boards.
    /// </summary>
    /// <param name="fileContents"></param>
    private void ProcessTextFileCode(string fileContents)
    {
        // File Contents can sometimes return an error message, if the server is down.  We can't trust anything downloaded
        // from the server before we do some basic error checking.
        if (fileContents != "")
        {
            // Same line normalisation as ProcessTextFile.
            fileContents = fileContents.Replace("\n\n", "\n");
            fileContents = fileContents.Replace("\r\n", "\n");
            fileContents = fileContents.Replace("\r", "\n");
            string[] fileLines = fileContents.Split(new string[] { "\n" }, StringSplitOptions.None);

            bool didProcess = false;
            int CurrentLineIdx = 0;
            while (CurrentLineIdx <= fileLines.GetUpperBound(0))
            {
                // A line without "=" gives one token and is skipped. Extra "=" signs add tokens,
                // but only the first two are used; for example, "stars=5=x" uses "5".
                string[] tokens = fileLines[CurrentLineIdx].Split(new string[] { "=" }, StringSplitOptions.None);
                if (tokens.GetUpperBound(0) >= 1)
                {
                    // Keys and the value "true" are compared case-insensitively; any other value,
                    // such as "false", unlocks nothing.
                    if (tokens[0].ToLower() == "kulkar" && tokens[1].ToLower() == "true")
                    {
                        SceneMain.Instance.TheUpgradeBehaviour.UnlockPurchase("pack1", false);
                        didProcess = true;
                    }
                    else if (tokens[0].ToLower() == "kulkar2" && tokens[1].ToLower() == "true")
                    {
                        SceneMain.Instance.TheUpgradeBehaviour.UnlockPurchase("pack2", false);
                        didProcess = true;
                    }
                    else if (tokens[0].ToLower() == "kulkar3" && tokens[1].ToLower() == "true")
                    {
                        SceneMain.Instance.TheUpgradeBehaviour.UnlockPurchase("pack3", false);
                        didProcess = true;
                    }
                    else if (tokens[0].ToLower() == "stars")
                    {
                        // The raw value and the current count are passed to Globals.TryParseInt,
                        // and its result replaces the count.
                        Globals.options.StarsCount = Globals.TryParseInt(tokens[1], Globals.options.StarsCount);
                        didProcess = true;
                    }
                    else if (tokens[0].ToLower() == "completedboards")
                    {
                        Globals.goalManager.NumCompletedBoards = Globals.TryParseInt(tokens[1], Globals.goalManager.NumCompletedBoards);
                        didProcess = true;
                    }
                }
                CurrentLineIdx++;
            }
            // One message covers the whole file and appears only if at least one known key
            // matched.
            if (didProcess)
            {
                SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK
                    , "Updated!", Globals.textManager.GetText("OK"), "", "", null);
            }
        }
    }
    #endregion
}
