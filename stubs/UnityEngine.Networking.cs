// Stand-in for the Unity engine's web requests (UnityEngine.Networking: UnityWebRequest,
// UnityWebRequestTexture, download/upload handlers; UnityEngine.WWWForm), written from the
// game's calls and the host contract. Requests go through HttpClient or read files; the
// GAME_HOSTS setting (`host=target;...`, target `http://127.0.0.1:PORT` or a folder) maps every
// host the game names, and an unmapped host fails, so no request leaves this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        volatile byte[] received;

        public byte[] data => received;
        public string text => received != null ? Encoding.UTF8.GetString(received) : "";

        internal virtual void Receive(byte[] bytes) { received = bytes; }

        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable argument is ignored, no image is decoded and the handler has no texture;
        /// Unity's DownloadHandlerTexture decodes the received body into a Texture2D.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public virtual void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        public override bool isDone => webRequest.isDone;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's enum also has DataProcessingError; no request in this stub ends with that
        /// result.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        CancellationTokenSource cancel;
        volatile bool done;
        bool sent;
        int readyFrame;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        // As in the engine, a request is never done in the frame that sends it, and a server's
        // answer takes longer than a read of a local file.
        const int ServerFrames = 3;

        public bool isDone => done && Time.frameCount >= readyFrame;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// Progress stays 0 until the request is done and then reads 1; Unity reports fractions as
        /// the body downloads.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent");
            sent = true;
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            readyFrame = Time.frameCount + 1;
            Start();
            return op;
        }

        void Start()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                Finish(Result.ConnectionError, "Cannot resolve destination host", 0);
                return;
            }
            if (uri.IsFile)
            {
                ReadFile(uri.LocalPath, false);
                return;
            }
            if (!EngineHost.InternetReachable)
            {
                Finish(Result.ConnectionError, "Cannot resolve destination host", 0);
                return;
            }

            readyFrame = Time.frameCount + ServerFrames;
            string target = MappedTarget(uri.Host);
            if (target == null)
            {
                if (!uri.IsLoopback)
                {
                    Finish(Result.ConnectionError, "Cannot resolve destination host", 0);
                    return;
                }
                target = uri.GetLeftPart(UriPartial.Authority);
            }

            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                SendHttp(target.TrimEnd('/') + uri.PathAndQuery);
            else
                ReadFile(Path.Combine(target, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')), true);
        }

        // GAME_HOSTS = "host=target;host2=target2", read at each request.
        static string MappedTarget(string host)
        {
            string setting = Environment.GetEnvironmentVariable("GAME_HOSTS");
            if (string.IsNullOrEmpty(setting)) return null;
            foreach (string entry in setting.Split(';'))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                if (string.Equals(entry.Substring(0, eq).Trim(), host, StringComparison.OrdinalIgnoreCase))
                    return entry.Substring(eq + 1).Trim();
            }
            return null;
        }

        // A folder stands for a server: a missing file answers 404. A file:// url that is missing
        // is a connection error.
        void ReadFile(string path, bool asServer)
        {
            if (File.Exists(path))
            {
                Finish(Result.Success, null, asServer ? 200 : 0, File.ReadAllBytes(path));
            }
            else if (asServer)
            {
                Finish(Result.ProtocolError, "HTTP/1.1 404 Not Found", 404, Encoding.UTF8.GetBytes("Not Found"));
            }
            else
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host", 0);
            }
        }

        void SendHttp(string target)
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler != null && uploadHandler.data != null)
            {
                ByteArrayContent content = new ByteArrayContent(uploadHandler.data);
                content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                msg.Content = content;
            }
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            lock (s_InFlightGate) s_InFlight++;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage resp = await client.SendAsync(msg, token).ConfigureAwait(false))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        int code = (int)resp.StatusCode;
                        if (code >= 400)
                            Finish(Result.ProtocolError, "HTTP/1.1 " + code + " " + resp.ReasonPhrase, code, body);
                        else
                            Finish(Result.Success, null, code, body);
                    }
                }
                catch (OperationCanceledException)
                {
                    Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout", 0);
                }
                catch (Exception)
                {
                    Finish(Result.ConnectionError, "Cannot connect to destination host", 0);
                }
                finally
                {
                    lock (s_InFlightGate)
                    {
                        s_InFlight--;
                        Monitor.PulseAll(s_InFlightGate);
                    }
                }
            });
        }

        // A server on this machine answers within a frame: the engine's frame waits (10 s at
        // most) for the requests in flight, so a reply never depends on how fast frames run.
        static readonly object s_InFlightGate = new object();
        static int s_InFlight;

        internal static void AwaitInFlight()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            lock (s_InFlightGate)
            {
                TimeSpan left;
                while (s_InFlight > 0 && (left = end - DateTime.UtcNow) > TimeSpan.Zero)
                    Monitor.Wait(s_InFlightGate, left);
            }
        }

        volatile bool aborted;
        readonly object gate = new object();

        void Finish(Result r, string err, long code, byte[] body = null)
        {
            lock (gate)
            {
                if (done) return;
                if (body != null) downloadHandler.Receive(body);
                result = r;
                error = err;
                responseCode = code;
                done = true;
            }
        }

        public void Abort()
        {
            if (done) return;
            aborted = true;
            cancel?.Cancel();
            Finish(Result.ConnectionError, "Request aborted", 0);
        }

        public void Dispose()
        {
            if (sent && !done) Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}
