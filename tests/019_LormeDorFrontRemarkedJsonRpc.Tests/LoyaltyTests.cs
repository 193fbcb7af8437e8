using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using LormeDor.Front.Remarked.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Servers.Remarked;
using Xunit;

namespace Remarked.Tests
{
    /// <summary>The loyalty jobs. WPF windows (balance, registration, promocodes, certificates, pages) cannot open under
    /// Mono: the steps before and after them are driven here.</summary>
    [Collection("remarked")]
    public class LoyaltyTests
    {
        /// <summary>
        /// The fixture is shared by every test in the "remarked" collection, so orders, guests and
        /// printed lines build up across tests.
        /// </summary>
        private readonly RemarkedFixture _f;
        private FrontHostState Host => _f.Host;

        public LoyaltyTests(RemarkedFixture fixture)
        {
            _f = fixture;
        }

        private Order NewOrder(params string[] products)
        {
            // Each product is added once. Lookup is by exact name, and First throws if the name is
            // not among the fixture's products.
            var order = Host.OpenOrder();
            foreach (var name in products)
                Host.AddProduct(order, Host.Products.First(p => p.Name == name), 1);
            // The current order id is set before the screen change is published, so the order is
            // already current when the order screen opens.
            Host.CurrentOrderId = order.Id;
            Host.Notifications.ScreenChangedSubject.OnNext(new OrderEditScreen(order));
            return order;
        }

        /// <summary>The cashier presses "ReMarked" on the order screen and answers its popups.</summary>
        private void PressReMarked(Order order, string answers)
        {
            // Each popup reads one line of the answers, so each answer ends with "\n". The first
            // line picks the menu entry.
            Host.Input = new StringReader(answers);
            Host.OrderEditButtons.First(b => b.Caption == "ReMarked").Callback((order, Host.Operations, Host.Operations.ViewManager));
        }

        /// <summary>
        /// The order's "AddedTransactionId" JSON holds the server's transaction_id. The lookup
        /// throws if the order has no transaction yet.
        /// </summary>
        private RemarkedLoyaltyServer.LoyaltyTransaction TransactionOf(Order order) =>
            _f.Loyalty.Transactions[(int)JObject.Parse(order.ExternalDataMap["AddedTransactionId"])["transaction_id"]];

        private RemarkedLoyaltyServer.Guest Guest(string card) => _f.Loyalty.Guests.First(g => g.Cards.Contains(card));

        /// <summary>
        /// Null when the order carries no loyalty discount. It throws if the order carries two.
        /// </summary>
        private DiscountItem LoyaltyDiscount(Order order) => order.DiscountList.SingleOrDefault(d => d.Type.Id == RemarkedFixture.DiscountId);

        [Fact]
        public void Start_checks_the_types_uploads_the_dictionaries_and_registers_the_loyalty_parts()
        {
            Assert.Contains(Host.Printed, l => l.Contains("== USED == " + RemarkedFixture.DiscountId));
            RemarkedFixture.WaitFor(() => _f.Loyalty.Dictionaries.Count == 4, 10, "dictionaries not uploaded");
            Assert.Contains(_f.Loyalty.Dictionaries["nomenclature"], p => (string)p["name"] == "Steak" && (decimal)p["price"] == 900);
            Assert.Contains(_f.Loyalty.Dictionaries["discounts"], d => (string)d["guid"] == RemarkedFixture.DiscountId.ToString());
            Assert.Contains(_f.Loyalty.Dictionaries["paymenttypes"], p => (string)p["name"] == "Remarked bonuses");
            Assert.Equal(new[] { "Remarked", "Remarked certificate" }, Host.PaymentProcessors.Select(p => p.PaymentSystemKey).OrderBy(k => k));
            Assert.Contains(Host.OrderEditButtons, b => b.Caption == "ReMarked");
        }

        [Fact]
        public void A_missing_flexible_sum_discount_shuts_the_plugin_down()
        {
            // These settings are static and shared with every other test, so the discount id is
            // put back in finally even when the assert fails.
            var loyalty = RemarkedPlugin.CurrentPluginSettings.Loyalty;
            var discountId = loyalty.DiscountId;
            loyalty.DiscountId = Guid.NewGuid().ToString();
            try
            {
                // The method is non-public and is called here directly with an unknown discount
                // id.
                typeof(RemarkedPlugin).GetMethod("FillDiscountsTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_f.Plugin, null);
                Assert.True(Host.ShutdownRequested);
            }
            finally
            {
                loyalty.DiscountId = discountId;
            }
        }

        [Fact]
        public void Stop_list_changes_are_sent_as_products_allowed_for_sale()
        {
            var steak = Host.Products.First(p => p.Name == "Steak");
            Host.SetRemainingAmount(steak, 0);
            // Stop-list changes reach the server asynchronously, so the test polls. A remaining
            // amount of 0 must arrive as not allowed for sale.
            RemarkedFixture.WaitFor(() => _f.Loyalty.AllowedForSale.TryGetValue(steak.Id.ToString(), out var allowed) && !allowed, 10, "stop not sent");
            // A null remaining amount lifts the stop, and the product must arrive as allowed
            // again.
            Host.SetRemainingAmount(steak, null);
            RemarkedFixture.WaitFor(() => _f.Loyalty.AllowedForSale[steak.Id.ToString()], 10, "release not sent");
        }

        [Fact]
        public void Checkin_button_binds_the_guest_and_applies_discounts_and_a_gift_then_checkout_removes_them()
        {
            var order = NewOrder("Steak", "Soup");
            // Menu entry 2 checks in. The guest is found by phone.
            PressReMarked(order, "2\nphone:+7 900 123-45-67\n");

            var anna = Host.Clients.First(c => c.Name == "Anna");
            Assert.Contains(anna.Id, order.CustomerIdList);
            Assert.Equal(1, (int)JObject.Parse(order.ExternalDataMap["GuestInfo"])["id"]);
            var gift = order.ItemList.Single(i => i.ProductEntity.Name == "Coffee");
            // Steak, Soup and the Coffee gift are discounted by 45, 12.5 and 150, so the gift is
            // fully discounted.
            Assert.Equal(new[] { 45m, 12.5m, 150m }, order.ItemList.Select(i => LoyaltyDiscount(order).SumByItem[i.Id]));
            // 900 + 250 + 150 = 1300, minus 45 + 12.5 for the dishes and 150 for the gift, leaves
            // 1092.5.
            Assert.Equal(1300m - 57.5m - 150m, order.ResultSum);
            Assert.Contains(gift.Id.ToString(), order.ExternalDataMap["GiftsIdsInOrders"]);

            // Entry 2 on an order that already has a guest checks that guest out.
            PressReMarked(order, "2\n");
            Assert.False(order.ExternalDataMap.ContainsKey("GuestInfo"));
            Assert.Empty(order.CustomerIdList);
            Assert.Null(LoyaltyDiscount(order));
        }

        [Theory]
        [InlineData("barcode:RM1002", "[POPUP OK] Remarked loyalty:", "Гость Ivan, баланс: ")]
        [InlineData("phone:+79990000000", "[POPUP ERROR]", "Гость не найден в карте лояльности")]
        public void Balance_check_shows_the_guests_bonuses_or_that_there_is_no_such_guest(string input, string popup, string text)
        {
            // Printed lines are counted first, so only the popups of this press are matched.
            var printed = Host.Printed.Count;
            PressReMarked(NewOrder("Soup"), "1\n" + input + "\n");
            Assert.Contains(Host.Printed.Skip(printed), l => l.StartsWith(popup) && l.Contains(text));
        }

        [Fact]
        public void A_card_slid_on_the_order_screen_checks_in_a_guest_found_through_the_transport_api()
        {
            var order = NewOrder("Soup");
            // An unknown card is refused. A known card is accepted and checks its guest in.
            Assert.Equal(new[] { false }, Host.SlideCard(order, "XX-7"));
            Assert.Equal(new[] { true }, Host.SlideCard(order, "RM1002"));
            var client = Host.Clients.Single(c => c.Id == _f.Transport.Customers[0].Id);
            Assert.Equal(("Ivan", "+79005550022"), (client.Name, client.PhoneList[0].Value));
            Assert.Contains(client.Id, order.CustomerIdList);
            Assert.NotNull(LoyaltyDiscount(order));
        }

        [Fact]
        public void Waiter_app_pings_checks_in_reads_loyalty_and_limits_and_checks_out()
        {
            var order = NewOrder("Steak");
            // No screen is open, so the waiter calls below act on the order only by its id.
            Host.Notifications.ScreenChangedSubject.OnNext(null);
            using (var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{_f.WaiterPort}/Remarked/") })
            {
                Assert.Equal(HttpStatusCode.NoContent, http.GetAsync("ping").Result.StatusCode);
                var missing = http.PostAsync($"orders/{order.Id}/checkin", new StringContent("{\"value\":\"XX 0\"}", Encoding.UTF8, "application/json")).Result;
                Assert.Contains("Гость не найден в карте лояльности", missing.Content.ReadAsStringAsync().Result);
                var checkin = http.PostAsync($"orders/{order.Id}/checkin", new StringContent("{\"value\":\"RM 1001\"}", Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.NoContent, checkin.StatusCode);
                Assert.Equal(45m, LoyaltyDiscount(order).DiscountSum);

                var wallet = JObject.Parse(http.GetStringAsync($"orders/{order.Id}/loyalty").Result)["UserWallets"][0];
                Assert.Equal((Guest("RM1001").Balance, "Anna Petrova"), ((int)wallet["Balance"], (string)wallet["Name"]));
                var limits = JObject.Parse(http.GetStringAsync($"orders/{order.Id}/paymentLimits").Result);
                // The bonus limit is the lower of the guest's balance and 427. The property is
                // matched by a case-insensitive "bonus" in its name.
                Assert.Equal(Math.Min(Guest("RM1001").Balance, 427), (int)limits.Properties().First(p => p.Name.ToLower().Contains("bonus")).Value);

                Assert.Equal(HttpStatusCode.NoContent, http.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"orders/{order.Id}/checkin")).Result.StatusCode);
                Assert.False(order.ExternalDataMap.ContainsKey("GuestInfo"));
                Assert.Empty(order.CustomerIdList);
            }
        }

        [Fact]
        public void Bill_payment_screen_and_close_make_and_confirm_the_transaction_and_print_it_then_storno_rolls_it_back()
        {
            var order = NewOrder("Soup", "Soup");
            Host.SlideCard(order, "RM1002");
            var balance = Guest("RM1002").Balance;

            Host.PrintBill(order);
            var transaction = TransactionOf(order);
            Assert.Equal(("open", 2, 475m), (transaction.Status, transaction.GuestId, transaction.Sum));
            Assert.Contains(Host.Printed, l => l.Contains($"[QR RM-T{transaction.Id}-G2]"));
            Assert.Contains(Host.Printed, l => l.Contains("Ivan: можно списать до"));

            Host.NavigateToPaymentScreen(order);
            // Going to the payment screen reuses the transaction opened by the bill. It does not
            // open a second one.
            Assert.Same(transaction, TransactionOf(order));
            Host.CloseOrder(order);
            RemarkedFixture.WaitFor(() => transaction.Status == "confirmed", 10, "not confirmed");
            // The bonuses are added only after the closed order's transaction is confirmed, which
            // is why the test waits first.
            Assert.Equal(balance + 47, Guest("RM1002").Balance);
            Assert.Contains(Host.Printed, l => l.Contains("Начислено бонусов: 47"));

            Host.StornOrder(order);
            Assert.Equal("rolled_back", transaction.Status);
            Assert.Equal(balance, Guest("RM1002").Balance);
            // After the rollback the plugin checks the guest out of the order on the order screen once it is open.
            var next = Host.OpenOrder();
            Host.Operations.AddOrderExternalData("GuestInfo", order.ExternalDataMap["GuestInfo"], next, Host.Operations.GetDefaultCredentials());
            Host.CurrentOrderId = next.Id;
            Host.Notifications.ScreenChangedSubject.OnNext(new OrderEditScreen(next));
            RemarkedFixture.WaitFor(() => !next.ExternalDataMap.ContainsKey("GuestInfo"), 10, "not checked out");
        }

        [Fact]
        public void Certificate_sale_adds_the_certificate_dish_at_its_nominal()
        {
            var order = NewOrder("Soup");
            PressReMarked(order, "5\nSELL1000\n");
            Assert.Equal(1000m, order.ItemList.Single(i => i.ProductEntity.Id == RemarkedFixture.CertificateDishId).ResultSum);
        }

        [Fact]
        public void Deleting_a_billed_order_rolls_its_transaction_back()
        {
            var order = NewOrder("Soup");
            Host.SlideCard(order, "RM1002");
            Host.PrintBill(order);
            var transaction = TransactionOf(order);
            Host.DeleteOrder(order);
            RemarkedFixture.WaitFor(() => transaction.Status == "rolled_back", 10, "not rolled back");
        }

        [Theory]
        [InlineData("Remarked certificate", true)]
        [InlineData("Remarked", false)]
        public void Payment_systems_refuse_manual_use_and_bonuses_without_the_pay_screen_or_a_guest(string key, bool onPayScreen)
        {
            var order = NewOrder("Soup");
            if (onPayScreen)
                Host.NavigateToPaymentScreen(order);
            // The certificate system refuses manual use even on the payment screen. Bonuses are
            // refused away from it.
            Assert.Throws<PaymentActionFailedException>(() => Host.AddPluginPayment(order, key, null));
            Host.Notifications.ScreenChangedSubject.OnNext(new OrderPayScreenV4(order));
            // On the payment screen but with no guest checked in, bonuses are still refused. The
            // message is formatted with the payment type's name.
            var e = Assert.Throws<PaymentActionFailedException>(() => Host.AddPluginPayment(order, "Remarked", null));
            Assert.Equal(string.Format(LormeDor.Front.Remarked.JsonRpc.Properties.Resource.RemarkedBonusesPaymentProcessorUseWithotCheckinError, "Remarked bonuses"), e.Message);
            Assert.Empty(order.PaymentList);
            // The order is removed from the shared host so later tests do not find it among the
            // open orders.
            Host.DeleteOrder(order);
        }

        [Fact]
        public void Order_update_timer_applies_the_servers_discounts_to_open_orders_of_guests()
        {
            var order = NewOrder("Soup");
            Host.SlideCard(order, "RM1002");
            Host.Operations.AddOrderExternalData("PromocodeData", "[\"PROMO10\"]", order, Host.Operations.GetDefaultCredentials());
            // With no order screen open, the timer run treats the order as an open order in the
            // background.
            Host.Notifications.ScreenChangedSubject.OnNext(null);
            using (var service = new OrderChangeService())
                typeof(OrderChangeService).GetMethod("HandleOrderUpdateByTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null });
            Assert.Equal(37.5m, LoyaltyDiscount(order).DiscountSum);
            Host.DeleteOrder(order);
        }

        [Fact]
        public void The_servers_message_is_shown_once_per_order_and_content()
        {
            var orderId = Guid.NewGuid();
            // The order id makes the message unique to this test run.
            var info = new ShowInfo { Popup = new Popup { Type = PopupType.Warning, Message = "Промокод X не найден " + orderId } };
            CustomInfoViewHandler.Handle(info, orderId);
            // A new object with the same message counts as a repeat, because repeats are told
            // apart by order and content, not by instance.
            CustomInfoViewHandler.Handle(new ShowInfo { Popup = new Popup { Type = PopupType.Warning, Message = info.Popup.Message } }, orderId);
            Assert.Single(Host.Printed, l => l.StartsWith("[WARNING") && l.Contains(info.Popup.Message));
        }
    }
}
