// Stand-in for the game's backend server and CDN (not the real one): a plain local HTTP server on
// 127.0.0.1 that answers the game's REST client (Mitosis.RESTTask) from its own in-memory state.
//
// Endpoint paths (AppConfig "DefaultEndpointMapping" key -> path, appended to DefaultBackendUrl = Url):
//   StatusEndpoint   -> /status     GET                    no token
//   UsersEndpoint    -> /users      POST                   no token             kind auth.user
//   UsersMeEndpoint  -> /users/me   PUT                    user token           kind auth.user
//   SessionEndpoint  -> /session    POST                   user token           kind auth.session
//   EventsEndpoint   -> /events     POST                   session token        kind match.events (a batch, or one crash report)
//   UserDataEndpoint -> /userdata   PUT                    session token        kind match.player_data
//   PurchaseEndpoint -> /purchases  POST                   session token        kind match.purchaseData
//   GiftsEndpoint    -> /gifts      GET, POST, DELETE /gifts/<id>     session   kind match.giftList / match.gift
//   RequestsEndpoint -> /requests   GET, POST, DELETE /requests/<id>  session   kind match.requestList / match.request
//   FriendsEndpoint  -> /friends    GET                    session token        kind match.friendList
// ("StoreEndpoint" is declared by NetworkEndpointsModel but nothing calls it: not served.)
// Every REST answer is the envelope {success, status, data:{kind,...}, error:{kind:"error",code,message}}.
// Every REST request must carry X-API-KEY = ApiKey (403 INVALID_API_KEY) or one of DeprecatedApiKeys,
// which only /status and /users answer (else 403 DEPRECATED_API_KEY: the game's session start asks the
// player to update; a failed status check would read as no internet); tokens come as
// "Authorization: Bearer <token>": unknown -> 401 INVALID_TOKEN, lapsed session -> 401 EXPIRED_TOKEN.
// Outside the envelope:
//   SignalFox base url  -> <Url>/signalfox/   POST <table>/ with a JSON array of events (SignalFoxManager)
//   CDN base url        -> <Url>/cdn          GET/HEAD <Url>/cdn<remotePath>: a file under CdnRoot; a folder comes as a zip
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Server : IDisposable
    {
        public static readonly Dictionary<string, string> EndpointMap = new Dictionary<string, string>
        {
            { "StatusEndpoint", "/status" }, { "UsersEndpoint", "/users" }, { "UsersMeEndpoint", "/users/me" },
            { "SessionEndpoint", "/session" }, { "EventsEndpoint", "/events" }, { "UserDataEndpoint", "/userdata" },
            { "PurchaseEndpoint", "/purchases" }, { "GiftsEndpoint", "/gifts" }, { "RequestsEndpoint", "/requests" },
            { "FriendsEndpoint", "/friends" },
        };

        public const string DefaultApiKey = "local-stand-in-api-key";

        // Settings: may be changed at any time, also while running.
        public string ApiKey = DefaultApiKey;       // null or empty: X-API-KEY not checked
        public List<string> DeprecatedApiKeys = new List<string>();  // keys the backend no longer serves
        public TimeSpan SessionLifetime = TimeSpan.FromMinutes(30);
        public string CdnRoot;                      // folder served under /cdn; null: nothing served
        public JObject GameData = new JObject();    // the session's "gameData" (GameDataResponse: ads, store, rewards)
        public List<ManifestEntry> Manifests = new List<ManifestEntry>();
        public Action<string> Log;                  // one line per request handled

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        public string SignalFoxUrl { get { return Url + "/signalfox/"; } }

        private readonly object _gate = new object();
        private readonly List<UserRecord> _users = new List<UserRecord>();
        private readonly Dictionary<string, SessionRecord> _sessions = new Dictionary<string, SessionRecord>();
        private readonly List<EventRecord> _events = new List<EventRecord>();
        private readonly List<PurchaseRecord> _purchases = new List<PurchaseRecord>();
        private readonly List<GiftRecord> _gifts = new List<GiftRecord>();
        private readonly List<SignalFoxRecord> _signalFox = new List<SignalFoxRecord>();
        private readonly HashSet<(int, int)> _friends = new HashSet<(int, int)>();
        private int _nextGiftId = 1;
        private HttpListener _listener;

        // Snapshots of the state, for tests.
        public List<UserRecord> Users { get { lock (_gate) return _users.ToList(); } }
        public List<SessionRecord> Sessions { get { lock (_gate) return _sessions.Values.ToList(); } }
        public List<EventRecord> Events { get { lock (_gate) return _events.ToList(); } }
        public List<PurchaseRecord> Purchases { get { lock (_gate) return _purchases.ToList(); } }
        public List<GiftRecord> Gifts { get { lock (_gate) return _gifts.ToList(); } }   // gifts and requests not yet deleted
        public List<SignalFoxRecord> SignalFoxEvents { get { lock (_gate) return _signalFox.ToList(); } }

        public JToken PlayerData(int userId) { lock (_gate) return _users.Find(u => u.Id == userId)?.PlayerData; }

        public void MakeFriends(int userA, int userB)
        {
            lock (_gate) { _friends.Add((userA, userB)); _friends.Add((userB, userA)); }
        }

        public void ExpireSessions()
        {
            lock (_gate) foreach (SessionRecord s in _sessions.Values) s.Expires = DateTime.UtcNow;
        }

        // Reads <root>/stubs/GameServer/manifests.json and gamedata.json, the API key from
        // <root>/Assets/Resources/Deployment/AppConfig.json, and serves <root>/Assets/Bundles if CdnRoot is unset.
        public void Configure(string root)
        {
            string dir = Path.Combine(root, "stubs", "GameServer");
            string file = Path.Combine(dir, "manifests.json");
            if (File.Exists(file)) Manifests = JsonConvert.DeserializeObject<List<ManifestEntry>>(File.ReadAllText(file));
            file = Path.Combine(dir, "gamedata.json");
            if (File.Exists(file)) GameData = (JObject)ParseJson(File.ReadAllText(file));
            file = Path.Combine(root, "Assets", "Resources", "Deployment", "AppConfig.json");
            string key = File.Exists(file) ? (string)((JObject)ParseJson(File.ReadAllText(file)))["ServerAuthToken"] : null;
            if (!string.IsNullOrEmpty(key)) ApiKey = key;
            if (CdnRoot == null && Directory.Exists(Path.Combine(root, "Assets", "Bundles"))) CdnRoot = Path.Combine(root, "Assets", "Bundles");
        }

        public void Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { listener.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { listener.Close(); continue; }
                _listener = listener;
                Port = p;
                break;
            }
            Task.Run(Loop);
        }

        public void Stop()
        {
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null) { listener.Stop(); listener.Close(); }
        }

        public void Dispose() { Stop(); }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private class ApiError : Exception
        {
            public readonly int Status; public readonly string Code;
            public ApiError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string method = ctx.Request.HttpMethod;
            string path = ctx.Request.Url.AbsolutePath;
            if (path.Length > 1) path = path.TrimEnd('/');
            Log?.Invoke(method + " " + ctx.Request.Url.PathAndQuery);
            try
            {
                if (path.StartsWith("/cdn/")) { Cdn(ctx, method, path.Substring(5)); return; }
                if (path.StartsWith("/signalfox/")) { SignalFox(ctx, method, path.Substring(11)); return; }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject data;
                lock (_gate) data = Rest(ctx.Request, method, path, body);
                Send(ctx, 200, Envelope(true, 200, data, null));
            }
            catch (ApiError e)
            {
                Send(ctx, e.Status, Envelope(false, e.Status, null, new JObject { ["kind"] = "error", ["code"] = e.Code, ["message"] = e.Message }));
            }
            catch (Exception e)
            {
                Send(ctx, 500, Envelope(false, 500, null, new JObject { ["kind"] = "error", ["code"] = "INTERNAL_ERROR", ["message"] = e.Message }));
            }
        }

        private JObject Rest(HttpListenerRequest req, string method, string path, string body)
        {
            bool deprecated = DeprecatedApiKeys.Contains(req.Headers["X-API-KEY"]);
            if (deprecated && path != "/status" && path != "/users")
                throw new ApiError(403, "DEPRECATED_API_KEY", "This version of the game is out of date. Please update it.");
            if (!deprecated && !string.IsNullOrEmpty(ApiKey) && req.Headers["X-API-KEY"] != ApiKey)
                throw new ApiError(403, "INVALID_API_KEY", "X-API-KEY is missing or wrong");
            Match item = Regex.Match(path, "^/(gifts|requests)/([0-9]+)$");
            if (item.Success && method == "DELETE")
                return DeleteGift(SessionUser(req), item.Groups[1].Value == "requests", int.Parse(item.Groups[2].Value));
            switch (method + " " + path)
            {
                case "GET /status": return new JObject { ["kind"] = "status", ["updated"] = Stamp(DateTime.UtcNow) };
                case "POST /users": return CreateUser();
                case "PUT /users/me": return UpdateUser(TokenUser(req), BodyObject(body));
                case "POST /session": return StartSession(TokenUser(req), BodyObject(body));
                case "POST /events": return PostEvents(SessionUser(req), body);
                case "PUT /userdata": return PutUserData(SessionUser(req), BodyObject(body));
                case "POST /purchases": return PostPurchase(SessionUser(req), BodyObject(body));
                case "GET /gifts": return GiftList(SessionUser(req), false);
                case "GET /requests": return GiftList(SessionUser(req), true);
                case "POST /gifts": return SendGift(SessionUser(req), false, BodyObject(body));
                case "POST /requests": return SendGift(SessionUser(req), true, BodyObject(body));
                case "GET /friends": return FriendList(SessionUser(req));
            }
            if (EndpointMap.ContainsValue(path) || item.Success) throw new ApiError(405, "METHOD_NOT_ALLOWED", method + " " + path);
            throw new ApiError(404, "NOT_FOUND", path);
        }

        // ---- auth ----

        private static string Bearer(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"] ?? string.Empty;
            return auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : string.Empty;
        }

        private UserRecord TokenUser(HttpListenerRequest req)
        {
            string token = Bearer(req);
            // In place of the backend's check of a Facebook token, the Facebook stand-in's "fb:<id>" names the user with that Facebook id.
            UserRecord user = token.Length == 0 ? null : _users.Find(u => u.Token == token || u.FacebookId.Length > 0 && token == "fb:" + u.FacebookId);
            if (user == null) throw new ApiError(401, "INVALID_TOKEN", "Unknown user token");
            return user;
        }

        private UserRecord SessionUser(HttpListenerRequest req)
        {
            SessionRecord session;
            if (!_sessions.TryGetValue(Bearer(req), out session)) throw new ApiError(401, "INVALID_TOKEN", "Unknown session token");
            if (session.Expires <= DateTime.UtcNow) throw new ApiError(401, "EXPIRED_TOKEN", "Session token expired");
            return _users.Find(u => u.Id == session.UserId);
        }

        // ---- handlers (called under _gate) ----

        private JObject CreateUser()
        {
            UserRecord user = new UserRecord { Id = _users.Count + 1, Token = NewToken(), Created = DateTime.UtcNow };
            user.Updated = user.Created;
            _users.Add(user);
            return UserJson(user);
        }

        // Body: Mitosis.UserData {name, email, facebookId, devices[]}.
        private JObject UpdateUser(UserRecord user, JObject body)
        {
            user.Name = (string)body["name"] ?? user.Name;
            user.Email = (string)body["email"] ?? user.Email;
            user.FacebookId = (string)body["facebookId"] ?? user.FacebookId;
            foreach (JToken device in body["devices"] as JArray ?? new JArray())
                if (!user.Devices.Any(d => (string)d["id"] == (string)device["id"])) user.Devices.Add(device);
            user.Updated = DateTime.UtcNow;
            return UserJson(user);
        }

        // UserEndpoint.Response.
        private static JObject UserJson(UserRecord user)
        {
            return new JObject
            {
                ["kind"] = "auth.user", ["id"] = user.Id.ToString(), ["etag"] = string.Empty, ["updated"] = Stamp(user.Updated),
                ["created"] = Stamp(user.Created), ["token"] = user.Token, ["enabled"] = true,
                ["devices"] = new JArray(user.Devices.Select(d => (string)d["id"])), ["skus"] = new JArray(),
            };
        }

        // Body: Mitosis.DeviceData. Answers MiderelSessionEndpointModel.MiderelResponse.
        private JObject StartSession(UserRecord user, JObject device)
        {
            SessionRecord session = new SessionRecord { Token = NewToken(), UserId = user.Id, Created = DateTime.UtcNow, Device = device };
            session.Expires = session.Created + SessionLifetime;
            _sessions[session.Token] = session;
            if (!string.IsNullOrEmpty((string)device["id"]) && !user.Devices.Any(d => (string)d["id"] == (string)device["id"])) user.Devices.Add(device);
            return new JObject
            {
                ["kind"] = "auth.session", ["id"] = _sessions.Count.ToString(), ["etag"] = string.Empty, ["updated"] = Stamp(session.Created),
                ["token"] = session.Token, ["created"] = Stamp(session.Created), ["expires"] = Stamp(session.Expires), ["device"] = device,
                ["user"] = new JObject
                {
                    ["enabled"] = true, ["id"] = user.Id, ["created"] = Stamp(user.Created), ["updated"] = Stamp(user.Updated),
                    ["devices"] = new JArray(user.Devices.Select(d => (string)d["id"])), ["skus"] = new JArray(), ["lastActive"] = Stamp(session.Created),
                },
                ["gameData"] = GameData.DeepClone(),
                ["gifts"] = new JArray(Inbox(user, false).Select(GiftJson)),
                ["requests"] = new JArray(Inbox(user, true).Select(GiftJson)),
                ["manifests"] = JArray.FromObject(Manifests),
                ["playerData"] = PlayerDataJson(user),
            };
        }

        // Body: EventSender's batch, a JSON array of {name, timestamp, data}; or one object, the crash
        // report NetworkManager.SendErrorLog posts ({userId, crashStack, device, ...}), kept as an "error" event.
        private JObject PostEvents(UserRecord user, string body)
        {
            JToken parsed = ParseJson(body);
            JArray batch = parsed as JArray;
            if (parsed is JObject report)
                batch = new JArray(new JObject { ["name"] = (string)report["name"] ?? "error", ["timestamp"] = Stamp(DateTime.UtcNow), ["data"] = report });
            if (batch == null) throw new ApiError(400, "BAD_REQUEST", "Expected a JSON array of events");
            foreach (JToken e in batch)
                _events.Add(new EventRecord { UserId = user.Id, Name = (string)e["name"], Timestamp = (string)e["timestamp"], Data = e["data"] });
            return new JObject { ["kind"] = "match.events", ["updated"] = Stamp(DateTime.UtcNow), ["totalCount"] = batch.Count };
        }

        // Body: UserDataEndpoint.Response {data: MiderelPlayerModel}; the data comes back in the next session's playerData.
        private JObject PutUserData(UserRecord user, JObject body)
        {
            JToken data = body["data"];
            if (data == null || data.Type != JTokenType.Object) throw new ApiError(400, "BAD_REQUEST", "Expected {\"data\": {...}}");
            user.PlayerData = data;
            return PlayerDataJson(user);
        }

        private static JObject PlayerDataJson(UserRecord user)
        {
            return new JObject { ["kind"] = "match.player_data", ["id"] = user.Id.ToString(), ["data"] = user.PlayerData?.DeepClone() };
        }

        // Body: PurchaseEndpoint.Request {receipt}; a Unity IAP receipt's TransactionID / productId are read when it is JSON.
        private JObject PostPurchase(UserRecord user, JObject body)
        {
            string receipt = (string)body["receipt"];
            if (string.IsNullOrEmpty(receipt)) throw new ApiError(400, "INVALID_RECEIPT", "No receipt");
            JObject parsed = null;
            try { parsed = ParseJson(receipt) as JObject; } catch (ApiError) { }
            PurchaseRecord purchase = new PurchaseRecord
            {
                UserId = user.Id, Receipt = receipt, Received = DateTime.UtcNow, OrderId = "order-" + (_purchases.Count + 1),
                TransactionId = (string)parsed?["TransactionID"] ?? Guid.NewGuid().ToString("N"),
                ProductId = (string)parsed?["productId"] ?? (string)parsed?["ProductId"] ?? string.Empty,
            };
            _purchases.Add(purchase);
            return new JObject
            {
                ["kind"] = "match.purchaseData", ["id"] = purchase.OrderId, ["updated"] = Stamp(purchase.Received), ["totalCount"] = 1,
                ["items"] = new JArray(new JObject
                {
                    ["quantity"] = 1, ["bundleId"] = string.Empty, ["orderId"] = purchase.OrderId,
                    ["transactionId"] = purchase.TransactionId, ["productId"] = purchase.ProductId,
                }),
            };
        }

        // Body: GiftsEndpointModel.Request {recipient, quantity, item, message}. Answers the new GiftResponseModel.
        private JObject SendGift(UserRecord sender, bool isRequest, JObject body)
        {
            int recipient = (int?)body["recipient"] ?? 0;
            if (_users.Find(u => u.Id == recipient) == null) throw new ApiError(404, "USER_NOT_FOUND", "No user " + recipient);
            if (string.IsNullOrEmpty((string)body["item"])) throw new ApiError(400, "BAD_REQUEST", "No item");
            GiftRecord gift = new GiftRecord
            {
                Id = _nextGiftId++, IsRequest = isRequest, SenderId = sender.Id, RecipientId = recipient, Created = DateTime.UtcNow,
                Item = (string)body["item"], Quantity = Math.Max(1, (int?)body["quantity"] ?? 0), Message = (string)body["message"] ?? string.Empty,
            };
            _gifts.Add(gift);
            return GiftJson(gift);
        }

        // The recipient takes a gift or request out of the inbox; answers the rest of that inbox.
        private JObject DeleteGift(UserRecord user, bool isRequest, int id)
        {
            GiftRecord gift = _gifts.Find(g => g.Id == id && g.IsRequest == isRequest && g.RecipientId == user.Id);
            if (gift == null) throw new ApiError(404, "NOT_FOUND", (isRequest ? "No request " : "No gift ") + id);
            _gifts.Remove(gift);
            return GiftList(user, isRequest);
        }

        // GiftsEndpointModel.GiftListResponse of the user's inbox.
        private JObject GiftList(UserRecord user, bool isRequest)
        {
            List<GiftRecord> inbox = Inbox(user, isRequest);
            return new JObject
            {
                ["kind"] = isRequest ? "match.requestList" : "match.giftList", ["created"] = Stamp(DateTime.UtcNow),
                ["updated"] = Stamp(DateTime.UtcNow), ["deleted"] = false, ["totalCount"] = inbox.Count,
                ["items"] = new JArray(inbox.Select(GiftJson)),
            };
        }

        private List<GiftRecord> Inbox(UserRecord user, bool isRequest)
        {
            return _gifts.FindAll(g => g.RecipientId == user.Id && g.IsRequest == isRequest);
        }

        private JObject GiftJson(GiftRecord g)
        {
            return new JObject
            {
                ["kind"] = g.IsRequest ? "match.request" : "match.gift", ["id"] = g.Id.ToString(), ["created"] = Stamp(g.Created),
                ["updated"] = Stamp(g.Created), ["sender"] = Who(g.SenderId), ["recipient"] = Who(g.RecipientId),
                ["quantity"] = g.Quantity, ["item"] = g.Item, ["message"] = g.Message,
            };
        }

        private JObject Who(int id)
        {
            return new JObject { ["id"] = id, ["name"] = _users.Find(u => u.Id == id)?.Name ?? string.Empty, ["icon"] = string.Empty };
        }

        // FriendsEndpointModel.FriendsListResponseModel: a gift (request) can be sent while none from this user is waiting.
        // In place of Facebook's friend graph, users with a Facebook id are friends of each other (besides MakeFriends).
        private JObject FriendList(UserRecord user)
        {
            JArray items = new JArray();
            foreach (UserRecord friend in _users.Where(u => _friends.Contains((user.Id, u.Id)) || user.FacebookId.Length > 0 && u.FacebookId.Length > 0 && u.FacebookId != user.FacebookId))
            {
                items.Add(new JObject
                {
                    ["id"] = friend.Id, ["name"] = friend.Name, ["icon"] = string.Empty,
                    ["canSendGift"] = !_gifts.Any(g => !g.IsRequest && g.SenderId == user.Id && g.RecipientId == friend.Id),
                    ["canSendRequest"] = !_gifts.Any(g => g.IsRequest && g.SenderId == user.Id && g.RecipientId == friend.Id),
                });
            }
            return new JObject { ["kind"] = "match.friendList", ["updated"] = Stamp(DateTime.UtcNow), ["totalCount"] = items.Count, ["items"] = items };
        }

        // ---- outside the envelope ----

        // SignalFoxManager posts "[ {event} ]" to <base><table>/.
        private void SignalFox(HttpListenerContext ctx, string method, string table)
        {
            if (method != "POST") { SendRaw(ctx, 405, "text/plain", Encoding.UTF8.GetBytes("POST only")); return; }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JToken parsed = ParseJson(body);
            IEnumerable<JToken> events = parsed is JArray array ? array : new[] { parsed };
            int count;
            lock (_gate)
            {
                foreach (JToken e in events) _signalFox.Add(new SignalFoxRecord { Table = table, Authorization = ctx.Request.Headers["Authorization"], Data = e });
                count = _signalFox.Count;
            }
            SendRaw(ctx, 200, "application/json", Encoding.UTF8.GetBytes(new JObject { ["success"] = true, ["count"] = count }.ToString(Formatting.None)));
        }

        private void Cdn(HttpListenerContext ctx, string method, string relative)
        {
            byte[] bytes = null;
            if (CdnRoot != null && (method == "GET" || method == "HEAD"))
            {
                string root = Path.GetFullPath(CdnRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(relative)));
                if (full.StartsWith(root) && File.Exists(full)) bytes = File.ReadAllBytes(full);
                else if (full.StartsWith(root) && Directory.Exists(full))
                {
                    MemoryStream zip = new MemoryStream();
                    ZipFile.CreateFromDirectory(full, zip);
                    bytes = zip.ToArray();
                }
            }
            if (bytes == null) SendRaw(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            else SendRaw(ctx, 200, "application/octet-stream", bytes);
        }

        // ---- plumbing ----

        private static JObject Envelope(bool success, int status, JObject data, JObject error)
        {
            return new JObject
            {
                ["success"] = success, ["status"] = status, ["data"] = data, ["error"] = error,
                ["apiVersion"] = "stand-in", ["environment"] = "local", ["traceId"] = Guid.NewGuid().ToString("N"),
            };
        }

        private static void Send(HttpListenerContext ctx, int status, JObject json)
        {
            SendRaw(ctx, status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        private static void SendRaw(HttpListenerContext ctx, int status, string contentType, byte[] bytes)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = bytes.Length;
                if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }

        // Dates stay strings, so stored player data goes back exactly as it came.
        private static JToken ParseJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ApiError(400, "BAD_REQUEST", "Empty body");
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(reader);
            }
            catch (JsonException e) { throw new ApiError(400, "BAD_REQUEST", e.Message); }
        }

        private static JObject BodyObject(string body)
        {
            JObject obj = ParseJson(body) as JObject;
            if (obj == null) throw new ApiError(400, "BAD_REQUEST", "Expected a JSON object");
            return obj;
        }

        // UTC without a zone suffix, as ServerTimeEstimator's DateTime.Parse reads it back unchanged.
        private static string Stamp(DateTime utc) { return utc.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }

        private static string NewToken() { return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"); }
    }
}
