// Part of the stand-ins for outside servers (not the real services): an HttpListener loop on 127.0.0.1 that a
// stand-in derives from, answering each request with (status, content type, body).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Servers.Biometric
{
    public abstract class HttpStandIn : IStandInServer
    {
        private HttpListener _listener;

        public abstract string Name { get; }
        /// <summary>Base address, e.g. http://127.0.0.1:5000/.</summary>
        public string Address { get; private set; }

        public virtual void Start(int port)
        {
            Address = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Reply(context));
            }
        }

        private void Reply(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                int status;
                string contentType, text;
                try { (status, contentType, text) = Answer(context.Request, body); }
                catch (Exception e) { (status, contentType, text) = (400, "text/plain", e.Message); }
                var bytes = Encoding.UTF8.GetBytes(text ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType + "; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>(status, content type, body) for one request.</summary>
        protected abstract (int, string, string) Answer(HttpListenerRequest request, string body);

        public virtual void Dispose()
        {
            try { _listener?.Close(); } catch (Exception) { }
            _listener = null;
        }
    }
}
