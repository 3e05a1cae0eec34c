/*
 * Holds one queued message box request: its type, message and button texts, preset input text, and
 * the callback that gets the chosen result.
 */
using UnityEngine;


	public class MessageBoxItem {
	
	public System.Action<MessageBoxBehaviour.MSGBOX_RESULT> onComplete;
	public MessageBoxBehaviour.MSGBOX_TYPE msgBoxType = MessageBoxBehaviour.MSGBOX_TYPE.OK;
	public string message = "";
	public string buttonOkConfirm = "";
	public string buttonCancel = "";
	public string textInput = "";
	
}
