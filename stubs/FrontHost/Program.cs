// Stand-in for the cash-desk host program (not the real one): loads a front plugin with its .dll.config, creates its
// IFrontPlugin class as the host does, and reads typed commands that stand for what the cashier and the host do.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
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

        /// <summary>The plugin's types that load here (WPF windows do not load under Mono).</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes().Where(Loads).ToArray(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(Loads).ToArray(); }
        }

        private static bool Loads(Type type)
        {
            try { return type != null && (typeof(ApplicationSettingsBase).IsAssignableFrom(type) | typeof(IFrontPlugin).IsAssignableFrom(type) | true); }
            catch (Exception) { return false; }
        }

        /// <summary>Creates the plugin's IFrontPlugin class, as the host does at start.</summary>
        public static IFrontPlugin Start(string pluginPath)
        {
            var host = FrontHostState.Current;
            var assembly = Assembly.LoadFrom(pluginPath);
            ApplyPluginSettings(assembly);
            var type = LoadableTypes(assembly).FirstOrDefault(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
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

        /// <summary>
        /// Mono's settings provider reads only the program's own .config, not the domain's: the plugin's
        /// settings are applied from its .dll.config here, as the real host's runtime reads them.
        /// </summary>
        private static void ApplyPluginSettings(Assembly assembly)
        {
            foreach (var type in LoadableTypes(assembly).Where(t => typeof(ApplicationSettingsBase).IsAssignableFrom(t)))
            foreach (var group in new[] { "applicationSettings/", "userSettings/" })
            {
                if (!(ConfigurationManager.GetSection(group + type.FullName) is ClientSettingsSection section))
                    continue;
                var settings = (ApplicationSettingsBase)type.GetProperty("Default", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                foreach (SettingElement element in section.Settings)
                {
                    var property = settings?.Properties[element.Name];
                    if (property == null)
                        continue;
                    var xml = element.Value.ValueXml;
                    var value = new SettingsPropertyValue(property)
                    {
                        SerializedValue = element.SerializeAs == SettingsSerializeAs.Xml ? xml.InnerXml : xml.InnerText
                    };
                    settings[element.Name] = value.PropertyValue;
                }
            }
        }
    }
}
