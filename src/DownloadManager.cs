using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One image being loaded: the item it is for and where it comes from.
/// </summary>
public class DownloadManagerItem
{
    public object dataItem;
    public string url;

    /// <summary>
    /// The file's path under the asset address, which is also its name in the cache.
    /// </summary>
    public string relPath;
}

/// <summary>
/// Loads the tileset and background images. Built-in images come from the streaming assets, others
/// from the cache when they are there, else from the asset address, and are then kept in the cache.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    public const string CACHE_FOLDER = "cache";

    public static string GetCachedPath(string relPath)
    {
        return Application.persistentDataPath + "/" + CACHE_FOLDER + "/" + relPath;
    }

    public void DownloadItem(object item, string url, string ext, Action<DownloadManagerItem, float> onProgress, Action onFailed, Action<DownloadManagerItem, byte[]> onData, Action<DownloadManagerItem, Texture2D> onTexture)
    {
        DownloadManagerItem dmi = new DownloadManagerItem();
        dmi.dataItem = item;
        dmi.url = url;

        // The url is the asset address plus the item's file path, e.g.
        // ".../tilesets/sctileset-flags-4x.png" gives "tilesets/sctileset-flags-4x.png".
        string baseUrl = Globals.GetAssetBundleUrlConst();
        dmi.relPath = (!string.IsNullOrEmpty(baseUrl) && url.StartsWith(baseUrl)) ? url.Substring(baseUrl.Length) : Path.GetFileName(url);

        StartCoroutine(ThreadLoad(dmi, onProgress, onFailed, onData, onTexture));
    }

    IEnumerator ThreadLoad(DownloadManagerItem dmi, Action<DownloadManagerItem, float> onProgress, Action onFailed, Action<DownloadManagerItem, byte[]> onData, Action<DownloadManagerItem, Texture2D> onTexture)
    {
        string key;
        bool isOnline;
        bool saveToCache = false;

        if (IsBuiltIn(dmi.dataItem))
        {
            // A full address, so it is passed as online: the manager then uses it as it is.
            key = AssetBundleManager.GetPath(false) + dmi.relPath;
            isOnline = true;
        }
        else if (File.Exists(GetCachedPath(dmi.relPath)))
        {
            key = dmi.relPath;
            isOnline = false;
        }
        else
        {
            key = dmi.url;
            isOnline = true;
            saveToCache = true;
        }

        UnityWebRequest www = AssetBundleManager.GetAssetBundle(key, isOnline, false);

        while (!www.isDone)
        {
            if (onProgress != null)
            {
                onProgress(dmi, www.downloadProgress);
            }
            yield return 0;
        }

        byte[] bytes = string.IsNullOrEmpty(www.error) ? www.downloadHandler.data : null;
        if (bytes == null)
        {
            Globals.Log("Download failed: " + key + " " + www.error);
        }

        // The request is done with, so the next load of the same file asks again.
        AssetBundleManager.UnloadAssetBundle(key);

        Texture2D texture = null;
        if (bytes != null && bytes.Length > 0)
        {
            texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes))
            {
                texture = null;
            }
        }

        if (texture == null)
        {
            if (onFailed != null)
            {
                onFailed();
            }
            yield break;
        }

        if (saveToCache)
        {
            try
            {
                string path = GetCachedPath(dmi.relPath);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception e)
            {
                Globals.Log("Could not cache " + dmi.relPath + ": " + e.Message);
            }
        }

        if (onData != null)
        {
            onData(dmi, bytes);
        }

        if (onTexture != null)
        {
            onTexture(dmi, texture);
        }
    }

    /// <summary>
    /// Items that are not downloadable ship with the game.
    /// </summary>
    private bool IsBuiltIn(object item)
    {
        TilesetItem tilesetItem = item as TilesetItem;
        if (tilesetItem != null)
        {
            return !tilesetItem.IsDownloadable;
        }

        BackgroundItem backgroundItem = item as BackgroundItem;
        if (backgroundItem != null)
        {
            return !backgroundItem.IsDownloadable;
        }

        return false;
    }
}
