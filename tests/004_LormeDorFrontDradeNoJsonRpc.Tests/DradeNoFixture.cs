using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.DradeNo.JsonRpc;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Servers.DradeNo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DradeNo.Tests
{
    /// <summary>
    /// One host, one booking-service stand-in and one plugin for all tests: the plugin keeps its socket client,
    /// caches and session status in static members, as it does in the host's process.
    /// </summary>
    public class DradeNoFixture : IDisposable
    {
        public FrontHostState Host { get; } = new FrontHostState();
        public DradeNoServer Server { get; set; } = new DradeNoServer();
        public int Port { get; } = Servers.Program.FreePort();
        public DradeNoPlugin Plugin { get; }

        public DradeNoFixture()
        {
            Host.DataDirectory = Path.Combine(Path.GetTempPath(), "dradeno-tests-" + Guid.NewGuid().ToString("N"));
            Host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            Host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            Host.Users.Add(new User { Id = Guid.NewGuid(), Name = "DradeNo integration", Pin = "YOUR_PIN" });
            // Tests refer to tables by number: 1–2 in the main hall, 3–6 on the terrace.
            Host.Halls.Add(new Section { Id = Guid.NewGuid(), Name = "Main hall", TableList = { Table(1), Table(2) } });
            Host.Halls.Add(new Section { Id = Guid.NewGuid(), Name = "Terrace", TableList = { Table(3), Table(4), Table(5), Table(6) } });
            Host.Clients.Add(new Client { Id = Guid.NewGuid(), Name = "Anna", Surname = "Petrova", PhoneList = { new Phone { Value = "+79001234567", IsMain = true } } });
            Host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Soup", Number = "101", Price = 250 });
            Host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Cash" });
            // This name must match the PaymentTypeName setting, because service prepayments are
            // expected under this type.
            Host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "DradeNo" });
            // Banquets are expected to get this ServeAtTables type even though a courier type is
            // also present.
            Host.OrderTypes.Add(new OrderType { Id = Guid.NewGuid(), Name = "At the tables", OrderServiceType = OrderServiceTypes.ServeAtTables });
            Host.OrderTypes.Add(new OrderType { Id = Guid.NewGuid(), Name = "Courier", OrderServiceType = OrderServiceTypes.DeliveryByCourier });
            // This is set before the plugin is created, because the plugin reaches the host
            // through this static.
            FrontHostState.Current = Host;

            // The server listens before the address is set and the plugin starts, so the first
            // connect can succeed. The fixture fails if no connection arrives within 10 s.
            Server.Start(Port);
            // The key must match the settings property name exactly as spelled, or the settings
            // indexer throws.
            SetSetting("Adress", $"ws://127.0.0.1:{Port}/");
            Plugin = (DradeNoPlugin)Activator.CreateInstance(typeof(DradeNoPlugin));
            WaitFor(() => Server.Connections == 1, 10, "the plugin did not connect");
        }

        private static Table Table(int number) => new Table { Id = Guid.NewGuid(), Number = number, Name = number.ToString() };

        public Table TableNo(int number) => Host.AllTables.First(t => t.Number == number);

        public static void SetSetting(string name, object value)
        {
            // The settings class is reached by name through reflection. The indexer changes the
            // process-wide Default instance in memory, so a change lasts for later tests until it
            // is set back.
            var type = typeof(DradeNoPlugin).Assembly.GetType("LormeDor.Front.DradeNo.JsonRpc.Properties.AppSettings");
            var settings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null);
            settings[name] = value;
        }

        /// <summary>Sends the service's call to the plugin and returns its reply.</summary>
        public JObject Call(string method, object parameters = null)
        {
            var reply = Server.Call(method, parameters == null ? null : JToken.FromObject(parameters));
            // Fails the test if the plugin does not answer within 20 s.
            Assert.True(reply.Wait(TimeSpan.FromSeconds(20)), method + ": no reply");
            return reply.Result;
        }

        /// <summary>
        /// Unlike a plain poll, this fails with the message once the time runs out.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds, string message)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, message);
                Thread.Sleep(100);
            }
        }

        /// <summary>The UpdateReserve params the service sends to book a banquet.</summary>
        public static JObject NewReserve(DateTime date, Guid[] tableIds, string phone, string name, int? deposit = null) =>
            new JObject
            {
                ["date"] = date.ToString("yyyy-MM-ddTHH:mm:ss"), ["registerTime"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["number"] = "7", ["duration"] = 120, ["type"] = "reserve", ["guestCount"] = 4, ["status"] = "other",
                ["comment"] = "birthday", ["tablesGUIDs"] = new JArray(tableIds.Select(t => t.ToString())), ["isRemind"] = true,
                ["guest"] = new JObject { ["surname"] = "Ivanov", ["name"] = name, ["phones"] = new JArray(phone) },
                ["DepositSum"] = deposit
            };

        public void Dispose()
        {
            // The plugin is closed first, while its server still runs.
            Plugin.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// Every test class in this collection shares one fixture, and so one plugin and one server.
    /// </summary>
    [CollectionDefinition("dradeno")]
    public class DradeNoCollection : ICollectionFixture<DradeNoFixture> { }
}
