/*
 * Produces a device identifier for advertising use. When the system id is degenerate, it is
 * replaced by a random hex id kept in PlayerPrefs so it stays the same across runs.
 */
using UnityEngine;

public class KxNativeLib 
{
	public const string CUSTOM_ADID = "custom_adid";
	
	public static string GetAdvertisingID()
	{
		string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier; 
		// Hyphens are dropped first. An id that is empty or made of one repeated character counts
		// as unusable.
		if (CalculateNumLetters(deviceUniqueIdentifier.Replace("-", "")) <= 1)
		{
			deviceUniqueIdentifier = CreateCustomAdId();
		}
		return deviceUniqueIdentifier; 
	}

	private static string CreateCustomAdId()
	{
		string customId = "";
		try
		{
			customId = PlayerPrefs.GetString(CUSTOM_ADID, string.Empty);
			if (string.IsNullOrEmpty(customId))
			{		
				for (int i = 0; i < 32; i++)
				{
					customId += Random.Range(0, 16).ToString("X");
				}
				PlayerPrefs.SetString(CUSTOM_ADID, customId);
			}
		}
		catch (System.Exception){}

		return customId;
	}
	
	private static int CalculateNumLetters(string text)
	{
	    string textFound = "";
	    for (int j = 0; j < text.Length; j++)
		{
			var letter = text[j].ToString();
			if (!textFound.Contains(letter))
			{
				textFound += letter;
			}
	    }
	    return textFound.Length;
	}
}
