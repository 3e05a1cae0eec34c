/*
 * Drives an in-game tutorial through timed text and background fades. Public flags record which
 * step is showing. Each fade-out's completion callback loads the next localized message and fades
 * it back in from clear. MatchesLeft counts matches per step: starting the match message sets it
 * to 2, and two Match calls trigger the last-message fade. That fade's callback resets the count
 * to 2 for LastMatch, which then fades everything out and ends the tutorial. The undo hint uses
 * its own labels and background.
 */
using UnityEngine;

using KxTween;

public class Tutorial : MonoBehaviour 
{
	public bool IsActive;
	
	public bool TutorialTouchMessage;
	public bool TutorialMatchMessage;
	public bool TutorialMenuMessage;
	public bool TutorialCloseMessage;
	public bool TutorialUndoMessage;
	public bool TutorialLastMessage;	

	public tk2dBaseSprite SpriteTutorialBackground;
	public tk2dBaseSprite SpriteTutorialUndoBackground;
	public GameObject GoTutorialMessage;
	public tk2dTextMesh LabelTutorialMessage;
	public tk2dTextMesh LabelTutorialMessageShadow;
	public GameObject GoTutorialUndoMessage;
	public tk2dTextMesh LabelTutorialUndoMessage;
	public tk2dTextMesh LabelTutorialUndoMessageShadow;

	/// <summary>
	/// Example: starting at 2, the first Match brings it to 1 with no effect; the second brings it
	/// to 0 and advances the step.
	/// </summary>
	private int 		MatchesLeft = 2;

	public void CloseTutorial()
	{
		// Does nothing when inactive. Otherwise it clears every step flag and hides the message at
		// once, with no fade.
		if (IsActive == true)
		{
			IsActive = false;
			
			TutorialTouchMessage = false;
			TutorialMatchMessage = false;
			TutorialMenuMessage = false;		
			TutorialCloseMessage = false;
			TutorialUndoMessage = false;
			TutorialLastMessage = false;
			
			GoTutorialMessage.SetActive(false);
			// Brings back the menu buttons hidden by StartTutorialMatchMessage.
			SceneMain.Instance.GoButtonMenu.SetActive(true);
			SceneMain.Instance.GoButtonPuzzleMenu.SetActive(SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING);
		}
	}
	
	
	/// <summary>
	/// Fades the match message in from clear and hides both menu buttons until the menu step or
	/// CloseTutorial.
	/// </summary>
	public void StartTutorialMatchMessage()
	{
		IsActive = true;
		
		MatchesLeft = 2;

		GoTutorialMessage.SetActive(true);
		
		LabelTutorialMessage.text = Globals.textManager.GetText("tutorial match", "");
		// maxChars is sized to the localized text so the whole string fits.
		LabelTutorialMessage.maxChars = LabelTutorialMessage.text.Length;
		LabelTutorialMessageShadow.text = LabelTutorialMessage.text;
		LabelTutorialMessageShadow.maxChars = LabelTutorialMessageShadow.text.Length;
		
		// The labels start fully transparent. The text fades to opaque white and the shadow to
		// opaque black over 0.5 seconds, while the background fades to half-transparent black.
		LabelTutorialMessage.colorCommit		= new Color(	1.0f,		1.0f,		1.0f,		0.0f		);
		LabelTutorialMessageShadow.colorCommit	= new Color(	0.0f,		0.0f,		0.0f,		0.0f		);		
		
		KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject,		0.5f,			new Color(	1.0f,		1.0f,		1.0f,		1.0f		));
		KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f,			new Color(	0.0f,		0.0f,		0.0f,		1.0f		));

        KxTween.TweenTKSpriteCA.Add(SpriteTutorialBackground.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.5f));

        SceneMain.Instance.GoButtonMenu.SetActive(false);
		SceneMain.Instance.GoButtonPuzzleMenu.SetActive(false);
	}
	
	public void Match()
	{
		MatchesLeft--;
		if (MatchesLeft <= 0)
		{
			StartTutorialLastMessage();
		}
	}

	public void LastMatch()
	{
		MatchesLeft--;
		if (MatchesLeft <= 0)
		{
			// The step flag clears immediately. The message stays visible and IsActive stays true
			// until the shadow's 0.5-second fade ends in TweenCompleteLastFadeOut.
			TutorialLastMessage = false;        
            KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
            // Only the shadow tween carries the callback; both labels fade for the same 0.5
            // seconds.
            KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteLastFadeOut);

            KxTween.TweenTKSpriteCA.Add(SpriteTutorialBackground.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f));
        }
	}

	public void ShowingMenu()
	{
        // The flags move from the menu step to the close step immediately. The close text appears
        // only after this fade ends, in TweenCompleteMenuFadeOut.
        KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteMenuFadeOut);

        TutorialMenuMessage = false;
		TutorialCloseMessage = true;
	}

	public void ClosingMenu()
	{
        // Advances from the close step to the last step; TweenCompleteCloseFadeOut then loads the
        // last message.
        KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteCloseFadeOut);

        TutorialCloseMessage = false;
		TutorialLastMessage = true;
	}

	public void ShowUndoMessage()
	{
		// With an empty undo list, nothing is shown and no flag changes.
		if (SceneMain.Instance.TheBoard.UndoList.Count <= 0)
		{
			return;
		}
		
		TutorialUndoMessage = true;
		
		LabelTutorialUndoMessage.text = Globals.textManager.GetText("tutorial undo", "");
		LabelTutorialUndoMessage.maxChars = LabelTutorialUndoMessage.text.Length;
		// Commit applies the new text and size immediately, since no tween runs here to apply
		// them.
		LabelTutorialUndoMessage.Commit();			
		
		LabelTutorialUndoMessageShadow.text = LabelTutorialUndoMessage.text;
		LabelTutorialUndoMessageShadow.maxChars = LabelTutorialUndoMessageShadow.text.Length;
		LabelTutorialUndoMessageShadow.Commit();			
		
		GoTutorialUndoMessage.SetActive(true);
	}

	public void HideUndoMessage()
	{
		GoTutorialUndoMessage.SetActive(false);
	}

	public void Undoed()
	{
		// Records in the options that the undo hint has been shown. The undo object is hidden only
		// when the shadow fade completes.
		Globals.options.TutorialUndoShown = true;
		
		TutorialUndoMessage = false;
        KxTween.TweenTKTextCA.Add(LabelTutorialUndoMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        KxTween.TweenTKTextCA.Add(LabelTutorialUndoMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteUndoFadeOut);
        KxTween.TweenTKSpriteCA.Add(SpriteTutorialUndoBackground.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f));
	}
	
	public void StartTutorialLastMessage()
	{ 
        // Its callback, TweenCompleteMatchFadeOut, swaps in the last message and resets the match
        // count.
        KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteMatchFadeOut);
    }

	public void StartTutorialMenuMessage()
	{
        KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject, 0.5f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        // Shares the callback with StartTutorialLastMessage, so the text that fades in next is the
        // last message. It also shows both menu buttons again.
        KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f, new Color(0.0f, 0.0f, 0.0f, 0.0f)).Then(TweenCompleteMatchFadeOut);

        SceneMain.Instance.GoButtonMenu.SetActive(true);
		SceneMain.Instance.GoButtonPuzzleMenu.SetActive(true);
	}

	
	public void TweenCompleteUndoFadeOut()
	{
		GoTutorialUndoMessage.SetActive(false);
	}
	
	public void TweenCompleteLastFadeOut()
	{
		GoTutorialMessage.SetActive(false);
		// Ends the tutorial after the final fade-out.
		IsActive = false;
	}
	
	public void TweenCompleteMenuFadeOut()
	{
		// Loads the close text and fades it in from clear, using the same pattern as the other two
		// text-swapping callbacks.
		LabelTutorialMessage.text = Globals.textManager.GetText("tutorial close", "");
		LabelTutorialMessage.maxChars = LabelTutorialMessage.text.Length;
		
		LabelTutorialMessageShadow.text = LabelTutorialMessage.text;
		LabelTutorialMessageShadow.maxChars = LabelTutorialMessageShadow.text.Length;
		
		LabelTutorialMessage.colorCommit		= new Color(	1.0f,		1.0f,		1.0f,		0.0f		);
		LabelTutorialMessageShadow.colorCommit	= new Color(	0.0f,		0.0f,		0.0f,		0.0f		);	
		
		KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject,		0.5f,			new Color(	1.0f,		1.0f,		1.0f,		1.0f		));
		KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f,			new Color(	0.0f,		0.0f,		0.0f,		1.0f		));		
	}
	
	public void TweenCompleteCloseFadeOut()
	{
		LabelTutorialMessage.text = Globals.textManager.GetText("tutorial last", "");
		LabelTutorialMessage.maxChars = LabelTutorialMessage.text.Length;
		
		LabelTutorialMessageShadow.text = LabelTutorialMessage.text;
		LabelTutorialMessageShadow.maxChars = LabelTutorialMessageShadow.text.Length;
		
		LabelTutorialMessage.colorCommit		= new Color(	1.0f,		1.0f,		1.0f,		0.0f		);
		LabelTutorialMessageShadow.colorCommit	= new Color(	0.0f,		0.0f,		0.0f,		0.0f		);	
		
		KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject,		0.5f,			new Color(	1.0f,		1.0f,		1.0f,		1.0f		));
		KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f,			new Color(	0.0f,		0.0f,		0.0f,		1.0f		));
	}
	
	public void TweenCompleteMatchFadeOut()
	{
		TutorialMatchMessage = false;
		TutorialLastMessage = true;		
		// Resets the count to 2, so LastMatch needs two more matches before the tutorial ends.
		MatchesLeft = 2;

		LabelTutorialMessage.text = Globals.textManager.GetText("tutorial last", "");
		LabelTutorialMessage.maxChars = LabelTutorialMessage.text.Length;
		
		LabelTutorialMessageShadow.text = LabelTutorialMessage.text;
		LabelTutorialMessageShadow.maxChars = LabelTutorialMessageShadow.text.Length;
		
		LabelTutorialMessage.colorCommit		= new Color(	1.0f,		1.0f,		1.0f,		0.0f		);
		LabelTutorialMessageShadow.colorCommit	= new Color(	0.0f,		0.0f,		0.0f,		0.0f		);	
		
		KxTween.TweenTKTextCA.Add(LabelTutorialMessage.gameObject,		0.5f,			new Color(	1.0f,		1.0f,		1.0f,		1.0f		));
		KxTween.TweenTKTextCA.Add(LabelTutorialMessageShadow.gameObject, 0.5f,			new Color(	0.0f,		0.0f,		0.0f,		1.0f		));
	}
}
