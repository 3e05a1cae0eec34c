/*
 * Starts a texture download for a path through a coroutine on its own GameObject and returns the
 * request for the caller to poll.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

	public class LoadAssetBundle : MonoBehaviour{
	
	
	public string thePath = "";
	public UnityWebRequest download;
	public bool theNonReadable = true;
	
	public UnityWebRequest GetWww( string path, bool nonReadable ){
		
		thePath = path;
		theNonReadable = nonReadable;
		
		// StartCoroutine runs WwwLoad up to its first yield before returning, so download is
		// already assigned when it is returned below.
		StartCoroutine(WwwLoad( nonReadable));
		
		return download;
	}
	
	
	IEnumerator WwwLoad( bool nonReadable ){
		
		download =  UnityWebRequestTexture.GetTexture(Globals.GetHttpsUrl(thePath));

		yield return download.SendWebRequest();
	}
}
