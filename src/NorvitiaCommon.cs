/// <summary>
/// Values shared with the accounts server.
/// </summary>
public static class NorvitiaCommon
{
    /// <summary>
    /// Sent as an int in "ReqType" and echoed back first in every reply. The numbers are part of the
    /// protocol, so the order must not change; 0 is also what an unreadable echo parses to.
    /// </summary>
    public enum RequestType
    {
        None = 0,
        CheckDeviceId = 1,
        DeleteAccount = 2,
        RemoveDevice = 3,
        RetrievePwd = 4,
        LoginWithPwd = 5,
        GetSavenumber = 6,
        SetSave = 7,
        RegisterNewUser = 8,
        GetSave = 9,
        ResetProgress = 10
    }
}
