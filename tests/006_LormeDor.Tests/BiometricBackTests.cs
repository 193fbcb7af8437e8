using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.iiko.Back.Plugins.Biometric;
using LormeDor.iiko.Back.Plugins.Biometric.Helpers;
using LormeDor.iiko.Back.Plugins.Biometric.Registration;
using LormeDor.iiko.Back.Plugins.Biometric.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.BackApi.Core.Plugin;
using Resto.BackApi.Host;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.UI.Common;
using Servers.Biometric;
using Servers.BiometricBack;
using Xunit;
using MenuItem = Resto.BackApi.Core.Plugin.MenuItem;
using TextBox = Resto.Common.Plugins.TextBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Biometric.Back.Tests
{
    public class BiometricBackTests : IDisposable
    {
        /// <summary>
        /// The plugin key of the core settings record. The front host tests write their settings
        /// record under this same key.
        /// </summary>
        private static readonly Guid SettingsKey = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e36");
        private static readonly Guid Corporation = new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0701");
        /// <summary>
        /// Also the cashier's id in the front tests. The card sync test expects this user's
        /// back-office card 5001 to reach the cloud employee.
        /// </summary>
        private static readonly Guid CashierId = new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0201");
        /// <summary>
        /// One form for the whole run, so the constructor adds the tab control only when it is not
        /// already there.
        /// </summary>
        private static readonly Form Window = new Form();
        /// <summary>
        /// Path.GetTempFileName creates an empty file. The constructor deletes it, so each test
        /// starts with no settings file.
        /// </summary>
        private readonly BackHostState _host = new BackHostState { SettingsFile = Path.GetTempFileName() };
        private readonly AcsServer _acs = new AcsServer();
        private readonly PosLicenceServer _pos = new PosLicenceServer();
        private readonly JObject _org;

        public BiometricBackTests()
        {
            File.Delete(_host.SettingsFile);
            _host.Corporations.Add(new Corporation { Id = Corporation, NameLocal = "Main restaurant" });
            _host.Departments.Add(new Department { Id = Guid.NewGuid(), Name = "Main restaurant" });
            _host.Roles.AddRange(new[] { "Cashier", "Cook" }.Select(r => new Role { Id = Guid.NewGuid(), ChildName = r }));
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = new LocalizableName("Administrator"), LoginName = "admin", Code = "", ResponsibilityDepartmentsText = "All subdivisions" });
            // Only this user has an AuthCard. The cook added by the card sync test has none.
            _host.Users.Add(new User { Id = CashierId, Name = new LocalizableName("Cashier"), LoginName = "cashier", Code = "11", Employee = true, AuthCard = new Card("5001") });
            // Must be set before any plugin object is created, so the plugin sees this test's
            // host.
            BackHostState.Current = _host;
            _acs.Start(Servers.Program.FreePort());
            // Mono's two connections a server, as the back office has them for the cloud (the settings dialog calls it first)
            System.Net.ServicePointManager.FindServicePoint(new Uri(_acs.Address)).ConnectionLimit = 2;
            _pos.Start(Servers.Program.FreePort());
            // the accounts the plugin logs in with, as `Servers.exe acs` holds them (front first: user 1)
            _acs.Seed(new JObject { ["org_auth/user"] = JObject.Parse(File.ReadAllText(AcsServer.SeedFile("acs-seed.json")))["org_auth/user"] });
            // The empty ExtId is the unlinked state. The monitoring test expects it to become the
            // Corporation id, and the licence theory sets it directly.
            _org = _acs.Add("org_auth/organization", new { Title = "Main restaurant", ExtId = "", PluginType = 1 });
            // User 1 is the first seeded account (the front login). Access level 2 on this
            // organisation is what lets the plugin act on it.
            _acs.Add("org_auth/org_access", new { AccessLevel = 2, Org = (int)_org["Id"], User = 1 });
            _acs.Add("org_auth/server", new { Addr = "http://127.0.0.1", Port = Port(_pos), Title = "Main restaurant", Login = "admin", Org = (int)_org["Id"] });
            SetPluginSetting("AcsServerAddress", _acs.Address);
            SetPluginSetting("ChainServerAddress", _acs.Address);
            // Drops the tabs an earlier test opened, so CurrentControl and the caption lookups
            // only see this test's tab.
            TabManager.INSTANCE.Tabs.TabPages.Clear();
            if (!Window.Controls.Contains(TabManager.INSTANCE.Tabs))
                Window.Controls.Add(TabManager.INSTANCE.Tabs);
            Window.Show();
            Dialogs.Watch();
        }

        public void Dispose()
        {
            _acs.Dispose();
            _pos.Dispose();
            File.Delete(_host.SettingsFile);
        }

        private static int Port(HttpStandIn server) => new Uri(server.Address).Port;

        /// <summary>
        /// The Settings type is found by name and changed through the ApplicationSettingsBase
        /// indexer. Save is never called, so only the in-memory value for this process changes.
        /// </summary>
        private static void SetPluginSetting(string name, string value)
        {
            var type = typeof(BiometricPlugin).Assembly.GetType("LormeDor.iiko.Back.Plugins.Biometric.Properties.Settings");
            ((ApplicationSettingsBase)type.GetProperty("Default").GetValue(null))[name] = value;
        }

        /// <summary>
        /// Each string becomes one input line for the host. The trailing newline makes the last one
        /// a complete line too.
        /// </summary>
        private void Answer(params string[] lines) => _host.Input = new StringReader(string.Join("\n", lines) + "\n");

        /// <summary>
        /// Looks only at records for this key that are not deleted. Returns null when no TextBox of
        /// that name exists, which the empty-password test asserts.
        /// </summary>
        private string Stored(Guid key, string name) =>
            _host.PluginSettings.Where(s => s.PluginKey == key && !s.Deleted)
                .SelectMany(s => PluginSettingsService.Deserialize(s.RawValue)).OfType<TextBox>().FirstOrDefault(s => s.Key == name)?.Value;

        /// <summary>The settings the settings dialog would have saved before.</summary>
        private SettingsData SaveSettings(string password = "hash")
        {
            // Threshold 75 is the "from" value the settings-change log is checked against.
            // Password is "hash" unless a test passes another.
            var data = new SettingsData
            {
                ServerAddress = new Uri(_acs.Address), Login = "front", Pas = "front-pass", Timeout = 10000, Threshold = 75,
                IikoServerAddress = $"http://127.0.0.1:{Port(_pos)}/", Chain = $"http://127.0.0.1:{Port(_pos)}/", UserName = "admin", Password = password,
                GuidOrg = Corporation.ToString()
            };
            SettingsLoader.SaveSettings(data);
            return data;
        }

        private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).First();

        /// <summary>
        /// Checks the direct children first, then recurses into each child in order. Returns null
        /// when nothing of type T is found anywhere below root.
        /// </summary>
        private static T First<T>(Control root) where T : Control =>
            root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(First<T>).FirstOrDefault(c => c != null);

        private static MenuGroup Start() => new BiometricPlugin().MenuGroup;

        private static Control OpenTab(string caption)
        {
            // Single throws if no menu item, or more than one, has this caption.
            TabManager.INSTANCE.Open(Start().Items.OfType<MenuItem>().Single(i => i.Caption == caption).TabPage);
            return TabManager.INSTANCE.CurrentControl;
        }

        [Fact]
        public void ModesTabSavesEachRolesModeWhereTheFrontReadsIt()
        {
            // One answer for each message the modes tab shows while opening and saving.
            Answer("OK", "OK", "OK");
            var control = OpenTab("Setting up modes");
            var grid = First<DataGridView>(control);
            var cook = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Position"].Value == "Cook");
            cook.Cells["Mode"].Value = "TimeControl";
            control.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single().PerformClick();

            // The key of the modes record, which the front host tests also write. The front reads
            // each role's mode from it.
            var modes = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Stored(new Guid("b5e67c18-c1a4-454a-a673-844a3a6a1011"), "ModsSettings"));
            Assert.Equal("TimeControl", modes["ModsForPositions"]["Cook"]);
            // Cashier was left untouched, so it keeps "Main".
            Assert.Equal("Main", modes["ModsForPositions"]["Cashier"]);
        }

        [Fact]
        public void SettingsDialogSavesTheFrontSettingsAndLogsWhatChanged()
        {
            SaveSettings();
            var dialog = new ConfigInputBox();
            dialog.Show();
            Find<System.Windows.Forms.TextBox>(dialog, "LoginBox").Text = "front";
            Find<System.Windows.Forms.TextBox>(dialog, "PasBox").Text = "front-pass";
            Find<System.Windows.Forms.TextBox>(dialog, "Threshold").Text = "80";
            // Unchecking passIgnore makes the dialog take the POS password typed below instead of
            // keeping the stored one.
            Find<CheckBox>(dialog, "passIgnore").Checked = false;
            Find<System.Windows.Forms.TextBox>(dialog, "Password").Text = "pos-pass";
            Find<Button>(dialog, "submit").PerformClick();

            var saved = JsonConvert.DeserializeObject<SettingsData>(Stored(SettingsKey, "CoreSettings"));
            Assert.Equal(80, saved.Threshold);
            // The stored form of "pos-pass". The plain text is never saved.
            Assert.Equal("f2b43eefb84ab78b86b153ab106a1897f81d10cd", saved.Password);
            Assert.Equal(Corporation.ToString(), saved.GuidOrg);
            Assert.False(string.IsNullOrEmpty(saved.ServerToken));
            Assert.Contains("User 'admin Administrator' changed settings", SettingsChanges.RecentLog);
            Assert.Contains("'Threshold' from '75' to '80'", SettingsChanges.RecentLog);
            Assert.Contains("'Front Password' changed", SettingsChanges.RecentLog);
        }

        [Fact]
        public void SettingsDialogRefusesAnEmptyFrontPasswordOnTheFirstSetup()
        {
            // No SaveSettings here, so this is the first setup and nothing is stored yet.
            Answer("OK");
            var dialog = new ConfigInputBox();
            dialog.Show();
            Find<Button>(dialog, "submit").PerformClick();
            Assert.Contains(_host.Printed, l => l.Contains("The password field must not be empty"));
            Assert.Null(Stored(SettingsKey, "CoreSettings"));
        }

        [Fact]
        public void MonitoringTabShowsRegistrationAndTheServersLicenceCounts()
        {
            SaveSettings();
            _pos.Licences["36029701"] = 2;
            var control = OpenTab("Monitoring");
            var grid = First<DataGridView>(control);
            string Status(int row) => grid.Rows[row].Cells["Status"].Value?.ToString();
            Assert.Equal("OK", Status(0));
            Assert.Equal("2", Status(1));
            Assert.Equal("0", Status(3));
            Assert.Equal("admin", Status(5));
            // Opening the tab links the organisation: its empty ExtId becomes the Corporation id.
            Assert.Equal(Corporation.ToString(), (string)_acs.Items("org_auth/organization").Single()["ExtId"]);

            Answer("OK");
            control.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Update licenses").PerformClick();
            Assert.Contains(_host.Printed, l => l.Contains("Failed to update licenses"));
        }

        [Fact]
        public void TimeControlTabKeepsItsChoiceInTheFrontSettings()
        {
            SaveSettings();
            Answer("OK");
            var control = OpenTab("Time control");
            Find<CheckBox>(control, "TimeControlCheck").Checked = true;
            Find<Button>(control, "Save").PerformClick();
            Assert.True(JsonConvert.DeserializeObject<SettingsData>(Stored(SettingsKey, "CoreSettings")).TimeControlCheck);
        }

        [Fact]
        public void OrdersTabJoinsClosedSalesWithTheOrdersSignInTypeAndFilters()
        {
            var orders = new OrdersStoreServer();
            orders.Start(Servers.Program.FreePort());
            // The plugin reads the orders store address from this file in the working directory.
            File.WriteAllText("LormeDorBiometric.config.json", JsonConvert.SerializeObject(new { firebaseAddress = orders.Address, timeout = 10000 }));
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), open = Guid.NewGuid();
            var day = DateTime.Today;
            // AuthorizeType 2 is shown as Finger and 1 as Card (see the expected rows). The third
            // order has type 0 and stays open.
            foreach (var (id, name, type) in new[] { (a, "Cashier", 2), (b, "Manager", 1), (open, "Cashier", 0) })
                orders.Orders[id.ToString()] = JObject.FromObject(new { Id = id, Date = day.ToString("yyyy-MM-dd"), AuthorizedName = name, GroupName = "Hall", AuthorizeType = type, Number = 1 });
            // Two closed sales of one order: 10 + 5 = 15 in that order's row.
            _host.Sales.Add(new SaleRecord { OrderId = a, OpenDate = day, CloseTime = day, ProductCost = 10m });
            _host.Sales.Add(new SaleRecord { OrderId = a, OpenDate = day, CloseTime = day, ProductCost = 5m });
            _host.Sales.Add(new SaleRecord { OrderId = b, OpenDate = day, CloseTime = day, ProductCost = 7m });
            // No CloseTime, so the sale is not closed and its order gets no row.
            _host.Sales.Add(new SaleRecord { OrderId = open, OpenDate = day, ProductCost = 3m });
            try
            {
                var control = OpenTab("Заказы");
                var grid = First<DataGridView>(control);
                Assert.Equal(new[] { "Cashier 15 Finger", "Manager 7 Card" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => $"{r.Cells["Name"].Value} {r.Cells["ProductCost"].Value:0} {r.Cells["Type"].Value}"));

                var employee = First<ComboBox>(control);
                employee.SelectedItem = "Cashier";
                // After filtering to Cashier, the last row is a count by sign-in type. Only the
                // one closed finger order counts; the open order does not.
                Assert.Equal("Pin: 0 Card: 0 Finger: 1", grid.Rows[grid.Rows.Count - 1].Cells["Type"].Value);
            }
            finally
            {
                // Disposed in finally so the port is released even when an assertion fails.
                orders.Dispose();
            }
        }

        [Fact]
        public void RegisteringTheServerStopsAtTheRefusedLicenceAndRemovesTheNewOrganisation()
        {
            SaveSettings();
            Answer("OK");
            var dialog = new RegInputBox();
            dialog.Show();
            foreach (var (name, value) in new[] { ("ServerAddressReg", "http://127.0.0.1"), ("PortReg", "9000"), ("OrgNameReg", "Second"), ("LoginReg", "second"), ("PasReg", "p") })
                Find<System.Windows.Forms.TextBox>(dialog, name).Text = value;
            Find<Button>(dialog, "submit").PerformClick();

            // The entered organisation name stays in the chain config even though registration
            // failed.
            Assert.Equal("Second", ChainLoader.GetCurrentConfig().OrgNameReg);
            Assert.True(_host.Printed.Any(l => l.Contains("Server registration failed")), string.Join("\n", _host.Printed));
            Assert.Contains("POST token_by_license", _acs.Requests);
            // The organisation created for the registration is deleted once the licence is
            // refused.
            Assert.DoesNotContain(_acs.Items("org_auth/organization"), o => (string)o["Title"] == "Second");
        }

        [Fact]
        public void JoiningAChainDropsTheServersAccountAndOnlyItsEmployeesWhoseCardsTheChainHas()
        {
            SaveSettings();
            // A second organisation, reached through account 5, plays the chain.
            var chain = _acs.Add("org_auth/organization", new { Title = "Chain", ExtId = "chain", PluginType = 1 });
            _acs.Add("org_auth/org_access", new { AccessLevel = 2, Org = (int)chain["Id"], User = 5 });
            // Card 1001 also belongs to a chain employee, so this server employee is dropped.
            _acs.Add("acl/employee", new { Card = "1001", Org = (int)_org["Id"] });
            // These stay: card 1002 is not in the chain, and the chain's own employee is
            // untouched.
            var kept = new[] { _acs.Add("acl/employee", new { Card = "1002", Org = (int)_org["Id"] }), _acs.Add("acl/employee", new { Card = "1001", Org = (int)chain["Id"] }) };
            var dialog = new ChainInputBox();
            dialog.Show();
            Find<System.Windows.Forms.TextBox>(dialog, "LoginChain").Text = "chain";
            Find<System.Windows.Forms.TextBox>(dialog, "PasChain").Text = "chain-pass";
            Find<Button>(dialog, "Connect").PerformClick();

            // The order of the remaining ids is asserted too.
            Assert.Equal(kept.Select(e => (int)e["Id"]), _acs.Items("acl/employee").Select(e => (int)e["Id"]));
            // The server's front account is removed from the ACS users.
            Assert.DoesNotContain(_acs.Items("org_auth/user"), u => (string)u["UserName"] == "front");
        }

        [Fact]
        public void TransferFromTheOldServerPostsItsEmployeesAndFingerprints()
        {
            SaveSettings();
            var old = new OldFingerprintServer();
            old.Start(Servers.Program.FreePort());
            Guid employeeId = Guid.NewGuid(), noCard = Guid.NewGuid();
            // Only this user has a usable card and becomes the single ACS employee.
            old.Users.Add(JObject.FromObject(new { id = 1, employeeId, card = "2001", pin = 1 }));
            // Skipped for its card value. Its fingerprint is then dropped as well.
            old.Users.Add(JObject.FromObject(new { id = 2, employeeId = noCard, card = "not a card", pin = 2 }));
            old.Users.Add(JObject.FromObject(new { id = 3, employeeId = Guid.NewGuid(), card = (string)null, pin = 3 }));
            old.Fingers.Add(JObject.FromObject(new { id = 4, number = 1, fingerprint = "LOST-TPL", employeeId = noCard }));
            old.Fingers.Add(JObject.FromObject(new { id = 5, number = 3, fingerprint = "OLD-TPL", employeeId }));
            try
            {
                var dialog = new LormeDor.iiko.Back.Plugins.Biometric.OldSettings.OldConfigInputBox();
                dialog.Show();
                Find<System.Windows.Forms.TextBox>(dialog, "NameServerBD").Text = old.Address;
                // The old-server dialog takes the target organisation id in this box.
                Find<System.Windows.Forms.TextBox>(dialog, "NameBD").Text = _org["Id"].ToString();
                Find<Button>(dialog, "Submit").PerformClick();
            }
            finally
            {
                old.Dispose();
            }
            var employee = _acs.Items("acl/employee").Single();
            Assert.Equal("2001", (string)employee["Card"]);
            var finger = _acs.Items("acl/fingerprint").Single();
            Assert.Equal("OLD-TPL", (string)finger["Fingerprint"]);
            // The fingerprint is posted with the new ACS employee's Id as its owner, not the old
            // server's ids.
            Assert.Equal((int)employee["Id"], (int)finger["Owner"]);
        }

        [Fact]
        public void CardSyncPutsTheBackOfficeCardOnTheCloudEmployee()
        {
            SaveSettings();
            // The card sync is one loop for the process: stop the one an earlier test started against its server.
            BiometricPlugin.CancelTokenSource.Cancel();
            BiometricPlugin.CancelTokenSource = new CancellationTokenSource();
            // Clears the static loop so that Start below creates one against this test's server.
            typeof(BiometricPlugin).GetField("_cardSync", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(BiometricPlugin).Assembly.GetType("LormeDor.iiko.Back.Plugins.Biometric.Employees.EmployeeDataLoader")
                .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // a cook without a back-office card comes first: the sync goes on past him
            var cook = Guid.NewGuid();
            _host.Users.Add(new User { Id = cook, Name = new LocalizableName("Cook"), LoginName = "cook", Code = "12", Employee = true });
            // Also in zone 5. The last assertion checks that the card update keeps zones.
            _acs.Add("acl/employee", new { ExtId = cook, Card = "1003", Org = (int)_org["Id"], AllowedUnits = new int[0], AllowedZones = new[] { 5 } });
            var cloud = _acs.Add("acl/employee", new { ExtId = CashierId, Card = "1001", Org = (int)_org["Id"], AllowedUnits = new int[0], AllowedZones = new[] { 5 } });
            Start();
            JToken Cashier() => _acs.Items("acl/employee").Single(e => (int)e["Id"] == (int)cloud["Id"]);
            // Polls for up to 100 × 100 ms = 10 s, since the sync runs on its own loop.
            for (var i = 0; i < 100 && (string)Cashier()["Card"] != "5001"; i++)
                Thread.Sleep(100);
            Assert.Equal("5001", (string)Cashier()["Card"]);
            Assert.Equal(new[] { 5 }, Cashier()["AllowedZones"].ToObject<int[]>());
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(1, false)]
        public void ServerLicenceIsGrantedOnlyByPluginTypeOrADeviceLicence(int pluginType, bool expected)
        {
            SaveSettings();
            // Setting ExtId links the organisation to this Corporation, so the check finds it.
            _org["ExtId"] = Corporation.ToString();
            // PluginType 2 grants the licence. With 1 the check fails, because no device licence
            // exists here.
            _org["PluginType"] = pluginType;
            Assert.Equal(expected, Helper.CheckServerHasLicense(BiometricType.Face));
        }

        [Theory]
        [InlineData("{\"OrgNameReg\":\"A\",\"PortReg\":80}", "A")]
        [InlineData("\"{\\\"OrgNameReg\\\":\\\"A\\\"}\"", "A")]
        [InlineData("not json", null)]
        public void ChainDataIsReadFromTheCoreSettingsRecord(string stored, string expected)
        {
            // The stored value may be plain JSON, a JSON string that holds JSON, or not JSON. Only
            // the last gives null and a printed conversion error.
            _host.StorePluginSettings(new PluginSettings(ChainLoader.AssemblyId, ChainLoader.SettingId, "BiometricConfig",
                PluginSettingsService.Serialize(new List<Setting> { new TextBox { Key = "CoreSettings", Value = stored } })));
            Answer("OK");
            var data = ChainLoader.GetCurrentConfig();
            Assert.Equal(expected, data?.OrgNameReg);
            if (expected == null)
                Assert.Contains(_host.Printed, l => l.Contains("Could not convert settings data"));
        }
    }
}
