using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.AzsLoyalty;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Resto.Front.Api.V6.Exceptions;
using Servers.AzsLoyalty;
using Xunit;
using V6 = Resto.Front.Api.V6;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AzsLoyalty.Tests
{
    /// <summary>
    /// Every test shares the plugin's static settings and FrontHostState.Current, so parallel runs
    /// are disabled for the whole assembly.
    /// </summary>
    public class AzsLoyaltyTests : IDisposable
    {
        /// <summary>
        /// These wallet ids must exist on the test loyalty server. AnnaBonus's wallet is expected
        /// to hold less than the 500 bonus used in the refusal test.
        /// </summary>
        private const string Ivan = "AZS-0001", IvanBonus = "a1b2c3d4-0000-4000-8000-000000000001", AnnaBonus = "a1b2c3d4-0000-4000-8000-000000000003";
        // One loyalty server for the run: the plugin reads its ApiEndpoint once.
        private static readonly AzsLoyaltyServer Server = new AzsLoyaltyServer();

        /// <summary>
        /// The Settings type is found by its full name through reflection, so renaming that class
        /// or namespace breaks every test here.
        /// </summary>
        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(AzsLoyaltyPlugin).Assembly
            .GetType("LormeDor.Front.Plugins.AzsLoyalty.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// This runs once per test run. The endpoint and timeout are set before any plugin instance
        /// exists, and they point at the single shared server.
        /// </summary>
        static AzsLoyaltyTests()
        {
            var port = Servers.Program.FreePort();
            Server.Start(port);
            Settings["ApiEndpoint"] = $"http://127.0.0.1:{port}/test-crm/api/";
            Settings["TimeoutSeconds"] = 10;
            FrontHostState.Scanner = FrontHost.Scanner.Type;
        }

        private readonly FrontHostState _host = new FrontHostState();
        private readonly Order _order;
        private AzsLoyaltyPlugin _plugin;

        public AzsLoyaltyTests()
        {
            // IsMain is reset for every test because the closed-order theory writes false into
            // these shared settings.
            Settings["IsMain"] = true;
            // Each test gets a fresh data directory, so no test's checkinCache.json can leak into
            // another.
            _host.DataDirectory = Path.Combine(Path.GetTempPath(), "azs-tests-" + Guid.NewGuid().ToString("N"));
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Касса 1" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "AZS plugin", Pin = "USER_PIN_PLACEHOLDER" });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Наличные", Kind = PaymentTypeKind.Cash });
            // Tests pick payment types by position: index 0 is cash and index 1 is this external
            // type. Its PaymentSystemKey is the name that AddPluginPayment asks for.
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Azs Loyalty", Kind = PaymentTypeKind.External, PaymentSystemKey = "Azs Loyalty" });
            var coffee = new Product { Id = Guid.NewGuid(), Name = "Coffee", Number = "COFFEE", Price = 150 };
            FrontHostState.Current = _host;
            _order = _host.OpenOrder();
            // Two coffees at 150 make an order of 300.
            _host.AddProduct(_order, coffee, 2);
        }

        public void Dispose() => _plugin?.Dispose();

        private string CacheFile => Path.Combine(_host.DataDirectory, "checkinCache.json");

        /// <summary>Starts the plugin as the host does, with a guest already checked in to the order (the plugin's own cache file).</summary>
        private void Start(string input, int? bonus = null, string wallet = IvanBonus, Guid? paymentId = null)
        {
            Directory.CreateDirectory(_host.DataDirectory);
            // The cache is written before the plugin is created, so the plugin starts with the
            // order already checked in. The file is a map keyed by order id, for example {"<order
            // id>":{"ClientCode":"AZS-0001","WalletId":"…","PaymentId":null,"Bonus":100}}.
            if (bonus != null)
                File.WriteAllText(CacheFile, $"{{\"{_order.Id}\":{{\"ClientCode\":\"{Ivan}\",\"WalletId\":\"{wallet}\",\"PaymentId\":{(paymentId == null ? "null" : $"\"{paymentId}\"")},\"Bonus\":{bonus}}}}}");
            // Popups and scan lines consume this input in order.
            _host.Input = new StringReader(input);
            _plugin = new AzsLoyaltyPlugin();
        }

        /// <summary>The cache file once the plugin's queued write has landed.</summary>
        private string CacheAfterWrite(Func<string, bool> done)
        {
            // This polls up to 40 times with a 50 ms sleep, which is about 2 s. It then returns
            // whatever is there, so a failed assertion shows the actual content.
            for (var i = 0; i < 40 && !done(ReadCache()); i++)
                Thread.Sleep(50);
            return ReadCache();
        }

        /// <summary>Reads the cache file without blocking the plugin's writes; a file being written reads as empty.</summary>
        private string ReadCache()
        {
            try
            {
                // ReadWrite and Delete sharing lets the plugin keep writing to or replacing the
                // file while it is open here.
                using (var stream = new FileStream(CacheFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (IOException)
            {
                // FileNotFoundException is an IOException, so a missing file also reads as empty.
                return "";
            }
        }

        /// <summary>The cashier adds an "Azs Loyalty" payment, as FrontHost's `pay`: popups read the input, `scan` lines reach the scanner.</summary>
        private PaymentItem AddAzsPayment()
        {
            PaymentItem payment = null;
            _host.Interactive(() => payment = _host.AddPluginPayment(_order, "Azs Loyalty", null));
            return payment;
        }

        [Fact]
        public void PayingWithTheCheckedInGuestPostsTheOrderAndDrawsTheBonus()
        {
            // "yes" accepts drawing the checked-in bonus of 100.
            Start("yes\n", bonus: 100);
            var before = Server.WalletValue(IvanBonus);

            var payment = AddAzsPayment();
            _host.AddPayment(_order, _host.PaymentTypes[0], 200, null);
            // The 100 bonus plus 200 cash covers the 300 order exactly.
            _host.PayOrder(_order);

            Assert.Equal(100, payment.Sum);
            Assert.Equal(OrderStatus.Closed, _order.Status);
            Assert.Equal(before - 100, Server.WalletValue(IvanBonus));
            var posted = Server.Orders.Single(o => (Guid)o["Oid"] == _order.Id);
            Assert.Equal(Ivan, (string)posted["Customer"]);
            Assert.Equal(100m, (decimal)posted["Payments"].Single(p => (string)p["PaymentType"] == "BONUS")["Amount"]);
            // After a successful payment the order's check-in is removed, which leaves an empty
            // map.
            Assert.Equal("{}", CacheAfterWrite(c => c == "{}"));
        }

        [Theory]
        [InlineData("0\ncard:7770001\n")]
        [InlineData("1\nscan QR-AZS-0001\n")]
        public void ACardOrQrFindsTheGuestAndReachesTheWalletsWindow(string input)
        {
            // There is no check-in here. The first input line picks a card (0) or a QR scan (1),
            // and the next line supplies it.
            Start(input);

            // The wallets window is 005's WPF MessagePopup: WPF does not run under Mono, so the job stops there.
            Assert.ThrowsAny<Exception>(() => AddAzsPayment());

            // The guest lookup runs before the window fails, so the found client code is already
            // in the printed output.
            Assert.Contains(_host.Printed, l => l.Contains("\"Code\":\"AZS-0001\""));
            Assert.Empty(_order.PaymentList);
        }

        /// <summary>
        /// An unknown card or QR, or a missing scan, fails. An empty answer cancels. Declining a
        /// checked-in bonus also cancels, and it drops the check-in.
        /// </summary>
        [Theory]
        [InlineData("0\ncard:0000000\n", null, typeof(PaymentActionFailedException))]
        [InlineData("1\nscan QR-UNKNOWN\n", null, typeof(PaymentActionFailedException))]
        [InlineData("1\n", null, typeof(PaymentActionFailedException))]
        [InlineData("\n", null, typeof(PaymentActionCancelledException))]
        [InlineData("0\n\n", null, typeof(PaymentActionCancelledException))]
        [InlineData("no\n", 100, typeof(PaymentActionCancelledException))]
        public void UnknownGuestsAndCancelsAddNoPayment(string input, int? checkedInBonus, Type error)
        {
            Start(input, checkedInBonus);

            Assert.IsType(error, Assert.ThrowsAny<Exception>(() => AddAzsPayment()));
            Assert.Empty(_order.PaymentList);
            if (checkedInBonus != null)
                Assert.Equal("{}", CacheAfterWrite(c => c == "{}"));
        }

        [Fact]
        public void ABonusAboveTheWalletIsRefusedAndTheOrderStaysOpen()
        {
            // A bonus of 500 is above Anna's wallet. The payment is still added, and the refusal
            // comes only at pay time.
            Start("yes\n", bonus: 500, wallet: AnnaBonus);
            var before = Server.WalletValue(AnnaBonus);
            AddAzsPayment();

            Assert.Throws<PaymentActionFailedException>(() => _host.PayOrder(_order));

            Assert.Equal(OrderStatus.New, _order.Status);
            Assert.Equal(before, Server.WalletValue(AnnaBonus));
            // A refused payment leaves the check-in in the cache, and the wallet is not charged.
            Assert.Contains(AnnaBonus, CacheAfterWrite(c => c.Contains(AnnaBonus)));
        }

        [Fact]
        public void AReturnDoesNothingAtTheServer()
        {
            Start("yes\n", bonus: 50);
            AddAzsPayment();
            _host.PayOrder(_order);
            var after = Server.WalletValue(IvanBonus);

            // The return storns the payment locally, and the wallet value after payment stays
            // unchanged.
            _host.ReturnPluginPayments(_order);

            Assert.Equal(after, Server.WalletValue(IvanBonus));
            Assert.Equal(PaymentStatus.Storned, _order.PaymentList.Single().Status);
        }

        [Theory]
        [InlineData(true, 0, Ivan)]
        [InlineData(true, null, null)]
        [InlineData(false, 0, null)]
        public void AClosedOrderPaidOtherwiseIsPostedByTheMainTerminal(bool isMain, int? checkedInBonus, string customer)
        {
            Settings["IsMain"] = isMain;
            // Bonus 0 with a check-in posts the order with the customer. No check-in posts it with
            // no customer. A terminal that is not main posts nothing.
            Start("", checkedInBonus);

            _host.AddPayment(_order, _host.PaymentTypes[0], 300, null);
            _host.OrderChanged(_order);
            _host.CloseOrder(_order);

            var posted = Server.Orders.SingleOrDefault(o => (Guid)o["Oid"] == _order.Id);
            Assert.Equal(isMain, posted != null);
            if (isMain)
                Assert.Equal(customer, (string)posted["Customer"]);
        }

        [Fact]
        public void ADeletedOrderDropsItsCheckIn()
        {
            Start("", bonus: 100);

            _order.Status = OrderStatus.Deleted;
            _host.OrderChanged(_order);

            Assert.Equal("{}", CacheAfterWrite(c => c == "{}"));
        }

        [Theory]
        [InlineData(80, "\"Bonus\":80")]
        [InlineData(null, "{}")]
        public void TheBonusFollowsThePaymentSum(int? newSum, string cached)
        {
            // The payment exists before Start so that its id can be written into the check-in as
            // its PaymentId.
            var payment = _host.AddPayment(_order, _host.PaymentTypes[1], 100, null);
            Start("", bonus: 100, paymentId: payment.Id);
            var credentials = (V6.Data.Security.ICredentials)_host.Users[0];

            if (newSum != null)
                ((V6.IOperationService)_host.Operations).ChangePaymentItemSum(newSum.Value, newSum, newSum, payment, _order, credentials);
            else
            {
                _order.PaymentList.Remove(payment);
                _host.OrderChanged(_order);
            }

            Assert.Contains(cached, CacheAfterWrite(c => c.Contains(cached)));
        }

        [Fact]
        public void ClosingTheCashSessionClearsTheCheckIns()
        {
            Start("", bonus: 100);

            _host.CloseCafeSession();

            // Closing the session deletes the cache file, rather than leaving "{}".
            Assert.False(File.Exists(CacheFile));
        }
    }
}
