// Stand-in for the cash-desk host (not the real program): the catalogue tree (product groups with their parents, menu
// indexes and images, group modifiers) and the notifications of catalogue and stop-list changes, on the in-memory state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        public List<ProductGroup> ProductGroups { get; set; } = new List<ProductGroup>();

        public ProductGroup GroupById(Guid? id) => ProductGroups.FirstOrDefault(g => g.Id == id);

        /// <summary>Sets the product's remaining amount (null: off the stop list) and tells the plugins.</summary>
        public void SetRemainingAmount(Product product, decimal? amount)
        {
            if (amount == null)
                StopList.Remove(product.Id);
            else
                StopList[product.Id] = amount.Value;
            Notifications.ProductsRemainingAmountsChangedSubject.OnNext(new VoidValue());
        }

        /// <summary>Tells the plugins that the product (and, if given, its group) changed.</summary>
        public void ProductEdited(Product product) => Notifications.ProductChangedSubject.OnNext(product);

        public void GroupEdited(ProductGroup group) =>
            Notifications.ProductGroupChangedSubject.OnNext(new EntityChangedEventArgs<IProductGroup>(EntityEventType.Updated, group));
    }

    public partial class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public int MenuIndex { get; set; }
        /// <summary>The menu image in base64, or null.</summary>
        public string MenuImage { get; set; }
        [JsonIgnore] public bool HasMenuImage => MenuImage != null;
    }

    /// <summary>A group of modifiers of a product: the products of the group, chosen within the amounts.</summary>
    public partial class GroupModifier : IGroupModifier
    {
        public Guid GroupId { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; } = 1;
        public int FreeOfChargeAmount { get; set; }
        [JsonIgnore] public IProductGroup ProductGroup => FrontHostState.Current.GroupById(GroupId);
        [JsonIgnore] public IReadOnlyList<IChildModifier> Items => FrontHostState.Current.Products.Where(p => p.ParentId == GroupId).ToList();
    }

    public partial class Product
    {
        public Guid? ParentId { get; set; }
        public List<GroupModifier> GroupModifierList { get; set; } = new List<GroupModifier>();
        [JsonIgnore] public IProductGroup Parent => FrontHostState.Current.GroupById(ParentId);

        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IPriceCategory priceCategory) => GroupModifierList;
    }

    public partial class HostOperations
    {
        public IReadOnlyList<IProductGroup> GetProductGroups() => _host.ProductGroups.ToList();
        public IProductGroup TryGetProductGroupById(Guid id) => _host.GroupById(id);
        public IProductGroup GetProductGroupById(Guid id) => TryGetProductGroupById(id) ?? throw new EntityNotFoundException($"Product group {id} not found");
        public IProductGroup TryGetParentByProductGroup(IProductGroup productGroup) => _host.GroupById(_host.GroupById(productGroup?.Id)?.ParentId);
        public IProductGroup TryGetParentByProduct(IProduct product) => _host.GroupById(_host.Products.FirstOrDefault(p => p.Id == product?.Id)?.ParentId);

        public byte[] GetProductGroupMenuImage(IProductGroup productGroup)
        {
            var image = _host.GroupById(productGroup?.Id)?.MenuImage;
            return image == null ? null : Convert.FromBase64String(image);
        }
    }

    public partial class HostNotifications
    {
        public Subject<VoidValue> ProductsRemainingAmountsChangedSubject { get; } = new Subject<VoidValue>();
        public Subject<IProduct> ProductChangedSubject { get; } = new Subject<IProduct>();
        public Subject<EntityChangedEventArgs<IProductGroup>> ProductGroupChangedSubject { get; } = new Subject<EntityChangedEventArgs<IProductGroup>>();

        public IObservable<VoidValue> ProductsRemainingAmountsChanged => ProductsRemainingAmountsChangedSubject;
        public IObservable<IProduct> ProductChanged => ProductChangedSubject;
        public IObservable<EntityChangedEventArgs<IProductGroup>> ProductGroupChanged => ProductGroupChangedSubject;

        public IDisposable SubscribeOnCafeSessionOpening(Action<IReceiptPrinter, IViewManager> handler) =>
            CafeSessionOpening.Subscribe(t => handler(t.printer, t.vm));

        public IDisposable SubscribeOnCafeSessionClosing(Action<IReceiptPrinter, IViewManager> handler) =>
            CafeSessionClosing.Subscribe(t => handler(t.printer, t.vm));
    }
}

namespace Resto.Front.Api
{
    public static class ProductGroupExtensions
    {
        /// <summary>The products whose parent is the group.</summary>
        public static IReadOnlyList<IProduct> GetChildProducts(this IProductGroup group, IOperationService operations) =>
            operations.GetActiveProducts().Where(p => operations.TryGetParentByProduct(p)?.Id == group.Id).ToList();
    }
}
