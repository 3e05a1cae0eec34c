using UnityEngine;

/// <summary>
/// The more-games panel, opened from the options.
/// </summary>
public class ShareListBehaviour : NorvitiaPanel
{
	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightShare;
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
