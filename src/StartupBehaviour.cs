/*
 * Drives the startup panel, showing the logo, the title, a play button hidden on first launch and
 * a tutorial prompt. ShowTutorialMessage hides the menu buttons and starts a timer that Update
 * uses to pulse the prompt label and its shadow in and out. ButtonTutorialTouch stops the pulse
 * and fades the logo and title out. When the title fade completes, TweenCompleteFadingOut opens
 * the tutorial board and starts the match step.
 */
using KxTween;
using UnityEngine;

public class StartupBehaviour : NorvitiaPanel 
{
	// Panel
	public Transform TransformPanel = null;
    
	// Sprites
	public tk2dBaseSprite SpriteLogo = null;
	public tk2dBaseSprite SpriteTitle = null;

    // Buttons
    public GameObject ButtonTutorialMessage = null;

    // Go Button
    public GameObject GoButtonPlay = null;
	
	// Label
	public tk2dTextMesh LabelTutorialMessage = null;
    public tk2dTextMesh LabelTutorialShadowMessage = null;
    public kTimer TimerTutorial = null;
    public bool FadeIn;
	
    // Anchors
    public GuiAnchor CenterGuiAnchor = null;	
    
    public override Transform GetPanelTransform()
    {
        return SceneMain.Instance.TransformPanelRightStartup;
    }

	public override NorvitiaPanel.PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}
	
	public void Setup()
	{
		SpriteTitle.gameObject.SetActive(true);

        // Go button
        if (Globals.options.FirstLaunch)
        {
            GoButtonPlay.SetActive(false);
        }
        else
        {
            GoButtonPlay.SetActive(true);
        }
    }

    public void ShowTutorialMessage()
    {
        Object.Destroy(CenterGuiAnchor);
        CenterGuiAnchor = null;

        // Fade in
        FadeIn = true;

        // Turn on button
        ButtonTutorialMessage.SetActive(true);

        // Set alpha to 0
        LabelTutorialMessage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        // The label and its shadow start fully transparent and are committed, so nothing shows
        // before Update begins fading them in.
        LabelTutorialMessage.Commit();

        // Set alpha to 0 Shadow
        LabelTutorialShadowMessage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        LabelTutorialShadowMessage.Commit();

        // Turn on label
        LabelTutorialMessage.gameObject.SetActive(true);

        // Create timer
        TimerTutorial = new kTimer();
        // A single 1.0 entry; Update restarts the timer each time it finishes, so the pulse
        // repeats until TimerTutorial is set to null.
        TimerTutorial.Start(new float[] { 1.0f });

        // Hide go buttons
        SceneMain.Instance.GoButtonMenu.SetActive(false);
        SceneMain.Instance.GoButtonPuzzleMenu.SetActive(false);
    }

    private void ButtonTutorialTouch()
    {
		// Taps are ignored while the upgrade panel is active.
		if (SceneMain.Instance.TheUpgradeBehaviour.IsActive)
		 {
			 return;
		 }
        // Tutorial messages
        SceneMain.Instance.TheTutorial.TutorialTouchMessage = false;
        // Moves the tutorial from the touch prompt to the match prompt.
        SceneMain.Instance.TheTutorial.TutorialMatchMessage = true;

        // Destroy timer
        TimerTutorial = null;

        // Turn off label
        LabelTutorialMessage.gameObject.SetActive(false);

        // Turn off button
        ButtonTutorialMessage.SetActive(false);

        // Tween sprite title off
        TweenTKSpriteCA.Add(SpriteLogo.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));

        // Both fades last 0.5, so they end together. Only the title's fade carries the completion
        // callback, so the tutorial starts once.
        TweenTKSpriteCA.Add(SpriteTitle.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f)).Then(this.TweenCompleteFadingOut);
        
    }
    
    void Update()
    {
        if (TimerTutorial != null)
        {
            TimerTutorial.Update();

            // While fading in, the timer's percentage is the alpha; while fading out, its inverse
            // is used, so the label and its shadow pulse.
            if (FadeIn == true)
            {
                LabelTutorialMessage.color = new Color(1.0f, 1.0f, 1.0f, TimerTutorial.GetPercentage());
            }
            else
            {
                LabelTutorialMessage.color = new Color(1.0f, 1.0f, 1.0f, TimerTutorial.GetPercentageInv());
            }
            LabelTutorialMessage.Commit();

            if (FadeIn == true)
            {
                LabelTutorialShadowMessage.color = new Color(0.0f, 0.0f, 0.0f, TimerTutorial.GetPercentage());
            }
            else
            {
                LabelTutorialShadowMessage.color = new Color(0.0f, 0.0f, 0.0f, TimerTutorial.GetPercentageInv());
            }
            LabelTutorialShadowMessage.Commit();

            if (TimerTutorial.IsFinished())
            {
                TimerTutorial.Restart();
                // Flipping FadeIn after each lap alternates the direction, so one lap fades in and
                // the next fades out.
                FadeIn = !FadeIn;
            }
        }
    }
    
    /// <summary>
    /// Selects the tutorial board, hides this panel, then starts the tutorial's match message.
    /// </summary>
    public void TweenCompleteFadingOut()
    {
        // Start tutorial board
        SceneMain.Instance.TheBoardList.SelectedBoard(SceneMain.Instance.TheBoardGroupList.TutorialBoardData, true, false, false);

        // Hide panel
        SceneMain.Instance.TransformPanelRightStartup.gameObject.SetActive(false);

        // Start tutorial matching
        SceneMain.Instance.TheTutorial.StartTutorialMatchMessage();
    }
}
