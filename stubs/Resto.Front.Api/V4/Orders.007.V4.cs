// Stand-in for version 4 of the cash-desk host's plugin API and for the host's framework helpers (Resto.Framework.*),
// not the real assemblies: the payment types, an order's payments, the write-off payment's data, and the UI, image and
// string helpers that 007's OrderChangedSubscriber calls. Written from its calls; the behaviour is the in-memory host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using V4 = Resto.Front.Api.V4;
using V4Payments = Resto.Front.Api.V4.Data.Payments;

namespace Resto.Front.Api.V4
{
    public partial interface IOperationService
    {
        /// <summary>All payment types of the host, disabled ones included.</summary>
        new IReadOnlyList<V4Payments.IPaymentType> GetPaymentTypes();
    }
}

namespace Resto.Front.Api.V4.Data.Orders
{
    public static partial class OrderExtensions
    {
        /// <summary>The order's payments as the host holds them now.</summary>
        public static IReadOnlyList<V4Payments.IPaymentItem> GetPayments(this IOrder order, IOperationService operations) =>
            operations.GetOrderById(order.Id).Payments.OfType<V4Payments.IPaymentItem>().ToList();
    }
}

namespace Resto.Front.Api.V4.Data.Payments
{
    public partial interface IPaymentType : Resto.Front.Api.Data.Payments.IPaymentType { }

    public partial interface IPaymentItem
    {
        new IPaymentType Type { get; }
    }

    /// <summary>The data of a write-off payment: the reason the cashier chose for it.</summary>
    public class WriteoffPaymentItemAdditionalData : Host.PaymentAdditionalData
    {
        public string Reason { get; set; }
    }
}

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        IReadOnlyList<V4Payments.IPaymentType> V4.IOperationService.GetPaymentTypes() => _host.PaymentTypes.ToList<V4Payments.IPaymentType>();
    }

    public partial class PaymentType : V4Payments.IPaymentType { }

    public partial class PaymentItem
    {
        V4Payments.IPaymentType V4Payments.IPaymentItem.Type => PaymentType;
    }
}

namespace Resto.Framework.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }
}

namespace Resto.Framework.Common
{
    public static class UiDispatcher
    {
        /// <summary>Runs the action on the host's UI thread; FrontHost has no UI thread, so it runs on the caller's.</summary>
        public static void Execute(Action action) => action();
    }
}

namespace Resto.Framework.Common.Helpers
{
    public static class ImageHelper
    {
        public static Image FromBase64String(string base64) => Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
