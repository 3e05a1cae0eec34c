using UnityEngine;

/// <summary>
/// The credits panel, opened from the options.
/// </summary>
public class CreditsBehaviour : NorvitiaPanel
{
	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightCredits;
	}

	public override PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}

	public override bool HasAds()
	{
		return false;
	}
}
