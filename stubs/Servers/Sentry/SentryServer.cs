// Stand-in for the Sentry server that the licence check (020 LormeDor.RavenLicensing) and the error reports send
// events to: POST /api/<project>/store/ with an X-Sentry-Auth header. It knows no project keys, so every event with
// a key is refused with 401 (the licence check then raises LicenseExpired); a request without a key gets 400.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Servers.Sentry
{
    public class SentryServer : IStandInServer
    {
        private HttpListener listener;

        public string Name => "sentry";

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); listener.BeginGetContext(OnRequest, null); }
            catch (Exception) { return; }
            using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
            var auth = context.Request.Headers["X-Sentry-Auth"] ?? "";
            var key = Regex.Match(auth, @"sentry_key=([^,\s]+)").Groups[1].Value;
            int status;
            string error;
            if (!Regex.IsMatch(context.Request.Url.AbsolutePath, @"/api/[^/]+/store/?$") || context.Request.HttpMethod != "POST")
            { status = 404; error = "Not found"; }
            else if (key.Length == 0)
            { status = 400; error = "Missing api key"; }
            else
            { status = 401; error = "Invalid api key"; }
            Console.WriteLine($"[sentry] {context.Request.HttpMethod} {context.Request.Url.AbsolutePath} key={key} -> {status}");
            var body = Encoding.UTF8.GetBytes("{\"error\":\"" + error + "\"}");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.Headers["X-Sentry-Error"] = error;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener?.Close();
        }
    }
}
