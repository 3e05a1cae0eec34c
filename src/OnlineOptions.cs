/*
 * Holds remotely configurable settings as static fields with built-in defaults, and updates and
 * persists them from a text of key=value pairs. ProcessText parses that text into the fields and
 * then writes every field to local storage through NorvitiaSave. Load reads the fields back and
 * passes each field's current value as the default for keys not yet stored. The fields keep their
 * built-in defaults until one of these two paths changes them.
 */
using System;
using UnityEngine;

public class OnlineOptions
{
	public const string assetbundleurlFacebook = "https://www.gamestudio.example/onlinegames/mahjongsolitaireepic/assets/";
	
	/// <summary>
	/// When a received value is not a valid integer, integer flags and counts become 0, not these
	/// defaults.
	/// </summary>
	public static int allowfb = 1;
	public static int showad1 = 1;
	public static int showad2 = 1;
	public static int showad3 = 1;
	public static int showad4 = 1;
	public static int numlevelsad4 = 5;
	public static int showrating = 0;
	public static int interstitialsetup = 0;
	/// <summary>
	/// Taken verbatim from the received text, unlike the integer interstitialsetup.
	/// </summary>
	public static string interstitialsetup2 = "ironsource";
	public static int typead4 = 0;
	public static string assetbundleurl = "https://cdn.gamestudio.example/app/assets/mahjongsolitaireepic/";
	public static string feedurl = "https://cdn.gamestudio.example/app/feed/";
	public static string code = "";
	public static string codemessage = "";
	
	public static int updatecheck = 0;

	public static int showadnewgame = 1;
	public static int numsecsadnewgame = 360; // 6 minutes (show ad when starting new game if some time has passed)
	public static int numgamesadnewgame = 6; // show ad for every X games played and no ad on startup nor in the game start screen nor after X games.

	public static string krxaccaddress = "https://accounts.gamestudio.example/api/Accounts";
	public static int krxaccenabled = 1;

	/// <summary>
	/// Save runs even when the text is null or empty, so the current values, defaults included, are
	/// written to storage anyway.
	/// </summary>
	public static void ProcessText( string text )
	{
		ParseText( text );
		Save();
	}
	
	private static void ParseText( string text )
	{
		if( string.IsNullOrEmpty(text) ) return;

		// Newlines are removed before splitting, so entries may span lines. For example,
		// 'showad1=0;\nfeedurl = x' sets showad1 to 0 and feedurl to 'x'.
		string[] parts = text.Replace( "\n", "" ).Replace( "\r", "" ).Split( new Char [] { ';' } );
		foreach( string part in parts ) {
			// The split is on every '=', so a value that itself contains '=' keeps only the text
			// before its first '='.
			string[] subparts = part.Split( new Char [] { '=' } );
            // Parts with no '=' are ignored, including the empty part after a trailing ';'.
            if (subparts.GetUpperBound(0) >= 1)
            {
				// Key and value are trimmed, so spaces around '=' do not matter.
				RetrieveValue(subparts[0].Trim(), subparts[1].Trim());
			}
		}		
	}

	/// <summary>
	/// Returns 0 for any text that Int32.TryParse rejects, such as empty, non-numeric or
	/// out-of-range input like 99999999999.
	/// </summary>
	private static int TryParseInt( string s )
	{
		int retval = 0;
		if( Int32.TryParse( s, out retval ) ) {
			return retval;
		} else {
			return 0;
		}
	}
	
	/// <summary>
	/// Keys are matched with exact, case-sensitive comparison, and an unknown key changes nothing.
	/// A repeated key is applied each time in order, so its last occurrence wins.
	/// </summary>
	private static void RetrieveValue( string key, string value )
	{
		// Allow
		if( key == "allowfb" ) allowfb = TryParseInt(value);
		// Ads
        else if (key == "showad1") showad1 = TryParseInt(value);
        else if (key == "showad2") showad2 = TryParseInt(value);
        else if (key == "showad3") showad3 = TryParseInt(value);
        else if (key == "showad4") showad4 = TryParseInt(value);
        else if (key == "numlevelsad4") numlevelsad4 = TryParseInt(value);
        else if (key == "showrating") showrating = TryParseInt(value);
        else if (key == "interstitialsetup") interstitialsetup = TryParseInt(value);
        else if (key == "interstitialsetup2") interstitialsetup2 = value;
        else if (key == "typead4") typead4 = TryParseInt(value);
		// URL
        else if (key == "assetbundleurl") assetbundleurl = value;
        else if (key == "feedurl") feedurl = value;
		// Code
        else if (key == "code") code = value;
        else if (key == "codemessage") codemessage = value;
		else if (key == "updatecheck") updatecheck = TryParseInt(value);
		else if (key == "showadnewgame") showadnewgame = TryParseInt(value);
		else if (key == "numsecsadnewgame") numsecsadnewgame = TryParseInt(value);
		else if (key == "numgamesadnewgame") numgamesadnewgame = TryParseInt(value);
		else if (key == "krxaccaddress") krxaccaddress = value;
		else if (key == "krxaccenabled") krxaccenabled = TryParseInt(value);
	}
	
	/// <summary>
	/// Writes every field under keys prefixed s.oo., not only the ones the last parse changed.
	/// </summary>
	private static void Save()
	{
		NorvitiaSave.SetInt("s.oo.allowfb", allowfb);
		NorvitiaSave.SetInt("s.oo.showad1", showad1);
		NorvitiaSave.SetInt("s.oo.showad2", showad2);
		NorvitiaSave.SetInt("s.oo.showad3", showad3);
		NorvitiaSave.SetInt("s.oo.showad4", showad4);
		NorvitiaSave.SetInt("s.oo.numlevelsad4", numlevelsad4);
		NorvitiaSave.SetInt("s.oo.showrating", showrating);
		NorvitiaSave.SetInt("s.oo.interstitialsetup", interstitialsetup);
		NorvitiaSave.SetString("s.oo.interstitialsetup2", interstitialsetup2);
		NorvitiaSave.SetInt("s.oo.typead4", typead4);
		NorvitiaSave.SetString("s.oo.assetbundleurl", assetbundleurl);
		NorvitiaSave.SetString("s.oo.feedurl", feedurl);
		NorvitiaSave.SetString("s.oo.code", code);
		NorvitiaSave.SetString("s.oo.codemessage", codemessage);
		NorvitiaSave.SetInt("s.oo.updatecheck", updatecheck);
		NorvitiaSave.SetInt("s.oo.showadnewgame", showadnewgame);
		NorvitiaSave.SetInt("s.oo.numsecsadnewgame", numsecsadnewgame);
		NorvitiaSave.SetInt("s.oo.numgamesadnewgame", numgamesadnewgame);
		NorvitiaSave.SetString("s.oo.krxaccaddress", krxaccaddress);
		NorvitiaSave.SetInt("s.oo.krxaccenabled", krxaccenabled);
	}
	
	/// <summary>
	/// Each read passes the field's current value as the default, so a key with nothing stored
	/// leaves its field unchanged. Every read uses the local save type, and string reads take no
	/// overwrite mode.
	/// </summary>
	public static void Load()
	{
		allowfb = NorvitiaSave.GetInt("s.oo.allowfb", allowfb, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad1 = NorvitiaSave.GetInt("s.oo.showad1", showad1, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad2 = NorvitiaSave.GetInt("s.oo.showad2", showad2, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad3 = NorvitiaSave.GetInt("s.oo.showad3", showad3, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad4 = NorvitiaSave.GetInt("s.oo.showad4", showad4, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		numlevelsad4 = NorvitiaSave.GetInt("s.oo.numlevelsad4", numlevelsad4, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showrating = NorvitiaSave.GetInt("s.oo.showrating", showrating, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		interstitialsetup = NorvitiaSave.GetInt("s.oo.interstitialsetup", interstitialsetup, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		interstitialsetup2 = NorvitiaSave.GetString("s.oo.interstitialsetup2", interstitialsetup2, NorvitiaSave.SaveType.Local);
		typead4 = NorvitiaSave.GetInt("s.oo.typead4", typead4, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		assetbundleurl = NorvitiaSave.GetString("s.oo.assetbundleurl", assetbundleurl, NorvitiaSave.SaveType.Local);
		feedurl = NorvitiaSave.GetString("s.oo.feedurl", feedurl, NorvitiaSave.SaveType.Local);
		code = NorvitiaSave.GetString("s.oo.code", code, NorvitiaSave.SaveType.Local);
		codemessage = NorvitiaSave.GetString("s.oo.codemessage", codemessage, NorvitiaSave.SaveType.Local);
		updatecheck = NorvitiaSave.GetInt("s.oo.updatecheck", updatecheck, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		showadnewgame = NorvitiaSave.GetInt("s.oo.showadnewgame", showadnewgame, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		numsecsadnewgame = NorvitiaSave.GetInt("s.oo.numsecsadnewgame", numsecsadnewgame, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		numgamesadnewgame = NorvitiaSave.GetInt("s.oo.numgamesadnewgame", numgamesadnewgame, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
		krxaccaddress = NorvitiaSave.GetString("s.oo.krxaccaddress", krxaccaddress, NorvitiaSave.SaveType.Local);
		krxaccenabled = NorvitiaSave.GetInt("s.oo.krxaccenabled", krxaccenabled, NorvitiaSave.SaveType.Local,  NorvitiaSave.OverwriteWith.CurrentSavetype);
	}
}
