using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queues pop-up notices and plays them one at a time; the head of ListQueuedMessages is the one on
/// screen until its tween sequence completes.
/// </summary>
public class PopupMessageBehaviour : NorvitiaMonoBehaviour
{
	public tk2dTextMesh LabelMessage;
	public tk2dBaseSprite SpriteIcon;
	public Transform TransformIcon;
	public bool rotateIcon = false;
	public KxTweenSequence tweenSequence;
	public List<PopupMessageItem> ListQueuedMessages = new List<PopupMessageItem>();
	/// <summary>
	/// Guards against starting more than one early-complete coroutine for the same wait step;
	/// cleared when the sequence finishes.
	/// </summary>
	bool didResetWaitNextMessage = false;

	/// <summary>
	/// On pause, a message held until the next one is released so it does not stay stuck on screen.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if(paused)
			CheckWaitNextMessage();
	}

	public void Show(string message, string spriteIcon, bool rotateIcon, bool waitUntilNextMessage = false, Goal goal = null)
	{
		// Show panel
		SceneMain.Instance.TransformPanelPopupMessage.gameObject.SetActive(true);

		// Only queues the message; Update picks it up on a later frame when no sequence is
		// running.
		ListQueuedMessages.Add(new PopupMessageItem(message, spriteIcon, rotateIcon, waitUntilNextMessage, goal));
	}

	IEnumerator ThreadCompleteTween()
	{
		yield return new WaitForSeconds(0.5f);

		tweenSequence.TweenComplete();
	}

	void Update()
	{
		if(ListQueuedMessages.Count > 0)
		{
			// If sequence not created, then create it
			if(tweenSequence == null)
			{
				PopupMessageItem thePopupMessage = ListQueuedMessages[0];

				// Update message
				LabelMessage.text = thePopupMessage.Message;
				// Sized to the exact message length so a longer text is not cut off by an earlier
				// smaller limit.
				LabelMessage.maxChars = LabelMessage.text.Length;
				LabelMessage.Commit();

				// Update icon
				SpriteIcon.SetSprite(thePopupMessage.Icon);
				// Resets the icon angle so a spin left by the previous message does not carry
				// over.
				TransformIcon.localRotation = Quaternion.identity;
				this.rotateIcon = thePopupMessage.RotateIcon;

				// Cache positions
				Vector3 TargetPositionGame = new Vector3(0, 0, SceneMain.Instance.TransformPanelPopupMessage.localPosition.z); // Where we move
				// Where we start (and it's possible it gets changed in the middle of the tween sequence!
				Vector3 positionStartTween = SceneMain.POSITION_TOP_SMALL_PANEL_HIDE;
				positionStartTween.z = SceneMain.Instance.TransformPanelPopupMessage.localPosition.z; // Fix z
				// Starts the panel hidden above the screen before tweening it in.
				trans.SetWithCurrentZ(SceneMain.POSITION_TOP_SMALL_PANEL_HIDE);

				tweenSequence = new KxTweenSequence(SceneMain.Instance.TransformPanelPopupMessage.gameObject, OnCompleteTweenSequence);

				// Tween in
				tweenSequence.Add(1.0f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(0, 0, SceneMain.Instance.TransformPanelPopupMessage.localPosition.z), Color.white, 0, KxTween.Sine.EaseOut);

				// Wait for X or until next message
				if(ListQueuedMessages[0].WaitUntilNextMessage)
				{
					// A zero-length WAIT step holds the panel until CheckWaitNextMessage completes
					// it, which happens only once another message is queued or the app pauses.
					tweenSequence.Add(0.0f, KxTweenItem.KXTWEENITEM_TYPE.WAIT, Vector3.zero, Color.white, 0, KxTween.Linear.EaseNone);
				}
				else
				{
					// Wait
					tweenSequence.Add(0.1f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, TargetPositionGame, Color.white, 2.9f, KxTween.Linear.EaseNone);
				}	
				
				// Tween out
				tweenSequence.Add(1.0f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, positionStartTween, Color.white, 0, KxTween.Sine.EaseOut);

				tweenSequence.Play();

				// Stars are awarded when the message starts showing, not when it finishes.
				if(ListQueuedMessages[0].TheGoal != null)
				{ 
					SceneMain.Instance.TheStarsBehaviour.AddStars(ListQueuedMessages[0].TheGoal.StarReward);
				}
			}
			else
			{
				// Check if we are waiting next message
				if(ListQueuedMessages.Count > 1)
				{
					// A second queued message means the current one may stop waiting.
					CheckWaitNextMessage();
				}
			}

			// Rotate
			if(rotateIcon == true && TransformIcon != null)
			{
				// One full turn per second, clockwise.
				TransformIcon.Rotate(-Vector3.forward * 360.0f * Time.deltaTime);
			}
		}
	}

	// If the current tween is waiting for the next message, then complete that tween (move on).
	void CheckWaitNextMessage()
	{
		if( didResetWaitNextMessage == true ) return;

		if(tweenSequence != null && tweenSequence.currentKxTweenItem != null && tweenSequence.currentKxTweenItem.tweenItemType == KxTweenItem.KXTWEENITEM_TYPE.WAIT)
		{
			didResetWaitNextMessage = true;
			// The half-second delay lets a held message stay visible briefly before it is pushed
			// out.
			StartCoroutine(ThreadCompleteTween());
		}
	}

	// We are done with 1 message. Start the next if there is one.
	void OnCompleteTweenSequence()
	{
		// Remove
		ListQueuedMessages.RemoveAt(0);
		// Clearing the sequence lets Update start the next queued message on the following frame.
		tweenSequence = null;
		didResetWaitNextMessage = false;

		// Hide the panel if no more messages
		if(ListQueuedMessages.Count == 0)
		{
			// Score is reported only once the whole queue has drained.
			SceneMain.Instance.TransformPanelPopupMessage.gameObject.SetActive(false);
			
			KxGameSocial.Instance.ReportScore();
		}
	}


}
	
public class PopupMessageItem
{
	public string Message;
	public string Icon;
	public bool RotateIcon;
	public bool WaitUntilNextMessage;
	public Goal TheGoal;

	public PopupMessageItem(string theMessage, string theIcon, bool theRotateIcon, bool theWaitUntilNextMessage, Goal theGoal)
	{
		Message = theMessage;
		Icon = theIcon;
		RotateIcon = theRotateIcon;
		WaitUntilNextMessage = theWaitUntilNextMessage;
		TheGoal = theGoal;
	}
}
