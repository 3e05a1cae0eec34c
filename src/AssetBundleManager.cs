using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class AssetBundleManager 
{
	public static Dictionary<string,UnityWebRequest> AssetBundleWwws = new Dictionary<string,UnityWebRequest>();
	
	
	public static UnityWebRequest GetAssetBundle( string key, bool isOnline, bool nonReadable){
		
		string loweredKey = key.ToLower();
		
		if ( IsAlreadyLoaded(loweredKey)) {
			return AssetBundleWwws[loweredKey];
		}
		
		// When online, GetPath(true) returns an empty string on every platform, so the original
		// key (not the lowered one) is the whole path; lowering applies only to the cache key.
		string thePath = (isOnline) ? (GetPath(isOnline)+key) :GetLocalPathPrefix()+DownloadManager.GetCachedPath(key);
		
		LoadAssetBundle lab = new GameObject{ name="Loading - "+loweredKey}.AddComponent(typeof(LoadAssetBundle)) as LoadAssetBundle;
		UnityWebRequest www = lab.GetWww(thePath,nonReadable);
		AssetBundleWwws.Add( loweredKey, www);

		return www;
		
	}
	
	public static bool IsAlreadyLoaded( string key){
		
		return (AssetBundleWwws.ContainsKey(key.ToLower()));
			
	}
	
	public static void UnloadAssetBundle( string theKey){	

		string loweredKey = theKey.ToLower();
		
		if (AssetBundleWwws.ContainsKey(loweredKey)){
			
			// This lookup only works because GetAssetBundle gives the object exactly this "Loading
			// - " name.
			GameObject go = GameObject.Find( "Loading - "+loweredKey );
			
			if (go != null) {
				GameObject.Destroy( go);
			}
			
			UnityWebRequest www = AssetBundleWwws[loweredKey];
			if (www!=null){
				www.Dispose();
				www=null;
			}
			
			AssetBundleWwws.Remove(loweredKey);
			
		}
	}
	
	
	public static string GetLocalPathPrefix(){
		
		return "file://";
	}
	
	
	public static string GetPath( bool isOnline){
		
		string thePath;
		
		// The StreamingAssets default is overwritten below for macOS, Android and iOS players;
		// online always yields "".
		thePath = (isOnline) ? "" : "file://"+Application.dataPath + "/StreamingAssets/";
				
		if (Application.platform == RuntimePlatform.OSXPlayer) {
			thePath = (isOnline) ? "" : "file://"+Application.dataPath + "/Data/StreamingAssets/";
		}
		
		if (Application.platform == RuntimePlatform.Android) {
			thePath = (isOnline) ? "" : "jar:file://"+Application.dataPath + "!/assets/";
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			thePath =  (isOnline) ? "" : "file://"+Application.dataPath + "/Raw/";
		}
		
		return thePath;
		
	}
	
}
