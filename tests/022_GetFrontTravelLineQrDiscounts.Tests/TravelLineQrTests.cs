using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using Get.Front.TravelLineQrDiscounts;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TravelLineQrDiscounts.Tests
{
    /// <summary>The plugin keeps its subscriptions in a static field, as one host process starts it once: the tests share one start.</summary>
    public class StartedPlugin : IDisposable
    {
        public readonly FrontHostState Host = new FrontHostState();
        public readonly DiscountType Discount = new DiscountType { Id = Guid.NewGuid(), Name = "TL 20", Percent = 20 };
        private readonly TravelLineQrDiscountsPlugin _plugin;

        /// <summary>
        /// Properties.Settings.Default is static: writes here reach every test in the process.
        /// </summary>
        public static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(TravelLineQrDiscountsPlugin).Assembly
            .GetType("Get.Front.TravelLineQrDiscounts.Properties.Settings").GetProperty("Default").GetValue(null);

        public StartedPlugin()
        {
            Host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            Host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "1" });
            Host.DiscountTypes.Add(Discount);
            FrontHostState.Current = Host;
            // Maps the QR's leading 20 to this discount; a QR starting with 15 finds none.
            Settings["DiscountIds"] = new StringCollection { "20;" + Discount.Id };
            _plugin = new TravelLineQrDiscountsPlugin();
        }

        public void Dispose() => _plugin.Dispose();
    }

    public class TravelLineQrTests : IClassFixture<StartedPlugin>
    {
        private readonly FrontHostState _host;
        private readonly DiscountType _discount;
        private readonly Order _order;

        private static string Day(int days) => DateTime.Now.AddDays(days).ToString("dd.MM.yyyy");

        public TravelLineQrTests(StartedPlugin started)
        {
            _host = started.Host;
            _discount = started.Discount;
            FrontHostState.Current = _host;
            // The start test overwrites the shared settings, so the mapping is restored before
            // every test.
            StartedPlugin.Settings["DiscountIds"] = new StringCollection { "20;" + _discount.Id };
            Helpers.GetDiscountIds(); // the start test maps other settings in between
            // Cleared so the error assertions only see this test's output.
            _host.Printed.Clear();
            _order = _host.OpenOrder();
            // One item costing 100, so the 20 percent discount gives 80.
            _host.AddProduct(_order, new Product { Id = Guid.NewGuid(), Name = "Soup", Price = 100 }, 1);
        }

        private void Press(params string[] answers)
        {
            // Each answer is one line, read in order by the button's prompts.
            _host.Input = new StringReader(string.Join("\n", answers));
            _host.OrderEditButtons.Single(b => b.Caption == "TravelLineQr").Callback((_order, _host.Operations, _host.Operations.ViewManager));
        }

        [Fact]
        public void ScannedQrAddsTheDiscountAndUnbindRemovesIt()
        {
            var qr = $"20*{Day(-1)}*{Day(1)}*111*NSBTravelLine";

            Press("0", qr);
            Assert.Equal(_discount.Id, _order.Discounts.Single().DiscountType.Id);
            Assert.Equal(qr, _order.ExternalData["TravelLineQr"]);
            Assert.Equal(80m, _order.ResultSum);

            // Pressing again on a bound order unbinds it, removing both the discount and the
            // stored QR.
            Press("0");
            Assert.Empty(_order.Discounts);
            Assert.Empty(_order.ExternalData);
        }

        [Theory]
        [InlineData("20-01.01.2026-111", "Ошибка сканирования QR")]
        [InlineData("20*{-3}*{-1}*111*x", "QR недействителен")]
        [InlineData("20*{1}*{3}*111*x", "QR будет доступен")]
        [InlineData("20*{-1}*{1}*222*x", "не может быть применена в текущем заведении")]
        [InlineData("15*{-1}*{1}*111*x", "Скидка не найдена")]
        public void RefusedQrLeavesTheOrderAsItWas(string qrPattern, string error)
        {
            // Placeholders become dates relative to today, so the windows hold whenever the test
            // runs: {-3} to {-1} has expired, {1} to {3} has not begun.
            var qr = qrPattern.Replace("{-3}", Day(-3)).Replace("{-1}", Day(-1)).Replace("{1}", Day(1)).Replace("{3}", Day(3));

            Press("0", qr);

            Assert.Empty(_order.Discounts);
            Assert.Empty(_order.ExternalData);
            Assert.Contains(_host.Printed, l => l.StartsWith("[ERROR TravelLineQr]") && l.Contains(error));
        }

        [Fact]
        public void PrintedOrderIsRefused()
        {
            // An order whose bill has been printed must be refused before any popup is shown.
            _order.Status = OrderStatus.Bill;

            Press("0", $"20*{Day(-1)}*{Day(1)}*111*x");

            Assert.Empty(_order.Discounts);
            Assert.Contains(_host.Printed, l => l.StartsWith("[ERROR TravelLineQr]") && l.Contains("сделайте отмену пречека"));
            Assert.DoesNotContain(_host.Printed, l => l.StartsWith("[POPUP]"));
        }
    }

    public class TravelLineQrStartTests
    {
        [Fact]
        public void NoValidDiscountInSettingsShutsThePluginDown()
        {
            var host = new FrontHostState();
            FrontHostState.Current = host;
            // Neither entry is valid: one id matches no discount and the other is not a guid.
            StartedPlugin.Settings["DiscountIds"] = new StringCollection { "20;" + Guid.NewGuid(), "15;not-a-guid" };

            new TravelLineQrDiscountsPlugin(); // the host stops it: not disposed here, as the other tests share the plugin's static state

            Assert.True(host.ShutdownRequested);
            Assert.Contains(host.Printed, l => l.StartsWith("[ERROR TravelLineQr] Ошибка при запуске TravelLineQr"));
        }
    }
}
