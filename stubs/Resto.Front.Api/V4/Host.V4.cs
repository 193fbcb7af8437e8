// Stand-in for the cash-desk host (not the real program): version 4 of the plugin API mapped onto the one in-memory
// host. A V4 payment system is kept as the host's payment processor (FrontHostState.PaymentProcessors), so paying
// and returning go the same way for every API version (Host/Payments.010.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Organization;
using V4 = Resto.Front.Api.V4;
using V4Orders = Resto.Front.Api.V4.Data.Orders;
using V4Payments = Resto.Front.Api.V4.Data.Payments;
using V4Screens = Resto.Front.Api.V4.Data.Screens;
using V4Security = Resto.Front.Api.V4.Data.Security;
using V4View = Resto.Front.Api.V4.Data.View;
using V4UI = Resto.Front.Api.V4.UI;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        private HostNotificationsV4 _notificationsV4;
        [JsonIgnore] public HostNotificationsV4 NotificationsV4 => _notificationsV4 ?? (_notificationsV4 = new HostNotificationsV4(this));

        /// <summary>The host terminal's receipt printer as V4 sees it (null when the terminal has none).</summary>
        internal V4.IReceiptPrinter ReceiptPrinterV4 => (V4.IReceiptPrinter)Operations.TryGetReceiptChequePrinter(false);
    }

    public partial class HostNotificationsV4 : V4.INotificationService
    {
        private readonly FrontHostState _host;
        public HostNotificationsV4(FrontHostState host) { _host = host; }

        public IObservable<V4Orders.IOrder> OrderChanged => _host.Notifications.OrderChanged.Select(e => e.Entity).OfType<V4Orders.IOrder>();
        public IObservable<V4Screens.IScreen> ScreenChanged => _host.Notifications.ScreenChanged.OfType<V4Screens.IScreen>();
        public IObservable<(V4.IReceiptPrinter printer, V4UI.IProgressBar progressBar)> CafeSessionClosing =>
            _host.Notifications.CafeSessionClosing.Select(_ => (_host.ReceiptPrinterV4, (V4UI.IProgressBar)new ProgressBarV4(_host)));
    }

    public partial class HostOperations : V4.IOperationService, V4.IIntegrationService
    {
        V4Orders.IOrder V4.IOperationService.GetOrderById(Guid orderId) => (Order)GetOrderById(orderId);

        IReadOnlyList<V4Orders.IOrder> V4.IOperationService.GetOrders() => _host.Orders.Cast<V4Orders.IOrder>().ToList();

        V4Security.ICredentials V4.IOperationService.AuthenticateByPin(string pin) => (User)AuthenticateByPin(pin);

        IDisposable V4.IOperationService.RegisterPaymentSystem(V4.IExternalPaymentProcessor paymentProcessor) =>
            RegisterPaymentSystem(new ExternalPaymentProcessorV4(_host, paymentProcessor));

        /// <summary>A press runs as the cashier's action: while it waits, scans reach the scanner and lines answer its popups.</summary>
        IDisposable V4.IIntegrationService.AddButton(V4UI.Button button) =>
            AddButton(button.Caption, _ => _host.Interactive(() => button.Callback(ViewManager, _host.ReceiptPrinterV4, new ProgressBarV4(_host))));
    }

    public partial class HostViewManager : V4UI.IViewManager
    {
        int V4UI.IViewManager.ShowChooserPopup(string title, IReadOnlyList<string> items, int timeoutSeconds, V4UI.ButtonWidth buttonWidth) =>
            ShowChooserPopup(title, items);

        T V4UI.IViewManager.ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> textGetter, T selectedItem)
        {
            var index = ShowChooserPopup(title, items.Select(i => textGetter(i).Replace('\n', ' ') + (Equals(i, selectedItem) ? " (selected)" : "")).ToList());
            return index < 0 ? default : items[index];
        }

        V4View.IInputResult V4UI.IViewManager.ShowExtendedNumericInputPopup(string title, string subtitle, V4View.ExtendedInputSettings settings)
        {
            var answer = _host.Ask($"{title} {subtitle} [{(settings.EnablePhone ? "phone " + settings.TabTitlePhone + ": +7" : "digits")}] (empty to cancel)".Replace('\n', ' '));
            if (string.IsNullOrEmpty(answer) || !answer.All(char.IsDigit))
                return null;
            return settings.EnablePhone ? new InputResultV4 { PhoneNumber = "+7" + answer } : new InputResultV4 { NumericString = answer };
        }

        V4View.IInputResult V4UI.IViewManager.ShowInputPopup(string title, V4View.InputTypes inputType)
        {
            var answer = _host.Ask($"{title} [{inputType}] (empty to cancel)".Replace('\n', ' '));
            var styles = inputType == V4View.InputTypes.Whole ? NumberStyles.Integer : NumberStyles.Number;
            return decimal.TryParse(answer, styles, CultureInfo.InvariantCulture, out var number) ? new InputResultV4 { Number = number } : null;
        }
    }

    public class InputResultV4 : V4View.IPhoneInputResult, V4View.INumericStringInputResult, V4View.INumberInputResult
    {
        public string PhoneNumber { get; set; }
        public string NumericString { get; set; }
        public decimal Number { get; set; }
    }

    /// <summary>The progress bar the host shows during a plugin's action: its messages are printed.</summary>
    public class ProgressBarV4 : V4UI.IProgressBar
    {
        private readonly FrontHostState _host;
        public ProgressBarV4(FrontHostState host) { _host = host; }
        public void ChangeMessage(string message) => _host.Print("[PROGRESS] " + message);
    }

    public partial class Order : V4Orders.IOrder
    {
        [JsonIgnore] V4Orders.OrderStatus V4Orders.IOrder.Status => (V4Orders.OrderStatus)Enum.Parse(typeof(V4Orders.OrderStatus), Status.ToString());
    }

    public partial class PaymentItem : V4Payments.IPaymentItem { }

    public partial class User : V4Security.IUser, V4Security.ICredentials { }

    public partial class ReceiptPrinter : V4.IReceiptPrinter { }

    /// <summary>A screen of the cash desk (FrontHost's `screen` command shows one).</summary>
    public class OrderScreenV4 : Data.Screens.IOrderEditScreen, V4Screens.IOrderEditScreen
    {
        public OrderScreenV4(Order order) { Order = order; }
        public Order Order { get; }
        Data.Orders.IOrder Data.Screens.IOrderEditScreen.Order => Order;
        V4Orders.IOrder V4Screens.IScreenWithOrder.Order => Order;
    }

    public class OrderPayScreenV4 : Data.Screens.IOrderPayScreen, V4Screens.IOrderPayScreen
    {
        public OrderPayScreenV4(Order order) { Order = order; }
        public Order Order { get; }
        Data.Orders.IOrder Data.Screens.IOrderPayScreen.Order => Order;
        V4Orders.IOrder V4Screens.IScreenWithOrder.Order => Order;
    }

    public class OtherScreenV4 : Data.Screens.IScreen, V4Screens.IScreen { }

    /// <summary>A V4 payment system as the host's payment processor: the calls the host makes, in V4's form.</summary>
    public class ExternalPaymentProcessorV4 : IPaymentProcessor
    {
        private readonly FrontHostState _host;
        private readonly V4.IExternalPaymentProcessor _processor;

        public ExternalPaymentProcessorV4(FrontHostState host, V4.IExternalPaymentProcessor processor)
        {
            _host = host;
            _processor = processor;
        }

        public string PaymentSystemKey => _processor.PaymentSystemKey;
        public string PaymentSystemName => _processor.PaymentSystemName;

        private V4UI.IProgressBar Bar => new ProgressBarV4(_host);

        public void CollectData(Guid orderId, Guid paymentTypeId, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.CollectData(orderId, paymentTypeId, (User)cashier, (V4.IReceiptPrinter)printer, (V4UI.IViewManager)viewManager, null, Bar);

        public void OnPaymentAdded(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.OnPaymentAdded((Order)order, (PaymentItem)paymentItem, (User)cashier, (V4.IOperationService)operationService, (V4.IReceiptPrinter)printer, (V4UI.IViewManager)viewManager, null, Bar);

        public void Pay(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.Pay(sum, order?.Id, paymentItem.Type.Id, transactionId, (User)cashier, (V4.IReceiptPrinter)printer, (V4UI.IViewManager)viewManager, null, Bar);

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.ReturnPayment(sum, orderId, paymentTypeId, transactionId, (User)cashier, (V4.IReceiptPrinter)printer, (V4UI.IViewManager)viewManager, null, Bar);

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.EmergencyCancelPayment(sum, orderId, paymentTypeId, transactionId, (User)cashier, (V4.IReceiptPrinter)printer, (V4UI.IViewManager)viewManager, null, Bar);

        // V4 has no silent payments, preliminary payments or returns without an order.
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;
        public void OnPaymentDeleting(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) { }
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public bool OnPreliminaryPaymentEditing(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) => false;
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager) => throw new NotSupportedException();
        public void PaySilently(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
    }
}
