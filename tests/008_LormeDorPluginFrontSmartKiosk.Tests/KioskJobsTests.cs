/*
 * Tests drive the smart-kiosk plugin through kiosk clients from KioskFixture. Each test connects
 * or authorizes a kiosk, calls its methods by name with anonymous-object parameters, and checks
 * either the JSON reply (a result or an error code) or what changed in the host: orders, printed
 * lines, menu buttons, reminders and caches. Most order tests follow one sequence: Authorized(), a
 * new session id, then a Submit that creates the single order, followed by edits, payments,
 * finalize or deletion. Order closing, refunds and pushed changes arrive after the call has
 * returned, so those tests poll, or wait a bounded time for a notification.
 */
using System;
using System.Linq;
using LormeDor.Front.Plugin.SmartKiosk;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

namespace SmartKioskPluginTests
{
    public class KioskJobsTests : KioskFixture
    {
        [Fact]
        public void StartRegistersButtonsPaymentSystemAndServer()
        {
            // Plugin start alone, with no kiosk connected, leaves five menu buttons, a payment
            // processor keyed SST and a default payment named "SST card".
            Assert.Equal(5, Host.PluginsMenuButtons.Count);
            Assert.Contains(Host.PaymentProcessors, p => p.PaymentSystemKey == "SST");
            Assert.Equal("SST card", SmartKioskPlugin.DefaultPayment.Name);
        }

        [Fact]
        public void LicenceSlotRefusesTheRegisteredKiosk()
        {
            // A kiosk with a MAC the plugin has not seen gets -32604 from GetDirectory.
            var kiosk = Connect("AA:BB:CC:DD:EE:99");
            Assert.Equal(-32604, (int)kiosk.Call("GetDirectory")["error"]["code"]);
            // Registering with a temporary code succeeds. The refusal comes only at Authorize,
            // which asks for a licence slot of module 21016318.
            var code = (string)Result(kiosk.Call("GenerateTempCode"));
            var sstId = (Guid)Result(kiosk.Call("Register", new { code }));

            Assert.Equal(-1021, (int)kiosk.Call("Authorize", new { sstId, states = new[] { 0 }, version = "2.0" })["error"]["code"]);
            Assert.Contains(Host.Printed, l => l.Contains($"licence slot of module 21016318 for {sstId} refused"));
            // After the refused Authorize the kiosk is still unauthorized, so GetDirectory fails
            // exactly as it did before registration.
            Assert.Equal(-32604, (int)kiosk.Call("GetDirectory")["error"]["code"]);
        }

        [Fact]
        public void OnlyAnAuthorizedKioskIdentifiesAGuest()
        {
            // The kiosk sends only part of the number: 900123 is contained in the stored
            // +79001234567, and that is enough to find Anna.
            Host.Clients.Add(new Client { Id = Guid.NewGuid(), Name = "Anna", PhoneList = { new Phone { Value = "+79001234567" } } });
            var guest = new { identifier = "900123", identifierType = "phone", userSession = Guid.NewGuid().ToString() };

            // The same guest request from an unauthorized kiosk fails with -32604, while an
            // authorized kiosk gets the guest's name.
            Assert.Equal(-32604, (int)Connect("AA:BB:CC:DD:EE:99").Call("identifyGuest", guest)["error"]["code"]);
            Assert.Equal("Anna", (string)Result(Authorized().Call("identifyGuest", guest))["guestName"]);
        }

        [Fact]
        public void DirectoryGivesTheKioskMenu()
        {
            var kiosk = Authorized();
            var menu = Result(kiosk.Call("GetDirectory"));
            // Names are sorted before comparing, so the test does not depend on the order in which
            // the plugin lists groups or products.
            Assert.Equal(new[] { "Burgers", "Drinks" }, menu["groups"].Select(g => (string)g["name"]).OrderBy(n => n));
            Assert.Equal(new[] { "Burger", "Cola" }, menu["products"].Select(p => (string)p["name"]).OrderBy(n => n));
            Assert.Equal("K8", (string)Result(kiosk.Call("GetConfig"))["Code"]);
        }

        /// <summary>
        /// An EAN-13 splits as prefix, product number, quantity and a last digit. "20 00201 01250
        /// 5" is weight in grams, so 1250 g gives 1.25. "21 00201 00003 7" is pieces, so 3. Prefix
        /// 22, number 00999 and a 12-digit code all get error 1302.
        /// </summary>
        [Theory]
        [InlineData("2000201012505", 1.25)]   // weight goods: grams
        [InlineData("2100201000037", 3.0)]      // piece goods: pieces
        [InlineData("2200201000037", null)]   // another prefix
        [InlineData("2100999000037", null)]   // no product with that number
        [InlineData("210020100003", null)]    // not EAN-13
        public void GetDishReadsTheBarcodePrefixes(string barcode, double? amount)
        {
            // Sets Cola's number to 00201, the product number inside the barcodes above.
            Product("Cola").Number = "00201";
            var reply = Authorized().Call("getDish", new { barcode });
            if (amount == null)
                Assert.Equal(1302, (int)reply["error"]["code"]);
            else
            {
                Assert.Equal((decimal)amount, (decimal)Result(reply)["dish"]["amount"]);
                Assert.Equal(Cola, (Guid)Result(reply)["product"]["id"]);
            }
        }

        [Fact]
        public void BasketIsEditedAndNormalised()
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            // The expected sum assumes burger 300, cheese 40 and cola 120. The cheese amount
            // counts per dish, so 2×300 + 2×1×40 + 120 = 800.
            var first = Submit(kiosk, session, Basket(Dish(Burger, 2, new { productId = Cheese, amount = 1 }), Dish(Cola, 1)));
            var order = Host.Orders.Single();
            Assert.Equal((string)first["number"], order.Number.ToString());
            Assert.Equal(2 * 300 + 2 * 40 + 120, order.ResultSum);
            // Each dish is looked up by baseItemId in the basket the plugin returns. That returned
            // basket carries the remoteItemId needed to edit the same order later.
            var burger = first["basket"]["dishes"].Single(d => (Guid)d["baseItemId"] == Burger);
            Assert.Equal(1, (int)burger["simpleModifiers"].Single()["amount"]);

            // The kiosk drops the cola and takes two cheeses per burger.
            burger["simpleModifiers"][0]["amount"] = 2;
            // Sending back the returned burger, and leaving the cola out, changes the existing
            // order; no second order appears. With two cheeses per burger the sum is 2×300 +
            // 2×2×40 = 760.
            var second = Submit(kiosk, session, new { dishes = new[] { burger }, dishPackages = new object[0] });

            var dish = second["basket"]["dishes"].Single();
            // An unchanged remoteItemId shows the burger item was edited in place rather than
            // removed and added again.
            Assert.Equal((Guid)burger["remoteItemId"], (Guid)dish["remoteItemId"]);
            Assert.Equal(2, (int)dish["simpleModifiers"].Single()["amount"]);
            Assert.Single(order.Items);
            Assert.Equal(2 * 300 + 4 * 40, order.ResultSum);
        }

        [Fact]
        public void ModifierDroppedOnTheKioskLeavesTheOrder()
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            var sauces = Guid.Parse("15000000-0000-0000-0000-000000000603");
            var ketchup = Guid.Parse("15000000-0000-0000-0000-000000000703");
            var mustard = Guid.Parse("15000000-0000-0000-0000-000000000704");
            // Ketchup and mustard belong to the same sauces group and cost 20 each, so the first
            // order is 300 + 20 + 20 = 340.
            var first = Submit(kiosk, session, Basket(new { id = Guid.NewGuid(), baseItemId = Burger, amount = 1, simpleModifiers = new object[0],
                groupModifiers = new[] { new { groupId = sauces, productId = ketchup, amount = 1 }, new { groupId = sauces, productId = mustard, amount = 1 } } }));
            var order = Host.Orders.Single();
            Assert.Equal(300 + 20 + 20, order.ResultSum);

            // The kiosk keeps the ketchup and drops the mustard.
            var burger = first["basket"]["dishes"].Single();
            // Only the ketchup entry is kept. Resubmitting must then remove the mustard from the
            // order, leaving 320.
            burger["groupModifiers"] = new JArray(burger["groupModifiers"].Where(m => (Guid)m["productId"] == ketchup));
            var second = Submit(kiosk, session, new { dishes = new[] { burger }, dishPackages = new object[0] });

            Assert.Equal(ketchup, (Guid)second["basket"]["dishes"].Single()["groupModifiers"].Single()["productId"]);
            Assert.Equal(300 + 20, order.ResultSum);
        }

        [Fact]
        public void CompoundItemIsReadBackAsCompound()
        {
            Host.CompoundItemTemplates.Add(new CompoundItemTemplate { Id = Guid.NewGuid(), Name = "Half and half" });
            // Giving Burger a compound-item template makes the plugin add it as a compound item
            // instead of a product item.
            Product("Burger").TemplateId = Host.CompoundItemTemplates[0].Id;
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();

            var basket = Submit(kiosk, session, Basket(Dish(Burger, 2, new { productId = Cheese, amount = 1 })));

            var item = Assert.IsAssignableFrom<IOrderCompoundItem>(Host.Orders.Single().Items.Single());
            Assert.False(item is IOrderProductItem);
            // In the order the cheese amount is 2, one per burger times two burgers. The returned
            // basket shows 1, the per-dish amount the kiosk sent.
            Assert.Equal(2, item.CommonModifiers.Single().Amount);
            var dish = basket["basket"]["dishes"].Single();
            Assert.Equal(item.Id, (Guid)dish["remoteItemId"]);
            Assert.Equal(1, (int)dish["simpleModifiers"].Single()["amount"]);
        }

        [Fact]
        public void ComboWithACompoundItemIsReadBack()
        {
            Host.CompoundItemTemplates.Add(new CompoundItemTemplate { Id = Guid.NewGuid(), Name = "Half and half" });
            Product("Burger").TemplateId = Host.CompoundItemTemplates[0].Id;
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            var burgers = Guid.NewGuid();
            var drinks = Guid.NewGuid();
            // A combo package: the burger group's dish becomes a compound item, and the drink
            // group's dish stays a plain Cola.
            var package = new { id = Guid.NewGuid(), baseItemId = Product("Burger combo").Id, amount = 1,
                meta = new { mainCourseId = Guid.NewGuid().ToString(), price = "350" },
                groups = new[] { new { id = burgers, dish = Dish(Burger, 1) }, new { id = drinks, dish = Dish(Cola, 1) } } };

            var basket = Submit(kiosk, session, new { dishes = new object[0], dishPackages = new[] { package } });

            var order = Host.Orders.Single();
            var groups = basket["basket"]["dishPackages"].Single()["groups"];
            // The burger group's remoteItemId must be the id of the compound item in the order, so
            // the package can be matched to its items later.
            Assert.Equal(order.Items.OfType<IOrderCompoundItem>().Single().Id, (Guid)groups.Single(g => (Guid)g["id"] == burgers)["dish"]["remoteItemId"]);
            Assert.Equal(Cola, (Guid)groups.Single(g => (Guid)g["id"] == drinks)["dish"]["baseItemId"]);
        }

        [Fact]
        public void PaidBasketIsFinalizedCookedAndPaid()
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Burger, 1, new { productId = Cheese, amount = 1 })));
            var order = Host.Orders.Single();

            // Payment amounts are in hundredths: 34000 is 340, the burger with cheese (300 + 40).
            // The test asserts that sum on the payment at the end.
            Assert.Equal("OK", (string)Result(kiosk.Call("addPayment", new { payment = new { key = "card", amount = 34000 }, transactionData = new { rrn = "000777" }, userSession = session })));
            var info = Result(kiosk.Call("finalize", new { locatorNum = "A5", userSession = session }));

            Assert.Equal(order.Number.ToString(), (string)info["Number"]);
            // Closing happens after finalize has returned, so the test polls up to 50 × 100 ms
            // before checking the status.
            for (var i = 0; i < 50 && order.Status != OrderStatus.Closed; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Contains(Host.Printed, l => l.StartsWith("[PRINT kitchen]") && l.Contains("Burger"));
            Assert.Equal(340m, order.PaymentList.Single().Sum);
        }

        [Fact]
        public void UnpaidBasketIsNotFinalized()
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Burger, 1, new { productId = Cheese, amount = 1 })));
            // 30000 is 300, short of the order's 340, so finalize is refused and the message comes
            // back in error.data.
            Result(kiosk.Call("addPayment", new { payment = new { key = "card", amount = 30000 }, transactionData = new { rrn = "1" }, userSession = session }));
            Assert.Equal("The amount of payments is not equal to the amount of the order.",
                (string)kiosk.Call("finalize", new { locatorNum = "A6", userSession = session })["error"]["data"]);
        }

        [Theory]
        [InlineData("+79990001122", null)]
        [InlineData("12", 3102)]
        public void ReadyReminderIsScheduledForAPhone(string phone, int? error)
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Cola, 1)));
            var reply = kiosk.Call("notifyOnReady", new { notifyMethod = "sms", notifyId = phone, userSession = session });
            Assert.Equal(error, (int?)reply["error"]?["code"]);
            Assert.Equal(error == null ? 1 : 0, Reminders.Reminders.Count);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void DeletedKioskOrderAsksTheKioskForARefundOnce(bool refundedOnKiosk, bool notified)
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Cola, 1)));
            Result(kiosk.Call("addPayment", new { payment = new { key = "card", amount = 12000 }, transactionData = new { rrn = "42" }, userSession = session }));
            var order = Host.Orders.Single();
            // PaymentReturned answers null. Its message is what appears in the printed output when
            // the refund request is sent.
            Assert.Equal(JValue.CreateNull(), Result(kiosk.Call("PaymentReturned", new { orderId = order.Id, message = "terminal offline", refundStatus = refundedOnKiosk })));

            Host.Operations.DeleteOrder(null, order);

            if (notified)
            {
                var refund = kiosk.WaitNotification("ReturnPayment", 10)["params"];
                Assert.Equal(order.Id.ToString(), (string)refund["orderId"]);
                // The refund lists the paid amount by payment key, in the same hundredths the
                // kiosk used in addPayment.
                Assert.Equal(12000, (int)refund["payments"]["card"]);
                Assert.Contains(Host.Printed, l => l.Contains("terminal offline"));
            }
            else
            {
                // When the kiosk already refunded, no ReturnPayment comes within 4 s and the order
                // is gone from KioskOrderCache.
                Assert.Throws<TimeoutException>(() => kiosk.WaitNotification("ReturnPayment", 4));
                Assert.False(SmartKioskPlugin.KioskOrderCache.TryGetById(order.Id, out _));
            }
        }

        [Fact]
        public void PluginsMenuButtonsResendTheRefundAndReopenTheShift()
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Cola, 1)));
            Result(kiosk.Call("addPayment", new { payment = new { key = "card", amount = 12000 }, transactionData = new { rrn = "43" }, userSession = session }));
            Host.Operations.DeleteOrder(null, Host.Orders.Single());
            // The first ReturnPayment, sent on deletion, is consumed here, so the wait after the
            // button press can only see the resent one.
            kiosk.WaitNotification("ReturnPayment", 10);

            // "0" is set as host input before the button runs, so any prompt the button raises
            // reads that answer.
            Host.Input = new System.IO.StringReader("0");
            Host.PluginsMenuButtons.Single(b => b.Caption == "Повторить возврат").Callback(Host.Operations.ViewManager);
            Assert.Equal(Host.Orders.Single().Id.ToString(), (string)kiosk.WaitNotification("ReturnPayment", 10)["params"]["orderId"]);

            Host.PluginsMenuButtons.Single(b => b.Caption == "Переоткрыть смену").Callback(Host.Operations.ViewManager);
            kiosk.WaitNotification("ReopenShift", 10);
        }

        /// <summary>
        /// The stuck-order cache entry is backdated by 31 or 29 minutes. The first order is deleted
        /// and the second stays New, so the limit lies between those ages.
        /// </summary>
        [Theory]
        [InlineData(31, OrderStatus.Deleted)]
        [InlineData(29, OrderStatus.New)]
        public void StuckKioskOrderIsDeletedAfterItsAge(int minutesOld, OrderStatus status)
        {
            var kiosk = Authorized();
            var session = Guid.NewGuid().ToString();
            Submit(kiosk, session, Basket(Dish(Cola, 1)));
            var order = Host.Orders.Single();
            SmartKioskPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(order.Id, DateTime.Now.AddMinutes(-minutesOld));

            // CheckOrdersToDelete is a private static method, so it is invoked by reflection to
            // run one check now instead of waiting for the observer.
            typeof(SmartKioskPlugin).Assembly.GetType("LormeDor.Front.Plugin.SmartKiosk.iiko.OrdersObserver")
                .GetMethod("CheckOrdersToDelete", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);

            Assert.Equal(status, order.Status);
            // A deleted order leaves the stuck-order cache. An order still New keeps its entry.
            Assert.Equal(status == OrderStatus.New, SmartKioskPlugin.AutoDeleteStuckOrdersCache.TryGetById(order.Id, out _));
        }

        [Fact]
        public void CashSessionAndStockChangesArePushed()
        {
            var kiosk = Authorized();
            // Closing the cafe session pushes CafeSessionChanged with state "closing" to the
            // connected kiosk.
            Host.CloseCafeSession();
            Assert.Equal("closing", (string)kiosk.WaitNotification("CafeSessionChanged")["params"]["state"]);
            // After Burger's remaining amount is set to 1, the pushed RemainingAmountsChanged
            // marks Burger as not allowed for sale.
            Host.SetRemainingAmount(Product("Burger"), 1);
            Assert.False((bool)kiosk.WaitNotification("RemainingAmountsChanged")["params"].Single(s => (Guid)s["Id"] == Burger)["AllowedForSale"]);
        }
    }
}
