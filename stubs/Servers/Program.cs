// Stand-ins for the outside servers the plugins call (not the real services): each class implementing
// IStandInServer is one server, started on 127.0.0.1 by `mono Servers.exe <name> <port>` or in-process by a test.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    public interface IStandInServer : IDisposable
    {
        /// <summary>The name `Servers.exe &lt;name&gt;` starts it by.</summary>
        string Name { get; }
        void Start(int port);
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var servers = typeof(Program).Assembly.GetTypes()
                .Where(t => typeof(IStandInServer).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IStandInServer)Activator.CreateInstance(t)).ToList();
            var server = args.Length == 2 ? servers.FirstOrDefault(s => s.Name == args[0]) : null;
            if (server == null || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: mono Servers.exe <name> <port>; names: " + string.Join(", ", servers.Select(s => s.Name)));
                return 2;
            }
            server.Start(port);
            Console.WriteLine($"{server.Name} listening on 127.0.0.1:{port}; Ctrl+C stops it");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Dispose();
            return 0;
        }

        /// <summary>A free TCP port on 127.0.0.1, for tests.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
