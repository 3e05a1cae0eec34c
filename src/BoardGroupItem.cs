/*
 * Turns taps on a board-group row into a selection in the board list while ignoring drags. A press
 * records the pointer position and time. The library's click, or a release within half a second
 * that no click has yet handled, runs the same check, and only a pointer movement under the scaled
 * MOVE_LENGTH on both axes selects the group.
 */
using UnityEngine;

public class BoardGroupItem :NorvitiaMonoBehaviour{

	/// <summary>
	/// Drag threshold in camera units; OnClick scales it to pixels.
	/// </summary>
	public const float MOVE_LENGTH = 10f;

	public tk2dSlicedSprite SpriteBackground;
	public tk2dTextMesh LabelDescription;
	public tk2dTextMesh LabelProgress;
	public tk2dUIItem uiItem;

	/// <summary>
	/// First and last board numbers in this row; AdjustNumber is subtracted from both for the
	/// label.
	/// </summary>
	[HideInInspector]
	public int FromBoard = -1;
	[HideInInspector]
	public int ToBoard = -1;
	[HideInInspector]
	public int AdjustNumber = -1;

	private Vector3 downPosition = Vector3.zero;
	private float downTime = 0f;
	private bool didClickThisFrame = false;

	private void OnEnable() {
		uiItem.OnDownUIItem += new System.Action<tk2dUIItem>( OnDown );
		uiItem.OnReleaseUIItem += new System.Action<tk2dUIItem>( OnRelease );
		uiItem.OnClickUIItem += new System.Action<tk2dUIItem>( OnClick );
	}

	private void OnDisable() {
		uiItem.OnDownUIItem -= new System.Action<tk2dUIItem>( OnDown );
		uiItem.OnReleaseUIItem -= new System.Action<tk2dUIItem>( OnRelease );
		uiItem.OnClickUIItem -= new System.Action<tk2dUIItem>( OnClick );
	}

	private void OnDown( tk2dUIItem theUIItem ) {
		// Cleared on each press so the release fallback can tell whether a click has already been
		// handled since then.
		didClickThisFrame = false;
		downPosition = Globals.GetMousePosition( 0f );
		downTime = Time.time;
	}

	private void OnRelease( tk2dUIItem theUIItem ) {
		if( !didClickThisFrame && Time.time - downTime < 0.5f ) {
			OnClick( theUIItem );
		}
	}

	private void OnClick( tk2dUIItem theUIItem ) {
		Vector3 moveVector = Globals.GetMousePosition( 0f ) - downPosition;
		// Pixels per camera unit; for example, a 1080-pixel camera showing 540 units gives 2, so
		// movement must stay under 20 pixels.
		float sf = SceneMain.Instance.CameraGame.pixelHeight / SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;
		if( Mathf.Abs( moveVector.x ) < ( MOVE_LENGTH * sf ) && Mathf.Abs( moveVector.y ) < ( MOVE_LENGTH * sf ) ) {
			SceneMain.Instance.TheBoardList.SelectedGroup( this );
		}
		didClickThisFrame = true;
	}
}
