/*
 * A help panel without ads; OnShow fills a localized label and sets the scrollbar's wheel step.
 */
using UnityEngine;

public class HelpBehaviour : NorvitiaPanel
{
	public tk2dTextMesh LabelStars;

	public tk2dUIScrollableArea ScrollableArea;

	public tk2dUIScrollbar Scrollbar;

	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightHelp;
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
		LabelStars.text = Globals.textManager.GetText("HELP STARS");
		// maxChars is set to the text length so the whole string is rendered.
		LabelStars.maxChars = LabelStars.text.Length;
		LabelStars.Commit();
		// A fixed 25 units taken as a fraction of the content length; content of 500 gives 0.05.
		Scrollbar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 25f / ScrollableArea.ContentLength;
	}
}
