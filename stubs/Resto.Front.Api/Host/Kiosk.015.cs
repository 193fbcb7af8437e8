// Stand-in for the cash-desk host (not the real program): what the kiosk plugin (015) calls (Kiosk.015.cs), done on
// the in-memory state: catalogue details (types, templates, sizes, images, visibility, stop list), kiosk orders
// (origin, courses, compound items, combos, kitchen tickets, cooking, prepayments through the payment system, paying),
// plugin settings written to the shared settings file, plugins-menu buttons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        public List<ProductCategory> ProductCategories { get; set; } = new List<ProductCategory>();
        public List<CompoundItemTemplate> CompoundItemTemplates { get; set; } = new List<CompoundItemTemplate>();
        /// <summary>Ids of the tables shown at this terminal (empty: all tables).</summary>
        public List<Guid> VisibleTableIds { get; set; } = new List<Guid>();

        public ProductSize SizeById(Guid? id) =>
            Products.Where(p => p.ScaleEntity != null).SelectMany(p => p.ScaleEntity.Sizes)
                .Concat(CompoundItemTemplates.Where(t => t.ScaleEntity != null).SelectMany(t => t.ScaleEntity.Sizes))
                .FirstOrDefault(s => s.Id == id);
    }

    public partial class Product
    {
        public ProductType Type { get; set; }
        public string Description { get; set; }
        public int MenuIndex { get; set; }
        /// <summary>The menu image in base64, or null.</summary>
        public string MenuImage { get; set; }
        public Guid? CategoryId { get; set; }
        public Guid? TemplateId { get; set; }
        /// <summary>False: not on sale at this terminal.</summary>
        public bool Visible { get; set; } = true;
        public List<Guid> DisabledSizeIds { get; set; } = new List<Guid>();
        /// <summary>Price by size id (a size not listed costs Price).</summary>
        public Dictionary<Guid, decimal> SizePrices { get; set; } = new Dictionary<Guid, decimal>();
        // The amounts when the product is a modifier of another.
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; } = 1;
        public int DefaultAmount { get; set; }
        public int FreeOfChargeAmount { get; set; }
        public bool AmountIndependentOfParentAmount { get; set; }
        public bool HideIfDefaultAmount { get; set; }

        [JsonIgnore] public bool HasMenuImage => MenuImage != null;
        [JsonIgnore] public IProductCategory Category => FrontHostState.Current.ProductCategories.FirstOrDefault(c => c.Id == CategoryId);
        [JsonIgnore] public ICompoundItemTemplate Template => FrontHostState.Current.CompoundItemTemplates.FirstOrDefault(t => t.Id == TemplateId);
    }

    public partial class ProductCategory : IProductCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class CompoundItemTemplate : ICompoundItemTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ProductScale ScaleEntity { get; set; }
        [JsonIgnore] public IProductScale Scale => ScaleEntity;
    }

    public partial class ProductScale
    {
        public Guid? DefaultSizeId { get; set; }
        [JsonIgnore] public IProductSize DefaultSize => Sizes.FirstOrDefault(s => s.Id == DefaultSizeId);
    }

    public partial class ProductSize
    {
        public string KitchenName { get; set; }
    }

    /// <summary>A compound item of an order: its template product, with the primary component's product.</summary>
    public partial class OrderCompoundItem : OrderProductItem, INewOrderCompoundItemStub
    {
        public Product PrimaryComponentEntity { get; set; }
    }

    /// <summary>Items of an order sold together as a combo, at the combo's price.</summary>
    public partial class OrderCombo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
        public Guid SourceActionId { get; set; }
        public Guid ProgramId { get; set; }
        /// <summary>Order item id by combo group id.</summary>
        public Dictionary<Guid, Guid> ItemIds { get; set; } = new Dictionary<Guid, Guid>();
    }

    public partial class Order
    {
        public List<OrderCombo> ComboList { get; set; } = new List<OrderCombo>();
    }

    public partial class HostOperations
    {
        public CultureInfo GetHostTerminalCultureInfo() => CultureInfo.GetCultureInfo(_host.Culture);

        public Dictionary<IProduct, decimal> GetProductsRemainingAmounts() =>
            _host.StopList.Select(s => (product: _host.Products.FirstOrDefault(p => p.Id == s.Key), amount: s.Value))
                .Where(s => s.product != null).ToDictionary(s => (IProduct)s.product, s => s.amount);

        public List<Guid> GetVisibleProducts() => _host.Products.Where(p => p.Visible).Select(p => p.Id).ToList();

        public bool CheckProductVisibility(IProduct product) => _host.Products.Any(p => p.Id == product?.Id && p.Visible);

        public byte[] GetProductMenuImage(IProduct product)
        {
            var image = _host.Products.FirstOrDefault(p => p.Id == product?.Id)?.MenuImage;
            return image == null ? null : Convert.FromBase64String(image);
        }

        public IReadOnlyList<IProductSize> TryGetDisabledSizesByProduct(IProduct product) =>
            (_host.Products.FirstOrDefault(p => p.Id == product?.Id)?.DisabledSizeIds ?? new List<Guid>())
                .Select(id => (IProductSize)_host.SizeById(id)).Where(s => s != null).ToList();

        public IProductSize TryGetProductSizeById(Guid id) => _host.SizeById(id);

        public decimal GetPrice(IProduct product, IProductSize size, IPriceCategory priceCategory, DateTime time)
        {
            var entity = _host.Products.FirstOrDefault(p => p.Id == product?.Id) ?? throw new EntityNotFoundException($"Product {product?.Id} not found");
            return size != null && entity.SizePrices.TryGetValue(size.Id, out var price) ? price : entity.Price;
        }

        public IReadOnlyList<ITable> GetVisibleTables() =>
            _host.AllTables.Where(t => _host.VisibleTableIds.Count == 0 || _host.VisibleTableIds.Contains(t.Id)).ToList();

        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            var entity = Editable(order, credentials);
            var ids = new HashSet<Guid>(items.Where(i => i != null).Select(i => i.Id));
            foreach (var item in entity.ItemList.Where(i => ids.Contains(i.Id) && i.Status == OrderItemStatus.Added))
            {
                item.Status = OrderItemStatus.Printed;
                _host.Print($"[PRINT kitchen] order #{entity.Number}: {item.ProductEntity.Name} x{item.Amount}");
            }
            _host.OrderChanged(entity);
        }

        public void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            var entity = Editable(order, credentials);
            var ids = new HashSet<Guid>(items.Where(i => i != null).Select(i => i.Id));
            foreach (var item in entity.ItemList.Where(i => ids.Contains(i.Id)))
                item.Status = OrderItemStatus.CookingStarted;
            var kitchenOrder = _host.SendToKitchen(entity);
            _host.Print($"[HOST] kitchen order #{kitchenOrder.Number}: {kitchenOrder.ItemList.Count} items");
            _host.OrderChanged(entity);
        }

        public void PayOrder(ICredentials credentials, IOrder order)
        {
            var entity = Editable(order, credentials);
            var rest = entity.ResultSum - entity.PaymentList.Where(p => p.Status == PaymentStatus.Processed).Sum(p => p.Sum);
            if (rest > 0 && entity.PaymentList.All(p => p.Status == PaymentStatus.Processed))
                throw new InvalidOperationException($"Order #{entity.Number} is not paid in full: {rest} left");
            _host.PayOrder(entity);
        }

        public IDisposable AddButton(Button button)
        {
            var entry = (button.Caption, new Action<IViewManager>(vm => button.Callback(vm, TryGetReceiptChequePrinter(false))));
            _host.PluginsMenuButtons.Add(entry);
            return Disposable.Create(() => _host.PluginsMenuButtons.Remove(entry));
        }

        /// <summary>Writes each record to the shared settings file (replacing the one with its id and key).</summary>
        public void UpdatePluginSettings(List<IPluginSettings> settings)
        {
            lock (_host)
            {
                var records = File.Exists(_host.SettingsFile) ? JArray.Parse(File.ReadAllText(_host.SettingsFile)) : new JArray();
                foreach (var record in settings.OfType<PluginSettings>())
                {
                    foreach (var old in records.Where(r => (Guid)r["Id"] == record.Id && (Guid)r["PluginKey"] == record.PluginKey).ToList())
                        old.Remove();
                    var raw = new JArray(record.Settings.Select(s =>
                    {
                        var item = JObject.FromObject(s);
                        item.AddFirst(new JProperty("Type", s.GetType().Name));
                        return item;
                    }));
                    records.Add(new JObject
                    {
                        ["Id"] = record.Id, ["PluginKey"] = record.PluginKey, ["Name"] = record.Settings.FirstOrDefault()?.Key,
                        ["RawValue"] = raw.ToString(Formatting.None), ["Deleted"] = false, ["DeletedDate"] = null, ["Created"] = DateTime.Now
                    });
                    _host.Print($"[HOST] plugin settings saved: key {record.PluginKey}");
                }
                // Written aside and swapped in, so a reader never sees a half-written file.
                var written = _host.SettingsFile + ".015.tmp";
                File.WriteAllText(written, records.ToString(Formatting.Indented));
                if (File.Exists(_host.SettingsFile))
                    File.Replace(written, _host.SettingsFile, null);
                else
                    File.Move(written, _host.SettingsFile);
            }
        }
    }

    public partial class EditSession
    {
        public void ChangeOrderOriginName(string originName, IOrderStub order) => Change(_ => OrderOf(order).OriginName = originName);

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest) =>
            AddOrderProductItem(amount, product, order, guest, null);

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size, OrderItemCourse course)
        {
            var item = (OrderProductItem)AddOrderProductItem(amount, product, order, guest, size);
            item.Course = course;
            item.SizeEntity = _host.SizeById(size?.Id);
            return item;
        }

        public INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size)
        {
            var productEntity = _host.Products.FirstOrDefault(p => p.Id == product?.Id) ?? throw new EntityNotFoundException($"Product {product?.Id} not found");
            if (productEntity.Template == null)
                throw new InvalidOperationException($"{productEntity.Name} has no compound item template");
            var item = new OrderCompoundItem
            {
                Id = Guid.NewGuid(), ProductEntity = productEntity, Amount = 1, SizeEntity = _host.SizeById(size?.Id),
                Price = size != null && productEntity.SizePrices.TryGetValue(size.Id, out var price) ? price : productEntity.Price,
                GuestId = (guest as OrderGuest)?.Id ?? Guid.Empty
            };
            Change(_ => OrderOf(order).ItemList.Add(item));
            return item;
        }

        public void AddPrimaryComponent(IProduct product, IOrderStub order, INewOrderCompoundItemStub compoundItem, IProductSize size) =>
            Change(_ =>
            {
                OrderOf(order);
                ((OrderCompoundItem)compoundItem).PrimaryComponentEntity = _host.Products.FirstOrDefault(p => p.Id == product?.Id)
                    ?? throw new EntityNotFoundException($"Product {product?.Id} not found");
            });

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, INewOrderCompoundItemStub compoundItem) =>
            AddOrderModifierItem(amount, modifier, productGroup, order, (IOrderProductItemStub)compoundItem);

        public void AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId,
            IReadOnlyDictionary<Guid, IOrderCookingItemStub> items, IOrderStub order, IOrderGuestItemStub guest) =>
            Change(_ =>
            {
                var entity = OrderOf(order);
                var combo = new OrderCombo { Id = id, Name = name, Amount = amount, Price = price, SourceActionId = sourceActionId, ProgramId = programId };
                foreach (var item in items)
                {
                    var orderItem = entity.ItemList.FirstOrDefault(i => i == item.Value)
                        ?? throw new InvalidOperationException($"Combo {name}: item of group {item.Key} is not in the order");
                    combo.ItemIds[item.Key] = orderItem.Id;
                }
                entity.ComboList.Add(combo);
            });
    }
}

namespace Resto.Front.Api
{
    /// <summary>The call forms (argument order and counts) 015 uses, over the members declared elsewhere.</summary>
    public static class KioskCallForms
    {
        public static IEntitiesSubmittedEvent SubmitChanges(this IOperationService operations, ICredentials credentials, IEditSession session) =>
            operations.SubmitChanges(session, credentials);

        public static bool AddClientToOrder(this IOperationService operations, ICredentials credentials, IOrder order, IClient client) =>
            operations.AddClientToOrder(order, client, credentials);

        public static IReadOnlyList<IPaymentType> GetActivePaymentTypes(this IOperationService operations, IPaymentProcessor processor) =>
            operations.GetActivePaymentTypes(processor.PaymentSystemKey);

        public static IReadOnlyList<IClient> SearchClients(this IOperationService operations, string value, SearchType searchType) =>
            operations.SearchClients(value, operations.GetDefaultCredentials(), searchType, ClientFields.Name | ClientFields.Phone | ClientFields.CardNumber);

        /// <summary>Adds the payment with the plugin's data kept on it.</summary>
        public static IPaymentItem AddExternalPaymentItem(this IOperationService operations, decimal sum, bool isProcessed,
            IPaymentAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            var item = (PaymentItem)operations.AddExternalPaymentItem(sum, false, additionalData, null, paymentType, order, credentials);
            item.AdditionalDataEntity = additionalData as PaymentAdditionalData;
            if (isProcessed)
                item.Status = PaymentStatus.Processed;
            return item;
        }

        /// <summary>Processes the prepayment: its payment system (if a plugin's) pays it first.</summary>
        public static void ProcessPrepay(this IOperationService operations, ICredentials credentials, IOrder order, IPaymentItem paymentItem, object pointOfSale)
        {
            var host = FrontHostState.Current;
            var processor = host.PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == paymentItem.Type?.PaymentSystemKey);
            processor?.Pay(paymentItem.Sum, order, paymentItem, Guid.NewGuid(), null, credentials as IUser, operations,
                operations.TryGetReceiptChequePrinter(false), host.Operations.ViewManager, null);
            operations.ProcessPrepay(order, paymentItem, credentials);
            host.Print($"[HOST] prepayment {paymentItem.Type?.Name} {paymentItem.Sum} processed");
        }
    }
}
