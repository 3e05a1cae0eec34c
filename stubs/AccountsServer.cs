// Stand-in for the game maker's accounts API server (the sign-in service is not rebuilt here).
// A plain HTTP server on 127.0.0.1 that answers the form protocol NorvitiaAccountsBehavior posts,
// from an in-memory store kept only while it runs. Field values arrive encoded by the game; they
// are kept and compared as given, never decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class AccountsServer
{
    // The ReqType numbers of NorvitiaCommon.RequestType.
    private const int CheckDeviceId = 1, DeleteAccount = 2, RemoveDevice = 3, RetrievePwd = 4, LoginWithPwd = 5,
        GetSavenumber = 6, SetSave = 7, RegisterNewUser = 8, GetSave = 9, ResetProgress = 10;

    private class Account
    {
        public int Id;
        public string Email;
        public string Pwd;
        public Dictionary<int, string> Devices = new Dictionary<int, string>(); // did2 -> device id
        public string Save = "";
        public int SaveNumber;
    }

    private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    private readonly object store = new object();
    private int nextId = 1, nextDid2 = 1;
    private readonly int port;
    private HttpListener listener;

    public string Url { get; private set; }

    /// <summary>
    /// The service's mail to a player (sent on registering and on a password request): the Email
    /// and Pwd fields as the game encoded them.
    /// </summary>
    public event Action<string, string> Mailed;

    public AccountsServer(int port = 0)
    {
        this.port = port;
    }

    public void Start()
    {
        int p = port;
        if (p == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = "http://127.0.0.1:" + p;
        listener = new HttpListener();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        HttpListener l = listener;
        new Thread(() => Serve(l)) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    /// <summary>
    /// The GAME_HOSTS value that sends the game's asset/feed host to the folder and its accounts
    /// hosts to this server.
    /// </summary>
    public string GameHosts(string assetFolder)
    {
        return "cdn.gamestudio.example=" + assetFolder + ";accounts.gamestudio.example=" + Url
            + ";accounts.studio.example=" + Url + ";accounts-api.example=" + Url;
    }

    private void Serve(HttpListener l)
    {
        while (true)
        {
            HttpListenerContext c;
            try
            {
                c = l.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string body;
            using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
            {
                body = r.ReadToEnd();
            }
            string reply;
            lock (store)
            {
                reply = Answer(ReadForm(c.Request.ContentType, body));
            }
            if (reply == null)
            {
                c.Response.StatusCode = 400;
                reply = "[-1]";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            c.Response.ContentType = "application/json";
            c.Response.ContentLength64 = bytes.Length;
            try
            {
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    private static Dictionary<string, string> ReadForm(string contentType, string body)
    {
        Dictionary<string, string> f = new Dictionary<string, string>();
        int b = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.Ordinal);
        if (b >= 0)
        {
            string boundary = "--" + contentType.Substring(b + 9).Trim('"');
            foreach (string part in body.Split(boundary))
            {
                int n = part.IndexOf(" name=", StringComparison.Ordinal);
                int v = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (n < 0 || v < 0)
                    continue;
                string name = part.Substring(n + 6, part.IndexOfAny(new[] { ';', '\r' }, n + 6) - n - 6).Trim('"');
                string value = part.Substring(v + 4);
                f[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return f;
        }
        foreach (string pair in body.Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
                f[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return f;
    }

    private static string Reply(params object[] items)
    {
        return "[\"" + string.Join("\",\"", items) + "\"]";
    }

    /// <summary>
    /// The reply to one request: [ReqType, code, ...]; null for an unknown request type.
    /// </summary>
    private string Answer(Dictionary<string, string> f)
    {
        int t;
        if (!f.TryGetValue("ReqType", out string reqType) || !int.TryParse(reqType, out t))
            return null;
        string email = Field(f, "Email"), pwd = Field(f, "Pwd"), device = Field(f, "DeviceID");
        Account a;
        accounts.TryGetValue(email, out a);
        Account signedIn = SignedIn(f);
        switch (t)
        {
            case RegisterNewUser:
                if (email == "" || pwd == "")
                    return Reply(t, -1);
                if (a != null)
                    return Reply(t, 0);
                a = new Account { Id = nextId++, Email = email, Pwd = pwd };
                accounts[email] = a;
                Mailed?.Invoke(a.Email, a.Pwd);
                return Reply(t, 1, a.Id, AddDevice(a, device));
            case LoginWithPwd:
                if (a == null)
                    return Reply(t, 0);
                if (a.Pwd != pwd)
                    return Reply(t, -1);
                return Reply(t, 1, a.Id, AddDevice(a, device));
            case CheckDeviceId:
                foreach (Account acc in accounts.Values)
                    foreach (KeyValuePair<int, string> d in acc.Devices)
                        if (d.Value == device)
                            return Reply(t, 1, acc.Id, d.Key, acc.Email);
                return Reply(t, 0);
            case RetrievePwd:
                if (a == null)
                    return Reply(t, 0);
                Mailed?.Invoke(a.Email, a.Pwd);
                return Reply(t, 1);
            case GetSavenumber:
                return Reply(t, signedIn != null ? signedIn.SaveNumber : -2);
            case GetSave:
                if (signedIn == null)
                    return Reply(t, 0);
                return Reply(t, 1, signedIn.Save, signedIn.SaveNumber);
            case SetSave:
                if (signedIn == null)
                    return Reply(t, 0);
                signedIn.Save = Field(f, "ReqData");
                signedIn.SaveNumber++;
                return Reply(t, 1, signedIn.SaveNumber);
            case DeleteAccount:
                if (signedIn == null)
                    return Reply(t, 0);
                accounts.Remove(signedIn.Email);
                return Reply(t, 1);
            case RemoveDevice:
                if (signedIn == null)
                    return Reply(t, 0);
                signedIn.Devices.Remove(Number(f, "Did2"));
                return Reply(t, 1);
            case ResetProgress:
                if (signedIn == null)
                    return Reply(t, 0);
                int code = signedIn.Save == "" ? 2 : 1;
                signedIn.Save = "";
                return Reply(t, code);
        }
        return null;
    }

    private static string Field(Dictionary<string, string> f, string name)
    {
        return f.TryGetValue(name, out string v) ? v : "";
    }

    private static int Number(Dictionary<string, string> f, string name)
    {
        return int.TryParse(Field(f, name), out int v) ? v : -1;
    }

    /// <summary>
    /// The account named by Pid when the device named by Did2 is one of its devices.
    /// </summary>
    private Account SignedIn(Dictionary<string, string> f)
    {
        int id = Number(f, "Pid"), did2 = Number(f, "Did2");
        foreach (Account a in accounts.Values)
            if (a.Id == id && a.Devices.ContainsKey(did2))
                return a;
        return null;
    }

    /// <summary>
    /// The did2 of this device on the account, a new one for a device it has not seen (a device
    /// belongs to one account at a time).
    /// </summary>
    private int AddDevice(Account a, string device)
    {
        foreach (KeyValuePair<int, string> d in a.Devices)
            if (d.Value == device)
                return d.Key;
        foreach (Account other in accounts.Values)
            foreach (KeyValuePair<int, string> d in new List<KeyValuePair<int, string>>(other.Devices))
                if (d.Value == device)
                    other.Devices.Remove(d.Key);
        a.Devices[nextDid2] = device;
        return nextDid2++;
    }
}
