// Part of the stand-ins for the biometric plugins' outside servers (not the real services): a small HTTP/1.1 server on
// 127.0.0.1 that the access-control server, the POS server's attendance API and the face scanner stand-ins share.
// (Not HttpListener: Mono's refuses the body-less POSTs that Mono's HttpWebRequest sends without a Content-Length.)
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers.Biometric
{
    public class StandInRequest
    {
        public string HttpMethod, Path, Body;
        /// <summary>The body's bytes; a stand-in that answers with bytes (an image) sets ReplyBytes.</summary>
        public byte[] RawBody, ReplyBytes;
        public NameValueCollection QueryString = new NameValueCollection();
        public NameValueCollection Headers = new NameValueCollection();
    }

    public abstract class TcpStandIn : IStandInServer
    {
        private TcpListener _listener;

        public abstract string Name { get; }
        /// <summary>Base address, e.g. http://127.0.0.1:5000/.</summary>
        public string Address { get; private set; }

        public virtual void Start(int port)
        {
            Address = $"http://127.0.0.1:{port}/";
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Reply(client)) { IsBackground = true }.Start();
            }
        }

        private void Reply(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = Read(stream);
                    int status;
                    string contentType, text;
                    string[] headers = new string[0];
                    try { (status, contentType, text) = Answer(request, out headers); }
                    catch (Exception e) { (status, contentType, text) = (400, "text/plain", e.Message); }
                    var body = request.ReplyBytes ?? Encoding.UTF8.GetBytes(text ?? "");
                    // Every response says Connection: close, and the connection is dropped after
                    // one reply. An HTTP/1.1 server would keep connections open for further
                    // requests by default.
                    var head = $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {contentType}; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n"
                               + string.Concat(headers.Select(h => h + "\r\n")) + "\r\n";
                    var bytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (Exception) { }
            }
        }

        private static StandInRequest Read(Stream stream)
        {
            string Line()
            {
                var line = new StringBuilder();
                int c;
                while ((c = stream.ReadByte()) >= 0 && c != '\n')
                    if (c != '\r') line.Append((char)c);
                return line.ToString();
            }
            var first = Line().Split(' ');
            var request = new StandInRequest { HttpMethod = first[0] };
            var target = first[1];
            var question = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString((question < 0 ? target : target.Substring(0, question)).Trim('/'));
            if (question >= 0)
                foreach (var pair in target.Substring(question + 1).Split('&').Where(p => p.Length > 0))
                {
                    var eq = pair.IndexOf('=');
                    request.QueryString[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            string header;
            while ((header = Line()).Length > 0)
            {
                var colon = header.IndexOf(':');
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            if ((request.Headers["Expect"] ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(goOn, 0, goOn.Length);
            }
            var body = new MemoryStream();
            if (int.TryParse(request.Headers["Content-Length"], out var length))
            {
                var buffer = new byte[length];
                for (var read = 0; read < length;)
                {
                    var n = stream.Read(buffer, read, length - read);
                    if (n <= 0) break;
                    read += n;
                }
                body.Write(buffer, 0, length);
            }
            else if ((request.Headers["Transfer-Encoding"] ?? "").Contains("chunked"))
            {
                int size;
                while ((size = Convert.ToInt32(Line().Split(';')[0].Trim(), 16)) > 0)
                {
                    var buffer = new byte[size];
                    for (var read = 0; read < size;) read += stream.Read(buffer, read, size - read);
                    body.Write(buffer, 0, size);
                    Line();
                }
                // Only one line is read after the last chunk. Trailer fields, which HTTP/1.1
                // chunked coding allows before the closing empty line, are not read as headers.
                Line();
            }
            request.RawBody = body.ToArray();
            request.Body = Encoding.UTF8.GetString(request.RawBody);
            return request;
        }

        /// <summary>(status, content type, body) for one request; extra response header lines in headers.</summary>
        protected virtual (int, string, string) Answer(StandInRequest request, out string[] headers)
        {
            headers = new string[0];
            return Answer(request);
        }

        protected virtual (int, string, string) Answer(StandInRequest request) => (404, "text/plain", "Not found");

        public virtual void Dispose()
        {
            try { _listener?.Stop(); } catch (Exception) { }
            _listener = null;
        }
    }
}
