/*
 * Downloads background and tileset images. Each request joins the asset bundle base URL with the
 * item's file path and passes the file extension and callbacks to DownloadItem. On failure a
 * localized popup is shown. On success the texture and its item are handed to the options panel.
 */
using UnityEngine;

public class ItemDownloadManager : DownloadManager
{
	public void DownloadBackground(BackgroundItem background)
	{
		if (background == null)
		{
            return;
		}
		// A null item is ignored; only the failure and texture callbacks are supplied.
		DownloadItem(background, Globals.GetAssetBundleUrlConst() + background.GetFilePath(), ".jpg", null, OnFailedBackground, null, OnGetTextureBackground);
	}

	public void OnFailedBackground()
	{
		SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("download failed"), "cross", false, false);
	}

	public void OnGetTextureBackground(DownloadManagerItem dmi, Texture2D t)
	{
		// The checks drop any result whose data item is missing or is not a background.
		if (dmi != null && dmi.dataItem != null && dmi.dataItem is BackgroundItem)
		{
            SceneMain.Instance.TheOptionsBehaviour.SelectLoadedBackground(t, dmi.dataItem as BackgroundItem);
        }
	}

	public void DownloadTileset(TilesetItem tileset)
	{
		if (tileset == null)
		{
            return;
		}
		DownloadItem(tileset, Globals.GetAssetBundleUrlConst() + tileset.GetFilePath(), ".png", null, OnFailedTileset, null, OnGetTextureTileset);
	}

	public void OnFailedTileset()
	{
		SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("download failed"), "cross", false, false);
	}

	public void OnGetTextureTileset(DownloadManagerItem dmi, Texture2D t)
	{
		// The checks drop any result whose data item is missing or is not a tileset.
		if (dmi != null && dmi.dataItem != null && dmi.dataItem is TilesetItem)
		{
            SceneMain.Instance.TheOptionsBehaviour.SelectLoadedTileset(t, dmi.dataItem as TilesetItem);
        }
	}
}
