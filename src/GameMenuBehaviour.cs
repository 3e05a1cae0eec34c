using UnityEngine;

/// <summary>
/// The left game menu. Each entry opens its main panel beside the menu, and the entry whose panel
/// is showing is highlighted.
/// </summary>
public class GameMenuBehaviour : NorvitiaPanel
{
	public tk2dBaseSprite SpriteButtonBoards;
	public tk2dBaseSprite SpriteButtonGoals;
	public tk2dBaseSprite SpriteButtonOptions;
	public tk2dBaseSprite SpriteButtonUpgrade;

	public tk2dBaseSprite LastActiveButton;

	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelLeftGameMenu;
	}

	public override NorvitiaPanel.PANEL_TYPE GetPanelType()
	{
		return NorvitiaPanel.PANEL_TYPE.BAR;
	}

	public override void OnHide()
	{
		DeactivateActiveButton();
	}

	public void DeactivateActiveButton()
	{
		CheckActiveButton(null, null);
	}

	// Colors the entry by its panel's state, the same way the puzzle menu does.
	void CheckActiveButton(tk2dBaseSprite spriteButton, NorvitiaPanel thePanel)
	{
		if (LastActiveButton != null)
			LastActiveButton.color = PuzzleMenuBehaviour.COLOR_NOTACTIVE;

		LastActiveButton = null;

		if (spriteButton != null && thePanel != null)
		{
			spriteButton.color = thePanel.PanelState == NorvitiaPanel.PANEL_STATE.SHOWING ? PuzzleMenuBehaviour.COLOR_ACTIVE : PuzzleMenuBehaviour.COLOR_NOTACTIVE;
			LastActiveButton = spriteButton;
		}
	}

	// Opens the panel, or closes it when it is already showing.
	void ActivatePanel(tk2dBaseSprite spriteButton, NorvitiaPanel thePanel)
	{
		thePanel.Activate(-1);
		CheckActiveButton(spriteButton, thePanel);
	}

	public void ButtonBoards()
	{
		// With no current board, the board list starts at the top.
		if (SceneMain.Instance.TheBoardList.CurrentBoardData == null)
			SceneMain.Instance.TheBoardList.LastScrollbarIndex = 0;

		ActivatePanel(SpriteButtonBoards, SceneMain.Instance.TheBoardGroupList);
	}

	public void ButtonGoals()
	{
		ActivatePanel(SpriteButtonGoals, SceneMain.Instance.TheGoalList);
	}

	public void ButtonOptions()
	{
		ActivatePanel(SpriteButtonOptions, SceneMain.Instance.TheOptionsBehaviour);
	}

	public void ButtonUpgrade()
	{
		ActivatePanel(SpriteButtonUpgrade, SceneMain.Instance.TheUpgradeBehaviour);
	}

	public void ButtonShuffle()
	{
		if (SceneMain.Instance.TheBoard.BoardState == Board.BOARD_STATE.PLAYING)
		{
			SceneMain.Instance.TheBoard.Show();
			// After a shuffle the board is to be seen, so the menu is closed.
			bool didShuffle = SceneMain.Instance.TheBoard.Shuffle(false);
			if (didShuffle && PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
			{
				Activate(-1);
			}
		}
	}

	/// <summary>
	/// Closes the menu together with its main panel; a main panel open without the menu is closed
	/// too.
	/// </summary>
	public void ButtonClose()
	{
		DeactivateActiveButton();

		if (PanelState == NorvitiaPanel.PANEL_STATE.SHOWING)
		{
			Activate(-1);
		}
		else if (SceneMain.Instance.CurrentMainPanel != null)
		{
			SceneMain.Instance.CurrentMainPanel.Activate(-1);
		}
	}
}
