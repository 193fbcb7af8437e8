// Stand-in for the cash-desk host (not the real program): what the SmartKiosk plugin (008) calls (Kiosk.008.cs),
// done on the in-memory state: licence slots (a licence server: always refused), marketing sources, removal types,
// delivery orders and their cancel causes, order deletion, combos read back and deleted, printed items deleted,
// compound items' components, sizes changed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        [JsonIgnore] public ILicensingService Licensing { get; } = new RefusingLicensing();
        public List<MarketingSource> MarketingSources { get; set; } = new List<MarketingSource>();
        public List<DeliveryCancelCause> DeliveryCancelCauses { get; set; } = new List<DeliveryCancelCause>();
        public List<RemovalType> RemovalTypes { get; set; } = new List<RemovalType>();
    }

    /// <summary>The licence server's stand-in: it has no slot to give, ever.</summary>
    public class RefusingLicensing : ILicensingService
    {
        public void AcquireSlot(int moduleId, Guid consumerId)
        {
            FrontHostState.Current.Print($"[HOST] licence slot of module {moduleId} for {consumerId} refused");
            throw new InsufficientLicenseException($"No licence slot of module {moduleId} is left");
        }
    }

    public class MarketingSource : IMarketingSource
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class DeliveryCancelCause : IDeliveryCancelCause
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class RemovalType : IRemovalType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public WriteoffType WriteoffType { get; set; }
    }

    public partial class Product
    {
        public decimal? TaxPercent { get; set; }
        public string ForeignName { get; set; }
    }

    public partial class OrderModifierItem
    {
        /// <summary>The product's group when that group is some product's group modifier.</summary>
        [JsonIgnore] public IProductGroup ProductGroup =>
            FrontHostState.Current.Products.Any(p => p.GroupModifierList.Any(g => g.GroupId == ProductEntity.ParentId)) ? ProductEntity.Parent : null;
    }

    public partial class OrderProductItem
    {
        public DateTime? PrintedAt { get; set; }
        [JsonIgnore] public DateTime? PrintTime => Status == OrderItemStatus.Added ? null : PrintedAt ?? DateTime.Now;
    }

    public partial class OrderProductItem
    {
        /// <summary>The item as IOrder.Items shows it.</summary>
        [JsonIgnore] internal virtual IOrderRootItem RootItem => this;
    }

    public partial class OrderCompoundItem : IOrderCompoundItemComponentStub
    {
        /// <summary>Ids of the modifiers added to the primary component; the others are the item's common modifiers.</summary>
        public List<Guid> ComponentModifierIds { get; set; } = new List<Guid>();
        private OrderCompoundItemView _view;
        [JsonIgnore] internal override IOrderRootItem RootItem => _view ?? (_view = new OrderCompoundItemView(this));
    }

    /// <summary>A compound item as the order shows it: an IOrderCompoundItem (not a product item) over the stored item,
    /// with one component (its primary one).</summary>
    public class OrderCompoundItemView : IOrderCompoundItem, IOrderCompoundItemComponent
    {
        public OrderCompoundItemView(OrderCompoundItem entity) { Entity = entity; }
        [JsonIgnore] public OrderCompoundItem Entity { get; }
        public Guid Id => Entity.Id;
        public decimal Amount => Entity.Amount;
        public bool Deleted => Entity.Deleted;
        public OrderItemStatus Status => Entity.Status;
        public DateTime? PrintTime => Entity.PrintTime;
        public ItemComment Comment => Entity.Comment;
        public OrderItemCourse Course => Entity.Course;
        public IOrderGuestItem Guest => Entity.Guest;
        public decimal ResultSum => Entity.ResultSum;
        public decimal? TaxPercent => Entity.TaxPercent;
        public decimal Price => Entity.Price;
        public decimal Cost => Entity.Price * Entity.Amount;
        public IProductSize Size => Entity.Size;
        public IProduct Product => Entity.PrimaryComponentEntity ?? Entity.ProductEntity;
        public IOrderCompoundItemComponent PrimaryComponent => this;
        public IOrderCompoundItemComponent SecondaryComponent => null;
        public IReadOnlyList<IOrderModifierItem> CommonModifiers => Entity.AssignedModifiers.Where(m => !Entity.ComponentModifierIds.Contains(m.Id)).ToList();
        public IReadOnlyList<IOrderModifierItem> Modifiers => Entity.AssignedModifiers.Where(m => Entity.ComponentModifierIds.Contains(m.Id)).ToList();
    }

    public partial class OrderCombo : IOrderCombo
    {
        public Guid GuestId { get; set; }
        [JsonIgnore] public IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups => ItemIds;
    }

    public partial class Order
    {
        [JsonIgnore] public IReadOnlyList<IOrderCombo> Combos => ComboList;
    }

    public partial class OrderGuest : INewOrderGuestItemStub { }

    /// <summary>An order to be delivered (or taken by the client himself).</summary>
    public partial class DeliveryOrder : Order, IDeliveryOrder, INewDeliveryOrderStub
    {
        public Guid DeliveryId { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; } = DeliveryStatus.New;
        public string Phone { get; set; }
        public Guid? MarketingSourceId { get; set; }
    }

    public partial class HostOperations
    {
        public IReadOnlyList<IOrder> GetOrders() => _host.Orders.ToList<IOrder>();

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders() => _host.Orders.OfType<DeliveryOrder>().ToList();

        public IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses() => _host.DeliveryCancelCauses.ToList();

        public void CancelNewDelivery(ICredentials credentials, IDeliveryOrder order, IDeliveryCancelCause cause, string comment)
        {
            var entity = _host.Orders.OfType<DeliveryOrder>().FirstOrDefault(o => o.Id == order?.Id) ?? throw new EntityNotFoundException($"Delivery {order?.Id} not found");
            if (entity.Status != OrderStatus.New)
                throw new InvalidOperationException($"Delivery #{entity.Number} is {entity.Status}");
            entity.DeliveryStatus = DeliveryStatus.Cancelled;
            _host.Print($"[HOST] delivery #{entity.Number} cancelled: {cause?.Name}");
            _host.OrderChanged(entity);
        }

        public void DeleteOrder(ICredentials credentials, IOrder order)
        {
            var entity = _host.OrderById(order?.Id) ?? throw new EntityNotFoundException($"Order {order?.Id} not found");
            if (entity.Status != OrderStatus.New)
                throw new InvalidOperationException($"Order #{entity.Number} is {entity.Status} and cannot be deleted");
            entity.Status = OrderStatus.Deleted;
            _host.Print($"[HOST] order #{entity.Number} deleted");
            _host.OrderChanged(entity);
        }

        public byte[] TryGetProductMenuImage(IProduct product) => GetProductMenuImage(product);

        public byte[] TryGetProductGroupMenuImage(IProductGroup productGroup) => GetProductGroupMenuImage(productGroup);

        public IReadOnlyList<IMarketingSource> GetMarketingSources() => _host.MarketingSources.ToList();

        public IMarketingSource TryGetMarketingSourceById(Guid id) => _host.MarketingSources.FirstOrDefault(m => m.Id == id);

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isPaymentSystemSupportsReturn) =>
            RegisterPaymentSystem(paymentProcessor);

        public IReadOnlyList<IRemovalType> GetActiveRemovalTypes() => _host.RemovalTypes.ToList();

        public IPaymentType GetPaymentTypeById(Guid id) =>
            _host.PaymentTypes.FirstOrDefault(p => p.Id == id) ?? throw new EntityNotFoundException($"Payment type {id} not found");

        public IOrderType TryGetOrderTypeById(Guid id) => _host.OrderTypes.FirstOrDefault(t => t.Id == id);

        // The host's compound item templates carry no modifiers of their own.
        public IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => new List<ISimpleModifier>();
        public IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => new List<ISimpleModifier>();
        public IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => new List<IGroupModifier>();
        public IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => new List<IGroupModifier>();
    }

    public partial class EditSession
    {
        public INewOrderStub CreateOrder(ITable table) => (Order)CreateOrder(new[] { table }, null, false);

        public IOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, IOrderStub order, IOrderCompoundItemStub compoundItem)
        {
            AddPrimaryComponent(product, order, (INewOrderCompoundItemStub)compoundItem, null);
            return (OrderCompoundItem)compoundItem;
        }

        /// <summary>The stored compound item of a stub or of the item the order shows.</summary>
        private static OrderCompoundItem Stored(object item) => item as OrderCompoundItem ?? ((OrderCompoundItemView)item).Entity;

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderCompoundItemStub compoundItem) =>
            AddOrderModifierItem(amount, modifier, productGroup, order, (IOrderProductItemStub)Stored(compoundItem));

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderCompoundItemComponentStub component)
        {
            var item = Stored(component);
            AddOrderModifierItem(amount, modifier, productGroup, order, (IOrderProductItemStub)item);
            Change(_ => item.ComponentModifierIds.Add(item.ModifierList.Last().Id));
        }

        public void DeleteOrderModifierItem(IOrderStub order, IOrderCompoundItem compoundItem, IOrderModifierItem modifier) =>
            Change(_ => ItemOf(order, compoundItem).ModifierList.RemoveAll(m => m.Id == modifier?.Id));

        public void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderCompoundItem compoundItem, IOrderModifierItem modifier) =>
            Change(_ =>
            {
                var item = ItemOf(order, compoundItem);
                item.ModifierList.First(m => m.Id == modifier.Id).Amount = amount * item.Amount;
            });

        public void ChangeOrderCookingItemSize(IProductSize size, IOrderCookingItem item, IOrderStub order) =>
            Change(_ =>
            {
                var entity = ItemOf(order, item);
                entity.SizeEntity = _host.SizeById(size?.Id);
                entity.Price = size != null && entity.ProductEntity.SizePrices.TryGetValue(size.Id, out var price) ? price : entity.ProductEntity.Price;
            });

        public void DeleteOrderCombo(IOrderComboStub combo, IOrderStub order) =>
            Change(_ => OrderOf(order).ComboList.RemoveAll(c => c.Id == (combo as IOrderCombo)?.Id));

        public void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IEnumerable<IOrderRootItem> items) =>
            Change(_ =>
            {
                foreach (var item in items.ToList())
                {
                    var entity = ItemOf(order, item as IOrderCookingItemStub);
                    entity.Deleted = true;
                    _host.Print($"[HOST] printed item {entity.ProductEntity.Name} deleted ({writeoffOptions?.RemovalType?.Name}): {comment}");
                }
            });

        public INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime? expectedDeliverTime, string phone, object address, DateTime? dateCreated,
            IOrderType orderType, IClientStub client, object courier, string comment, bool isSelfService)
        {
            var order = new DeliveryOrder
            {
                Id = Guid.NewGuid(), DeliveryId = Guid.NewGuid(), LastChangedTerminalId = _host.HostTerminal.Id, OriginName = "Plugin", Phone = phone
            };
            if (client is IClient known)
                order.CustomerIdList.Add(known.Id);
            _newOrders[order.Id] = order;
            Change(_ =>
            {
                order.Number = number ?? (_host.Orders.Count == 0 ? 1 : _host.Orders.Max(o => o.Number) + 1);
                _host.Orders.Add(order);
            });
            SetOrderType(orderType, order);
            return order;
        }

        public void ChangeDeliveryMarketingSource(INewDeliveryOrderStub order, IMarketingSource marketingSource) =>
            Change(_ => ((DeliveryOrder)OrderOf(order)).MarketingSourceId = marketingSource?.Id);
    }
}
