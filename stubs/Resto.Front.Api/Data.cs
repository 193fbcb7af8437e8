// Stand-in for the cash-desk host's plugin API (not the real assembly): the data the host hands to plugins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        /// <summary>The bill is printed: the same state as Bill.</summary>
        PRINTED = Bill,
        Closed,
        Deleted
    }

    public partial interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        string ExternalNumber { get; }
        Guid LastChangedTerminalId { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyDictionary<string, string> ExternalData { get; }
        decimal ResultSum { get; }
    }

    public partial interface IOrderItem
    {
        Guid Id { get; }
        decimal Amount { get; }
        bool Deleted { get; }
    }

    public partial interface IOrderProductItem : IOrderItem
    {
        Resto.Front.Api.Data.Assortment.IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
    }

    public partial interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
        bool IsAutomatic { get; }
    }

    public partial interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public static partial class OrderExtensions
    {
        /// <summary>The value stored under the key, or null.</summary>
        public static string TryGetOrderExternalDataByKey(this IOrder order, string key) =>
            order.ExternalData.TryGetValue(key, out var value) ? value : null;
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public partial interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        decimal Price { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle = 0,
        Sent = 1,
        Processing1 = 2,
        Processing2 = 3,
        Processing3 = 4,
        Processing4 = 5,
        Served = 6
    }

    public partial interface IKitchenOrder
    {
        Guid Id { get; }
        int Number { get; }
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }

    public partial interface IKitchenOrderCookingItem
    {
        Guid Id { get; }
        bool Deleted { get; }
        Resto.Front.Api.Data.Organization.IRestaurantSection Kitchen { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
        Resto.Front.Api.Data.Assortment.IProduct Product { get; }
    }

    public partial interface IKitchenOrderModifierItem
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public partial interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    /// <summary>A cooking place (kitchen, bar...).</summary>
    public partial interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
    }
}
