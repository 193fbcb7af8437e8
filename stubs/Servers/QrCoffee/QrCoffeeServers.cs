// Stand-ins for the outside servers of the coffee-voucher plugin (003), not the real services: the PLU mapping list
// at its Url setting, and the transport API's external menu (token, then menu by id). Both start from the small
// seed files beside this one (plu-list.json, external-menu.json) and keep their state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.QrCoffee
{
    /// <summary>Answers each request of an HttpListener on 127.0.0.1 with (status, JSON body).</summary>
    public abstract class JsonServer : IStandInServer
    {
        private HttpListener _listener;

        public abstract string Name { get; }

        public void Start(int port)
        {
            Load();
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var (status, reply) = Answer(context.Request, body);
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>Reads the seed: at start, not when Program lists the servers.</summary>
        protected abstract void Load();

        protected abstract (int, object) Answer(HttpListenerRequest request, string body);

        /// <summary>A seed file of this folder: beside the program, or in stubs/Servers/QrCoffee above it.</summary>
        protected static string Seed(string file)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                foreach (var path in new[] { Path.Combine(dir.FullName, "QrCoffee", file), Path.Combine(dir.FullName, "stubs", "Servers", "QrCoffee", file) })
                    if (File.Exists(path))
                        return File.ReadAllText(path);
            throw new FileNotFoundException("seed file not found", file);
        }

        public void Dispose() => _listener?.Close();
    }

    /// <summary>GET /plu: the PLU mapping list; POST /plu {OriginArticle, PluCode}: adds or changes one mapping.</summary>
    public class PluListServer : JsonServer
    {
        private List<JObject> _items;

        public override string Name => "qrcoffee-plu";

        protected override void Load() => _items = JArray.Parse(Seed("plu-list.json")).Cast<JObject>().ToList();

        protected override (int, object) Answer(HttpListenerRequest request, string body)
        {
            if (request.Url.AbsolutePath != "/plu")
                return (404, new { error = "no such path " + request.Url.AbsolutePath });
            lock (_items)
            {
                if (request.HttpMethod == "POST")
                {
                    var item = JObject.Parse(body);
                    _items.RemoveAll(i => (string)i["OriginArticle"] == (string)item["OriginArticle"]);
                    _items.Add(item);
                }
                return (200, _items.ToList());
            }
        }
    }

    /// <summary>
    /// The transport API under /api/1/: POST access_token {apiLogin} gives a token for a known login;
    /// POST menu/by_id {externalMenuId} with that bearer token gives the menu with its item groups.
    /// </summary>
    public class TransportMenuServer : JsonServer
    {
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private JObject _seed;

        public override string Name => "qrcoffee-transport";

        protected override void Load() => _seed = JObject.Parse(Seed("external-menu.json"));

        protected override (int, object) Answer(HttpListenerRequest request, string body)
        {
            var json = body.Length == 0 ? new JObject() : JObject.Parse(body);
            switch (request.Url.AbsolutePath)
            {
                case "/api/1/access_token":
                    if (!_seed["apiLogins"].Values<string>().Contains((string)json["apiLogin"]))
                        return (401, new { errorDescription = "Login is not authorized" });
                    var token = Guid.NewGuid().ToString("N");
                    lock (_tokens) _tokens.Add(token);
                    return (200, new { token });
                case "/api/1/menu/by_id":
                    var auth = request.Headers["Authorization"] ?? "";
                    lock (_tokens)
                        if (!auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7)))
                            return (401, new { errorDescription = "Invalid token" });
                    var menu = _seed["menus"].FirstOrDefault(m => (string)m["id"] == (string)json["externalMenuId"]);
                    return menu == null ? (400, new { errorDescription = $"Menu {(string)json["externalMenuId"]} not found" }) : (200, (object)menu);
                default:
                    return (404, new { errorDescription = "no such path " + request.Url.AbsolutePath });
            }
        }
    }
}
