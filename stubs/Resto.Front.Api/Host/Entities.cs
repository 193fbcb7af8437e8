// Stand-in for the cash-desk host (not the real program): the host's entities, loaded from its JSON state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public partial class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class User : IUser, ICredentials
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    public partial class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public decimal Price { get; set; }
        /// <summary>Name of the section the product is cooked in.</summary>
        public string CookingPlace { get; set; }
    }

    public partial class Section : IRestaurantSection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsAutomatic { get; set; }
        public decimal Percent { get; set; }
    }

    public partial class DiscountItem : IDiscountItem
    {
        public DiscountType Type { get; set; }
        [JsonIgnore] public IDiscountType DiscountType => Type;
    }

    public partial class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public string ExternalNumber { get; set; }
        public Guid LastChangedTerminalId { get; set; }
        public List<OrderProductItem> ItemList { get; set; } = new List<OrderProductItem>();
        public List<DiscountItem> DiscountList { get; set; } = new List<DiscountItem>();
        public Dictionary<string, string> ExternalDataMap { get; set; } = new Dictionary<string, string>();

        /// <summary>Items deleted before they were printed leave the order; a compound item shows as an IOrderCompoundItem.</summary>
        [JsonIgnore] public IReadOnlyList<IOrderRootItem> Items => ItemList.Where(i => !i.Deleted || i.PrintTime != null).Select(i => i.RootItem).ToList();
        [JsonIgnore] public IReadOnlyList<IDiscountItem> Discounts => DiscountList;
        [JsonIgnore] public IReadOnlyDictionary<string, string> ExternalData => ExternalDataMap;

        /// <summary>Sum of the items (with their modifiers; a combo's items at the combo's price) less the percent discounts
        /// and the flexible-sum discounts.</summary>
        [JsonIgnore] public decimal ResultSum
        {
            get
            {
                var inCombo = ComboList.SelectMany(c => c.ItemIds.Values).ToList();
                var sum = ItemList.Where(i => !i.Deleted).Sum(i => (inCombo.Contains(i.Id) ? 0 : i.Price * i.Amount) + i.AssignedModifiers.Sum(m => m.ResultSum))
                    + ComboList.Sum(c => c.Price * c.Amount);
                var percent = Math.Min(100m, DiscountList.Sum(d => d.Type.Percent));
                return sum - Math.Round(sum * percent / 100m, 2) - DiscountList.Where(d => d.Type.DiscountByFlexibleSum).Sum(d => d.DiscountSum);
            }
        }
    }

    public partial class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; }
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public decimal Price { get; set; }
        public Product ProductEntity { get; set; }
        [JsonIgnore] public IProduct Product => ProductEntity;
        [JsonIgnore] public decimal ResultSum => Price * Amount;
    }

    public partial class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public Guid BaseOrderId { get; set; }
        public List<KitchenOrderCookingItem> ItemList { get; set; } = new List<KitchenOrderCookingItem>();
        [JsonIgnore] public IReadOnlyList<IKitchenOrderCookingItem> Items => ItemList;
    }

    public partial class KitchenOrderCookingItem : IKitchenOrderCookingItem
    {
        public Guid Id { get; set; }
        public bool Deleted { get; set; }
        public Section Section { get; set; }
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
        public Product ProductEntity { get; set; }
        [JsonIgnore] public IRestaurantSection Kitchen => Section;
        [JsonIgnore] public IProduct Product => ProductEntity;
    }
}
