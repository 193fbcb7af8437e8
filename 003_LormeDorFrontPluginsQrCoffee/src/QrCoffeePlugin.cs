/*
 * Serves as the front plugin entry point. It prints QR slips for order packets and wires up the
 * PLU lookup service. The constructor's order matters. Global exception handlers are registered
 * first, then the JSON config service is created, which PluService's static fields read. Next come
 * the Sentry client and order cache, then the PLU service and buttons when a PLU source is
 * enabled, then the printing subscription unless OnlyExternal is set, and last the external
 * operations. PrintQr turns each packet from OrderPacketGenerator into an XML slip. It uses
 * OrderCache so that each order is printed once, and the subscriptions list collects every
 * disposable that Dispose releases.
 */
using Get.Component.JsonConfig;
using Get.Component.JsonConfig.Abstractions;
using LormeDor.Front.Plugins.QrCoffee.Cache;
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using LormeDor.Front.Plugins.QrCoffee.CRC;
using LormeDor.Front.Plugins.QrCoffee.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Print;
using SharpRaven;
using SharpRaven.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LormeDor.Front.Plugins.QrCoffee
{
    [PluginLicenseModuleId(19011701)]
    public class QrCoffeePlugin : IFrontPlugin
    {
        private readonly OrderCache _cache;
        private readonly RavenClient _raven;
        private readonly Crc _crc = new Crc(new Parameters("Crc16-CMS", 16, 0x8005, 0xFFFF, false, false, 0, 0xAEE7));
        /// <summary>
        /// Matches a tag consisting of exactly "PLU=" followed by four digits; it is passed to
        /// PluService, which uses it to pick codes out of external menu item tags.
        /// </summary>
        private readonly Regex _productRegex = new Regex("^PLU=[0-9]{4}$");
        public OrderPacketGenerator _orderPacketGenerator = new OrderPacketGenerator();
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public QrCoffeePlugin()
        {
            PluginContext.Log.Info("Initializing QrCoffee");
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // Settings live in PluginSettings.json in the front's configs directory; the migration
            // call then copies values from the older .NET config when present.
            PluginConfigService = new JsonConfigService<PluginSettings>(
                Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "PluginSettings.json"),
                new ConfigLogWrapper(PluginContext.Log)
            );

            // Autoconvert settings from old config
            PluginConfigService.TryMigrateSettingsFromDotNetConfig<PluginSettings>(Assembly.GetExecutingAssembly());

            GetProductSizes();
            _raven = new RavenClient("http://SENTRY_KEY_PLACEHOLDER@sentry.example/24");
            _cache = OrderCache.Instance;
            _subscriptions.Add(_cache);

            // PluService and ButtonOperations are created only when a PLU source is enabled, and
            // both go into _subscriptions so Dispose releases them.
            if (PluginConfigService.Get(s => s.UseWebMenu) ||
                PluginConfigService.Get(s => s.UseUrlForPluMapping))
            {
                _subscriptions.Add(new PluService(_productRegex));
                _subscriptions.Add(new ButtonOperations());
            }

            // With OnlyExternal set, no printing subscription is made, and QR output relies on the
            // external operations registered below.
            if (!PluginConfigService.Get(s => s.OnlyExternal))
            {
                AddCashChequtPrintingSubscribe();
            }

            var externalOperationsProvider = new ExternalOperationsProvider();
            externalOperationsProvider.RegisterExternalOperations();
        }

        private static void GetProductSizes()
        {
            var productSizes = PluginContext.Operations.GetProductSizes();
            var sizes = string.Join(", ", productSizes.Select(s => $"{s.Name} [{s.MenuIndex}]"));

            PluginContext.Log.Info("Available product sizes " + sizes);
        }

        public static IConfigService<PluginSettings> PluginConfigService { get; private set; }

        private void AddCashChequtPrintingSubscribe()
        {
            try
            {
                // Selects one trigger. With PrintQrOnOrderClosing set, every OrderChanged event
                // whose order is Closed leads to printing, and because such events can repeat for
                // the same order, PrintQr relies on the cache. Otherwise printing runs inside the
                // cash cheque printing handler.
                if (PluginConfigService.Get(s => s.PrintQrOnOrderClosing))
                {
                    _subscriptions.Add(
                        PluginContext.Notifications.OrderChanged
                        .Select(i => i.Entity)
                        .Where(x => x.Status == OrderStatus.Closed)
                        .Subscribe(PrintQr)
                    );
                }
                else
                {
                    _subscriptions.Add(PluginContext.Notifications.CashChequePrinting.Subscribe(CashChequePrintingPrintQr));
                }
            }
            catch (Resto.Front.Api.Exceptions.LicenseRestrictionException e)
            {
                PluginContext.Log.Error(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
        }

        private void PrintQr(IOrder order)
        {
            var orderId = order.Id;
            try
            {
                var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
                // The cache check makes repeated notifications for one order print its slips only
                // once.
                if (_cache.Contains(orderId))
                {
                    return;
                }

                // With no receipt printer, the order is marked as done at once and a warning is
                // logged.
                if (printer == null)
                {
                    _cache.Add(orderId);
                    PluginContext.Log.Warn("НЕ УДАЛОСЬ ПОЛУЧИТЬ ПРИНТЕР КВИТАНЦИЙ");
                }

                // Packets with a null or empty Code are dropped, so they produce no slip.
                var qrinfo = _orderPacketGenerator.GeneratePacketsForOrder(orderId).Where(i => !string.IsNullOrEmpty(i.Code));
                foreach (var p in qrinfo)
                {
                    PluginContext.Log.Info("Header " + PluginConfigService.Get(s => s.Header));
                    PluginContext.Log.Info("Product Name " + p.Name);

                    // The same "np" element is added several times; LINQ to XML copies an element
                    // that already has a parent, so each blank line appears in the slip.
                    var document = new XElement("doc");
                    var empty = new XElement("np");
                    var textTop = new XElement("center", PluginConfigService.Get(s => s.Header) ?? "");

                    var code = new XElement("qrcode", new XAttribute("size", "medium"), p.Code ?? "");
                    var qrcode = new XElement("center", code);

                    var productName = new XElement("center", p.Name ?? "");

                    document.Add(textTop);
                    document.Add(empty);
                    document.Add(qrcode);
                    document.Add(empty);
                    document.Add(productName);
                    // Size, amount, shop and print time are added only when the order has no type
                    // or is a courier delivery; other orders get just the header, QR code and
                    // product name.
                    if (order.OrderType == null || order.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                    {
                        document.Add(empty);

                        if (p.Size != null)
                        {
                            document.Add(new XElement("center", "Размер " + p.Size));
                            document.Add(empty);
                        }

                        document.Add(new XElement("center", "Количество: " + p.Amount));

                        document.Add(empty);
                        document.Add(new XElement("center", "Точка " + p.ShopName));

                        document.Add(empty);
                        document.Add(new XElement("center", p.PrintDateTime ?? ""));
                    }

                    PluginContext.Log.Info("Qr packet");
                    PluginContext.Log.Info(p.Code ?? "");

                    PluginContext.Log.Info("Printing Qr packet");
                    PluginContext.Log.Info(document.ToString());

                    PluginContext.Operations.Print(printer, document, false);
                }


                // The order is cached only after all its slips were sent, so an exception earlier
                // leaves it uncached and a later Closed notification can try again.
                _cache.Add(orderId);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got ex in observer", e);
            }
        }

        /// <summary>
        /// Prints the slips as a side effect of cheque printing and returns a new, empty
        /// CashCheque; an order that cannot be found is skipped.
        /// </summary>
        private CashCheque CashChequePrintingPrintQr(Guid orderId)
        {
            var order = PluginContext.Operations.TryGetOrderById(orderId);

            // TryGetOrderById may return null; such a cheque gets no QR slips.
            if (order != null)
            {
                PrintQr(order);
            }

            return new CashCheque();
        }

        private string GenerateProductAmountForPacket(decimal number)
        {
            var numberString = ((int)Math.Floor(number)).ToString();
            if (numberString.Length <= 2)
            {
                var result = string.Empty;

                for (var i = 2 - numberString.Length; i > 0; i--)
                {
                    result += "0";
                }

                result += numberString;
                return result;
            }
            return numberString.Substring(numberString.Length - 2, 2);
        }

        /// <summary>
        /// Both global handlers log the exception, attach company and terminal group details to its
        /// Data, and send it to Sentry through _raven.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            _raven.Capture(new SentryEvent(e.Exception));
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            _raven.Capture(new SentryEvent((Exception)e.ExceptionObject));
        }

        /// <summary>
        /// Releases the cache, PLU service, button operations and notification subscriptions in the
        /// order they were added.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
        }
    }
}
