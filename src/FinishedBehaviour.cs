using UnityEngine;

/// <summary>
/// Fills the board-finished panel. SceneMain moves the panel in and out, and its buttons are
/// SceneMain.ButtonNext and SceneMain.ButtonRestart.
/// </summary>
public class FinishedBehaviour : MonoBehaviour
{
	/// <summary>
	/// Shows the stars of this run with the "stars-xyz" sprites of the board list.
	/// </summary>
	public tk2dBaseSprite SpriteStars;

	public tk2dTextMesh LabelTime;

	public void Show(bool[] newStars)
	{
		// One digit per star, e.g. first and third stars earned give "stars-101".
		SpriteStars.SetSprite(string.Format("stars-{0}{1}{2}",
			newStars[0] ? 1 : 0,
			newStars[1] ? 1 : 0,
			newStars[2] ? 1 : 0));

		// The time of this run as minutes and seconds, e.g. 125.4 s gives "02:05".
		int time = (int)SceneMain.Instance.TheBoard.BoardTime;
		LabelTime.text = string.Format("{0:00}:{1:00}", time / 60, time % 60);
		LabelTime.maxChars = LabelTime.text.Length;
		LabelTime.Commit();
	}
}
