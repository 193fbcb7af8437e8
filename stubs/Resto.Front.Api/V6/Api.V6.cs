// Stand-in for version 6 of the cash-desk host's plugin API (Resto.Front.Api.V6.*, not the real assembly): the types
// and members the AZS loyalty plugin (013) calls, written from its calls. Where a V6 type has the same members as the
// unversioned one it derives from it; the behaviour is the one in-memory host (V6/Host.V6.cs maps onto it).
using System;
using System.Collections.Generic;
using Resto.Front.Api.V6.Data.Brd;
using Resto.Front.Api.V6.Data.Common;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Organization;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.Search;
using Resto.Front.Api.V6.Data.Security;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.UI;

namespace Resto.Front.Api.V6
{
    public interface IFrontPlugin : Resto.Front.Api.IFrontPlugin { }

    public static class PluginContext
    {
        public static IOperationService Operations => Host.FrontHostState.Current.Operations;
        public static INotificationService Notifications => Host.FrontHostState.Current.NotificationsV6;
        public static Resto.Front.Api.ILog Log => Resto.Front.Api.PluginContext.Log;
        public static Resto.Front.Api.IIntegrationService Integration => Resto.Front.Api.PluginContext.Integration;
    }

    public partial interface IReceiptPrinter : Resto.Front.Api.IReceiptPrinter { }

    public partial interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor);
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(IExternalPaymentProcessor paymentProcessor);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        void ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IClient> SearchClients(string value, SearchType searchType, ClientFields fields);
        void AddNotificationMessage(string message, string source, TimeSpan? timeout = null);
        void AddErrorMessage(string message, string source, TimeSpan? timeout = null);
        void AddWarningMessage(string message, string source, TimeSpan? timeout = null);
    }

    public partial interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IDisposable SubscribeOnCafeSessionClosing(Action<IReceiptPrinter, IProgressBar> handler);
    }
}

namespace Resto.Front.Api.V6.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.V6.Exceptions
{
    public class LicenseRestrictionException : Resto.Front.Api.Exceptions.LicenseRestrictionException
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system to stop the payment; the host shows the message.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message = null) : base(message ?? "Payment action failed") { }
    }

    /// <summary>Thrown by a payment system when the cashier cancels.</summary>
    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException() : base("Payment action cancelled") { }
    }
}

namespace Resto.Front.Api.V6.Extensions
{
    /// <summary>The namespace the plugin imports; it calls no member of it.</summary>
    public static partial class OperationServiceExtensions { }
}

namespace Resto.Front.Api.V6.Data.Common
{
    public enum EntityEventType { Created, Updated, Removed }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity) { EventType = eventType; Entity = entity; }
        public EntityEventType EventType { get; }
        public T Entity { get; }
    }
}

namespace Resto.Front.Api.V6.Data.Security
{
    public partial interface ICredentials : Resto.Front.Api.Data.Security.ICredentials { }
    public partial interface IUser : Resto.Front.Api.Data.Security.IUser { }
}

namespace Resto.Front.Api.V6.Data.Organization
{
    public partial interface IPointOfSale { }
}

namespace Resto.Front.Api.V6.Data.Brd
{
    public partial interface IClient : Resto.Front.Api.Data.Brd.IClient { }
}

namespace Resto.Front.Api.V6.Data.Search
{
    public enum SearchType { Exact }

    [Flags]
    public enum ClientFields { None = 0, CardTrack = 1 }
}

namespace Resto.Front.Api.V6.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public partial interface IOrder : Resto.Front.Api.Data.Orders.IOrder
    {
        new OrderStatus Status { get; }
        new IReadOnlyList<IOrderRootItem> Items { get; }
        new IReadOnlyList<IPaymentItem> Payments { get; }
        /// <summary>The sum before discounts.</summary>
        decimal FullSum { get; }
        int? FiscalChequeNumber { get; }
        IUser Cashier { get; }
    }

    public partial interface IOrderRootItem
    {
        Guid Id { get; }
    }

    public partial interface IOrderModifierItem : IOrderRootItem
    {
        Resto.Front.Api.Data.Assortment.IProduct Product { get; }
        decimal Amount { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
    }

    public partial interface IOrderProductItem : IOrderRootItem
    {
        Resto.Front.Api.Data.Assortment.IProduct Product { get; }
        decimal Amount { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public partial interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        Resto.Front.Api.Data.Assortment.IProduct Product { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public partial interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }
}

namespace Resto.Front.Api.V6.Data.Payments
{
    public enum PaymentTypeKind { Cash, Card, NonCash, Other, FiscalAlternateCard, External, ExternalIntegration }

    public partial interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public partial interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
        decimal MaxSum { get; }
    }

    public partial interface IPaymentDataContext { }

    /// <summary>A payment system of a plugin; the host calls it while the cashier adds, pays and returns its payments.</summary>
    public partial interface IExternalPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar);
        void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IProgressBar progressBar);
    }
}

namespace Resto.Front.Api.V6.Data.View
{
    [Flags]
    public enum InputDialogTypes { None = 0, Card = 1, Number = 2, NaturalNumber = 4, String = 8 }

    public partial class CardInputDialogResult : IInputDialogResult
    {
        public CardInputDialogResult(string fullCardTrack, string track2) { FullCardTrack = fullCardTrack; Track2 = track2; }
        public string FullCardTrack { get; }
        public string Track2 { get; }
    }
}

namespace Resto.Front.Api.V6.UI
{
    public partial interface IViewManager
    {
        bool ShowYesNoPopup(string title, string message);
        /// <summary>Index of the chosen item, or -1 when the cashier cancels.</summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items);
        IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes types);
    }

    public partial interface IProgressBar
    {
        void ChangeMessage(string message);
    }

    public partial class ExtendedInputDialogSettings
    {
        public bool EnableCardSlider { get; set; }
    }

    public partial interface IInputDialogResult { }

    public partial class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number) { Number = number; }
        public int Number { get; }
    }
}
