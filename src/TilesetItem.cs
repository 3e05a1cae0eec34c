/*
 * A tileset entry in the options list. While enabled, it listens to its UI item's down, release
 * and click events. It treats a press as a selection only when the press is short and nearly
 * still, then passes itself to the options screen. Tilesets other than the built-in one show a
 * download marker until their image is found in the download cache.
 */
using System.IO;

using UnityEngine;

public class TilesetItem : MonoBehaviour
{
	/// <summary>
	/// The movement limit in camera units; OnClick converts it to pixels.
	/// </summary>
	public const float MOVE_LENGTH			= 10.0f;
	
	
	public tk2dSlicedSprite 				SpriteSelected;
	public tk2dSprite						SpriteDownload;

	public tk2dUIItem						uiItem;

	public string 							Tileset = "";
	
	public bool 							IsDownloadable;

	
	private float 							downTime;
	private Vector3 						downPosition = Vector3.zero;
	
	private bool 							didClickThisFrame;
	
	private bool hasRunInit;
	
	/// <summary>
	/// Any tileset other than "classic1" is marked downloadable. Start calls this if it has not
	/// run, so callers may invoke it earlier.
	/// </summary>
	public void Init()
	{
		hasRunInit = true;

		if (Tileset != "classic1")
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
		
		bool isActive = (Globals.options.Tileset == Tileset);
		
		if (isActive == true)
		{
			SceneMain.Instance.TheOptionsBehaviour.CurrentTilesetItem = this;
		}
		
		SpriteSelected.gameObject.SetActive(isActive);

		CheckIsCached();		
	}

	private void OnEnable()
	{
		uiItem.OnDownUIItem += OnDown;
		uiItem.OnReleaseUIItem += OnRelease;
		uiItem.OnClickUIItem += OnClick;
		// Rechecks the cache each time the entry is enabled, so the marker reflects downloads made
		// while it was hidden.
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
	
	private void OnRelease(tk2dUIItem theUIItem)
	{
		// Produces a click from a release within 0.5 seconds of the press. The flag, which OnDown
		// resets, stops a second selection when OnClick has already run for this press.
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
		// Pixels per camera unit. For example, pixelHeight 1536 over an extent height of 768 gives
		// 2, so the press may move less than 20 pixels on each axis.
		float conversion = SceneMain.Instance.CameraGame.pixelHeight / SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;
		
		if (Mathf.Abs(diff.x) < MOVE_LENGTH * conversion && Mathf.Abs(diff.y) < MOVE_LENGTH * conversion)
		{
			// Selection is skipped while a different scroll area is being swiped.
			if (tk2dUIScrollableArea.ActiveSwipeList == null ||
				tk2dUIScrollableArea.ActiveSwipeList == SceneMain.Instance.TheOptionsBehaviour.ScrollableAreaTileset)
			{
				Globals.options.HasChangedBackgroundTileset = true;
				SceneMain.Instance.TheOptionsBehaviour.SelectedTileset(this);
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
		// For example, "Classic2" without Is4x gives "tilesets/sctileset-classic2-2x.png".
		return "tilesets/sctileset-" + Tileset.ToLower() + (Globals.Is4x ? "-4x" : "-2x") + ".png";
	}
	
	public bool IsFileCached()
	{
		return File.Exists(DownloadManager.GetCachedPath(GetFilePath()));
	}
}
