/*
 * Shows modal message boxes one at a time from a first-in, first-out queue. Show enqueues a
 * MessageBoxItem and, if nothing is on screen, calls ProcessNextItem. ProcessNextItem takes the
 * head item, fills the labels and enables the button groups for its type, fades in a black
 * backdrop and scales the window in. The button handlers pass a result to the item's callback and
 * move on to the next queued item; an empty queue hides the panel. Update maps Enter, Escape and
 * paste keys for keyboard use, and KEY and TEXT boxes run a looping cursor-blink tween.
 */
using UnityEngine;
using System.Collections.Generic;
using KxTween;


	public class MessageBoxBehaviour : MonoBehaviour{
	
	public GameObject GoButtonConfirm;
	public GameObject GoButtonCancel;
	public GameObject GoButtonOK;
	public GameObject GoRate;
	public GameObject GoTextInput;
	
	public Keytk2dUITextInput TextInput;
	
	public tk2dTextMesh LabelButtonConfirm;
	public tk2dTextMesh LabelButtonCancel;
	public tk2dTextMesh LabelButtonOK;
	public tk2dTextMesh LabelMessage;
	public tk2dTextMesh LabelMessageRate;
	public tk2dTextMesh LabelTextCursor;
	
	public tk2dSlicedSprite SpriteBlackBackground;
	
	public Transform TransformWindow;
	
	public enum MSGBOX_TYPE{
		OK = 1,
		YES_NO = 2,
		RATE = 3,
		KEY = 4,
		TEXT = 5
	}
	
	public enum MSGBOX_RESULT{
		CONFIRM = 1,
		CANCEL = 2
	}
	
	public const float RATE_WAIT_TIME = 5f;
	
	
	/// <summary>
	/// IsActive is set before queuing; if a box is already showing, the new one waits until the
	/// current one is answered.
	/// </summary>
	public void Show( MSGBOX_TYPE theType, string message, string buttonOKConfirm, string buttonCancel = "", string textInput = "", System.Action<MSGBOX_RESULT> doOnComplete = null){
		IsActive = true;
		
		MessageBoxItem item = new MessageBoxItem();
		item.msgBoxType = theType;
		item.onComplete = doOnComplete;
		item.buttonCancel = buttonCancel;
		item.buttonOkConfirm = buttonOKConfirm;
		item.message = message;
		item.textInput = textInput;
		ListItems.Add(item);
		
		if (CurrentItem == null)
		{
			ProcessNextItem();
		}
		
	}
	
	public List<MessageBoxItem> ListItems = new List<MessageBoxItem>();
	
	
	private void ProcessNextItem(){
		
		// With nothing queued the panel is hidden and CurrentItem becomes null, so the next Show
		// displays immediately.
		if (ListItems == null || (ListItems != null  && ListItems.Count <=0)){
			
			Hide();
			return;
		}
		
		// Items are shown oldest first; taking the item off here leaves ListItems holding only the
		// waiting items.
		CurrentItem = ListItems[0];
		ListItems.RemoveAt(0);
		
		if (CurrentItem == null) {
			
			return;
		}
		
		LabelMessage.text = CurrentItem.message;
		// Each label's maxChars is sized to its string's length so the whole text fits.
		LabelMessage.maxChars = CurrentItem.message.Length;
		LabelMessage.Commit();
		
		switch (CurrentItem.msgBoxType){	
			
			case MSGBOX_TYPE.OK:
			LabelButtonOK.text = CurrentItem.buttonOkConfirm;
			LabelButtonOK.maxChars = CurrentItem.buttonOkConfirm.Length;
			LabelButtonOK.Commit();
			LabelMessage.gameObject.SetActive(true);
			GoRate.SetActive(false);
			GoButtonConfirm.SetActive(false);
			GoButtonCancel.SetActive(false);
			GoButtonOK.SetActive(true);
			GoTextInput.SetActive(false);
			
			break;
			
			case MSGBOX_TYPE.YES_NO:
			LabelButtonConfirm.text = CurrentItem.buttonOkConfirm;
			LabelButtonConfirm.maxChars = CurrentItem.buttonOkConfirm.Length;
			LabelButtonConfirm.Commit();
			LabelButtonCancel.text = CurrentItem.buttonCancel;
			LabelButtonCancel.maxChars = CurrentItem.buttonCancel.Length;
			LabelButtonCancel.Commit();

			LabelMessage.gameObject.SetActive(true);
			GoRate.SetActive(false);
			GoButtonConfirm.SetActive(true);
			GoButtonCancel.SetActive(true);
			GoButtonOK.SetActive(false);
			GoTextInput.SetActive(false);
			break;
			
			case MSGBOX_TYPE.RATE:
			
			// The rating text uses its own label; OnlineOptions.showrating picks which text key is
			// read, and each "#" in that text becomes 50.
			LabelMessageRate.text = Globals.textManager.GetText(OnlineOptions.showrating == 2 ? "rate message v2" : "rate message", "").Replace( "#", (50).ToString());
			
			LabelMessageRate.maxChars = LabelMessageRate.text.Length;
			LabelMessageRate.Commit();
			
			LabelMessage.gameObject.SetActive(false);
			GoRate.SetActive(true);
			GoButtonConfirm.SetActive(false);
			GoButtonCancel.SetActive(false);
			GoButtonOK.SetActive(false);
			GoTextInput.SetActive(false);
			
			break;
			
			case MSGBOX_TYPE.KEY:
			
			LabelButtonConfirm.text = CurrentItem.buttonOkConfirm;
			LabelButtonConfirm.maxChars = CurrentItem.buttonOkConfirm.Length;
			LabelButtonConfirm.Commit();
			
			LabelButtonCancel.text = CurrentItem.buttonCancel;
			LabelButtonCancel.maxChars = CurrentItem.buttonCancel.Length;
			LabelButtonCancel.Commit();
			
			TextInput.isKey = true;
			TextInput.isName = false;
			TextInput.Text = CurrentItem.textInput;
			
			LabelMessage.gameObject.SetActive(true);
			GoRate.SetActive(false);
			GoButtonConfirm.SetActive(true);
			GoButtonCancel.SetActive(true);
			GoButtonOK.SetActive(false);
			GoTextInput.SetActive(true);

			TextInput.isSelected = false;
			TextInput.SetFocus();
			// Focus is set now and again 0.5 seconds later through InvokeSetTextFocus.
			Invoke("InvokeSetTextFocus", 0.5f);
			
			// The previous blink sequence is destroyed first so that its tween stops and two
			// blinkers never drive the same cursor.
			if (TweenTextCursor !=null ){
				TweenTextCursor.Destroy();
			}
			
			// Two near-instant colour steps, each delayed 0.5 s, turn the cursor yellow and then
			// invisible; OnCompleteTweenCursor replays the sequence, giving a blink cycle of about
			// 0.5+0.01+0.5+0.01 = 1.02 s.
			TweenTextCursor = new KxTweenSequence(LabelTextCursor.gameObject, OnCompleteTweenCursor);
			TweenTextCursor.Add(0.01f, KxTweenItem.KXTWEENITEM_TYPE.TEXTCOLOR, Vector3.zero, Color.yellow, 0.5f, Linear.EaseNone);
			TweenTextCursor.Add(0.01f, KxTweenItem.KXTWEENITEM_TYPE.TEXTCOLOR, Vector3.zero, Globals.COLOR_INVISIBLE, 0.5f, Linear.EaseNone);
			TweenTextCursor.Play();
	
			break;
			
			case MSGBOX_TYPE.TEXT:
			LabelButtonConfirm.text = CurrentItem.buttonOkConfirm;
			LabelButtonConfirm.maxChars = CurrentItem.buttonOkConfirm.Length;
			LabelButtonConfirm.Commit();
			
			LabelButtonCancel.text = CurrentItem.buttonCancel;
			LabelButtonCancel.maxChars = CurrentItem.buttonCancel.Length;
			LabelButtonCancel.Commit();
			
			TextInput.isKey = false;
			TextInput.isName = true;
			TextInput.Text = CurrentItem.textInput;
			
			LabelMessage.gameObject.SetActive(true);
			GoRate.SetActive(false);
			GoButtonConfirm.SetActive(true);
			GoButtonCancel.SetActive(true);
			GoButtonOK.SetActive(false);
			GoTextInput.SetActive(true);
			
			TextInput.isSelected = false;
			TextInput.SetFocus();
			Invoke("InvokeSetTextFocus", 0.5f);
			
			
			if (TweenTextCursor !=null ){
				TweenTextCursor.Destroy();
			}
			
			TweenTextCursor = new KxTweenSequence(LabelTextCursor.gameObject, OnCompleteTweenCursor);
			TweenTextCursor.Add(0.01f, KxTweenItem.KXTWEENITEM_TYPE.TEXTCOLOR, Vector3.zero, Color.yellow, 0.5f, Linear.EaseNone);
			TweenTextCursor.Add(0.01f, KxTweenItem.KXTWEENITEM_TYPE.TEXTCOLOR, Vector3.zero, Globals.COLOR_INVISIBLE, 0.5f, Linear.EaseNone);
			TweenTextCursor.Play();
			
			break;
		}
		
		
		
		// Every box shown resets the window to y 0 and scale zero, then tweens its scale to one
		// over 0.3 s.
		float theY = 0;
		TransformWindow.SetY( theY);
		FadeInBlack();
		
		TransformWindow.localScale = Vector3.zero;
		KxTween.TweenSXYZ.Add(TransformWindow.gameObject, 0.3f, Vector3.one);
		
		// The panel moves to the origin, keeping its Z, and is activated; Hide moves it to
		// POSITION_COMPLETELY_HIDDEN.
		SceneMain.Instance.TransformPanelMessageBox.SetWithCurrentZ(Vector3.zero);
		SceneMain.Instance.TransformPanelMessageBox.gameObject.SetActive(true);
	}
	

	public MessageBoxItem CurrentItem;
	

	/// <summary>
	/// Also clears the queue, so any boxes still waiting are dropped, as happens when ButtonRateYes
	/// calls it.
	/// </summary>
	void Hide(){

		CurrentItem = null;
		ListItems.Clear();
		SceneMain.Instance.TransformPanelMessageBox.gameObject.SetActive(false);
		SceneMain.Instance.TransformPanelMessageBox.SetWithCurrentZ(SceneMain.POSITION_COMPLETELY_HIDDEN);
		
		IsActive = false;
		
	}
	
	public bool IsActive = false;
	
	public void InvokeSetTextFocus(){
		
		TextInput.isSelected = false;
		TextInput.SetFocus();
		
	}
	
	/// <summary>
	/// A callback can set this during ButtonConfirm or ButtonCancel to keep the current box open;
	/// it is reset after each press, so it applies to one press only.
	/// </summary>
	public bool CancelClose = false;
	
	public KxTweenSequence TweenTextCursor;
	
	/// <summary>
	/// Complete has already reset the sequence's index, so the replay starts again with the yellow
	/// step.
	/// </summary>
	public void OnCompleteTweenCursor(){
		
		TweenTextCursor.Play();
		
	}
	
	/// <summary>
	/// The backdrop starts fully transparent each time and tweens to black at alpha 0.5 over 0.3 s.
	/// </summary>
	public void FadeInBlack(){
		
		SpriteBlackBackground.color = new Color(0f,0f,0f,0f);
		SpriteBlackBackground.gameObject.SetActive(true);
		
		KxTween.TweenTKSpriteCA.Add(SpriteBlackBackground.gameObject, 0.3f, new Color(0f,0f,0f,0.5f));
		
	}
	
	public void FadeOutBlack(){
		
		// The backdrop is deactivated only after the fade ends, in TweenFadeOutBlackCompleted.
		KxTween.TweenTKSpriteCA.Add(SpriteBlackBackground.gameObject, 0.3f, new Color(0f,0f,0f,0f))
		 .Then(TweenFadeOutBlackCompleted);
		
	}
	
	public void TweenFadeOutBlackCompleted(){
		
		SpriteBlackBackground.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Back means confirm for OK, cancel for YES_NO and "maybe" for RATE; KEY and TEXT boxes ignore
	/// it, since Update handles their Escape.
	/// </summary>
	public void ButtonBack(){
		
		if (CurrentItem == null){
			return;
		}

		switch (CurrentItem.msgBoxType){	

			case MSGBOX_TYPE.OK:
			
			ButtonConfirm();
			break;
			
			case MSGBOX_TYPE.YES_NO:
			
			ButtonCancel();
			
			break;
			
			case MSGBOX_TYPE.RATE:
			
			ButtonRateMaybe();
			
			break;
		}
	}
	
	/// <summary>
	/// The callback runs before the queue advances, so any Show it calls queues behind the boxes
	/// already waiting, because CurrentItem is still set.
	/// </summary>
	void ButtonConfirm(){
		
		if (CurrentItem != null) {
			if (CurrentItem.onComplete != null) {
				
				CurrentItem.onComplete(MSGBOX_RESULT.CONFIRM);
				
			}
		}
		
		if (!CancelClose) {
			ProcessNextItem();
		}
		CancelClose = false;
	}
	
	
	void ButtonCancel(){

		if (CurrentItem != null) {
			if (CurrentItem.onComplete != null) {
				
				CurrentItem.onComplete(MSGBOX_RESULT.CANCEL);
				
			}
		}

		if (!CancelClose) {
			ProcessNextItem();
		}
		CancelClose = false;
	}
	
	/// <summary>
	/// Turns off future rating prompts, resets the ask count and saves.
	/// </summary>
	void ButtonRateNo(){
		
		
		Globals.options.RateShow = false;
        Globals.options.RateAskCount = 0;
        Globals.saveManager.Save(true, true);

		ProcessNextItem();
	}
	
	/// <summary>
	/// Only resets the ask count before saving, leaving RateShow on so the prompt can come back.
	/// </summary>
	void ButtonRateMaybe(){
		
		Globals.options.RateAskCount=0;
        Globals.saveManager.Save(true, true);
		
		ProcessNextItem();
	}
	
	/// <summary>
	/// Records the rating, saves, opens the review URL and hides the box, dropping any queued
	/// boxes; one second later InvokeRated may show a thank-you box.
	/// </summary>
	void ButtonRateYes(){
		
		
		Globals.options.RateShow = false;
		Globals.options.RateAskCount=0;
		Globals.options.DidRate = true;

		SceneMain.Instance.TheBoardGroupList.ForceSetup();
		
		Globals.saveManager.Save(true, true);
       
        PlayerPrefs.Save();
		
		Application.OpenURL(NorvitiaNetwork.Instance.GetUrlRateReview());
		
		Hide();
		
		Invoke("InvokeRated",1f);
	}
	
	void InvokeRated(){
		
		if (OnlineOptions.showrating==1){
			// Each "#" becomes a range from rateBoardNum+1 to rateBoardNum+50; for example,
			// rateBoardNum 10 gives "11-60".
			Show(MSGBOX_TYPE.OK, Globals.textManager.GetText("rate successfull", "").Replace( "#", (SceneMain.Instance.TheBoardGroupList.rateBoardNum+1).ToString()+"-"+(SceneMain.Instance.TheBoardGroupList.rateBoardNum+50).ToString() ),
				Globals.textManager.GetText("ok", ""), "", "", null);
		} 
		
		
	}
	
	
	void Update() {
		
		if (CurrentItem!=null){
			
			
			// In input boxes, Enter confirms, Escape cancels and Ctrl or Cmd with V appends
			// clipboard text to the end of the current input.
			if (CurrentItem.msgBoxType==MSGBOX_TYPE.KEY || CurrentItem.msgBoxType==MSGBOX_TYPE.TEXT){

				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)){
					
					ButtonConfirm();
				}
				else if (Input.GetKeyUp(KeyCode.Escape)){
					
					ButtonCancel();
				}
				else if ( (Input.GetKey(KeyCode.RightControl) ||Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightCommand)|| Input.GetKey(KeyCode.LeftCommand)) && Input.GetKeyDown(KeyCode.V) ){
					
					// TextEditor.Paste loads the system clipboard into the editor's text, which is
					// then appended to the input.
					TextEditor editor = new TextEditor();
					editor.Paste();
					TextInput.Text = TextInput.Text+editor.text;
				}
			
			}
			
			else if (CurrentItem.msgBoxType == MSGBOX_TYPE.OK){
				
				// OK boxes answer to Enter only; YES_NO and RATE boxes need their buttons or
				// ButtonBack.
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)){
					
					ButtonConfirm();
				}
			
			}

		}
	}
	
	
}
