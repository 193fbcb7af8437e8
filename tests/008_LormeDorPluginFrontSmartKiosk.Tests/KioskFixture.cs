using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using KioskClient;
using LormeDor.Front.Plugin.SmartKiosk;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Host;
using Servers.SmartKiosk;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SmartKioskPluginTests
{
    /// <summary>A fresh host (host-state.015.json), the kiosk settings records, the plugin-storage store with the
    /// kiosk menu, the reminders server, and the plugin started on a free port as FrontHost starts it.</summary>
    public abstract class KioskFixture : IDisposable
    {
        protected const string Mac = "AA:BB:CC:DD:EE:08";
        protected static readonly Guid KioskId = Guid.Parse("08000000-0000-0000-0000-0000000000c1");
        protected static readonly Guid Burger = Guid.Parse("15000000-0000-0000-0000-000000000701");
        protected static readonly Guid Cola = Guid.Parse("15000000-0000-0000-0000-000000000702");
        protected static readonly Guid Cheese = Guid.Parse("15000000-0000-0000-0000-000000000705");
        protected static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        protected readonly FrontHostState Host;
        protected readonly SmartKioskPlugin Plugin;
        protected readonly int Port = Servers.Program.FreePort();
        protected readonly RemindersServer Reminders = new RemindersServer();
        private readonly PluginStorageServer _storage = new PluginStorageServer();
        private readonly List<Kiosk> _kiosks = new List<Kiosk>();

        protected KioskFixture(Action<FrontHostState> arrange = null)
        {
            Host = FrontHostState.Load(Path.Combine(Dir, "host-state.015.json"));
            // Each fixture gets its own data directory, so plugin files never leak between tests.
            // File.Copy below would throw if the settings file already existed.
            Host.DataDirectory = Path.Combine(Path.GetTempPath(), "k008-" + Guid.NewGuid().ToString("N"));
            Host.SettingsFile = Path.Combine(Host.DataDirectory, "settings.json");
            Directory.CreateDirectory(Host.DataDirectory);
            File.Copy(Path.Combine(Dir, "kiosk-settings.008.json"), Host.SettingsFile);
            // Current is process-wide, and so are Settings.Default and RPCServer.Clients. That
            // shared state is why the assembly disables parallel tests.
            FrontHostState.Current = Host;

            var storagePort = Servers.Program.FreePort();
            _storage.Start(storagePort);
            // This is the kiosk menu: two groups with one product each, which GetDirectory must
            // return.
            var menu = new { KioskHierarchy = new[] { new { GroupId = Guid.Parse("15000000-0000-0000-0000-000000000601"), Products = new[] { Burger } },
                                                      new { GroupId = Guid.Parse("15000000-0000-0000-0000-000000000602"), Products = new[] { Cola } } } };
            // The menu goes into storage before the plugin is created, since it is posted before
            // construction. raw_data is JSON serialized a second time as a string.
            using (var web = new WebClient())
                web.UploadString($"http://127.0.0.1:{storagePort}/api/data/", JsonConvert.SerializeObject(
                    new { org = "08000000-0000-0000-0000-0000000000a1", data_type = "SKMenu", raw_data = JsonConvert.SerializeObject(menu) }));
            var remindersPort = Servers.Program.FreePort();
            Reminders.Start(remindersPort);

            // All settings are written before the plugin is constructed, and arrange runs just
            // before construction, so the plugin sees both.
            Setting("Port", Port);
            Setting("PluginStorageUrl", $"http://127.0.0.1:{storagePort}/api/data/");
            Setting("ApiEndPoint", $"http://127.0.0.1:{remindersPort}/");
            // The DSN points at a loopback address, so error reports are not sent off the machine.
            Setting("SentryDSN", "http://key@127.0.0.1:9/1");
            arrange?.Invoke(Host);
            Plugin = new SmartKioskPlugin();
        }

        /// <summary>Changes a plugin setting (Settings is internal to the plugin).</summary>
        protected static void Setting(string name, object value)
        {
            // GetType returns null if this name does not match, and the next line then throws.
            var type = typeof(SmartKioskPlugin).Assembly.GetType("LormeDor.Plugin.Front.SmartKiosk.Properties.Settings");
            var settings = (System.Configuration.ApplicationSettingsBase)type.GetProperty("Default", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            // Settings.Default is a static instance, so values set here persist for later tests in
            // the process until set again.
            settings[name] = value;
        }

        protected Kiosk Connect(string mac = Mac)
        {
            var kiosk = new Kiosk($"ws://127.0.0.1:{Port}/", "KIOSK-8", mac);
            _kiosks.Add(kiosk);
            return kiosk;
        }

        /// <summary>The registered kiosk connected and authorized behind the licence check, as RPCServer records an
        /// authorized connection (the host's licence slots always refuse: see LicenceSlotRefusesTheKiosk).</summary>
        protected Kiosk Authorized()
        {
            var kiosk = Connect();
            // This polls for up to 50 × 50 ms = 2.5 s until the server lists a client whose MAC
            // header matches.
            for (var i = 0; i < 50 && ConnectionOf(Mac) == null; i++)
                System.Threading.Thread.Sleep(50);
            // The kiosk is authorized directly on the server, bypassing the licence slot that
            // always refuses.
            Assert.NotNull(RPCServer.TryAuthorizeConnection(ConnectionOf(Mac).Value, KioskId, Mac, null));
            return kiosk;
        }

        /// <summary>
        /// Projecting to Guid? makes "no such client" come back as null rather than Guid.Empty.
        /// </summary>
        private static Guid? ConnectionOf(string mac) =>
            RPCServer.Clients.Where(c => c.Value.Item1.Headers.Get("MAC") == mac).Select(c => (Guid?)c.Key).FirstOrDefault();

        /// <summary>
        /// A JSON null result is a JValue, not C# null, so it passes through without throwing;
        /// PaymentReturned relies on this.
        /// </summary>
        protected static JToken Result(JObject reply) => reply["result"] ?? throw new Xunit.Sdk.XunitException("error: " + reply["error"]);

        protected Product Product(string name) => Host.Products.First(p => p.Name == name);

        /// <summary>
        /// Every call gives the dish a new id; baseItemId is the product.
        /// </summary>
        protected static object Dish(Guid id, int amount, params object[] simpleModifiers) =>
            new { id = Guid.NewGuid(), baseItemId = id, amount, simpleModifiers, groupModifiers = new object[0] };

        protected static object Basket(params object[] dishes) => new { dishes, dishPackages = new object[0] };

        /// <summary>SubmitBasket as the kiosk sends it (eat inside).</summary>
        protected static JToken Submit(Kiosk kiosk, string session, object basket) =>
            Result(kiosk.Call("SubmitBasket", new { basketContent = basket, orderParams = new { inside = true }, revision = "r1", userSession = session }));

        /// <summary>
        /// The kiosk sockets are closed before the plugin and the servers they talk to are
        /// disposed.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var kiosk in _kiosks)
                kiosk.Dispose();
            Plugin?.Dispose();
            _storage.Dispose();
            Reminders.Dispose();
        }
    }
}
