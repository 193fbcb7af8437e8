// Stand-in for the plugin-storage HTTP store (not the real service) the SmartKiosk plugins read and write (008 reads,
// 009 saves): data per organisation and data type (SKGeneralSettings, SKMenu), kept in memory.
//   POST /api/data/ {org, data_type, raw_data} -> 201;  GET /api/data/?org=..&data_type=.. -> 200 {RawData} or 404.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers.SmartKiosk
{
    public class PluginStorageServer : IStandInServer
    {
        private HttpListener _listener;
        private readonly ConcurrentDictionary<string, string> _data = new ConcurrentDictionary<string, string>();

        public string Name => "pluginstorage";

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Reply(context, 400, new JObject { ["error"] = e.Message }); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath.TrimEnd('/') != "/api/data")
            {
                Reply(context, 404, new JObject { ["error"] = "not found" });
                return;
            }
            if (context.Request.HttpMethod == "POST")
            {
                var body = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                var org = (string)body["org"] ?? throw new ArgumentException("org is missing");
                var type = (string)body["data_type"] ?? throw new ArgumentException("data_type is missing");
                var raw = body["raw_data"] ?? throw new ArgumentException("raw_data is missing");
                _data[org + "/" + type] = raw.Type == JTokenType.String ? (string)raw : raw.ToString(Newtonsoft.Json.Formatting.None);
                Reply(context, 201, new JObject { ["org"] = org, ["data_type"] = type });
                return;
            }
            var key = context.Request.QueryString["org"] + "/" + context.Request.QueryString["data_type"];
            if (_data.TryGetValue(key, out var stored))
                Reply(context, 200, new JObject { ["RawData"] = stored });
            else
                Reply(context, 404, new JObject { ["error"] = $"no {context.Request.QueryString["data_type"]} for {context.Request.QueryString["org"]}" });
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener?.Close();
    }
}
