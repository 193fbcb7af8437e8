/*
 * Tests the Welrelio front-office plugin against an in-process Welrelio server started on a free
 * port. The plugin's ApiAddress setting points at that server, and SMS codes are off unless a test
 * turns them on. Each test gets a fresh FrontHostState with a terminal, a user, one product priced
 * 250, an external Welrelio payment type and its own data directory, plus an open order of two of
 * that product (500 in all). Cashier input is fed as text lines through Run, and work that
 * finishes in the background, such as registering points and resending failed ones, is awaited by
 * polling with WaitFor.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.Welrelio;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Servers;
using Servers.Welrelio;
using Xunit;
using static Tests.Shared.SharedFile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welrelio.Tests
{
    public class WelrelioTests : IDisposable
    {
        private readonly FrontHostState _host = new FrontHostState();
        private readonly int _port = Program.FreePort();
        private WelrelioServer _server;
        private readonly WelrelioPlugin _plugin;
        private readonly Order _order;

        /// <summary>
        /// The plugin's settings are looked up by name through reflection, and the tests change
        /// them in memory.
        /// </summary>
        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(WelrelioPlugin).Assembly
            .GetType("LormeDor.Front.Plugins.Welrelio.Properties.Settings").GetProperty("Default").GetValue(null);

        public WelrelioTests()
        {
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Manager", Pin = "1111" });
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Soup", Price = 250 });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Welrelio", PaymentSystemKey = "Welrelio", Kind = PaymentTypeKind.External });
            // A new directory for each test, so the card cache, failed-payment pool and payment
            // report of one test never reach another.
            _host.DataDirectory = Path.Combine(Path.GetTempPath(), "welrelio-test-" + Guid.NewGuid());
            FrontHostState.Current = _host;
            FrontHostState.Scanner = FrontHost.Scanner.Type;
            // The server is started and the settings are changed before the plugin is created.
            StartServer();
            Settings["ApiAddress"] = $"http://127.0.0.1:{_port}/api/";
            Settings["SendSMS"] = false;
            _plugin = new WelrelioPlugin();
            _order = _host.OpenOrder();
            // Two Soup at 250 give the order total of 500 that the payment tests expect.
            _host.AddProduct(_order, _host.Products[0], 2);
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _server?.Dispose();
        }

        private void StartServer()
        {
            _server = new WelrelioServer();
            _server.Start(_port);
        }

        /// <summary>
        /// Single fails the test unless exactly one client of the server has that account number.
        /// </summary>
        private WelrelioServer.Client Client(string account) => _server.Clients.Single(c => c.AccountNumber == account);

        /// <summary>Runs the cashier's action with the typed lines as FrontHost would.</summary>
        private void Run(string input, Action action)
        {
            // The host's prompts read their answers from these lines; an empty string supplies
            // none.
            _host.Input = new StringReader(input);
            _host.Interactive(action);
        }

        /// <summary>
        /// Returns the exception the payment threw, or null on success. In the inputs, a first line
        /// of 1 is followed by a scanned card and a first line of 0 by a phone number.
        /// </summary>
        private Exception Pay(string input) =>
            Record.Exception(() => Run(input, () => _host.AddPluginPayment(_order, "Welrelio", null)));

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart (about five seconds), then asserts once more so
            // that a timeout fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void PaymentByScannedCardSpendsTheOrderTotal()
        {
            Assert.Null(Pay("1\nscan 123456789\n"));
            Assert.Equal(500m, _order.PaymentList.Single().Sum);

            Run("", () => _host.PayOrder(_order));

            Assert.Equal(500m, Client("123456789").Balance);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, _order.Status);
            Assert.Contains(_host.Printed, l => l.Contains("Заказ 1 не будет отправлен, он был оплачен бонусами"));
        }

        [Fact]
        public void PayingTheOrderAgainAfterARetrySpendsThePointsOnce()
        {
            Assert.Null(Pay("1\nscan 123456789\n"));
            var payment = _order.PaymentList.Single();
            // Calls the processor's Pay a second time on the same payment, as a retry would,
            // before the order is paid.
            Run("", () => _host.PaymentProcessorOf("Welrelio").Pay(payment.Sum, _order, payment, Guid.NewGuid(), null, _host.Users.First(),
                _host.Operations, _host.Operations.TryGetReceiptChequePrinter(false), _host.Operations.ViewManager, null));

            Run("", () => _host.PayOrder(_order));

            // The balance matches the single-payment test, so the second Pay spent nothing more.
            Assert.Equal(500m, Client("123456789").Balance);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, _order.Status);
        }

        [Fact]
        public void ButtonsRegisterFindAndReplaceACard()
        {
            // Presses the plugin menu button with this caption, using the lines as the cashier's
            // input.
            void Press(string caption, string input) => Run(input, () => _host.PluginsMenuButtons.Single(b => b.Caption == caption).Callback(_host.Operations.ViewManager));

            // Registers a card with a phone, finds it by that phone, replaces it with a new card
            // for the same phone, then looks up the old card.
            Press("Регистрация клиента", "scan 444555666\n9009998877\n");
            Press("Поиск клиента по номеру телефона", "9009998877\n");
            Press("Замена карты клиента", "scan 777888999\n9009998877\n");
            Press("Поиск клиента по карте", "scan 444555666\n");

            Assert.Equal("Active", Client("777888999").Status);
            Assert.Equal("9009998877", Client("777888999").Phone);
            // The replacement archives the old card and moves the phone to the new one; the two
            // printed lookups show the old card first active with the phone, then deleted without
            // it.
            Assert.Equal("Archived", Client("444555666").Status);
            Assert.Contains(_host.Printed, l => l.Contains("Карта: 444555666; Клиент: ; Телефон: 9009998877; Статус: Активированная"));
            Assert.Contains(_host.Printed, l => l.Contains("Карта: 444555666; Клиент: ; Телефон: ; Статус: Удаленная"));
        }

        [Fact]
        public void ClosingAnOrderWithABoundCardRegistersPoints()
        {
            // Paying with this phone is refused, yet the card found for it still gets points when
            // the order closes.
            Assert.NotNull(Pay("0\n9005556677\n"));
            _host.CloseOrder(_order);

            // Points are registered in the background, so the balance is polled until it reaches
            // 75.
            WaitFor(() => Client("555666777").Balance == 75m);
        }

        [Fact]
        public void PointsLostToTheNetworkAreSentAfterTheNextSuccess()
        {
            Assert.NotNull(Pay("0\n9005556677\n"));
            // With the server down, the points for this order end up in the failed-payment pool
            // file.
            _server.Dispose();
            _host.CloseOrder(_order);
            var pool = Path.Combine(_host.DataDirectory, "failedpayments.json");
            WaitFor(() => ReadShared(pool)?.Contains("555666777") == true);

            // A new server and a second order of four Soup, paid with another phone; its success
            // also sends the pooled points.
            StartServer();
            var next = _host.OpenOrder();
            _host.AddProduct(next, _host.Products[0], 4);
            Run("0\n9001234567\n", () => _host.AddPluginPayment(next, "Welrelio", null));
            _host.CloseOrder(next);

            // The pool file holds an empty JSON array once every pooled payment has gone through.
            WaitFor(() => ReadShared(pool) == "[]");
            Assert.Equal(1050m, Client("123456789").Balance);
            Assert.Equal(75m, Client("555666777").Balance);
        }

        [Fact]
        public void PointsRefusedByTheServerAreSentAfterTheNextSuccess()
        {
            Assert.NotNull(Pay("0\n9005556677\n"));
            // A blocked card makes the server refuse the points, which also puts them in the pool.
            Client("555666777").Status = "Blocked";
            _host.CloseOrder(_order);
            var pool = Path.Combine(_host.DataDirectory, "failedpayments.json");
            WaitFor(() => ReadShared(pool)?.Contains("555666777") == true);

            // Unblocked, so the resend after the next successful order goes through.
            Client("555666777").Status = "Active";
            var next = _host.OpenOrder();
            _host.AddProduct(next, _host.Products[0], 4);
            Run("0\n9001234567\n", () => _host.AddPluginPayment(next, "Welrelio", null));
            _host.CloseOrder(next);

            WaitFor(() => ReadShared(pool) == "[]");
            Assert.Equal(75m, Client("555666777").Balance);
        }

        [Fact]
        public void PayScreenTellsOfTheBoundCard()
        {
            Assert.Null(Pay("1\nscan 123456789\n"));

            // Reports a change to the pay screen for this order, as the front does when it opens.
            _host.Notifications.ScreenChangedSubject.OnNext(new OrderPayScreenV4(_order));

            Assert.Contains(_host.Printed, l => l.Contains("Сообщение кассиру: К заказу уже привязана карта; Карта: 123456789"));
        }

        [Fact]
        public void ClosingTheCashSessionWritesThePaymentsAndClearsTheBindings()
        {
            Assert.Null(Pay("1\nscan 123456789\n"));
            Run("", () => _host.PayOrder(_order));
            // Paying leaves a card cache file in the data directory, which closing the session
            // must remove.
            Assert.True(File.Exists(Path.Combine(_host.DataDirectory, "cardcache.json")));

            _host.CloseCafeSession();

            Assert.False(File.Exists(Path.Combine(_host.DataDirectory, "cardcache.json")));
            // The report file is named by the current date in yy-MM-dd form.
            var report = File.ReadAllText(Path.Combine(_host.DataDirectory, $"{DateTime.Now:yy-MM-dd}-payments.json"));
            Assert.Contains("\"Sum\":500.0", report);
        }

        [Theory]
        [InlineData("1\nscan 987654321\n", "Карта не активна")]
        [InlineData("0\n9001112233\n", "Карта не активна")]
        [InlineData("0\n9005556677\n", "Недостаточно бонусов")]
        [InlineData("1\nscan 000000001\n", "Карта не зарегистрирована")]
        [InlineData("1\nscan 12345\n", "Штрих-код не просканирован")]
        public void PaymentIsRefused(string input, string message)
        {
            // Each refusal must carry its message and leave no payment on the order.
            Assert.Contains(message, Pay(input).Message);
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void WrongSmsCodeIsAskedAgainUntilCancelled()
        {
            // With SMS on, paying by phone asks for a code sent to the client.
            Settings["SendSMS"] = true;

            // The lines give phone mode 0, the phone, the wrong code 1, then an empty line that
            // cancels the second prompt, so the code prompt is shown twice.
            var error = Pay("0\n9001234567\n1\n\n");

            Assert.Equal("Операция прервана пользователем", error.Message);
            Assert.Equal(2, _host.Printed.Count(l => l.StartsWith("[POPUP] Введите код клиента из смс")));
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void ReturnsAreRefused()
        {
            Assert.Null(Pay("1\nscan 123456789\n"));
            Run("", () => _host.PayOrder(_order));

            // Returning the plugin payments of the paid order is refused with this message.
            Assert.Equal("Возвраты запрещены.", Record.Exception(() => Run("", () => _host.ReturnPluginPayments(_order))).Message);
        }
    }
}
