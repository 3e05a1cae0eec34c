using UnityEngine;

public class PuzzleMenuBehaviour : NorvitiaPanel
{
	public tk2dBaseSprite LastActiveButton;
	/// <summary>
	/// Highlight color for the button whose panel is showing.
	/// </summary>
	public static Color COLOR_ACTIVE = new Color(0.7294118f, 0.10980392f, 0.16470589f);
	public static Color COLOR_NOTACTIVE = Color.white;


	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelLeftPuzzleMenu;
	}

	public override NorvitiaPanel.PANEL_TYPE GetPanelType()
	{
		return NorvitiaPanel.PANEL_TYPE.EXTRA_BAR;
	}

	public override void OnHideFinished ()
	{
		base.OnHideFinished();

		SceneMain.Instance.TheTutorial.HideUndoMessage();
	}

	public override void OnShow ()
	{
		if(SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
		{
			// The undo list is only shown while a board is being played.
			SceneMain.Instance.ShowUndoList(0);
		}

		if(Globals.options.TutorialUndoShown == false)
		{
			SceneMain.Instance.TheTutorial.ShowUndoMessage();
		}

		
	}

	public override void OnHide ()
	{
		DeactivateActiveButton();

		 // TheBoard is checked for null here because OnHide can run when no board exists, unlike
		 // OnShow.
		 if(SceneMain.Instance.TheBoard != null && SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
			SceneMain.Instance.HideUndoList();

		if(SceneMain.Instance.TheBoard != null)
		{
			// Returns the undo list to its start position even when the board is not playing.
			SceneMain.Instance.TheBoard.SpringUndoListTo(SceneMain.Instance.TheBoard.UndoListPositionStartY);
		}
	}

	public void DeactivateActiveButton()
	{
		// Passing nulls resets the highlighted button to the inactive color and leaves none
		// marked.
		CheckActiveButton(null, null);
	}

	// Each of the top buttons calls this with the
	// class that's responsible for the bottom panel that is being shown or hidden
	void CheckActiveButton(tk2dBaseSprite spriteButton, NorvitiaPanel thePanel)
	{
		if(LastActiveButton != null)
			LastActiveButton.color = COLOR_NOTACTIVE;

		LastActiveButton = null;

		// If we have a button and a panel, color the button by the panel's state
		if(spriteButton != null && thePanel != null)
		{
			spriteButton.color = thePanel.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING ? COLOR_ACTIVE : COLOR_NOTACTIVE;
			LastActiveButton = spriteButton;
		}
	}

	// Game board buttons
	public void ButtonShuffle()
	{
		if(SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
		{
			SceneMain.Instance.TheBoard.Show();
			// Shuffle returns true when it shuffled; the menu is then closed so the board is seen.
			bool didShuffle = SceneMain.Instance.TheBoard.Shuffle(false);
			if (didShuffle)
			{
				SceneMain.Instance.ThePuzzleMenuBehaviour.Activate(-1);
			}
		}
	}

	public void ButtonClose()
	{
		SceneMain.Instance.ThePuzzleMenuBehaviour.Activate(-1);
		// Cleared without recoloring, so the button keeps its current color.
		LastActiveButton = null;
	}

	public void ButtonHint()
	{
		SceneMain.Instance.ButtonHint();
		Activate(-1);
	}

	public void ButtonRestart()
	{
		SceneMain.Instance.ButtonRestartBoard();
	
	}
}
