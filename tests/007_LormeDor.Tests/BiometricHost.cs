using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using LormeDor.iiko.Front.Biometric;
using LormeDor.iiko.Front.Biometric.Cache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Host;
using Servers;
using Servers.Biometric;

namespace Biometric.Tests
{
    /// <summary>The stand-in host with two users, the ACS and POS stand-ins, the shared settings file, and the plugin started as the host does.</summary>
    public abstract class BiometricHost : IDisposable
    {
        /// <summary>
        /// The same ids as the back-office tests use.
        /// </summary>
        protected static readonly Guid CashierId = new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0201");
        protected static readonly Guid ManagerId = new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0202");
        protected const string OrgGuid = "0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0701";
        protected const string CashierFinger = "TPL-CASHIER-RIGHT-INDEX-0001";
        protected const string ManagerFinger = "TPL-MANAGER-RIGHT-INDEX-0002";
        /// <summary>
        /// One directory per test run, created in the constructor.
        /// </summary>
        private static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "biometric-tests-" + Guid.NewGuid().ToString("N"));

        protected readonly FrontHostState Host = new FrontHostState { DataDirectory = DataDirectory };
        protected readonly AcsServer Acs = new AcsServer();
        protected readonly PosAttendanceServer Pos = new PosAttendanceServer { Login = "admin", Password = "pos-pass" };
        protected readonly Dictionary<string, object> Data;
        protected BiometricPlugin Plugin;

        protected BiometricHost()
        {
            Acs.Start(Program.FreePort());
            Pos.Start(Program.FreePort());
            // Mono's two connections a server, as the cash desk has them for the POS server (its client calls it first)
            ServicePointManager.FindServicePoint(new Uri(Pos.Address)).ConnectionLimit = 2;
            Acs.Seed(JObject.Parse(@"{
              'org_auth/user': [ { UserName: 'front', Password: 'front-pass' } ],
              'org_auth/organization': [ { Title: 'Main restaurant', ExtId: '" + OrgGuid + @"', PluginType: 1 } ],
              'org_structure/zone': [ { Title: 'Main restaurant', Org: 2 } ],
              'acl/employee': [ { ExtId: '" + CashierId + @"', Card: '1001', Org: 2 }, { ExtId: '" + ManagerId + @"', Card: '1002', Org: 2 } ],
              'acl/fingerprint': [ { Number: 1, Fingerprint: '" + CashierFinger + "', Owner: 4 }, { Number: 1, Fingerprint: '" + ManagerFinger + @"', Owner: 5 } ],
              'org_auth/org_access': [ { AccessLevel: 2, Org: 2, User: 1 } ] }"));
            Acs.Add("org_auth/server", new { Addr = "http://127.0.0.1", Port = new Uri(Pos.Address).Port, Org = 2 });
            Pos.Employees.Add((CashierId.ToString(), "Cashier", "1"));
            Pos.Employees.Add((ManagerId.ToString(), "Manager", null));
            // The department id the time-control test expects on the opened attendance.
            Pos.Departments.Add(("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0601", "1", "Main restaurant"));

            Host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk 1" });
            Host.Users.Add(new User { Id = CashierId, Name = "Cashier", Pin = "0000", Card = "1001", Roles = { "Cashier" } });
            // Only the manager has the ACS role, which the open-attendances test relies on. Cards
            // match the ACS employees' cards.
            Host.Users.Add(new User { Id = ManagerId, Name = "Manager", Pin = "1111", Card = "1002", Roles = { "ACS", "Manager" } });
            Host.SettingsFile = Path.Combine(DataDirectory, "plugin-settings.json");
            Directory.CreateDirectory(DataDirectory);
            FrontHostState.Current = Host;
            // Serialised only in Start, so a test has to change Data before calling Start.
            Data = new Dictionary<string, object>
            {
                ["ServerAddress"] = Acs.Address, ["Timeout"] = 10000, ["Version"] = "1.0", ["Login"] = "front", ["Pas"] = "front-pass",
                ["GuidOrg"] = OrgGuid, ["Threshold"] = 60, ["IikoServerAddress"] = Pos.Address, ["SentryKey"] = "http://key@127.0.0.1:9/1",
                ["UserName"] = "admin", ["Password"] = "pos-pass", ["Chain"] = Pos.Address, ["TimeControlCheck"] = true
            };
            // Settings are static and outlive each test, so every mode is switched off here and
            // Start turns on the requested ones.
            foreach (var name in new[] { "FingerMain", "TimeControl", "MultiСontrol", "FaceScannerMain", "FaceScannerTimeControl", "UseWpfNotifications" })
                Setting(name, false);
            // The fraud test expects attempts to stop at number 3.
            Setting("CountOfAuthAttempt", 3);
            BiometricPlugin.ServerAddress = new Uri(Acs.Address);
        }

        /// <summary>Changes a setting of the plugin's Settings (internal) through its indexer.</summary>
        protected static void Setting(string name, object value)
        {
            var type = typeof(BiometricPlugin).Assembly.GetType("LormeDor.iiko.Front.Biometric.Properties.Settings");
            var settings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null);
            settings[name] = value;
        }

        /// <summary>Writes the shared settings file as the back office does, then starts the plugin and waits for its first sync.</summary>
        protected void Start(params string[] modes)
        {
            foreach (var mode in modes)
                Setting(mode, true);
            // The core settings record, and the modes record giving Cashier TimeControl and
            // Manager Main, which the multi-control theory relies on.
            var records = new[]
            {
                Record("47bb7fbc-a521-48e0-8bab-c0fde49d1e30", "47bb7fbc-a521-48e0-8bab-c0fde49d1e36", JsonConvert.SerializeObject(Data)),
                Record("b5e67c18-c1a4-454a-a673-844a3a6a101f", "b5e67c18-c1a4-454a-a673-844a3a6a1011", "{\"ModsForPositions\":{\"Cashier\":\"TimeControl\",\"Manager\":\"Main\"}}")
            };
            File.WriteAllText(Host.SettingsFile, JsonConvert.SerializeObject(records));
            Plugin = new BiometricPlugin();
            // The plugin syncs in the background. Tests assert only after its first sync has
            // printed.
            WaitFor(() => Printed("Sync ended!"));
        }

        private static object Record(string id, string key, string value) => new
        {
            Id = id, PluginKey = key, Name = "Biometric", Deleted = false, Created = DateTime.Now,
            RawValue = JsonConvert.SerializeObject(new[] { new { Type = "TextBox", Key = "Settings", Value = value } })
        };

        protected bool Printed(string text) => Lines().Any(l => l.Contains(text));

        protected List<string> Lines()
        {
            // Plugin threads append to Printed, so a copy is taken under its lock.
            lock (Host.Printed) return Host.Printed.ToList();
        }

        /// <summary>
        /// Polls every 50 ms. On timeout the message carries everything printed so far, with each
        /// line cut to 300 characters.
        /// </summary>
        protected void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("the plugin did not get there in time; it printed:\n" + string.Join("\n", Lines().Select(l => l.Length > 300 ? l.Substring(0, 300) : l)));
                Thread.Sleep(50);
            }
        }

        /// <summary>A finger on the reader (the reader stand-in raises its capture).</summary>
        protected static void Finger(string template) => ZKFPEngXControl.ZKFPEngX.Place(template);

        /// <summary>
        /// Enum.Parse throws for a name that is not a BiometricEventType.
        /// </summary>
        protected List<JObject> Events(string type) =>
            Acs.Items("acl/event").Where(e => (int)e["EventType"] == (int)Enum.Parse(typeof(LormeDor.Biometric.ApiClient.Models.BiometricEventType), type)).ToList();

        public void Dispose()
        {
            // The plugin is disposed first, then its static state is cleared, and only then are
            // the servers stopped.
            Plugin?.Dispose();
            // the plugin's static events outlive it (the host creates it once): the next test's plugin starts clean
            foreach (var type in new[] { "LormeDor.iiko.Front.Biometric.FingerprintListener", "LormeDor.iiko.Front.Biometric.FaceScanner.ScannerWorker" })
                typeof(BiometricPlugin).Assembly.GetType(type).GetField("EmployeeCardRolled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(LormeDor.Biometric.ApiClient.ApiClient).GetField("MessageNotify", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // The caches are process-wide, and tests assert whether the cashier's attendance is in
            // them.
            AttendanceCache.Instance.Cache.Clear();
            foreach (var item in AttendanceToSendCache.Instance.Cache.List)
                AttendanceToSendCache.Instance.Cache.Remove(item);
            Acs.Dispose();
            Pos.Dispose();
        }
    }
}
