// Stand-in for the back-office program (not the real one): loads a back plugin with its .dll.config, creates its
// nav-bar plugin class as the back office does, shows its group and tabs in a window, and reads typed commands that
// stand for what the user does there. Message boxes are printed and answered from the next input line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PluginHosting;
using System.Threading;
using System.Windows.Forms;
using Resto.BackApi.Core.Plugin;
using Resto.BackApi.Host;
using Resto.Framework.UI.Common;
using MenuItem = Resto.BackApi.Core.Plugin.MenuItem;

namespace BackHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono BackHost.exe <plugin.dll> [state.json]");
                return 2;
            }
            var pluginPath = Path.GetFullPath(args[0]);
            if (AppDomain.CurrentDomain.FriendlyName != "plugin")
            {
                // As in FrontHost: the plugin's own domain, whose configuration file is the plugin's .dll.config.
                var setup = new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = pluginPath + ".config"
                };
                return AppDomain.CreateDomain("plugin", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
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

            var host = BackHostState.Load(args.Length > 1 ? args[1] : Path.Combine(hostDir, "back-state.json"));
            host.Input = Console.In;
            host.Output = Console.Out;
            BackHostState.Current = host;
            Application.ThreadException += (s, e) => host.Print("[HOST] error: " + e.Exception.Message);
            Application.Run(new MainWindow(pluginPath));
            return 0;
        }

        /// <summary>Creates the plugin's nav-bar plugin classes, as the back office does at start, and reads their groups.</summary>
        public static List<MenuGroup> Start(string pluginPath)
        {
            var host = BackHostState.Current;
            var groups = new List<MenuGroup>();
            var assembly = Assembly.LoadFrom(pluginPath);
            PluginSettingsFile.Apply(assembly);
            var types = PluginSettingsFile.LoadableTypes(assembly);
            foreach (var type in types.Where(t => IsNavBarPlugin(t)))
            {
                host.Print($"[HOST] starting {type.FullName}");
                try
                {
                    var plugin = (INavBarPlugin)Activator.CreateInstance(type);
                    plugin.SetAdapter(new PluginAdapter());
                    var group = plugin.MenuGroup;
                    host.Print(group == null ? "[HOST] the plugin shows no nav-bar group" : $"[HOST] nav-bar group '{group.Caption}'");
                    if (group != null)
                        groups.Add(group);
                }
                catch (Exception e)
                {
                    host.Print("[HOST] the plugin failed to start: " + (e.InnerException ?? e));
                }
            }
            return groups;
        }

        private static bool IsNavBarPlugin(Type type)
        {
            try
            {
                return typeof(INavBarPlugin).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private class PluginAdapter : IPluginAdapter { }
    }

    /// <summary>The back office's window: the nav bar on the left, the tabs on the right.</summary>
    public class MainWindow : Form
    {
        private readonly string _pluginPath;
        public readonly TreeView NavBar = new TreeView { Name = "navBar", Dock = DockStyle.Left, Width = 220 };

        public MainWindow(string pluginPath)
        {
            _pluginPath = pluginPath;
            Text = "BackHost - " + Path.GetFileName(pluginPath);
            Size = new System.Drawing.Size(1200, 760);
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(0, 0);
            Controls.Add(TabManager.INSTANCE.Tabs);
            Controls.Add(NavBar);
            NavBar.NodeMouseDoubleClick += (s, e) => { if (e.Node.Tag is MenuItem item) TabManager.INSTANCE.Open(item.TabPage); };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Dialogs.Watch();
            foreach (var group in Program.Start(_pluginPath))
            {
                var node = NavBar.Nodes.Add(group.Caption);
                foreach (var item in group.Items)
                    node.Nodes.Add(new TreeNode(item.Caption) { Tag = item });
            }
            NavBar.ExpandAll();
            var commands = new Commands(this);
            new Thread(() =>
            {
                commands.Run();
                BeginInvoke((Action)Quit);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the open dialogs, the top one first, and then the window, one on each timer tick. An invoked call runs
        /// inside Mono's wait for the next message, where a dialog's modal loop does not see its dialog closed; a tick is a
        /// message, after which it does and ends. The window closed inside a modal loop would leave Application.Run waiting
        /// for a quit message that never comes.
        /// </summary>
        private void Quit()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != this);
                if (dialog != null)
                    dialog.Close();
                else
                {
                    timer.Dispose();
                    Close();
                }
            };
            timer.Start();
        }
    }
}
