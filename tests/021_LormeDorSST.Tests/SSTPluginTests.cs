using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back;
using Newtonsoft.Json;
using Resto.BackApi.Host;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.UI.Common;
using Xunit;
using MenuItem = Resto.BackApi.Core.Plugin.MenuItem;
using TextBox = Resto.Common.Plugins.TextBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SST.Tests
{
    public class SSTPluginTests : IDisposable
    {
        /// <summary>
        /// The version record is stored under AssemblyKey and the menu under PluginKey, which
        /// ConfigurationPlugin.AssemblyId must equal.
        /// </summary>
        private static readonly Guid AssemblyKey = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
        private static readonly Guid PluginKey = new Guid("50691b54-08fc-47e3-a490-55490599234c");
        /// <summary>
        /// TabManager.INSTANCE is a singleton, so its tab control is hosted once in one static form
        /// shared by all tests.
        /// </summary>
        private static readonly Form Window = new Form();
        /// <summary>
        /// Each test gets its own temporary settings file, deleted in Dispose.
        /// </summary>
        private readonly BackHostState _host = new BackHostState { SettingsFile = Path.GetTempFileName() };
        private readonly ProductGroup _pizza = new ProductGroup { Id = Guid.NewGuid(), Name = new LocalizableName("Pizza") };
        private readonly Product _margherita;

        public SSTPluginTests()
        {
            _margherita = new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Margherita"), Num = "101", ParentId = _pizza.Id };
            _host.ProductGroups.Add(_pizza);
            _host.Products.Add(_margherita);
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Cola"), Num = "201" });
            BackHostState.Current = _host;
            // Tabs left open by earlier tests are cleared so CurrentControl and CloseCurrentTab
            // refer to this test's tab.
            TabManager.INSTANCE.Tabs.TabPages.Clear();
            if (!Window.Controls.Contains(TabManager.INSTANCE.Tabs))
                Window.Controls.Add(TabManager.INSTANCE.Tabs);
            Window.Show();
            Dialogs.Watch();
        }

        public void Dispose() => File.Delete(_host.SettingsFile);

        /// <summary>
        /// Writes the version record the plugin reads on start: a JSON object with Version, inside
        /// a TextBox setting.
        /// </summary>
        private void StoreVersion(string version) =>
            _host.StorePluginSettings(new PluginSettings(AssemblyKey, AssemblyKey, "SSTAssemblyConfig", PluginSettingsService.Serialize(new List<Setting>
            {
                new TextBox { Key = "SSTAssembly", Value = JsonConvert.SerializeObject(new { Version = version }) }
            })));

        /// <summary>
        /// Returns the first matching value among records not marked deleted, or null when there is
        /// none.
        /// </summary>
        private string Stored(Guid key, string name) =>
            _host.PluginSettings.Where(s => s.PluginKey == key && !s.Deleted)
                .SelectMany(s => PluginSettingsService.Deserialize(s.RawValue)).OfType<TextBox>().FirstOrDefault(s => s.Key == name)?.Value;

        private static string InstalledVersion => typeof(ConfigurationPlugin).Assembly.GetName().Version.ToString();

        /// <summary>Starts the plugin as BackHost does and opens its menu editor tab.</summary>
        private Control OpenMenuEditor()
        {
            // Storing the installed version first lets the start pass the version gate without a
            // prompt.
            StoreVersion(InstalledVersion);
            var group = new ConfigurationPlugin().MenuGroup;
            TabManager.INSTANCE.Open(((MenuItem)group.Items[0]).TabPage);
            return TabManager.INSTANCE.CurrentControl;
        }

        private static T Find<T>(Control root, string name) where T : Control =>
            (T)root.Controls.Find(name, true).Single();

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        /// <summary>
        /// Indents each node by one space per level, e.g. "Pizza", " Margherita".
        /// </summary>
        private static List<string> MenuTree(Control editor) =>
            Nodes(Find<TreeView>(Find<Control>(editor, "menuTree"), "treeView").Nodes).Select(n => new string(' ', n.Level) + n.Text).ToList();

        [Fact]
        public void StartCreatesTheVersionRecordAndShowsTheGroup()
        {
            // "OK" answers the message the start shows after creating the record.
            _host.Input = new StringReader("OK\n");

            var group = new ConfigurationPlugin().MenuGroup;

            Assert.Equal("LormeDor SST", group.Caption);
            Assert.Equal(new[] { "SST Menu", "SST Terminals" }, group.Items.Select(i => i.Caption));
            Assert.Equal(InstalledVersion, JsonConvert.DeserializeObject<dynamic>(Stored(AssemblyKey, "SSTAssembly")).Version.ToString());
            Assert.Contains(_host.Printed, l => l.StartsWith("[MESSAGE]") && l.Contains("New setup assemblies were created"));
            Assert.Equal(PluginKey, ConfigurationPlugin.AssemblyId);
        }

        [Theory]
        [InlineData("9.0.0", false, "9.0.0")]     // newer stored version: the plugin stops with a message
        [InlineData("0.9.5", true, null)]         // older stored version: upgraded to the installed one
        [InlineData("1.0.0.7", true, "1.0.0.7")]  // the revision part is not compared
        public void VersionGate(string stored, bool starts, string storedAfter)
        {
            StoreVersion(stored);
            _host.Input = new StringReader("OK\n");

            var group = new ConfigurationPlugin().MenuGroup;

            Assert.Equal(starts, group != null);
            Assert.Equal(storedAfter ?? InstalledVersion, JsonConvert.DeserializeObject<dynamic>(Stored(AssemblyKey, "SSTAssembly")).Version.ToString());
            Assert.Equal(!starts, _host.Printed.Any(l => l.StartsWith("[MESSAGE]") && l.Contains("is outdated")));
        }

        [Fact]
        public void StartReadsAVersionRecordStoredAsAQuotedString()
        {
            // Here the value is serialized twice, a JSON string holding JSON. The start must still
            // read it, and afterwards the record parses as a plain object with Version.
            _host.StorePluginSettings(new PluginSettings(AssemblyKey, AssemblyKey, "SSTAssemblyConfig", PluginSettingsService.Serialize(new List<Setting>
            {
                new TextBox { Key = "SSTAssembly", Value = JsonConvert.SerializeObject(JsonConvert.SerializeObject(new { Version = InstalledVersion })) }
            })));
            _host.Input = new StringReader("OK\n");

            var group = new ConfigurationPlugin().MenuGroup;

            Assert.NotNull(group);
            Assert.Equal(InstalledVersion, JsonConvert.DeserializeObject<dynamic>(Stored(AssemblyKey, "SSTAssembly")).Version.ToString());
        }

        [Fact]
        public void MenuEditorAddsSavesAndLoadsTheMenu()
        {
            var editor = OpenMenuEditor();
            var catalogue = Find<TreeView>(editor, "catalogueTree");
            // Both the group and its product are checked; product nodes show "Name (Num)".
            Nodes(catalogue.Nodes).Where(n => n.Text == "Pizza" || n.Text == "Margherita (101)").ToList().ForEach(n => n.Checked = true);

            Find<Button>(editor, "addButton").PerformClick();
            Find<Button>(editor, "saveButton").PerformClick();

            // The saved menu lists products by Num and groups by Id.
            var menu = new JavaScriptSerializer().Deserialize<SettingsMenu>(Stored(PluginKey, "SSTMenu"));
            Assert.Equal(new[] { "101" }, menu.Products);
            Assert.Equal(new[] { _pizza.Id }, menu.ProductGroups);
            // The menu is saved, so the tab closes without asking.
            Assert.True(TabManager.INSTANCE.CloseCurrentTab());

            editor = OpenMenuEditor();
            Assert.Equal(new[] { "Pizza", " Margherita" }, MenuTree(editor));
        }

        [Fact]
        public void MenuEditorDeletesANodeWithItsChildrenAndAsksBeforeClosing()
        {
            var editor = OpenMenuEditor();
            Nodes(Find<TreeView>(editor, "catalogueTree").Nodes).ToList().ForEach(n => n.Checked = true);
            Find<Button>(editor, "addButton").PerformClick();
            var menuNodes = Find<TreeView>(Find<Control>(editor, "menuTree"), "treeView");
            menuNodes.SelectedNode = Nodes(menuNodes.Nodes).First(n => n.Text == "Pizza");
            // The answers are used in order: Yes confirms the delete, Cancel refuses the first
            // close, and No closes without saving, so nothing is stored.
            _host.Input = new StringReader("Yes\nCancel\nNo\n");

            Find<Button>(editor, "deleteButton").PerformClick();

            // Deleting Pizza removes Margherita with it; only Cola remains.
            Assert.Equal(new[] { "Cola" }, MenuTree(editor));
            Assert.False(TabManager.INSTANCE.CloseCurrentTab());
            Assert.True(TabManager.INSTANCE.CloseCurrentTab());
            Assert.Null(Stored(PluginKey, "SSTMenu"));
        }

        [Fact]
        public void MenuSaveDoesNotOverwriteANewerStoredRevision()
        {
            // The stored revision is an hour ahead of any save made now, so saving must leave it
            // untouched.
            var newer = new JavaScriptSerializer().Serialize(new SettingsMenu { Products = { "201" }, LastRevision = DateTime.Now.AddHours(1) });
            _host.StorePluginSettings(new PluginSettings(Guid.NewGuid(), PluginKey, "SSTMenu",
                PluginSettingsService.Serialize(new List<Setting> { new TextBox { Key = "SSTMenu", Value = newer } })));
            var editor = OpenMenuEditor();
            Nodes(Find<TreeView>(editor, "catalogueTree").Nodes).First(n => n.Text == "Margherita (101)").Checked = true;
            Find<Button>(editor, "addButton").PerformClick();

            Find<Button>(editor, "saveButton").PerformClick();

            Assert.Equal(newer, Stored(PluginKey, "SSTMenu"));
        }
    }
}
