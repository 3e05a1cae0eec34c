/*
 * Tracks play statistics and turns them into achievement goals, persisted through NorvitiaSave.
 * GoalManager builds a fixed list of Goal objects, keeps the counters that most goals measure
 * against, and updates those counters as boards are played and completed. Each Goal reads its
 * progress back from the global Globals.goalManager instance rather than from its owner.
 * CheckGoals compares that progress with each goal's threshold; ObtainedGoal then shows a popup
 * and reports to KxGameSocial. Combo goals bypass this path and are granted from the undo history
 * in SetMatchedTile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Goal;

/// <summary>
/// Load must run before the first CheckGoals, or goals that were already obtained look new and show
/// their popup again.
/// </summary>
public class GoalManager
{
	public int NumCompletedBoards;
	public int NumDailyExclusiveCompletedBoards;
	/// <summary>
	/// Holds 0 until the first board is completed; a value of 0 or less means no time is recorded
	/// yet.
	/// </summary>
	public int FastestTimeOnAnyBoard;

	public Goal GoalCompleteBoards1;
	public Goal GoalCompleteBoards2;
	public Goal GoalCompleteBoards3;
	public Goal GoalCompleteBoards4;
	public Goal GoalCompleteBoards5;
	public Goal GoalCompleteBoards6;
	public Goal GoalCompleteBoards7;
	public Goal GoalCompleteBoards8;
	public Goal GoalCompleteBoards9;
	public Goal GoalCompleteBoards10;
	public Goal GoalCompleteBoards11;
	public Goal GoalCompleteBoards12;

	public Goal GoalDailyExclusive1;
	public Goal GoalDailyExclusive2;
	public Goal GoalDailyExclusive3;
	public Goal GoalDailyExclusive4;
	public Goal GoalDailyExclusive5;

	public Goal GoalFastGamer1;
	public Goal GoalFastGamer2;
	public Goal GoalFastGamer3;

	public Goal GoalStarman1;
	public Goal GoalStarman2;
	public Goal GoalStarman3;
	public Goal GoalStarman4;
	public Goal GoalStarman5;
	public Goal GoalStarman6;
	public Goal GoalStarman7;
	public Goal GoalStarman8;
	public Goal GoalStarman9;
	public Goal GoalStarman10;
	public Goal GoalStarman11;
	public Goal GoalStarman12;
	public Goal GoalStarman13;
	public Goal GoalStarman14;

	public Goal GoalCombo1;
	public Goal GoalCombo2;
	public Goal GoalCombo3;

	public Goal GoalBoardAllstars1;

	/// <summary>
	/// Built in the constructor's order, which fixes the order of saving, loading, checking and
	/// popups. The named fields above point at the same objects, so a goal can be reached either by
	/// name or through this list.
	/// </summary>
	public List<Goal> ListGoals = new List<Goal>();
	public int NumPlayedBoards;

	/// <summary>
	/// Each Goal takes its ID (the save-key suffix, so it must be unique), text ID, social ID, star
	/// reward, whether progress is shown, GoalValue, GoalValue2, progress kind, appear value and
	/// the IsOnGameCenter flag.
	/// </summary>
	public GoalManager()
	{
		GoalCompleteBoards1 = new Goal("completeboards1", "completeboards", "ACHIEVEMENT_ID_COMPLETEBOARDS1", 1, true, 3, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, true);
		ListGoals.Add(GoalCompleteBoards1);

		GoalCompleteBoards2 = new Goal("completeboards2", "completeboards", "ACHIEVEMENT_ID_COMPLETEBOARDS2", 2, true, 10, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, true);
		ListGoals.Add(GoalCompleteBoards2);

		GoalCompleteBoards3 = new Goal("completeboards3", "completeboards", "ACHIEVEMENT_ID_COMPLETEBOARDS3", 3, true, 50, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, true);
		ListGoals.Add(GoalCompleteBoards3);

		GoalCompleteBoards4 = new Goal("completeboards4", "completeboards", "ACHIEVEMENT_ID_COMPLETEBOARDS4", 4, true, 100, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, true);
		ListGoals.Add(GoalCompleteBoards4);

		GoalCompleteBoards5 = new Goal("completeboards5", "completeboards", "ACHIEVEMENT_ID_COMPLETEBOARDS5", 5, true, 300, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, true);
		ListGoals.Add(GoalCompleteBoards5);

		GoalCompleteBoards6 = new Goal("completeboards6", "completeboards", "xxx", 10, true, 500, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards6);

		GoalCompleteBoards7 = new Goal("completeboards7", "completeboards", "xxx", 12, true, 1000, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards7);

		GoalCompleteBoards8 = new Goal("completeboards8", "completeboards", "xxx", 15, true, 2000, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards8);

		GoalCompleteBoards9 = new Goal("completeboards9", "completeboards", "xxx", 17, true, 3000, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards9);

		GoalCompleteBoards10 = new Goal("completeboards10", "completeboards", "xxx", 20, true, 5000, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards10);

		GoalCompleteBoards11 = new Goal("completeboards11", "completeboards", "xxx", 25, true, 7500, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards11);

		GoalCompleteBoards12 = new Goal("completeboards12", "completeboards", "xxx", 30, true, 10000, -1, GOAL_PROGRESS.NUM_COMPLETED_BOARDS, -1, false);
		ListGoals.Add(GoalCompleteBoards12);

		GoalDailyExclusive1 = new Goal("dailyexclusive1", "dailyexclusive", "ACHIEVEMENT_ID_DAILYEXCLUSIVE1", 1, true, 1, -1, GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS, -1, true);
		ListGoals.Add(GoalDailyExclusive1);

		GoalDailyExclusive2 = new Goal("dailyexclusive2", "dailyexclusives", "ACHIEVEMENT_ID_DAILYEXCLUSIVE2", 2, true, 10, -1, GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS, -1, true);
		ListGoals.Add(GoalDailyExclusive2);

		GoalDailyExclusive3 = new Goal("dailyexclusive3", "dailyexclusives", "ACHIEVEMENT_ID_DAILYEXCLUSIVE3", 3, true, 20, -1, GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS, -1, true);
		ListGoals.Add(GoalDailyExclusive3);

		GoalDailyExclusive4 = new Goal("dailyexclusive4", "dailyexclusives", "xxx", 4, true, 30, -1, GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS, 10, true);
		ListGoals.Add(GoalDailyExclusive4);

		GoalDailyExclusive5 = new Goal("dailyexclusive5", "dailyexclusives", "xxx", 5, true, 50, -1, GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS, 10, true);
		ListGoals.Add(GoalDailyExclusive5);

		GoalFastGamer1 = new Goal("fastgamer1", "fastgamer", "ACHIEVEMENT_ID_FASTGAMER1", 1, false, 180, -1, GOAL_PROGRESS.FASTEST_TIME_COMPLETED, -1, true);
		ListGoals.Add(GoalFastGamer1);

		GoalFastGamer2 = new Goal("fastgamer2", "fastgamer", "ACHIEVEMENT_ID_FASTGAMER2", 2, false, 120, -1, GOAL_PROGRESS.FASTEST_TIME_COMPLETED, -1, true);
		ListGoals.Add(GoalFastGamer2);

		GoalFastGamer3 = new Goal("fastgamer3", "fastgamer", "ACHIEVEMENT_ID_FASTGAMER3", 3, false, 60, -1, GOAL_PROGRESS.FASTEST_TIME_COMPLETED, -1, true);
		ListGoals.Add(GoalFastGamer3);

		GoalStarman1 = new Goal("starman1", "starman", "ACHIEVEMENT_ID_STARMAN1", 1, true, 25, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman1);

		GoalStarman2 = new Goal("starman2", "starman", "ACHIEVEMENT_ID_STARMAN2", 2, true, 50, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman2);

		GoalStarman3 = new Goal("starman3", "starman", "ACHIEVEMENT_ID_STARMAN3", 3, true, 100, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman3);

		GoalStarman4 = new Goal("starman4", "starman", "ACHIEVEMENT_ID_STARMAN4", 4, true, 250, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman4);

		GoalStarman5 = new Goal("starman5", "starman", "ACHIEVEMENT_ID_STARMAN5", 5, true, 500, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman5);

		GoalStarman6 = new Goal("starman6", "starman", "xxx", 6, true, 750, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman6);

		GoalStarman7 = new Goal("starman7", "starman", "xxx", 7, true, 1000, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman7);

		GoalStarman8 = new Goal("starman8", "starman", "xxx", 8, true, 1250, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman8);

		GoalStarman9 = new Goal("starman9", "starman", "xxx", 9, true, 1500, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman9);

		GoalStarman10 = new Goal("starman10", "starman", "xxx", 10, true, 2000, -1, GOAL_PROGRESS.STAR_COUNT, -1, true);
		ListGoals.Add(GoalStarman10);

		GoalStarman11 = new Goal("starman11", "starman", "xxx", 12, true, 3000, -1, GOAL_PROGRESS.STAR_COUNT, -1, false);
		ListGoals.Add(GoalStarman11);

		GoalStarman12 = new Goal("starman12", "starman", "xxx", 15, true, 5000, -1, GOAL_PROGRESS.STAR_COUNT, -1, false);
		ListGoals.Add(GoalStarman12);

		GoalStarman13 = new Goal("starman13", "starman", "xxx", 17, true, 7500, -1, GOAL_PROGRESS.STAR_COUNT, -1, false);
		ListGoals.Add(GoalStarman13);

		GoalStarman14 = new Goal("starman14", "starman", "xxx", 20, true, 10000, -1, GOAL_PROGRESS.STAR_COUNT, -1, false);
		ListGoals.Add(GoalStarman14);

		// For combos GoalValue is a time window in seconds and GoalValue2 is the match count, so
		// combo1 means 5 matches within 7 seconds; GetDescription puts both numbers into the text.
		GoalCombo1 = new Goal("combo1", "combo", "ACHIEVEMENT_ID_COMBO1", 1, false, 7, 5, GOAL_PROGRESS.COMBO, -1, true);
		ListGoals.Add(GoalCombo1);

		GoalCombo2 = new Goal("combo2", "combo", "ACHIEVEMENT_ID_COMBO2", 2, false, 14, 10, GOAL_PROGRESS.COMBO, -1, true);
		ListGoals.Add(GoalCombo2);

		GoalCombo3 = new Goal("combo3", "combo", "ACHIEVEMENT_ID_COMBO3", 3, false, 21, 15, GOAL_PROGRESS.COMBO, -1, true);
		ListGoals.Add(GoalCombo3);

		GoalBoardAllstars1 = new Goal("boardallstars1", "boardallstars", "ACHIEVEMENT_ID_BOARDALLSTARS1", 1, false, 1, -1, GOAL_PROGRESS.THREE_STARS, -1, true);
		ListGoals.Add(GoalBoardAllstars1);
	}

	/// <summary>
	/// Writes the four counters and then each goal's Obtained flag.
	/// </summary>
	public void Save()
	{
		NorvitiaSave.SetInt("s.stats.NumCompletedBoards", NumCompletedBoards);
		NorvitiaSave.SetInt("s.stats.NumDailyExclusiveCompletedBoards", NumDailyExclusiveCompletedBoards);
		NorvitiaSave.SetInt("s.stats.FastestTimeOnAnyBoard", FastestTimeOnAnyBoard);
		NorvitiaSave.SetInt("s.stats.NumPlayedBoards", NumPlayedBoards);

		for (int i = 0; i < ListGoals.Count; i++)
			ListGoals[i].Save();
	}

	/// <summary>
	/// NumCompletedBoards is loaded first because it is the default for NumPlayedBoards. The
	/// fastest time is read with Lowest rather than Highest, in line with the lower-is-better rule
	/// in CheckReachedGoal.
	/// </summary>
	public void Load(NorvitiaSave.SaveType saveType)
	{
		NumCompletedBoards = NorvitiaSave.GetInt("s.stats.NumCompletedBoards", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
		NumDailyExclusiveCompletedBoards = NorvitiaSave.GetInt("s.stats.NumDailyExclusiveCompletedBoards", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
		FastestTimeOnAnyBoard = NorvitiaSave.GetInt("s.stats.FastestTimeOnAnyBoard", 0, saveType, NorvitiaSave.OverwriteWith.Lowest);
		NumPlayedBoards = NorvitiaSave.GetInt("s.stats.NumPlayedBoards", NumCompletedBoards, saveType, NorvitiaSave.OverwriteWith.Highest);

		for (int i = 0; i < ListGoals.Count; i++)
			ListGoals[i].Load(saveType);
	}

	/// <summary>
	/// Returns true if any reached goal was not yet Obtained before this call, even when
	/// ObtainedGoal then leaves it unmarked because SceneMain is not the active scene.
	/// </summary>
	public bool CheckGoals()
	{
		bool anyNew = false;

		for (int i = 0; i < ListGoals.Count; i++)
		{
			Goal g = ListGoals[i];
			if (CheckReachedGoal(g))
			{
				if (!g.Obtained)
					anyNew = true;

				// Also runs for goals that are already obtained; in that case ObtainedGoal only
				// repeats the report to KxGameSocial, at most once per Goal object.
				g.ObtainedGoal();
			}
		}

		return anyNew;
	}

	/// <summary>
	/// Decides whether a goal's condition currently holds. It does not look at Obtained.
	/// </summary>
	bool CheckReachedGoal(Goal g)
	{
		// If no board has all stars yet, the THREE_STARS goal falls through to the last line,
		// where GetGoalProgress returns -1 and -1 >= 1 is false.
		if (g.GoalProgress == GOAL_PROGRESS.THREE_STARS &&
			SceneMain.Instance.TheBoardGroupList.CountNumAllStarsCompletedBoards() >= 1)
			return true;

		// These kinds have no counter here; combo goals are granted only through SetMatchedTile.
		if (g.GoalProgress == GOAL_PROGRESS.ALL ||
			g.GoalProgress == GOAL_PROGRESS.COMBO ||
			g.GoalProgress == GOAL_PROGRESS.SPECIAL)
			return false;

		// Fastest time is the one kind where a lower value is better, so it is compared with <=; a
		// time of zero or less means no board completed yet and reaches nothing.
		// Every other counted kind is reached once its progress meets or passes GoalValue.
		if (g.GoalProgress == GOAL_PROGRESS.FASTEST_TIME_COMPLETED)
			return g.GetGoalProgress() > 0 && g.GetGoalProgress() <= g.GoalValue;
		else
			return g.GetGoalProgress() >= g.GoalValue;
	}

	/// <summary>
	/// Only increments the counter; it is written out on the next Save.
	/// </summary>
	public void SetPlayedBoard()
	{
		NumPlayedBoards++;
	}

	/// <summary>
	/// A null board changes no counter, but goals are still checked.
	/// </summary>
	public void SetCompletedBoard(BoardData theBoard)
	{
		if (theBoard != null)
		{
			NumCompletedBoards++;

			if (theBoard.IsDailyExclusive)
				NumDailyExclusiveCompletedBoards++;

			// Keeps the smallest time: a first board at 95 sets 95, a later 130 leaves it at 95,
			// so fastgamer1 (180) is reached but fastgamer2 (120) is not.
			if (FastestTimeOnAnyBoard <= 0 || theBoard.CompletedTime < FastestTimeOnAnyBoard)
				FastestTimeOnAnyBoard = theBoard.CompletedTime;
		}

		CheckGoals(); // Check goals directly on any board completed
	}

	/// <summary>
	/// Looks back a fixed number of entries from the end of the undo list and measures how long ago
	/// that match happened. For example, with 12 entries, combo1 reads index 7; if its TimeMatched
	/// is 100.0 and Time.time is 106.5, then 6.5 &lt;= 7 and the goal is obtained. An entry with a
	/// TimeMatched of -1 or lower never counts.
	/// </summary>
	public void SetMatchedTile(List<UndoMatch> UndoList)
	{
		if (GoalCombo1 != null && UndoList.Count >= 5)
		{
			float t = UndoList[UndoList.Count - 5].TimeMatched;

			if (t > -1 && Time.time - t <= GoalCombo1.GoalValue)
				GoalCombo1.ObtainedGoal();
		}

		if (GoalCombo2 != null && UndoList.Count >= 10)
		{
			float t = UndoList[UndoList.Count - 10].TimeMatched;

			if (t > -1 && Time.time - t <= GoalCombo2.GoalValue)
				GoalCombo2.ObtainedGoal();
		}

		if (GoalCombo3 != null && UndoList.Count >= 15)
		{
			float t = UndoList[UndoList.Count - 15].TimeMatched;

			if (t > -1 && Time.time - t <= GoalCombo3.GoalValue)
				GoalCombo3.ObtainedGoal();
		}
	}
}

/// <summary>
/// One achievement: its fixed definition, a saved Obtained flag, and how to read and describe its
/// progress.
/// </summary>
public class Goal
{
	public string ID = "";
	public string TextID = "";
	public string GameservicesID = "";
	public string Description = "";
	public bool Obtained = false;
	public int StarReward = 0;
	public bool ShowProgress = false;
	/// <summary>
	/// GoalValue is the threshold: a count, a star total, or seconds for fastest time and combo
	/// windows. GoalValue2 is used only by combos, as the match count.
	/// </summary>
	public int GoalValue = 0, GoalValue2 = 0;
	public GOAL_PROGRESS GoalProgress = GOAL_PROGRESS.NONE;
	public int GoalAppearValue = -1;
	public bool IsOnGameCenter = false;
	/// <summary>
	/// Not saved, so an obtained goal is reported again once after each new GoalManager is built.
	/// </summary>
	bool TempReported;

	public enum GOAL_PROGRESS
	{
		NONE = 0,
		ALL,
		NUM_COMPLETED_BOARDS,
		NUM_COMPLETED_DAILY_BOARDS,
		NUM_COMPLETED_DAILY_BOARDS_ROW,
		FASTEST_TIME_COMPLETED,
		STAR_COUNT,
		THREE_STARS,
		COMBO,
		SPECIAL
	}

	public GoalItem GoalItem;

	public Goal(string theID, string theTextID, string theGameservicesID, int theStarReward, bool theShowProgress, int theGoalValue, int theGoalValue2, GOAL_PROGRESS theGoalProgress, int theGoalAppearValue, bool theIsOnGameCenter)
	{
		ID = theID;
		TextID = theTextID;
		GameservicesID = theGameservicesID;
		StarReward = theStarReward;
		ShowProgress = theShowProgress;
		GoalValue = theGoalValue;
		GoalValue2 = theGoalValue2;
		GoalProgress = theGoalProgress;
		GoalAppearValue = theGoalAppearValue;
		IsOnGameCenter = theIsOnGameCenter;
	}

	public void ObtainedGoal()
	{
		if (!Obtained)
		{
			// Outside SceneMain nothing happens and Obtained stays false, so the goal can be
			// obtained on a later check.
			if (SceneManager.GetActiveScene().name == "SceneMain" && SceneMain.Instance != null)
			{
				SceneMain.Instance.ThePopupMessageBehaviour.Show(
					Globals.textManager.GetText("goal completed", "") + "\n" +
					GetDescription(), "star-list-on", false, false, this);
				
				// Global score reporting.
				KxGameSocial.Instance.ReportAchievement(this, 100);

				Obtained = true;
			}
		}
		else
		{
			if (!TempReported)
			{
				// Already obtained: report it as complete once more.
				// Note that 100 is 100%...
				KxGameSocial.Instance.ReportAchievement(this, 100);
				TempReported = true;
			}
		}
	}

	/// <summary>
	/// Returns -1 for every kind without a counter here (NONE, ALL, daily rows, three stars, combo,
	/// special).
	/// </summary>
	public int GetGoalProgress()
	{
		int progress = -1;

		switch (GoalProgress)
		{
			case GOAL_PROGRESS.NUM_COMPLETED_BOARDS: progress = Globals.goalManager.NumCompletedBoards; break;
			case GOAL_PROGRESS.NUM_COMPLETED_DAILY_BOARDS: progress = Globals.goalManager.NumDailyExclusiveCompletedBoards; break;
			case GOAL_PROGRESS.FASTEST_TIME_COMPLETED: progress = Globals.goalManager.FastestTimeOnAnyBoard; break;
			case GOAL_PROGRESS.STAR_COUNT: progress = Globals.options.StarsCount; break;
		}

		return progress;
	}

	public string GetDescription()
	{
		// The '#' placeholder takes GoalValue and '%' takes GoalValue2; for combo2 these give 14
		// and 10.
		return Globals.textManager.GetText("goal description " + TextID, "").Replace("#", GoalValue.ToString()).Replace("%", GoalValue2.ToString());
	}

	public void Save()
	{
		// Only Obtained is stored. The key is "s.g." plus ID, so two goals with the same ID would
		// share one value.
		NorvitiaSave.SetBool("s.g." + ID, Obtained);
	}

	public void Load(NorvitiaSave.SaveType saveType)
	{
		Obtained = NorvitiaSave.GetBool("s.g." + ID, false, saveType, NorvitiaSave.OverwriteWith.Highest);
	}
}
