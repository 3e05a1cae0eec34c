/*
 * Turns taps on a single board row into an action while ignoring drags. A press records pointer
 * position and time. The library's click, or a release within half a second that no click has yet
 * handled, runs the same movement check. A tap that stays under the scaled MOVE_LENGTH opens the
 * daily screen for daily or empty items and selects the board in the board list otherwise.
 */
using UnityEngine;

public class BoardItem : NorvitiaMonoBehaviour{

	public tk2dSlicedSprite SpriteBackground;
	public tk2dTextMesh TextBoardNumber;
	public tk2dTextMesh TextBestTime;
	public tk2dBaseSprite SpriteBoard;
	public tk2dBaseSprite SpriteStar;
	public tk2dBaseSprite SpriteClock;
	public tk2dUIItem uiItem;
	public GuiAnchor guiAnchorBoardNumber;

	[HideInInspector]
	public BoardData BoardData;
	public const float MOVE_LENGTH = 10f;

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
		// Cleared on press so OnRelease can stand in for a click only once per press.
		didClickThisFrame = false;
		downPosition = Globals.GetMousePosition( 0f );
		downTime = Time.time;
	}

	private void OnRelease( tk2dUIItem theUIItem ) {
		// A release within 0.5 seconds that no click event has handled is treated as a click.
		if( !didClickThisFrame && Time.time - downTime < 0.5f ) {
			OnClick( theUIItem );
		}
	}

	private void OnClick( tk2dUIItem theUIItem ) {
		Vector3 moveVector = Globals.GetMousePosition( 0f ) - downPosition;
		float sf = SceneMain.Instance.CameraGame.pixelHeight / SceneMain.Instance.tk2dCameraGame.ScreenExtents.height;
		if( Mathf.Abs( moveVector.x ) < ( MOVE_LENGTH * sf ) && Mathf.Abs( moveVector.y ) < ( MOVE_LENGTH * sf ) ) {
			// The daily item can be created with null data; it opens the daily screen as well.
			if( BoardData == null || BoardData.IsDailyExclusive ){
				SceneMain.Instance.TheDailyScreenBehaviour.Activate();
			}else{
				SceneMain.Instance.TheBoardList.SelectedBoard( BoardData, true, false, false );
			}
		}
		// Marks the press as handled so a following release does not repeat the action.
		didClickThisFrame = true;
	}
}
