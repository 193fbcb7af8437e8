// Stand-in for the cash-desk host's plugin API (not the real assembly): what the loyalty / gift-card / wallet plugin
// (017) adds: the fiscal register's cheque task processors (Z report), the cash session of a register, barcodes
// scanned on the order edit screen, payment sums changed in an edit session, OK/Cancel popups and two exceptions.
// The in-memory host implements them in Host/HostOperations.017.cs.
using System;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        /// <summary>The processor is told before and after each fiscal register task (cheques, X/Z reports, pay in/out).</summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);
        /// <summary>The order's external data under the key, or null.</summary>
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }

    public partial interface INotificationService
    {
        /// <summary>A barcode scanned while an order is open on the order edit screen; a handler answering true took it.</summary>
        PluginHandlers<(string barcode, IOrder order, IOperationService os, IViewManager vm), bool> OrderEditBarcodeScanned { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IOrder
    {
        /// <summary>The items' sum before discounts.</summary>
        decimal FullSum { get; }
        /// <summary>The cashier of the order; null when none is set.</summary>
        IUser Cashier { get; }
    }

    public partial interface IOrderProductItem
    {
        /// <summary>The line's sum before discounts (price times amount).</summary>
        decimal Cost { get; }
        /// <summary>The name the cashier gave the item; null: the product's name.</summary>
        string ProductCustomName { get; }
    }

    public partial interface IOrderModifierItem { decimal Price { get; } }

    public partial interface IOrderCompoundItemComponent { decimal Price { get; } }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProduct { string FastCode { get; } }
}

namespace Resto.Front.Api.Data.Security
{
    public partial interface IUser { string Code { get; } }
}

namespace Resto.Front.Api.Data.Payments
{
    public partial interface IPaymentItem
    {
        /// <summary>Where the payment was taken.</summary>
        Data.Organization.IPointOfSale PointOfSale { get; }
    }
}

namespace Resto.Front.Api.Devices
{
    public partial interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Data.Device
{
    /// <summary>A fiscal register of the cash desk.</summary>
    public partial interface ICashRegisterInfo { }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public partial class PostResult { }
    public partial class BeforeDoCheckActionResult { }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public partial class ChequeTask { }
    public partial class CashRegisterChequeExtensions { }
}

namespace Resto.Front.Api.Data.Session
{
    public partial interface ICafeSession { DateTime OpenTime { get; } }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        /// <summary>Sets the payment's sum (with no tips and no donation).</summary>
        void ChangePaymentItemSum(decimal tipsSum, decimal donationSum, decimal sum, IPaymentItem paymentItem, IOrderStub order);
    }
}

namespace Resto.Front.Api.UI
{
    public partial interface IViewManager
    {
        bool ShowOkCancelPopup(string title, string message);
    }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>Thrown by a payment system when the cashier cancelled the payment action; the host shows no error.</summary>
    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException() : base("The payment action was cancelled") { }
    }

    /// <summary>A cash session action (e.g. the Z report) went wrong.</summary>
    public class CafeSessionException : Exception
    {
        public CafeSessionException(string message) : base(message) { }
    }
}
