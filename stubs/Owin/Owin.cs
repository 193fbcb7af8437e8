// Stand-in for Owin / Microsoft.Owin / Microsoft.Owin.Hosting / Microsoft.AspNet.WebApi.Owin (not served on NuGet),
// written from the callers in this repository: WebApp.Start<TStartup>(url) creates the startup class, calls its
// Configuration(IAppBuilder) and serves the url with an HttpListener; each request runs the middleware added by
// IAppBuilder.Use in order, then the Web API configuration given to UseWebApi (System.Web.Http.HttpServer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler);
    }

    public static class AppBuilderWebApiExtensions
    {
        /// <summary>Ends the pipeline with the Web API routes and controllers of the configuration.</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration) =>
            ((Microsoft.Owin.Hosting.AppBuilder)app).SetWebApi(configuration);
    }
}

namespace Microsoft.Owin
{
    public interface IHeaderDictionary
    {
        string this[string key] { get; set; }
    }

    public interface IOwinResponse
    {
        IHeaderDictionary Headers { get; }
    }

    public interface IOwinContext
    {
        IOwinResponse Response { get; }
    }

    internal class OwinContext : IOwinContext, IOwinResponse, IHeaderDictionary
    {
        public readonly Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public IOwinResponse Response => this;
        public IHeaderDictionary Headers => this;

        public string this[string key]
        {
            get => ResponseHeaders.TryGetValue(key, out var value) ? value : null;
            set => ResponseHeaders[key] = value;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Starts serving the url ("http://*:port/" is served on 127.0.0.1, or "http://host:port/"); disposing the result stops it.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) })
                ?.Invoke(startup, new object[] { builder });
            return builder.Listen(url);
        }
    }

    internal class AppBuilder : global::Owin.IAppBuilder
    {
        private readonly List<Func<IOwinContext, Func<Task>, Task>> _middleware = new List<Func<IOwinContext, Func<Task>, Task>>();
        private HttpServer _server;

        public global::Owin.IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler)
        {
            _middleware.Add(handler);
            return this;
        }

        public global::Owin.IAppBuilder SetWebApi(HttpConfiguration configuration)
        {
            // Under Mono some loaded types (WPF windows) fail to load when tested; the controller search skips them.
            configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IHttpControllerTypeResolver),
                new System.Web.Http.Dispatcher.DefaultHttpControllerTypeResolver(IsController));
            _server = new HttpServer(configuration);
            return this;
        }

        private static bool IsController(Type type)
        {
            try
            {
                return type != null && type.IsClass && type.IsVisible && !type.IsAbstract &&
                       typeof(System.Web.Http.Controllers.IHttpController).IsAssignableFrom(type) && type.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        public IDisposable Listen(string url)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url.Replace("://*:", "://127.0.0.1:"));
            listener.Start();
            var stop = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    _ = Task.Run(() => Handle(context));
                }
            });
            return new Stopper(() =>
            {
                stop.Cancel();
                listener.Close();
                _server?.Dispose();
            });
        }

        private async Task Handle(HttpListenerContext listenerContext)
        {
            var owin = new OwinContext();
            var response = listenerContext.Response;
            try
            {
                HttpResponseMessage answer = null;
                var index = 0;
                Func<Task> next = null;
                next = async () =>
                {
                    if (index < _middleware.Count)
                        await _middleware[index++](owin, next);
                    else if (_server != null)
                        answer = await new HttpMessageInvoker(_server, false).SendAsync(ToMessage(listenerContext.Request), CancellationToken.None);
                };
                await next();
                // Only the headers set by middleware, the status, the content type and the body
                // reach the reply. The other headers of the Web API answer are dropped here,
                // whereas the real Web API host copies them as well.
                foreach (var header in owin.ResponseHeaders)
                    response.Headers[header.Key] = header.Value;
                response.StatusCode = answer == null ? 404 : (int)answer.StatusCode;
                if (answer?.Content != null)
                {
                    var body = await answer.Content.ReadAsByteArrayAsync();
                    response.ContentType = answer.Content.Headers.ContentType?.ToString();
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static HttpRequestMessage ToMessage(HttpListenerRequest request)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), request.Url);
            if (request.HasEntityBody)
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                message.Content = new ByteArrayContent(body.ToArray());
                if (request.ContentType != null)
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", request.ContentType);
            }
            foreach (var key in request.Headers.AllKeys.Where(k => !k.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)))
                message.Headers.TryAddWithoutValidation(key, request.Headers[key]);
            return message;
        }

        private class Stopper : IDisposable
        {
            private Action _stop;
            public Stopper(Action stop) { _stop = stop; }
            public void Dispose() { Interlocked.Exchange(ref _stop, null)?.Invoke(); }
        }
    }
}
