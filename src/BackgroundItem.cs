using System.IO;

using UnityEngine;

/// <summary>
/// One entry in the background picker; shows a selection frame and a download marker while the
/// background's image is not cached.
/// </summary>
public class BackgroundItem : MonoBehaviour
{
	/// <summary>
	/// Largest finger movement, in camera units, that still counts as a tap and not a drag.
	/// </summary>
	public const float MOVE_LENGTH			= 10.0f;

	/// <summary>
	/// The background that ships with the game.
	/// </summary>
	public const string BUILT_IN_BACKGROUND	= "ScBackground-01";

	public tk2dSlicedSprite 				SpriteSelected;
	public tk2dSprite						SpriteDownload;

	public tk2dUIItem						uiItem;

	public string 							Background = "";

	/// <summary>
	/// Premium backgrounds need a bought pack.
	/// </summary>
	public bool 							IsPremium;

	public bool 							IsDownloadable;

	private float 							downTime;
	private Vector3 						downPosition = Vector3.zero;

	private bool 							didClickThisFrame;

	private bool hasRunInit;

	public void Init()
	{
		hasRunInit = true;

		// Every background but the built-in one is downloaded on demand.
		if (Background != BUILT_IN_BACKGROUND)
		{
			IsDownloadable = true;
		}
	}

	private void Start()
	{
		if (hasRunInit == false)
		{
			Init();
		}

		bool isActive = (Globals.options.Background == Background);

		if (isActive == true)
		{
			SceneMain.Instance.TheOptionsBehaviour.CurrentBackgroundItem = this;
		}

		SpriteSelected.gameObject.SetActive(isActive);

		CheckIsCached();
	}

	private void OnEnable()
	{
		uiItem.OnDownUIItem += OnDown;
		uiItem.OnReleaseUIItem += OnRelease;
		uiItem.OnClickUIItem += OnClick;
		CheckIsCached();
	}

	private void OnDisable()
	{
		uiItem.OnDownUIItem -= OnDown;
		uiItem.OnReleaseUIItem -= OnRelease;
		uiItem.OnClickUIItem -= OnClick;
	}

	private void OnDown(tk2dUIItem theUIItem)
	{
		didClickThisFrame = false;
		downPosition = Globals.GetMousePosition(0.0f);
		downTime = Time.time;
	}

	/// <summary>
	/// A release within 0.5 s of the press counts as a click when tk2d sent no click itself this
	/// time.
	/// </summary>
	private void OnRelease(tk2dUIItem theUIItem)
	{
		if (didClickThisFrame == false)
		{
			if ((Time.time - downTime) < 0.5f)
			{
				OnClick(theUIItem);
			}
		}
	}

	private void OnClick(tk2dUIItem theUIItem)
	{
		Vector3 diff = Globals.GetMousePosition(0.0f) - downPosition;
		float conversion = SceneMain.Instance.CameraGame.pixelHeight / SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;

		if (Mathf.Abs(diff.x) < MOVE_LENGTH * conversion && Mathf.Abs(diff.y) < MOVE_LENGTH * conversion)
		{
			// Ignore taps while a different scroll area is swiping.
			if (tk2dUIScrollableArea.ActiveSwipeList == null ||
				tk2dUIScrollableArea.ActiveSwipeList == SceneMain.Instance.TheOptionsBehaviour.ScrollableAreaBackground)
			{
				Globals.options.HasChangedBackgroundTileset = true;
				SceneMain.Instance.TheOptionsBehaviour.SelectedBackground(this);
			}
		}

		didClickThisFrame = true;
	}

	public void CheckIsCached()
	{
		SpriteDownload.gameObject.SetActive(IsDownloadable ? !IsFileCached() : false);
	}

	public string GetFilePath()
	{
		// For example "ScBackground-02" on a 4x device gives "backgrounds/scbackground-02-4x.jpg".
		return "backgrounds/" + Background.ToLower() + (Globals.Is4x ? "-4x" : "-2x") + ".jpg";
	}

	public bool IsFileCached()
	{
		return File.Exists(DownloadManager.GetCachedPath(GetFilePath()));
	}
}
