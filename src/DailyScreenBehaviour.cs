using System;
using UnityEngine;

/// <summary>
/// Daily boards panel. The player steps through the days of the daily window (today back to the
/// first of the month a year ago) and plays the board of the chosen day.
/// </summary>
public class DailyScreenBehaviour : NorvitiaPanel
{
	public tk2dTextMesh LabelDate;
	public tk2dTextMesh LabelBestTime;
	public tk2dBaseSprite SpriteStars;

	/// <summary>
	/// The day chosen last, shown again when the panel opens.
	/// </summary>
	public DateTime PreviouslySelectedDate = DateTime.Now;

	public DateTime SelectedDate;

	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightDaily;
	}

	public override PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}

	public override bool HasAds()
	{
		return false;
	}

	public override void OnShow()
	{
		tk2dUIScrollableArea.ActiveSwipeList = null;
		SelectDate(PreviouslySelectedDate);
	}

	public DateTime GetFirstDate()
	{
		// The same window as BoardGroupList builds its daily boards for.
		DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
		return dt.AddMonths(-12);
	}

	public DateTime GetLastDate()
	{
		return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
	}

	public BoardData GetBoardData(DateTime date)
	{
		BoardData bd = null;
		SceneMain.Instance.TheBoardGroupList.ListAllDailyBoardDataItems.TryGetValue(SceneMain.Instance.TheBoardGroupList.GetDailyBoardPath(date), out bd);
		return bd;
	}

	/// <summary>
	/// Days outside the window are moved to its nearest end.
	/// </summary>
	public void SelectDate(DateTime date)
	{
		date = date.Date;
		if (date < GetFirstDate())
			date = GetFirstDate();
		if (date > GetLastDate())
			date = GetLastDate();

		SelectedDate = date;

		LabelDate.text = SelectedDate.ToString("yyyy-MM-dd");
		LabelDate.maxChars = LabelDate.text.Length;
		LabelDate.Commit();

		BoardData bd = GetBoardData(SelectedDate);
		if (bd != null && bd.Completed)
		{
			// The best time in minutes and seconds, e.g. 125 gives "02:05".
			LabelBestTime.text = string.Format("{0:00}:{1:00}", bd.CompletedTime / 60, bd.CompletedTime % 60);
			SpriteStars.SetSprite(string.Format("stars-{0}{1}{2}",
				bd.CompletedStars[0] ? 1 : 0,
				bd.CompletedStars[1] ? 1 : 0,
				bd.CompletedStars[2] ? 1 : 0));
		}
		else
		{
			LabelBestTime.text = "";
			SpriteStars.SetSprite("stars-000");
		}
		LabelBestTime.maxChars = LabelBestTime.text.Length;
		LabelBestTime.Commit();
	}

	public void ButtonPreviousDay()
	{
		SelectDate(SelectedDate.AddDays(-1));
	}

	public void ButtonNextDay()
	{
		SelectDate(SelectedDate.AddDays(1));
	}

	public void ButtonPlay()
	{
		BoardData bd = GetBoardData(SelectedDate);
		if (bd == null)
			return;

		PreviouslySelectedDate = SelectedDate;
		SceneMain.Instance.TheBoardList.SelectedBoard(bd, true, true, bd.Completed);
	}
}
