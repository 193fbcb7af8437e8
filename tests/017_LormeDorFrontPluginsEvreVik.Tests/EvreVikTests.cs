/*
 * Tests the EvreVik plugin's loyalty points, gift card and wallet payments against an
 * EvreVikServer. The static constructor starts that server once on a free port and points the
 * plugin's settings at its endpoints. Each test instance builds a new FrontHostState with its own
 * temp data directory, users, payment types, two order types and one open order of two 45 Burgers,
 * so the order total is 90. Start supplies the cashier's scripted answers as input lines and only
 * then creates the plugin, so tests that seed cache files write them first. Assertions read server
 * balances, printed lines and the plugin's JSON cache files; the server and host state are shared
 * statics, so the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using LormeDor.Front.Plugins.EvreVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Servers.EvreVik;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreVik.Tests
{
    public class EvreVikTests : IDisposable
    {
        /// <summary>
        /// Card numbers the server knows: two Share member cards and two gift cards. GiftRich
        /// covers a 90 payment in full, while one payment takes GiftPoor's whole balance.
        /// </summary>
        private const string Amira = "9470000000000001", Omar = "9470000000000002", GiftRich = "1016000000000000001", GiftPoor = "1016000000000000002";
        // One server for the run: the plugin reads its endpoints once.
        private static readonly EvreVikServer Server = new EvreVikServer();
        private static readonly int Port = Servers.Program.FreePort();

        /// <summary>
        /// Settings is internal to the plugin, so its Default instance is reached through
        /// reflection and written by name.
        /// </summary>
        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(EvreVikPlugin).Assembly
            .GetType("LormeDor.Front.Plugins.EvreVik.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// Points every endpoint at a path of the local server and sets the keys, pin, timeouts and
        /// wallet terminal the assertions rely on, such as store key 0042 and terminal WT-303.
        /// </summary>
        static EvreVikTests()
        {
            Server.Start(Port);
            var url = $"http://127.0.0.1:{Port}/";
            foreach (var (name, value) in new (string, object)[] { ("ApiEndPoint", url), ("ShareApiEndPoint", url + "share/"), ("ShareApiEndpointWallet", url + "wallet/"),
                ("WalletStatusEndPoint", url + "webhook/"), ("ApiGiftEndPoint", url + "gift/"), ("ApiStoreKey", "0042"), ("TimeoutSeconds", 5),
                ("PinForOperations", "7017"), ("GiftGencodeLenght", 3), ("CheckStatusTimeoutSeconds", 10), ("GiftMerchantId", "MID-0042"),
                ("TerminalIdWallet", "WT-303"), ("TerminalMidWallet", "WM-303") })
                Settings[name] = value;
        }

        private readonly FrontHostState _host = new FrontHostState();
        private readonly Order _order;
        private EvreVikPlugin _plugin;

        /// <summary>
        /// Every test gets a fresh data directory, so cache files written by one test are not seen
        /// by another.
        /// </summary>
        public EvreVikTests()
        {
            _host.DataDirectory = Path.Combine(Path.GetTempPath(), "evrevik-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_host.DataDirectory);
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk 1" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            // Adds a user for each listed pin; one of them equals the PinForOperations setting.
            foreach (var pin in new[] { "7017", "<PIN>", "YOUR_PIN" })
                _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Operations " + pin, Pin = pin });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Cash", Kind = PaymentTypeKind.Cash });
            // Three external payment types whose PaymentSystemKey values are the keys tests pass
            // to Pay.
            foreach (var (name, key) in new[] { ("Share Points", "Share Loyalty"), ("GiftCard", "GiftCard Payment"), ("Share Wallet", "Share Wallet") })
                _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = name, PaymentSystemKey = key, Kind = PaymentTypeKind.External });
            _host.OrderTypes.Add(new OrderType { Id = Guid.NewGuid(), Name = "Dine In" });
            // The second order type is the one the plugin switches to when the guest declines a
            // receipt.
            _host.OrderTypes.Add(new OrderType { Id = Guid.NewGuid(), Name = "Dine In GoGreen" });
            FrontHostState.Current = _host;
            _order = _host.OpenOrder();
            _order.OrderTypeEntity = _host.OrderTypes[0];
            // Two burgers at 45 make the 90 total used in the sums below.
            _host.AddProduct(_order, new Product { Id = Guid.NewGuid(), Name = "Burger", Number = "2001", Price = 45 }, 2);
        }

        public void Dispose() => _plugin?.Dispose();

        /// <summary>
        /// input holds newline-separated answers for the cashier prompts, and it must be set before
        /// the plugin is created.
        /// </summary>
        private void Start(string input = "")
        {
            _host.Input = new StringReader(input);
            _plugin = new EvreVikPlugin();
        }

        /// <summary>
        /// Adds a payment of the plugin's type inside Interactive. Exceptions the plugin throws,
        /// such as PaymentActionCancelledException, reach the caller.
        /// </summary>
        private PaymentItem Pay(string key)
        {
            PaymentItem payment = null;
            _host.Interactive(() => payment = _host.AddPluginPayment(_order, key, null));
            return payment;
        }

        private void ToPaymentScreen() => _host.Interactive(() => _host.NavigateToPaymentScreen(_order));

        /// <summary>
        /// Pays whatever is left of ResultSum in cash and then pays the order; for example, a 30
        /// points payment on the 90 order leaves 60 in cash.
        /// </summary>
        private void PayRestInCashAndClose()
        {
            _host.AddPayment(_order, _host.PaymentTypes[0], _order.ResultSum - _order.PaymentList.Sum(p => p.Sum), null);
            _host.Interactive(() => _host.PayOrder(_order));
        }

        /// <summary>
        /// Calls the plugin's external operation the way another plugin would, as RpcRequest bytes
        /// through CallExternalOperation. It asserts that the Success flag equals success, showing
        /// the exception message on a mismatch, and returns the reply's Params.
        /// </summary>
        private Dictionary<string, object> Call(string group, string operation, object parameters, bool success = true)
        {
            var request = new RpcRequest { Params = JObject.FromObject(parameters).ToObject<Dictionary<string, object>>() };
            var response = Helper.ByteArrayToResponse(_host.Operations.CallExternalOperation(group, operation, Helper.RequestToByteArray(request)));
            Assert.True(success == response.Success, response.Exception?.Message);
            return response.Params;
        }

        /// <summary>
        /// Reads a cache file from the data directory, or returns default when the file does not
        /// exist, which is why callers use ?. on the result.
        /// </summary>
        private T Cache<T>(string file) => File.Exists(Path.Combine(_host.DataDirectory, file))
            ? JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(_host.DataDirectory, file))) : default;

        [Theory]
        [InlineData(Amira, true, null)]
        [InlineData(Omar, true, null)]
        [InlineData("9480000000000001", false, null)]
        [InlineData("947000000000001", false, null)]
        [InlineData("9470000000000099", false, "[POPUP OK] : No Share member has this card.")]
        public void ASwipeOrBarcodeOfAShareCardShowsTheBalanceInAedAndAttachesTheCard(string card, bool taken, string popup)
        {
            // Swipe and barcode go through the same check. Only well-formed Share numbers are
            // taken: a wrong prefix or 15 digits is ignored silently, and a well-formed number
            // with no member gets a popup.
            Start();
            Assert.Equal(taken, _host.CardSwiped(_order, card));
            Assert.Equal(taken, _host.BarcodeScanned(_order, card));

            if (taken)
                Assert.Equal(2, _host.Printed.Count(l => l.EndsWith($"Balance: {Math.Truncate(Server.MemberPoints(card) * 10) / 100} AED")));
            if (popup != null)
                Assert.Contains(popup, _host.Printed);
            // A taken card is stored under the order id in checkinCache.json.
            Assert.Equal(taken, Cache<Dictionary<Guid, JObject>>("checkinCache.json")?.ContainsKey(_order.Id) == true);
        }

        [Fact]
        public void SharePointsAreCappedAtTheBalanceBurnedOnPayAndGivenBackOnReturn()
        {
            Start();
            _host.CardSwiped(_order, Omar);
            // Balances are looked up by member id; M-1002 is the member behind the second card.
            var before = Server.MemberPoints("M-1002");

            // With the card attached, the points payment is capped at the balance in AED, before /
            // 10.
            var payment = Pay("Share Loyalty");
            Assert.Equal(before / 10, payment.Sum);
            PayRestInCashAndClose();

            Assert.Equal(OrderStatus.Closed, _order.Status);
            // Points are earned on close for the part not paid with points, floored. With 300
            // points before, 30 is paid, the balance drops to 0 and 60 points are earned.
            var earned = Math.Floor(90 - payment.Sum);
            Assert.Equal(earned, Server.MemberPoints("M-1002"));
            // Returning the order gives the burned points back while the earned ones stay, so 300
            // before ends at 360.
            _host.ReturnPluginPayments(_order);
            Assert.Equal(before + earned, Server.MemberPoints("M-1002"));
        }

        [Fact]
        public void SharePointsWithoutAnAttachedCardSendTheCashierBack()
        {
            Start();
            // Without a swiped card the payment is cancelled with a prompt to scan the card, and
            // no payment is added.
            Assert.Throws<PaymentActionCancelledException>(() => Pay("Share Loyalty"));
            Assert.Contains(_host.Printed, l => l.Contains("scan a client's card"));
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void AGiftCardIsReadRedeemedConfirmedAndItsSlipPrinted()
        {
            // The "card:" line is the gift card read, and the payment is for that card's whole
            // balance.
            Start("card:" + GiftPoor + "\n");
            var payment = Pay("GiftCard Payment");
            Assert.Equal(Server.GiftBalance("6000000000000002"), payment.Sum);

            PayRestInCashAndClose();

            // Closing confirms the redemption and leaves a balance of 0. It prints the slip with
            // the card number masked after fourteen digits and an expiry date, and queues one
            // reconciliation record.
            Assert.Equal(0, Server.GiftBalance("6000000000000002"));
            Assert.Equal("confirmed", (string)Server.GiftTransactions.Last()["state"]);
            Assert.Contains(_host.Printed, l => l.Contains("CARD NO: 10160000000000*****"));
            Assert.Contains(_host.Printed, l => l.Contains("EXPIRY DATE: 11/30/2026"));
            Assert.Single(Cache<Dictionary<Guid, JObject>>("giftCardReconciliationCache.json"));
        }

        [Fact]
        public void ARefusedRedemptionAsksToRetryAndFailsThePaymentWithoutTakingMoney()
        {
            // After the card read, "no" answers the retry question that follows the refused
            // redemption.
            Start("card:" + GiftRich + "\nno\n");
            Pay("GiftCard Payment");
            // Raising the sum to 1000, beyond the card's balance, makes the server refuse. Paying
            // then fails with no money taken, and the order stays open.
            _order.PaymentList[0].Sum = 1000;
            var before = Server.GiftBalance("6000000000000001");

            Assert.Throws<PaymentActionFailedException>(() => _host.Interactive(() => _host.PayOrder(_order)));

            Assert.Contains(_host.Printed, l => l.Contains("Insufficient balance"));
            Assert.Equal(before, Server.GiftBalance("6000000000000001"));
            Assert.NotEqual(OrderStatus.Closed, _order.Status);
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(12, false)]
        public void TheWalletIsAskedToPayPolledAndCancelledWhenTheCustomerCannotPay(int burgers, bool paid)
        {
            // Two burgers cost 90 and are paid. Twelve cost 540, which the wallet cannot pay, so
            // the request is cancelled and the error text contains 602.
            _order.ItemList[0].Amount = burgers;
            Start();
            var before = Server.WalletBalance("WT-303");
            // The wallet payment is for the whole ResultSum.
            Assert.Equal(_order.ResultSum, Pay("Share Wallet").Sum);

            var error = Record.Exception(() => _host.Interactive(() => _host.PayOrder(_order)));

            Assert.Equal(paid, error == null);
            Assert.Contains(_host.Printed, l => l.Contains("[PROGRESS] Payment Loading."));
            // The wallet is charged in hundredths, so two burgers take 2 × 4500 = 9000 from
            // WT-303.
            Assert.Equal(paid ? before - burgers * 4500 : before, Server.WalletBalance("WT-303"));
            Assert.Equal(paid ? "paid" : "cancelled", (string)Server.WalletTransactions.Last()["state"]);
            if (!paid)
                Assert.Contains("602", error.Message);
        }

        [Theory]
        [InlineData("no\n", "Dine In GoGreen")]
        [InlineData("yes\n", "Dine In")]
        public void TheGoGreenQuestionSwitchesTheOrderTypeWhenNoReceiptIsWanted(string answer, string type)
        {
            // A swiped card lets the receipt question be asked on the payment screen. "no"
            // switches the order to the GoGreen type; "yes" leaves Dine In.
            Start(answer);
            _host.CardSwiped(_order, Amira);

            ToPaymentScreen();

            Assert.Contains(_host.Printed, l => l.Contains("Do you want to print a receipt?"));
            Assert.Equal(type, _order.OrderType.Name);
        }

        [Fact]
        public void PointsAreEarnedWhenTheOrderClosesAndTheCashChequeGetsTheInvoice()
        {
            // "yes" keeps the printed receipt, so the basket is sent with go_green N.
            Start("yes\n");
            _host.CardSwiped(_order, Amira);
            var before = Server.MemberPoints("M-1001");
            ToPaymentScreen();

            PayRestInCashAndClose();

            // Closing earns 90 points for the 90 paid in cash and prints the invoice, card and
            // points on the cash cheque. The invoice joins 600042303, the order number padded to
            // four digits and the open time down to the minute.
            Assert.Equal(before + 90, Server.MemberPoints("M-1001"));
            Assert.Contains($"| INVOICE NO: 600042303{_order.Number:0000}{_order.OpenTime:yyMMddHHmm}", _host.Printed);
            Assert.Contains("| CARD NO: M-1001", _host.Printed);
            Assert.Contains("| POINTS EARNED: 90", _host.Printed);
            Assert.Contains(Server.Baskets, b => (string)b["card_key"] == "M-1001" && (string)b["go_green"] == "N");
        }

        [Fact]
        public void TwoCashPaymentsAreEachSentWithTheirOwnSumAndEarnOnce()
        {
            Start("yes\n");
            _host.CardSwiped(_order, Amira);
            ToPaymentScreen();
            _host.AddPayment(_order, _host.PaymentTypes[0], 40, null);
            _host.AddPayment(_order, _host.PaymentTypes[0], 50, null);

            _host.Interactive(() => _host.PayOrder(_order));

            // Each cash payment goes into the basket on its own, in hundredths: 40 as 4000 and 50
            // as 5000. The points for the 90 are earned once.
            Assert.Equal(new[] { "4000", "5000" }, Server.Baskets.Last()["payment"].Select(p => (string)p["payment_amount"]));
            Assert.Contains("| POINTS EARNED: 90", _host.Printed);
        }

        [Fact]
        public void EarningThatFailsIsQueuedAndResentWhenTheCashSessionCloses()
        {
            Start("yes\n");
            _host.CardSwiped(_order, Amira);
            var before = Server.MemberPoints("M-1001");
            ToPaymentScreen();
            // Stops the shared server so earning fails. The finally restarts it on the same port,
            // because every later test uses that static server.
            Server.Dispose();
            try
            {
                PayRestInCashAndClose();
            }
            finally
            {
                Server.Start(Port);
            }
            // The failed purchase waits in purchaseCache.json and the points stay unchanged;
            // closing the cafe session resends it and empties the cache.
            Assert.Single(Cache<Dictionary<Guid, JObject>>("purchaseCache.json"));
            Assert.Equal(before, Server.MemberPoints("M-1001"));

            _host.CloseCafeSession();

            Assert.Equal(before + 90, Server.MemberPoints("M-1001"));
            Assert.Empty(Cache<Dictionary<Guid, JObject>>("purchaseCache.json"));
        }

        [Fact]
        public void TheZReportVoidsQueuedGiftCancellationsAndSendsTheDaysReconciliation()
        {
            // Makes a 12.00 redemption directly on the server and writes its reference as a queued
            // cancellation before Start creates the plugin.
            var queued = Redeem("6000000000000001", "12.00");
            File.WriteAllText(Path.Combine(_host.DataDirectory, "giftCardCancellationCache.json"), JsonConvert.SerializeObject(new Dictionary<Guid, object>
                { [Guid.NewGuid()] = new { referenceNumber = queued, transactionNumber = "T1", gencode = "101", cardNumber = "6000000000000001", finalStatus = "N" } }));
            var before = Server.GiftBalance("6000000000000001");
            Start("card:" + GiftRich + "\n");
            Pay("GiftCard Payment");
            PayRestInCashAndClose();

            // The Z report voids the queued redemption, giving the 12 back, while the 90 paid by
            // gift card stays taken, so the balance ends at before − 90 + 12.
            _host.ZReport();

            Assert.Equal(before - 90 + 12, Server.GiftBalance("6000000000000001"));
            var sent = Server.Reconciliations.Last();
            // The reconciliation is sent for the session's business date as yyyyMMdd and holds one
            // N and one Y record. Afterwards both caches are empty and the session is closed.
            Assert.Equal(_host.CafeSession.OpenTime.ToString("yyyyMMdd"), (string)sent["businessDate"]);
            Assert.Equal(new[] { "N", "Y" }, sent["reconciliationRecords"].Select(r => (string)r["finalStatus"]).OrderBy(s => s));
            Assert.Empty(Cache<Dictionary<Guid, JObject>>("giftCardReconciliationCache.json"));
            Assert.Empty(Cache<Dictionary<Guid, JObject>>("giftCardCancellationCache.json"));
            Assert.True(_host.CafeSession.IsClosed);
        }

        [Fact]
        public void AVoidTheServerRefusesStopsTheZReport()
        {
            // A queued cancellation whose reference the server does not know.
            File.WriteAllText(Path.Combine(_host.DataDirectory, "giftCardCancellationCache.json"), JsonConvert.SerializeObject(new Dictionary<Guid, object>
                { [Guid.NewGuid()] = new { referenceNumber = "R-UNKNOWN", transactionNumber = "T1", gencode = "101", cardNumber = "6000000000000001", finalStatus = "N" } }));
            Start();
            var sent = Server.Reconciliations.Count;

            // The refused void throws CafeSessionException before any reconciliation is sent, and
            // the session stays open.
            Assert.Throws<CafeSessionException>(() => _host.ZReport());

            Assert.False(_host.CafeSession.IsClosed);
            Assert.Equal(sent, Server.Reconciliations.Count);
        }

        [Fact]
        public void ARefusedReconciliationIsTriedThreeTimesThenTheCashierIsAsked()
        {
            File.WriteAllText(Path.Combine(_host.DataDirectory, "giftCardReconciliationCache.json"), JsonConvert.SerializeObject(new Dictionary<Guid, object>
                { [Guid.NewGuid()] = new { referenceNumber = "R-UNKNOWN", finalStatus = "Y" } }));
            // The scripted answers go to the retry prompts. The test expects three prompts, two
            // error popups for the unknown reference, nothing added to the server's list, and the
            // record kept in the cache.
            Start("yes\nno\nno\n");
            var sent = Server.Reconciliations.Count;

            _host.ZReport();

            Assert.Equal(2, _host.Printed.Count(l => l.StartsWith("[POPUP ERROR] Unknown reference number R-UNKNOWN")));
            Assert.Equal(3, _host.Printed.Count(l => l.Contains("Want to try again?")));
            Assert.Equal(sent, Server.Reconciliations.Count);
            Assert.Single(Cache<Dictionary<Guid, JObject>>("giftCardReconciliationCache.json"));
        }

        [Fact]
        public void TheKioskIdentifiesAGuestHoldsAndCancelsPoints()
        {
            Start();
            var session = Guid.NewGuid();
            // identifyGuest from a kiosk returns the member id, the balance in hundredths of a
            // point, and its AED equivalent in hundredths, both as long.
            var guest = Call("SHARE_POINTS", "identifyGuest", new { identifier = Amira, userSession = session });
            Assert.Equal("M-1001", guest["guestId"]);
            var points = Server.MemberPoints("M-1001");
            Assert.Equal((long)(points * 100), guest["points"]);
            Assert.Equal((long)(points * 10), guest["pointsEquiv"]);

            // A hold of 1500 hundredths, which is 15 AED, takes 150 points, and cancelPayment for
            // the same session puts them back.
            Assert.Equal(1500L, Call("SHARE_POINTS", "holdPayment", new { guestId = "M-1001", paymentSum = 1500, userSession = session })["approvedSum"]);
            Assert.Equal(points - 150, Server.MemberPoints("M-1001"));
            Call("SHARE_POINTS", "cancelPayment", new { userSession = session, terminalCode = "K1" });
            Assert.Equal(points, Server.MemberPoints("M-1001"));

            // An unknown card makes identifyGuest fail.
            Call("SHARE_POINTS", "identifyGuest", new { identifier = "9470000000000099", userSession = session }, success: false);
        }

        [Fact]
        public void TheKioskRegistersItsOrderWhichEarnsOnCloseAndGetsTheLinesToPrint()
        {
            Start();
            var session = Guid.NewGuid();
            // registerOrder binds the identified guest's session to this order, so points are
            // earned when the host pays it.
            Call("SHARE_POINTS", "identifyGuest", new { identifier = Amira, userSession = session });
            Call("SHARE_POINTS", "registerOrder", new { userSession = session, submittedOrderId = _order.Id });
            var kiosk = new PaymentType { Id = Guid.NewGuid(), Name = "Kiosk card", Kind = PaymentTypeKind.External };
            _host.PaymentTypes.Add(kiosk);
            // The kiosk payment carries its terminal code, guest and receipt choice in CustomData.
            // The basket then shows terminal K1, go_green Y and a CARD payment.
            _host.AddPayment(_order, kiosk, 90, null).AdditionalDataEntity = new ExternalPaymentItemAdditionalData
                { CustomData = JsonConvert.SerializeObject(new { SSTCode = "K1", GuestId = Amira, ReceiptDeliveryMethod = "Go_Green", TransactionData = new { } }) };
            var before = Server.MemberPoints("M-1001");

            _host.Interactive(() => _host.PayOrder(_order));

            Assert.Equal(before + 90, Server.MemberPoints("M-1001"));
            Assert.Contains(Server.Baskets, b => (string)b["terminal_id"] == "K1" && (string)b["go_green"] == "Y" && (string)b["payment"][0]["payment_type"] == "CARD");
            // The printed invoice uses the kiosk code K1 where the cash desk invoice has 303.
            var print = (string)Call("SHARE_POINTS", "GetOrderAdditionalPrintInfoExternal", new { orderId = _order.Id })["Data"];
            Assert.Equal($"INVOICE NO: 600042K1{_order.Number:0000}{_order.OpenTime:yyMMddHHmm}", print);
        }

        [Fact]
        public void TheKioskAuthorisesHoldsAndCancelsAGiftCard()
        {
            Start();
            var session = Guid.NewGuid();
            var before = Server.GiftBalance("6000000000000001");
            // holdAuth reports the gift balance in hundredths. A hold of 2000 takes 20 and returns
            // a giftcard receipt with the masked number, and cancelPayment restores the balance.
            var auth = Call("GIFT_CARD", "holdAuth", new { extPaymentId = GiftRich, terminalCode = "K1", userSession = session });
            Assert.Equal((long)(before * 100), auth["points"]);

            var hold = Call("GIFT_CARD", "holdPayment", new { guestId = GiftRich, paymentSum = 2000, terminalCode = "K1", userSession = session });
            var receipt = JObject.FromObject(hold["receipt"]);
            Assert.Equal("giftcard", (string)receipt["template"]);
            Assert.Equal("10160000000000*****", (string)receipt["arguments"]["cardNumber"]);
            Assert.Equal(before - 20, Server.GiftBalance("6000000000000001"));

            Call("GIFT_CARD", "cancelPayment", new { userSession = session, terminalCode = "K1" });
            Assert.Equal(before, Server.GiftBalance("6000000000000001"));
        }

        [Fact]
        public void TheKioskPaysWithTheWalletOfItsTerminal()
        {
            Start();
            // The kiosk's terminal code selects the wallet: K1 pays from WT-K1, where 1200 is both
            // approved and taken.
            var before = Server.WalletBalance("WT-K1");
            Assert.Equal(1200L, Call("SHARE_WALLET", "holdPayment", new { paymentSum = 1200, terminalCode = "K1", sstId = Guid.NewGuid() })["approvedSum"]);
            Assert.Equal(before - 1200, Server.WalletBalance("WT-K1"));
        }

        /// <summary>
        /// Posts a redemption straight to the server's gift endpoint with Basic authorization and a
        /// JSON body, and returns the referenceNumber from the server's reply.
        /// </summary>
        private static string Redeem(string card, string amount)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic Z2lmdDpnaWZ0";
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var body = JsonConvert.SerializeObject(new { gencode = "101", cardNumber = card, amount, transactionNumber = "T1" });
                return (string)JObject.Parse(client.UploadString($"http://127.0.0.1:{Port}/gift/redemption", body))["referenceNumber"];
            }
        }
    }
}
