// Stand-in for the self-service kiosk program: `mono KioskClient.exe <ws-url> <hostname> <mac>` connects, then reads
// lines "<method> [json params]" (e.g. `Authorize {"sstId":"...","states":[20],"version":"1.0"}`), sends each as a
// JSON-RPC request and prints the reply; notifications the plugin pushes are printed as they come.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KioskClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono KioskClient.exe <ws://host:port/> <hostname> <mac>");
                return 2;
            }
            Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            using (var kiosk = new Kiosk(args[0], args[1], args[2]))
            {
                kiosk.OnNotification = n => Console.WriteLine("[NOTIFY] " + n.ToString(Formatting.None));
                Console.WriteLine($"[KIOSK] connected to {args[0]} as {args[1]} {args[2]}");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    if (line == "quit")
                        break;
                    if (line.StartsWith("wait "))
                    {
                        var seconds = int.Parse(line.Substring(5));
                        System.Threading.Thread.Sleep(seconds * 1000);
                        continue;
                    }
                    var space = line.IndexOf(' ');
                    var method = space < 0 ? line : line.Substring(0, space);
                    try
                    {
                        var parameters = space < 0 ? null : JToken.Parse(line.Substring(space + 1));
                        Console.WriteLine("[REPLY] " + kiosk.Call(method, parameters).ToString(Formatting.None));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[KIOSK] error: " + e.Message);
                    }
                }
            }
            return 0;
        }
    }
}
