// Stand-in for the cash-desk host's plugin API (not the real assembly): what the SmartKiosk plugin (008, the newer
// kiosk JSON-RPC server) calls beyond the members other files declare (015's Kiosk.015.cs first). Written from its
// calls; the behaviour is the in-memory host in Host/Kiosk.008.cs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        /// <summary>All orders, deleted and closed ones too (the form without arguments, as the newer API versions have it).</summary>
        IReadOnlyList<IOrder> GetOrders();
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders();
        IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses();
        void CancelNewDelivery(ICredentials credentials, IDeliveryOrder order, IDeliveryCancelCause cause, string comment);
        void DeleteOrder(ICredentials credentials, IOrder order);
        byte[] TryGetProductMenuImage(IProduct product);
        byte[] TryGetProductGroupMenuImage(IProductGroup productGroup);
        IReadOnlyList<IMarketingSource> GetMarketingSources();
        IMarketingSource TryGetMarketingSourceById(Guid id);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isPaymentSystemSupportsReturn);
        IReadOnlyList<IRemovalType> GetActiveRemovalTypes();
        IPaymentType GetPaymentTypeById(Guid id);
        IOrderType TryGetOrderTypeById(Guid id);
        IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory);
    }

    /// <summary>The host's licence slots (a licence server).</summary>
    public partial interface ILicensingService
    {
        /// <summary>Takes one slot of the module for the consumer; InsufficientLicenseException when none is left.</summary>
        void AcquireSlot(int moduleId, Guid consumerId);
    }

    public static partial class PluginContext
    {
        public static ILicensingService Licensing => Host.FrontHostState.Current.Licensing;
    }

    /// <summary>The call forms (argument order) 008 uses, over the members declared elsewhere.</summary>
    public static class SmartKioskCallForms
    {
        public static IClient TryGetClientByPhone(this IOperationService operations, ICredentials credentials, string phone) =>
            operations.TryGetClientByPhone(phone, credentials);

        public static IReadOnlyList<IClient> SearchClients(this IOperationService operations, ICredentials credentials, string value, SearchType searchType, ClientFields fields) =>
            operations.SearchClients(value, credentials, searchType, fields);
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public partial interface IPaymentItemAdditionalData : IPaymentAdditionalData { }

    public enum IikoCard51SearchScope { TransactionId, Phone, CardNumber }

    /// <summary>What a loyalty-card (iikoCard) payment carries: how to find the guest's transaction.</summary>
    public class IikoCard51PaymentItemAdditionalData : Host.PaymentAdditionalData
    {
        public IikoCard51SearchScope SearchScope { get; set; }
        public string Credential
        {
            get => Data;
            set => Data = value;
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class InsufficientLicenseException : Exception
    {
        public InsufficientLicenseException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus { Unconfirmed, New, Waiting, OnWay, Delivered, Closed, Cancelled }

    public partial interface IClient : IClientStub { }

    public partial interface IDeliveryCancelCause
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>A top-level item of an order (a product or compound item; not a modifier).</summary>
    public partial interface IOrderRootItem : IOrderItem
    {
        /// <summary>When the item was printed (sent to the kitchen); null while it is not.</summary>
        DateTime? PrintTime { get; }
    }

    public partial interface IOrder
    {
        IReadOnlyList<IOrderCombo> Combos { get; }
    }

    public partial interface IDeliveryOrder
    {
        Guid DeliveryId { get; }
        DeliveryStatus DeliveryStatus { get; }
    }

    /// <summary>Items of an order sold together at the combo's price: order item id by combo group id.</summary>
    public partial interface IOrderCombo : IOrderComboStub
    {
        Guid Id { get; }
        Guid SourceActionId { get; }
        Guid ProgramId { get; }
        string Name { get; }
        int Amount { get; }
        decimal Price { get; }
        Guid GuestId { get; }
        IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups { get; }
    }

    public partial interface IOrderModifierItem
    {
        /// <summary>The modifier group of a group modifier; null for a simple modifier.</summary>
        IProductGroup ProductGroup { get; }
    }

    public enum WriteoffType { None, Cafe, Waiter, User }

    public partial interface IRemovalType
    {
        Guid Id { get; }
        string Name { get; }
        WriteoffType WriteoffType { get; }
    }

    /// <summary>How deleting printed items writes them off.</summary>
    public class WriteoffOptions
    {
        private WriteoffOptions(IRemovalType removalType) { RemovalType = removalType; }
        public IRemovalType RemovalType { get; }
        public static WriteoffOptions WithoutWriteoff(IRemovalType removalType) => new WriteoffOptions(removalType);
    }

    public partial interface IOrderCookingItem : IOrderRootItem { }

    public partial interface IOrderCompoundItem : IOrderCompoundItemStub { }

    public partial interface IOrderCompoundItemComponent : IOrderCompoundItemComponentStub { }

    /// <summary>A marketing source (where a guest heard of the restaurant).</summary>
    public partial interface IMarketingSource
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>A template's own amounts for a modifier of its products (a group when Product is null).</summary>
    public partial interface ITemplatedModifierParams
    {
        IProduct Product { get; }
        IProductGroup ProductGroup { get; }
        int? MinimumAmount { get; }
        int? MaximumAmount { get; }
        int DefaultAmount { get; }
        int FreeOfChargeAmount { get; }
    }

    public partial interface IProduct
    {
        decimal? TaxPercent { get; }
        string ForeignName { get; }
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public partial interface IOrderCompoundItemStub : IOrderCookingItemStub { }
    public partial interface INewOrderCompoundItemStub : IOrderCompoundItemStub { }
    public partial interface IOrderCompoundItemComponentStub { }
    public partial interface INewDeliveryOrderStub : INewOrderStub { }
    public partial interface INewOrderGuestItemStub : IOrderGuestItemStub { }
    public partial interface IOrderComboStub { }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        INewOrderStub CreateOrder(ITable table);
        IOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, IOrderStub order, IOrderCompoundItemStub compoundItem);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderCompoundItemStub compoundItem);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderCompoundItemComponentStub component);
        void DeleteOrderModifierItem(IOrderStub order, IOrderCompoundItem compoundItem, IOrderModifierItem modifier);
        void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderCompoundItem compoundItem, IOrderModifierItem modifier);
        void ChangeOrderCookingItemSize(IProductSize size, IOrderCookingItem item, IOrderStub order);
        void DeleteOrderCombo(IOrderComboStub combo, IOrderStub order);
        void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrderStub order, IEnumerable<IOrderRootItem> items);
        INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime? expectedDeliverTime, string phone, object address, DateTime? dateCreated,
            IOrderType orderType, IClientStub client, object courier, string comment, bool isSelfService);
        void ChangeDeliveryMarketingSource(INewDeliveryOrderStub order, IMarketingSource marketingSource);
    }
}
