using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LormeDor.Binaries.ExternalOperations.RPC;
using LormeDor.Front.Plugins.QrCoffee;
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Servers.QrCoffee;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QrCoffee.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own host, scale and data
    /// directory. Dispose releases only the plugin.
    /// </summary>
    public class QrCoffeeTests : IDisposable
    {
        // PluService reads Url once per process, so every test names the same PLU list server.
        private static readonly int PluPort = Servers.Program.FreePort();
        /// <summary>
        /// This server starts on first use and is never stopped, so its port stays bound for the
        /// rest of the run.
        /// </summary>
        private static readonly Lazy<PluListServer> PluServer = new Lazy<PluListServer>(() =>
        {
            var server = new PluListServer();
            server.Start(PluPort);
            return server;
        });

        private readonly FrontHostState _host = new FrontHostState();
        private readonly ProductScale _cup = new ProductScale { Id = Guid.NewGuid(), Name = "Cup" };
        private QrCoffeePlugin _plugin;

        public QrCoffeeTests()
        {
            // A fresh directory per test keeps one test's settings and stored data from reaching
            // the next.
            _host.DataDirectory = Path.Combine(Path.GetTempPath(), "qrcoffee-tests-" + Guid.NewGuid().ToString("N"));
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Coffee point" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            // The indexes are not consecutive. The expected codes follow each size's rank in the
            // scale, not its index: L (index 5, third) gets 0012 + 20 = 0032, and the fourth size
            // gets no code.
            foreach (var (name, index) in new[] { ("S", 1), ("M", 2), ("L", 5), ("XXL", 10) })
                _cup.Sizes.Add(new ProductSize { Id = Guid.NewGuid(), Name = name, MenuIndex = index });
            // Coffee's base PLU comes from its foreign description and is shifted by size. Soup
            // has no PLU, so it never gets a code.
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Coffee", Number = "201", Price = 150, DescriptionForeign = "PLU=0012", ScaleEntity = _cup });
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Latte", Number = "202", Price = 200, DescriptionForeign = "PLU=0040" });
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Soup", Number = "101", Price = 250 });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Kiosk", Kind = PaymentTypeKind.Kiosk });
            // This is set before any plugin is created, because the plugin reaches the host
            // through this static.
            FrontHostState.Current = _host;
        }

        public void Dispose() => _plugin?.Dispose();

        private string ConfigPath => Path.Combine(_host.Operations.GetConfigsDirectoryPath(), "PluginSettings.json");

        /// <summary>
        /// The settings file is written before the plugin is created, so the plugin starts with
        /// these values. They must agree with Packet: "01"+"02" is the packet prefix, ValidDays 3
        /// sets the expiry, and Key "k1" is the hash suffix.
        /// </summary>
        private void Start(Action<PluginSettings> change = null)
        {
            var settings = new PluginSettings { CompanyID = "01", DepartmentID = "02", Key = "k1", ValidDays = 3, Header = "Coffee", Url = $"http://127.0.0.1:{PluPort}/plu" };
            change?.Invoke(settings);
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(settings));
            _plugin = new QrCoffeePlugin();
        }

        private Order Order(params (string product, decimal amount, string size)[] items)
        {
            var order = _host.OpenOrder();
            foreach (var (product, amount, size) in items)
                _host.AddProduct(order, _host.Products.First(p => p.Name == product), amount).SizeEntity = _cup.Sizes.FirstOrDefault(s => s.Name == size);
            return order;
        }

        /// <summary>
        /// Keeps only QR lines and strips the 6-character "| [QR " prefix and the closing bracket,
        /// leaving the bare code.
        /// </summary>
        private List<string> PrintedCodes() =>
            _host.Printed.Where(l => l.StartsWith("| [QR ")).Select(l => l.Substring(6).TrimEnd(']')).ToList();

        /// <summary>
        /// The call goes through the RPC byte encoding, as a kiosk call would. orderId is an object
        /// so a test can pass Guid.Empty or an unknown id.
        /// </summary>
        private RpcResponse CallKiosk(object orderId) =>
            Helper.ByteArrayToResponse(_host.Operations.CallExternalOperation(0, "QrCoffeePlugin", "GetOrderAdditionalPrintInfoExternal",
                Helper.RequestToByteArray(new RpcRequest { Params = new Dictionary<string, object> { ["orderId"] = orderId } })));

        /// <summary>
        /// Builds the expected code: company+department, issue date, expiry three days later,
        /// "000001", a 4-digit PLU and a 2-digit amount. Then come the first 16 hex characters of
        /// SHA-256 over a fixed prefix, the packet and "+k1". Packet("0040", "02") is 28 characters
        /// plus 16 of hash.
        /// </summary>
        private static string Packet(string plu, string amount)
        {
            var packet = "0102" + DateTime.Now.ToString("ddMMyy") + DateTime.Now.AddDays(3).ToString("ddMMyy") + "000001" + plu + amount;
            using (var sha = SHA256.Create())
                return packet + string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("FrankeVending~" + packet + "+k1")).Select(b => b.ToString("x2"))).Substring(0, 16);
        }

        /// <summary>
        /// Polls at most 100 times at 100 ms, about 10 s, and returns without failing. The
        /// assertions that follow report a timeout.
        /// </summary>
        private void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void ClosingAnOrderPrintsOneSignedQrPerProductGroupOnce()
        {
            Start(s => s.PrintQrOnOrderClosing = true);
            // The two medium coffees merge into one code with amount 02 (0012 + 10 for M). Soup
            // prints nothing.
            var order = Order(("Coffee", 1, "M"), ("Coffee", 1, "M"), ("Latte", 1, null), ("Soup", 1, null));

            _host.CloseOrder(order);
            // A change event after closing must not print the codes a second time.
            _host.OrderChanged(order);

            Assert.Equal(new[] { Packet("0022", "02"), Packet("0040", "01") }, PrintedCodes());
            Assert.Contains("| Размер M", _host.Printed);
        }

        /// <summary>
        /// Closing prints both codes whether or not PrintQrOnOrderClosing is set. OnlyExternal
        /// suppresses every slip.
        /// </summary>
        [Theory]
        [InlineData(false, false, 2)]
        [InlineData(true, false, 2)]
        [InlineData(false, true, 0)]
        [InlineData(true, true, 0)]
        public void SlipsPrintOnTheChosenTriggerUnlessOnlyExternal(bool onClosing, bool onlyExternal, int slips)
        {
            Start(s => { s.PrintQrOnOrderClosing = onClosing; s.OnlyExternal = onlyExternal; });

            _host.CloseOrder(Order(("Coffee", 1, null), ("Latte", 2, null)));

            Assert.Equal(slips, PrintedCodes().Count);
        }

        [Fact]
        public void KioskOperationAnswersTheCodesOfAKioskPaidOrderAndMarksItServed()
        {
            Start(s => s.PrintQrOnOrderClosing = true);
            var order = Order(("Latte", 2, null));
            // After a Kiosk-type payment, the codes go to the kiosk answer, and closing the order
            // afterwards prints nothing.
            _host.AddPayment(order, _host.PaymentTypes[0], order.ResultSum, "TERM-7");

            var response = CallKiosk(order.Id);
            _host.CloseOrder(order);

            Assert.True(response.Success);
            var info = (JArray)JToken.FromObject(response.Params["AdditionalPrintInfo"]);
            Assert.Equal(Packet("0040", "02"), (string)info.Single()["Code"]);
            Assert.Equal("ClientAddress", (string)info.Single()["Type"]);
            // Text carries the Header setting.
            Assert.Equal("Coffee", (string)info.Single()["Text"]);
            Assert.Empty(PrintedCodes());
        }

        [Theory]
        [InlineData("empty")]
        [InlineData("unknown")]
        [InlineData("no items")]
        public void KioskOperationRefusesWithCode2041(string kind)
        {
            Start();
            var empty = _host.OpenOrder();
            // Guid.Empty, an id no order has, and an open order with no items all get the same
            // refusal.
            var id = kind == "empty" ? Guid.Empty : kind == "unknown" ? Guid.NewGuid() : empty.Id;

            var response = CallKiosk(id);

            Assert.False(response.Success);
            // The code comes back through JSON as a long, hence the double cast.
            Assert.Equal(2041, (int)(long)response.Exception.Data["Code"]);
        }

        [Fact]
        public void KioskOperationGivesNothingForAnOrderWithoutKioskPayment()
        {
            Start();

            // An order not paid at a kiosk gets a successful answer with an empty list, not a
            // refusal.
            var response = CallKiosk(Order(("Latte", 1, null)).Id);

            Assert.True(response.Success);
            Assert.Empty((JArray)JToken.FromObject(response.Params["AdditionalPrintInfo"]));
        }

        [Fact]
        public void MenuButtonRefreshesPluListFromUrlAndProductsWithoutPluGetNoCode()
        {
            var server = PluServer.Value;
            Start(s => { s.UseUrlForPluMapping = true; s.PrintQrOnOrderClosing = true; });
            // Supplies "0" to the first input the button reads.
            _host.Input = new StringReader("0\n");

            _host.PluginsMenuButtons.Single(b => b.Caption == "QrCoffeePlugin").Callback(_host.Operations.ViewManager);
            // The refresh runs in the background, and the list lands in custom data "PluList".
            WaitFor(() => _host.Operations.TryGetCustomData("PluList") != null);
            _host.CloseOrder(Order(("Coffee", 1, "L"), ("Soup", 1, null)));

            Assert.Contains("\"OriginArticle\":\"201\"", _host.Operations.TryGetCustomData("PluList"));
            Assert.Equal(new[] { Packet("0032", "01") }, PrintedCodes());
            // A product without a PLU is reported in print rather than stopping the other codes.
            Assert.Contains(_host.Printed, l => l.Contains("No matching PLU found for article '101'"));
        }

        [Fact]
        public void EachSizeOfACompoundProductGetsItsOwnCode()
        {
            Start(s => s.PrintQrOnOrderClosing = true);
            var order = _host.OpenOrder();
            var coffee = _host.Products.First(p => p.Name == "Coffee");
            foreach (var size in new[] { "S", "M" })
                order.ItemList.Add(new OrderCompoundItem { Id = Guid.NewGuid(), ProductEntity = coffee, PrimaryComponentEntity = coffee, Amount = 1, Price = coffee.Price, SizeEntity = _cup.Sizes.First(s => s.Name == size) });

            _host.CloseOrder(order);

            Assert.Equal(new[] { Packet("0012", "01"), Packet("0022", "01") }, PrintedCodes());
        }

        /// <summary>The transport API's menu with one more item that has no tag list.</summary>
        private class MenuWithUntaggedItem : TransportMenuServer
        {
            protected override (int, object) Answer(HttpListenerRequest request, string body)
            {
                var (status, reply) = base.Answer(request, body);
                if (!(reply is JObject menu))
                    return (status, reply);
                // The reply is cloned so the added item stays out of the object the base server
                // returned. Replies that are not objects pass through unchanged.
                menu = (JObject)menu.DeepClone();
                ((JArray)menu["itemGroups"][0]["items"]).Add(new JObject { ["name"] = "Water", ["sku"] = "301", ["tags"] = null });
                return (status, menu);
            }
        }

        [Fact]
        public void AnUntaggedMenuItemDoesNotStopThePluListFromTheOtherTags()
        {
            using (var server = new MenuWithUntaggedItem())
            {
                var port = Servers.Program.FreePort();
                server.Start(port);
                Start(s => { s.UseWebMenu = true; s.TransportApiUrl = $"http://127.0.0.1:{port}/api/1/"; s.TransportApiKey = "qr-coffee-key"; s.ExternalMenuId = "1001"; });

                // Waits for either outcome message, so a failed refresh also ends the wait.
                WaitFor(() => _host.Printed.Any(l => l.StartsWith("[NOTIFICATION") || l.StartsWith("[ERROR")));

                // Water (sku 301), which has null tags, is left out, while the other items still
                // make the list.
                Assert.Equal("[{\"OriginArticle\":\"201\",\"PluCode\":12},{\"OriginArticle\":\"202\",\"PluCode\":40}]", _host.Operations.TryGetCustomData("PluList"));
            }
        }

        [Theory]
        [InlineData("qr-coffee-key", "[{\"OriginArticle\":\"201\",\"PluCode\":12},{\"OriginArticle\":\"202\",\"PluCode\":40}]")]
        [InlineData("wrong-key", null)]
        public void PluListComesFromTheExternalMenuTags(string apiKey, string expected)
        {
            using (var server = new TransportMenuServer())
            {
                var port = Servers.Program.FreePort();
                server.Start(port);
                Start(s => { s.UseWebMenu = true; s.TransportApiUrl = $"http://127.0.0.1:{port}/api/1/"; s.TransportApiKey = apiKey; s.ExternalMenuId = "1001"; });

                WaitFor(() => _host.Printed.Any(l => l.StartsWith("[NOTIFICATION") || l.StartsWith("[ERROR")));

                // With a wrong key nothing is stored, and the error is printed instead of the
                // success notice.
                Assert.Equal(expected, _host.Operations.TryGetCustomData("PluList"));
                Assert.Contains(expected == null ? "[ERROR QrCoffeePlugin] Ошибка обновления кодов PLU." : "[NOTIFICATION QrCoffeePlugin] PLU-коды успешно обновлены.", _host.Printed);
            }
        }

        [Theory]
        [InlineData("S", "0012")]
        [InlineData("M", "0022")]
        [InlineData("L", "0032")]
        [InlineData("XXL", null)]
        public void SizeRankInTheScaleRaisesThePluByTen(string size, string plu)
        {
            Start();

            _host.CloseOrder(Order(("Coffee", 1, size)));

            Assert.Equal(plu == null ? new string[0] : new[] { Packet(plu, "01") }, PrintedCodes());
        }

        [Fact]
        public void OldConfigIsMigratedOnlyOnce()
        {
            // No settings file exists yet in the fresh directory, so this first start writes the
            // migrated one.
            _plugin = new QrCoffeePlugin();
            _plugin.Dispose();
            var migrated = JObject.Parse(File.ReadAllText(ConfigPath));
            migrated["CompanyID"] = "99";
            File.WriteAllText(ConfigPath, migrated.ToString());

            // The host starts again (its external operations are registered anew) on the same directories.
            FrontHostState.Current = new FrontHostState { DataDirectory = _host.DataDirectory, Terminals = _host.Terminals };
            // A second migration would overwrite the edited CompanyID, so reading "99" back shows
            // it ran only once.
            _plugin = new QrCoffeePlugin();

            Assert.Equal("demo-key", (string)migrated["Key"]);
            Assert.Equal(3, (int)migrated["ValidDays"]);
            Assert.Equal("99", QrCoffeePlugin.PluginConfigService.Get(s => s.CompanyID));
        }
    }
}
