/*
 * Runs the JSON-RPC kiosk plugin end to end through KioskFixture. Each test starts the plugin on
 * its own port, connects kiosks over WebSocket, and checks replies, notifications and the host's
 * resulting state. Most tests call Authorized first, because calls from a kiosk that is not
 * authorized are refused. Host actions such as cafe session changes, stock changes or payment
 * returns are triggered on FrontHostState and then awaited as kiosk notifications. Menu reload
 * timing is driven by reading and writing static members of the plugin's MenuLoader through
 * reflection, and the constructor adds two LOYALTY operations answered inside the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Xunit;

namespace JsonRpcPlugin.Tests
{
    public class KioskJobsTests : KioskFixture
    {
        /// <summary>
        /// These ids must match the products and the sauce modifier group loaded from
        /// host-state.015.json. Tests use them where the plugin reports or accepts ids, and use
        /// Product(name) where a name is handier.
        /// </summary>
        private static readonly Guid Burger = Guid.Parse("15000000-0000-0000-0000-000000000701");
        private static readonly Guid Cola = Guid.Parse("15000000-0000-0000-0000-000000000702");
        private static readonly Guid Cheese = Guid.Parse("15000000-0000-0000-0000-000000000705");
        private static readonly Guid Ketchup = Guid.Parse("15000000-0000-0000-0000-000000000703");
        private static readonly Guid Sauces = Guid.Parse("15000000-0000-0000-0000-000000000603");

        /// <summary>
        /// Adds two LOYALTY operations through the fixture's arrange hook, so they exist before the
        /// plugin is created. identifyGuest returns the identifier after a fixed name prefix, with
        /// 120 points. holdPayment approves half the paymentSum, so 500 comes back as 250.
        /// </summary>
        public KioskJobsTests() : base(arrange: host => host.ExternalOperations.AddRange(new[]
        {
            Operation("LOYALTY", "identifyGuest", p => new { guestId = "G-7", guestName = "Anna " + p["identifier"], points = 120 }),
            Operation("LOYALTY", "holdPayment", p => new { approvedSum = Convert.ToInt32(p["paymentSum"]) / 2 })
        }))
        {
        }

        /// <summary>
        /// The handler decodes the request bytes and passes their Params dictionary to answer. It
        /// then converts the answer object to a dictionary through JObject and encodes it as a
        /// successful RpcResponse.
        /// </summary>
        private static ExternalOperation Operation(string plugin, string name, Func<System.Collections.Generic.Dictionary<string, object>, object> answer) =>
            new ExternalOperation
            {
                PluginName = plugin, OperationName = name,
                Handler = call => Helper.ResponseToByteArray(new RpcResponse
                {
                    Success = true,
                    Params = JObject.FromObject(answer(Helper.ByteArrayToRequest(call.data).Params)).ToObject<System.Collections.Generic.Dictionary<string, object>>()
                })
            };

        /// <summary>
        /// A dish entry with the given id and amount and empty modifier arrays, in the shape
        /// CreateOrder takes for both loose dishes and combo groups.
        /// </summary>
        private static object Dish(Guid id, int amount) => new { id, amount, simpleModifiers = new object[0], groupModifiers = new object[0] };

        [Fact]
        public void StartRegistersButtonsPaymentSystemAndServer()
        {
            // Four plugin menu buttons are expected after start; the settings test below finds two
            // of them by caption.
            Assert.Equal(4, Host.PluginsMenuButtons.Count);
            Assert.Contains(Host.PaymentProcessors, p => p.PaymentSystemKey == "SST");
            // The plugin prints its WebSocket address, which shows the server is listening on the
            // fixture's port.
            Assert.Contains(Host.Printed, l => l.Contains($"ws://127.0.0.1:{Port}/"));
        }

        [Fact]
        public void KioskRegistersAndAuthorizes()
        {
            var (kiosk, sstId) = Authorized();

            // GetConfig returns the kiosk's own record, which must carry the id from Register and
            // the MAC the kiosk connected with.
            var config = Result(kiosk.Call("GetConfig"));
            Assert.Equal(sstId, (Guid)config["Id"]);
            Assert.Equal("AA:BB:CC:DD:EE:01", (string)config["MAC"]);
            // Registrations are saved in the background, so SavedSettings polls the file for up to
            // about five seconds until the kiosk's entry appears.
            Assert.Contains("SSTConfig AA:BB:CC:DD:EE:01", SavedSettings("SSTConfig AA:BB:CC:DD:EE:01"));
        }

        [Theory]
        [InlineData("GetDirectory")]
        [InlineData("GetConfig")]
        [InlineData("GetPaymentTypes")]
        [InlineData("AddMessage")]
        [InlineData("identifyGuest")]
        public void UnauthorizedConnectionIsRefused(string method)
        {
            // Connects without Authorized, so every method in the theory must fail with the same
            // error code. AddMessage and identifyGuest get valid parameters, so the refusal cannot
            // come from bad input.
            var kiosk = Connect();
            var reply = kiosk.Call(method, method == "AddMessage" ? new { message = "x", level = 2 }
                : method == "identifyGuest" ? new { identifier = "+7900", identifierType = 2, userSession = "s" } : (object)null);
            Assert.Equal(-32604, (int)reply["error"]["code"]);
        }

        [Fact]
        public void AnotherMacCannotAuthorizeAsTheKiosk()
        {
            // The sstId is bound to the MAC that registered it. A second connection with another
            // MAC that presents the same sstId gets "SST is not registered".
            var (_, sstId) = Authorized();
            var other = Connect("KIOSK-X", "AA:BB:CC:DD:EE:99");
            var reply = other.Call("Authorize", new { sstId, states = new[] { 20 }, version = "2.1" });
            Assert.Equal("SST is not registered", (string)reply["error"]["data"]);
        }

        [Theory]
        [InlineData(-1, "TempCode is outdated")]
        [InlineData(14, null)]
        public void TempCodeExpiresAfterFifteenMinutes(int minutesLeft, string error)
        {
            var kiosk = Connect();
            var code = (string)kiosk.Call("GenerateTempCode")["result"];
            // Overwrites the stored time for the code in the server's static TempCodes. One minute
            // in the past makes Register fail as outdated; fourteen minutes ahead lets it succeed.
            LormeDor.Front.Plugins.RPC.JSON.Socket.RPCServer.TempCodes[code] = DateTime.Now.AddMinutes(minutesLeft);
            var reply = kiosk.Call("Register", new { code });
            Assert.Equal(error, (string)reply["error"]?["data"]);
            // In both cases the code is gone after the first Register, so a second use is rejected
            // as invalid.
            Assert.Equal("TempCode is invalid", (string)kiosk.Call("Register", new { code })["error"]["data"]);
        }

        [Fact]
        public void DirectoryGivesTheMenuImagesAndPaymentTypes()
        {
            var (kiosk, _) = Authorized();

            var menu = Result(kiosk.Call("GetDirectory"));
            // Only three groups are listed and Hidden pie is left out. Cola is listed but not for
            // sale with the stock loaded from the host state.
            Assert.Equal(new[] { "Burgers", "Combos", "Drinks" }, menu["groups"].Select(g => (string)g["name"]).OrderBy(n => n));
            var products = menu["products"].ToDictionary(p => (string)p["name"]);
            Assert.False(products.ContainsKey("Hidden pie"));
            Assert.True((bool)products["Burger"]["allowedForSale"]);
            Assert.False((bool)products["Cola"]["allowedForSale"]);
            Assert.True(products.ContainsKey("Ketchup") && products.ContainsKey("Cheese"));
            // Image data for products and groups is the host's MenuImage unchanged, while a
            // request for Cola's image returns an error code instead.
            Assert.Equal(Host.Products.First(p => p.Id == Burger).MenuImage,
                (string)Result(kiosk.Call("GetImageById", new { imageType = "product", imageId = Burger }))["imageData"]);
            var burgers = Host.ProductGroups.First(g => g.Name == "Burgers");
            Assert.Equal(burgers.MenuImage, (string)Result(kiosk.Call("GetImageById", new { imageType = "group", imageId = burgers.Id }))["imageData"]);
            Assert.Equal(-27000, (int)kiosk.Call("GetImageById", new { imageType = "product", imageId = Cola })["error"]["code"]);
            Assert.Equal(2, Result(kiosk.Call("GetPaymentTypes")).Count());
            Assert.NotNull(Result(kiosk.Call("GetTheme"))["colorPalette"]);
        }

        [Fact]
        public void KioskOrderIsCreatedCookedPrepaidAndPaidOnce()
        {
            var (kiosk, _) = Authorized();
            var originId = Guid.NewGuid();
            // One order holding two loose dishes and a Burger combo whose two groups each hold one
            // dish. Burger carries one simple and one group modifier. paidOnKiosk with a card sum
            // and transaction data marks the order as already paid.
            var request = new
            {
                originId, inside = false, paidOnKiosk = true, payments = new { card = 95000 }, transactionData = new { rrn = "000123" },
                dishes = new object[]
                {
                    new { id = Burger, amount = 1, simpleModifiers = new[] { new { productId = Cheese, amount = 1 } },
                          groupModifiers = new[] { new { groupId = Sauces, productId = Ketchup, amount = 1 } } },
                    Dish(Cola, 2)
                },
                packages = new[] { new { id = Product("Burger combo").Id, amount = 1, meta = new { price = "350" },
                    groups = new[] { new { id = Guid.NewGuid(), dish = Dish(Burger, 1) }, new { id = Guid.NewGuid(), dish = Dish(Cola, 1) } } } }
            };

            // The same request is sent twice with the same originId and must give back the same
            // order; Host.Orders.Single below fails if the second call made another one.
            var created = Result(kiosk.Call("CreateOrder", new { orderRequest = request, userSession = "s1" }));
            var again = Result(kiosk.Call("CreateOrder", new { orderRequest = request, userSession = "s1" }));

            var order = Host.Orders.Single();
            Assert.Equal(order.Number, (int)created["Number"]);
            Assert.Equal(order.Number, (int)again["Number"]);
            // The order ends closed, so creation, cooking and payment all happened within the one
            // call.
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Equal("SST", order.OriginName);
            Assert.Equal(new[] { "Cheese", "Ketchup" }, order.ItemList[0].ModifierList.Select(m => m.ProductEntity.Name).OrderBy(n => n));
            var payment = order.PaymentList.Single();
            // The kiosk sends the card amount in hundredths: 95000 becomes one processed payment
            // of 950.
            Assert.Equal(950m, payment.Sum);
            Assert.Equal(PaymentStatus.Processed, payment.Status);
            // Four kitchen items are expected: the two loose dishes plus the two dishes of the
            // combo.
            Assert.Equal(4, Host.KitchenOrders.Single().ItemList.Count);
            // The transaction data is kept in returnCache.json in the data directory for a later
            // return.
            Assert.Contains("000123", File.ReadAllText(Path.Combine(Host.DataDirectory, "returnCache.json")));
        }

        [Fact]
        public void ComboWhoseGroupsHaveDifferentAmountsIsRefused()
        {
            var (kiosk, _) = Authorized();
            // All groups of a combo must share one amount. Here Burger has 1 and Cola 2, so
            // CreateOrder answers with the JSON-RPC invalid params code and creates no order.
            var package = new { id = Product("Burger combo").Id, amount = 1, meta = new { price = "350" },
                groups = new[] { new { id = Guid.NewGuid(), dish = Dish(Burger, 1) }, new { id = Guid.NewGuid(), dish = Dish(Cola, 2) } } };

            var error = kiosk.Call("CreateOrder", new { orderRequest = new { dishes = new object[0], packages = new[] { package } }, userSession = "s" })["error"];

            Assert.Equal(-32602, (int)error["code"]);
            Assert.Equal("Different packaged items amount", (string)error["message"]);
            Assert.Empty(Host.Orders);
        }

        [Fact]
        public void ReturnedKioskPaymentIsAskedOfTheKioskAndItsNoticeShown()
        {
            var (kiosk, _) = Authorized();
            Result(kiosk.Call("CreateOrder", new { orderRequest = new { paidOnKiosk = true, payments = new { card = 30000 }, transactionData = new { rrn = "9" }, dishes = new[] { Dish(Burger, 1) } }, userSession = "s" }));
            var order = Host.Orders.Single();

            // Returning the plugin payment on the host sends ReturnPayment to the kiosk. The
            // kiosk's PaymentReturned reply then prints a notification ending in the order number.
            Host.ReturnPluginPayments(order);
            Assert.Equal(order.Id, (Guid)kiosk.WaitNotification("ReturnPayment")["params"]["orderId"]);
            Assert.Equal(JValue.CreateNull(), Result(kiosk.Call("PaymentReturned", new { orderId = order.Id })));
            Assert.Contains(Host.Printed, l => l.StartsWith("[NOTIFICATION") && l.EndsWith("№" + order.Number));
            // PaymentReturned for an order id the plugin never saw is rejected as invalid params.
            Assert.Equal(-32602, (int)kiosk.Call("PaymentReturned", new { orderId = Guid.NewGuid() })["error"]["code"]);
        }

        [Fact]
        public void GuestIsIdentifiedAndPaymentHeldThroughOtherPlugins()
        {
            var (kiosk, _) = Authorized();

            // These method names are routed to the LOYALTY operations added in the constructor,
            // and the reply carries what those operations returned.
            var guest = Result(kiosk.Call("identifyGuest", new { identifier = "+7900", identifierType = 2, userSession = "s" }));
            var hold = Result(kiosk.Call("holdPayment", new { guestId = "G-7", paymentSystemKey = "loyalty", paymentSum = 500, userSession = "s" }));
            var cancel = kiosk.Call("cancelPayment", new { paymentSystemKey = "LOYALTY", userSession = "s" });

            Assert.Equal("Anna +7900", (string)guest["guestName"]);
            Assert.Equal(250, (int)hold["approvedSum"]);
            // The hold echoes paymentSystemKey in the lower case the kiosk sent.
            Assert.Equal("loyalty", (string)hold["paymentSystemKey"]);
            // No cancelPayment operation is registered on the host, and the call returns error
            // code 3301.
            Assert.Equal(3301, (int)cancel["error"]["code"]);
        }

        [Fact]
        public void CashSessionChangesAreSentToKiosks()
        {
            var (kiosk, _) = Authorized();
            // Closing and then opening the cafe session each send CafeSessionChanged; the second
            // wait is given a larger limit.
            Host.CloseCafeSession();
            Assert.Equal("closing", (string)kiosk.WaitNotification("CafeSessionChanged")["params"]["state"]);
            Host.OpenCafeSession();
            Assert.Equal("opening", (string)kiosk.WaitNotification("CafeSessionChanged", 10)["params"]["state"]);
        }

        [Theory]
        [InlineData(7, true)]
        [InlineData(5, false)]
        [InlineData(1, false)]
        public void RemainingAmountsAreSentWithTheStopListThreshold(int amount, bool allowed)
        {
            var (kiosk, _) = Authorized();
            // Setting the remaining amount sends one RemainingAmountsChanged entry for Burger. 7
            // stays for sale while 5 and 1 do not, so the stop-list threshold from the settings
            // file separates 5 from 7.
            Host.SetRemainingAmount(Product("Burger"), amount);
            var stock = kiosk.WaitNotification("RemainingAmountsChanged")["params"].Single();
            Assert.Equal(Burger, (Guid)stock["Id"]);
            Assert.Equal(allowed, (bool)stock["AllowedForSale"]);
        }

        [Fact]
        public void ChangedSettingsSendTheThemeAndReopenShiftButtonTheShift()
        {
            var (kiosk, sstId) = Authorized();
            var settings = SavedSettings("SSTConfig AA:BB:CC:DD:EE:01");
            // Edits the saved settings so the value after "rotation" changes from 0 to 90; group 1
            // keeps the key and its separators and only the 0 is replaced.
            File.WriteAllText(Host.SettingsFile, System.Text.RegularExpressions.Regex.Replace(settings, @"(rotation\W+)0", "${1}90"));

            // The reload-settings button rereads the file and sends the new theme to the connected
            // kiosk; the reopen-shift button then sends ReopenShift.
            Host.PluginsMenuButtons.Single(b => b.Caption == "SST: Перезагрузить настройки").Callback(Host.Operations.ViewManager);
            Assert.Equal(90, (int)kiosk.WaitNotification("ThemeChanged")["params"]["rotation"]);

            Host.PluginsMenuButtons.Single(b => b.Caption == "SST: Переоткрыть смену").Callback(Host.Operations.ViewManager);
            kiosk.WaitNotification("ReopenShift");
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(61, true)]
        public void MenuReloadWaitsForAQuietMinute(int secondsSinceLastEdit, bool reloaded)
        {
            var (kiosk, _) = Authorized();
            // Editing a product enables MenuLoader's static reloadTimer instead of reloading at
            // once.
            Host.ProductEdited(Product("Burger"));
            var loader = MenuType("MenuLoader");
            Assert.True(((System.Timers.Timer)loader.GetField("reloadTimer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Enabled);
            // Backdates the static lastModification, then calls ReloadIf directly instead of
            // waiting for the timer. With 0 seconds since the edit, no MenuChanged arrives within
            // the wait; with 61 seconds, one does.
            loader.GetField("lastModification", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.Now.AddSeconds(-secondsSinceLastEdit));

            loader.GetMethod("ReloadIf", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null, null });

            if (reloaded)
                kiosk.WaitNotification("MenuChanged", 5);
            else
                Assert.Throws<TimeoutException>(() => kiosk.WaitNotification("MenuChanged", 1));
        }

        [Fact]
        public void RestockedProductIsForSaleAfterTheNextMenuReload()
        {
            var (kiosk, _) = Authorized();
            // Cola starts out not for sale. After its stock is set to 7 and a backdated reload
            // runs, GetDirectory reports it for sale, so the directory picks up stock changes
            // through a menu reload.
            Assert.False((bool)Result(kiosk.Call("GetDirectory"))["products"].Single(p => (string)p["name"] == "Cola")["allowedForSale"]);
            Host.SetRemainingAmount(Product("Cola"), 7);
            Host.ProductEdited(Product("Cola"));
            var loader = MenuType("MenuLoader");
            loader.GetField("lastModification", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.Now.AddSeconds(-61));

            loader.GetMethod("ReloadIf", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null, null });

            kiosk.WaitNotification("MenuChanged", 5);
            Assert.True((bool)Result(kiosk.Call("GetDirectory"))["products"].Single(p => (string)p["name"] == "Cola")["allowedForSale"]);
        }
    }
}
