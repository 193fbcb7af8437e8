using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.Remarked.JsonRpc;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Host;
using Servers.Remarked;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Remarked.Tests
{
    /// <summary>
    /// One host, the configuration, booking, loyalty and transport stand-ins and one plugin for all tests: the plugin keeps
    /// its socket, settings and caches in static members, as it does in the host's process. The waiter web server's
    /// port reservation runs the cmd/netsh stand-in (stubs/cmd on the PATH).
    /// </summary>
    public class RemarkedFixture : IDisposable
    {
        public FrontHostState Host { get; } = new FrontHostState();
        public RemarkedConfigServer Config { get; } = new RemarkedConfigServer();
        public RemarkedBookingServer Booking { get; } = new RemarkedBookingServer();
        public RemarkedLoyaltyServer Loyalty { get; } = new RemarkedLoyaltyServer();
        public TransportApiServer Transport { get; } = new TransportApiServer();
        /// <summary>
        /// Each server gets its own free port.
        /// </summary>
        public int WaiterPort { get; } = Servers.Program.FreePort();
        public int ConfigPort { get; } = Servers.Program.FreePort();
        public int BookingPort { get; } = Servers.Program.FreePort();
        public int LoyaltyPort { get; } = Servers.Program.FreePort();
        public int TransportPort { get; } = Servers.Program.FreePort();
        public RemarkedPlugin Plugin { get; }

        public RemarkedFixture()
        {
            Host.DataDirectory = Path.Combine(Path.GetTempPath(), "remarked-tests-" + Guid.NewGuid().ToString("N"));
            Host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            Host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000", Type = UserType.Cashier });
            Host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Oleg", LastName = "Smirnov", Pin = "1111", Type = UserType.Waiter, IsSessionOpen = true });
            Host.Halls.Add(new Section { Id = Guid.NewGuid(), Name = "Main hall", TableList = { Table(1), Table(2), Table(3) } });
            Host.Clients.Add(new Client { Id = Guid.NewGuid(), Name = "Anna", Surname = "Petrova", PhoneList = { new Phone { Value = "+79001234567", IsMain = true } } });
            Host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Cash" });
            Host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Remarked bonuses", PaymentSystemKey = "Remarked" });
            Host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Remarked certificate", PaymentSystemKey = "Remarked certificate" });
            Host.DiscountTypes.Add(new DiscountType { Id = DiscountId, Name = "Remarked loyalty", DiscountByFlexibleSum = true, CanApplySelectively = true });
            Host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Soup", Number = "101", Price = 250 });
            Host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Steak", Number = "102", Price = 900 });
            Host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Coffee", Number = "201", Price = 150 });
            Host.Products.Add(new Product { Id = CertificateDishId, Name = "Gift certificate", Number = "901", Price = 0 });
            // The host must be current before the plugin is created.
            FrontHostState.Current = Host;

            var settings = JObject.Parse(File.ReadAllText(SettingsFile()));
            settings["reserve"]["ws_address"] = $"ws://127.0.0.1:{BookingPort}/";
            // The loyalty API and the loyalty data are both served by the one loyalty server.
            settings["loyalty"]["address"] = settings["loyalty"]["loyalty_data_address"] = $"http://127.0.0.1:{LoyaltyPort}";
            settings["loyalty"]["iiko_waiter_settings"]["port"] = WaiterPort;
            // The period is set high so the order update timer does not fire during the run.
            settings["loyalty"]["order_update_time"] = 3600;
            settings["loyalty"]["discount_id"] = DiscountId.ToString();
            settings["sale_of_certificates"]["dish_guid"] = CertificateDishId.ToString();
            settings["show_pages"]["show_on_first_opening"]["url"] = $"http://127.0.0.1:{LoyaltyPort}/pages/welcome";
            settings["show_pages"]["pages_list"][0]["url"] = $"http://127.0.0.1:{LoyaltyPort}/pages/guest-card";
            Config.SettingsJson = settings.ToString();
            Config.Start(ConfigPort);
            Booking.Start(BookingPort);
            Loyalty.Start(LoyaltyPort);
            Transport.Start(TransportPort);
            // The stub directory goes first on PATH, so its cmd is found before the system's.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot(), "stubs", "cmd") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("NETSH_URLACL_FILE", Path.Combine(Host.DataDirectory, "urlacl.txt"));
            // The data directory must exist before the plugin starts writing to it.
            Directory.CreateDirectory(Host.DataDirectory);
            // These settings are changed in memory only, before the plugin reads them at creation.
            SetSetting("TransportApiAddress", $"http://127.0.0.1:{TransportPort}/api/1/");
            SetSetting("ConfigServerAddress", $"http://127.0.0.1:{ConfigPort}");
            SetSetting("UserPin", "0000");
            // Creating the plugin starts it. Every server and setting above must be ready by then.
            Plugin = (RemarkedPlugin)Activator.CreateInstance(typeof(RemarkedPlugin));
            // The tests start only once the plugin holds its booking socket.
            WaitFor(() => Booking.Connections == 1, 10, "the plugin did not connect");
        }

        /// <summary>
        /// Both ids are fixed for the process. They go into the host's types and into the settings.
        /// </summary>
        public static readonly Guid DiscountId = Guid.NewGuid(), CertificateDishId = Guid.NewGuid();

        private static string SettingsFile() => Path.Combine(RepoRoot(), "stubs", "Servers", "Remarked", "remarked-settings.json");

        private static string RepoRoot()
        {
            // The search walks up from the test binaries to the first directory holding the
            // settings file.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "Servers", "Remarked", "remarked-settings.json")))
                    return dir.FullName;
            throw new FileNotFoundException("remarked-settings.json");
        }

        private static Table Table(int number) => new Table { Id = Guid.NewGuid(), Number = number, Name = number.ToString() };

        public Table TableNo(int number) => Host.AllTables.First(t => t.Number == number);

        public static void SetSetting(string name, object value)
        {
            // The settings class is not public, so its Default instance is reached by reflection.
            var type = typeof(RemarkedPlugin).Assembly.GetType("LormeDor.Front.Remarked.JsonRpc.Properties.Settings");
            ((ApplicationSettingsBase)type.GetProperty("Default").GetValue(null))[name] = value;
        }

        /// <summary>Sends the service's call to the plugin and returns its reply.</summary>
        public JObject Call(string method, object parameters = null)
        {
            var reply = Booking.Call(method, parameters == null ? null : JToken.FromObject(parameters));
            // The test fails if the plugin gives no reply within 60 seconds.
            Assert.True(reply.Wait(TimeSpan.FromSeconds(60)), method + ": no reply");
            return reply.Result;
        }

        public static void WaitFor(Func<bool> condition, int seconds, string message)
        {
            // The condition is polled every 100 ms until it holds. The test fails once the
            // deadline passes.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, message);
                Thread.Sleep(100);
            }
        }

        /// <summary>The UpdateReserve params the service sends to book a reserve (guid null) or change one.</summary>
        public JObject NewReserve(Guid? guid, int table, string status = "new", JArray deposits = null) => new JObject
        {
            ["guid"] = guid?.ToString(), ["date"] = "2030-06-01T20:00:00", ["registerTime"] = "2030-05-20T10:00:00", ["number"] = "7",
            ["guest"] = new JObject { ["name"] = "Boris", ["surname"] = "Sokolov", ["phones"] = new JArray("+79005550011") },
            ["duration"] = 90, ["type"] = "reserve", ["guestCount"] = 3, ["status"] = status, ["comment"] = "window",
            ["tablesGUIDs"] = new JArray(TableNo(table).Id.ToString()), ["isRemind"] = true, ["cancelReason"] = "",
            ["dishes"] = new JArray(), ["deposits"] = deposits ?? new JArray(), ["isBanquet"] = false
        };

        public void Dispose()
        {
            // The plugin is disposed first, while the servers it talks to are still running.
            Plugin.Dispose();
            Booking.Dispose();
            Loyalty.Dispose();
            Transport.Dispose();
            Config.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one fixture for this collection. The assembly attribute stops the tests from
    /// running in parallel over its shared state.
    /// </summary>
    [CollectionDefinition("remarked")]
    public class RemarkedCollection : ICollectionFixture<RemarkedFixture> { }
}
