using System;
using System.Configuration;
using System.Linq;
using FrontHost;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.QrOrderPrinter;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QrOrderPrinter.Tests
{
    /// <summary>
    /// Tests run one at a time because FrontHostState.Current, the settings and KeyboardListener
    /// are shared by every test in the assembly.
    /// </summary>
    public class QrOrderPrinterTests : IDisposable
    {
        private readonly FrontHostState _host = new FrontHostState();
        private readonly Order _order;
        private QrOrderPrinterPlugin _plugin;

        /// <summary>
        /// Default is one instance for the process. Each test writes the values it relies on, and
        /// they stay set for later tests.
        /// </summary>
        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(QrOrderPrinterPlugin).Assembly
            .GetType("LormeDor.Front.Plugins.QrOrderPrinter.Properties.Settings").GetProperty("Default").GetValue(null);

        public QrOrderPrinterTests()
        {
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            // One section and one product per cooking place, so every place ends up with exactly
            // one kitchen item for StatusAt to find.
            foreach (var place in new[] { "Кухня", "Бар", "Кальян", "Пицца" })
            {
                _host.Sections.Add(new Section { Id = Guid.NewGuid(), Name = place });
                _host.Products.Add(new Product { Id = Guid.NewGuid(), Name = "dish " + place, Price = 100, CookingPlace = place });
            }
            // Set before the order is opened, so the order and the plugin created later work
            // against this test's host.
            FrontHostState.Current = _host;
            _order = _host.OpenOrder();
            foreach (var product in _host.Products)
                _host.AddProduct(_order, product, 1);
            // After sending, every item starts out Sent, which the other tests use as the
            // unchanged state.
            _host.SendToKitchen(_order);
            // Ru makes the listener read the key codes below with the Russian layout.
            Settings["KeyboardLayoutLanguage"] = "Ru";
            // The scan test expects this value to end up as Served.
            Settings["KitchenOrderItemProcessingStatus"] = 6;
        }

        public void Dispose() => _plugin?.Dispose();

        private KitchenOrderItemProcessingStatus StatusAt(string place) =>
            _host.KitchenOrders.Single().ItemList.Single(i => i.Section.Name == place).ProcessingStatus;

        [Fact]
        public void ScanSetsTheCookingPlaceAndItsUnitedGroupToTheConfiguredStatus()
        {
            // Created after the settings are written, so it reads the values this test set.
            _plugin = new QrOrderPrinterPlugin();

            // "<number>___Кухня" pressed as Russian-layout key codes: Shift+- three times, Shift+R, E, [, Y, Z, Enter
            foreach (var key in _order.Number + "\x10\xBD\xBD\xBD\x52")
                KeyboardListener.KeyDown(key);
            // Shift is released here so the rest of the place name is typed without it.
            KeyboardListener.KeyUp(0x10);
            foreach (var key in "\x45\xDB\x59\x5A\x0D")
                KeyboardListener.KeyDown(key);

            // Кухня and Бар share a united group, so scanning Кухня also sets Бар. Кальян and
            // Пицца stay Sent.
            Assert.Equal(KitchenOrderItemProcessingStatus.Served, StatusAt("Кухня"));
            Assert.Equal(KitchenOrderItemProcessingStatus.Served, StatusAt("Бар"));
            Assert.Equal(KitchenOrderItemProcessingStatus.Sent, StatusAt("Кальян"));
            Assert.Equal(KitchenOrderItemProcessingStatus.Sent, StatusAt("Пицца"));
            Assert.Contains(_host.Printed, l => l.StartsWith("[NOTIFICATION QrOrderPrinter]") && l.Contains("Кухня, Бар"));
        }

        [Fact]
        public void InvalidStatusSettingFallsBackToSent()
        {
            // Out of range, so the plugin falls back to Sent.
            Settings["KitchenOrderItemProcessingStatus"] = 99;
            // Items are reset to Idle so that a move to Sent can be seen.
            _host.KitchenOrders.Single().ItemList.ForEach(i => i.ProcessingStatus = KitchenOrderItemProcessingStatus.Idle);
            _plugin = new QrOrderPrinterPlugin();

            Scanner.Type(_order.Number + "___Пицца");

            Assert.Equal(KitchenOrderItemProcessingStatus.Sent, StatusAt("Пицца"));
            // Only the scanned place changes.
            Assert.Equal(KitchenOrderItemProcessingStatus.Idle, StatusAt("Кухня"));
        }

        /// <summary>
        /// An order number that does not exist, and a code with no number before the separator.
        /// </summary>
        [Theory]
        [InlineData("999___Кухня")]
        [InlineData("___Кухня")]
        public void UnknownOrderOrBadQrChangesNothing(string qr)
        {
            _plugin = new QrOrderPrinterPlugin();

            Scanner.Type(qr);

            Assert.All(_host.KitchenOrders.Single().ItemList, i => Assert.Equal(KitchenOrderItemProcessingStatus.Sent, i.ProcessingStatus));
            // Other notifications may still be printed; only the per-order one must be missing.
            Assert.DoesNotContain(_host.Printed, l => l.StartsWith("[NOTIFICATION QrOrderPrinter] Заказ"));
        }
    }
}
