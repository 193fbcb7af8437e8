// Stand-in for the cash-desk host (not the real program): the reserves, clients, halls and tables, payments and
// the order parts the reservation/loyalty plugin (019) reads, kept in the in-memory host and its JSON state.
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
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        [JsonIgnore] public HostNotifications Notifications => _notifications ?? (_notifications = new HostNotifications());
        private HostNotifications _notifications;

        public List<Section> Halls { get; set; } = new List<Section>();
        public List<Reserve> Reserves { get; set; } = new List<Reserve>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public Dictionary<string, string> CustomData { get; set; } = new Dictionary<string, string>();
        public Dictionary<Guid, decimal> StopList { get; set; } = new Dictionary<Guid, decimal>();
        public bool IsMainTerminal { get; set; } = true;
        public string Currency { get; set; } = "₽";
        public CafeSession CafeSession { get; set; } = new CafeSession { Id = Guid.NewGuid() };
        public string ConfigsDirectory { get; set; }

        [JsonIgnore] public List<IPaymentProcessor> PaymentProcessors { get; } = new List<IPaymentProcessor>();

        public IEnumerable<Table> AllTables => Halls.SelectMany(h => h.TableList);
        public Table TableById(Guid id) => AllTables.FirstOrDefault(t => t.Id == id);
        public Client ClientById(Guid? id) => Clients.FirstOrDefault(c => c.Id == id);
        public Order OrderById(Guid? id) => Orders.FirstOrDefault(o => o.Id == id);

        /// <summary>Tells the plugin that the order changed.</summary>
        public void OrderChanged(Order order, EntityEventType type = EntityEventType.Updated) =>
            Notifications.OrderChangedSubject.OnNext(new EntityChangedEventArgs<IOrder>(type, order));

        public void ReserveChanged(Reserve reserve, EntityEventType type = EntityEventType.Updated) =>
            Notifications.ReserveChangedSubject.OnNext(new EntityChangedEventArgs<IReserve>(type, reserve));
    }

    public partial class CafeSession : ICafeSession
    {
        public Guid Id { get; set; }
        public bool IsClosed { get; set; }
    }

    public partial class Section
    {
        public List<Table> TableList { get; set; } = new List<Table>();
        [JsonIgnore] public IReadOnlyList<ITable> Tables => TableList;
    }

    public partial class Table : ITable
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
    }

    public partial class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public partial class Email : IEmail
    {
        public string Comment { get; set; }
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public partial class Client : IClient, IClientStub
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public Gender Gender { get; set; }
        public string CardNumber { get; set; }
        public DateTime? BirthDate { get; set; }
        public List<Phone> PhoneList { get; set; } = new List<Phone>();
        public List<Email> EmailList { get; set; } = new List<Email>();
        [JsonIgnore] public IReadOnlyList<IPhone> Phones => PhoneList;
        [JsonIgnore] public IReadOnlyList<IEmail> Emails => EmailList;
    }

    public partial class Reserve : IReserve, IReserveStub
    {
        public Guid Id { get; set; }
        public ReserveStatus Status { get; set; }
        public ReserveCancelReason? CancelReason { get; set; }
        public bool IsBanquet { get; set; }
        public Guid? OrderId { get; set; }
        public Guid? ClientId { get; set; }
        public List<Guid> TableIds { get; set; } = new List<Guid>();
        public DateTime EstimatedStartTime { get; set; }
        public DateTime? GuestsComingTime { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromHours(2);
        public int GuestsCount { get; set; } = 1;
        public string Comment { get; set; } = "";
        public bool ShouldRemind { get; set; }

        [JsonIgnore] public IOrder Order => FrontHostState.Current.OrderById(OrderId);
        [JsonIgnore] public IClient Client => FrontHostState.Current.ClientById(ClientId);
        [JsonIgnore] public IReadOnlyList<ITable> Tables => TableIds.Select(FrontHostState.Current.TableById).Where(t => t != null).ToList();
    }

    public partial class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool CanBeExternalProcessed { get; set; } = true;
        public string PaymentSystemKey { get; set; }
    }

    public partial class PaymentItem : IPaymentItem, IPaymentItemStub
    {
        public Guid Id { get; set; }
        public PaymentType PaymentType { get; set; }
        public decimal Sum { get; set; }
        public bool IsPrepay { get; set; }
        public bool IsPreliminary { get; set; }
        public PaymentStatus Status { get; set; }
        [JsonIgnore] public IPaymentType Type => PaymentType;
    }

    public partial class OrderGuest : IOrderGuestItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
    }

    public partial class Order : IOrderStub
    {
        public List<PaymentItem> PaymentList { get; set; } = new List<PaymentItem>();
        public List<Guid> TableIds { get; set; } = new List<Guid>();
        public List<OrderGuest> GuestList { get; set; } = new List<OrderGuest>();
        public List<Guid> CustomerIdList { get; set; } = new List<Guid>();
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? CloseTime { get; set; }
        public bool WasPrepaid { get; set; }
        public bool IsBanquetOrder { get; set; }
        public string OriginName { get; set; } = "";
        public int EstimatedGuestsCount { get; set; }

        [JsonIgnore] public IReadOnlyList<IPaymentItem> Payments => PaymentList;
        [JsonIgnore] public IReadOnlyList<ITable> Tables => TableIds.Select(FrontHostState.Current.TableById).Where(t => t != null).ToList();
        [JsonIgnore] public IReadOnlyList<IOrderGuestItem> Guests => GuestList;
        [JsonIgnore] public IReadOnlyList<Guid> CustomerIds => CustomerIdList;
        [JsonIgnore] public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts => DiscountList;
        [JsonIgnore] public IReserve Reserve => FrontHostState.Current.Reserves.FirstOrDefault(r => r.OrderId == Id);
    }

    public partial class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; }
        public Product ProductEntity { get; set; }
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public decimal? TaxPercent { get; set; }
        [JsonIgnore] public IProduct Product => ProductEntity;
        [JsonIgnore] public decimal ResultSum => ProductEntity.Price * Amount;
    }

    public partial class OrderProductItem : INewOrderProductItemStub
    {
        public string CommentText { get; set; }
        public OrderItemCourse Course { get; set; } = OrderItemCourse.Main;
        public OrderItemStatus Status { get; set; }
        public Guid GuestId { get; set; }
        public decimal? TaxPercent { get; set; }
        public List<OrderModifierItem> ModifierList { get; set; } = new List<OrderModifierItem>();

        [JsonIgnore] public ItemComment Comment => CommentText == null ? null : new ItemComment(CommentText);
        [JsonIgnore] public IOrderGuestItem Guest => FrontHostState.Current.Orders.SelectMany(o => o.GuestList).FirstOrDefault(g => g.Id == GuestId);
        [JsonIgnore] public IReadOnlyList<IOrderModifierItem> AssignedModifiers => ModifierList.Where(m => !m.Deleted).ToList();
        [JsonIgnore] public IReadOnlyList<ISimpleModifier> AvailableSimpleModifiers => ProductEntity.GetSimpleModifiers(null);
        [JsonIgnore] public IReadOnlyList<IGroupModifier> AvailableGroupModifiers => ProductEntity.GetGroupModifiers(null);
    }

    public partial class Product : ISimpleModifier, IChildModifier
    {
        /// <summary>Ids of the products that may be added to this one as modifiers.</summary>
        public List<Guid> ModifierIds { get; set; } = new List<Guid>();
        [JsonIgnore] public IProductScale Scale => ScaleEntity;
        [JsonIgnore] IProduct ISimpleModifier.Product => this;
        [JsonIgnore] IProduct IChildModifier.Product => this;

        public IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IPriceCategory priceCategory) =>
            ModifierIds.Select(id => FrontHostState.Current.Products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList();
    }

    public partial class DiscountType
    {
        public bool Deleted { get; set; }
        public bool DiscountByFlexibleSum { get; set; }
        public bool CanApplySelectively { get; set; }
        public bool CanApplyManually { get; set; } = true;
        public bool CanApplyByDiscountCard { get; set; }
        public bool CanApplyByCardNumber { get; set; }
    }

    public partial class DiscountItem : IAppliedDiscountItem
    {
        [JsonIgnore] public IDiscountItem Discount => this;
        public decimal DiscountSum { get; set; }
        public Dictionary<Guid, decimal> SumByItem { get; set; } = new Dictionary<Guid, decimal>();
        [JsonIgnore] public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId => SumByItem;
    }

    public partial class User
    {
        public UserType Type { get; set; } = UserType.Waiter;
        public bool IsSessionOpen { get; set; }
        public string LastName { get; set; } = "";
    }

    public partial class TerminalsGroup
    {
        [JsonIgnore] public IPriceCategory PriceCategory => null;
    }

    public partial class HostRestaurant : IRestaurant, ICurrency, ITerminalSettings, IPointOfSale
    {
        private readonly FrontHostState _host;
        public HostRestaurant(FrontHostState host) { _host = host; }
        public ICurrency Currency => this;
        public string ShortNameForGui => _host.Currency;
        public bool IsMainTerminal => _host.IsMainTerminal;
        public Guid Id => _host.HostTerminal.Id;
        public string Name => _host.HostTerminal.Name;
    }
}
