// Stand-in for the back-office program (not the real one): the typed commands. Each method marked [Command] is one
// command and runs on the window's thread; later plugins add theirs in partial files beside this one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Resto.BackApi.Core.Plugin;
using Resto.BackApi.Host;
using Resto.Common.Plugins;
using Resto.Framework.UI.Common;
using TextBox = Resto.Common.Plugins.TextBox;
using MenuItem = Resto.BackApi.Core.Plugin.MenuItem;

namespace BackHost
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string name, string help) { Name = name; Help = help; }
        public string Name { get; }
        public string Help { get; }
    }

    public partial class Commands
    {
        private readonly MainWindow _window;
        private readonly BackHostState _host = BackHostState.Current;
        private bool _quit;

        public Commands(MainWindow window) { _window = window; }

        private static IEnumerable<(CommandAttribute Attribute, MethodInfo Method)> All() =>
            typeof(Commands).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(m => (m.GetCustomAttribute<CommandAttribute>(), m))
                .Where(c => c.Item1 != null)
                .OrderBy(c => c.Item1.Name);

        /// <summary>Reads commands until "quit" or the end of input; each runs on the window's thread.</summary>
        public void Run()
        {
            var commands = All().ToDictionary(c => c.Attribute.Name, c => c.Method);
            _host.Print("[HOST] ready; type 'help' for the commands");
            string line;
            while (!_quit && (line = _host.Input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                var space = line.IndexOf(' ');
                var name = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (!commands.TryGetValue(name, out var method))
                {
                    _host.Print($"[HOST] unknown command '{name}'; type 'help'");
                    continue;
                }
                _window.Invoke((Action)(() =>
                {
                    try
                    {
                        method.Invoke(this, new object[] { rest });
                    }
                    catch (TargetInvocationException e)
                    {
                        _host.Print("[HOST] error: " + (e.InnerException?.InnerException ?? e.InnerException).Message);
                    }
                }));
            }
        }

        /// <summary>The open tab's view, or the window when no tab is open.</summary>
        private Control Screen => (Control)TabManager.INSTANCE.CurrentControl ?? _window;

        private static IEnumerable<Control> Controls(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        private Control Find(string nameOrText) =>
            Controls(Screen).FirstOrDefault(c => c.Name == nameOrText)
            ?? Controls(Screen).FirstOrDefault(c => c.Text.Replace("&", "") == nameOrText)
            ?? throw new InvalidOperationException("no control " + nameOrText);

        [Command("help", "lists the commands")]
        private void Help(string _)
        {
            foreach (var (attribute, _) in All())
                _host.Print($"  {attribute.Name,-10} {attribute.Help}");
        }

        [Command("quit", "closes the window and stops")]
        private void Quit(string _) => _quit = true;

        [Command("nav", "lists the nav-bar groups and their items")]
        private void Nav(string _)
        {
            foreach (TreeNode group in _window.NavBar.Nodes)
            {
                _host.Print($"  {group.Text}");
                foreach (TreeNode item in group.Nodes)
                    _host.Print($"    {item.Text}");
            }
        }

        [Command("open", "<item>: opens the tab of a nav-bar item")]
        private void Open(string caption)
        {
            var item = Nodes(_window.NavBar.Nodes).Select(n => n.Tag).OfType<MenuItem>().FirstOrDefault(i => i.Caption == caption)
                ?? throw new InvalidOperationException("no nav-bar item " + caption);
            TabManager.INSTANCE.Open(item.TabPage);
        }

        [Command("tabs", "lists the open tabs")]
        private void Tabs(string _)
        {
            foreach (var tab in TabManager.INSTANCE.OpenTabs)
                _host.Print($"  {tab.Text}" + (tab == TabManager.INSTANCE.Tabs.SelectedTab ? " (current)" : ""));
        }

        [Command("close", "closes the current tab (the tab may ask first)")]
        private void Close(string _) => TabManager.INSTANCE.CloseCurrentTab();

        [Command("controls", "shows the current tab's controls: name, kind, text, tree nodes ([x] checked, * focused)")]
        private void ShowControls(string _)
        {
            foreach (var control in Controls(Screen).Where(c => c.Visible))
            {
                var depth = 0;
                for (var parent = control.Parent; parent != Screen; parent = parent.Parent)
                    depth++;
                var indent = new string(' ', 2 + 2 * depth);
                _host.Print($"{indent}{control.Name} {control.GetType().Name} '{control.Text}'" + (control.Enabled ? "" : " (disabled)"));
                if (control is TreeView tree)
                    foreach (var node in Nodes(tree.Nodes))
                        _host.Print($"{indent}  {new string(' ', 2 * node.Level)}" + (tree.CheckBoxes ? (node.Checked ? "[x] " : "[ ] ") : "")
                                    + node.Text + (node == tree.SelectedNode ? " *" : ""));
            }
        }

        [Command("click", "<name or text>: clicks a button of the current tab")]
        private void Click(string nameOrText)
        {
            var button = Find(nameOrText) as Button ?? throw new InvalidOperationException(nameOrText + " is no button");
            if (!button.Enabled)
                throw new InvalidOperationException(nameOrText + " is disabled");
            button.PerformClick();
        }

        [Command("type", "<name> <text>: types the text into a box of the current tab")]
        private void Type(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            Find(parts[0]).Text = parts.Length > 1 ? parts[1] : "";
        }

        [Command("check", "<node text>: ticks or unticks a tree node of the current tab")]
        private void Check(string text)
        {
            var node = Controls(Screen).OfType<TreeView>().Where(t => t.CheckBoxes).SelectMany(t => Nodes(t.Nodes)).FirstOrDefault(n => n.Text == text)
                ?? throw new InvalidOperationException("no node " + text);
            node.Checked = !node.Checked;
        }

        [Command("select", "<node text>: selects a tree node of the current tab")]
        private void Select(string text)
        {
            foreach (var tree in Controls(Screen).OfType<TreeView>())
            {
                var node = Nodes(tree.Nodes).FirstOrDefault(n => n.Text == text);
                if (node != null)
                {
                    tree.SelectedNode = node;
                    return;
                }
            }
            throw new InvalidOperationException("no node " + text);
        }

        [Command("windows", "lists the other open windows (editors)")]
        private void Windows(string _)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != _window))
                _host.Print($"  {form.Text}");
        }

        [Command("settings", "lists the stored plugin settings records and their values")]
        private void Settings(string _)
        {
            foreach (var record in _host.PluginSettings)
            {
                _host.Print($"  '{record.Name}' key {record.PluginKey} id {record.Id}" + (record.Deleted ? " (deleted)" : ""));
                foreach (var setting in PluginSettingsService.Deserialize(record.RawValue))
                    _host.Print($"    {setting.Key} = {(setting as TextBox)?.Value}");
            }
        }

        [Command("shot", "<file.png>: saves a screenshot of the window")]
        private void Shot(string file)
        {
            _window.Activate();
            Application.DoEvents();
            using (var bitmap = new Bitmap(_window.Width, _window.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(_window.Location, Point.Empty, _window.Size);
                bitmap.Save(file, ImageFormat.Png);
            }
            _host.Print("[HOST] screenshot saved to " + file);
        }
    }
}
