/*
 * Holds player preferences and progress flags and saves and restores them through NorvitiaSave
 * under keys prefixed s.o. Save writes every field. Load reads from the given save type, though
 * some fields are always read from local storage, then applies one-time migrations and, for local
 * loads with a live scene, loads the selected tileset into SceneMain. Stars are kept as a list of
 * increments whose sum is exposed as StarsCount, and only that sum is saved. SortBoardsMerge picks
 * between a local and a cloud string by length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Options
{
	public bool ShowTime = false;

    /// <summary>
    /// Each entry is a change in stars. The list is capped at 20 entries by folding the oldest into
    /// the next, which keeps the sum unchanged.
    /// </summary>
    private List<int> ListStarsCount = new List<int>();

    public int StarsCount
    {
        // Summed on every read, so an empty list gives 0.
        get {
            int retval = 0;
            for (int i = 0; i < ListStarsCount.Count; i++)
            {
                retval = retval + ListStarsCount[i];
            }
            return retval;
        }
        set
        {
            if (ListStarsCount.Count == 0) // This is for compatibility becuase there was no ListStarsCount, so start from 40 or below and split by two numbers.
            {
                // On an empty list the value is split into two halves, plus 1 when it is odd, so
                // 41 gives 20, 20, 1. Even 0 adds two entries, so every later set takes the
                // increment branch.
                int halfvalue = value;
                ListStarsCount.Add(halfvalue / 2);
                ListStarsCount.Add(halfvalue / 2);
                if (halfvalue % 2 != 0)
                {
                    ListStarsCount.Add(1);
                }
            }
            else
            {
                // Later sets store only the difference from the current sum. Going from 41 to 45
                // appends 4, and a lower value appends a negative entry.
                int currentstars = StarsCount;
                int totalstars = value;
                ListStarsCount.Add(totalstars - currentstars);
                // Past 20 entries the first is added into the second and then removed, so [5, 3,
                // ...] becomes [8, ...], leaving 20 entries with the same sum.
                if (ListStarsCount.Count > 20)
                {
                    ListStarsCount[1] = ListStarsCount[1] + ListStarsCount[0];
                    ListStarsCount.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// FirstLaunch and FirstCloudSync default to true and are read with the Lowest mode on load.
    /// </summary>
    public bool FirstLaunch = true;
    public bool FirstCloudSync = true;
    /// <summary>
    /// Used both by the field initializer and by Load as the fallback when nothing is stored.
    /// </summary>
    private const float DefaultSoundVolume = 0.65f;
    public float SoundVolume = DefaultSoundVolume;
    private const float DefaultMusicVolume = 0.4f;
    public float MusicVolume = DefaultMusicVolume;
    /// <summary>
    /// While the stored ResetCache is below this value, Load clears the cache and then raises
    /// ResetCache to it.
    /// </summary>
    private const int ResetCacheDefault = 5;
    public bool DarkenLockedTiles = true;
    public string Background = "";
    public string Tileset = "";
    public int RateAskCount = 0; // 0 == don't ask (yet), 1 == maybe ask later, 2 == don't ask ever
    public bool RateShow = true; // true == don't ask on first launch because new install, false == will ask on first launch
    public bool TutorialUndoShown = false;
    public bool TutorialHintShown = false;
    public int AndroidDailyNotificationId = -1;
    public int AndroidWeeklyNotificationId = -1;
    public int AndroidWeeklyNotificationId10 = -1;
    public int AndroidWeeklyNotificationId14 = -1;
    public string Language = "";
    public bool DidRate = false;
    public bool KulKar = false;
    public bool KulKar2 = false;
    public bool KulKar3 = false;
    public bool RevokedKulKar = false;
    public bool RevokedKulKar2 = false;
    public bool RevokedKulKar3 = false;
    public int PurchasedOnPlatform = -1;
    public bool HasChangedBackgroundTileset = false;
    public bool ShownReminderChangeBackground = false;
	public string ShownUpdateMessage = "";
	public string RegistrationKey = "";
	public bool QuickMatch = false;
	public bool ShowMatchesLeft = false;
	public bool SortOnStars = false;
	/// <summary>
	/// Same integer date format as Globals.GetTodaysDateAsInt, which supplies its default on Load.
	/// </summary>
	public int InstallDate = -1;
	public bool Notifications = true;
	/// <summary>
	/// Read from local storage only. When nothing is stored, Load sets it to the current time in
	/// seconds.
	/// </summary>
	public float LastShownInterstitialAd; // local
	public int ResetCache = 0;
	public bool ResetFullscreen = false;
	public bool UseGameSocial = false;
	public int LastUpdateCheck = -1;
	public bool askedAdsConsent = false;
	public bool relevantAdsConsent = true;
	public bool resetMacOsGameCenter = false;
	public bool resetMacOsWindow = false;
	public bool foundSecret = false;
	
	/// <summary>
	/// Writes every field, with StarsCount saved as the summed total rather than the list, so a
	/// later Load into a fresh instance rebuilds the list by halving that total.
	/// </summary>
	public void Save()
	{
		NorvitiaSave.SetBool("s.o.FirstLaunch", FirstLaunch);
		NorvitiaSave.SetBool("s.o.FirstCloudSync", FirstCloudSync);
		NorvitiaSave.SetFloat("s.o.MusicVolume", MusicVolume);
        NorvitiaSave.SetFloat("s.o.SoundVolume", SoundVolume);
        NorvitiaSave.SetBool("s.o.DarkenLockedTiles", DarkenLockedTiles);
		NorvitiaSave.SetBool("s.o.ShowTime", ShowTime);
        NorvitiaSave.SetString("s.o.Background", Background);
        NorvitiaSave.SetString("s.o.Tileset", Tileset);
        NorvitiaSave.SetInt("s.o.RateAskCount", RateAskCount); // 0 == don't ask (yet), 1 == maybe ask later, 2 == don't ask ever
        NorvitiaSave.SetBool("s.o.RateShow", RateShow); // true == don't ask on first launch because new install, false == will ask on first launch
        NorvitiaSave.SetInt("s.o.StarsCount", StarsCount);
        NorvitiaSave.SetBool("s.o.TutorialUndoShown", TutorialUndoShown);
        NorvitiaSave.SetBool("s.o.TutorialHintShown", TutorialHintShown);
        NorvitiaSave.SetInt("s.o.AndroidDailyNotificationId", AndroidDailyNotificationId);
        NorvitiaSave.SetInt("s.o.AndroidWeeklyNotificationId", AndroidWeeklyNotificationId);
        NorvitiaSave.SetInt("s.o.AndroidWeeklyNotificationId10", AndroidWeeklyNotificationId10);
        NorvitiaSave.SetInt("s.o.AndroidWeeklyNotificationId14", AndroidWeeklyNotificationId14);
        NorvitiaSave.SetString("s.o.Language", Language);
        NorvitiaSave.SetBool("s.o.DidRate", DidRate);
        NorvitiaSave.SetBool("s.o.KulKar", KulKar);
        NorvitiaSave.SetBool("s.o.KulKar2", KulKar2);
        NorvitiaSave.SetBool("s.o.KulKar3", KulKar3);
        NorvitiaSave.SetBool("s.o.RevokedKulKar", RevokedKulKar);
        NorvitiaSave.SetBool("s.o.RevokedKulKar2", RevokedKulKar2);
        NorvitiaSave.SetBool("s.o.RevokedKulKar3", RevokedKulKar3);
        NorvitiaSave.SetInt("s.o.PurchasedOnPlatform", PurchasedOnPlatform);
        NorvitiaSave.SetBool("s.o.HasChangedBackgroundTileset", HasChangedBackgroundTileset);
        NorvitiaSave.SetBool("s.o.ShownReminderChangeBackground", ShownReminderChangeBackground);
        NorvitiaSave.SetString("s.o.ShownUpdateMessage", ShownUpdateMessage);
        NorvitiaSave.SetString("s.o.RegistrationKey", RegistrationKey);
        NorvitiaSave.SetBool("s.o.QuickMatch", QuickMatch);
        NorvitiaSave.SetBool("s.o.ShowMatchesLeft", ShowMatchesLeft);
        NorvitiaSave.SetBool("s.o.SortOnStars", SortOnStars);
        NorvitiaSave.SetInt("s.o.InstallDate", InstallDate);
        NorvitiaSave.SetBool("s.o.Notifications", Notifications);
        NorvitiaSave.SetFloat("s.o.LastShownInterstitialAd", LastShownInterstitialAd);
        NorvitiaSave.SetInt("s.o.ResetCache", ResetCache);
        NorvitiaSave.SetBool("s.o.ResetFullscreen", ResetFullscreen);
        NorvitiaSave.SetBool("s.o.UseGameSocial", UseGameSocial);
        NorvitiaSave.SetInt("s.o.LastUpdateCheck", LastUpdateCheck);
        NorvitiaSave.SetBool("s.o.askedAdsConsent", askedAdsConsent);
        NorvitiaSave.SetBool("s.o.relevantAdsConsent", relevantAdsConsent);
        NorvitiaSave.SetBool("s.o.resetMacOsGameCenter", resetMacOsGameCenter);
        NorvitiaSave.SetBool("s.o.resetMacOsWindow", resetMacOsWindow);
        NorvitiaSave.SetBool("s.o.foundSecret", foundSecret);
    }

    /// <summary>
    /// Fields read with saveType follow the caller's store. The notification ids, Language,
    /// ShownUpdateMessage, LastShownInterstitialAd, the cache, fullscreen, social and macOS flags,
    /// LastUpdateCheck, askedAdsConsent and foundSecret are read from local storage whatever
    /// saveType is.
    /// </summary>
    public void Load(NorvitiaSave.SaveType saveType)
    {
		FirstLaunch = NorvitiaSave.GetBool("s.o.FirstLaunch", true, saveType, NorvitiaSave.OverwriteWith.Lowest);
		FirstCloudSync = NorvitiaSave.GetBool("s.o.FirstCloudSync", true, saveType, NorvitiaSave.OverwriteWith.Lowest);
		MusicVolume = NorvitiaSave.GetFloat("s.o.MusicVolume", DefaultMusicVolume, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		SoundVolume = NorvitiaSave.GetFloat("s.o.SoundVolume", DefaultSoundVolume, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		DarkenLockedTiles = NorvitiaSave.GetBool("s.o.DarkenLockedTiles", true, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		ShowTime = NorvitiaSave.GetBool("s.o.ShowTime", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
        // Background and Tileset fall back to the Globals defaults and are read without an
        // overwrite mode.
        Background = NorvitiaSave.GetString("s.o.Background", Globals.OPTION_DEFAULT_BACKGROUND, saveType);
		Tileset = NorvitiaSave.GetString("s.o.Tileset", Globals.OPTION_DEFAULT_TILESET, saveType);
		RateAskCount = NorvitiaSave.GetInt("s.o.RateAskCount", 0, saveType, NorvitiaSave.OverwriteWith.Highest); // 0 == don't ask (yet), 1 == maybe ask later, 2 == don't ask ever
		RateShow = NorvitiaSave.GetBool("s.o.RateShow", true, saveType, NorvitiaSave.OverwriteWith.Lowest); // true == don't ask on first launch because new install, false == will ask on first launch
		// This assignment goes through the StarsCount setter, which splits the total on an empty
		// list and otherwise appends the difference from the current sum.
		StarsCount = NorvitiaSave.GetInt("s.o.StarsCount", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
        TutorialUndoShown = NorvitiaSave.GetBool("s.o.TutorialUndoShown", false, saveType, NorvitiaSave.OverwriteWith.Highest);
        TutorialHintShown = NorvitiaSave.GetBool("s.o.TutorialHintShown", false, saveType, NorvitiaSave.OverwriteWith.Highest);
        AndroidDailyNotificationId = NorvitiaSave.GetInt("s.o.AndroidDailyNotificationId", -1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
        AndroidWeeklyNotificationId = NorvitiaSave.GetInt("s.o.AndroidWeeklyNotificationId", -1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
        AndroidWeeklyNotificationId10 = NorvitiaSave.GetInt("s.o.AndroidWeeklyNotificationId10", -1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
        AndroidWeeklyNotificationId14 = NorvitiaSave.GetInt("s.o.AndroidWeeklyNotificationId14", -1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
        // Falls back to the text default, not the empty string of the initializer.
        // ShownUpdateMessage below likewise falls back to r.
        Language = NorvitiaSave.GetString("s.o.Language", "default", NorvitiaSave.SaveType.Local);
		DidRate = NorvitiaSave.GetBool("s.o.DidRate", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		// PurchasedOnPlatform stays -1 when nothing is stored.
		int someInt3 = NorvitiaSave.GetInt("s.o.PurchasedOnPlatform", -1, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		PurchasedOnPlatform = someInt3;
		HasChangedBackgroundTileset = NorvitiaSave.GetBool("s.o.HasChangedBackgroundTileset", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		ShownReminderChangeBackground = NorvitiaSave.GetBool("s.o.ShownReminderChangeBackground", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		ShownUpdateMessage = NorvitiaSave.GetString("s.o.ShownUpdateMessage", "r", NorvitiaSave.SaveType.Local);
		string someString4 = NorvitiaSave.GetString("s.o.RegistrationKey", "", saveType);
		RegistrationKey = someString4;
		QuickMatch = NorvitiaSave.GetBool("s.o.QuickMatch", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		ShowMatchesLeft = NorvitiaSave.GetBool("s.o.ShowMatchesLeft", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		SortOnStars = NorvitiaSave.GetBool("s.o.SortOnStars", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		// When no install date is stored, today's date from Globals becomes the value.
		InstallDate = NorvitiaSave.GetInt("s.o.InstallDate", Globals.GetTodaysDateAsInt(), saveType, NorvitiaSave.OverwriteWith.Lowest);
		Notifications = NorvitiaSave.GetBool("s.o.Notifications", true, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		LastShownInterstitialAd = NorvitiaSave.GetFloat("s.o.LastShownInterstitialAd", Globals.GetDateTimeNowAsSecs(), NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		ResetCache = NorvitiaSave.GetInt("s.o.ResetCache", 0, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		ResetFullscreen = NorvitiaSave.GetBool("s.o.ResetFullscreen", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		UseGameSocial = NorvitiaSave.GetBool("s.o.UseGameSocial", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		// With nothing stored, LastUpdateCheck starts at the running build's VERSIONCODE.
		LastUpdateCheck = NorvitiaSave.GetInt("s.o.LastUpdateCheck", Globals.VERSIONCODE, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
  		askedAdsConsent = NorvitiaSave.GetBool("s.o.askedAdsConsent", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.Highest);
		relevantAdsConsent = NorvitiaSave.GetBool("s.o.relevantAdsConsent", true, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		resetMacOsGameCenter = NorvitiaSave.GetBool("s.o.resetMacOsGameCenter", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		resetMacOsWindow = NorvitiaSave.GetBool("s.o.resetMacOsWindow", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		foundSecret = NorvitiaSave.GetBool("s.o.foundSecret", false, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		// The KulKar flags use the Highest mode, while their Revoked counterparts use
		// CurrentSavetype.
		bool someBool11 = NorvitiaSave.GetBool("s.o.KulKar", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		KulKar = someBool11;
		bool someBool12 = NorvitiaSave.GetBool("s.o.KulKar2", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		KulKar2 = someBool12;
		bool someBool13 = NorvitiaSave.GetBool("s.o.KulKar3", false, saveType, NorvitiaSave.OverwriteWith.Highest);
		KulKar3 = someBool13;
		bool someBool14 = NorvitiaSave.GetBool("s.o.RevokedKulKar", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		RevokedKulKar = someBool14;
		bool someBool15 = NorvitiaSave.GetBool("s.o.RevokedKulKar2", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		RevokedKulKar2 = someBool15;
		bool someBool16 = NorvitiaSave.GetBool("s.o.RevokedKulKar3", false, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype);
		RevokedKulKar3 = someBool16;

        // A false stored resetMacOsGameCenter turns UseGameSocial off once and sets the flag, so
        // after the next Save this step no longer runs.
        if (!resetMacOsGameCenter )
		{
			resetMacOsGameCenter = true;
			UseGameSocial = false;
		}
		
		// The old tileset name classic is mapped to classic1.
		if( Tileset == "classic" ) {
			Tileset = "classic1";
		}

		// Workaround for broken NA sound issue due to cache issue
		if( ResetCache<ResetCacheDefault ) {
			// Runs while the stored ResetCache is below 5. The log line records the boolean result
			// of ClearCache.
			Globals.Log( "Reset Cache: "+Caching.ClearCache() );
		    if (Application.internetReachability == NetworkReachability.NotReachable)
		    {
				Tileset = Globals.OPTION_DEFAULT_TILESET; // If no internet, select default 'classic1'.
			}
			// Raising ResetCache to 5 stops this block from repeating once the options are saved.
			ResetCache = ResetCacheDefault;
		}

        // Only local loads with a live scene apply the tileset.
        if (saveType == NorvitiaSave.SaveType.Local && SceneMain.Instance != null ) {
            // Set when the selected tileset fails to load, so classic1 is loaded instead.
            bool setupTileset1Default = false;
            if (string.IsNullOrEmpty(Tileset))
            {
                // An empty tileset name is replaced by the default before loading.
                Tileset = Globals.OPTION_DEFAULT_TILESET;
            }
            try
            {
                // If the board group list has not run its setup yet, it is forced through setup
                // before the first tileset load.
                if ( SceneMain.Instance.TheBoardGroupList != null && !SceneMain.Instance.TheBoardGroupList.hasRunSetup ) SceneMain.Instance.TheBoardGroupList.ForceSetup();
		        SceneMain.Instance.LoadTileset(Tileset);
            }
            catch (Exception e)
            {
                // A failure is logged and Tileset becomes classic1, and the flag makes the second
                // block load it.
                NorvitiaExceptionHandler.Instance.CrashLog("Error Tileset 1 '" + Tileset + "': " + e.Message, e.StackTrace, "");
                Tileset= "classic1";
                setupTileset1Default = true;
            }

            try
            {
                // The second load runs after a failure, or while the options behaviour reports a
                // tileset download in progress. A failure here is only logged.
                if ( setupTileset1Default || SceneMain.Instance.TheOptionsBehaviour.IsDownloadingTileset ) {
                    SceneMain.Instance.LoadTileset("classic1");
                }
            }
            catch (Exception e)
            {
                NorvitiaExceptionHandler.Instance.CrashLog("Error Tileset 2 '" + Tileset + "': " + e.Message, e.StackTrace, "");
            }
        }
    }

    /// <summary>
    /// Returns the longer of the two strings, or the cloud string on a tie; local 'abc' against
    /// cloud 'ab' returns 'abc'. Neither argument may be null, because Length is read on both.
    /// </summary>
    public string SortBoardsMerge(string localString, string cloudString)
	{
		if( localString.Length == cloudString.Length ) {
			return cloudString; // Don't care
		} else if( localString.Length > cloudString.Length ) {
			return localString; // Local contains more information
		} else {
			return cloudString; // Cloud contains more information
		}
    }
}
