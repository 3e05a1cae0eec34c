/*
 * Drives the game through a Host with text commands (start, click, type, toggle, show, wait), and
 * checks the text dump that show returns, which lists panels, buttons, inputs and labels. Device
 * starts or restarts the game for a named device and gets it past the tutorial on first use.
 * Options and Account reach their panels from wherever the game is, and Register and Login fill
 * the account forms. Expected popup text comes from the game's own text manager, so the checks
 * follow the texts in use. Dispose quits the host, puts the device id back and deletes the test's
 * folders.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The save-account panel against the accounts stand-in server the host starts. Each "device" is a
// game started on its own data folder with its own device id; the server keeps its accounts across
// those starts and is stopped (accounts gone) when the test quits.
public class AccountsTests : IDisposable
{
    /// <summary>
    /// Lower-case, so a login typed in another case must be normalised to match it.
    /// </summary>
    const string ADDRESS = "player@mail.test";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder tree, deleted in
    /// Dispose.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "game-accounts-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read at construction, because Device overwrites the static device id and Dispose must
    /// restore it.
    /// </summary>
    readonly string deviceBefore = SystemInfo.deviceUniqueIdentifier;
    /// <summary>
    /// Null until the first Device call; the theory test never starts a host.
    /// </summary>
    Host host;

    public void Dispose()
    {
        // The null check covers tests that never called Device.
        host?.Run("quit");
        SystemInfo.deviceUniqueIdentifier = deviceBefore;
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    /// <summary>
    /// Eight hex characters from a new Guid, so device ids differ between tests; for example
    /// Id("a") gives "device-a-" followed by those eight characters.
    /// </summary>
    readonly string run = Guid.NewGuid().ToString("N").Substring(0, 8);

    string Id(string device) => "device-" + device + "-" + run;

    /// <summary>The game on device name's folder and id, first launch (tutorial) already behind it.</summary>
    void Device(string name)
    {
        string dir = Path.Combine(root, name);
        // Read before the game starts on the folder; a folder that already exists is taken as past
        // its tutorial.
        bool fresh = !Directory.Exists(dir);
        if (host == null)
        {
            // The first device sets the id through SystemInfo before Start; later devices pass it
            // as the third word of the start command.
            host = new Host();
            SystemInfo.deviceUniqueIdentifier = Id(name);
            host.Start(dir);
        }
        else
            host.Run("start " + dir + " " + Id(name));
        if (fresh)
        {
            // On a fresh folder the first launch shows the tutorial message; after it is
            // dismissed, the game is started again on the same folder, with no id given, for a
            // normal start.
            host.Run("click ButtonTutorialMessage");
            host.Run("start " + dir);
        }
    }

    /// <summary>
    /// "\r\n" is replaced before "\n", so "A\r\nB" becomes "A\\nB" with no stray "\r", which
    /// matches the one-line labels in the dump.
    /// </summary>
    static string T(string id) => Globals.textManager.GetText(id).Replace("\r\n", "\\n").Replace("\n", "\\n");

    /// <summary>
    /// The trailing newline makes the check match the whole label, not a longer message that starts
    /// with the same text.
    /// </summary>
    static string Message(string id) => "LabelMessage: " + T(id) + "\n";

    string Show() => host.Run("show");

    /// <summary>
    /// Safe to call from any screen: it returns at once if the options panel is open, and it clicks
    /// the menu button only when the options button is not already shown.
    /// </summary>
    string Options()
    {
        string shown = Show();
        if (shown.Contains("panel PanelRightOptions"))
            return shown;
        if (!shown.Contains("button PanelLeftGameMenu/ButtonOptions"))
            host.Run("click GoButtonMenu");
        host.Run("click ButtonOptions");
        return Show();
    }

    string Account()
    {
        Options();
        host.Run("click ButtonNorvitiaSaveAccount");
        return Show();
    }

    /// <summary>Registers the address on this device; returns the password the service mailed.</summary>
    string Register(string address)
    {
        // Assumes no account is linked yet, so the panel opens on its register form.
        Account();
        host.Run("type inputRegisterEmail " + address);
        host.Run("click ButtonRegister");
        // The confirm click's output carries the mail line; if no mail was sent, the unmatched
        // group gives an empty password.
        string mail = host.Run("click GoButtonConfirm");
        // Dismisses the registered message so the next command meets the account view.
        host.Run("click GoButtonOK");
        return Regex.Match(mail, "mail to " + address + ": your password is (\\S+)").Groups[1].Value;
    }

    /// <summary>
    /// Expects the login form to be open already.
    /// </summary>
    string Login(string address, string pwd)
    {
        host.Run("type inputLoginEmail " + address);
        host.Run("type inputLoginPassword " + pwd);
        host.Run("click ButtonSubmitLogin");
        return Show();
    }

    [Fact]
    public void RegisterChecksTheAddressAndShowsTheAccount()
    {
        Device("a");
        Account();
        host.Run("click ButtonRegister");
        Assert.Contains("input PanelRightNorvitiaAccounts/contentMainWindow/contentRegister/inputRegisterEmail scale 1.", Show());
        // No dot after the @, which the address check rejects.
        host.Run("type inputRegisterEmail player@mail");
        host.Run("click ButtonRegister");
        Assert.Contains(Message("ACC INVALID EMAIL"), Show());
        host.Run("click GoButtonOK");

        host.Run("type inputRegisterEmail " + ADDRESS);
        host.Run("click ButtonRegister");
        // The # in the text is replaced by the address; nothing is mailed until GoButtonConfirm.
        Assert.Contains("LabelMessage: " + T("ACC ASK CORRECT EMAIL").Replace("#", ADDRESS), Show());
        // The generated password passes the login screen's check (5 or more characters).
        Assert.Matches("mail to " + ADDRESS + ": your password is ([a-z]{4}[0-9]{2}|[0-9]{2}[a-z]{4})\n", host.Run("click GoButtonConfirm"));
        string shown = Show();
        Assert.Contains(Message("ACC REGISTERED MSG"), shown);
        Assert.Contains("textAccountEmail: " + T("ACC YOUR EMAIL").Replace("#", ADDRESS), shown);

        // A second device registering a taken address gets no mail, and the panel turns to the
        // login form with the address filled in.
        Device("b");
        Account();
        host.Run("type inputRegisterEmail " + ADDRESS);
        host.Run("click ButtonRegister");
        Assert.DoesNotContain("mail to", host.Run("click GoButtonConfirm"));
        shown = Show();
        Assert.Contains(Message("ACC REGISTER EXISTS"), shown);
        Assert.Contains("contentLogin/inputLoginEmail/Label: " + ADDRESS, shown);
        Assert.Contains("button PanelRightNorvitiaAccounts/contentMainWindow/contentLogin/ButtonSubmitLogin", shown);
    }

    [Fact]
    public void LoginFetchesAndLoadsTheAccountsSave()
    {
        Device("a");
        Options();
        // A setting saved on device a; device b's own folder starts with it off, and only loading
        // a's save turns it on.
        host.Run("toggle CheckboxTime");
        string pwd = Register(ADDRESS);
        host.Run("click goForceSaveButton");

        Device("b");
        Assert.Contains("CheckboxTime: off", Options());
        Account();
        host.Run("click ButtonAlreadyHaveAccount");
        // Each error popup is dismissed with GoButtonOK before the next attempt.
        Assert.Contains(Message("ACC LOGIN NOT FOUND"), Login("nobody@mail.test", pwd));
        host.Run("click GoButtonOK");
        // Seven characters pass the local length check, so this reaches the server's password
        // check.
        Assert.Contains(Message("ACC LOGIN NOT CORRECT"), Login(ADDRESS, "wrong55"));
        host.Run("click GoButtonOK");
        // The address is normalised before it is sent, so the case typed does not matter.
        Assert.Contains("textAccountEmail: " + T("ACC YOUR EMAIL").Replace("#", ADDRESS), Login("Player@Mail.Test", pwd));
        Assert.Contains("CheckboxTime: on", Options());
    }

    [Fact]
    public void RetrievePasswordMailsKnownAddressesOnly()
    {
        Device("a");
        string pwd = Register(ADDRESS);

        Device("b");
        Account();
        host.Run("click ButtonAlreadyHaveAccount");
        host.Run("click ButtonRetrievePwd");
        host.Run("type inputRetrievePwdEmail other@mail.test");
        // An unknown address gets no mail, and the panel stays on the retrieve form.
        Assert.DoesNotContain("mail to", host.Run("click ButtonSubmitRetrievePwd"));
        string shown = Show();
        Assert.Contains(Message("ACC RETRIEVE NOT FOUND"), shown);
        Assert.Contains("subcontentRetrievePwd/ButtonSubmitRetrievePwd", shown);
        host.Run("click GoButtonOK");

        host.Run("type inputRetrievePwdEmail " + ADDRESS);
        // The mailed password is the one Register returned.
        Assert.Contains("mail to " + ADDRESS + ": your password is " + pwd + "\n", host.Run("click ButtonSubmitRetrievePwd"));
        shown = Show();
        Assert.Contains(Message("ACC RETRIEVE MAIL SENT"), shown);
        Assert.DoesNotContain("subcontentRetrievePwd/ButtonSubmitRetrievePwd", shown);
        Assert.Contains("contentLogin/inputLoginEmail/Label: " + ADDRESS, shown);
    }

    [Fact]
    public void ForceSaveUploadsAndRefreshFetchesTheNewerSave()
    {
        Device("a");
        string pwd = Register(ADDRESS);

        Device("b");
        Account();
        host.Run("click ButtonAlreadyHaveAccount");
        Login(ADDRESS, pwd);
        Options();
        host.Run("toggle CheckboxTime");
        Account();
        host.Run("click goForceSaveButton");
        Assert.Contains("textUpdatePopup: Progress saved", Show());

        // Device a starts while the server is down, so neither its start nor its panel fetched.
        host.Run("accounts off");
        // Device a's folder still knows the address, so the panel shows it, but the setting stays
        // off until the refresh.
        Device("a");
        Assert.Contains("CheckboxTime: off", Options());
        Assert.Contains("textAccountEmail: " + T("ACC YOUR EMAIL").Replace("#", ADDRESS), Account());
        host.Run("accounts on");
        host.Run("click goRefreshButton");
        Assert.Contains("CheckboxTime: on", Options());
    }

    [Fact]
    public void OpeningThePanelHandlesBothTheUploadAndTheSaveCheck()
    {
        Device("a");
        Register(ADDRESS);
        // Leaving the options uploads the save in the frame the panel asks for the save number.
        Account();
        // The game runs in the test process, so its save store is read directly.
        Assert.Equal(1, NorvitiaSave.GetInt("krxacc.savenumber"));
        // The upload's answer starts its 60 s wait, so opening the panel again uploads nothing.
        Account();
        Assert.Equal(1, NorvitiaSave.GetInt("krxacc.savenumber"));
    }

    [Fact]
    public void ALoginTheServerNeverAnswersEndsAfterTheTimeout()
    {
        Device("a");
        Account();
        host.Run("click ButtonAlreadyHaveAccount");
        // A server that takes the connection and never answers (each frame waits 10 s for it).
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        string hosts = Environment.GetEnvironmentVariable("GAME_HOSTS");
        // Replaces every local http address and port in the hosts list with the silent listener's,
        // so all requests go there. The finally block restores the list for the host's later
        // commands.
        Environment.SetEnvironmentVariable("GAME_HOSTS", Regex.Replace(hosts, @"http://127\.0\.0\.1:\d+", "http://" + silent.LocalEndpoint));
        try
        {
            Assert.Contains(Message("ACC LOGIN TIMEOUT"), Login(ADDRESS, "secret55"));
            // After a second of game time, the waiting overlay must be gone.
            host.Run("wait 1");
            Assert.False(Globals.norvitiaAccountsBehavior.spriteBackgroundWaiting.gameObject.activeSelf);
        }
        finally
        {
            silent.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", hosts);
        }
    }

    [Fact]
    public void RemoveDeviceAndDeleteAccountAfterConfirming()
    {
        Device("a");
        string pwd = Register(ADDRESS);
        host.Run("click ButtonDeleteAccount");
        // Remove only unlinks this device. The account stays, so logging in below still works.
        host.Run("click ButtonDeleteAccount_Remove");
        Assert.Contains(Message("ACC CONFIRM REMOVE"), Show());
        host.Run("click GoButtonConfirm");
        Assert.Contains(Message("ACC REMOVED"), Show());
        host.Run("click GoButtonOK");
        // A removed device is not linked again through its device id.
        Assert.Contains("contentRegister/ButtonRegister", Account());

        host.Run("click ButtonAlreadyHaveAccount");
        Login(ADDRESS, pwd);
        host.Run("click ButtonDeleteAccount");
        // Delete removes the account itself, so the later login finds no such address.
        host.Run("click ButtonDeleteAccount_Delete");
        Assert.Contains(Message("ACC CONFIRM DELETE"), Show());
        host.Run("click GoButtonConfirm");
        Assert.Contains(Message("ACC DELETED"), Show());
        host.Run("click GoButtonOK");
        Account();
        host.Run("click ButtonAlreadyHaveAccount");
        Assert.Contains(Message("ACC LOGIN NOT FOUND"), Login(ADDRESS, pwd));
    }

    [Fact]
    public void ResetProgressAsksTheServerAndEndsTheWait()
    {
        Device("a");
        Register(ADDRESS);
        // A save is uploaded first, so the server has progress to reset.
        host.Run("click goForceSaveButton");
        host.Run("click ButtonResetProgress");
        string shown = Show();
        Assert.Contains("textConfirmQuestion: " + T("ACC CONFIRM RESET SAVE"), shown);
        Assert.Contains("textConfirmYes: " + T("ACC RESET YES"), shown);
        // The Yes button's answer comes back within the one-second wait that follows.
        host.Run("click ButtonConfirmChoiceYes");
        host.Run("wait 1");
        Assert.Contains(Message("ACC SAVE RESET"), Show());
        Assert.False(Globals.norvitiaAccountsBehavior.spriteBackgroundWaiting.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutANetworkThePanelSaysSo()
    {
        Device("a");
        Register(ADDRESS);
        host.Run("network off");
        host.Run("click goRefreshButton");
        Assert.Contains(Message("ACC NO INTERNET"), Show());
        host.Run("click GoButtonOK");
        // After the restart, network off is given again before the panel opens, so the panel's own
        // fetch meets no network and shows no account email.
        host.Run("start " + Path.Combine(root, "a"));
        host.Run("network off");
        string shown = Account();
        Assert.Contains(Message("ACC NO INTERNET"), shown);
        Assert.DoesNotContain("textAccountEmail", shown);
    }

    [Fact]
    public void ADeviceThatLostItsSaveFindsItsAccountByDeviceId()
    {
        Device("a");
        Options();
        host.Run("toggle CheckboxTime");
        Register(ADDRESS);
        host.Run("click goForceSaveButton");

        // The same device (id) on an empty data folder.
        host.Run("start " + Path.Combine(root, "a2") + " " + Id("a"));
        host.Run("click ButtonTutorialMessage");
        host.Run("start " + Path.Combine(root, "a2"));
        Assert.Contains("textAccountEmail: " + T("ACC YOUR EMAIL").Replace("#", ADDRESS), Account());
        Assert.Contains("CheckboxTime: on", Options());
    }

    /// <summary>
    /// The cases show that spaces are dropped, even inside the address, and letter case does not
    /// matter. A domain with no dot, a doubled @, an empty local part, a one-letter ending or an
    /// empty string all fail.
    /// </summary>
    [Theory]
    [InlineData("player@mail.test", true)]
    [InlineData("  Player.One@Mail.TEST ", true)]
    [InlineData("pla yer@mail.test", true)]
    [InlineData("first+tag@sub.mail.test", true)]
    [InlineData("player@mail", false)]
    [InlineData("player@@mail.test", false)]
    [InlineData("@mail.test", false)]
    [InlineData("player@mail.t", false)]
    [InlineData("", false)]
    public void AddressCheckNormalisesThenMatches(string address, bool valid)
    {
        Assert.Equal(valid, NorvitiaAccountsBehavior.IsValidEmailAddress(address));
    }
}
