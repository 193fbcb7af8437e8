// Stand-in for the cash-desk host's plugin API (not the real assembly): the reserves, clients, tables, payments,
// edit sessions, notifications and popups the reservation/loyalty plugin (019) calls. Written from its calls;
// the behaviour is the in-memory host in Host/HostOperations.019.cs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static partial class PluginContext
    {
        public static INotificationService Notifications => Host.FrontHostState.Current.Notifications;

        /// <summary>Asks the host to stop this plugin, giving the reason.</summary>
        public static void Shutdown(string reason)
        {
            Log.Warn("Shutdown: " + reason);
            Shutdown();
        }
    }

    public partial interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public partial interface IOperationService
    {
        IRestaurant GetHostRestaurant();
        ITerminalSettings GetHostTerminalSettings();
        IReadOnlyList<IPointOfSale> GetTerminalsGroupPointsOfSale(ITerminalsGroup terminalsGroup);
        IReadOnlyList<IUser> GetUsers();
        IUser GetUser(ICredentials credentials);
        PersonFullName GetUserFullName(IUser user);

        IReadOnlyList<IReserve> GetReserves();
        IReserve GetReserveById(Guid id);
        IReserve TryGetReserveById(Guid id);
        IReserve CreateReserve(DateTime estimatedStartTime, string comment, IClient client, IEnumerable<ITable> tables, ICredentials credentials);
        IReserve CreateBanquet(DateTime estimatedStartTime, string comment, IClient client, IEnumerable<ITable> tables, ICredentials credentials);
        void CancelReserve(IReserve reserve, ReserveCancelReason cancelReason, ICredentials credentials);

        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
        IReadOnlyList<ITable> GetTables();
        ITable TryGetTableById(Guid id);

        IClient GetClientById(Guid id);
        IClient TryGetClientById(Guid id);
        IClient TryGetClientByPhone(string phone, ICredentials credentials);
        IReadOnlyList<IClient> SearchClients(string value, ICredentials credentials, SearchType searchType, ClientFields fields);
        IClient CreateClient(Guid id, string name, IEnumerable<PhoneDto> phoneDtos, string cardNumber, DateTime? birthday, ICredentials credentials);
        void ChangeClientName(string name, IClient client, ICredentials credentials);
        void ChangeClientSurname(string surname, IClient client, ICredentials credentials);
        void ChangeClientEmails(IEnumerable<EmailDto> emails, IClient client, ICredentials credentials);
        bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        bool RemoveOrderClient(IOrder order, IClient client, ICredentials credentials);

        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey);
        IPaymentType TryGetPaymentTypeById(Guid id);
        IPaymentItem AddPaymentItem(decimal sum, IPaymentAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPaymentItem parent = null);
        void ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? donationSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ChangePreliminaryPaymentItemSum(decimal sum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        void CancelBill(IOrder order, ICredentials credentials);

        IDiscountType TryGetDiscountTypeById(Guid id);
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials);
        void ChangeSelectiveDiscount(IEnumerable<(Guid orderItemId, decimal sum)> discountSumByOrderItemId, IOrder order, IDiscountType discountType, ICredentials credentials);

        IProduct GetProductById(Guid id);
        IProduct TryGetProductById(Guid id);
        IReadOnlyList<IProductGroup> GetProductGroups();
        IProductGroup TryGetProductGroupById(Guid id);
        IProductGroup TryGetParentByProductGroup(IProductGroup productGroup);
        IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale scale);
        Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts();
        IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize size = null, ICredentials credentials = null, OrderItemCourse course = OrderItemCourse.Main, decimal? price = null);
        void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry);
        void ChangeOrderItemComment(string comment, IOrder order, IOrderCookingItem item, ICredentials credentials);

        void AddWarningMessage(string message, string source, TimeSpan? timeout = null);
        void AddOrUpdateCustomData(string key, string value);
        string TryGetCustomData(string key);
        bool TryRemoveCustomData(string key);
        void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> edit, IViewManager viewManager = null);

        IEditSession CreateEditSession();
        IEntitiesSubmittedEvent SubmitChanges(IEditSession editSession, ICredentials credentials);
    }

    public partial interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IReserve>> ReserveChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder order, Guid[] newOrdersIds, IUser user)> OrderSplittedByCashRegisters { get; }
        IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder { get; }
        IObservable<IReadOnlyList<IUser>> UserSessionChanged { get; }
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<(IOrder order, IUser user, IOperationService os, IViewManager vm)> BeforeOrderBill { get; }
        IObservable<(IOrder order, IPointOfSale pos, IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
        IObservable<(IOrder order, Guid stornedOrderId, IUser user)> OrderStorned { get; }
        IObservable<object> StopListProductsRemainingAmountsChanged { get; }
        PluginHandlers<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager vm), bool> OrderEditCardSlided { get; }
        PluginHandlers<Guid, CashCheque> CashChequePrinting { get; }
        PluginHandlers<Guid, BillCheque> BillChequePrinting { get; }
    }

    /// <summary>Handlers the host calls and whose answers it uses (card slides, cheque printing).</summary>
    public class PluginHandlers<TArg, TResult>
    {
        private readonly List<Func<TArg, TResult>> _handlers = new List<Func<TArg, TResult>>();
        private readonly Action<List<TResult>> _raised;

        /// <param name="raised">What the host does with the handlers' answers (e.g. prints the cheque additions).</param>
        public PluginHandlers(Action<List<TResult>> raised = null) { _raised = raised; }

        public IDisposable Subscribe(Func<TArg, TResult> handler)
        {
            lock (_handlers) _handlers.Add(handler);
            return System.Reactive.Disposables.Disposable.Create(() => { lock (_handlers) _handlers.Remove(handler); });
        }

        /// <summary>Calls every handler and returns their answers.</summary>
        public List<TResult> Raise(TArg arg)
        {
            List<Func<TArg, TResult>> handlers;
            lock (_handlers) handlers = new List<Func<TArg, TResult>>(_handlers);
            var results = handlers.ConvertAll(h => h(arg));
            _raised?.Invoke(results);
            return results;
        }
    }

    public partial interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
    }

    public partial interface IPaymentDataContext { }
}

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType { Created, Updated, Removed, Deleted = Removed }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity) { EventType = eventType; Entity = entity; }
        public EntityEventType EventType { get; }
        public T Entity { get; }
    }

    public partial interface IPhone { string Value { get; } bool IsMain { get; } }
    public partial interface IEmail { string Value { get; } bool IsMain { get; } string Comment { get; } }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }

    public class EmailDto
    {
        public string EmailValue { get; set; }
        public bool IsMain { get; set; }
        public string Comment { get; set; }
    }

    public class PersonFullName
    {
        public PersonFullName(string firstName, string lastName) { FirstName = firstName; LastName = lastName; }
        public string FirstName { get; }
        public string LastName { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum Gender { NotSpecified, Male, Female }
    public enum ReserveStatus { New, Started, Closed }
    public enum ReserveCancelReason { ClientNotAppeared, ClientRefused, Other }

    public partial interface IClient
    {
        Guid Id { get; }
        string Name { get; }
        string Surname { get; }
        Gender Gender { get; }
        string CardNumber { get; }
        DateTime? BirthDate { get; }
        IReadOnlyList<IPhone> Phones { get; }
        IReadOnlyList<IEmail> Emails { get; }
    }

    public partial interface IReserve
    {
        Guid Id { get; }
        ReserveStatus Status { get; }
        ReserveCancelReason? CancelReason { get; }
        bool IsBanquet { get; }
        IOrder Order { get; }
        IClient Client { get; }
        IReadOnlyList<ITable> Tables { get; }
        DateTime EstimatedStartTime { get; }
        DateTime? GuestsComingTime { get; }
        TimeSpan Duration { get; }
        int GuestsCount { get; }
        string Comment { get; }
        bool ShouldRemind { get; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public partial interface ITable
    {
        Guid Id { get; }
        int Number { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IRestaurantSection
    {
        IReadOnlyList<ITable> Tables { get; }
    }

    public partial interface IRestaurant { ICurrency Currency { get; } }
    public partial interface ICurrency { string ShortNameForGui { get; } }
    public partial interface ITerminalSettings { bool IsMainTerminal { get; } }
    public partial interface IPointOfSale { Guid Id { get; } string Name { get; } }
    public partial interface ITerminalsGroup { IPriceCategory PriceCategory { get; } }
    public partial interface IPriceCategory { Guid Id { get; } }
}

namespace Resto.Front.Api.Data.Security
{
    [Flags]
    public enum UserType { None = 0, Waiter = 1, Cashier = 2, Manager = 4 }

    public partial interface IUser
    {
        UserType Type { get; }
        bool IsSessionOpen { get; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType { Equals, StartsWith, Contains, Exact = Equals }
    [Flags]
    public enum ClientFields { None = 0, Name = 1, Phone = 2, CardNumber = 4, Card = CardNumber, Email = 8 }
}

namespace Resto.Front.Api.Data.Session
{
    public partial interface ICafeSession { Guid Id { get; } bool IsClosed { get; } }
}

namespace Resto.Front.Api.Data.Screens
{
    public partial interface IScreen { }
    public partial interface IOrderEditScreen : IScreen { IOrder Order { get; } }
    public partial interface IOrderPayScreen : IScreen { IOrder Order { get; } }
}

namespace Resto.Front.Api.Data.Cheques
{
    public partial class CashCheque
    {
        public System.Xml.Linq.XElement AfterCheque { get; set; }
    }

    public partial class BillCheque
    {
        public System.Xml.Linq.XElement AfterFooter { get; set; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>The entity was changed by someone else since it was read.</summary>
    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system to stop the payment action; the host shows the message to the cashier.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : this(message, true) { }
        public PaymentActionFailedException(string message, bool showMessage) : base(message) { ShowMessage = showMessage; }
        public bool ShowMessage { get; }
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public partial interface INavigatingToPaymentScreenOperationContext { }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentStatus { New, Processed, Billed, Storned }

    public partial interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsEnabled { get; }
        bool CanBeExternalProcessed { get; }
        string PaymentSystemKey { get; }
    }

    public partial interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsPrepay { get; }
        bool IsPreliminary { get; }
        PaymentStatus Status { get; }
    }

    public partial interface IPaymentAdditionalData { }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProduct
    {
        IProductScale Scale { get; }
        IProductGroup Parent { get; }
        IReadOnlyList<ISimpleModifier> GetSimpleModifiers(Resto.Front.Api.Data.Organization.IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(Resto.Front.Api.Data.Organization.IPriceCategory priceCategory);
    }

    public partial interface IProductGroup { Guid Id { get; } string Name { get; } }
    public partial interface IProductScale { Guid Id { get; } }
    public partial interface IProductSize { Guid Id { get; } string Name { get; } }
    public partial interface ISimpleModifier { IProduct Product { get; } }
    public partial interface IChildModifier { IProduct Product { get; } }
    public partial interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }
        IReadOnlyList<IChildModifier> Items { get; }
    }

    public struct ProductAndSize : IEquatable<ProductAndSize>
    {
        public ProductAndSize(IProduct product, IProductSize size) { Product = product; ProductSize = size; }
        public IProduct Product { get; }
        public IProductSize ProductSize { get; }
        public bool Equals(ProductAndSize other) => Product?.Id == other.Product?.Id && ProductSize?.Id == other.ProductSize?.Id;
        public override bool Equals(object obj) => obj is ProductAndSize other && Equals(other);
        public override int GetHashCode() => (Product?.Id ?? Guid.Empty).GetHashCode() ^ (ProductSize?.Id ?? Guid.Empty).GetHashCode();
    }

    public static partial class ProductExtensions
    {
        public static IProductGroup TryGetParent(this IProduct product) => product.Parent;
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderItemCourse { Unspecified = -1, Vip = 0, Main = 1, Second = 2, Third = 3, Fourth = 4 }
    public enum OrderItemStatus { Added, Printed, NotCooking = Printed, CookingStarted, CookingCompleted, Served }

    public partial interface IOrder : Editors.Stubs.IOrderStub
    {
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        bool WasPrepaid { get; }
        bool IsBanquetOrder { get; }
        IReserve Reserve { get; }
        string OriginName { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
    }

    public partial interface IDeliveryOrder : IOrder { }

    public partial interface IOrderGuestItem : Editors.Stubs.IOrderGuestItemStub
    {
        Guid Id { get; }
        string Name { get; }
        int Rank { get; }
    }

    public partial class ItemComment
    {
        public ItemComment(string comment) { Comment = comment; }
        public string Comment { get; }
    }

    public partial interface IOrderItem { }

    public partial interface IOrderCookingItem : IOrderItem, Editors.Stubs.IOrderCookingItemStub
    {
        ItemComment Comment { get; }
        OrderItemCourse Course { get; }
        OrderItemStatus Status { get; }
        IOrderGuestItem Guest { get; }
        decimal ResultSum { get; }
    }

    public partial interface IOrderProductItem : IOrderCookingItem, Editors.Stubs.IOrderProductItemStub
    {
        decimal? TaxPercent { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableSimpleModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableGroupModifiers { get; }
    }

    public partial interface IOrderModifierItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        bool Deleted { get; }
        decimal? TaxPercent { get; }
        decimal ResultSum { get; }
    }

    public partial interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal? TaxPercent { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public partial interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public partial interface IOrderServiceItem : IOrderItem
    {
        IProduct Service { get; }
    }

    public partial interface IDiscountType
    {
        bool Deleted { get; }
        bool DiscountByFlexibleSum { get; }
        bool CanApplySelectively { get; }
        bool CanApplyManually { get; }
        bool CanApplyByDiscountCard { get; }
        bool CanApplyByCardNumber { get; }
    }

    /// <summary>A discount applied to the order, with its sum per order item.</summary>
    public partial interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public partial interface IDiscountItem
    {
        decimal DiscountSum { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public partial interface IOrderStub { Guid Id { get; } }
    public partial interface IOrderGuestItemStub { }
    public partial interface IOrderCookingItemStub { }
    public partial interface IOrderProductItemStub : IOrderCookingItemStub { }
    public partial interface INewOrderProductItemStub : IOrderProductItemStub { }
    public partial interface IClientStub { }
    public partial interface IReserveStub { }
    public partial interface IPaymentItemStub { }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        bool HasChanges { get; }
        IOrderStub CreateOrder(IEnumerable<ITable> tables, IClient client, bool isBanquet, IPriceCategory priceCategory = null);
        INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order);
        void BindReserveToOrder(IReserve reserve, IOrderStub order);
        IOrderStub ActivateReserve(IReserve reserve);
        void StartBanquet(IReserve reserve, IUser user);
        void ChangeReserveDuration(TimeSpan duration, IReserve reserve);
        void ChangeReserveComment(string comment, IReserve reserve);
        void ChangeReserveEstimatedStartTime(DateTime estimatedStartTime, IReserve reserve);
        void ChangeReserveGuestsCount(int guestsCount, IReserve reserve);
        void ChangeReserveReminder(bool shouldRemind, IReserve reserve);
        void ChangeReserveTables(IEnumerable<ITable> tables, IReserve reserve);
        void ChangeEstimatedOrderGuestsCount(int guestsCount, IOrderStub order);
        void ChangeOrderTables(IOrderStub order, IEnumerable<ITable> tables);
        IPaymentItemStub AddExternalPaymentItem(decimal sum, bool isProcessed, IPaymentAdditionalData additionalData, object paymentAdditionalInfo, IPaymentType paymentType, IOrderStub order, object parent);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderProductItemStub productItem);
        void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderProductItemStub productItem, IOrderModifierItem modifier);
        void DeleteOrderModifierItem(IOrderStub order, IOrderProductItemStub productItem, IOrderModifierItem modifier);
        void DeleteOrderItem(IOrderStub order, IOrderItem item);
        void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItemStub item);
        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order);
        void DeleteOrderExternalData(string key, IOrderStub order);
        void DeleteDiscount(IDiscountItem discount, IOrderStub order);
        IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string cardNumber, DateTime dateCreated);
        void ChangeClientSurname(string surname, IClientStub client);
    }

    public partial interface IEntitiesSubmittedEvent
    {
        IOrder Get(IOrderStub stub);
        IOrderProductItem Get(INewOrderProductItemStub stub);
        IPaymentItem Get(IPaymentItemStub stub);
    }
}

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        IReadOnlyList<IProduct> GetActiveProducts();
    }
}
