/*
 * Drives the in-game account panel. It lets a player register with an email and a generated
 * password, log in, recover a password, unlink the account from this device or delete it. It also
 * keeps the local game save in step with a copy held by a web API. Button handlers validate input
 * and call the Server* methods, which all go through SendRequest; that posts a form and starts the
 * WaitForResponse coroutine, which hands a successful reply to ReceivedResponseCorrect for parsing
 * and routing to a ProcessResponse* handler chosen by the request type the server echoes back.
 * Account state (hasAccount, email, id, did2, savenumber) lives both in fields and in NorvitiaSave
 * keys prefixed "krxacc.", and the handlers update both together. Save syncing first asks for the
 * server's save number and downloads the full save only when it is newer, with time throttles on
 * both the get and set paths.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using UnityEngine;

/*
 * This class handles calling our API to access Norvitia Account functionality.
 */
public class NorvitiaAccountsBehavior : NorvitiaPanel
{
	/// <summary>
	/// Only its name is used: it is encrypted and sent as the AccessKey field of every request.
	/// </summary>
	public GameObject accessObject;
	/// <summary>
	/// Dimming overlay faded in while a request is pending, then faded out and deactivated
	/// afterwards.
	/// </summary>
	public tk2dSlicedSprite spriteBackgroundWaiting;
	/// <summary>
	/// Spinner started by FadeInWaiting and stopped and hidden by FadeOutWaiting.
	/// </summary>
	public ProgressButton progress;

	// Register
	public tk2dUITextInput inputRegisterEmail;
	public GameObject contentRegister;

	// Login
	public GameObject contentLogin;
	/// <summary>
	/// Shown once an account is linked; ShowManageScreen fills its email label and turns on the
	/// refresh and force-save buttons.
	/// </summary>
	public GameObject contentManage;
	/// <summary>
	/// Hidden when the user switches from the register screen to the login screen.
	/// </summary>
	public GameObject goTextAlreadyHaveAccount;
	public tk2dUITextInput inputRetrievePwdEmail;
	public tk2dUITextInput inputLoginEmail;
	/// <summary>
	/// Its text has spaces stripped and must then be at least five characters long before a login
	/// is sent.
	/// </summary>
	public tk2dUITextInput inputLoginPassword;

	// Manage
	public tk2dTextMesh textAccountEmail;

	// Confirm choice
	public tk2dTextMesh textConfirmYes;
	/// <summary>
	/// These three labels are rewritten for each question by ShowConfirmChoice.
	/// </summary>
	public tk2dTextMesh textConfirmNo;
	public tk2dTextMesh textConfirmQuestion;

	public GameObject subcontentRetrievePwd;
	public GameObject subcontentConfirmChoice;
	public GameObject subcontentDeleteAccount;
	/// <summary>
	/// ProcessResponseSavenumber checks this so that screens are swapped only while the panel's
	/// main window is open.
	/// </summary>
	public GameObject contentMainWindow;

	/// <summary>
	/// Persisted under "krxacc.id" and sent as the Pid form field; -1 while no account is linked.
	/// </summary>
	public int id;
	/// <summary>
	/// Persisted under "krxacc.did2" and sent as the Did2 form field, using -1 the same way as id.
	/// </summary>
	public int did2;

	/// <summary>
	/// ServerSetSave sends nothing unless more than 60 seconds have passed since the last
	/// successful SetSave response.
	/// </summary>
	private readonly TimeSpan MinWaitBetweenSetSaveCalls = new TimeSpan(0, 0, 60);
	/// <summary>
	/// MinValue means the first upload is never throttled; only a successful SetSave response or
	/// ResetForceSaveTime moves it.
	/// </summary>
	private DateTime timeLastSentSetSaveCall = DateTime.MinValue;

	/// <summary>
	/// ServerGetSave sends nothing unless more than 5 seconds have passed since the last recorded
	/// get.
	/// </summary>
	private readonly TimeSpan MinWaitBetweenGetSaveCalls = new TimeSpan(0, 0, 5);
	/// <summary>
	/// Set when a save-number check finds nothing newer or a GetSave reply carries data, not when
	/// the request is sent, so a failed check does not block a retry.
	/// </summary>
	private DateTime timeLastSentGetSaveCall = DateTime.MinValue;

	/// <summary>
	/// Normalised to trimmed lower case without spaces before a login or registration; SendRequest
	/// falls back to it when no email is passed.
	/// </summary>
	[HideInInspector]
	public string email = "";
	/// <summary>
	/// Filled with a generated password just before registering; SendRequest sends it when no
	/// password is passed.
	/// </summary>
	[HideInInspector]
	public string userPwd = "";
	/// <summary>
	/// The server save number this device last matched: -1 until loaded from NorvitiaSave, and 0
	/// right after a login or device match so that any server save counts as newer.
	/// </summary>
	private int savenumber = -1;

	/// <summary>
	/// Filled in Start; every request is posted to it.
	/// </summary>
	private string RequestURL = "";
	/// <summary>
	/// Holds the newest request; WaitForResponse disposes its own reference to the request and
	/// leaves this field alone.
	/// </summary>
	private UnityWebRequest www;
	/// <summary>
	/// Advertising ID read once in Start and used for device checks, login and registration.
	/// </summary>
	private string deviceID;

	public GameObject goRefreshButton;
	public GameObject goForceSaveButton;
	/// <summary>
	/// Popup that the two Popup* methods slide from x=750 in to 0 and then out to -750.
	/// </summary>
	public Transform transUpdatePopup;
	public tk2dTextMesh textUpdatePopup;
	/// <summary>
	/// Set by ButtonRefresh and cleared when the popup tween ends or when a throttled ServerGetSave
	/// bails out, so a second press in between only logs.
	/// </summary>
	private bool isInRefreshCall = false;

	// Callback for when we plan to fetch the games current progress.
	public System.Action CallbackBeforeGameplayHasBeenFetched;
	// The action is a bool that is True if we successfully fetched the game progress.
	public System.Action<bool> CallbackGameplayHasBeenFetched;

	/// <summary>
	/// Runs when the user dismisses the server-error message; OnShow sets it, and any HTTP reply
	/// that arrives without an error clears it.
	/// </summary>
	public System.Action CallbackOnServerError;

	/// <summary>
	/// Panel hooks for the NorvitiaPanel base: the transform that holds this panel, that it is a
	/// main panel, and that it shows no ads.
	/// </summary>
	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightNorvitiaAccounts;
	}

	public override PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}

	public override bool HasAds()
	{
		return false;
	}

	/// <summary>
	/// Type of the newest request; WaitForResponse receives its own copy, so overlapping requests
	/// each keep theirs.
	/// </summary>
	private NorvitiaCommon.RequestType lastRequestSent = NorvitiaCommon.RequestType.None;
	/// <summary>
	/// One-shot flag for the next request: after posting, SendRequest passes a copy to
	/// WaitForResponse and resets this field to None.
	/// </summary>
	private NextAction nextAction;
	/// <summary>
	/// Mirrors "krxacc.hasAccount"; ServerGetSave, ServerSetSave, ServerDeleteAccount,
	/// ServerResetProgress and ServerRemoveDevice send nothing while it is false.
	/// </summary>
	public bool hasAccount { get; private set; }
    /// <summary>
    /// Set each time a request is posted; WaitForResponse measures its timeout from the copy it was
    /// passed.
    /// </summary>
    public DateTime timeLastRequestSent { get; private set; }

    /// <summary>
    /// IgnoreHttpErrors suppresses the server-error message box for a single request whose transfer
    /// fails.
    /// </summary>
    private enum NextAction
    {
		None,
		IgnoreHttpErrors
    }

	/// <summary>
	/// Registers this instance in Globals so that OnShow, OnHide and other code can reach it.
	/// </summary>
	private void Awake()
	{
		Globals.norvitiaAccountsBehavior = this;
	}

	/// <summary>
	/// Resolves the endpoint, reads the device ID and restores the stored account fields; if an
	/// account is stored, it checks right away for a newer server save.
	/// </summary>
	private void Start()
	{
		RequestURL = Globals.GetHttpsUrl(OnlineOptions.krxaccaddress);
		// Falls back to a built-in endpoint when the configured address fails the validity check.
		if (!Globals.IsValidString(RequestURL, 3))
		{
			RequestURL = Globals.GetHttpsUrl("https://accounts-api.example/api/Accounts");
		}

		deviceID = KxNativeLib.GetAdvertisingID();

		hasAccount = NorvitiaSave.GetBool("krxacc.hasAccount");
		if (hasAccount)
		{
			email = NorvitiaSave.GetString("krxacc.accEmail");
			id = NorvitiaSave.GetInt("krxacc.id");
			did2 = NorvitiaSave.GetInt("krxacc.did2");
			savenumber = NorvitiaSave.GetInt("krxacc.savenumber");
			// Lowercased so it matches the normalised form used when sending.
			email = email.ToLower();

			// Fetch the save from server, to make sure we are up to date.
			ServerGetSave();
		}
	}

	/// <summary>
	/// Picks the screen to show when the panel opens; it does nothing while the account feature is
	/// switched off in OnlineOptions.
	/// </summary>
	public void Init()
	{
		if (OnlineOptions.krxaccenabled == 0)
		{
			return;
		}

		if (!IsInternetAvailable())
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NO INTERNET"), Globals.textManager.GetText("OK"));
			FadeOutWaiting();

			return;
		}

		// Read again from storage because removing or deleting the account since Start may have
		// changed it.
		hasAccount = NorvitiaSave.GetBool("krxacc.hasAccount");

		if (!hasAccount)
		{
			// Check if the device has already registered an account earlier, in case the local save was lost
			bool deletedThisDevice = NorvitiaSave.GetBool("krxacc.deletedThisDevice");
			// Device IDs of three characters or fewer count as unusable, and a device that was
			// unlinked on purpose is not linked again automatically.
			if (!deletedThisDevice && deviceID != null && deviceID.Length > 3)
			{
				FadeInWaiting();

				ServerCheckDeviceIdForAccount(deviceID);
			}
			else
			{
				id = did2 = -1;
				email = "";
				ShowRegisterScreen();
			}
		}
		else
		{
			this.ShowManageScreen();

			// If we have an account, download the save that may be on the server, to make sure our progress is matching all the time.
			CallbackBeforeGameplayHasBeenFetched = PopupRefreshedAfterButtonPress;
			// The refreshed-popup callback is set first, so ServerGetSave shows that popup before
			// sending, unless the 5-second throttle skips the call.
			this.ServerGetSave();
		}
	}

	/// <summary>
	/// Hides every sub-panel and drops the pre-fetch callback, so a later background ServerGetSave
	/// does not show the popup.
	/// </summary>
	public override void OnHide()
	{
		Globals.norvitiaAccountsBehavior.CloseAll();
	}

	/// <summary>
	/// After a server-error message is dismissed, the game menu's ButtonOptions is called; the next
	/// successful reply clears this callback again.
	/// </summary>
	public override void OnShow()
	{
		Globals.norvitiaAccountsBehavior.CallbackOnServerError = delegate { SceneMain.Instance.TheGameMenuBehaviour.ButtonOptions(); };
		Globals.norvitiaAccountsBehavior.Init();
	}

	/// <summary>
	/// Checks only whether the device reports a network, not whether the API answers.
	/// </summary>
	public bool IsInternetAvailable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static bool IsValidEmailAddress(string email)
	{
		if (string.IsNullOrEmpty(email))
		{
			return false;
		}

		// https://www.codeproject.com/articles/22777/c-email-address-validation
		Regex regex = new Regex(@"^((\w+)|(\w+[!#$%&'*+\-,./=?^_`{|}~\w]*[!#$%&'*+\-,/=?^_`{|}~\w]))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,10}|[0-9]{1,3})(\]?)$");

		string normalizedEmail = email.Trim().ToLower().Replace(" ", "");
		// The pattern needs a local part of word characters and punctuation, an @, then either
		// dot-separated domain labels or a bracketed dotted IP prefix, and it must end in 2 to 10
		// letters or 1 to 3 digits.
		return regex.IsMatch(normalizedEmail.Trim());
	}

	/// <summary>
	/// Resets the panel so that nothing is shown; used when the panel hides.
	/// </summary>
	public void CloseAll()
	{
		contentLogin.SetActive(false);
		contentManage.SetActive(false);
		contentRegister.SetActive(false);
		subcontentConfirmChoice.SetActive(false);
		subcontentRetrievePwd.SetActive(false);
		goRefreshButton.SetActive(false);
		goForceSaveButton.SetActive(false);

		this.CallbackBeforeGameplayHasBeenFetched = null;
	}

	/// <summary>
	/// Makes the same screen switch as ShowLogin, and also carries a valid email over to the login
	/// field.
	/// </summary>
	private void ButtonAlreadyHaveAccount()
	{
		// Move the current email to the login fields, if it's valid
		if (IsValidEmailAddress(inputRegisterEmail.Text))
			inputLoginEmail.Text = inputRegisterEmail.Text;

		contentRegister.SetActive(false);
		contentLogin.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(false);
	}

	/// <summary>
	/// Opens the password-recovery sub-panel over the login screen and pre-fills its email from the
	/// login field when that address is valid.
	/// </summary>
	private void ButtonRetrievePwd()
	{
		subcontentRetrievePwd.SetActive(true);
		if (IsValidEmailAddress(inputLoginEmail.Text))
			inputRetrievePwdEmail.Text = inputLoginEmail.Text;
	}

	/// <summary>
	/// Strips spaces before validating, then sends the trimmed lowercase form; an invalid address
	/// only shows a message.
	/// </summary>
	private void ButtonSubmitRetrievePwd()
	{
		string sane = inputRetrievePwdEmail.Text;
		if (sane != null) {
			sane = sane.Replace(" ", "");
		}
		if (IsValidEmailAddress(sane))
		{
			sane = sane.Trim().ToLower().Replace(" ", "");
			ServerRetrievePwd(sane.Trim());
			FadeInWaiting();
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC ENTER VALID EMAIL"), Globals.textManager.GetText("OK"));
		}
	}

	private void ButtonCancelResendPwd()
	{
		subcontentRetrievePwd.SetActive(false);
	}

	/// <summary>
	/// Only opens the sub-panel; the remove and delete buttons inside it ask for confirmation again
	/// before acting.
	/// </summary>
	private void ButtonDeleteAccount()
	{
		subcontentDeleteAccount.SetActive(true);
	}

	/// <summary>
	/// The server reset is sent only after the user confirms in the confirm sub-panel.
	/// </summary>
	private void ButtonResetProgress()
	{
		this.ShowConfirmChoice(Globals.textManager.GetText("ACC CONFIRM RESET SAVE"), Globals.textManager.GetText("ACC RESET YES"), ResetProgress, false);
	}

	/// <summary>
	/// Fills the reusable confirm sub-panel and stores the action its Yes button will run.
	/// </summary>
	private void ShowConfirmChoice(string questions, string yes, Action onConfirm, bool isDeleting)
	{
		textConfirmNo.text = Globals.textManager.GetText("ACC BTN CANCEL");
		textConfirmYes.text = yes;
		textConfirmQuestion.text = questions;
		OnConfirmChoice = onConfirm;

		subcontentConfirmChoice.SetActive(true);
	}

	/// <summary>
	/// Set by ShowConfirmChoice; ButtonConfirmChoiceYes invokes it directly, so the confirm panel
	/// must be opened through ShowConfirmChoice.
	/// </summary>
	Action OnConfirmChoice;

	/// <summary>
	/// Closes the dialog and shows the waiting overlay before running the stored action, which for
	/// a progress reset sends the server call.
	/// </summary>
	private void ButtonConfirmChoiceYes()
	{
		subcontentConfirmChoice.SetActive(false);
		FadeInWaiting();

		OnConfirmChoice.Invoke();
	}

	private void ButtonConfirmChoiceNo()
	{
		subcontentConfirmChoice.SetActive(false);
	}

	/// <summary>
	/// Deletes the account on the server after a second Yes/No confirmation;
	/// ProcessResponseDeleteAccount handles the reply.
	/// </summary>
	private void ButtonDeleteAccount_Delete()
	{		
		SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC CONFIRM DELETE"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), "", (MessageBoxBehaviour.MSGBOX_RESULT res) => {            
            if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
				ServerDeleteAccount();
		});
	}

	/// <summary>
	/// Unlinks the account from this device after a Yes/No confirmation, through
	/// RemoveAccountFromThisDevice.
	/// </summary>
	private void ButtonDeleteAccount_Remove()
	{		
		SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC CONFIRM REMOVE"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), "", (MessageBoxBehaviour.MSGBOX_RESULT res) => {
            if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
                RemoveAccountFromThisDevice();
        });
	}

	private void ButtonDeleteAccount_Cancel()
	{
		subcontentDeleteAccount.SetActive(false);
	}

	/// <summary>
	/// Closes the topmost sub-panel and returns false when it used the press, or true when nothing
	/// here needed closing, so the caller can handle it. The confirm and delete dialogs are checked
	/// before the login screen, and on the login screen the recovery sub-panel closes before going
	/// back to register.
	/// </summary>
	public bool OnBackButtonPressed()
	{
		// Check if any sub-content panel is shown
		if (subcontentConfirmChoice.activeSelf)
		{
			ButtonConfirmChoiceNo();
			return false;
		}
		if (subcontentDeleteAccount.activeSelf)
		{
			ButtonDeleteAccount_Cancel();
			return false;
		}
		if (contentLogin.activeSelf) 
		{
			if (subcontentRetrievePwd.activeSelf)
			{
				subcontentRetrievePwd.SetActive(false);
			}
			else
			{
				contentLogin.SetActive(false);
				ShowRegisterScreen();
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Asks whether this device ID is already linked to an account; ProcessResponseCheckDeviceId
	/// handles the reply.
	/// </summary>
	public void ServerCheckDeviceIdForAccount(string deviceId)
	{
		SendRequest("", NorvitiaCommon.RequestType.CheckDeviceId, null, null, deviceId);
	}

	/// <summary>
	/// This method and ServerResetProgress send nothing while no account is linked.
	/// </summary>
	public void ServerDeleteAccount()
	{
		if (hasAccount)
		{
			SendRequest("", NorvitiaCommon.RequestType.DeleteAccount);
		}
	}

	public void ServerResetProgress()
	{
		if (hasAccount)
		{
			SendRequest("", NorvitiaCommon.RequestType.ResetProgress);
		}
	}

	void ResetProgress()
	{
		ServerResetProgress();
	}

	/// <summary>
	/// Reads the advertising ID again; with a usable ID the server unlinks the device, otherwise
	/// the account is forgotten locally only.
	/// </summary>
	void RemoveAccountFromThisDevice()
	{
		string deviceID = KxNativeLib.GetAdvertisingID();
		if (Globals.IsValidString(deviceID, 4))
		{
			ServerRemoveDevice(deviceID);
		}
		else
		{
			// Local-only removal writes the same keys as a successful RemoveDevice reply,
			// including the flag that stops Init from linking by device ID.
			hasAccount = false;
			NorvitiaSave.SetBool("krxacc.deletedThisDevice", true);
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", "");
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			// The message is shown from a delayed coroutine; dismissing it hides the delete
			// sub-panel and calls the game menu's ButtonClose.
			StartCoroutine(SceneMain.Instance.DelayedCoroutine(() =>
			{
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REMOVED"), Globals.textManager.GetText("OK"), "", "", (MessageBoxBehaviour.MSGBOX_RESULT r) =>
				{
					subcontentDeleteAccount.SetActive(false);
					SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
				});
			}));
		}
	}

	/// <summary>
	/// Shows the overlay and sends the given device ID for unlinking; ProcessResponseRemoveDevice
	/// handles the reply.
	/// </summary>
	void ServerRemoveDevice(string deviceID)
	{
		if (hasAccount)
		{
			FadeInWaiting();
			SendRequest("", NorvitiaCommon.RequestType.RemoveDevice, null, null, deviceID);
		}
	}

	/// <summary>
	/// Opens the help page in the browser only if the user confirms, and logs an analytics event
	/// first.
	/// </summary>
	private void ButtonHelp()
	{
		SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC HELP MSG"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), "", (MessageBoxBehaviour.MSGBOX_RESULT res) =>
		{
			if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
			{
				SceneMain.Instance.AnalyticsLogEvent("Clicked Link", "Norvitia Accounts Help");
				Application.OpenURL("https://www.studio.example/accounts/faq.php");
			}
		});
	}

    /// <summary>
    /// Moves the last upload time five minutes back, so the 60-second check in ServerSetSave passes
    /// on the next call.
    /// </summary>
    public void ResetForceSaveTime()
	{
		timeLastSentSetSaveCall = DateTime.Now.AddMinutes(-5);
	}

    /// <summary>
    /// Clears the upload throttle before asking the save manager to save, then shows the saved
    /// popup.
    /// </summary>
    private void ButtonForceSave()
	{
		if (hasAccount)
		{
			this.ResetForceSaveTime();
			Globals.saveManager.Save(true, true);
			PopupForceSavedAfterButtonPress();
		}
	}

	/// <summary>
	/// Manual refresh: shows the waiting overlay and runs ServerGetSave with the refreshed popup as
	/// its pre-fetch callback.
	/// </summary>
	private void ButtonRefresh()
	{
		if (hasAccount && !isInRefreshCall)
		{
			isInRefreshCall = true;

			FadeInWaiting();
			CallbackBeforeGameplayHasBeenFetched = PopupRefreshedAfterButtonPress;
			ServerGetSave();
		}
		else if (isInRefreshCall)
		{
			Globals.Log("Too fast");
		}
	}

	/// <summary>
	/// Runs before the request goes out, because ServerGetSave invokes it first. It hides the
	/// overlay, slides the popup in over 1.3 seconds and out over 1.2 seconds, and clears
	/// isInRefreshCall only when the tween ends.
	/// </summary>
	private void PopupRefreshedAfterButtonPress()
	{
		FadeOutWaiting();

		textUpdatePopup.text = Globals.textManager.GetText("ACC UPD REFRESHED");
		textUpdatePopup.Commit();
		transUpdatePopup.gameObject.SetActive(true);

		KxTweenSequence sequence = new KxTweenSequence(transUpdatePopup.gameObject, () =>
		{
			// Moves the popup back off to the right, ready for the next slide-in.
			transUpdatePopup.SetX(750);
			transUpdatePopup.gameObject.SetActive(false);
			isInRefreshCall = false;
		});
		sequence.Add(1.3f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(0, transUpdatePopup.localPosition.y, transUpdatePopup.localPosition.z), Color.white, 0, KxTween.Back.EaseOut);
		sequence.Add(1.2f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(-750, transUpdatePopup.localPosition.y, transUpdatePopup.localPosition.z), Color.white, 2.0f, KxTween.Back.EaseIn);
		sequence.Play();
	}

	/// <summary>
	/// Uses the same slide as PopupRefreshedAfterButtonPress with fixed text, and also clears
	/// isInRefreshCall when the tween ends.
	/// </summary>
	private void PopupForceSavedAfterButtonPress()
	{
		textUpdatePopup.text = "Progress saved";
		textUpdatePopup.Commit();
		transUpdatePopup.gameObject.SetActive(true);

		KxTweenSequence sequence = new KxTweenSequence(transUpdatePopup.gameObject, () =>
		{
			transUpdatePopup.SetX(750);
			transUpdatePopup.gameObject.SetActive(false);
			isInRefreshCall = false;
		});
		sequence.Add(1.3f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(0, transUpdatePopup.localPosition.y, transUpdatePopup.localPosition.z), Color.white, 0, KxTween.Back.EaseOut);
		sequence.Add(1.2f, KxTweenItem.KXTWEENITEM_TYPE.POSITION, new Vector3(-750, transUpdatePopup.localPosition.y, transUpdatePopup.localPosition.z), Color.white, 2.0f, KxTween.Back.EaseIn);
		sequence.Play();
	}

    public void ShowLogin()
	{
		contentRegister.SetActive(false);
		contentLogin.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(false);
	}

	/// <summary>
	/// Both fields have spaces removed before the checks. An invalid email pulses the field four
	/// times (eight steps of 0.3 seconds, 2.4 seconds in all), a password under five characters
	/// shows a message, and only input that passes both checks is sent.
	/// </summary>
	private void ButtonSubmitLogin()
	{
		string saneEmail = inputLoginEmail.Text;
		if (saneEmail != null) {
			saneEmail = saneEmail.Replace(" ", "");
		}
		string sanePwd = inputLoginPassword.Text;
		if (sanePwd != null) {
			sanePwd = sanePwd.Replace(" ", "");
		}

		if (!IsValidEmailAddress(saneEmail))
		{
			KxTweenSequence sequence = new KxTweenSequence(this.inputLoginEmail.gameObject);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Play();
		}
		else if (sanePwd == null || sanePwd.Length < 5)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC ENTER VALID PWD"), Globals.textManager.GetText("OK"));
		}
		else
		{
			// All is OK, send a login server call
			email = saneEmail.Trim().ToLower().Replace(" ", "");
			ServerLoginWithPwd(email, sanePwd);
			FadeInWaiting();
		}
	}

	/// <summary>
	/// An empty field pulses; a valid address asks the user to confirm it, with # in the text
	/// replaced by the address; anything else shows an invalid-email message.
	/// </summary>
	private void ButtonRegister()
	{
		if (inputRegisterEmail.Text == null || inputRegisterEmail.Text.Length == 0)
		{
			KxTweenSequence sequence = new KxTweenSequence(this.inputRegisterEmail.gameObject);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1.12f, 1.12f, 1.12f), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Add(0.3f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, new Vector3(1, 1, 1), Color.white, 0, KxTween.Sine.EaseOut);
			sequence.Play();
			return;
		}

		if (IsValidEmailAddress(inputRegisterEmail.Text))
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC ASK CORRECT EMAIL").Replace("#", inputRegisterEmail.Text), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), "", this.AnsweredEmailQuestion);
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC INVALID EMAIL"), Globals.textManager.GetText("OK"));
		}
	}

	/// <summary>
	/// On Yes, the normalised email and a new password are stored in fields, because
	/// ServerRegisterNewUser passes no email or password and SendRequest falls back to these
	/// fields.
	/// </summary>
	private void AnsweredEmailQuestion(MessageBoxBehaviour.MSGBOX_RESULT res)
	{
		if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			FadeInWaiting();
			email = inputRegisterEmail.Text.Trim().ToLower().Replace(" ", "");
			userPwd = GeneratePwd();
			ServerRegisterNewUser();
		}
	}

	/// <summary>
	/// Reads four random bytes as an unsigned int and maps it into min..max inclusive by modulo.
	/// For SecureRandom(10, 99) the span is 90, so a draw of 1000 gives 1000 % 90 = 10 and returns
	/// 20.
	/// </summary>
	private static int SecureRandom(int min, int max)
	{
		byte[] buffer = new byte[4];
		using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
		{
			rng.GetBytes(buffer);
		}
		uint value = BitConverter.ToUInt32(buffer, 0);
		return min + (int)(value % (uint)(max - min + 1));
	}

	/// <summary>
	/// Builds four letters that alternate vowel and consonant, starting with either kind, as in
	/// "abit". If the letters equal a blocked word it starts over; otherwise two digits from 10 to
	/// 99 go at the front or the end, giving six characters such as "abit42" or "42abit".
	/// </summary>
	private string GeneratePwd()
	{
		string pwd = "";
		int letterSlot = SecureRandom(0, 1);
		for (int i = 0; i < 4; i++)
		{
			pwd = pwd + (letterSlot % 2 == 0 ? GenerateVowel() : GenerateConsonant()).ToString();
			letterSlot++;
		}
		if (!VerifyPwd(pwd))
		{
			return GeneratePwd();
		}
		if (SecureRandom(0, 1) == 1)
		{
			pwd = string.Concat(pwd, SecureRandom(10, 99));
		}
		else
		{
			pwd = string.Concat(SecureRandom(10, 99), pwd);
		}
		return pwd;
	}

	/// <summary>
	/// Rejects the four letters only on an exact match with a listed word; the check runs before
	/// the digits are added.
	/// </summary>
	private bool VerifyPwd(string pwd)
	{
		string[] blockedWords = new string[] { "anal", "anus", "dago", "dego", "homo", "kike" };
		for (int i = 0; i < blockedWords.Length; i++)
		{
			if (pwd.Equals(blockedWords[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Keeps drawing codes 97 to 121 ('a' to 'y') until the letter is a, e, i, o, u or y.
	/// </summary>
	private char GenerateVowel()
	{
		char chr = ' ';
		while (chr != 'a' && chr != 'e' && chr != 'i' && chr != 'o' && chr != 'u' && chr != 'y')
		{
			if (chr != 'y' || SecureRandom(0, 1) == 1)
			{
				chr = (char)SecureRandom(97, 121);
			}
		}
		return chr;
	}

	/// <summary>
	/// Keeps drawing codes 97 to 122 ('a' to 'z') until the letter is not a, e, i, o, u or y.
	/// </summary>
	private char GenerateConsonant()
	{
		char chr = 'a';
		while (chr == 'a' || chr == 'e' || chr == 'i' || chr == 'o' || chr == 'u' || chr == 'y')
		{
			chr = (char)SecureRandom(97, 122);
		}
		return chr;
	}

	/// <summary>
	/// Shows the overlay, starts the progress indicator and fades the overlay to dark grey at alpha
	/// 220 over 0.4 seconds.
	/// </summary>
	void FadeInWaiting()
	{
		spriteBackgroundWaiting.gameObject.SetActive(true);
		progress.StartProgress(false);

		KxTween.TweenTKSpriteCA.Add(spriteBackgroundWaiting.gameObject, 0.4f, kTools.RGBA(36, 36, 36, 220));
	}

	/// <summary>
	/// Stops the indicator at once, but fades the overlay to alpha 0 over 0.6 seconds from a
	/// delayed coroutine and deactivates it when the fade ends.
	/// </summary>
	void FadeOutWaiting()
	{
		progress.StopProgress();
		progress.DisableIndicator();

		StartCoroutine(SceneMain.Instance.DelayedCoroutine(() =>
		{
			KxTween.TweenTKSpriteCA.Add(spriteBackgroundWaiting.gameObject, 0.6f, kTools.RGBA(36, 36, 36, 0)).Then(() =>
			{
				spriteBackgroundWaiting.gameObject.SetActive(false);
			});
		}));
	}

	// ---------------------------- Server calls ----------------------------

	public void ServerRetrievePwd(string theEmail)
	{
		// Besides the common fields, only the email is added, encrypted.
		SendRequest("", NorvitiaCommon.RequestType.RetrievePwd, theEmail, null, null);
	}

	public void ServerLoginWithPwd(string theEmail, string thePwd)
	{
		// Adds the email, the password and this device's ID.
		SendRequest("", NorvitiaCommon.RequestType.LoginWithPwd, theEmail, thePwd, deviceID);
	}

	/// <summary>
	/// First step of save sync: if an account exists and more than 5 seconds have passed since the
	/// last recorded get, it runs the pre-fetch callback and asks only for the server's save
	/// number. ProcessResponseSavenumber then decides whether to fetch the whole save.
	/// </summary>
	public void ServerGetSave()
	{
		if (hasAccount)
		{
			TimeSpan timeSinceLastCall = DateTime.Now - timeLastSentGetSaveCall;
			if (timeSinceLastCall > MinWaitBetweenGetSaveCalls)
			{
				if (CallbackBeforeGameplayHasBeenFetched != null)
					CallbackBeforeGameplayHasBeenFetched.Invoke();

				// We ignore errors (0, 0) for savenumber request calls, because maybe the user just lost the internet connection
				nextAction = NextAction.IgnoreHttpErrors;

				// Check the save number to see if we should download the save
				SendRequest("", NorvitiaCommon.RequestType.GetSavenumber);
			}
			else
			{
				// When throttled, it undoes what ButtonRefresh set up so that the button works
				// again.
				FadeOutWaiting();
				isInRefreshCall = false;
				Globals.Log("Torvadex Acc Get Save called too often");
			}
		}
	}

	/// <summary>
	/// Uploads saveData unless less than 60 seconds have passed since the last successful upload;
	/// the current savenumber is sent with it.
	/// </summary>
	public void ServerSetSave(string saveData)
	{
		if (this.hasAccount)
		{
			TimeSpan timeSinceLastCall = DateTime.Now - timeLastSentSetSaveCall;
			if (timeSinceLastCall > MinWaitBetweenSetSaveCalls)
			{
				// We ignore errors (0, 0) for SetSave call, just incase
				nextAction = NextAction.IgnoreHttpErrors;
				SendRequest(saveData, NorvitiaCommon.RequestType.SetSave);
			}
			else
			{
				Globals.Log("Torvadex Acc Set Save called too often");
			}
		}
	}

	public void ServerRegisterNewUser()
	{
		SendRequest("", NorvitiaCommon.RequestType.RegisterNewUser, null, null, deviceID);
	}

	/// <summary>
	/// Fetches the full save with no throttle; used after a login, a device match or a newer save
	/// number.
	/// </summary>
	private void InternalServerGetSave()
	{
		SendRequest("", NorvitiaCommon.RequestType.GetSave);
	}

	/// <summary>
	/// Builds the form and posts it. Email defaults to the normalised email field and password to
	/// userPwd, and the request type decides which extra fields are added. WaitForResponse handles
	/// the reply asynchronously.
	/// </summary>
	private void SendRequest(string dataString, NorvitiaCommon.RequestType reqType, string theEmail = null, string thePwd = null, string deviceId = null)
	{
		if (OnlineOptions.krxaccenabled == 0)
		{
			return;
		}

		// When offline, it hides the overlay and shows a message only while the panel is on
		// screen, so background save syncs fail without a message.
		if (!IsInternetAvailable())
		{
			if (this.PanelState == PANEL_STATE.SHOWING)
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NO INTERNET"), Globals.textManager.GetText("OK"));

			FadeOutWaiting();

			return;
		}

		if (theEmail == null)
			theEmail = email.Trim().ToLower().Replace(" ", "");

		if (thePwd == null)
			thePwd = userPwd;

		WWWForm form = new WWWForm();
		// A null dataString sends nothing; callers with no data pass an empty string.
		if (dataString == null)
		{
			return;
		}
		// Fields every request carries: the type as an int, the data, the game ID, the two account
		// numbers and the encrypted access key.
		form.AddField("ReqType", (int)reqType);
		form.AddField("ReqData", dataString);

		form.AddField("Gid", "YOUR_GAME_ID");
		form.AddField("Pid", id);
		form.AddField("Did2", did2);
		form.AddField("AccessKey", kEncryption.Encrypt(accessObject.name, 'e'));

		// Only uploads carry the save number.
		if (reqType == NorvitiaCommon.RequestType.SetSave)
		{
			form.AddField("SNumber", savenumber);
			Globals.Log("Added savenumber: " + savenumber.ToString());
		}

		if (reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RegisterNewUser || reqType == NorvitiaCommon.RequestType.RetrievePwd)
		{
			form.AddField("Email", kEncryption.Encrypt(theEmail, 'x'));
		}

		if (reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RegisterNewUser)
		{
			form.AddField("Pwd", kEncryption.Encrypt(thePwd, 'I'));
		}

		// Device-related requests send the device ID encrypted, or an encrypted "0" when the ID
		// has three characters or fewer.
		if (reqType == NorvitiaCommon.RequestType.CheckDeviceId || reqType == NorvitiaCommon.RequestType.RegisterNewUser || reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RemoveDevice)
		{
			if (deviceId != null && deviceId.Length > 3)
				form.AddField("DeviceID", kEncryption.Encrypt(deviceId, 'U'));
			else
				form.AddField("DeviceID", kEncryption.Encrypt("0", 'U'));
		}

		www = UnityWebRequest.Post(RequestURL, form);
		timeLastRequestSent = DateTime.Now;
        lastRequestSent = reqType;
		// The coroutine gets copies of the send time, the type and the flag, and then the flag is
		// reset so it applies to this request only.
		StartCoroutine(WaitForResponse(www, timeLastRequestSent, lastRequestSent, nextAction));
		nextAction = NextAction.None;

		Globals.Log("Request sent: " + reqType.ToString());
	}

	/// <summary>
	/// Starts the request and polls it once per frame. When the request finishes, it is disposed
	/// and the reply goes to the error or success path; after 25 seconds the coroutine gives up,
	/// showing a message only for register and login. The www parameter hides the field of the same
	/// name.
	/// </summary>
	private IEnumerator WaitForResponse(UnityWebRequest www, DateTime timeLastRequestSent, NorvitiaCommon.RequestType lastRequestSent, NextAction nextAction)
	{
		TimeSpan timeout = new TimeSpan(0, 0, 25);

		www.SendWebRequest();
		while (true)
		{
			if (www != null && www.isDone)
			{
				String response = www.downloadHandler.text;
				String error = www.error;

				www.Dispose();
				www = null;

				if (error != null)
				{
					// Restores this request's flag into the field, because ReceivedResponseError
					// reads the field and later requests may have changed it.
					this.nextAction = nextAction;
					ReceivedResponseError(error);
				}
				else
					ReceivedResponseCorrect(response);

				// Runs after the handlers, so the overlay is hidden even for handlers that do not
				// hide it themselves.
				FadeOutWaiting();
				break;
			}
			else
			{
				// Measured from the send time that was passed in, not from the property, which a
				// newer request may have moved.
				TimeSpan timeDiff = DateTime.Now - timeLastRequestSent;
				if (timeDiff > timeout)
				{
					if (www != null)
					{
						www.Dispose();
						www = null;
					}

					FadeOutWaiting();

					// Other request types time out with no message and do not run
					// CallbackOnServerError.
					if (lastRequestSent == NorvitiaCommon.RequestType.RegisterNewUser)
						SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC CREATE TIMEOUT"), Globals.textManager.GetText("OK"));
                    else if (lastRequestSent == NorvitiaCommon.RequestType.LoginWithPwd)
						SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN TIMEOUT"), Globals.textManager.GetText("OK"));

                    break;
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Shows the server-error message unless the request was marked IgnoreHttpErrors, as
	/// save-number checks and uploads are; CallbackOnServerError runs when the user dismisses the
	/// message. The flag is cleared either way.
	/// </summary>
	private void ReceivedResponseError(string error)
	{
		if (nextAction != NextAction.IgnoreHttpErrors)
		{
			Globals.Log("ReceivedResponseError: '" + error + "'");
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SERVER ERROR"), Globals.textManager.GetText("OK"), "", "", (res) => 
			{
				if (CallbackOnServerError != null)
					CallbackOnServerError.Invoke();
			});
		}

		nextAction = NextAction.None;
	}

	//just a really simple representation, only caring about arrays of strings.
	private ArrayList ParseJson(string jsontext) //dirty code warning
	{
		// Removes every square bracket and double quote, then splits on commas, so [3,1,"abc"]
		// gives the strings 3, 1 and abc; nesting and quoting are lost.
		try
		{
			ArrayList ret = new ArrayList();
			jsontext = jsontext.Replace("[", "").Replace("]", "");
			jsontext = jsontext.Replace("\"", "");
			string[] parsed = jsontext.Split(',');

			for (int i = 0; i < parsed.Length; i++)
			{
				ret.Add(parsed[i]);
			}

			return ret;
		}
		catch
		{

		}

		return null;
	}

	/// <summary>
	/// Expects element 0 to be the request type and element 1 the return code. A missing code stays
	/// -1 and an unparsable one becomes -100. Dispatch follows the type the server sends back, not
	/// lastRequestSent.
	/// </summary>
	private void ReceivedResponseCorrect(string text)
	{
		// Any reply that reaches this point clears the error callback set by OnShow.
		CallbackOnServerError = null;

		ArrayList response = ParseJson(text);

		if (response != null && response.Count > 0)
		{
			// The type is parsed without a default value; the default case of the switch logs any
			// value it does not handle.
			NorvitiaCommon.RequestType requestType = (NorvitiaCommon.RequestType)Globals.TryParseInt(response[0].ToString());
			int returnCode = -1;
			if (response.Count >= 2)
				returnCode = Globals.TryParseInt(response[1].ToString(), -100);

			switch (requestType)
			{
				case NorvitiaCommon.RequestType.GetSavenumber:
					ProcessResponseSavenumber(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.GetSave:
					ProcessResponseGetSave(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.SetSave:
					ProcessResponseSetSave(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.CheckDeviceId:
					ProcessResponseCheckDeviceId(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.LoginWithPwd:
					ProcessResponseLoginWithPwd(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.RegisterNewUser:
					ProcessResponseRegisterNewUser(response, returnCode);
					break;				

				case NorvitiaCommon.RequestType.RetrievePwd:
					ProcessResponseRetrieve(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.DeleteAccount:
					ProcessResponseDeleteAccount(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.RemoveDevice:
					ProcessResponseRemoveDevice(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.ResetProgress:
					ProcessResponseResetProgress(response, returnCode);
					break;

				case NorvitiaCommon.RequestType.None:
					NorvitiaExceptionHandler.Instance.CrashLog("ReceivedResponseCorrect() Received www.text not handled because Request Type is NONE: " + text);
					Globals.Log("Received www.text not handled because Request Type is NONE: " + text);
					break;

				default:
					NorvitiaExceptionHandler.Instance.CrashLog("ReceivedResponseCorrect() Received www.text not handled: " + text);
					Globals.Log("Received www.text not handled: " + text);
					break;
			}
			Globals.Log("Received: " + requestType.ToString() + ", " + returnCode.ToString());
		}
		else
		{
			// An empty or unparsable reply is only logged; no handler runs and no message is
			// shown.
			NorvitiaExceptionHandler.Instance.CrashLog("Error decoding the www.text: " + (text == null ? "null" : text));
			Globals.Log("Error decoding the www.text: " + (text == null ? "null" : text));
		}

		nextAction = NextAction.None;
	}

	/// <summary>
	/// Codes: 0 means not found, 1 means the mail was sent, and anything else is an error. The
	/// recovery panel stays open only for 0, so the user can correct the address; on 1 the address
	/// is copied to the login field.
	/// </summary>
	private void ProcessResponseRetrieve(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		if (returnCode == 0)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE NOT FOUND"), Globals.textManager.GetText("OK"));
		}
		else if (returnCode == 1)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE MAIL SENT"), Globals.textManager.GetText("OK"));
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE ERROR"), Globals.textManager.GetText("OK"));
		}

		if (returnCode != 0)
		{
			subcontentRetrievePwd.SetActive(false);
			if (returnCode == 1)
			{
				inputLoginEmail.Text = inputRetrievePwdEmail.Text;
			}
		}
	}

	/// <summary>
	/// Codes: 0 is an unknown account, -1 a wrong password, and other negatives a server error.
	/// Positive codes read id and did2 from elements 2 and 3, and both must be at least 1 or the
	/// code becomes -2. Only a code of exactly 1 opens the manage screen; every other code clears
	/// id, did2 and email in memory.
	/// </summary>
	private void ProcessResponseLoginWithPwd(ArrayList list, int returnCode)
	{
		if (returnCode == 0)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN NOT FOUND"), Globals.textManager.GetText("OK"));
		}
		else if (returnCode == -1)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN NOT CORRECT"), Globals.textManager.GetText("OK"));
		}
		else if (returnCode < 0)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SERVER ERROR"), Globals.textManager.GetText("OK"));
		}
		else
		{
			id = Globals.TryParseInt(list[2].ToString(), -1);
			did2 = Globals.TryParseInt(list[3].ToString(), -1);
			if (id >= 1 && did2 >= 1)
			{
				hasAccount = true;

				// The user now has an account, so the 'delete' flag should not stop us from trying to connect to that account
				NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);

				NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
				NorvitiaSave.SetString("krxacc.accEmail", email);
				NorvitiaSave.SetInt("krxacc.id", id);
				NorvitiaSave.SetInt("krxacc.did2", did2);
			}
			else
			{
				returnCode = -2;
			}
		}

		if (returnCode == 1)
		{
			contentLogin.SetActive(false);
			ShowManageScreen();
			// Zero makes any server save count as newer, and the full save is fetched straight
			// away without the number check.
			savenumber = 0;
			InternalServerGetSave();
		}
		else
		{
			id = did2 = -1;
			email = "";
		}
	}

	/// <summary>
	/// Fills the email label by replacing # in the localized text.
	/// </summary>
	private void ShowManageScreen()
	{
		textAccountEmail.text = Globals.textManager.GetText("ACC YOUR EMAIL").Replace("#", email);
		contentManage.SetActive(true);
		goRefreshButton.SetActive(true);
		goForceSaveButton.SetActive(true);
	}

	private void ShowRegisterScreen()
	{
		contentRegister.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(true);
	}

	/// <summary>
	/// On code 1 it reads id and did2 from elements 2 and 3 and an encrypted email from element 4,
	/// and keeps the account only when both numbers are at least 1; an email that fails validation
	/// is stored as empty. Success fetches the full save; anything else returns to the register
	/// screen.
	/// </summary>
	private void ProcessResponseCheckDeviceId(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		if (returnCode == 1)
		{
			id = Globals.TryParseInt(list[2].ToString(), -1);
			did2 = Globals.TryParseInt(list[3].ToString(), -1);

			if (list[4] != null)
			{
				string data = list[4].ToString();
				if (data.Length > 1)
				{
					try
					{
						email = kEncryption.Decrypt(data, 'x');
					}
					catch
					{
						// Keep empty on error
					}
				}
			}

			if (id >= 1 && did2 >= 1)
			{
				if (!IsValidEmailAddress(email))
					email = "";

				hasAccount = true;

				// The user now has an account, so the 'delete' flag should not stop us from trying to connect to that account
				NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);

				NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
				NorvitiaSave.SetString("krxacc.accEmail", email);
				NorvitiaSave.SetInt("krxacc.id", id);
				NorvitiaSave.SetInt("krxacc.did2", did2);
			}
			else
			{
				returnCode = -2;
			}
		}

		if (returnCode == 1)
		{
			contentRegister.SetActive(false);
			ShowManageScreen();
			savenumber = 0;
			InternalServerGetSave();
		}
		else
		{
			id = did2 = -1;
			email = "";
			ShowRegisterScreen();
		}

		nextAction = NextAction.None;
	}

	/// <summary>
	/// Code 1 clears the account locally and calls the game menu's ButtonClose once the message is
	/// dismissed. Unlike device removal, it leaves deletedThisDevice unchanged, so Init will still
	/// run the device-ID check.
	/// </summary>
	private void ProcessResponseDeleteAccount(ArrayList list, int returnCode)
	{
		FadeOutWaiting();

		if (returnCode == 1)
		{
			// Clear save
			hasAccount = false;

			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", "");
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC DELETED"), Globals.textManager.GetText("OK"), "", "", (MessageBoxBehaviour.MSGBOX_RESULT r) =>
			{
				subcontentDeleteAccount.SetActive(false);
				SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
			});
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NOT DELETED"), Globals.textManager.GetText("OK"));
		}
	}

	/// <summary>
	/// Code 1 clears the account locally and sets deletedThisDevice, so Init stops linking by
	/// device ID.
	/// </summary>
	private void ProcessResponseRemoveDevice(ArrayList list, int returnCode)
	{
		FadeOutWaiting();

		if (returnCode == 1)
		{
			// Clear save
			hasAccount = false;

			// Set the deletedThisDevice flag, to avoid being able to reconnect to the account
			NorvitiaSave.SetBool("krxacc.deletedThisDevice", true);

			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", "");
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REMOVED"), Globals.textManager.GetText("OK"), "", "", (MessageBoxBehaviour.MSGBOX_RESULT r) =>
			{
				subcontentDeleteAccount.SetActive(false);
				SceneMain.Instance.TheGameMenuBehaviour.ButtonClose();
			});
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NOT REMOVED"), Globals.textManager.GetText("OK"));
		}
	}

	/// <summary>
	/// Codes 1 and 2 count as success; in either case only a message is shown.
	/// </summary>
	private void ProcessResponseResetProgress(ArrayList list, int returnCode)
	{
		FadeOutWaiting();

		if (returnCode == 1 || returnCode == 2)
		{
			Globals.Log("Reset lokal save her!");
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SAVE RESET"), Globals.textManager.GetText("OK"));
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SAVE NOT RESET"), Globals.textManager.GetText("OK"));
		}
	}

	/// <summary>
	/// Code 1 with element 2 present records the get time. A save longer than 10 characters is
	/// written to the PlayerPrefs key "k.save" and loaded through the save manager, and the save
	/// number is stored only when it is above 0. CallbackGameplayHasBeenFetched gets true only on
	/// that path and false on every other.
	/// </summary>
	private void ProcessResponseGetSave(ArrayList list, int returnCode)
	{
		FadeOutWaiting();

		if (returnCode == 1)
		{
			if (list[2] != null)
			{
				timeLastSentGetSaveCall = DateTime.Now;

				string backup = list[2].ToString();
				// This local hides the savenumber field, so the field is written below as
				// this.savenumber.
				int savenumber = Globals.TryParseInt(list[3].ToString(), -1);
				if (backup != null && backup.Length > 10)
				{
					PlayerPrefs.SetString("k.save", backup);
					Globals.saveManager.Load(NorvitiaSave.SaveType.NorvitiaAccounts);

					if (savenumber > 0)
					{
						NorvitiaSave.SetInt("krxacc.savenumber", savenumber);
						this.savenumber = savenumber;
					}

					if (CallbackGameplayHasBeenFetched != null)
						CallbackGameplayHasBeenFetched.Invoke(true);

					return;
				}
			}

			if (CallbackGameplayHasBeenFetched != null)
				CallbackGameplayHasBeenFetched.Invoke(false);
		}
		else if (CallbackGameplayHasBeenFetched != null)
		{
			CallbackGameplayHasBeenFetched.Invoke(false);
		}
	}

	/// <summary>
	/// Here the return code is itself the server's save number. With a local number of 4 and a
	/// server number of 7, the full save is fetched; with a server number of 4, only the check time
	/// is recorded. Code -2 unlinks the account locally and, if the main window is open, switches
	/// to the register screen.
	/// </summary>
	private void ProcessResponseSavenumber(ArrayList list, int returnCode)
	{
		if (returnCode >= 0)
		{
			if (returnCode > savenumber)
			{
				this.InternalServerGetSave();
			}
			else
			{
				timeLastSentGetSaveCall = DateTime.Now;
			}
		}
		else if (returnCode == -2)
		{
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", "");
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);

			id = did2 = -1;
			hasAccount = false;
			email = "";

			if (contentMainWindow.activeSelf)
			{
				contentManage.SetActive(false);
				ShowRegisterScreen();
				goRefreshButton.SetActive(false);
				goForceSaveButton.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Code 1 with a new number of 0 or more stores it in the field and in NorvitiaSave, then calls
	/// the save manager with false; the upload time is recorded even when the number is negative.
	/// </summary>
	private void ProcessResponseSetSave(ArrayList list, int returnCode)
	{
		if (returnCode == 1)
		{
			int newsavenum = Globals.TryParseInt(list[2].ToString(), -1);
			timeLastSentSetSaveCall = DateTime.Now;
			if (newsavenum >= 0)
			{
				savenumber = newsavenum;
				NorvitiaSave.SetInt("krxacc.savenumber", newsavenum);

				Globals.saveManager.Save(false);
			}
			else
				returnCode = -1;
		}
	}

	/// <summary>
	/// Code 1 needs id and did2 of 0 or more, or it becomes -101; -101 and an unparsable code
	/// (-100) show the register error. Code 1 stores the account and opens the manage screen
	/// without fetching a save. Code 0 means the email exists and moves to login with the address
	/// carried over, and any other code shows the register error.
	/// </summary>
	private void ProcessResponseRegisterNewUser(ArrayList list, int returnCode)
	{
		if (returnCode == 1)
		{
			id = Globals.TryParseInt(list[2].ToString(), -1);
			did2 = Globals.TryParseInt(list[3].ToString(), -1);
		}

		if (returnCode == 1)
		{
			if (id < 0 || did2 < 0)
			{
				returnCode = -101;
			}
		}

		if (returnCode != -101 && returnCode != -100)
		{
			if (returnCode == 1)
			{
				// Success
				hasAccount = true;

				// The user now has an account, so the 'delete' flag should not stop us from trying to connect to that account
				NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);

				NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
				NorvitiaSave.SetString("krxacc.accEmail", email);
				NorvitiaSave.SetInt("krxacc.id", id);
				NorvitiaSave.SetInt("krxacc.did2", did2);
				contentRegister.SetActive(false);
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTERED MSG"), Globals.textManager.GetText("OK"));
				ShowManageScreen();
			}
			else if (returnCode == 0)
			{
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER EXISTS"), Globals.textManager.GetText("OK"));

				contentRegister.SetActive(false);
				ShowLogin();
				inputLoginEmail.Text = inputRegisterEmail.Text;
			}
			else if (returnCode == -1)
			{
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER ERROR"), Globals.textManager.GetText("OK"));
			}
			else
			{
				SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER ERROR"), Globals.textManager.GetText("OK"));
			}
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER ERROR"), Globals.textManager.GetText("OK"));
		}
	}
}
