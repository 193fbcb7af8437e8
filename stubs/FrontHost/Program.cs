// Stand-in for the cash-desk host program (not the real one): loads a front plugin with its .dll.config, creates its
// IFrontPlugin class as the host does, and reads typed commands that stand for what the cashier and the host do.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using PluginHosting;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono FrontHost.exe <plugin.dll> [state.json]");
                return 2;
            }
            var pluginPath = Path.GetFullPath(args[0]);
            if (AppDomain.CurrentDomain.FriendlyName != "plugin")
            {
                // The host gives each plugin its own domain, whose configuration file is the plugin's .dll.config.
                var setup = new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = pluginPath + ".config"
                };
                var domain = AppDomain.CreateDomain("plugin", null, setup);
                return domain.ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }
            var hostDir = AppDomain.CurrentDomain.BaseDirectory;
            var pluginDir = Path.GetDirectoryName(pluginPath);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var file = new AssemblyName(e.Name).Name + ".dll";
                foreach (var dir in new[] { pluginDir, hostDir })
                    if (File.Exists(Path.Combine(dir, file)))
                        return Assembly.LoadFrom(Path.Combine(dir, file));
                return null;
            };

            var statePath = args.Length > 1 ? args[1] : Path.Combine(hostDir, "host-state.json");
            var host = FrontHostState.Load(statePath);
            host.Input = Console.In;
            host.Output = Console.Out;
            FrontHostState.Current = host;

            var plugin = Start(pluginPath);
            if (plugin == null)
                return 1;
            new Commands(host, plugin).Run();
            return 0;
        }


        /// <summary>Creates the plugin's IFrontPlugin class, as the host does at start.</summary>
        public static IFrontPlugin Start(string pluginPath)
        {
            var host = FrontHostState.Current;
            var assembly = Assembly.LoadFrom(pluginPath);
            PluginSettingsFile.Apply(assembly);
            var type = PluginSettingsFile.LoadableTypes(assembly).FirstOrDefault(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                host.Print("[HOST] no IFrontPlugin class in " + pluginPath);
                return null;
            }
            host.Print($"[HOST] starting {type.FullName}");
            try
            {
                return (IFrontPlugin)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                host.Print("[HOST] the plugin failed to start: " + e.InnerException);
                return null;
            }
        }
    }
}
