/*
 * Holds build-wide constants and shared static state, plus helpers for language selection,
 * platform capability checks, integer dates, OS version checks, camera scaling, collider fitting
 * and a registration key check. The static references such as options and textManager start null
 * and are assigned elsewhere, so SetGameLanguage, ReplacePcBuildText and CutBufferLimited work
 * only once those are set. The language path runs SetGameLanguage to resolve gameLanguage,
 * GetLanguageString to turn it back into a name, and UpdateAllLocalizedText to refresh every
 * registered text. The platform checks all read the static platform type, so their answers are
 * fixed for a given build.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////////////////////
// GLOBALS.cs
/// <summary>
/// Global Data definitions and functions
/// </summary>
///
public static class Globals
{
    public const int VERSIONCODE = 116;
    public const string VERSION = "2.7.3";
    public const string UPDATE_MESSAGE = "^cFF0FNew in this version:^cFFFF\n\n- 25 new free boards.\n\nEnjoy!";
    public const string UPDATE_MESSAGE_FREE = "^cFF0FNew in this version:^cFFFF\n\n- 25 new free boards.\n\nEnjoy!";
    public const string UPDATE_VERSION = "r";
    public const string WEBSITE = "https://www.studio.example/mahjong/";
    public const string BUYLINK = "https://www.studio.example/mahjong/";
    public const string URL_PRIVACY = "https://www.studio.example/privacy/";
    public const string GAMEID = "mahjongsolitaireepic";

    /// <summary>
    /// Store identifiers that GetBundleIdentifier returns unchanged for iOS, both Android stores
    /// and the Mac store; the other platforms build an identifier from a prefix and GAMEID instead.
    /// </summary>
    public const string IOSID = "com.norvitia.ios.mahjongsolitaireepic";
    public const string ANDROIDID = "com.norvitia.android.mahjongsolitaireepic";
    public const string MACID = "com.norvitia.mac.mahjongsolitaireepic";
    public const string MACAPPSTORECATEGORY = "public.app-category.board-games";
    public const string MACAPPSTOREMINOSVERSION = "10.14";

    public const string OSXMINOSVERSION = "10.14";
    public const string MAGICVALUE = "56";
    public const string GID = "71723850";
    public const string NORVITIA_ACC_URL = "https://accounts.studio.example/api/Accounts";

    /// <summary>
    /// Unlike the constants above, these names are plain static fields, so any code can reassign
    /// them at runtime and every later reader sees the new value.
    /// </summary>
    public static string GAMENAME = "Mahjong Solitaire Epic";
    public static string GAMENAME_SHORT = "Mahjong Epic";
    public static string COMPANY = "Norvitia Games";

    /// <summary>
    /// Being const, any branch on this value is resolved when compiling, so flipping it needs a
    /// rebuild rather than a runtime switch.
    /// </summary>
    public const bool DEBUG_BUILD = false;

    // Unity defines
    public const string TK2DSYSTEM_1X = "1x";
    public const string TK2DSYSTEM_2X = "2x";
    public const string TK2DSYSTEM_4X = "4x";

    // Location defines
    public const int VERSION_ASSETBUNDLES = 1;

    public const string OPTION_DEFAULT_TILESET = "classic1";
    public const string OPTION_DEFAULT_BACKGROUND = "ScBackground-01";

    public const string SCENE_MAIN = "SceneMain";
    public const string SCENE_LOAD = "SceneLoad";

    // Unity Tags
    public const string UNITY_TAG_TILE = "Tile";

    // Unity Layers
    public const int UNITY_LAYER_DEFAULT = 0;
    /// <summary>
    /// Unity reserves layers 0 to 7 for built-in layers, so 8 is the first user-defined layer
    /// index.
    /// </summary>
    public const int UNITY_LAYER_GUI = 8;

    /// <summary>
    /// White with zero alpha; it is a mutable static field, so an assignment anywhere changes it
    /// for every user.
    /// </summary>
    public static Color COLOR_INVISIBLE = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// Shared registry filled by other code; nothing here clears it, so entries stay until removed
    /// elsewhere.
    /// </summary>
    public static List<GuiAnchor> ListGuiAnchor = new List<GuiAnchor>();

    /// <summary>
    /// Every member appears in both switches below and in the system-language switch, so a new
    /// language needs a case in all three or it silently falls back.
    /// </summary>
    public enum GAME_LANGUAGE_TYPE {
        LANGUAGE_ENGLISH = 0,
        LANGUAGE_NORWEGIAN = 1,
        LANGUAGE_SWEDISH = 2,
        LANGUAGE_DANISH = 3,
        LANGUAGE_FINNISH = 4,
        LANGUAGE_FRENCH = 5,
        LANGUAGE_GERMAN = 6,
        LANGUAGE_AMERICAN_SPANISH = 7,
        LANGUAGE_BRAZIL_PORTUGUESE = 8,
        LANGUAGE_ITALIAN = 9,
        LANGUAGE_JAPANESE = 10,
        LANGUAGE_DUTCH = 11,
        LANGUAGE_RUSSIAN = 12,
        LANGUAGE_CHINESE = 13,
        LANGUAGE_KOREAN = 14
    }

    /// <summary>
    /// Stays English until SetGameLanguage runs, and keeps its previous value when the stored
    /// language name is not recognised.
    /// </summary>
    public static GAME_LANGUAGE_TYPE gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH;

    /// <summary>
    /// Prefixes the message with Time.time, the seconds since the game started, so log lines can be
    /// ordered in time.
    /// </summary>
    public static void Log(System.Object obj) {
        Debug.Log(Time.time + " - " + obj);
    }



    //
    // Localization
    // --------------------------------

    public static List<TextBehavior> ListLocalizeText = new List<TextBehavior>();

    /// <summary>
    /// Needs options to be assigned. The stored name is compared lower-cased, so "French" and
    /// "french" both work; for example "Default" becomes "default", a German system then yields
    /// "german", that name is written back, and gameLanguage becomes German.
    /// </summary>
    public static void SetGameLanguage() {
        string selectedLanguage = options.Language.ToLower();

        if (selectedLanguage == "default") {

            // Only the listed system languages are mapped; Spanish maps to the American variant,
            // Portuguese to the Brazilian one, and anything else falls back to English.
            switch (Application.systemLanguage) {
                case SystemLanguage.English:
                    selectedLanguage = "english";
                    break;
                case SystemLanguage.Norwegian:
                    selectedLanguage = "norwegian";
                    break;
                case SystemLanguage.Swedish:
                    selectedLanguage = "swedish";
                    break;
                case SystemLanguage.Danish:
                    selectedLanguage = "danish";
                    break;
                case SystemLanguage.Finnish:
                    selectedLanguage = "finnish";
                    break;
                case SystemLanguage.French:
                    selectedLanguage = "french";
                    break;
                case SystemLanguage.German:
                    selectedLanguage = "german";
                    break;
                case SystemLanguage.Spanish:
                    selectedLanguage = "american_spanish";
                    break;
                case SystemLanguage.Portuguese:
                    selectedLanguage = "brazil_portuguese";
                    break;
                case SystemLanguage.Italian:
                    selectedLanguage = "italian";
                    break;
                case SystemLanguage.Japanese:
                    selectedLanguage = "japanese";
                    break;
                case SystemLanguage.Dutch:
                    selectedLanguage = "dutch";
                    break;
                case SystemLanguage.Russian:
                    selectedLanguage = "russian";
                    break;
                case SystemLanguage.Chinese:
                    selectedLanguage = "chinese";
                    break;
                case SystemLanguage.Korean:
                    selectedLanguage = "korean";
                    break;
                default:
                    selectedLanguage = "english";
                    break;
            }

            // Writing the resolved name back means a later call skips system detection and keeps
            // the same language.
            options.Language = selectedLanguage;
        }

        // An unrecognised name matches no case, so gameLanguage keeps whatever value it had before
        // this call.
        switch (options.Language.ToLower())
        {
            case "english":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH;
                break;
            case "norwegian":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_NORWEGIAN;
                break;
            case "swedish":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_SWEDISH;
                break;
            case "danish":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_DANISH;
                break;
            case "finnish":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_FINNISH;
                break;
            case "french":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_FRENCH;
                break;
            case "german":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_GERMAN;
                break;
            case "american_spanish":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_AMERICAN_SPANISH;
                break;
            case "brazil_portuguese":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_BRAZIL_PORTUGUESE;
                break;
            case "italian":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_ITALIAN;
                break;
            case "japanese":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_JAPANESE;
                break;
            case "dutch":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_DUTCH;
                break;
            case "russian":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_RUSSIAN;
                break;
            case "chinese":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_CHINESE;
                break;
            case "korean":
                gameLanguage = GAME_LANGUAGE_TYPE.LANGUAGE_KOREAN;
                break;
        }
    }

    /// <summary>
    /// Inverse of the second switch in SetGameLanguage: it returns exactly the names that method
    /// accepts, so the pair round-trips, and English is the fallback for any value not listed.
    /// </summary>
    public static string GetLanguageString() {
        string returnString = "english";

        switch (gameLanguage)
        {
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ENGLISH:
                returnString = "english";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_NORWEGIAN:
                returnString = "norwegian";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_SWEDISH:
                returnString = "swedish";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DANISH:
                returnString = "danish";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FINNISH:
                returnString = "finnish";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_FRENCH:
                returnString = "french";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_GERMAN:
                returnString = "german";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_AMERICAN_SPANISH:
                returnString = "american_spanish";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_BRAZIL_PORTUGUESE:
                returnString = "brazil_portuguese";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_ITALIAN:
                returnString = "italian";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_JAPANESE:
                returnString = "japanese";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_DUTCH:
                returnString = "dutch";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_RUSSIAN:
                returnString = "russian";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_CHINESE:
                returnString = "chinese";
                break;
            case Globals.GAME_LANGUAGE_TYPE.LANGUAGE_KOREAN:
                returnString = "korean";
                break;
        }

        return returnString;
    }

    /// <summary>
    /// Asks each TextBehavior in ListLocalizeText to redraw in the current language, so call it
    /// after SetGameLanguage; SetLocalizedText must not add to or remove from the list, because
    /// changing a List while foreach enumerates it throws InvalidOperationException.
    /// </summary>
    public static void UpdateAllLocalizedText() {
        foreach (TextBehavior textBehavior in ListLocalizeText)
        {
            textBehavior.SetLocalizedText();
        }
    }

    /// <summary>
    /// Runs only when IsPcBuild is true, and needs textManager to be assigned. Each pair is applied
    /// twice, as looked up and lower-cased, so if "Tap" and "Click" are the localized words, "Tap a
    /// tile" becomes "Click a tile" and "tap twice" becomes "click twice".
    /// </summary>
    public static void ReplacePcBuildText() {
        if (IsPcBuild())
        {
            string search = textManager.GetText("Tap", "");
            string replace = textManager.GetText("Click", "");

            // An empty or missing search word skips the pair, so a language without that key gets
            // no replacement instead of replacing empty text.
            if (!string.IsNullOrEmpty(search))
            {
                textManager.ReplaceOnAll(search, replace);
                textManager.ReplaceOnAll(search.ToLower(), replace.ToLower());
            }

            search = textManager.GetText("Pinch", "");
            replace = textManager.GetText("MouseWheel", "");

            if (!string.IsNullOrEmpty(search))
            {
                textManager.ReplaceOnAll(search, replace);
                textManager.ReplaceOnAll(search.ToLower(), replace.ToLower());
            }

            search = textManager.GetText("Swipe", "");
            replace = textManager.GetText("Drag", "");

            if (!string.IsNullOrEmpty(search))
            {
                textManager.ReplaceOnAll(search, replace);
                textManager.ReplaceOnAll(search.ToLower(), replace.ToLower());
            }
        }
    }

    /// <summary>
    /// Null until assigned elsewhere; ReplacePcBuildText dereferences it.
    /// </summary>
    public static TextManager textManager = null;
    //
    // OnlineOptions
    //

    /// <summary>
    // Get baseurl base server address
    /// </summary>
    public static string GetAssetBundleUrlConst() {
        // Returns the current value of the static field on OnlineOptions, so the result is only as
        // current as whatever last set that field.
        return OnlineOptions.assetbundleurl;
    }

    //
    // Crossplatform
    //

    /// <summary>
    // Get platform bundle identifier
    /// </summary>
    public static string GetBundleIdentifier()
    {
        // Prefix for the builds without a fixed store ID. Those builds append the platform name
        // and GAMEID, for example "com.norvitia.pc." + GAMEID.
        string bundleIdentifier = "com.norvitia.";

        // Both Android stores share one identifier. For example a Web build returns the prefix
        // followed by "web." and GAMEID, and an unlisted platform type gets the same form as PC.
        switch (NorvitiaPlatform.platformType)
        {
            case NorvitiaPlatform.PlatformType.iOS:
                bundleIdentifier = IOSID;
                break;
            case NorvitiaPlatform.PlatformType.GooglePlay:
            case NorvitiaPlatform.PlatformType.Amazon:
                bundleIdentifier = ANDROIDID;
                break;
            case NorvitiaPlatform.PlatformType.MacAppStore:
                bundleIdentifier = MACID;
                break;
            case NorvitiaPlatform.PlatformType.PC:
                bundleIdentifier += "pc." + GAMEID;
                break;
            case NorvitiaPlatform.PlatformType.Web:
                bundleIdentifier += "web." + GAMEID;
                break;
            case NorvitiaPlatform.PlatformType.WindowsUniversal:
                bundleIdentifier += "windowsuniversal." + GAMEID;
                break;
            default:
                bundleIdentifier += "pc." + GAMEID;
                break;
        }

        return bundleIdentifier;
    }

    //
    // Utils
    //

    public static string ExtractWwwFilename(string www) {
        // Splits on both slash kinds and drops empty pieces, so a trailing slash is ignored:
        // "a/b/" yields "b" and "x/y.png?v=2" yields "y.png?v=2" with the query kept. Input with
        // no pieces, such as "" or "///", yields "".
        string[] wwwSplit = www.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

        if (wwwSplit != null && wwwSplit.Length > 0)
        {
            // GetUpperBound(0) is Length - 1 for a one-dimensional array, so this is the last
            // piece.
            return wwwSplit[wwwSplit.GetUpperBound(0)];
        }
        else
        {
            return "";
        }
    }

    public static string GetHttpsUrl(string url)
    {
        string httpsUrl = url;

        // Null and empty input come back unchanged rather than failing.
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }

        if (httpsUrl.Contains("http://"))
        {
            httpsUrl = httpsUrl.Replace("http://", "https://");
        }

        return httpsUrl;
    }

    /// <summary>
    /// Any reachability other than NotReachable, whether carrier data or a local network, counts as
    /// available; this says a route exists, not that a given server answers.
    /// </summary>
    public static bool IsInternetAvailable() {
        bool result = false;

        if (Application.internetReachability != NetworkReachability.NotReachable)
            result = true;

        return result;
    }



    //
    // Save Variables
    //

    public static SceneLoad sceneLoad = null;

    public static GoalManager goalManager = null;

    /// <summary>
    /// Read by SetGameLanguage and CutBufferLimited, so it must be assigned before either runs.
    /// </summary>
    public static Options options = null;

    public static NorvitiaPlatform platform = null;

    public static NorvitiaSaveManager saveManager = null;

    public static NorvitiaAccountsBehavior norvitiaAccountsBehavior = null; 

    public static bool HasRunInit = false;

    public static bool ScheduledCloudLoad = false;

    public static bool Is4x = false;

    public static bool IsGooglePlayPass = false;

    //
    // General helper functions
    //
    //

    /// <summary>
    // Get mouse position in world coordinates
    /// </summary>
    /// <param name="customZ">Custom Z</param>
    /// <returns>Position (Vector3)</returns>
	public static Vector3 GetMousePosition(float customZ) {
		// Needs SceneMain.Instance and its CameraGame. customZ is passed as the screen point's z,
		// which for a perspective camera is the distance in front of the camera at which the world
		// point is placed.
		return SceneMain.Instance.CameraGame.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, customZ));
	}

    /// <summary>
    // Get int date as DateTime
    /// </summary>
    /// <param name="date">Integer date example: 20121224</param>
    /// <returns>DateTime (System.DateTime)</returns>
    public static DateTime GetIntDateAsDateTime(int date) {
        // Expects eight digits laid out as year, month, day; a value outside the eight-digit range
        // returns the current local time unchanged.
        DateTime returnDate = DateTime.Now;

        if (date < 10000000 || date > 99999999) return returnDate;

        try
        {
            // date / 10000 takes the first four digits, (date / 100) % 100 the middle two and date
            // % 100 the last two. A month of 13 or a day the month lacks makes the constructor
            // throw, and the empty catch leaves the current time as the result.
            returnDate = new DateTime(date / 10000, (date / 100) % 100, date % 100);
        }
        catch (Exception)
        {
        }

        return returnDate;
    }

    /// <summary>
    // Get todays date as Integer date
    /// </summary>
    public static int GetTodaysDateAsInt() {
        //20121224
        int todaysDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;

        // Packs the local date the same way as GetDateAsInt.
        return todaysDate;
    }

    /// <summary>
    // Get date as int date
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static int GetDateAsInt(DateTime date)
    {
        // Year * 10000 + month * 100 + day keeps the digits in year, month, day order, so these
        // integers sort like the dates they encode and GetIntDateAsDateTime turns them back.
        int intDate = date.Year * 10000 + date.Month * 100 + date.Day;
        return intDate;
    }

    /// <summary>
    // Get current date and time as seconds. Reference point: November 21 2017 at 0:00
    /// </summary>
    public static float GetDateTimeNowAsSecs() {
        DateTime asSecs = DateTime.Now;

        // Subtracts a fixed local midnight from DateTime.Now, so the value grows by 86400 per day
        // and turns negative if the clock is set before that reference.
        float delta = (float)(asSecs - new DateTime(2017,11,21)).TotalSeconds;

        return delta;
    }



    //
    // OS version lower than helpers
    //

    public static bool HasBelowMountainLion() {
        // True when the reported OS string contains Mac OS X 10.4, 10.5, 10.6 or 10.7; any other
        // string, including non-Mac systems, gives false.
        string sysOs = SystemInfo.operatingSystem;

        if (sysOs.Contains("Mac OS X 10.4") || sysOs.Contains("Mac OS X 10.5") || sysOs.Contains("Mac OS X 10.6") || sysOs.Contains("Mac OS X 10.7"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Same check as HasBelowMountainLion without 10.7.
    /// </summary>
    public static bool HasBelowLion() {
        string sysOs = SystemInfo.operatingSystem;

        if (sysOs.Contains("Mac OS X 10.4") || sysOs.Contains("Mac OS X 10.5") || sysOs.Contains("Mac OS X 10.6"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True for reported iPhone OS major versions 1 to 4.
    /// </summary>
    public static bool HasBelowIos5() {
        string sysOs = SystemInfo.operatingSystem;

        // Each version is matched with a trailing space or dot, so that "iPhone OS 1" does not also
        // catch 10 to 19.
        if (sysOs.Contains("iPhone OS 1 ") || sysOs.Contains("iPhone OS 1.") || sysOs.Contains("iPhone OS 2 ") || sysOs.Contains("iPhone OS 2.") || sysOs.Contains("iPhone OS 3 ") || sysOs.Contains("iPhone OS 3.") || sysOs.Contains("iPhone OS 4 ") || sysOs.Contains("iPhone OS 4."))
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Same matching as HasBelowIos5 with major version 5 added.
    /// </summary>
    public static bool HasBelowIos6() {
        string sysOs = SystemInfo.operatingSystem;

        if (sysOs.Contains("iPhone OS 1 ") || sysOs.Contains("iPhone OS 1.") || sysOs.Contains("iPhone OS 2 ") || sysOs.Contains("iPhone OS 2.") || sysOs.Contains("iPhone OS 3 ") || sysOs.Contains("iPhone OS 3.") || sysOs.Contains("iPhone OS 4 ") || sysOs.Contains("iPhone OS 4.") || sysOs.Contains("iPhone OS 5 ") || sysOs.Contains("iPhone OS 5."))
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// True for Android major versions 1 to 12. The trailing space or dot keeps shorter numbers
    /// from matching longer ones: a string such as "Android OS 13 / API-33" contains "Android OS 1"
    /// followed by "3", which matches neither "Android OS 1 " nor "Android OS 1.", so the result is
    /// false.
    /// </summary>
    public static bool HasBelowAndroid13() {
        string sysOs = SystemInfo.operatingSystem;

        if (sysOs.Contains("Android OS 1 ") || sysOs.Contains("Android OS 1.") || sysOs.Contains("Android OS 2 ") || sysOs.Contains("Android OS 2.") || sysOs.Contains("Android OS 3 ") || sysOs.Contains("Android OS 3.") || sysOs.Contains("Android OS 4 ") || sysOs.Contains("Android OS 4.") || sysOs.Contains("Android OS 5 ") || sysOs.Contains("Android OS 5.") || sysOs.Contains("Android OS 6 ") || sysOs.Contains("Android OS 6.") || sysOs.Contains("Android OS 7 ") || sysOs.Contains("Android OS 7.") || sysOs.Contains("Android OS 8 ") || sysOs.Contains("Android OS 8.") || sysOs.Contains("Android OS 9 ") || sysOs.Contains("Android OS 9.") || sysOs.Contains("Android OS 10 ") || sysOs.Contains("Android OS 10.") || sysOs.Contains("Android OS 11 ") || sysOs.Contains("Android OS 11.") || sysOs.Contains("Android OS 12 ") || sysOs.Contains("Android OS 12."))
        {
            return true;
        }
        else return false;
    }


    //
    // Check for various device types
    //

    /// <summary>
    // Check if device has HD display
    /// </summary>
    public static bool IsHdDevice() {
        // Needs both a maximum texture size of at least 4096 and a game camera at least 1080
        // pixels high: 1920x1080 with 8192 passes, a 720-pixel-high camera fails. Any exception,
        // such as SceneMain.Instance not yet set, is swallowed and gives false.
        try
        {
            if (SystemInfo.maxTextureSize >= 4096 && SceneMain.Instance.CameraGame.pixelHeight >= 1080)
            {
                return true;
            }

            return false;
        }
        catch
        {

        }

        return false;
    }

    /// <summary>
    // Check if device has low memory
    /// </summary>
    public static bool IsLowMemoryDevice() {
        // Old iPad 1 memory size: 296
        // Old iPad 2 memory size: 505
        // Kindle Fire memory size: 495

        if (SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize < 520)
        {
            // systemMemorySize is in megabytes; a value of zero or below means unknown and is not
            // treated as low memory.
            return true;
        }

        return false;
    }

    /// <summary>
    // Check if screen is aspect ratio 4 to 3 and small (older iPad)
    /// </summary>
    public static bool IsAspectRatio43andSmall() {
        // Height over width as a truncated percentage: 768/1024 and 1536/2048 both give 75, while
        // a ratio of 0.7499 truncates to 74.
        int heightRatio = (int)(((float)(Screen.height) / (float)(Screen.width)) * 100f);
        int usingSmall = 75;

        // Also reads the scale mode of resolution override 0, which SetGameResolutionScale sets,
        // so the answer depends on whether that method has already run.
        if (SceneMain.Instance.tk2dCameraGame.resolutionOverride[0].autoScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitHeight && heightRatio == usingSmall)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if the current build has an update message
    /// </summary>
    public static bool HasUpdateMessage() {
        // True for iOS, Google Play, Amazon, Mac App Store and Windows Universal builds; PC, Web
        // and any other platform give false. The feed, code and rate checks below use the same
        // five platforms.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.WindowsUniversal)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if current build is a PC build
    /// </summary>
    public static bool IsPcBuild() {
        // PC, Mac App Store and Web count as PC builds, so the Mac store build is both a store
        // build above and a PC build here; ReplacePcBuildText relies on this check.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.PC || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Web)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if current build rss feed is norvitia style
    /// </summary>
    public static bool HasNorvitiaFeed() {
        // Same five platforms as HasUpdateMessage.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.WindowsUniversal)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if current build has redeem norvitia code
    /// </summary>
    public static bool HasNorvitiaCode() {
        // Same five platforms as HasUpdateMessage.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.WindowsUniversal)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    // Check if current build has limited standard boards
    /// </summary>
    public static bool HasLimitedStandardBoards() {
        // PC and Mac App Store only; the same set as IsStandalonePcBuild, but Web, unlike in
        // IsPcBuild, is excluded.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.PC || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    // Check if the build is a standalone PC build
    /// </summary>
    public static bool IsStandalonePcBuild() {
        // Same two platforms as HasLimitedStandardBoards.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.PC || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    // Check if this build has a rate message
    /// </summary>
    public static bool IsRateBuild() {
        // Same five platforms as HasUpdateMessage.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.WindowsUniversal)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if this build has the privacy policy message
    /// </summary>
    public static bool CanShowPrivacyPolicyMessage() {
        // Only the three mobile store platforms; the Mac and Windows store builds are excluded
        // here though they count in the checks above.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Check if this build has the privacy policy consent box
    /// </summary>
    public static bool CanShowPrivacyPolicyConsent() {
        // Only the two Android stores, a subset of the platforms that show the privacy message.
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    // Set tk2d camera game resolution scaling
    /// </summary>
    /// <param name="theCamera">Unity Camera</param>
    /// <param name="thetk2dCamera">tk2d Camera</param>
    public static void SetGameResolutionScale(Camera theCamera, tk2dCamera thetk2dCamera) {
        // Picks a scale mode for resolution override 0 from the camera's pixel size, trying exact
        // sizes first, then an exact 4:3 ratio, then two 720-high sizes, with FitHeight for
        // everything else.
        if (theCamera.pixelHeight < 640f) // this is to avoid top/down screens to be missed at the informational dialog boxes
        {
            thetk2dCamera.resolutionOverride[0].autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitHeight;
        }

        // Listed sizes get a fixed scale of height / 384: 768 gives 2, 1536 gives 4, 2048 gives
        // about 5.33 and 1668 about 4.34. 2388x1668 is not 4:3 but is matched here by size.
        if (theCamera.pixelWidth == 1024 && theCamera.pixelHeight == 768 || theCamera.pixelWidth == 2048 && theCamera.pixelHeight == 1536 || theCamera.pixelWidth == 2732 && theCamera.pixelHeight == 2048 || theCamera.pixelWidth == 2224 && theCamera.pixelHeight == 1668 || theCamera.pixelWidth == 2388 && theCamera.pixelHeight == 1668)
        {
            thetk2dCamera.resolutionOverride[0].autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.None;
            thetk2dCamera.resolutionOverride[0].scale = (float)(theCamera.pixelHeight) / 384f;
        }
        else
        if ((float)(theCamera.pixelHeight) / (float)(theCamera.pixelWidth) == (0.75f))
        {
            // Other sizes whose height / width is exactly 0.75 in float use the same rule, for
            // example 800x600 gives 600 / 384 = 1.5625; sizes where the float division is not
            // exactly 0.75 fall through.
            thetk2dCamera.resolutionOverride[0].autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.None;
            thetk2dCamera.resolutionOverride[0].scale = (float)(theCamera.pixelHeight) / 384f;
        }
        else
        if (theCamera.pixelWidth == 1024 && theCamera.pixelHeight == 720 || theCamera.pixelWidth == 2048 && theCamera.pixelHeight == 1440)
        {
            // These two sizes use a 360-pixel base instead: 720 / 360 = 2 and 1440 / 360 = 4.
            thetk2dCamera.resolutionOverride[0].autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.None;
            thetk2dCamera.resolutionOverride[0].scale = (float)(theCamera.pixelHeight) / 360;
        }
        else
        {
            thetk2dCamera.resolutionOverride[0].autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitHeight;
        }

        // Recomputes the camera matrix so the new scale applies right away.
        thetk2dCamera.UpdateCameraMatrix();
    }

    /// <summary>
    // Try and parse string to int.
    /// </summary>
    /// <param name="str">String to parse</param>
    /// <param name="defaultValue">Default value if parsing fails</param>
    /// <returns>Integer</returns>
    public static int TryParseInt(string str, int defaultValue = 0)
    {
        try
        {
            // int.Parse throws on null, empty, non-numeric or out-of-range text, and every case
            // returns defaultValue: "12a" and "2147483648" both give the default.
            return int.Parse(str);
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    // Try and parse string to float.
    /// </summary>
    /// <param name="str">String to parse</param>
    /// <param name="defaultValue">Default value if parsing fails</param>
    /// <returns>Float</returns>
    public static float TryParseFloat(string str, float defaultValue)
    {
        try
        {
            // Uses the current culture's number format, so the accepted decimal separator varies
            // with the device's culture; on any exception defaultValue is returned, and unlike
            // TryParseInt it has no default value.
            return float.Parse(str);
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    // Check if a string can be considered valid
    /// </summary>
    /// <param name="theString">String to check</param>
    /// <param name="minimumLength">Minimum length needed</param>
    /// <returns>Boolean</returns>
    public static bool IsValidString(string theString, int minimumLength = 0) {
        // Null, empty and whitespace-only strings are rejected first; the length test then counts
        // the untrimmed string, so with minimumLength 3 "ab" fails but " ab" passes.
        if (string.IsNullOrEmpty(theString) || theString.Trim().Length == 0) return false;

        if (theString.Length < minimumLength) return false;

        return true;
    }

    /// <summary>
    // Internal helper function for FixColliderBounds
    /// </summary>
    private static readonly Vector3[] boxExtents = {new Vector3(-1, -1, -1),
                                        new Vector3(+1, -1, -1),
                                        new Vector3(-1, +1, -1),
                                        new Vector3(+1, +1, -1),
                                        new Vector3(-1, -1, +1),
                                        new Vector3(+1, -1, +1),
                                        new Vector3(-1, +1, +1),
                                        new Vector3(+1, +1, +1)};

    /// <summary>
    // Internal helper function for FixColliderBounds
    /// </summary>
    private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
    {
        // A transform in ignoreItems is skipped together with its whole subtree. For each
        // MeshFilter with a mesh, the eight corners of its local bounds are moved into the root's
        // local space and minMax[0] and minMax[1] are widened to hold them.
        if (!ignoreItems.Contains(t))
        {
            var mf = t.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                Bounds meshLocalBounds = mf.sharedMesh.bounds;

                // Despite the name, rootWorldToLocal times the mesh's local-to-world matrix maps
                // mesh-local points straight into the root's local space.
                Matrix4x4 meshLocalToWorldMatrix = rootWorldToLocal * t.localToWorldMatrix;

                for (int cornerIdx = 0; cornerIdx < 8; ++cornerIdx)
                {
                    // Each row of boxExtents holds a sign per axis, so center plus extents scaled
                    // by those signs visits all eight corners once.
                    Vector3 meshLocalSpaceCornerPos = meshLocalBounds.center + Vector3.Scale(meshLocalBounds.extents, boxExtents[cornerIdx]);
                    Vector3 rootLocalSpaceCornerPos = meshLocalToWorldMatrix.MultiplyPoint(meshLocalSpaceCornerPos);
                    minMax[0] = Vector3.Min(minMax[0], rootLocalSpaceCornerPos);
                    minMax[1] = Vector3.Max(minMax[1], rootLocalSpaceCornerPos);
                }
            }

            for (int i = 0; i < t.childCount; ++i)
            {
                var child = t.GetChild(i);
                // Without includeAllChildren a child that has its own Collider is skipped with its
                // subtree, so nested items with their own colliders do not enlarge the parent's
                // bounds.
                if (includeAllChildren || child.GetComponent<Collider>() == null)
                    GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
            }
        }
    }

    /// <summary>
    // Internal helper function for FixColliderBounds
    /// </summary>
    private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
    {
        // minMax[0], the running minimum, starts at float.MaxValue and minMax[1], the running
        // maximum, at float.MinValue, so the first corner found replaces both.
        Vector3 min = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        Vector3 max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3[] minMax = { max, min };

        GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);
        Bounds bounds = new Bounds();
        // If no mesh was found both entries still hold their starting values and an empty Bounds
        // with zero center and size is returned.
        if (minMax[0] != max && minMax[1] != min)
            bounds.SetMinMax(minMax[0], minMax[1]);
        return bounds;
    }

    public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform)
    {
        // Public entry point that ignores nothing and descends into every child, including those
        // with colliders.
        return GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
    }

    /// <summary>
    // Item wants to have the collidar bounds fit with contents of sprite
    /// </summary>
    public static void FixColliderBounds(tk2dUIItem item) {
        // Fits the item's collider to its meshes: the item's own bounds, measured in its local
        // space without editorIgnoreBounds and without children that have colliders, are merged
        // with each non-null extra bounds transform.
        HashSet<Transform> ignoreItems = new HashSet<Transform>(item.editorIgnoreBounds);
        var t = item.transform;
        var c = item.GetComponent<Collider>();

        Bounds cBounds = GetRendererBoundsInChildren(t, ignoreItems, t, false);

        foreach (var eb in item.editorExtraBounds)
        {
            if (eb != null)
            {
                Bounds extraBounds = GetRendererBoundsInChildren(t, ignoreItems, eb, false);
                // A zero-size result means no mesh was found; encapsulating that empty Bounds
                // would stretch the box out to the local origin, so it is skipped.
                if (extraBounds.size != Vector3.zero)
                {
                    cBounds.Encapsulate(extraBounds);
                }
            }
        }

        // A BoxCollider is fitted only in x and y; its own z size and z center are kept.
        var boxCollider = c as BoxCollider;
        if (boxCollider != null)
        {
            cBounds.size = new Vector3(cBounds.size.x, cBounds.size.y, boxCollider.size.z);
            cBounds.center = new Vector3(cBounds.center.x, cBounds.center.y, boxCollider.center.z);

            boxCollider.size = cBounds.size;
            boxCollider.center = cBounds.center;
        }

        // A SphereCollider gets z center 0 and a radius of half the larger of x and y, so bounds
        // of 2 by 1 give radius 1; a collider of any other type, or none, is left unchanged.
        var sphereCollider = c as SphereCollider;
        if (sphereCollider != null)
        {
            sphereCollider.center = new Vector3(cBounds.center.x, cBounds.center.y, 0);
            sphereCollider.radius = 0.5f * Mathf.Max(cBounds.size.x, cBounds.size.y);
        }
    }

    /// <summary>
    // Check if cut buffer is limited
    /// </summary>
    public static bool CutBufferLimited() {
        // Checks the registration key stored in options, so options must be assigned first.
        return CutVerticalPlane(options.RegistrationKey);
    }

    /// <summary>
    // Check if cut buffer is limited
    /// </summary>
    public static bool CutVerticalPlane(string regkey) {
        // Normalises the key by upper-casing, removing dashes and trimming, then returns true only
        // when it passes the prefix, checksum and quotient checks below; every other path returns
        // false.
        string[] free_keys = { "KX54255595195033" };
        string computed_code = "";
        string check_regkey = regkey.ToUpper().Replace("-", "").Trim();
        string check_regkey_crc32 = "";
        int diff = 1;
        int cosine_tenta = 0;
        int inv_cosine_left = 0;
        int inv_cosine_right = 0;


        CRC32 crc32 = new CRC32();

        // An exact match with an entry in free_keys returns false before any other check runs.
        foreach (string free_key in free_keys)
        {
            if (check_regkey == free_key)
            {
                return false;
            }
        }

        computed_code += "K";
        computed_code += "X";

        // After normalising, the key must be exactly 16 characters; anything else returns false.
        if (check_regkey.Length != 16)
        {
            return false;
        }

        // Dashes are inserted from the highest index down so that each insert leaves the earlier
        // positions unchanged, giving four groups of four in 19 characters.
        check_regkey = check_regkey.Insert(12, "-");
        check_regkey = check_regkey.Insert(8, "-");
        check_regkey = check_regkey.Insert(4, "-");

        computed_code += "56-";

        // The grouped key must start with the prefix built above, "KX56-".
        if (!check_regkey.StartsWith(computed_code))
        {
            return false;
        }

        // Positions 2 and 3 are the prefix digits, which the previous check fixes, so the divisor
        // is their sum, 11.
        inv_cosine_left = int.Parse(check_regkey[2].ToString());
        inv_cosine_right = int.Parse(check_regkey[3].ToString());

        // Positions 12 and 13 are the last two characters of the third group, read as a two-digit
        // number and integer-divided by that sum: "33" gives 3, "07" gives 0.
        cosine_tenta = int.Parse("" + check_regkey[12].ToString() + check_regkey[13].ToString());
        cosine_tenta /= inv_cosine_left + inv_cosine_right;

        // Positions 17 and 18 are the last two characters of the key.
        string provided_code = "" + check_regkey[17].ToString() + check_regkey[18].ToString();

        // The checksum covers the first 17 characters, dashes included, which is everything but
        // the two provided characters; the first two characters of its text form must match them.
        check_regkey_crc32 = check_regkey.Substring(0, 17);
        check_regkey_crc32 = crc32.GetCrc32(check_regkey_crc32).ToString();
        check_regkey_crc32 = check_regkey_crc32.Substring(0, 2);

        // True needs both the checksum match and a quotient of at least diff, 1, which means the
        // two-digit number must be at least the divisor.
        if (provided_code == check_regkey_crc32)
        {
            if (cosine_tenta >= diff)
            {
                return true;
            }

            return false;
        }
        else
        {
            return false;
        }
    }
}
