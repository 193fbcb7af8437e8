// Stand-in for the cash-desk host (not the real program): the entities 003 needs (sizes and scales, order types,
// kiosk payment data, the receipt printer), loaded from the host's JSON state.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public string DescriptionForeign { get; set; }
        public ProductScale ScaleEntity { get; set; }
    }

    public partial class ProductScale : IProductScale
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ProductSize> Sizes { get; set; } = new List<ProductSize>();
    }

    public partial class ProductSize : IProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int MenuIndex { get; set; }
    }

    public partial class OrderProductItem
    {
        public ProductSize SizeEntity { get; set; }
        [JsonIgnore] public IProductSize Size => SizeEntity;
    }

    public partial class OrderType : IOrderType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public partial class Order
    {
        public OrderType OrderTypeEntity { get; set; }
        [JsonIgnore] public IOrderType OrderType => OrderTypeEntity;
    }

    public partial class PaymentType
    {
        public PaymentTypeKind Kind { get; set; }
    }

    /// <summary>Additional data of a payment item: the text the payment system stored.</summary>
    public partial class PaymentAdditionalData : IPaymentItemAdditionalData
    {
        public string Data { get; set; }
    }

    public partial class PaymentItem
    {
        public PaymentAdditionalData AdditionalDataEntity { get; set; }
        [JsonIgnore] public IPaymentItemAdditionalData AdditionalData => AdditionalDataEntity;
    }

    public partial class HostRestaurant
    {
        public string CompanyName => _host.CompanyName;
    }

    public partial class ReceiptPrinter : IReceiptPrinter
    {
        public string Name { get; set; }
    }
}
