/*
 * Reacts to key-value store change messages by showing a synced popup while the main scene is
 * active. The first sync is skipped and repeats are capped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class KxLibraryiCloudEvents : MonoBehaviour 
{
	int shownPopupCount;

	void Start () 
	{
	}
	
	// Process iCloud events.
	void keyValueStoreDidChangeEvent(string param)
    {
		if (SceneManager.GetActiveScene().name == Globals.SCENE_MAIN && SceneMain.Instance != null)
		{
			if (Globals.options != null && Globals.options.FirstCloudSync == true)
			{
				Globals.options.FirstCloudSync = false;
				return;
			}
		                
		    shownPopupCount++;
		   
		    // Counts 1 to 4 show the popup, and from the fifth change on it stays hidden.
		    if(shownPopupCount < 5)
            SceneMain.Instance.ThePopupMessageBehaviour.Show(Globals.textManager.GetText("CLOUD SYNCED"), "check", false, false);
		}
    }
}
