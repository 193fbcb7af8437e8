// Stand-in for the face-recognition scanner (a device, not the real one) that the front biometric plugin (007) drives
// over its ISAPI HTTP API with Digest authentication: device info (ping), clock, attendance mode and check-in/check-out
// buttons, users, cards, the face library (faces uploaded as images, searched, downloaded) and the access events.
// A person at the device is its front panel: Present(image or card, button) recognises the face (the face model is the
// image's SHA-256) or the card and records an access event with the button pressed (when that button is set up).
// Over HTTP the panel is POST /panel?button=checkIn[&card=N] with the face image as the body.
// Started from Servers.exe it loads facescanner-seed.json (login, clock, users with faces).
// Authentication: a request with a Digest Authorization header must carry valid credentials. A request without one is
// challenged only when RequireDigest is set: Mono's HttpClient cannot answer a Digest challenge (its digest code throws
// InvalidProgramException in this Mono build), so under Mono the device runs with its authentication off.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Biometric
{
    public class FaceScannerServer : TcpStandIn
    {
        private const string Realm = "DS-K1T-standin";
        private static readonly string[] Modes = { "disable", "manual", "auto", "manualAndAuto" };
        private readonly HashSet<string> _nonces = new HashSet<string>();
        private readonly object _lock = new object();
        private TimeSpan _clockOffset;

        public override string Name => "facescanner";
        public string Login { get; set; } = "admin";
        public string Password { get; set; } = "scanner-pass";
        public bool RequireDigest { get; set; }
        /// <summary>Users by employee number (the plugin uses the card number).</summary>
        public Dictionary<string, JObject> Users { get; } = new Dictionary<string, JObject>();
        /// <summary>Card number -> employee number.</summary>
        public Dictionary<string, string> Cards { get; } = new Dictionary<string, string>();
        /// <summary>Face images by employee number (FPID).</summary>
        public Dictionary<string, byte[]> Faces { get; } = new Dictionary<string, byte[]>();
        public string AttendanceMode { get; private set; } = "disable";
        /// <summary>Attendance buttons ("checkIn", "checkOut"...) that are enabled, with their labels.</summary>
        public Dictionary<string, string> Buttons { get; } = new Dictionary<string, string>();
        public List<JObject> Events { get; } = new List<JObject>();
        /// <summary>Every authenticated request as "METHOD path".</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        /// <summary>The device's clock (its own, set by the time call).</summary>
        public DateTimeOffset Clock
        {
            get => DateTimeOffset.Now + _clockOffset;
            set => _clockOffset = value - DateTimeOffset.Now;
        }

        public override void Start(int port)
        {
            if (Assembly.GetEntryAssembly()?.GetName().Name == "Servers")
            {
                var seed = JObject.Parse(File.ReadAllText(AcsServer.SeedFile("facescanner-seed.json")));
                Login = (string)seed["Login"];
                Password = (string)seed["Password"];
                Clock = (DateTimeOffset)seed["Clock"];
                foreach (JObject user in seed["Users"])
                    AddUser((string)user["EmployeeNo"], (string)user["Name"], Encoding.UTF8.GetBytes((string)user["Face"]));
            }
            base.Start(port);
        }

        public void AddUser(string employeeNo, string name, byte[] face)
        {
            lock (_lock)
            {
                Users[employeeNo] = new JObject { ["employeeNo"] = employeeNo, ["name"] = name, ["userType"] = "normal" };
                if (face != null) Faces[employeeNo] = face;
            }
        }

        /// <summary>A person at the device: shows a face (or a card) and presses a button. Returns the access event recorded.</summary>
        public JObject Present(byte[] face, string card, string button)
        {
            lock (_lock)
            {
                var model = face == null ? null : Model(face);
                var employeeNo = card != null ? (Cards.TryGetValue(card, out var owner) ? owner : null)
                    : Faces.Where(f => Model(f.Value) == model).Select(f => f.Key).FirstOrDefault();
                var manual = AttendanceMode == "manual" || AttendanceMode == "manualAndAuto";
                var info = new JObject
                {
                    ["major"] = 5,
                    // 75/76: face authentication passed/failed; 1/9: valid/unknown card
                    ["minor"] = card != null ? (employeeNo != null ? 1 : 9) : (employeeNo != null ? 75 : 76),
                    ["time"] = Clock.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    ["serialNo"] = Events.Count + 1,
                    ["attendanceStatus"] = manual && button != null && Buttons.ContainsKey(button) ? button : "undefined"
                };
                if (employeeNo != null)
                {
                    info["employeeNoString"] = employeeNo;
                    info["name"] = Users[employeeNo]["name"] ?? Users[employeeNo]["Name"];
                }
                Events.Add(info);
                return info;
            }
        }

        protected override (int, string, string) Answer(StandInRequest request, out string[] headers)
        {
            headers = new string[0];
            if (request.Path == "panel")
            {
                var info = Present(request.RawBody.Length > 0 ? request.RawBody : null, request.QueryString["card"], request.QueryString["button"]);
                return (200, "application/json", info.ToString(Formatting.None));
            }
            if ((RequireDigest || request.Headers["Authorization"] != null) && !Authorized(request))
            {
                string nonce;
                lock (_nonces) _nonces.Add(nonce = Guid.NewGuid().ToString("N"));
                headers = new[] { $"WWW-Authenticate: Digest realm=\"{Realm}\", qop=\"auth\", nonce=\"{nonce}\", algorithm=MD5" };
                return Status(401, 4, "Invalid Operation", "notAuthenticated");
            }
            Requests.Enqueue(request.HttpMethod + " " + request.Path);
            var body = request.Body.TrimStart().StartsWith("{") ? JObject.Parse(request.Body) : new JObject();
            lock (_lock)
                switch (request.HttpMethod + " " + request.Path)
                {
                    case "GET ISAPI/System/deviceInfo":
                        return (200, "application/xml", $"<DeviceInfo><deviceName>Face scanner</deviceName><model>{Realm}</model><serialNumber>{Address}</serialNumber></DeviceInfo>");
                    case "GET ISAPI/System/time":
                        return Json(new { Time = new { timeMode = "manual", localTime = Clock.ToString("yyyy-MM-ddTHH:mm:sszzz") } });
                    case "PUT ISAPI/System/time":
                        Clock = DateTimeOffset.Parse((string)Field(Field(body, "Time"), "localTime"));
                        return Status(200, 1, "OK", "ok");
                    case "PUT ISAPI/AccessControl/AttendanceMode":
                        var mode = (string)Field(Field(body, "AttendanceMode"), "mode");
                        if (!Modes.Contains(mode)) return Status(400, 6, "Invalid Content", "badParameters");
                        AttendanceMode = mode;
                        return Status(200, 1, "OK", "ok");
                    case "PUT ISAPI/AccessControl/AttendanceStatus":
                        var attendance = Field(body, "Attendance");
                        var status = (string)Field(attendance, "AttendanceStatus");
                        if (string.IsNullOrEmpty(status)) return Status(400, 6, "Invalid Content", "badParameters");
                        if ((bool)Field(attendance, "Enable")) Buttons[status] = (string)Field(attendance, "Label");
                        else Buttons.Remove(status);
                        return Status(200, 1, "OK", "ok");
                    case "POST ISAPI/AccessControl/UserInfo/Record":
                        var user = (JObject)Field(body, "UserInfo");
                        var employeeNo = (string)Field(user, "EmployeeNo");
                        if (string.IsNullOrEmpty(employeeNo)) return Status(400, 6, "Invalid Content", "badParameters");
                        if (Users.ContainsKey(employeeNo)) return Status(400, 6, "Invalid Content", "employeeNoAlreadyExist");
                        Users[employeeNo] = user;
                        return Status(200, 1, "OK", "ok");
                    case "POST ISAPI/AccessControl/UserInfo/Search":
                        var cond = Field(body, "UserInfoSearchCond");
                        return Json(new { UserInfoSearch = Page(Users.Keys.Select(no => (object)new { employeeNo = no, name = (string)Users[no]["name"] ?? (string)Users[no]["Name"] }), cond, "UserInfo") });
                    case "POST ISAPI/AccessControl/CardInfo/Record":
                        var cardInfo = Field(body, "CardInfo");
                        var cardNo = (string)Field(cardInfo, "CardNo");
                        if (!Users.ContainsKey((string)Field(cardInfo, "EmployeeNo") ?? "")) return Status(400, 6, "Invalid Content", "employeeNoNotExist");
                        if (string.IsNullOrEmpty(cardNo) || Cards.ContainsKey(cardNo)) return Status(400, 6, "Invalid Content", "cardNoAlreadyExist");
                        Cards[cardNo] = (string)Field(cardInfo, "EmployeeNo");
                        return Status(200, 1, "OK", "ok");
                    case "POST ISAPI/Intelligent/FDLib/FDSearch":
                        var fpid = (string)Field(body, "FPID");
                        var matches = Faces.Where(f => fpid == null || f.Key == fpid)
                            .Select(f => (object)new { FPID = f.Key, FaceURL = $"{Address}LOCALS/pic/face/{f.Key}.jpg", ModelData = Model(f.Value) });
                        return Json(Page(matches, body, "MatchList"));
                    case "PUT ISAPI/Intelligent/FDLib/FDSetUp":
                        var parts = Multipart(request);
                        var record = JObject.Parse(Encoding.UTF8.GetString(parts["FaceDataRecord"]));
                        var owner = (string)Field(record, "FPID");
                        if (!parts.ContainsKey("img") || parts["img"].Length == 0) return Status(400, 6, "Invalid Content", "badParameters");
                        if (!Users.ContainsKey(owner ?? "")) return Status(400, 6, "Invalid Content", "employeeNoNotExist");
                        Faces[owner] = parts["img"];
                        return Status(200, 1, "OK", "ok");
                    case "POST ISAPI/AccessControl/AcsEvent":
                        var eventCond = Field(body, "AcsEventCond");
                        var from = (int?)Field(eventCond, "BeginSerialNo") ?? 0;
                        return Json(new { AcsEvent = Page(Events.Where(e => (int)e["serialNo"] >= from), eventCond, "InfoList") });
                }
            if (request.HttpMethod == "GET" && request.Path.StartsWith("LOCALS/pic/face/"))
            {
                var no = Path.GetFileNameWithoutExtension(request.Path);
                lock (_lock)
                    if (Faces.TryGetValue(no, out var image))
                    {
                        request.ReplyBytes = image;
                        return (200, "image/jpeg", null);
                    }
            }
            return Status(404, 4, "Invalid Operation", "notSupport");
        }

        /// <summary>RFC 2617 Digest check of the Authorization header against Login/Password and a nonce this device gave.</summary>
        private bool Authorized(StandInRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Digest ")) return false;
            var p = header.Substring(7).Split(',').Select(x => x.Trim().Split(new[] { '=' }, 2)).Where(x => x.Length == 2)
                .ToDictionary(x => x[0], x => x[1].Trim('"'));
            string Get(string key) => p.TryGetValue(key, out var v) ? v : "";
            lock (_nonces)
                if (!_nonces.Contains(Get("nonce"))) return false;
            var ha1 = Md5($"{Login}:{Realm}:{Password}");
            var ha2 = Md5($"{request.HttpMethod}:{Get("uri")}");
            var expected = Get("qop") == "" ? Md5($"{ha1}:{Get("nonce")}:{ha2}") : Md5($"{ha1}:{Get("nonce")}:{Get("nc")}:{Get("cnonce")}:{Get("qop")}:{ha2}");
            return Get("username") == Login && Get("response") == expected;
        }

        /// <summary>The device's search answer: one page of the items (position, max results) under the list's name.</summary>
        private static JObject Page(IEnumerable<object> items, JToken cond, string listName)
        {
            var all = items.ToList();
            var position = (int?)Field(cond, "SearchResultPosition") ?? 0;
            var page = all.Skip(position).Take((int?)Field(cond, "MaxResults") ?? 30).ToList();
            var result = new JObject
            {
                ["searchID"] = Field(cond, "SearchID"),
                ["responseStatusStrg"] = page.Count == 0 ? "NO MATCH" : position + page.Count < all.Count ? "MORE" : "OK",
                ["numOfMatches"] = page.Count, ["totalMatches"] = all.Count
            };
            if (page.Count > 0) result[listName] = JArray.FromObject(page);
            return result;
        }

        private static Dictionary<string, byte[]> Multipart(StandInRequest request)
        {
            var boundary = "--" + request.Headers["Content-Type"].Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var latin = Encoding.GetEncoding("ISO-8859-1");
            var parts = new Dictionary<string, byte[]>();
            foreach (var part in latin.GetString(request.RawBody).Split(new[] { boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                var name = part.Substring(0, split).Split(';').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("name="))?.Substring(5).Trim('"');
                var content = part.Substring(split + 4);
                if (name != null) parts[name] = latin.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
            }
            return parts;
        }

        /// <summary>A JSON field by name in any case (the device reads camelCase, the plugin writes PascalCase).</summary>
        private static JToken Field(JToken token, string name) => (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        /// <summary>The face model the device computes from a face image.</summary>
        private static string Model(byte[] image)
        {
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(image));
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static (int, string, string) Json(object reply) => (200, "application/json", JsonConvert.SerializeObject(reply));

        private static (int, string, string) Status(int http, int code, string text, string sub) =>
            (http, "application/json", JsonConvert.SerializeObject(new { statusCode = code, statusString = text, subStatusCode = sub }));
    }
}
