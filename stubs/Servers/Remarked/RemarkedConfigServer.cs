// Stand-in for the Remarked configuration server (not the real one): GET /cashbox/config/load answers the plugin's
// settings document (remarked-settings.json beside the program, or SettingsJson set by a test) to the bearer token
// it was given (default: the all-zero token the plugin's settings carry); another token gets 401 with code/message.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers.Remarked
{
    public class RemarkedConfigServer : IStandInServer
    {
        private HttpListener _listener;

        public string Name => "remarked-config";
        public string Token { get; set; } = "00000000-0000-0000-0000-000000000000";
        public string SettingsJson { get; set; }
        public int Requests { get; private set; }

        public void Start(int port)
        {
            if (SettingsJson == null)
            {
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && SettingsJson == null; dir = dir.Parent)
                    foreach (var file in new[] { Path.Combine(dir.FullName, "Remarked", "remarked-settings.json"), Path.Combine(dir.FullName, "stubs", "Servers", "Remarked", "remarked-settings.json") })
                        if (SettingsJson == null && File.Exists(file))
                            SettingsJson = File.ReadAllText(file);
                SettingsJson = SettingsJson ?? "{}";
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener?.IsListening == true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                Requests++;
                var (status, body) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Answer(HttpListenerRequest request)
        {
            Console.WriteLine($"[remarked-config] {request.HttpMethod} {request.Url.AbsolutePath}");
            if (request.HttpMethod != "GET" || !request.Url.AbsolutePath.TrimEnd('/').EndsWith("/cashbox/config/load"))
                return (404, Error(404, "not found: " + request.Url.AbsolutePath));
            if (request.Headers["Authorization"] != "Bearer " + Token)
                return (401, Error(401, "invalid token"));
            return (200, JObject.Parse(SettingsJson).ToString());
        }

        private static string Error(int code, string message) => new JObject { ["code"] = code, ["message"] = message }.ToString();

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }
    }
}
