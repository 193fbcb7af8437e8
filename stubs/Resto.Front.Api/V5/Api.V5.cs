// Stand-in for version 5 of the cash-desk host's plugin API (Resto.Front.Api.V5.*, not the real assembly): the types
// and members the loyalty plugin (018) calls, written from its calls. Where a V5 type has the unversioned one's
// members it derives from it; the behaviour is the one in-memory host (V5/Host.V5.cs maps onto it).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Host;
using Resto.Front.Api.V5.Data.Assortment;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Organization;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.Data.Screens;
using Resto.Front.Api.V5.Data.Security;
using Resto.Front.Api.V5.Editors;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.V5
{
    public interface IFrontPlugin : Resto.Front.Api.IFrontPlugin { }

    public static class PluginContext
    {
        public static IOperationService Operations => FrontHostState.Current.Operations;
        public static IIntegrationService Integration => FrontHostState.Current.Operations;
        public static INotificationService Notifications => FrontHostState.Current.NotificationsV5;
        public static Resto.Front.Api.ILog Log => FrontHostState.Current.Log;
    }

    public partial interface IReceiptPrinter : Resto.Front.Api.IReceiptPrinter { }

    public partial interface IOperationService : Resto.Front.Api.IOperationService
    {
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor);
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(IExternalPaymentProcessor paymentProcessor);
        new IOrder GetOrderById(Guid orderId);
        new IOrder TryGetOrderById(Guid orderId);
        /// <summary>All orders of the host, closed and deleted ones included.</summary>
        IReadOnlyList<IOrder> GetOrders();
        new ICredentials AuthenticateByPin(string pin);
        new IReadOnlyList<IProduct> GetActiveProducts();
        new IProduct TryGetProductById(Guid id);
        IReadOnlyList<ISimpleModifier> GetSimpleModifiersByProduct(IProduct product);
        IReadOnlyList<IGroupModifier> GetGroupModifiersByProduct(IProduct product);
        /// <summary>The halls whose menu has the product.</summary>
        IReadOnlyList<Resto.Front.Api.Data.Organization.IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product);
        /// <summary>True when the product may not be sold now (the stop list has none left).</summary>
        bool IsProductSellingRestricted(IProduct product);
        void DeleteOrderItem(IOrder order, IOrderRootItem item, ICredentials credentials);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        /// <summary>Sets the payment's sum and the limits the cashier may change it within.</summary>
        void ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        new IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
    }

    public partial interface IIntegrationService : Resto.Front.Api.IIntegrationService
    {
        /// <summary>Adds the button to the plugins menu (the integration tab).</summary>
        IDisposable AddButton(Button button);
    }

    public partial interface INotificationService
    {
        IObservable<IOrder> OrderChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<(IReceiptPrinter printer, IProgressBar progressBar)> CafeSessionClosing { get; }
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, IProgressBar progressBar)> NavigatingToPaymentScreen { get; }
    }
}

namespace Resto.Front.Api.V5.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.V5.Exceptions
{
    public class LicenseRestrictionException : Resto.Front.Api.Exceptions.LicenseRestrictionException
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system to stop the payment action; the host shows the message to the cashier.</summary>
    public class PaymentActionFailedException : Resto.Front.Api.Exceptions.PaymentActionFailedException
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system when the action is cancelled; the host shows nothing.</summary>
    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException() : base("Payment action cancelled") { }
    }
}

namespace Resto.Front.Api.V5.Extensions
{
    public static class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnCafeSessionClosing(this INotificationService notifications, Action<IReceiptPrinter, IProgressBar> handler) =>
            notifications.CafeSessionClosing.Subscribe(e => handler(e.printer, e.progressBar));

        public static IDisposable SubscribeOnNavigatingToPaymentScreen(this INotificationService notifications, Action<IOrder, IOperationService, IProgressBar> handler) =>
            notifications.NavigatingToPaymentScreen.Subscribe(e => handler(e.order, e.operationService, e.progressBar));
    }
}

namespace Resto.Front.Api.V5.Data.Security
{
    public partial interface IUser : Resto.Front.Api.Data.Security.IUser { }

    public partial interface ICredentials : Resto.Front.Api.Data.Security.ICredentials { }
}

namespace Resto.Front.Api.V5.Data.Organization
{
    public partial interface IPointOfSale : Resto.Front.Api.Data.Organization.IPointOfSale { }
}

namespace Resto.Front.Api.V5.Data.Assortment
{
    public enum ProductType { Dish, Goods, Modifier, Service, Rate }

    public partial interface IProduct : Resto.Front.Api.Data.Assortment.IProduct
    {
        new ProductType Type { get; }
        bool IsActive { get; }
    }

    public partial interface ISimpleModifier : Resto.Front.Api.Data.Assortment.ISimpleModifier
    {
        new IProduct Product { get; }
    }

    public partial interface IChildModifier : Resto.Front.Api.Data.Assortment.IChildModifier
    {
        new IProduct Product { get; }
    }

    public partial interface IGroupModifier : Resto.Front.Api.Data.Assortment.IGroupModifier
    {
        new IReadOnlyList<IChildModifier> Items { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public enum OrderItemCourse { Unspecified = -1, Vip = 0, Main = 1, Second = 2, Third = 3, Fourth = 4 }

    public partial interface IOrder : Resto.Front.Api.Data.Orders.IOrder
    {
        new OrderStatus Status { get; }
        new IReadOnlyList<IOrderRootItem> Items { get; }
        new IReadOnlyList<IPaymentItem> Payments { get; }
        /// <summary>The sum before discounts.</summary>
        decimal FullSum { get; }
    }

    public partial interface IOrderRootItem : Resto.Front.Api.Data.Orders.IOrderItem { }

    public partial interface IOrderModifierItem : Resto.Front.Api.Data.Orders.IOrderModifierItem
    {
        new IProduct Product { get; }
    }

    public partial interface IOrderProductItem : IOrderRootItem, Resto.Front.Api.Data.Orders.IOrderProductItem
    {
        new IProduct Product { get; }
        new IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Payments
{
    public partial interface IPaymentType : Resto.Front.Api.Data.Payments.IPaymentType
    {
        bool IsCash { get; }
    }

    public partial interface IPaymentItem : Resto.Front.Api.Data.Payments.IPaymentItem
    {
        new IPaymentType Type { get; }
        /// <summary>The most the cashier may set the payment to.</summary>
        decimal MaxSum { get; }
    }

    public partial interface IPaymentDataContext : Resto.Front.Api.IPaymentDataContext { }

    /// <summary>A payment system of a plugin: the host calls it while a payment of its type is added, paid or returned.</summary>
    public partial interface IExternalPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
    }
}

namespace Resto.Front.Api.V5.Data.Screens
{
    public partial interface IScreen { }

    public partial interface IScreenWithOrder : IScreen
    {
        IOrder Order { get; }
    }

    public partial interface IOrderEditScreen : IScreenWithOrder { }

    public partial interface IOrderPayScreen : IScreenWithOrder { }
}

namespace Resto.Front.Api.V5.Data.View
{
    public enum InputTypes { NumberInput, NaturalNumberInput }

    public partial interface IInputResult { }

    public partial interface INumberInputResult : IInputResult
    {
        int Number { get; }
    }

    public partial interface IPhoneInputResult : IInputResult
    {
        string PhoneNumber { get; }
    }

    public partial interface ICardInputResult : IInputResult
    {
        string FullCardTrack { get; }
        string Track2 { get; }
    }
}

namespace Resto.Front.Api.V5.Editors.Stubs
{
    public partial interface INewOrderProductItemStub : Resto.Front.Api.Editors.Stubs.INewOrderProductItemStub { }
}

namespace Resto.Front.Api.V5.Editors
{
    /// <summary>Changes kept until SubmitChanges does them together.</summary>
    public partial interface IEditSession : Resto.Front.Api.Editors.IEditSession
    {
        Stubs.INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, Resto.Front.Api.Data.Orders.IOrderGuestItem guest,
            Resto.Front.Api.Data.Assortment.IProductSize size, OrderItemCourse course, decimal? price);
        void AddOrderModifierItem(int amount, IProduct modifier, Resto.Front.Api.Data.Assortment.IProductGroup productGroup, IOrder order,
            Stubs.INewOrderProductItemStub productItem, decimal? price);
    }
}

namespace Resto.Front.Api.V5.UI
{
    public enum ButtonWidth { Default, Smaller, Wide }

    public partial interface IViewManager : Resto.Front.Api.UI.IViewManager
    {
        /// <summary>Index of the chosen item, or -1 when the cashier cancels.</summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth);
        /// <summary>Null when the cashier cancels.</summary>
        Data.View.IInputResult ShowInputPopup(string title, Data.View.InputTypes inputType);
        /// <summary>A phone or card result (by the settings' tabs), or null when the cashier cancels.</summary>
        Data.View.IInputResult ShowExtendedNumericInputPopup(string title, string subtitle, ExtendedInputSettings settings);
    }

    public partial interface IProgressBar : Resto.Front.Api.UI.IProgressBar
    {
        void ChangeMessage(string message);
    }

    public partial class ExtendedInputSettings
    {
        public bool EnableCardSlider { get; set; }
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
    }

    /// <summary>A plugins-menu button and what it does when pressed.</summary>
    public partial class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter, IProgressBar> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }
        public Action<IViewManager, IReceiptPrinter, IProgressBar> Callback { get; }
    }
}
