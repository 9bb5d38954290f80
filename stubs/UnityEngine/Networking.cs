// Stand-in for Unity's networking (UnityWebRequest, UnityWebRequestTexture, DownloadHandler(Texture),
// WWW, WWWForm), written from the project's callers: real HTTP through HttpClient; a request's
// completion is observed at the start of a frame, so what the scripts read changes on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The downloaded image decoded into a texture.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var tex = new Texture2D(2, 2);
            if (www.downloadHandler?.data != null) tex.LoadImage(www.downloadHandler.data);
            return tex;
        }
    }

    public sealed class UploadHandlerRaw
    {
        public readonly byte[] data;
        public string contentType;
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest m_Request;
        public override bool isDone => m_Request.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        internal static readonly HttpClient s_Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string url;
        public string method;
        public int timeout;
        public DownloadHandler downloadHandler = new DownloadHandlerBuffer();
        public UploadHandlerRaw uploadHandler;
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// Progress is 0 until the reply is taken on the main thread and 1 after that in this stub,
        /// unlike Unity, which reports partial progress during the transfer.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET");

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            var r = new UnityWebRequest(url, "POST") { uploadHandler = new UploadHandlerRaw(form.data) };
            r.uploadHandler.contentType = form.headers["Content-Type"];
            return r;
        }

        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;
        public string GetResponseHeader(string name) => m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        internal Dictionary<string, string> ResponseHeaders => m_ResponseHeaders;

        UnityWebRequestAsyncOperation m_Operation;

        internal static int s_Pending;
        int m_Generation;

        /// <summary>
        /// A second call starts a new send and replaces the operation in this stub, unlike Unity,
        /// which throws InvalidOperationException when a request is sent twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_Operation = new UnityWebRequestAsyncOperation { m_Request = this };
            Interlocked.Increment(ref s_Pending);
            m_Generation = World.s_Generation;
            Task.Run(Send);
            return m_Operation;
        }

        async Task Send()
        {
            Result res; string err = null; byte[] body = null; long code = 0;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var cts = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
                using (var msg = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                        if (uploadHandler.contentType != null) msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                    foreach (var h in m_RequestHeaders)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (var resp = await s_Http.SendAsync(msg, cts.Token))
                    {
                        code = (long)resp.StatusCode;
                        body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(",", h.Value);
                        headers["STATUS"] = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                        res = code >= 400 ? Result.ProtocolError : Result.Success;
                        if (code >= 400) err = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.ConnectionError;
                err = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            // A reply to a request of a world the host has since reset is dropped.
            Interlocked.Decrement(ref s_Pending);
            EngineHost.RunOnMainThread(() =>
            {
                // Because the reply is dropped, isDone stays false and completed never fires, so a
                // coroutine yielding this request never resumes. Unity has no such world reset,
                // and every request finishes there.
                if (m_Generation != World.s_Generation) return;
                responseCode = code; error = err; m_ResponseHeaders = headers;
                downloadHandler.data = body;
                result = res;
                isDone = true;
                m_Operation.RaiseCompleted();
            });
        }

        /// <summary>
        /// Does nothing in this stub. In Unity, Dispose frees the request and aborts it if it has
        /// not finished.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>Form fields and files, encoded as multipart/form-data.</summary>
    public sealed class WWWForm
    {
        readonly string m_Boundary = "----planner" + Guid.NewGuid().ToString("N");
        readonly List<(string name, byte[] data, string file, string mime)> m_Parts = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => m_Parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null) =>
            m_Parts.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "multipart/form-data; boundary=" + m_Boundary };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var p in m_Parts)
                {
                    W("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"");
                    if (p.file != null) W("; filename=\"" + p.file + "\"\r\nContent-Type: " + p.mime);
                    W("\r\n\r\n");
                    ms.Write(p.data, 0, p.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    /// <summary>The old download class, over UnityWebRequest; a coroutine that yields it waits until it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;
        byte[] m_Cached;
        string m_CacheFile;

        public WWW(string url) { m_Request = UnityWebRequest.Get(url); m_Request.SendWebRequest(); }
        public WWW(string url, WWWForm form) { m_Request = UnityWebRequest.Post(url, form); m_Request.SendWebRequest(); }
        /// <summary>A GET with headers when postData is null, else a POST of the bytes.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Request = new UnityWebRequest(url, postData == null ? "GET" : "POST");
            if (postData != null) m_Request.uploadHandler = new UploadHandlerRaw(postData);
            foreach (var h in headers ?? new Dictionary<string, string>()) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }
        WWW(byte[] cached) { m_Cached = cached; }

        public override bool keepWaiting => !isDone;
        public bool isDone
        {
            get
            {
                if (m_Cached != null) return true;
                if (m_Request.isDone && m_CacheFile != null && m_Request.result == UnityWebRequest.Result.Success)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_CacheFile));
                    File.WriteAllBytes(m_CacheFile, m_Request.downloadHandler.data);
                    m_CacheFile = null;
                }
                return m_Request.isDone;
            }
        }
        public string error => m_Cached != null ? null : m_Request.error;
        public byte[] bytes => m_Cached ?? m_Request.downloadHandler.data;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders =>
            m_Cached != null ? new Dictionary<string, string> { ["STATUS"] = "HTTP/1.1 200 OK" } : m_Request.ResponseHeaders;

        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2); if (bytes != null) t.LoadImage(bytes); return t; }
        }

        /// <summary>The downloaded file read as an asset bundle (the JSON hierarchy format); null, with an error logged, when it is not one.</summary>
        public AssetBundle assetBundle => AssetBundle.FromBytes(bytes);

        /// <summary>A copy kept under persistentDataPath per URL and version is used instead of downloading again.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var name = Convert.ToBase64String(Encoding.UTF8.GetBytes(url)).Replace('/', '_').Replace('+', '-');
            var file = Path.Combine(Application.persistentDataPath, "UnityCache", name + "_v" + version);
            if (File.Exists(file)) return new WWW(File.ReadAllBytes(file));
            return new WWW(url) { m_CacheFile = file };
        }

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);

        public void Dispose() { }
    }
}
