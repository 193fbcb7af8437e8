// Stand-in for the cash-desk host's plugin API (not the real assembly): printing, product sizes, order types and
// kiosk payments with additional data, as 003 calls them (notifications, custom data, payments and scales are in
// Remarked.019.cs). The in-memory host implements them in Host/*.003.cs.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        IReadOnlyList<IProductSize> GetProductSizes();
        /// <summary>The host terminal's receipt printer, or null when it has none.</summary>
        IReceiptPrinter TryGetReceiptChequePrinter(bool flag);
        /// <summary>Prints the document (doc markup: center, np, qrcode...) on the printer.</summary>
        void Print(IReceiptPrinter printer, XElement document, bool flag);
    }

    public partial interface IReceiptPrinter : Data.Print.IPrinter { }
}

namespace Resto.Front.Api.Data.Print
{
    public partial interface IPrinter
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IRestaurant
    {
        string Name { get; }
        string CompanyName { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProduct
    {
        string DescriptionForeign { get; }
    }

    public partial interface IProductSize
    {
        int MenuIndex { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderServiceTypes
    {
        Common,
        ServeAtTables,
        DeliveryByCourier,
        DeliveryByClient
    }

    public partial interface IOrderType
    {
        Guid Id { get; }
        string Name { get; }
        OrderServiceTypes OrderServiceType { get; }
    }

    public partial interface IOrder
    {
        /// <summary>Null for an order without a type.</summary>
        IOrderType OrderType { get; }
    }

    public partial interface IOrderProductItem
    {
        /// <summary>Null for a product without sizes.</summary>
        IProductSize Size { get; }
    }

    public partial interface IOrderCompoundItem
    {
        IProductSize Size { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        NonCash,
        Other,
        FiscalAlternateCard,
        External,
        ExternalIntegration,
        Kiosk
    }

    public partial interface IPaymentType
    {
        PaymentTypeKind Kind { get; }
    }

    /// <summary>Data the payment system stored with a payment item.</summary>
    public partial interface IPaymentItemAdditionalData { }

    public partial interface IPaymentItem
    {
        /// <summary>Null when the payment carries none.</summary>
        IPaymentItemAdditionalData AdditionalData { get; }
    }
}
