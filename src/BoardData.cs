/*
 * Holds one board's completion record and converts it to and from a single saved integer. The
 * packed value keeps three star flags as its top decimal digits and the completed time below them.
 * Load reads it under the key "s.b." plus the board path with slashes turned to dashes, merging a
 * non-local copy with the local one, and SetSaveInt unpacks it into the fields. Save writes the
 * packed value back only for completed boards; ClearBoard resets memory and ClearSave deletes the
 * stored key.
 */
using UnityEngine;
using System;

public class BoardData {

	/// <summary>
	/// Board path such as "new/new-001"; it also forms the save key, so "daily/daily-005" is stored
	/// as "s.b.daily-daily-005".
	/// </summary>
	public string BoardFile = "";
	public int BoardNumber = -1;
	/// <summary>
	/// -1 means no time recorded; with no stars set, GetSaveInt then returns -1, the same value
	/// SetSaveInt treats as a cleared board.
	/// </summary>
	public int CompletedTime = -1;
	/// <summary>
	/// Index 2 maps to the leading digit of the packed value and index 0 to the third digit.
	/// </summary>
	public bool[] CompletedStars = new bool[3];

	public BoardItem BoardItem;
	/// <summary>
	/// Group row that contains this board, assigned when the group list lays out its rows.
	/// </summary>
	public BoardGroupItem BoardGroupItem;
	public bool Completed;
	public bool IsDailyExclusive;
	public bool IsNew;

	public void Load( NorvitiaSave.SaveType saveType ){
		string fileName = BoardFile.Replace( @"/", "-" );
		// -1 is the default returned when no value is stored under the key.
		int savedScore = NorvitiaSave.GetInt( "s.b." + fileName, -1, saveType, NorvitiaSave.OverwriteWith.CurrentSavetype );
		// Only a non-local load is merged with the local copy; a local load uses the read value as
		// it is.
		if( saveType != NorvitiaSave.SaveType.Local ){
			int localScore = NorvitiaSave.GetInt( "s.b." + fileName, -1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype );
			if( savedScore != -1 && localScore != -1 ){
				// Padding to nine digits fixes the positions: the first three characters are star
				// flags and the characters from index 4 onward are the time.
				string local = localScore.ToString().PadLeft( 9, '0' );
				string cloud = savedScore.ToString().PadLeft( 9, '0' );
				int localMoves = int.Parse( local.Substring( 4 ) );
				int cloudMoves = int.Parse( cloud.Substring( 4 ) );
				int localStars = int.Parse( local.Substring( 0, 3 ) );
				int cloudStars = int.Parse( cloud.Substring( 0, 3 ) );
				// Merging local and cloud keeps each star earned on either side and the lower result.
				// Example: local 1000045, cloud 110000060 gives 111000045.
				savedScore = Math.Max( localStars / 100, cloudStars / 100 ) * 100000000 +
					Math.Max( localStars / 10 % 10, cloudStars / 10 % 10 ) * 10000000 +
					Math.Max( localStars % 10, cloudStars % 10 ) * 1000000 +
					( localMoves < cloudMoves ? localMoves : cloudMoves );
			}else{
				// When either side is -1, the larger value is kept, which is the side that has
				// data, or -1 if neither does.
				savedScore = ( savedScore > localScore ? savedScore : localScore );
			}
		}
		SetSaveInt( savedScore );
	}

	public void Save(){
		// Boards that are not completed write nothing, so any earlier stored value for them is
		// left as it is.
		if( Completed ){
			string fileName = BoardFile.Replace( @"/", "-" );
			NorvitiaSave.SetInt( "s.b." + fileName, GetSaveInt() );
		}
	}

	public void ClearSave(){
		string fileName = BoardFile.Replace( @"/", "-" );
		NorvitiaSave.DeleteKey( "s.b." + fileName );
	}

	public void ClearBoard(){
		CompletedTime = -1;
		CompletedStars[2] = false;
		CompletedStars[1] = false;
		CompletedStars[0] = false;
		Completed = false;
	}

	/// <summary>
	/// Example: stars [true, false, true] with time 45 give 100000000 + 0 + 1000000 + 45 =
	/// 101000045.
	/// </summary>
	public int GetSaveInt(){
		return ( CompletedStars[2] ? 1 : 0 ) * 100000000 +
				( CompletedStars[1] ? 1 : 0 ) *  10000000 +
				( CompletedStars[0] ? 1 : 0 ) *   1000000 +
				CompletedTime;
	}

	public void SetSaveInt( int theValue ){
		// -1 is the marker for "no record" and resets the board instead of being parsed.
		if( theValue == -1 ){
			ClearBoard();
		}else{
			try{
				// Example: 110000060 pads to "110000060", giving stars[2] and stars[1] true,
				// stars[0] false and time "00060" = 60.
				string digits = theValue.ToString().PadLeft( 9, '0' );
				CompletedTime = int.Parse( digits.Substring( 4 ) );
				CompletedStars[2] = int.Parse( digits[0].ToString() ) == 1;
				CompletedStars[1] = int.Parse( digits[1].ToString() ) == 1;
				CompletedStars[0] = int.Parse( digits[2].ToString() ) == 1;
				// Set last, so if any parse throws, Completed keeps its earlier value.
				Completed = true;
			}catch( Exception ){
			}
		}
	}

	public int GetNumCompletedStars(){
		int num = 0;
		if( CompletedStars[0] ){
			num++;
		}
		if( CompletedStars[1] ){
			num++;
		}
		if( CompletedStars[2] ){
			num++;
		}
		return num;
	}
}
