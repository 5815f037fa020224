// Stand-in for the platform backend (HTTP API, asset collections and their files) that BackendAPI and the asset
// galleries call, written for this project's example and tests; not the real service.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace BackendStandIn
{
    /// <summary>
    /// Serves a backend described in a JSON file over HTTP on 127.0.0.1. Start binds an
    /// HttpListener, and when no port is given it retries with a fresh free port up to five times.
    /// A background loop then handles each request on its own task, answering with a JSON envelope
    /// or a file. Route rereads the data file on every request, so edits take effect without a
    /// restart. Routes that need a bearer token accept one issued by a POST to user/{id}/auth.
    /// Tokens and last-login times are kept only in memory, and email matching ignores case. Main
    /// reads --data and --port and then blocks forever.
    /// </summary>
    public class BackendServer
    {
        private record Reply(int Status, string Type, byte[] Body);

        private readonly ConcurrentDictionary<string, string> tokens = new();
        private readonly ConcurrentDictionary<string, long> lastLogins = new(StringComparer.OrdinalIgnoreCase);
        private HttpListener listener;
        private string dataFile;

        public int Port { get; private set; }
        public string BaseUri => $"http://127.0.0.1:{Port}/api/";

        public static string DefaultDataFile => Path.Combine(typeof(BackendServer).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "BackendDir").Value, "data.json");

        public void Start(string dataFile, int port = 0)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            if (!File.Exists(this.dataFile))
            {
                throw new FileNotFoundException("Backend data file not found", this.dataFile);
            }
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add($"http://127.0.0.1:{p}/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    l.Close();
                    continue;
                }
                listener = l;
                Port = p;
                break;
            }
            HttpListener running = listener;
            Task.Run(() => Loop(running));
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }

        private async Task Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await l.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            Reply r;
            try
            {
                r = Route(ctx.Request);
            }
            catch (Exception e)
            {
                r = Error(500, "Backend error: " + e.Message);
            }
            try
            {
                ctx.Response.StatusCode = r.Status;
                ctx.Response.ContentType = r.Type;
                ctx.Response.ContentLength64 = r.Body.Length;
                if (ctx.Request.HttpMethod != "HEAD")
                {
                    ctx.Response.OutputStream.Write(r.Body);
                }
                ctx.Response.Close();
            }
            catch (Exception)
            {
                ctx.Response.Abort();
            }
        }

        private Reply Route(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath;
            if (!path.StartsWith("/api/"))
            {
                return Error(404, "Not found");
            }
            string[] seg = path.Substring(5).Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            string method = req.HttpMethod;
            bool get = method == "GET" || method == "HEAD";
            JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));

            if (seg is ["user", var authId, "auth"])
            {
                return method == "POST" ? Authenticate(data, authId, req) : Error(405, "Method not allowed");
            }
            bool bearer = seg is ["user", _] or ["me"] or ["me", "access", "world", _] or ["worlds"] or ["collections"]
                or ["collections", _, "assets"];
            bool known = bearer || seg is ["info"] or ["files", _] or ["collections", _, _];
            if (!known)
            {
                return Error(404, "Not found");
            }
            if (!get)
            {
                return Error(405, "Method not allowed");
            }
            string me = bearer ? Bearer(data, req) : null;
            if (bearer && me == null)
            {
                return Error(401, "Missing or invalid token");
            }
            switch (seg)
            {
                case ["info"]:
                    var info = data["info"]?.DeepClone().AsObject() ?? new JsonObject();
                    info["ver"] ??= "4.1.0";
                    info["host"] ??= Environment.MachineName;
                    info["tz"] ??= TimeZoneInfo.Local.Id;
                    info["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    return Ok(info);
                case ["user", var id]:
                    JsonObject user = Find(data, "users", "email", id);
                    return user == null ? Error(404, "Unknown user") : Ok(Profile(user, "email"));
                case ["me"]:
                    JsonObject profile = Profile(Find(data, "users", "email", me), "me");
                    profile["active"] ??= 1;
                    return Ok(profile);
                case ["me", "access", "world", var worldId]:
                    if (Find(data, "worlds", "uuid", worldId) == null)
                    {
                        return Error(404, "Unknown world");
                    }
                    JsonNode grant = (data["access"] as JsonArray ?? new JsonArray()).FirstOrDefault(a =>
                        Same((string)a["user"], me) && (string)a["world"] == worldId);
                    return Ok(new JsonObject { ["access"] = grant?["access"]?.ToString() ?? "0" });
                case ["worlds"]:
                    var worlds = new JsonArray();
                    foreach (JsonNode w in List(data, "worlds"))
                    {
                        JsonNode world = w.DeepClone();
                        string home = (string)world["home"];
                        if (!string.IsNullOrEmpty(home) && !Uri.IsWellFormedUriString(home, UriKind.Absolute))
                        {
                            world["home"] = BaseUri + home;
                        }
                        worlds.Add(world);
                    }
                    return Ok(worlds);
                case ["collections"]:
                    var collections = new JsonArray();
                    foreach (JsonNode c in List(data, "collections"))
                    {
                        JsonObject collection = c.DeepClone().AsObject();
                        collection.Remove("assets");
                        collection["uri"] = BaseUri + "collections/" + Uri.EscapeDataString((string)c["id"]);
                        collections.Add(collection);
                    }
                    return Ok(collections);
                case ["collections", var collectionId, "assets"]:
                    JsonObject found = Find(data, "collections", "id", collectionId);
                    return found == null
                        ? Error(404, "Unknown collection")
                        : Json(200, found["assets"]?.DeepClone() ?? new JsonArray());
                case ["collections", var collectionId, var file]:
                    JsonObject holder = Find(data, "collections", "id", collectionId);
                    bool listed = holder != null && (holder["assets"] as JsonArray ?? new JsonArray()).Any(a =>
                        (string)a["assetURI"] == file || (string)a["previewURI"] == file);
                    return listed ? ServeFile(data, file) : Error(404, "Unknown file");
                case ["files", var name]:
                    return ServeFile(data, name);
            }
            return Error(404, "Not found");
        }

        private Reply Authenticate(JsonNode data, string id, HttpListenerRequest req)
        {
            // Login failures come as envelopes with HTTP 200 and a non-zero code: UserService reads the code.
            JsonObject user = Find(data, "users", "email", id);
            if (user == null)
            {
                return Envelope(200, "404", "Unknown user", null);
            }
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string password = HttpUtility.ParseQueryString(body)["password"];
            if (password == null)
            {
                return Envelope(200, "400", "Missing form field password (application/x-www-form-urlencoded)", null);
            }
            if (password != (string)user["password"])
            {
                return Envelope(200, "401", "Wrong password", null);
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            tokens[token] = (string)user["email"];
            lastLogins[(string)user["email"]] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Envelope(200, "0", "Authenticated", new JsonObject { ["auth"] = token });
        }

        private string Bearer(JsonNode data, HttpListenerRequest req)
        {
            string header = req.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7).Trim(), out string email))
            {
                return null;
            }
            return Find(data, "users", "email", email) == null ? null : email;
        }

        private JsonObject Profile(JsonObject user, string idField)
        {
            JsonObject profile = user["profile"]?.DeepClone().AsObject() ?? new JsonObject();
            string email = (string)user["email"];
            profile[idField] = email;
            if (lastLogins.TryGetValue(email, out long at))
            {
                profile["last_login_on"] = at;
            }
            return profile;
        }

        private Reply ServeFile(JsonNode data, string name)
        {
            string dir = Path.Combine(Path.GetDirectoryName(dataFile), (string)data["files"] ?? "files");
            string path = Path.Combine(dir, name);
            if (name != Path.GetFileName(name) || name == ".." || !File.Exists(path))
            {
                return Error(404, "Unknown file");
            }
            string type = Path.GetExtension(name).ToLowerInvariant() switch
            {
                ".glb" => "model/gltf-binary",
                ".gltf" => "model/gltf+json",
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".wav" => "audio/wav",
                ".mp3" => "audio/mpeg",
                ".html" => "text/html; charset=utf-8",
                _ => "application/octet-stream",
            };
            return new Reply(200, type, File.ReadAllBytes(path));
        }

        private static JsonArray List(JsonNode data, string name)
        {
            return data[name] as JsonArray ?? new JsonArray();
        }

        private static JsonObject Find(JsonNode data, string list, string key, string value)
        {
            return List(data, list).FirstOrDefault(n => Same((string)n[key], value))?.AsObject();
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static Reply Ok(JsonNode payload)
        {
            return Envelope(200, "0", "OK", payload);
        }

        private static Reply Error(int status, string message)
        {
            return Envelope(status, status.ToString(), message, null);
        }

        private static Reply Envelope(int status, string code, string message, JsonNode payload)
        {
            var envelope = new JsonObject { ["code"] = code, ["message"] = message };
            if (payload != null)
            {
                envelope["data"] = payload;
            }
            return Json(status, envelope);
        }

        private static Reply Json(int status, JsonNode node)
        {
            return new Reply(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(node.ToJsonString()));
        }

        public static void Main(string[] args)
        {
            string data = DefaultDataFile;
            int port = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else
                {
                    Console.Error.WriteLine("usage: Backend [--data FILE] [--port N]");
                    Environment.Exit(2);
                }
            }
            var server = new BackendServer();
            server.Start(data, port);
            Console.WriteLine(server.BaseUri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
