/*
 * Keeps the game's save data as three string-to-object dictionaries, one per source (local, cloud,
 * account), and stores the local one in PlayerPrefs as JSON passed through kEncryption.
 * NorvitiaSave is a static front end whose setters always write the local dictionary, while its
 * getters read a chosen source and, for the two remote sources, merge with the local value.
 * NorvitiaSaveManager.Load fills a dictionary from PlayerPrefs before loading options, board
 * groups and goals, and Save calls the game objects' Save methods before SaveItems encodes and
 * stores the local dictionary. kTools and kTimer are small helpers for inclusive random ranges,
 * rounding, colours and multi-phase countdowns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class NorvitiaSave
{
	/// <summary>
	/// Selects which of the manager's three dictionaries is read or written. The Cloud and
	/// NorvitiaAccounts copies are also loaded from prefixed PlayerPrefs keys.
	/// </summary>
	public enum SaveType
	{
		Local,
		Cloud,
		NorvitiaAccounts
	}
	
	/// <summary>
	/// Tells a remote getter how to merge the remote value with the local one: keep the larger,
	/// keep the smaller, or take the remote value as it is.
	/// </summary>
	public enum OverwriteWith
	{
		Highest,
		Lowest,
		CurrentSavetype
	}

	/// <summary>
	/// Prepended to SAVE_KEY to form the PlayerPrefs key of each remote copy, so the local, cloud
	/// and account copies use different keys.
	/// </summary>
	public const string CLOUD_PREFIX				= "c.";
	public const string NORVITIA_ACCOUNTS_PREFIX	= "k.";
	
	
	public static void SetInt(string key, int value)
	{
		// save value in local savegame
		Globals.saveManager.AddSavegameItem(key, value, SaveType.Local);
	}
	
	/// <summary>
	/// Floats are stored as their ToString text. GetFloat turns that string back into a number
	/// through Globals.TryParseFloat.
	/// </summary>
	public static void SetFloat(string key, float value)
	{
		// save string in local savegame
        Globals.saveManager.AddSavegameItem(key, value.ToString(), SaveType.Local);
	}
	
	public static void SetString(string key, string value)
	{
		// save string in local savegame
		Globals.saveManager.AddSavegameItem(key, value, SaveType.Local);
	}
	
	public static void SetBool(string key, bool value)
	{
		// save value in local savegame
		Globals.saveManager.AddSavegameItem(key, value, SaveType.Local);
	}
	
	/// <summary>
	/// For Cloud or NorvitiaAccounts, the local value (or defaultValue) is first read by recursion
	/// and returned when the remote key is absent. A found remote value then replaces it and is
	/// merged per overwriteWith. Example: local 7 and cloud 12 give 12 with Highest, 7 with Lowest
	/// and 12 with CurrentSavetype.
	/// </summary>
	public static int GetInt(string key, int defaultValue = 0, SaveType saveType = SaveType.Local, OverwriteWith overwriteWith = OverwriteWith.CurrentSavetype)
	{
		SavegameItem item = null;
		int newValue = defaultValue;
		
		// Stays 0 for the local source, where no merge happens.
		int oldValue = 0;

		switch (saveType)
		{
			case SaveType.Cloud:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Cloud);
				oldValue = GetInt(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			case SaveType.NorvitiaAccounts:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.NorvitiaAccounts);
				oldValue = GetInt(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			
			case SaveType.Local:
			default:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Local);
				newValue = defaultValue;
				break;
		}

		if (item == null)
		{
			return newValue;
		}

		// Values may arrive boxed as long, int, double or float depending on how they were stored
		// or decoded, so each type is unboxed before narrowing. Any other type, such as a string,
		// leaves newValue unchanged.
		if (item.Value != null) {
			if (item.Value is long) {
				newValue = (int)((long)item.Value);
			}
			if (item.Value is int) {
				newValue = (int)(item.Value);
			}
			if (item.Value is double) {
				// The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
				newValue = (int)((double)item.Value);
			}
			if (item.Value is float) {
				newValue = (int)((float)item.Value);
			}
		}

		if (saveType == SaveType.Local)
		{
			return newValue;
		}

		switch (overwriteWith)
		{
			case OverwriteWith.Highest:
				return (newValue > oldValue ? newValue : oldValue);
			
			case OverwriteWith.Lowest:
				return (newValue < oldValue ? newValue : oldValue);
			
			case OverwriteWith.CurrentSavetype:
			default:
				return newValue;
		}

	}
	
	/// <summary>
	/// Uses the same lookup and merge as GetInt, but also accepts the string form written by
	/// SetFloat. Unlike GetInt, all four parameters are required.
	/// </summary>
	public static float GetFloat(string key, float defaultValue, SaveType saveType, OverwriteWith overwriteWith)
	{
		SavegameItem item = null;
		float newValue = defaultValue;
		
		float oldValue = 0;

		switch (saveType)
		{
			case SaveType.Cloud:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Cloud);
				oldValue = GetFloat(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			case SaveType.NorvitiaAccounts:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.NorvitiaAccounts);
				oldValue = GetFloat(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			
			case SaveType.Local:
			default:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Local);
				newValue = defaultValue;
				break;
		}

		if (item == null)
		{
			return newValue;
		}

		if (item.Value != null) {
			// A string is parsed with newValue, which is the default or the local value, passed as
			// the fallback.
			if (item.Value is string) {
				newValue = Globals.TryParseFloat((string)item.Value, newValue);
			}
			if (item.Value is long) {
				newValue = (float)((long)item.Value);
			}
			if (item.Value is int) {
				newValue = (float)((int)item.Value);
			}
			if (item.Value is double) {
				newValue = (float)((double)item.Value);
			}
			if (item.Value is float) {
				newValue = (float)item.Value;
			}
		}

		if (saveType == SaveType.Local)
		{
			return newValue;
		}

		switch (overwriteWith)
		{
			case OverwriteWith.Highest:
				return (newValue > oldValue ? newValue : oldValue);
			
			case OverwriteWith.Lowest:
				return (newValue < oldValue ? newValue : oldValue);
			
			case OverwriteWith.CurrentSavetype:
			default:
				return newValue;
		}

	}
	
	
	/// <summary>
	/// For a remote source, the local value decides the result unless SpecialMergeFunction is
	/// given. That function receives the local text first and the remote text second and returns
	/// the merged text.
	/// </summary>
	public static string GetString(string key, string defaultValue = "", SaveType saveType = SaveType.Local, System.Func<string, string, string> SpecialMergeFunction = null)
	{
		SavegameItem item = null;
		string newValue = defaultValue;
		
		string oldValue = "";

		switch (saveType)
		{
			case SaveType.Cloud:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Cloud);
				// oldValue uses an empty default so the merge can tell a missing local string from
				// a saved one. newValue falls back to defaultValue when neither source has the
				// key.
				oldValue = GetString(key, "", SaveType.Local);
				newValue = GetString(key, defaultValue, SaveType.Local);
				break;
			
			case SaveType.NorvitiaAccounts:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.NorvitiaAccounts);
				oldValue = GetString(key, "", SaveType.Local);
				newValue = GetString(key, defaultValue, SaveType.Local);
				break;
			
			
			case SaveType.Local:
			default:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Local);
				newValue = defaultValue;
				break;
		}

		if (item == null)
		{
			return newValue;
		}

		if (item.Value != null)
		{
            // Expects the stored value to be a string, because the cast does not convert other
            // types.
            newValue = (string)item.Value;
		}

		if (saveType == SaveType.Local)
		{
			return newValue;
		}

		if (SpecialMergeFunction != null) {
			return SpecialMergeFunction(oldValue, newValue);
		} else {
			// Without a merge function a non-empty local string wins, and the remote one is used
			// only when the local one is empty or missing. Example: local "" and cloud "abc" give
			// "abc", while local "x" and cloud "abc" give "x".
			if (String.IsNullOrEmpty(oldValue)) {
				return newValue;
			} else {
				return oldValue;
			}
			
		}
		
	}
	
	
	
	/// <summary>
	/// Uses the same lookup as GetInt for bools, and the stored value must be a boxed bool.
	/// </summary>
	public static bool GetBool(string key, bool defaultValue = false, SaveType saveType = SaveType.Local, OverwriteWith overwriteWith = OverwriteWith.CurrentSavetype)
	{
		SavegameItem item = null;
		bool newValue = defaultValue;
		
		bool oldValue = false;

		switch (saveType)
		{
			case SaveType.Cloud:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Cloud);
				oldValue = GetBool(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			case SaveType.NorvitiaAccounts:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.NorvitiaAccounts);
				oldValue = GetBool(key, defaultValue, SaveType.Local, OverwriteWith.CurrentSavetype);
				newValue = oldValue;
				break;
			
			
			case SaveType.Local:
			default:
				item = Globals.saveManager.GetSavegameItem(key, SaveType.Local);
				newValue = defaultValue;
				break;
		}

		if (item == null)
		{
			return newValue;
		}

		if (item.Value != null)
		{
            newValue = (bool)item.Value;
		}

		if (saveType == SaveType.Local)
		{
			return newValue;
		}

		switch (overwriteWith)
		{
			// Highest treats true as the larger value, making it a logical OR, and Lowest is AND.
			// Example: local false and cloud true give true with Highest and false with Lowest.
			case OverwriteWith.Highest:
				return (newValue || oldValue);
			
			case OverwriteWith.Lowest:
				return (newValue && oldValue);
			
			case OverwriteWith.CurrentSavetype:
			default:
				return newValue;
		}

	}

	/// <summary>
	/// Removes the key from the cloud, account and local dictionaries in that order, using the two
	/// flags of DeleteSavegameItem to pick each one. Only memory changes here, and stored text
	/// changes on a later SaveItems.
	/// </summary>
	public static void DeleteKey(string key)
	{
		Globals.saveManager.DeleteSavegameItem(key, true, false);
		Globals.saveManager.DeleteSavegameItem(key, false, true);
		Globals.saveManager.DeleteSavegameItem(key, false, false);
	}
	

}

/// <summary>
/// Owns the three in-memory dictionaries and moves them to and from PlayerPrefs. The static
/// NorvitiaSave methods reach it through Globals.saveManager.
/// </summary>
public class NorvitiaSaveManager
{

    /// <summary>
    /// Shift character given to kEncryption, which adds it to every char before base64 encoding.
    /// Loading must use the same value for the text to turn back into JSON.
    /// </summary>
    public const char ENCRYPT_KEY = '!';
    public const string SAVE_KEY = "save";

	
	public NorvitiaSave save;
	
	
	public NorvitiaSaveManager()
	{
		save = new NorvitiaSave();
	}
	
	
	/// <summary>
	/// Maps each key to its boxed value for the local save. This is the only dictionary that
	/// SaveItems and GetSaveAsString encode.
	/// </summary>
	public Dictionary<string, object> ListSaveItems = new Dictionary<string, object>();
	public Dictionary<string, object> ListCloudSaveItems = new Dictionary<string, object>();
	public Dictionary<string, object> ListNorvitiaAccountsSaveItems = new Dictionary<string, object>();
	
	/// <summary>
	/// The game objects' Save calls run before SaveItems, so anything they write through
	/// NorvitiaSave is included in the encoded text. When saveBoard is false, only the current
	/// board's save is skipped.
	/// </summary>
	public void Save(bool saveNorvitiaCloud = true, bool saveBoard = true)
	{
        Globals.options.Save();
		SceneMain.Instance.TheBoardGroupList.Save();
		if (saveBoard) {
			SceneMain.Instance.TheBoard.Save();
		}
		Globals.goalManager.Save();
		

		SaveItems(saveNorvitiaCloud);
	}
	
	
	/// <summary>
	/// LoadItems runs first so the dictionary for saveType is filled before options, the board
	/// group list and goals are loaded with the same saveType.
	/// </summary>
	public void Load(NorvitiaSave.SaveType saveType)
	{
		LoadItems(saveType);

		Globals.options.Load(saveType);
		SceneMain.Instance.TheBoardGroupList.Load(saveType);
		Globals.goalManager.Load(saveType);
		
		OnlineOptions.Load();
	}
	
	
	
	// load / save individual 
	public void LoadItems(NorvitiaSave.SaveType saveType)
	{

        // Reads the encoded text from the source's PlayerPrefs key (plain, "c." or "k." prefixed),
        // and a missing key gives an empty string.
        string base64Data = "";
		switch (saveType)
		{
			case NorvitiaSave.SaveType.Cloud:
				base64Data = PlayerPrefs.GetString(NorvitiaSave.CLOUD_PREFIX + SAVE_KEY, "");
				break;
			
			case NorvitiaSave.SaveType.NorvitiaAccounts:
				base64Data = PlayerPrefs.GetString(NorvitiaSave.NORVITIA_ACCOUNTS_PREFIX + SAVE_KEY, "");
				break;
			
			
			case NorvitiaSave.SaveType.Local:
				base64Data = PlayerPrefs.GetString(SAVE_KEY, "");
				break;
		}


        // Reverses SaveItems: base64 is decoded, then each char is shifted back to JSON text,
        // which ParseJson merges into the dictionary without clearing old entries. Empty input
        // decodes to empty text, which ParseJson ignores, so a first run loads nothing.
        string json = kEncryption.Decrypt(base64Data, ENCRYPT_KEY);
		ParseJson(json, saveType);
	}
			
	/// <summary>
	/// Encodes only the local dictionary and writes it to PlayerPrefs. The same text is sent to the
	/// account server when saveNorvitiaCloud is true and the accounts behaviour exists.
	/// </summary>
	public void SaveItems(bool saveNorvitiaCloud)
	{
        string base64Data = kEncryption.Encrypt(SimpleJson.encode(this.ListSaveItems), ENCRYPT_KEY);
		PlayerPrefs.SetString(SAVE_KEY, base64Data);

        if (saveNorvitiaCloud && Globals.norvitiaAccountsBehavior != null)
		{
			Globals.norvitiaAccountsBehavior.ServerSetSave(base64Data);
		}
	}
	
    /// <summary>
    /// Wraps each entry in a SavegameItem and encodes the resulting list, whereas SaveItems encodes
    /// the dictionary itself. Both use the same shift key.
    /// </summary>
    private string MakeOldSaveString(Dictionary<string, object> theList)
    {
        List<SavegameItem> itemList = new List<SavegameItem>(theList.Count);

        foreach (KeyValuePair<string, object> item in theList)
        {
            itemList.Add(new SavegameItem(item.Key, item.Value));
        }

        string json = SimpleJson.encode(itemList);
        string base64Data = kEncryption.Encrypt(json, ENCRYPT_KEY);
        return base64Data;
    }
	
	/// <summary>
	/// Accepts data only if it decodes to non-empty text that parses as JSON. Any exception returns
	/// false, and nothing is stored.
	/// </summary>
	public bool VerifySave(string data)
	{
        string json = "";
		try
		{
            json = kEncryption.Decrypt(data, ENCRYPT_KEY);
            if (String.IsNullOrEmpty(json))
                return false;

			SimpleJson.decode(json);
		}
		catch
		{
			return false;
		}

		return true;
	}
	
	
	public string GetSaveAsString()
	{
        return kEncryption.Encrypt(SimpleJson.encode(this.ListSaveItems), ENCRYPT_KEY);
	}
	
	
	
	// use simplejson to decode the class from a string
	public void ParseJson(string theString, NorvitiaSave.SaveType saveType)
	{
        if (string.IsNullOrEmpty(theString))
            return;

		// Text starting with a bracket is the list form, and anything else is read as a JSON
		// object of key to value.
		if(theString.StartsWith("["))
		{
			ParseJsonList(theString, saveType);
			return;
		}
		
		// A decode that is not an object gives null and is skipped. Decoded entries overwrite
		// existing keys in the target dictionary.
		Dictionary<string, object> theList = SimpleJson.decode(theString) as Dictionary<string, object>;

		if (theList != null)
		{
			// read all the properties static->local props
			foreach(KeyValuePair<string, object> item in theList)
			{
				this.AddSavegameItem(item.Key, item.Value, saveType);
			}
		}
		
	}

	/// <summary>
	/// Reads the list form, where each element is an object with ID and Value fields. Other fields
	/// are ignored, and a missing ID stays an empty string.
	/// </summary>
	void ParseJsonList(string theString, NorvitiaSave.SaveType saveType)
	{
        if (string.IsNullOrEmpty(theString))
            return;

        List<object> theList = SimpleJson.decode(theString) as List<object>;
		if (theList != null)
		{
			foreach(object o in theList)
			{
				Dictionary<string, object> dict = o as Dictionary<string, object>;
				string ID = "";
				object Value = null;
				foreach(KeyValuePair<string, object> entry in dict)
				{
					if (entry.Key == "ID")
					{
						ID = entry.Value as string;
					}
					
					if (entry.Key == "Value")
					{
						Value = entry.Value;
					}
				
				}

				this.AddSavegameItem(ID, Value, saveType);
			}
		}
	}
	

	public void AddSavegameItem(string theID, object theValue, NorvitiaSave.SaveType saveType)
	{
		Dictionary<string, object> list = null;
		switch (saveType)
		{
			case NorvitiaSave.SaveType.Cloud:
				list = ListCloudSaveItems;
				break;
			
			case NorvitiaSave.SaveType.NorvitiaAccounts:
				list = ListNorvitiaAccountsSaveItems;
				break;
			
			
			case NorvitiaSave.SaveType.Local:
				list = ListSaveItems;
				break;
		}

		// The indexer adds or replaces, so a duplicate ID keeps the last value given.
		list[theID] = theValue;
	}
	

	/// <summary>
	/// Returns a new wrapper around the stored value, or null when the key is absent. A key stored
	/// with a null value still gives an item whose Value is null.
	/// </summary>
	public SavegameItem GetSavegameItem(string key, NorvitiaSave.SaveType saveType)
	{
		Dictionary<string, object> list = null;
		switch (saveType)
		{
			case NorvitiaSave.SaveType.Cloud:
				list = ListCloudSaveItems;
				break;
			
			case NorvitiaSave.SaveType.NorvitiaAccounts:
				list = ListNorvitiaAccountsSaveItems;
				break;
			
			
			case NorvitiaSave.SaveType.Local:
				list = ListSaveItems;
				break;
		}
		
		SavegameItem item = null;
		if (list.ContainsKey(key))
		{
			item = new SavegameItem(key, list[key]);
		}
		
		return item;
	}
	
	/// <summary>
	/// checkiCloud takes precedence over checkNorvitiaAccounts, and with both false the local
	/// dictionary is used. Removing an absent key does nothing.
	/// </summary>
	public void DeleteSavegameItem(string key, bool checkiCloud, bool checkNorvitiaAccounts)
	{
		Dictionary<string, object> list = null;
		if (checkiCloud)
		{
			list = ListCloudSaveItems;
		}
		else if (checkNorvitiaAccounts)
		{
			list = ListNorvitiaAccountsSaveItems;
		}
		else
		{
			list = ListSaveItems;
		}
		
		list.Remove(key);
	}
}

/// <summary>
/// Pairs a key with its boxed value and is the return type of GetSavegameItem.
/// </summary>
public class SavegameItem
{
	
	public SavegameItem(string theID, object theValue)
	{
		ID = theID;
		Value = theValue;
	}
	
	public string ID;
	public object Value;
}

public static class kTools
{
	/// <summary>
	/// Unity's int Range excludes its upper bound, so one is added to make maxInclusive reachable.
	/// Random(1, 6) draws from 1 to 6.
	/// </summary>
	public static int Random(int minInclusive, int maxInclusive)
	{
		return UnityEngine.Random.Range(minInclusive, maxInclusive + 1);
	}

    public static Vector3 RoundToIntVector3(Vector3 org)
    {
        return new Vector3(Mathf.RoundToInt(org.x), Mathf.RoundToInt(org.y), Mathf.RoundToInt(org.z));
    }
    public static Vector4 RoundToIntVector4(Vector4 org)
    {
        return new Vector4(Mathf.RoundToInt(org.x), Mathf.RoundToInt(org.y), Mathf.RoundToInt(org.z), Mathf.RoundToInt(org.w));
    }

    /// <summary>
    /// Takes channel values from 0 to 255 and scales them to Unity's 0 to 1 range, with alpha
    /// defaulting to opaque. RGBA(255, 128, 0) gives about (1, 0.502, 0, 1).
    /// </summary>
    public static Color RGBA(float r, float g, float b, float a = 255)
    {
        return new Color(r / 255, g / 255, b / 255, a / 255);
    }
}

/// <summary>
/// Steps through a sequence of timed phases, driven by Update, which must be called each frame. The
/// state becomes Finished once the last phase ends.
/// </summary>
public class kTimer
{
	/// <summary>
	/// Fixed capacity of the phase arrays, so Start expects at most this many lengths.
	/// </summary>
	const int MAX_PHASES = 50;
	
	public enum State
	{
		Inactive,
		Active,
		Finished,
		Paused
	}
	
	public State state { get; private set; }
	
	private float[] phases;
	private bool[] firstTimeInPhases;
	
	private int totalPhases;
	public int currentPhase { get; private set; }

	private float elapsedTime;
	
	/// <summary>
	/// Null or empty input is ignored and the previous setup is kept. Otherwise fresh arrays are
	/// allocated, the lengths are copied and phase 0 starts as Active. Start(1f, 2f) runs one
	/// second, then two, then reports Finished.
	/// </summary>
	public void Start(params float[] seconds)
	{
		if (seconds == null || seconds.Length == 0)
		{
			return;
		}
		
		phases = new float[MAX_PHASES];
		firstTimeInPhases = new bool[MAX_PHASES];

		totalPhases = 0;
		for (int i = 0 ; i < seconds.Length ; i++)
		{
			AddPhase(seconds[i]);
		}
		
		state 				= State.Active;
		currentPhase 		= 0;
		elapsedTime 		= 0;
		ResetFirstTimeInPhases();
	}
	
	/// <summary>
	/// Reuses the phases from the last Start, so it needs a prior Start with lengths.
	/// </summary>
	public void Restart()
	{
		state 				= State.Active;
		currentPhase 		= 0;
		elapsedTime 		= 0;
		ResetFirstTimeInPhases();
	}

	/// <summary>
	/// Moves past the last phase and goes Inactive rather than Finished, so IsFinished stays false.
	/// </summary>
	public void End()
	{
		currentPhase 		= totalPhases;
		state 				= State.Inactive;
	}

	public void Pause()
	{
		if (state == State.Active)
		{
			state			= State.Paused;
		}
	}

	public void UnPause()
	{
		if (state == State.Paused)
		{
			state			= State.Active;
		}
	}

	void AddPhase(float theLength)
	{
		phases[totalPhases] = theLength;
		// totalPhases is both the phase count and the index of the next free slot.
		firstTimeInPhases[totalPhases] = false; 
		totalPhases++;
	}
	
	
	void ResetFirstTimeInPhases()
	{
		if (firstTimeInPhases != null)
		{
			firstTimeInPhases = new bool[MAX_PHASES];
		}
	}
	
	/// <summary>
	/// Returns true on the first call for a phase and false afterwards, until Start or Restart
	/// clears the flags. Callers can use it to do one-time work on entering a phase.
	/// </summary>
	public bool IsFirstTimeInPhase(int thePhase)
	{
		if (thePhase > totalPhases)
		{
			return false;
		}
		
		if (firstTimeInPhases[thePhase] == false)
		{
			firstTimeInPhases[thePhase] = true;
			return true;
		}
		else
		{
			return false;
		}
	}

	public float GetElapsedTime()
	{
		return elapsedTime;
	}
	
	public float GetCurrentPhaseLength()
	{
		return phases[currentPhase];
	}
	
	/// <summary>
	/// Gives the fraction of the current phase that has elapsed, normally from 0 to 1. A
	/// zero-length phase gives NaN or infinity, which is reported as 1.
	/// </summary>
	public float GetPercentage()
	{
		float percentage = elapsedTime / phases[currentPhase];
		if ((float.IsInfinity(percentage) == true) || (float.IsNaN(percentage) == true))
		{
			percentage = 1;
		}
		return percentage;
	}
	
	public float GetPercentageInv()
	{
		float percentage = 1 - GetPercentage();
		if ((float.IsInfinity(percentage) == true) || (float.IsNaN(percentage) == true))
		{
			percentage = 0;
		}
		return percentage;
	}
	
	void NextPhase()
	{
		currentPhase++;
		elapsedTime = 0f;

		if (totalPhases <= currentPhase)
		{
			state = State.Finished;
		}
	}

	/// <summary>
	/// Adds the frame time only while Active, and at most one phase advances per call. Time past a
	/// phase's end is dropped, because NextPhase resets elapsedTime to zero.
	/// </summary>
	public void Update()
	{
		if (state == State.Active)
		{
			elapsedTime += Time.deltaTime;
			if (elapsedTime >= phases[currentPhase])
			{
				NextPhase();
			}
		}
	}
	
	
	public bool IsFinished()
	{
		return (state == State.Finished);
	}
}
