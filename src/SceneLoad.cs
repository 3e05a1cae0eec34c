using System.Collections;                // Coroutines
using System.Collections.Generic;        // Lists
using UnityEngine;                       // Base Unity Scripting Library
using UnityEngine.SceneManagement;       // SceneManager
using System;                            // string stuff
using System.Threading.Tasks;			// Task
using Unity.Services.Core.Environments;	// SetEnvironmentName
   
/// <summary>
/// Boot scene: sets sprite scale, starts Unity Gaming Services, then loads SceneMain once that init
/// finishes or fails.
/// </summary>
public class SceneLoad : MonoBehaviour 
{
	public GameObject PrefabSpriteLoad;
	public GameObject PrefabPlatformAmazon = null;
	public GameObject PrefabPlatformGooglePlay = null;
	public GameObject PrefabPlatformiOS = null;
	public GameObject PrefabPlatformMacAppStore = null;
	public GameObject PrefabPlatformWindowsUniversal = null;
	public GameObject PrefabPlatformWeb = null;
	public GameObject PrefabPlatformPc = null;
	public Camera CameraGame;
	public tk2dCamera tk2dCameraGame;
	public Transform TransformAnchor;

	bool dontStart = false;

	/* The task that we use to optimization (and properly lessen the loads screen time. It's stored if we want to wait for it elsewhere) */
	Task taskUgs;
	bool taskUgsFailed;

	/* The user's current desktop resolution */
	public static Resolution desktopResolution;


	void Awake()
	{
		// Save the user's desktop resolution now, as switching to fullscreen mode can change the results
		desktopResolution = Screen.currentResolution;

		// Check if already init'ed or we are on the game screen
		if(Globals.HasRunInit ||
			SceneManager.GetActiveScene().name == Globals.SCENE_MAIN){
			// Already running, don't load the first screen
			dontStart = true;
			// Returning here leaves taskUgs unset, so Update never loads SceneMain again.
			return;
		}

		Globals.sceneLoad = this;

		// Don't run in the background (for mobile)
		Application.runInBackground = false;

		// Check if id 4x sprites
		try{ if(CameraGame.pixelHeight >= 1080 && SystemInfo.maxTextureSize >= 4096) Globals.Is4x = true; }catch{}

		// Hard-coded, so this overrides the camera and texture-size check just above and Is4x is
		// always true.
		string platform = Globals.TK2DSYSTEM_4X; 	// Could be gathered from TK2dSystem.CurrentPlatform

		Globals.Is4x = (platform == Globals.TK2DSYSTEM_4X);
		
		tk2dSystem.CurrentPlatform = platform;
		Globals.SetGameResolutionScale(CameraGame, tk2dCameraGame);

		// Load prefab for sprite atlas
		GameObject spriteLoad = (GameObject)Instantiate(PrefabSpriteLoad, Vector3.zero, Quaternion.identity);
		spriteLoad.transform.parent = TransformAnchor;
		spriteLoad.transform.localPosition = Vector3.zero;

		Init();
	}

	/* Setup this module, game instances and load textManager first screen so we can do the progress bar etc */
	public void Init()
    {
		// Unity services init
		try{
            // Any exception thrown while starting initialization marks it failed so loading still
            // continues.
            Unity.Services.Core.InitializationOptions initializationOptions = new Unity.Services.Core.InitializationOptions().SetEnvironmentName("production");
		    taskUgs = Unity.Services.Core.UnityServices.InitializeAsync(initializationOptions);
        }catch{
            taskUgsFailed = true;
        }

		// Move on if inited already
		if(Globals.HasRunInit) return;
		
		// Set before the managers are built so a later Init call skips this block.
		Globals.HasRunInit = true;

		Globals.textManager = new TextManager();
		Globals.textManager.Refresh();
		Globals.ReplacePcBuildText();
		
		// Existing options and goals are kept if they were already created.
		if(Globals.options == null)
			Globals.options = new Options();

		if(Globals.goalManager == null)
			Globals.goalManager = new GoalManager();
	}
	
	void StartScene()
	{
		// Platform is created here, after service init, just before the main scene loads.
		if(Globals.platform == null)
			Globals.platform = new NorvitiaPlatform();
			
		if(dontStart == false)
			// Load the first screen
			SceneManager.LoadSceneAsync(Globals.SCENE_MAIN);
	}

	void Update()
    {
        // Parsed as (done) || failed; a faulted task also counts as completed, so a failed init
        // never blocks loading.
        if(taskUgs != null && taskUgs.IsCompleted || taskUgsFailed) 
        {
            // Cleared so the scene is requested only once.
            taskUgs = null;
            taskUgsFailed = false;
            StartScene();
        }
	}

}
