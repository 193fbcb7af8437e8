// Stand-in for the biometric access-control (ACS) server's REST API (not the real service), for plugins 006 and 007:
// JWT login and refresh, employees, fingerprints, faces, events, roles, organisations, servers, org units, zones,
// controllers and time sheets, kept in memory. Its licence answers are a licence server's: it always refuses (no device
// licence is ever held, licence update/token/free licence are refused). An account reaches the employees of the organisations
// it has access to (org_access) only. Started from Servers.exe it loads acs-seed.json: the accounts the plugins log in
// with (front settings, service, registration admin, old-server token, a chain account) and two organisations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Biometric
{
    public class AcsServer : TcpStandIn
    {
        private readonly byte[] _secret = new byte[32];
        private readonly Dictionary<string, List<JObject>> _data = new Dictionary<string, List<JObject>>();
        private int _lastId;

        public override string Name => "acs";
        public TimeSpan AccessLifetime { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan RefreshLifetime { get; set; } = TimeSpan.FromDays(1);
        /// <summary>Every request as "METHOD path", in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        /// <summary>Collections and the status their POST and DELETE answer with (the client compares them).</summary>
        private static readonly Dictionary<string, (int Post, int Delete)> Collections = new Dictionary<string, (int, int)>
        {
            ["acl/employee"] = (201, 204), ["acl/fingerprint"] = (200, 204), ["acl/face"] = (201, 204), ["acl/event"] = (201, 204),
            ["acl/role"] = (201, 204), ["controllers"] = (201, 204), ["controllers/model"] = (201, 204), ["controllers/type"] = (201, 204),
            ["org_auth/dealer"] = (201, 200), ["org_auth/org_access"] = (201, 200), ["org_auth/organization"] = (200, 200),
            ["org_auth/server"] = (201, 200), ["org_auth/user"] = (201, 200), ["org_structure/org_unit"] = (200, 200),
            ["org_structure/zone"] = (200, 200), ["access_log/time_sheet_record"] = (200, 200),
        };

        public AcsServer()
        {
            new RNGCryptoServiceProvider().GetBytes(_secret);
            foreach (var name in Collections.Keys) _data[name] = new List<JObject>();
        }

        public override void Start(int port)
        {
            if (Assembly.GetEntryAssembly()?.GetName().Name == "Servers")
                Seed(JObject.Parse(File.ReadAllText(SeedFile("acs-seed.json"))));
            base.Start(port);
        }

        /// <summary>Adds the items of each collection named in the JSON ({"acl/employee": [...], "org_auth/user": [{"UserName","Password"}]}).</summary>
        public void Seed(JObject seed)
        {
            foreach (var property in seed.Properties())
                foreach (JObject item in property.Value)
                    Add(property.Name, item);
        }

        public JObject Add(string collection, object item)
        {
            lock (_data)
            {
                var entry = JObject.FromObject(item);
                entry["Id"] = ++_lastId;
                _data[collection].Add(entry);
                return entry;
            }
        }

        public List<JObject> Items(string collection)
        {
            lock (_data) return _data[collection].ToList();
        }

        protected override (int, string, string) Answer(StandInRequest request)
        {
            var path = request.Path;
            var body = request.Body;
            Requests.Enqueue(request.HttpMethod + " " + path);
            var input = string.IsNullOrWhiteSpace(body) ? new JObject() : JToken.Parse(body) as JObject ?? new JObject();
            switch (path)
            {
                case "token":
                    var user = Items("org_auth/user").FirstOrDefault(u => (string)u["UserName"] == (string)input["username"] && (string)u["Password"] == (string)input["password"]);
                    return user == null ? Json(401, new { detail = "No active account found with the given credentials" })
                        : Json(200, new { access = Jwt((int)user["Id"], "access", AccessLifetime), refresh = Jwt((int)user["Id"], "refresh", RefreshLifetime) });
                case "token/refresh":
                    var claims = Verify((string)(input["token"] ?? input["refresh"]), "refresh");
                    return claims == null ? Json(401, new { detail = "Token is invalid or expired" })
                        : Json(200, new { access = Jwt((int)claims["user_id"], "access", AccessLifetime) });
                case "token_by_license":
                    return Json(403, new { detail = "licence refused" });
                case "create_user":
                    // needs a licence token, which the licence server never gives
                    return Json(401, new { detail = "licence token required" });
            }
            var bearer = request.Headers["Authorization"] ?? "";
            var caller = bearer.StartsWith("Bearer ") ? Verify(bearer.Substring(7), "access") : null;
            if (caller == null)
                return Json(401, new { detail = "Given token not valid for any token type" });

            var segments = path.Split('/');
            if (path.StartsWith("device_license/license"))
                return segments.Length > 2 ? Json(404, new { detail = "Not found." }) : Json(200, new object[0]);
            if (path.EndsWith("/update_licenses") || path.StartsWith("controllers/free_license/"))
                return Json(403, new { detail = "licence refused" });
            if (path.StartsWith("access_log/time_sheet_record/") && path.EndsWith("/close"))
                return Patch("access_log/time_sheet_record", segments[2], new JObject { ["Closed"] = true });

            var collection = Collections.Keys.Where(c => path == c || path.StartsWith(c + "/")).OrderByDescending(c => c.Length).FirstOrDefault();
            if (collection == null)
                return Json(404, new { detail = "Not found." });
            var id = path.Length > collection.Length ? path.Substring(collection.Length + 1) : null;
            var query = request.QueryString;
            // employees belong to their organisation: an account reaches those of the organisations it has access to
            var orgs = Items("org_auth/org_access").Where(a => (int?)a["User"] == (int)caller["user_id"]).Select(a => (int?)a["Org"]).ToList();
            if (collection == "acl/employee" && id != null && Find(collection, id) is JObject employee && !orgs.Contains((int?)employee["Org"]))
                return Json(404, new { detail = "Not found." });
            switch (request.HttpMethod)
            {
                case "GET" when id == null:
                    var list = Items(collection);
                    if (collection == "acl/face" && !string.IsNullOrEmpty(query["controllerId"]))
                        list = list.Where(f => (string)f["ControllerId"] == query["controllerId"]).ToList();
                    if (collection == "acl/employee")
                        list = list.Where(e => orgs.Contains((int?)e["Org"])).ToList();
                    return Json(200, list);
                case "GET":
                    var found = Find(collection, id);
                    return found == null ? Json(404, new { detail = "Not found." }) : Json(200, found);
                case "POST" when id == null:
                    var error = Check(collection, input);
                    if (error != null)
                        return Json(400, new { detail = error });
                    input.Remove("Id");
                    if (collection == "acl/face")
                        input["ControllerId"] = query["controllerId"];
                    return Json(Collections[collection].Post, Add(collection, input));
                case "PUT":
                case "PATCH":
                    if (request.HttpMethod == "PUT" && Find(collection, id) is JObject old)
                        foreach (var property in old.Properties().Where(p => p.Name != "Id").ToList()) old.Remove(property.Name);
                    return Patch(collection, id, input);
                case "DELETE":
                    lock (_data)
                        return _data[collection].Remove(Find(collection, id)) ? (Collections[collection].Delete, "application/json", "") : Json(404, new { detail = "Not found." });
            }
            return Json(405, new { detail = "Method not allowed" });
        }

        /// <summary>The rules the server keeps: one employee per card in an organisation, and fingerprints and faces belong to an employee.</summary>
        private string Check(string collection, JObject input)
        {
            var employees = Items("acl/employee");
            if (collection == "acl/employee" && employees.Any(e => (string)e["Card"] == (string)input["Card"] && (int?)e["Org"] == (int?)input["Org"]))
                return "employee with this card already exists";
            if ((collection == "acl/fingerprint" || collection == "acl/face") && employees.All(e => (int)e["Id"] != (int?)input["Owner"]))
                return "owner does not exist";
            return null;
        }

        /// <summary>An item by id (users also by name).</summary>
        private JObject Find(string collection, string id) =>
            Items(collection).FirstOrDefault(i => (string)i["Id"] == id || collection == "org_auth/user" && (string)i["UserName"] == id);

        private (int, string, string) Patch(string collection, string id, JObject input)
        {
            lock (_data)
            {
                var item = Find(collection, id);
                if (item == null)
                    return Json(404, new { detail = "Not found." });
                input.Remove("Id");
                item.Merge(input, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                return Json(200, item);
            }
        }

        private static (int, string, string) Json(int status, object reply) => (status, "application/json", JsonConvert.SerializeObject(reply));

        private string Jwt(int userId, string type, TimeSpan lifetime)
        {
            var header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                token_type = type, user_id = userId, jti = Guid.NewGuid().ToString("N"),
                exp = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds()
            })));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        /// <summary>The token's claims if its signature, type and expiry are good, else null.</summary>
        private JObject Verify(string jwt, string type)
        {
            var parts = jwt?.Split('.');
            if (parts?.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2])
                return null;
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
            return (string)claims["token_type"] == type && (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }

        private string Sign(string data)
        {
            using (var hmac = new HMACSHA256(_secret))
                return Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>A seed file of this folder: beside the program, or in stubs/Servers/Biometric above it.</summary>
        public static string SeedFile(string file)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                foreach (var path in new[] { Path.Combine(dir.FullName, "Biometric", file), Path.Combine(dir.FullName, "stubs", "Servers", "Biometric", file) })
                    if (File.Exists(path))
                        return path;
            throw new FileNotFoundException("seed file not found", file);
        }
    }
}
