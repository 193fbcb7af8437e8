using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.Gmoji;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Servers;
using Servers.Gmoji;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gmoji.Tests
{
    /// <summary>
    /// Each test gets its own server, plugin and order. The settings are static, so tests in this
    /// assembly run one at a time.
    /// </summary>
    public class GmojiTests : IDisposable
    {
        private readonly FrontHostState _host = new FrontHostState();
        private readonly GmojiServer _server = new GmojiServer();
        private readonly GmojiPlugin _plugin;
        private readonly Order _order;

        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(GmojiPlugin).Assembly
            .GetType("LormeDor.Front.Plugins.Gmoji.Properties.Settings").GetProperty("Default").GetValue(null);

        public GmojiTests()
        {
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Manager", Pin = "1111" });
            _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "Soup", Price = 200 });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Gmoji", PaymentSystemKey = "Gmoji", Kind = PaymentTypeKind.External });
            FrontHostState.Current = _host;
            FrontHostState.Scanner = FrontHost.Scanner.Type;
            var port = Program.FreePort();
            _server.Start(port);
            // The address and key are set before the plugin is created.
            Settings["ApiAddress"] = $"http://127.0.0.1:{port}/api/";
            Settings["ApiKey"] = "test-key";
            _plugin = new GmojiPlugin();
            _order = _host.OpenOrder();
            // Two soups at 200 make an order of 400.
            _host.AddProduct(_order, _host.Products[0], 2);
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _server.Dispose();
        }

        private string State(long id) => _server.Coupons.Single(c => c.Id == id).State;

        private void Run(string input, Action action)
        {
            _host.Input = new StringReader(input);
            _host.Interactive(action);
        }

        private Exception Pay(string input) =>
            Record.Exception(() => Run(input, () => _host.AddPluginPayment(_order, "Gmoji", null)));

        [Fact]
        public void TwoCouponsAreSpentAndPayTheSmallerOfTotalAndCoupons()
        {
            // the first coupon is scanned twice: the second scan, during the popups, does not skip the next coupon's scan
            Assert.Null(Pay("0\nscan 4650001112223331\nscan 4650001112223331\n0\n1234\nyes\nscan 4650001112224441\n0\n2345\nno\n"));

            Assert.Equal("spent", State(1));
            Assert.Equal("spent", State(2));
            // The payment is the smaller of the order total and the coupon value, which here is
            // the 400 total.
            Assert.Equal(400m, _order.PaymentList.Single().Sum);
            Run("", () => _host.PayOrder(_order));
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, _order.Status);
        }

        [Fact]
        public void ScanOnTheOrderEditScreenShowsTheCouponsProduct()
        {
            // The order edit screen is announced first, so the scan is handled as if made on that
            // screen.
            _host.Notifications.ScreenChangedSubject.OnNext(new OrderScreenV4(_order));

            FrontHost.Scanner.Type("4650001112224441");

            // The notification arrives asynchronously, so Printed is read under a lock. The loop
            // polls up to 100 times 50 ms, about 5 s.
            bool Shown() { lock (_host.Printed) return _host.Printed.Contains("[NOTIFICATION Gmoji] Найден активный джипон. Имя товара:Пицца Маргарита"); }
            for (var i = 0; i < 100 && !Shown(); i++)
                Thread.Sleep(50);
            Assert.True(Shown());
        }

        [Theory]
        [InlineData("1\n3331\n1\n1111\nno\n", "Некоторые Gmoji не погашены. Возможно введен некорректный пин.\n4650009998883331 (PIN: 1111)")]
        [InlineData("1\n5551\n0\n", "Gmoji не активен! Операция недоступна.")]
        [InlineData("1\n9999\n", "Не найдены активные Gmoji по штрихкоду!")]
        [InlineData("1\n\n", "Не введен номер Gmoji!")]
        public void PaymentIsRefused(string input, string message)
        {
            // Every refusal adds no payment and leaves coupon 4 active.
            Assert.Equal(message, Pay(input).Message);
            Assert.Empty(_order.PaymentList);
            Assert.Equal("active", State(4));
        }

        [Fact]
        public void PaySumAboveTheCouponsIsRefused()
        {
            // This coupon pays 150 against the 400 order. Raising the payment to 200 goes above
            // the coupon value and is refused only when paying.
            Assert.Null(Pay("1\n3331\n0\n1234\nno\n"));
            Assert.Equal(150m, _order.PaymentList.Single().Sum);
            _order.PaymentList.Single().Sum = 200m;

            Assert.Equal("Сумма оплаты превышает стоимость Gmoji", Record.Exception(() => Run("", () => _host.PayOrder(_order))).Message);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.New, _order.Status);
        }

        [Fact]
        public void ReturnsAreRefused()
        {
            Assert.Null(Pay("1\n4441\n0\n2345\nno\n"));
            Run("", () => _host.PayOrder(_order));

            // A return is refused even after the order has been paid with the coupon.
            Assert.Equal("Возвраты купонов Gmoji запрещены!", Record.Exception(() => Run("", () => _host.ReturnPluginPayments(_order))).Message);
        }
    }
}
