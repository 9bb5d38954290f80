// Stand-in for the company backend (see README.md). The real backend is not rebuilt: this small
// HTTP server on 127.0.0.1 serves the data folder beside it and does the real work for the calls the
// application makes: sign-in with tokens, the company catalogue, one product, quotes, uploads and
// the files behind the catalogue's links.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The backend stand-in: <see cref="Start"/> binds a free loopback port and answers on
    /// background threads until <see cref="Dispose"/>.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        /// <summary>The text inside any catalogue string that is replaced by <see cref="BaseUrl"/>.</summary>
        public const string BasePlaceholder = "{base}";

        private const int MaxPortAttempts = 20;

        private readonly object gate = new object();
        private readonly HttpListener listener;
        private readonly Thread acceptThread;
        private readonly List<UserEntry> users;
        private readonly Dictionary<string, UserEntry> tokens = new Dictionary<string, UserEntry>(StringComparer.Ordinal);
        private readonly List<ProposalRecord> proposals = new List<ProposalRecord>();
        private readonly List<UploadRecord> uploads = new List<UploadRecord>();
        private readonly List<string> requests = new List<string>();
        private int nextProposalId = 1;
        private int uploadCounter;
        private volatile bool stopping;

        // Each request is handled start to end on one pool thread.
        [ThreadStatic] private static bool loggedThisRequest;

        /// <summary>"http://127.0.0.1:{port}", without a trailing slash.</summary>
        public string BaseUrl { get; }

        /// <summary><see cref="BaseUrl"/> + "/api": the value for Config.API_URL and the stored "URL".</summary>
        public string ApiUrl { get { return BaseUrl + "/api"; } }

        /// <summary>The port the server listens on.</summary>
        public int Port { get; }

        /// <summary>The data folder served (users.json, catalog_{company}.json, files/).</summary>
        public string DataDir { get; }

        /// <summary>The folder uploaded files are written to; removed by <see cref="Dispose"/>.</summary>
        public string UploadDir { get; }

        /// <summary>A copy of the accepted proposals (id, Proposalid header, body), in arrival order.</summary>
        public List<ProposalRecord> Proposals
        {
            get { lock (gate) { return new List<ProposalRecord>(proposals); } }
        }

        /// <summary>A copy of the accepted uploads (fields, file name and bytes), in arrival order.</summary>
        public List<UploadRecord> Uploads
        {
            get { lock (gate) { return new List<UploadRecord>(uploads); } }
        }

        /// <summary>A copy of the request log, one "METHOD /path status" line per answered request.</summary>
        public List<string> Requests
        {
            get { lock (gate) { return new List<string>(requests); } }
        }

        private BackendServer(HttpListener listener, int port, string dataDir, List<UserEntry> users)
        {
            this.listener = listener;
            this.users = users;
            Port = port;
            DataDir = dataDir;
            BaseUrl = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            UploadDir = Path.Combine(Path.GetTempPath(), "backend-stand-in",
                "uploads-" + port.ToString(CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "BackendServer " + BaseUrl };
            acceptThread.Start();
        }

        /// <summary>
        /// Starts the server. <paramref name="dataDir"/> defaults to the "data" folder beside this
        /// assembly. A <paramref name="port"/> of 0 picks a free port (retrying on a conflict); a
        /// given port is used as is and a conflict throws.
        /// </summary>
        public static BackendServer Start(string dataDir = null, int port = 0)
        {
            if (dataDir == null)
            {
                string here = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
                dataDir = Path.Combine(here ?? AppContext.BaseDirectory, "data");
            }
            dataDir = Path.GetFullPath(dataDir);
            if (!Directory.Exists(dataDir))
            {
                throw new DirectoryNotFoundException("Backend data folder not found: " + dataDir);
            }
            List<UserEntry> users = LoadUsers(Path.Combine(dataDir, "users.json"));

            HttpListenerException last = null;
            for (int attempt = 0; attempt < (port == 0 ? MaxPortAttempts : 1); attempt++)
            {
                int candidate = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + candidate.ToString(CultureInfo.InvariantCulture) + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException e)
                {
                    last = e;
                    l.Close();
                    continue;
                }
                return new BackendServer(l, candidate, dataDir, users);
            }
            throw new InvalidOperationException("Backend stand-in could not bind a loopback port", last);
        }

        /// <summary>Stops listening and removes <see cref="UploadDir"/>.</summary>
        public void Dispose()
        {
            if (stopping) return;
            stopping = true;
            try { listener.Stop(); } catch (ObjectDisposedException) { }
            try { listener.Close(); } catch (ObjectDisposedException) { }
            if (Thread.CurrentThread != acceptThread) acceptThread.Join(TimeSpan.FromSeconds(5));
            try
            {
                if (Directory.Exists(UploadDir)) Directory.Delete(UploadDir, true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }

        private static List<UserEntry> LoadUsers(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Backend users file not found", path);
            var list = JsonConvert.DeserializeObject<List<UserEntry>>(File.ReadAllText(path));
            return list ?? new List<UserEntry>();
        }

        // ------------------------------------------------------------------ request loop

        private void AcceptLoop()
        {
            while (!stopping)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (HttpListenerException) { if (stopping) return; continue; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            loggedThisRequest = false;
            try
            {
                Route(ctx, ctx.Request.HttpMethod, RequestPath(ctx.Request));
            }
            catch (Exception e)
            {
                if (loggedThisRequest)
                {
                    // The answer had started (the client went away): nothing more to send.
                    try { ctx.Response.Abort(); } catch (Exception) { }
                    return;
                }
                try { WriteJson(ctx, 500, new JObject { ["success"] = false, ["message"] = "Server error: " + e.Message }); }
                catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) { } }
            }
        }

        private static string RequestPath(HttpListenerRequest request)
        {
            string raw = request.RawUrl ?? "/";
            if (raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                raw = new Uri(raw).PathAndQuery;
            }
            int q = raw.IndexOf('?');
            return q >= 0 ? raw.Substring(0, q) : raw;
        }

        private int Route(HttpListenerContext ctx, string method, string path)
        {
            // Segments stay escaped here; each route unescapes what it uses.
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (segments.Length >= 1 && segments[0] == "files")
            {
                if (method != "GET" && method != "HEAD") return MethodNotAllowed(ctx);
                return ServeFile(ctx, segments.Skip(1).ToArray(), method == "HEAD");
            }

            if (segments.Length == 0 || segments[0] != "api") return NotFound(ctx);

            if (segments.Length == 2 && segments[1] == "login")
            {
                if (method != "POST") return MethodNotAllowed(ctx);
                return Login(ctx);
            }

            UserEntry user = Authorize(ctx.Request);
            if (user == null)
            {
                return WriteJson(ctx, 401, new JObject { ["success"] = false, ["message"] = "Unauthorized" });
            }

            if (segments.Length >= 2 && segments[1] == "app_data" && (segments.Length == 3 || segments.Length == 4))
            {
                if (method != "GET") return MethodNotAllowed(ctx);
                string company = Uri.UnescapeDataString(segments[2]);
                string id = segments.Length == 4 ? Uri.UnescapeDataString(segments[3]) : null;
                return AppData(ctx, company, id);
            }
            if (segments.Length == 2 && segments[1] == "proposal_data")
            {
                if (method != "POST") return MethodNotAllowed(ctx);
                return ProposalData(ctx, user);
            }
            if (segments.Length == 2 && segments[1] == "upload")
            {
                if (method != "POST") return MethodNotAllowed(ctx);
                return Upload(ctx, user);
            }
            return NotFound(ctx);
        }

        private UserEntry Authorize(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header)) return null;
            header = header.Trim();
            const string scheme = "Bearer ";
            if (!header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
            string token = header.Substring(scheme.Length).Trim();
            lock (gate)
            {
                UserEntry user;
                return tokens.TryGetValue(token, out user) ? user : null;
            }
        }

        // ------------------------------------------------------------------ routes

        private int Login(HttpListenerContext ctx)
        {
            byte[] body = ReadBody(ctx.Request);
            string contentType = ctx.Request.ContentType ?? "";
            string userName = null, password = null;

            if (FormParser.IsMediaType(contentType, "multipart/form-data"))
            {
                try
                {
                    foreach (FormPart part in FormParser.ParseMultipart(body, FormParser.HeaderParameter(contentType, "boundary")))
                    {
                        if (part.IsFile) continue;
                        if (part.Name == "user") userName = part.Text;
                        else if (part.Name == "password") password = part.Text;
                    }
                }
                catch (FormatException) { }
            }
            else
            {
                string text = Encoding.UTF8.GetString(body).Trim();
                JObject json = null;
                if (text.StartsWith("{", StringComparison.Ordinal))
                {
                    try { json = JObject.Parse(text); } catch (JsonException) { }
                }
                if (json != null)
                {
                    userName = json.Value<string>("user");
                    password = json.Value<string>("password");
                }
                else
                {
                    Dictionary<string, string> form = FormParser.ParseUrlEncoded(text);
                    form.TryGetValue("user", out userName);
                    form.TryGetValue("password", out password);
                }
            }

            UserEntry match = users.FirstOrDefault(u => userName != null && password != null
                && string.Equals(u.user, userName, StringComparison.Ordinal)
                && string.Equals(u.password, password, StringComparison.Ordinal));
            if (match == null)
            {
                return WriteJson(ctx, 401, new JObject { ["success"] = false, ["message"] = "Usuario o clave incorrectos" });
            }

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            lock (gate) { tokens[token] = match; }
            return WriteJson(ctx, 200, new JObject
            {
                ["success"] = true,
                ["api_token"] = token,
                ["user_id"] = match.user_id,
                ["id_empresa"] = match.id_empresa,
            });
        }

        private int AppData(HttpListenerContext ctx, string company, string id)
        {
            JObject catalog = LoadCatalog(company);
            if (catalog == null)
            {
                return WriteJson(ctx, 404, new JObject { ["success"] = false, ["message"] = "Company not found" });
            }
            JArray items = catalog["items"] as JArray ?? new JArray();
            if (id == null)
            {
                JArray navegacion = catalog["navegacion"] as JArray ?? new JArray();
                return WriteJson(ctx, 200, new JObject
                {
                    ["data"] = new JObject { ["items"] = items, ["navegacion"] = navegacion },
                });
            }
            JToken item = items.FirstOrDefault(i => i is JObject o && o["id"] != null && o["id"].ToString() == id);
            if (item == null)
            {
                return WriteJson(ctx, 404, new JObject { ["success"] = false, ["message"] = "Item not found" });
            }
            return WriteJson(ctx, 200, new JObject { ["data"] = item });
        }

        /// <summary>
        /// Reads data/catalog_{company}.json afresh and replaces "{base}" in every string with
        /// <see cref="BaseUrl"/>. Null when the company has no catalogue.
        /// </summary>
        private JObject LoadCatalog(string company)
        {
            int companyId;
            if (!int.TryParse(company, NumberStyles.None, CultureInfo.InvariantCulture, out companyId)) return null;
            string file = Path.Combine(DataDir, "catalog_" + companyId.ToString(CultureInfo.InvariantCulture) + ".json");
            if (!File.Exists(file)) return null;
            JObject catalog = JObject.Parse(File.ReadAllText(file));
            foreach (JValue value in catalog.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                string s = (string)value.Value;
                if (s.Contains(BasePlaceholder)) value.Value = s.Replace(BasePlaceholder, BaseUrl);
            }
            return catalog;
        }

        private int ProposalData(HttpListenerContext ctx, UserEntry user)
        {
            string body = Encoding.UTF8.GetString(ReadBody(ctx.Request));
            JToken parsed = null;
            try { parsed = JToken.Parse(body); } catch (JsonException) { }
            // A quote without lines is refused, as a body that is not a list of lines is.
            if (!(parsed is JArray lines) || lines.Count == 0)
            {
                return WriteJson(ctx, 200, new JObject { ["success"] = false });
            }
            int id;
            lock (gate)
            {
                id = nextProposalId++;
                proposals.Add(new ProposalRecord
                {
                    Id = id,
                    ProposalId = ctx.Request.Headers["Proposalid"] ?? "",
                    Body = body,
                    User = user.user,
                });
            }
            return WriteJson(ctx, 200, new JObject { ["success"] = true, ["id"] = id });
        }

        private int Upload(HttpListenerContext ctx, UserEntry user)
        {
            string contentType = ctx.Request.ContentType ?? "";
            byte[] body = ReadBody(ctx.Request);
            if (!FormParser.IsMediaType(contentType, "multipart/form-data"))
            {
                return WriteJson(ctx, 400, new JObject { ["success"] = false, ["message"] = "multipart/form-data expected" });
            }
            List<FormPart> parts;
            try
            {
                parts = FormParser.ParseMultipart(body, FormParser.HeaderParameter(contentType, "boundary"));
            }
            catch (FormatException e)
            {
                return WriteJson(ctx, 400, new JObject { ["success"] = false, ["message"] = e.Message });
            }
            FormPart file = parts.FirstOrDefault(p => p.Name == "file");
            if (file == null)
            {
                return WriteJson(ctx, 400, new JObject { ["success"] = false, ["message"] = "file part missing" });
            }
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (FormPart part in parts)
            {
                if (part != file && !part.IsFile && part.Name != null) fields[part.Name] = part.Text;
            }

            string fileName = string.IsNullOrEmpty(file.FileName) ? "file" : file.FileName;
            int n;
            lock (gate) { n = ++uploadCounter; }
            Directory.CreateDirectory(UploadDir);
            string saved = Path.Combine(UploadDir, n.ToString(CultureInfo.InvariantCulture) + "_" + SafeFileName(fileName));
            File.WriteAllBytes(saved, file.Data);

            lock (gate)
            {
                uploads.Add(new UploadRecord
                {
                    Fields = fields,
                    FileName = fileName,
                    FileContentType = file.ContentType ?? "",
                    FileBytes = file.Data,
                    SavedPath = saved,
                    User = user.user,
                });
            }
            return WriteJson(ctx, 200, new JObject { ["success"] = true });
        }

        private int ServeFile(HttpListenerContext ctx, string[] escapedSegments, bool headOnly)
        {
            string root = Path.GetFullPath(Path.Combine(DataDir, "files"));
            var names = new List<string>();
            foreach (string seg in escapedSegments)
            {
                string name = Uri.UnescapeDataString(seg);
                if (name.Length == 0 || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0)
                {
                    return NotFound(ctx);
                }
                names.Add(name);
            }
            if (names.Count == 0) return NotFound(ctx);

            string found = null;
            foreach (NormalizationForm form in new[] { NormalizationForm.FormC, NormalizationForm.FormD })
            {
                string candidate = Path.GetFullPath(Path.Combine(new[] { root }.Concat(names.Select(x => x.Normalize(form))).ToArray()));
                if (candidate.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(candidate))
                {
                    found = candidate;
                    break;
                }
            }
            if (found == null)
            {
                string exact = Path.GetFullPath(Path.Combine(new[] { root }.Concat(names).ToArray()));
                if (exact.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(exact)) found = exact;
            }
            if (found == null) return NotFound(ctx);

            byte[] bytes = File.ReadAllBytes(found);
            LogRequest(ctx, 200);
            HttpListenerResponse response = ctx.Response;
            response.StatusCode = 200;
            response.ContentType = ContentTypeFor(found);
            response.ContentLength64 = bytes.Length;
            if (!headOnly) response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
            return 200;
        }

        private static string ContentTypeFor(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".glb": return "model/gltf-binary";
                default: return "application/octet-stream";
            }
        }

        private static string SafeFileName(string name)
        {
            name = Path.GetFileName(name.Replace('\\', '/'));
            var invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder();
            foreach (char c in name) sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            string result = sb.ToString();
            return result.Length == 0 || result == "." || result == ".." ? "file" : result;
        }

        // ------------------------------------------------------------------ helpers

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return Array.Empty<byte>();
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private int NotFound(HttpListenerContext ctx)
        {
            return WriteJson(ctx, 404, new JObject { ["success"] = false, ["message"] = "Not found" });
        }

        private int MethodNotAllowed(HttpListenerContext ctx)
        {
            return WriteJson(ctx, 405, new JObject { ["success"] = false, ["message"] = "Method not allowed" });
        }

        /// <summary>
        /// Adds the request to the log before the answer goes out, so a caller that has its answer
        /// also finds its log line.
        /// </summary>
        private void LogRequest(HttpListenerContext ctx, int status)
        {
            loggedThisRequest = true;
            string line = ctx.Request.HttpMethod + " " + RequestPath(ctx.Request) + " " + status.ToString(CultureInfo.InvariantCulture);
            lock (gate) { requests.Add(line); }
        }

        private int WriteJson(HttpListenerContext ctx, int status, JToken body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            LogRequest(ctx, status);
            HttpListenerResponse response = ctx.Response;
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
            return status;
        }

        /// <summary>One entry of data/users.json.</summary>
        private sealed class UserEntry
        {
            public string user { get; set; }
            public string password { get; set; }
            public int user_id { get; set; }
            public int id_empresa { get; set; }
        }
    }
}
