// Stand-in for the cash-desk host's plugin API (not the real assembly): what the kiosk plugin (015, the kiosks'
// JSON-RPC server) calls beyond the members other files declare: the catalogue (groups, modifiers, sizes, images,
// remaining amounts), kiosk orders (compound items, combos, printing, cooking, prepayments), plugin settings written
// back, plugins-menu buttons and the notifications it follows. Written from its calls; the behaviour is the in-memory
// host in Host/Kiosk.015.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public partial interface IIntegrationService
    {
        IDisposable AddButton(Button button);
        /// <summary>Stores the records (each replaces the one with its id and key).</summary>
        void UpdatePluginSettings(List<IPluginSettings> settings);
    }

    public partial interface IOperationService
    {
        CultureInfo GetHostTerminalCultureInfo();
        /// <summary>Products with a remaining amount (stop list) and the amount.</summary>
        Dictionary<IProduct, decimal> GetProductsRemainingAmounts();
        /// <summary>Ids of the products on sale at this terminal.</summary>
        List<Guid> GetVisibleProducts();
        bool CheckProductVisibility(IProduct product);
        /// <summary>The menu image, or null.</summary>
        byte[] GetProductMenuImage(IProduct product);
        IProductGroup GetProductGroupById(Guid id);
        IProductGroup TryGetParentByProduct(IProduct product);
        byte[] GetProductGroupMenuImage(IProductGroup productGroup);
        IReadOnlyList<IProductSize> TryGetDisabledSizesByProduct(IProduct product);
        IProductSize TryGetProductSizeById(Guid id);
        decimal GetPrice(IProduct product, IProductSize size, IPriceCategory priceCategory, DateTime time);
        IReadOnlyList<ITable> GetVisibleTables();
        /// <summary>Prints the items' kitchen tickets; they become Printed.</summary>
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        /// <summary>Pays the order with its payments and closes it.</summary>
        void PayOrder(ICredentials credentials, IOrder order);
    }

    public partial interface INotificationService
    {
        IDisposable SubscribeOnCafeSessionOpening(Action<IReceiptPrinter, IViewManager> handler);
        IDisposable SubscribeOnCafeSessionClosing(Action<IReceiptPrinter, IViewManager> handler);
        IObservable<VoidValue> ProductsRemainingAmountsChanged { get; }
        IObservable<IProduct> ProductChanged { get; }
        IObservable<EntityChangedEventArgs<IProductGroup>> ProductGroupChanged { get; }
    }

    /// <summary>The value of a notification that carries none.</summary>
    public struct VoidValue { }
}

namespace Resto.Front.Api.UI
{
    /// <summary>A plugins-menu button and what it does when pressed.</summary>
    public partial class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }
        public Action<IViewManager, IReceiptPrinter> Callback { get; }
    }
}

namespace Resto.Front.Api.Data.Settings
{
    public partial class TextBox
    {
        public TextBox() { }

        public TextBox(string key, string value, string labelText, bool isReadonly, int maxLength)
        {
            Key = key;
            Value = value;
            LabelText = labelText;
            IsReadonly = isReadonly;
            MaxLength = maxLength;
        }

        public int MaxLength { get; set; }
    }

    /// <summary>A settings record a plugin writes: its id, key (null: the id) and settings.</summary>
    public partial class PluginSettings : IPluginSettings
    {
        public PluginSettings(Guid id, Guid? pluginKey, int version, List<ISetting> settings)
        {
            Id = id;
            PluginKey = pluginKey ?? id;
            Version = version;
            Settings = settings;
        }

        public Guid Id { get; }
        public Guid PluginKey { get; }
        public int Version { get; }
        public List<ISetting> Settings { get; }
        public IList<ISetting> GetSettings() => Settings;
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public enum ProductType { Dish, Good, Modifier, Service, Rate }

    public partial interface IProduct
    {
        ProductType Type { get; }
        string Description { get; }
        int MenuIndex { get; }
        bool HasMenuImage { get; }
        IProductCategory Category { get; }
        /// <summary>The compound item template (pizza halves...), or null.</summary>
        ICompoundItemTemplate Template { get; }
    }

    public partial interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public partial interface ICompoundItemTemplate
    {
        Guid Id { get; }
        string Name { get; }
        IProductScale Scale { get; }
    }

    public partial interface IProductGroup
    {
        int MenuIndex { get; }
        bool HasMenuImage { get; }
    }

    public partial interface IProductScale
    {
        string Name { get; }
        /// <summary>Null when the scale has none.</summary>
        IProductSize DefaultSize { get; }
    }

    public partial interface IProductSize
    {
        string KitchenName { get; }
    }

    public partial interface ISimpleModifier
    {
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        int DefaultAmount { get; }
        int FreeOfChargeAmount { get; }
        bool AmountIndependentOfParentAmount { get; }
    }

    public partial interface IChildModifier
    {
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        int DefaultAmount { get; }
        int FreeOfChargeAmount { get; }
        bool AmountIndependentOfParentAmount { get; }
        bool HideIfDefaultAmount { get; }
    }

    public partial interface IGroupModifier
    {
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        int FreeOfChargeAmount { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IOrderItem
    {
        OrderItemStatus Status { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    /// <summary>What a plugin stores with an external payment: its own text (CustomData).</summary>
    public partial class ExternalPaymentItemAdditionalData : Host.PaymentAdditionalData, IPaymentAdditionalData
    {
        public string CustomData
        {
            get => Data;
            set => Data = value;
        }
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>A compound item (e.g. pizza from a template) made in an edit session.</summary>
    public partial interface INewOrderCompoundItemStub : IOrderCookingItemStub { }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        void ChangeOrderOriginName(string originName, IOrderStub order);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size, OrderItemCourse course);
        INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size);
        void AddPrimaryComponent(IProduct product, IOrderStub order, INewOrderCompoundItemStub compoundItem, IProductSize size);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, INewOrderCompoundItemStub compoundItem);
        /// <summary>Binds the items (by combo group id) into a combo sold at the price.</summary>
        void AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId,
            IReadOnlyDictionary<Guid, IOrderCookingItemStub> items, IOrderStub order, IOrderGuestItemStub guest);
    }
}
