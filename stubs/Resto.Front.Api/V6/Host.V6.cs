// Stand-in for the cash-desk host (not the real program): the V6 API (V6/Api.V6.cs) over the one in-memory host.
// The host's entities implement the V6 interfaces too; V6 calls map onto the host's unversioned operations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;
using V6 = Resto.Front.Api.V6;
using V6Orders = Resto.Front.Api.V6.Data.Orders;
using V6Payments = Resto.Front.Api.V6.Data.Payments;
using V6Security = Resto.Front.Api.V6.Data.Security;
using V6UI = Resto.Front.Api.V6.UI;
using V6View = Resto.Front.Api.V6.Data.View;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        [JsonIgnore] public HostNotificationsV6 NotificationsV6 => _notificationsV6 ?? (_notificationsV6 = new HostNotificationsV6(this));
        private HostNotificationsV6 _notificationsV6;

        /// <summary>The host terminal's receipt printer as V6 sees it (null when the terminal has none).</summary>
        internal V6.IReceiptPrinter ReceiptPrinterV6 => (V6.IReceiptPrinter)Operations.TryGetReceiptChequePrinter(false);
    }

    public partial class HostOperations : V6.IOperationService
    {
        V6Orders.IOrder V6.IOperationService.GetOrderById(Guid orderId) => (Order)GetOrderById(orderId);

        V6Orders.IOrder V6.IOperationService.TryGetOrderById(Guid orderId) => (Order)TryGetOrderById(orderId);

        V6Security.ICredentials V6.IOperationService.AuthenticateByPin(string pin) => (User)AuthenticateByPin(pin);

        IReadOnlyList<V6Payments.IPaymentType> V6.IOperationService.GetActivePaymentTypes(V6Payments.IExternalPaymentProcessor paymentProcessor) =>
            GetActivePaymentTypes(paymentProcessor.PaymentSystemKey).Cast<V6Payments.IPaymentType>().ToList();

        /// <summary>Sets the payment's sum and its upper limit (the sum the cashier may not exceed).</summary>
        void V6.IOperationService.ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, V6Payments.IPaymentItem paymentItem,
            V6Orders.IOrder order, V6Security.ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var payment = EditablePayment(entity, (PaymentItem)paymentItem);
            payment.Sum = sum;
            payment.MaxSumLimit = maxSum;
            _host.OrderChanged(entity);
        }

        IDisposable V6.IOperationService.RegisterPaymentSystem(V6Payments.IExternalPaymentProcessor paymentProcessor) =>
            RegisterPaymentSystem(new ExternalPaymentProcessorV6(_host, paymentProcessor));

        IReadOnlyList<V6.Data.Brd.IClient> V6.IOperationService.SearchClients(string value, V6.Data.Search.SearchType searchType, V6.Data.Search.ClientFields fields) =>
            fields.HasFlag(V6.Data.Search.ClientFields.CardTrack)
                ? SearchClients(value, null, Data.Search.SearchType.Equals, Data.Search.ClientFields.CardNumber).Cast<V6.Data.Brd.IClient>().ToList()
                : new List<V6.Data.Brd.IClient>();
    }

    public partial class HostViewManager : V6UI.IViewManager
    {
        V6UI.IInputDialogResult V6UI.IViewManager.ShowExtendedInputDialog(string title, string hint, V6UI.ExtendedInputDialogSettings settings) =>
            ToV6(ShowExtendedInputDialog(title, hint, new UI.ExtendedInputDialogSettings { EnableCardSlider = settings?.EnableCardSlider == true }));

        V6UI.IInputDialogResult V6UI.IViewManager.ShowInputDialog(string title, V6View.InputDialogTypes types) =>
            ToV6(ShowInputDialog(title, (Data.View.InputDialogTypes)(int)types));

        /// <summary>A card track, or a whole number; other answers count as cancelled.</summary>
        private static V6UI.IInputDialogResult ToV6(UI.IInputDialogResult result)
        {
            switch (result)
            {
                case Data.View.CardInputDialogResult card:
                    return new V6View.CardInputDialogResult(card.FullCardTrack, card.Track2);
                case UI.NumberInputDialogResult number when number.Number == decimal.Truncate(number.Number) && number.Number >= 0 && number.Number <= int.MaxValue:
                    return new V6UI.NumberInputDialogResult((int)number.Number);
                default:
                    return null;
            }
        }
    }

    /// <summary>The progress bar the host shows while a payment system works: its messages are printed.</summary>
    public class HostProgressBarV6 : V6UI.IProgressBar
    {
        private readonly FrontHostState _host;
        public HostProgressBarV6(FrontHostState host) { _host = host; }
        public void ChangeMessage(string message) => _host.Print("[PROGRESS] " + message);
    }

    public partial class HostNotificationsV6 : V6.INotificationService
    {
        private readonly FrontHostState _host;
        public HostNotificationsV6(FrontHostState host) { _host = host; }

        public IObservable<V6.Data.Common.EntityChangedEventArgs<V6Orders.IOrder>> OrderChanged =>
            _host.Notifications.OrderChanged.Select(e => new V6.Data.Common.EntityChangedEventArgs<V6Orders.IOrder>(
                (V6.Data.Common.EntityEventType)(int)e.EventType, (Order)e.Entity));

        public IDisposable SubscribeOnCafeSessionClosing(Action<V6.IReceiptPrinter, V6UI.IProgressBar> handler) =>
            _host.Notifications.CafeSessionClosing.Subscribe(_ => handler(_host.ReceiptPrinterV6, new HostProgressBarV6(_host)));
    }

    public partial class Order : V6Orders.IOrder
    {
        public Guid? CashierId { get; set; }
        public int? FiscalChequeNumber { get; set; }

        [JsonIgnore] V6Orders.OrderStatus V6Orders.IOrder.Status => (V6Orders.OrderStatus)(int)Status;
        [JsonIgnore] IReadOnlyList<V6Orders.IOrderRootItem> V6Orders.IOrder.Items => ItemList.Where(i => !i.Deleted).ToList();
        [JsonIgnore] IReadOnlyList<V6Payments.IPaymentItem> V6Orders.IOrder.Payments => PaymentList;
        [JsonIgnore] public decimal FullSum => ItemList.Where(i => !i.Deleted).Sum(i => i.Price * i.Amount);
        /// <summary>The cashier who closed the order, else the first user.</summary>
        [JsonIgnore] public V6Security.IUser Cashier => FrontHostState.Current.Users.FirstOrDefault(u => u.Id == CashierId) ?? FrontHostState.Current.Users.First();
    }

    public partial class OrderProductItem : V6Orders.IOrderProductItem
    {
        [JsonIgnore] public decimal Cost => Price * Amount;
        [JsonIgnore] IReadOnlyList<V6Orders.IOrderModifierItem> V6Orders.IOrderProductItem.AssignedModifiers => ModifierList;
    }

    public partial class OrderModifierItem : V6Orders.IOrderModifierItem
    {
        [JsonIgnore] public decimal Cost => ProductEntity.Price * Amount;
    }

    public partial class PaymentType : V6Payments.IPaymentType
    {
        [JsonIgnore] V6Payments.PaymentTypeKind V6Payments.IPaymentType.Kind => (V6Payments.PaymentTypeKind)(int)Kind;
    }

    public partial class PaymentItem : V6Payments.IPaymentItem
    {
        /// <summary>The upper limit a payment system set; without one the sum itself.</summary>
        public decimal? MaxSumLimit { get; set; }
        [JsonIgnore] public decimal MaxSum => MaxSumLimit ?? Sum;
        [JsonIgnore] V6Payments.IPaymentType V6Payments.IPaymentItem.Type => PaymentType;
    }

    public partial class User : V6Security.IUser, V6Security.ICredentials { }

    public partial class Client : V6.Data.Brd.IClient { }

    public partial class ReceiptPrinter : V6.IReceiptPrinter { }

    /// <summary>A V6 payment system as the host's payment processor (Host/Payments.010.cs pays and returns through it).</summary>
    public class ExternalPaymentProcessorV6 : IPaymentProcessor
    {
        private readonly FrontHostState _host;
        private readonly V6Payments.IExternalPaymentProcessor _processor;

        public ExternalPaymentProcessorV6(FrontHostState host, V6Payments.IExternalPaymentProcessor processor)
        {
            _host = host;
            _processor = processor;
        }

        public string PaymentSystemKey => _processor.PaymentSystemKey;
        public string PaymentSystemName => _processor.PaymentSystemName;

        private V6UI.IProgressBar Bar => new HostProgressBarV6(_host);

        public void CollectData(Guid orderId, Guid paymentTypeId, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.CollectData(orderId, paymentTypeId, (User)cashier, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public void OnPaymentAdded(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.OnPaymentAdded((Order)order, (PaymentItem)paymentItem, (User)cashier, (V6.IOperationService)operationService, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public void Pay(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.Pay(sum, order?.Id, paymentItem.Type.Id, transactionId, null, (User)cashier, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.ReturnPayment(sum, orderId, paymentTypeId, transactionId, null, (User)cashier, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.EmergencyCancelPayment(sum, orderId, paymentTypeId, transactionId, null, (User)cashier, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public bool OnPreliminaryPaymentEditing(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.OnPreliminaryPaymentEditing((Order)order, (PaymentItem)paymentItem, (User)cashier, (V6.IOperationService)operationService, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, null, Bar);

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager) =>
            _processor.ReturnPaymentWithoutOrder(sum, paymentTypeId, null, (User)cashier, (V6.IReceiptPrinter)printer, (V6UI.IViewManager)viewManager, Bar);

        // V6 has no silent payments and no call before a payment is deleted.
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;
        public void OnPaymentDeleting(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) { }
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public void PaySilently(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
    }
}
