// Stand-in for version 4 of the cash-desk host's plugin API (Resto.Front.Api.V4.*, not the real assembly): the types
// and members the loyalty (010) and coupon (014) plugins call, written from their calls. Where a V4 type has the
// unversioned one's members it derives from it; the behaviour is the one in-memory host (V4/Host.V4.cs maps onto it).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Host;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Screens;
using Resto.Front.Api.V4.Data.Security;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.View;
using Resto.Front.Api.V4.UI;

namespace Resto.Front.Api.V4
{
    public interface IFrontPlugin : Resto.Front.Api.IFrontPlugin { }

    public static partial class PluginContext
    {
        public static IOperationService Operations => FrontHostState.Current.Operations;
        public static IIntegrationService Integration => FrontHostState.Current.Operations;
        public static INotificationService Notifications => FrontHostState.Current.NotificationsV4;
        public static Resto.Front.Api.ILog Log => FrontHostState.Current.Log;
    }

    public partial interface IOperationService : Resto.Front.Api.IOperationService
    {
        new IOrder GetOrderById(Guid orderId);
        /// <summary>All orders of the host, closed and deleted ones included.</summary>
        IReadOnlyList<IOrder> GetOrders();
        new ICredentials AuthenticateByPin(string pin);
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor);
    }

    public partial interface IIntegrationService : Resto.Front.Api.IIntegrationService
    {
        /// <summary>Adds the button to the plugins menu.</summary>
        IDisposable AddButton(Button button);
    }

    public partial interface INotificationService
    {
        IObservable<IOrder> OrderChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<(IReceiptPrinter printer, IProgressBar progressBar)> CafeSessionClosing { get; }
    }

    public partial interface IReceiptPrinter : Resto.Front.Api.IReceiptPrinter { }

    public partial interface IPaymentDataContext : Resto.Front.Api.IPaymentDataContext { }

    /// <summary>A payment system of a plugin: the host calls it while a payment of its type is added, paid or returned.</summary>
    public partial interface IExternalPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
    }
}

namespace Resto.Front.Api.V4.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.V4.Exceptions
{
    public class LicenseRestrictionException : Resto.Front.Api.Exceptions.LicenseRestrictionException
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system to stop the payment action; the host shows the message to the cashier.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException() : base("Payment action failed") { }
        public PaymentActionFailedException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.V4.Extensions
{
    public static partial class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnCafeSessionClosing(this INotificationService notifications, Action<IReceiptPrinter, IProgressBar> handler) =>
            notifications.CafeSessionClosing.Subscribe(e => handler(e.printer, e.progressBar));
    }
}

namespace Resto.Front.Api.V4.Data.Common
{
    /// <summary>An entity of the host, known by its id.</summary>
    public partial interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.V4.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public partial interface IOrder : Resto.Front.Api.Data.Orders.IOrder
    {
        new OrderStatus Status { get; }
    }
}

namespace Resto.Front.Api.V4.Data.Payments
{
    public partial interface IPaymentItem : Resto.Front.Api.Data.Payments.IPaymentItem { }
}

namespace Resto.Front.Api.V4.Data.Security
{
    public partial interface IUser : Resto.Front.Api.Data.Security.IUser { }

    public partial interface ICredentials : Resto.Front.Api.Data.Security.ICredentials { }
}

namespace Resto.Front.Api.V4.Data.Screens
{
    public partial interface IScreen { }

    public partial interface IScreenWithOrder : IScreen
    {
        IOrder Order { get; }
    }

    public partial interface IOrderEditScreen : IScreenWithOrder { }

    public partial interface IOrderPayScreen : IScreenWithOrder { }
}

namespace Resto.Front.Api.V4.Data.View
{
    public enum InputTypes
    {
        /// <summary>A number, fractions allowed.</summary>
        Number,
        /// <summary>A whole number.</summary>
        Whole
    }

    public partial class ExtendedInputSettings
    {
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
        public bool EnableNumericString { get; set; }
    }

    public partial interface IInputResult { }

    public partial interface IPhoneInputResult : IInputResult
    {
        /// <summary>The number with the country code the cashier's phone field starts with ("+7...").</summary>
        string PhoneNumber { get; }
    }

    public partial interface INumericStringInputResult : IInputResult
    {
        string NumericString { get; }
    }

    public partial interface INumberInputResult : IInputResult
    {
        decimal Number { get; }
    }
}

namespace Resto.Front.Api.V4.UI
{
    public enum ButtonWidth
    {
        Normal,
        Wide
    }

    public partial interface IViewManager : Resto.Front.Api.UI.IViewManager
    {
        /// <summary>Index of the chosen item, or -1 when the cashier cancels (or the timeout, when not -1, passes).</summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int timeoutSeconds, ButtonWidth buttonWidth);
        /// <summary>The chosen item, or default when the cashier cancels.</summary>
        T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> textGetter, T selectedItem);
        /// <summary>Null when the cashier cancels.</summary>
        IInputResult ShowExtendedNumericInputPopup(string title, string subtitle, ExtendedInputSettings settings);
        /// <summary>Null when the cashier cancels.</summary>
        IInputResult ShowInputPopup(string title, InputTypes inputType);
    }

    public partial interface IProgressBar : Resto.Front.Api.UI.IProgressBar
    {
        void ChangeMessage(string message);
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
