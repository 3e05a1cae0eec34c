/*
 * Builds a scrolling list of goal rows from pooled prefabs once, then refreshes their texts each
 * time the panel is shown. Setup spawns one GoalItem for each goal that passes the appear filter
 * and stores it on that goal, so OnShow updates only goals that got a row. Because of the hasSetup
 * guard, Start and OnShow can both call Setup in either order.
 */
using System;
using UnityEngine;
using PathologicalGames;

public class GoalList : NorvitiaPanel
{
	
	/// <summary>
	/// Rows are placed downward from y 0, so the third row sits at -120.
	/// </summary>
	public const float ITEM_HEIGHT = 60.0f;

	public static Color ITEM_UNSELECTED_1 = new Color(1, 1, 1, 0.05f);
	public static Color ITEM_UNSELECTED_2 = new Color(1, 1, 1, 0.0f);

	public const float LIST_OFFSET = 6.0f;

	public tk2dSlicedSprite SpriteBackground;
	
	public tk2dUIScrollbar Scrollbar;
	public Transform PrefabGoalItem;
	public Transform TransformListParent;
	public tk2dUIScrollableArea ScrollableArea;
	public BoxCollider ColliderScrollableArea;
	
	/// <summary>
	/// Set at the end of Setup. Once it is true, later Setup calls return at once, so the goal
	/// filter is applied only on the first run.
	/// </summary>
	public bool hasSetup = false;
    public GameObject GoButtonLeaderBoards;
    public tk2dTextMesh LabelStars;

	public override Transform GetPanelTransform() {
		return SceneMain.Instance.TransformPanelRightGoals;
	}
	
	public override NorvitiaPanel.PANEL_TYPE GetPanelType() {
		return NorvitiaPanel.PANEL_TYPE.MAIN;
	}
	
	public override bool HasAds() {
		return false;
	}

    void Start()
	{
		Setup();
	}
	
	void Setup()
	{
		if( hasSetup ) return;
		
		SpawnPool gameObjectPool = PoolManager.Pools["PoolMain"];
		
		float height = 0;
		int c = 0;
		for( int cg = 0; cg < Globals.goalManager.ListGoals.Count; cg++ ) {
			Goal goal = Globals.goalManager.ListGoals[cg];
			// A GoalAppearValue of -1 lists the goal whatever its progress.
			if (goal.GoalAppearValue == -1 || goal.GetGoalProgress() >= goal.GoalAppearValue)
			{ // only show if we reached a certain value at which point it appears that the goal is about to get complete
				Transform itemTransform = gameObjectPool.Spawn(PrefabGoalItem);
				itemTransform.parent = TransformListParent;
				// c counts only spawned rows, so names stay consecutive (Item-000, Item-001) even
				// when goals are skipped.
				itemTransform.name = "Item-" + Convert.ToString(c).PadLeft(3, '0');
				itemTransform.localPosition = new Vector3(0, height, 0);
				
				GoalItem goalItem = itemTransform.GetComponent<GoalItem>();
				// OnShow finds each row through this link and skips goals that have none.
				goal.GoalItem = goalItem;
				goalItem.SpriteBackground.color = ITEM_UNSELECTED_1;
				goalItem.SpriteBackground.gameObject.SetActive(true);
				// description
				goalItem.LabelGoalDescription.text = goal.Description;
				// maxChars is set to the exact text length before Commit, so the mesh has room for
				// the whole string.
				goalItem.LabelGoalDescription.maxChars = goalItem.LabelGoalDescription.text.Length;
				goalItem.LabelGoalDescription.Commit();
				// star reward
				goalItem.LabelGoalReward.text = Globals.textManager.GetText("reward", " ")+goal.StarReward.ToString();
				goalItem.LabelGoalReward.maxChars = goalItem.LabelGoalReward.text.Length;
				goalItem.LabelGoalReward.Commit();

				height = height - ITEM_HEIGHT;
				c++;

			}
		}

		// One row height per spawned row plus 57. For example, 10 rows give 657, and 0 rows still
		// give 57, so the division below never divides by zero.
		ScrollableArea.ContentLength = ITEM_HEIGHT * c + 57;
		ScrollableArea.VisibleAreaLength = SceneMain.Instance.tk2dCameraGame.ScreenExtents.height - LIST_OFFSET;
		Scrollbar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 25.0f / ScrollableArea.ContentLength;

		hasSetup = true;
	}
	
	public override void OnShow()
	{
        tk2dUIScrollableArea.ActiveSwipeList = null;
        Setup();
			for( int cg = 0; cg < Globals.goalManager.ListGoals.Count; cg++ ) {
				Goal goal = Globals.goalManager.ListGoals[cg];
				if (goal.GoalItem != null)
				{
					goal.GoalItem.SpriteObtained.gameObject.SetActive( goal.Obtained );
					// Setup filled this label from Description, and it is replaced here by
					// GetDescription on every show.
					goal.GoalItem.LabelGoalDescription.text = goal.GetDescription();
					goal.GoalItem.LabelGoalDescription.maxChars = goal.GoalItem.LabelGoalDescription.text.Length;
					goal.GoalItem.LabelGoalDescription.Commit();

					if (goal.ShowProgress == false)
					{
						goal.GoalItem.LabelGoalProgress.text = "";
					}
					else
					{
						// The text is the localized prefix followed by current / target, such as 3
						// / 10. When ShowProgress is false the label is emptied but still
						// committed.
						goal.GoalItem.LabelGoalProgress.text = Globals.textManager.GetText("progress", " ") + goal.GetGoalProgress().ToString() + " / " + goal.GoalValue.ToString();
					}

					goal.GoalItem.LabelGoalProgress.maxChars = goal.GoalItem.LabelGoalProgress.text.Length;
					goal.GoalItem.LabelGoalProgress.Commit();
				}
			}
			LabelStars.text = Globals.options.StarsCount.ToString();
			LabelStars.maxChars = LabelStars.text.Length;
			LabelStars.Commit();

		// The leaderboards button is visible only when HasGameCenter returns true.
		GoButtonLeaderBoards.SetActive(KxGameSocial.Instance.HasGameCenter());
	}

	public void ButtonLeaderboards()
	{
	}
}
