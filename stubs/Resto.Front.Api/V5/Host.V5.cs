// Stand-in for the cash-desk host (not the real program): version 5 of the plugin API (V5/Api.V5.cs) mapped onto the
// one in-memory host. The host's entities implement the V5 interfaces too; a V5 payment system is kept as the host's
// payment processor (FrontHostState.PaymentProcessors), so paying and returning go the same way for every version.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors.Stubs;
using V5 = Resto.Front.Api.V5;
using V5Assortment = Resto.Front.Api.V5.Data.Assortment;
using V5Orders = Resto.Front.Api.V5.Data.Orders;
using V5Organization = Resto.Front.Api.V5.Data.Organization;
using V5Payments = Resto.Front.Api.V5.Data.Payments;
using V5Screens = Resto.Front.Api.V5.Data.Screens;
using V5Security = Resto.Front.Api.V5.Data.Security;
using V5View = Resto.Front.Api.V5.Data.View;
using V5Stubs = Resto.Front.Api.V5.Editors.Stubs;
using V5UI = Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        private HostNotificationsV5 _notificationsV5;
        [JsonIgnore] public HostNotificationsV5 NotificationsV5 => _notificationsV5 ?? (_notificationsV5 = new HostNotificationsV5(this));

        /// <summary>The host terminal's receipt printer as V5 sees it (null when the terminal has none).</summary>
        internal V5.IReceiptPrinter ReceiptPrinterV5 => (V5.IReceiptPrinter)Operations.TryGetReceiptChequePrinter(false);

        /// <summary>The cashier goes to the payment screen: the plugins are told first, then the screen shows.</summary>
        public void NavigateToPaymentScreen(Order order)
        {
            Notifications.NavigatingToPaymentScreenSubject.OnNext((order, new HostRestaurant(this), Operations, Operations.ViewManager, null));
            Notifications.ScreenChangedSubject.OnNext(new OrderPayScreenV5(order));
        }
    }

    public partial class HostNotificationsV5 : V5.INotificationService
    {
        private readonly FrontHostState _host;
        public HostNotificationsV5(FrontHostState host) { _host = host; }

        public IObservable<V5Orders.IOrder> OrderChanged => _host.Notifications.OrderChanged.Select(e => e.Entity).OfType<V5Orders.IOrder>();

        public IObservable<V5Screens.IScreen> ScreenChanged => _host.Notifications.ScreenChanged.Select(ToV5);

        public IObservable<(V5.IReceiptPrinter printer, V5UI.IProgressBar progressBar)> CafeSessionClosing =>
            _host.Notifications.CafeSessionClosing.Select(_ => (_host.ReceiptPrinterV5, (V5UI.IProgressBar)new ProgressBarV5(_host)));

        public IObservable<(V5Orders.IOrder order, V5Organization.IPointOfSale pointOfSale, V5.IOperationService operationService, V5UI.IViewManager viewManager, V5UI.IProgressBar progressBar)> NavigatingToPaymentScreen =>
            _host.Notifications.NavigatingToPaymentScreen.Select(e => ((V5Orders.IOrder)e.order, e.pos as V5Organization.IPointOfSale,
                (V5.IOperationService)_host.Operations, (V5UI.IViewManager)_host.Operations.ViewManager, (V5UI.IProgressBar)new ProgressBarV5(_host)));

        /// <summary>The screen as V5 sees it: the order's edit or pay screen, or another one.</summary>
        private static V5Screens.IScreen ToV5(Data.Screens.IScreen screen)
        {
            switch (screen)
            {
                case V5Screens.IScreen v5:
                    return v5;
                case Data.Screens.IOrderEditScreen edit:
                    return new OrderEditScreenV5((V5Orders.IOrder)edit.Order);
                case Data.Screens.IOrderPayScreen pay:
                    return new OrderPayScreenV5((V5Orders.IOrder)pay.Order);
                case V4.Data.Screens.IOrderPayScreen pay:
                    return new OrderPayScreenV5((V5Orders.IOrder)pay.Order);
                default:
                    return new OtherScreenV5();
            }
        }
    }

    public class OrderEditScreenV5 : V5Screens.IOrderEditScreen
    {
        public OrderEditScreenV5(V5Orders.IOrder order) { Order = order; }
        public V5Orders.IOrder Order { get; }
    }

    public class OrderPayScreenV5 : V5Screens.IOrderPayScreen, Data.Screens.IOrderPayScreen
    {
        public OrderPayScreenV5(V5Orders.IOrder order) { Order = order; }
        public V5Orders.IOrder Order { get; }
        Data.Orders.IOrder Data.Screens.IOrderPayScreen.Order => Order;
    }

    public class OtherScreenV5 : V5Screens.IScreen { }

    public partial class HostOperations : V5.IOperationService, V5.IIntegrationService
    {
        IDisposable V5.IOperationService.RegisterPaymentSystem(V5Payments.IExternalPaymentProcessor paymentProcessor) =>
            RegisterPaymentSystem(new ExternalPaymentProcessorV5(_host, paymentProcessor));

        IReadOnlyList<V5Payments.IPaymentType> V5.IOperationService.GetActivePaymentTypes(V5Payments.IExternalPaymentProcessor paymentProcessor) =>
            GetActivePaymentTypes(paymentProcessor.PaymentSystemKey).Cast<V5Payments.IPaymentType>().ToList();

        V5Orders.IOrder V5.IOperationService.GetOrderById(Guid orderId) => (Order)GetOrderById(orderId);

        V5Orders.IOrder V5.IOperationService.TryGetOrderById(Guid orderId) => (Order)TryGetOrderById(orderId);

        IReadOnlyList<V5Orders.IOrder> V5.IOperationService.GetOrders() => _host.Orders.Cast<V5Orders.IOrder>().ToList();

        V5Security.ICredentials V5.IOperationService.AuthenticateByPin(string pin) => (User)AuthenticateByPin(pin);

        /// <summary>
        /// Every product is returned, including those whose IsActive (Visible) is false; the real
        /// service returns only active products.
        /// </summary>
        IReadOnlyList<V5Assortment.IProduct> V5.IOperationService.GetActiveProducts() => _host.Products.Cast<V5Assortment.IProduct>().ToList();

        V5Assortment.IProduct V5.IOperationService.TryGetProductById(Guid id) => (Product)TryGetProductById(id);

        private Product ProductOf(IProduct product) =>
            _host.Products.FirstOrDefault(p => p.Id == product?.Id) ?? throw new Exceptions.EntityNotFoundException($"Product {product?.Id} not found");

        IReadOnlyList<V5Assortment.ISimpleModifier> V5.IOperationService.GetSimpleModifiersByProduct(V5Assortment.IProduct product) =>
            ProductOf(product).GetSimpleModifiers(null).Cast<V5Assortment.ISimpleModifier>().ToList();

        IReadOnlyList<V5Assortment.IGroupModifier> V5.IOperationService.GetGroupModifiersByProduct(V5Assortment.IProduct product) =>
            ProductOf(product).GroupModifierList.Cast<V5Assortment.IGroupModifier>().ToList();

        /// <summary>The host has one menu for all halls: every hall has the products on sale here.</summary>
        IReadOnlyList<IRestaurantSection> V5.IOperationService.GetIncludedInMenuSectionsByProduct(V5Assortment.IProduct product) =>
            ProductOf(product).Visible ? _host.Halls.ToList<IRestaurantSection>() : new List<IRestaurantSection>();

        bool V5.IOperationService.IsProductSellingRestricted(V5Assortment.IProduct product) =>
            _host.StopList.TryGetValue(ProductOf(product).Id, out var left) && left <= 0;

        void V5.IOperationService.DeleteOrderItem(V5Orders.IOrder order, V5Orders.IOrderRootItem item, V5Security.ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            (entity.ItemList.FirstOrDefault(i => i.Id == item?.Id) ?? throw new Exceptions.EntityNotFoundException($"Item {item?.Id} not found")).Deleted = true;
            _host.OrderChanged(entity);
        }

        void V5.IOperationService.DeletePaymentItem(V5Payments.IPaymentItem paymentItem, V5Orders.IOrder order, V5Security.ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            entity.PaymentList.Remove(EditablePayment(entity, paymentItem));
            _host.OrderChanged(entity);
        }

        void V5.IOperationService.ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, V5Payments.IPaymentItem paymentItem,
            V5Orders.IOrder order, V5Security.ICredentials credentials) =>
            ((V6.IOperationService)this).ChangePaymentItemSum(sum, minSum, maxSum, (PaymentItem)paymentItem, (Order)order, credentials as User);

        V5.Editors.IEditSession V5.IOperationService.CreateEditSession() => new EditSession(_host);

        void V5.IOperationService.SubmitChanges(V5Security.ICredentials credentials, V5.Editors.IEditSession editSession) =>
            SubmitChanges(editSession, credentials);

        /// <summary>A press runs as the cashier's action: while it waits, scans reach the scanner and lines answer its popups.</summary>
        IDisposable V5.IIntegrationService.AddButton(V5UI.Button button) =>
            AddButton(button.Caption, _ => _host.Interactive(() => button.Callback(ViewManager, _host.ReceiptPrinterV5, new ProgressBarV5(_host))));
    }

    public partial class EditSession : V5.Editors.IEditSession
    {
        V5Stubs.INewOrderProductItemStub V5.Editors.IEditSession.AddOrderProductItem(decimal amount, V5Assortment.IProduct product, V5Orders.IOrder order,
            IOrderGuestItem guest, IProductSize size, V5Orders.OrderItemCourse course, decimal? price)
        {
            var item = (OrderProductItem)AddOrderProductItem(amount, product, order, guest, size, (OrderItemCourse)(int)course);
            if (price.HasValue)
                item.Price = price.Value;
            return item;
        }

        /// <summary>The modifier costs its product's price (the host keeps no other price for modifiers).</summary>
        void V5.Editors.IEditSession.AddOrderModifierItem(int amount, V5Assortment.IProduct modifier, IProductGroup productGroup, V5Orders.IOrder order,
            V5Stubs.INewOrderProductItemStub productItem, decimal? price) =>
            AddOrderModifierItem(amount, modifier, productGroup, order, (IOrderProductItemStub)productItem);
    }

    public partial class HostViewManager : V5UI.IViewManager
    {
        /// <summary>
        /// This stub ignores selectedIndex and buttonWidth, which the real view manager uses when
        /// it shows the chooser.
        /// </summary>
        int V5UI.IViewManager.ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, V5UI.ButtonWidth buttonWidth) =>
            ShowChooserPopup(title, items);

        V5View.IInputResult V5UI.IViewManager.ShowInputPopup(string title, V5View.InputTypes inputType)
        {
            // The question goes to the host's prompt instead of a popup. An answer that is not an
            // integer, or a negative one for NaturalNumberInput, gives null, as cancelling does.
            var answer = _host.Ask($"{title} [{inputType}] (empty to cancel)".Replace('\n', ' '));
            return int.TryParse(answer, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                   && (number >= 0 || inputType != V5View.InputTypes.NaturalNumberInput) ? new NumberInputResultV5(number) : null;
        }

        V5View.IInputResult V5UI.IViewManager.ShowExtendedNumericInputPopup(string title, string subtitle, V5UI.ExtendedInputSettings settings)
        {
            var result = ShowExtendedInputDialog(title, subtitle, new UI.ExtendedInputDialogSettings
            {
                EnablePhone = settings.EnablePhone, TabTitlePhone = settings.TabTitlePhone, EnableCardSlider = settings.EnableCardSlider
            });
            switch (result)
            {
                case Data.View.PhoneInputDialogResult phone when settings.EnablePhone:
                    return new PhoneInputResultV5(phone.PhoneNumber);
                case Data.View.CardInputDialogResult card when settings.EnableCardSlider:
                    return new CardInputResultV5(card.FullCardTrack, card.Track2);
                default:
                    return null;
            }
        }
    }

    public class NumberInputResultV5 : V5View.INumberInputResult
    {
        public NumberInputResultV5(int number) { Number = number; }
        public int Number { get; }
    }

    public class PhoneInputResultV5 : V5View.IPhoneInputResult
    {
        public PhoneInputResultV5(string phoneNumber) { PhoneNumber = phoneNumber; }
        public string PhoneNumber { get; }
    }

    public class CardInputResultV5 : V5View.ICardInputResult
    {
        public CardInputResultV5(string fullCardTrack, string track2) { FullCardTrack = fullCardTrack; Track2 = track2; }
        public string FullCardTrack { get; }
        public string Track2 { get; }
    }

    /// <summary>The progress bar the host shows during a plugin's action: its messages are printed.</summary>
    public class ProgressBarV5 : V5UI.IProgressBar
    {
        private readonly FrontHostState _host;
        public ProgressBarV5(FrontHostState host) { _host = host; }
        public void ChangeMessage(string message) => _host.Print("[PROGRESS] " + message);
    }

    public partial class Order : V5Orders.IOrder
    {
        [JsonIgnore] V5Orders.OrderStatus V5Orders.IOrder.Status => (V5Orders.OrderStatus)(int)Status;
        [JsonIgnore] IReadOnlyList<V5Orders.IOrderRootItem> V5Orders.IOrder.Items => ItemList.Where(i => !i.Deleted).ToList();
        [JsonIgnore] IReadOnlyList<V5Payments.IPaymentItem> V5Orders.IOrder.Payments => PaymentList;
    }

    public partial class OrderProductItem : V5Orders.IOrderProductItem, V5Stubs.INewOrderProductItemStub
    {
        [JsonIgnore] V5Assortment.IProduct V5Orders.IOrderProductItem.Product => ProductEntity;
        [JsonIgnore] IReadOnlyList<V5Orders.IOrderModifierItem> V5Orders.IOrderProductItem.AssignedModifiers => ModifierList.Where(m => !m.Deleted).ToList();
    }

    public partial class OrderModifierItem : V5Orders.IOrderModifierItem
    {
        [JsonIgnore] V5Assortment.IProduct V5Orders.IOrderModifierItem.Product => ProductEntity;
    }

    public partial class Product : V5Assortment.IProduct, V5Assortment.ISimpleModifier, V5Assortment.IChildModifier
    {
        [JsonIgnore] V5Assortment.ProductType V5Assortment.IProduct.Type => (V5Assortment.ProductType)(int)Type;
        [JsonIgnore] bool V5Assortment.IProduct.IsActive => Visible;
        [JsonIgnore] V5Assortment.IProduct V5Assortment.ISimpleModifier.Product => this;
        [JsonIgnore] V5Assortment.IProduct V5Assortment.IChildModifier.Product => this;
    }

    public partial class GroupModifier : V5Assortment.IGroupModifier
    {
        [JsonIgnore] IReadOnlyList<V5Assortment.IChildModifier> V5Assortment.IGroupModifier.Items => Items.Cast<V5Assortment.IChildModifier>().ToList();
    }

    public partial class PaymentType : V5Payments.IPaymentType
    {
        [JsonIgnore] public bool IsCash => Kind == Data.Payments.PaymentTypeKind.Cash;
    }

    public partial class PaymentItem : V5Payments.IPaymentItem
    {
        [JsonIgnore] V5Payments.IPaymentType V5Payments.IPaymentItem.Type => PaymentType;
    }

    public partial class User : V5Security.IUser, V5Security.ICredentials { }

    public partial class ReceiptPrinter : V5.IReceiptPrinter { }

    public partial class HostRestaurant : V5Organization.IPointOfSale { }

    /// <summary>A V5 payment system as the host's payment processor (Host/Payments.010.cs pays and returns through it).</summary>
    public class ExternalPaymentProcessorV5 : IPaymentProcessor
    {
        private readonly FrontHostState _host;
        private readonly V5Payments.IExternalPaymentProcessor _processor;

        public ExternalPaymentProcessorV5(FrontHostState host, V5Payments.IExternalPaymentProcessor processor)
        {
            _host = host;
            _processor = processor;
        }

        public string PaymentSystemKey => _processor.PaymentSystemKey;
        public string PaymentSystemName => _processor.PaymentSystemName;

        private V5UI.IProgressBar Bar => new ProgressBarV5(_host);

        public void CollectData(Guid orderId, Guid paymentTypeId, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.CollectData(orderId, paymentTypeId, (User)cashier, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);

        /// <summary>When the system refuses the payment it added, the host takes the payment off the order again.</summary>
        public void OnPaymentAdded(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                _processor.OnPaymentAdded((Order)order, (PaymentItem)paymentItem, (User)cashier, (V5.IOperationService)operationService, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);
            }
            catch (Exception)
            {
                _host.OrderById(order.Id)?.PaymentList.RemoveAll(p => p.Id == paymentItem.Id);
                throw;
            }
        }

        public void Pay(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.Pay(sum, order?.Id, paymentItem.Type.Id, transactionId, pointOfSale as V5Organization.IPointOfSale, (User)cashier, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.ReturnPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale as V5Organization.IPointOfSale, (User)cashier, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.EmergencyCancelPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale as V5Organization.IPointOfSale, (User)cashier, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);

        public bool OnPreliminaryPaymentEditing(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) =>
            _processor.OnPreliminaryPaymentEditing((Order)order, (PaymentItem)paymentItem, (User)cashier, (V5.IOperationService)operationService, (V5.IReceiptPrinter)printer, (V5UI.IViewManager)viewManager, null, Bar);

        // V5 has no silent payments, no call before a payment is deleted and no returns without an order.
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;
        public void OnPaymentDeleting(Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, UI.IViewManager viewManager, IPaymentDataContext context) { }
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, UI.IViewManager viewManager) => throw new NotSupportedException();
        public void PaySilently(decimal sum, Data.Orders.IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
    }
}
