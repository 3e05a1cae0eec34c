using System;
using UnityEngine;

public class KxGameSocial 
{
	public const string LEADERBOARDS_ID = "grp.mse.stars";

	bool signedIn = false;
		
	static KxGameSocial s_Instance = null;
	public static KxGameSocial Instance 
	{
		get {
			if (s_Instance == null)
				s_Instance = new KxGameSocial(); 
			return s_Instance;
		}
	}

	/// <summary>
	/// Used to determine if this platform supports GameCenter for achievement/leaderboards etc.
	/// </summary>
	/// <returns><c>true</c>, if game center was hased, <c>false</c> otherwise.</returns>
	public bool HasGameCenter()
	{
		// Always false, so Setup never starts authentication and ShowLeaderboardUI only switches
		// the option on.
		return false;
	}
	
	
	/// <summary>
	/// Starts sign-in only when social features are supported, enabled in options and not already
	/// signed in. The result arrives later through ProcessAuthentication.
	/// </summary>
	public void Setup()
	{
        // We currently have game center disabled
		if (HasGameCenter() == false || Globals.options.UseGameSocial == false || signedIn == true)
			return;

		Social.localUser.Authenticate(ProcessAuthentication);
	}

	void ProcessAuthentication(bool success)
	{
		if (success)
		{
			signedIn = true;
			Debug.Log("KxGameSocial: Authenticated");
			return;
		}

		Debug.Log("KxGameSocial: Failed to authenticate");
	}

	public void ReportAchievement(Goal theGoal, int percentComplete)
	{
		if (theGoal == null)
			return;
	
		// Only goals not yet obtained are logged, so repeated reports of an obtained goal send no
		// analytics event.
		if (theGoal.Obtained == false)
			SceneMain.Instance.AnalyticsLogEvent("Got Achievement", theGoal.ID);
	}


	int lastSubmittedScore = 0;
	public void ReportScore()
	{
	    int stars = Globals.options.StarsCount;
		// Skips unchanged star counts. The counter starts at 0, so a count of zero is never
		// recorded.
		if (stars == lastSubmittedScore)
			return;

		// GameCenter Stub
		lastSubmittedScore = stars;
	}

	// Retrieve the inbuilt UI for leaderboards to view
	public void ShowLeaderboardUI()
	{
        if(signedIn == false)
		{
			// The option is enabled first so the guard in Setup can pass. Nothing is shown on this
			// call.
			Globals.options.UseGameSocial = true;
			Setup();
			return;
		}
	}

	/// <summary>
	/// Matches by substring of SystemInfo.operatingSystem, covering versions 10.4 through 10.7.
	/// </summary>
	public bool HasBelowMountainLion()
	{
		string theOSVersion = SystemInfo.operatingSystem;
		
		if(theOSVersion.Contains("Mac OS X 10.4"))
			return true;
		if(theOSVersion.Contains("Mac OS X 10.5"))
			return true;
		if(theOSVersion.Contains("Mac OS X 10.6"))
			return true;
		if(theOSVersion.Contains("Mac OS X 10.7"))
			return true;
		
		return false;
	}
}
