/*
 * Holds the background, obtained marker and three text labels of one goal row.
 */
using UnityEngine;

public class GoalItem : MonoBehaviour
{
	public tk2dSlicedSprite SpriteBackground;
	public tk2dBaseSprite SpriteObtained;
	public tk2dTextMesh LabelGoalDescription;
	public tk2dTextMesh LabelGoalReward;
	public tk2dTextMesh LabelGoalProgress;
}
