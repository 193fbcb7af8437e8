// Stand-in for the cash-desk host (not the real program): reserves, banquets, clients, tables, payments,
// discounts, edit sessions and notifications of the reservation/loyalty plugin (019), done on the in-memory state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        private HostRestaurant Restaurant => new HostRestaurant(_host);

        public string GetConfigsDirectoryPath()
        {
            var path = _host.ConfigsDirectory ?? Path.Combine(_host.DataDirectory, "Configs");
            Directory.CreateDirectory(path);
            return path;
        }

        public IRestaurant GetHostRestaurant() => Restaurant;
        public ITerminalSettings GetHostTerminalSettings() => Restaurant;
        /// <summary>
        /// The terminals group argument is ignored. This stub always returns the one host
        /// restaurant as the only point of sale, where the real host returns the points of sale of
        /// the given group.
        /// </summary>
        public IReadOnlyList<IPointOfSale> GetTerminalsGroupPointsOfSale(ITerminalsGroup terminalsGroup) => new List<IPointOfSale> { Restaurant };
        public IReadOnlyList<IUser> GetUsers() => _host.Users.ToList();
        public IUser GetUser(ICredentials credentials) => (User)credentials;
        public PersonFullName GetUserFullName(IUser user) => new PersonFullName(user.Name, (user as User)?.LastName);

        public IReadOnlyList<IReserve> GetReserves() => _host.Reserves.ToList();
        public IReserve TryGetReserveById(Guid id) => _host.Reserves.FirstOrDefault(r => r.Id == id);
        public IReserve GetReserveById(Guid id) => TryGetReserveById(id) ?? throw new EntityNotFoundException($"Reserve {id} not found");

        public IReserve CreateReserve(DateTime estimatedStartTime, string comment, IClient client, IEnumerable<ITable> tables, ICredentials credentials) =>
            NewReserve(false, estimatedStartTime, comment, client, tables, credentials);

        public IReserve CreateBanquet(DateTime estimatedStartTime, string comment, IClient client, IEnumerable<ITable> tables, ICredentials credentials) =>
            NewReserve(true, estimatedStartTime, comment, client, tables, credentials);

        private Reserve NewReserve(bool banquet, DateTime start, string comment, IClient client, IEnumerable<ITable> tables, ICredentials credentials)
        {
            Check(credentials);
            if (client == null)
                throw new ArgumentNullException(nameof(client), "Значение не может быть неопределенным.");
            var reserve = new Reserve
            {
                Id = Guid.NewGuid(), IsBanquet = banquet, EstimatedStartTime = start, Comment = comment ?? "",
                ClientId = client.Id, TableIds = tables.Select(t => t.Id).ToList()
            };
            _host.Reserves.Add(reserve);
            _host.ReserveChanged(reserve, EntityEventType.Created);
            return reserve;
        }

        public void CancelReserve(IReserve reserve, ReserveCancelReason cancelReason, ICredentials credentials)
        {
            Check(credentials);
            var entity = _host.Reserves.FirstOrDefault(r => r.Id == reserve?.Id) ?? throw new EntityNotFoundException($"Reserve {reserve?.Id} not found");
            if (entity.Status != ReserveStatus.New)
                throw new InvalidOperationException($"Reserve {entity.Id} is {entity.Status} and cannot be cancelled");
            entity.Status = ReserveStatus.Closed;
            entity.CancelReason = cancelReason;
            _host.ReserveChanged(entity);
        }

        public IReadOnlyList<IRestaurantSection> GetRestaurantSections() => _host.Halls.ToList();
        public IReadOnlyList<ITable> GetTables() => _host.AllTables.ToList();
        public ITable TryGetTableById(Guid id) => _host.TableById(id);

        public IClient TryGetClientById(Guid id) => _host.ClientById(id);
        public IClient GetClientById(Guid id) => TryGetClientById(id) ?? throw new EntityNotFoundException($"Client {id} not found");

        public IClient TryGetClientByPhone(string phone, ICredentials credentials) =>
            _host.Clients.FirstOrDefault(c => c.PhoneList.Any(p => Digits(p.Value) == Digits(phone)));

        private static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());

        public IReadOnlyList<IClient> SearchClients(string value, ICredentials credentials, SearchType searchType, ClientFields fields)
        {
            bool Match(string field) => field != null && (searchType == SearchType.Equals ? field == value
                : searchType == SearchType.StartsWith ? field.StartsWith(value ?? "") : field.Contains(value ?? ""));
            return _host.Clients.Where(c =>
                (fields.HasFlag(ClientFields.Phone) && c.PhoneList.Any(p => Match(p.Value))) ||
                (fields.HasFlag(ClientFields.Name) && Match(c.Name)) ||
                (fields.HasFlag(ClientFields.CardNumber) && Match(c.CardNumber)) ||
                (fields.HasFlag(ClientFields.Email) && c.EmailList.Any(e => Match(e.Value)))).ToList();
        }

        public IClient CreateClient(Guid id, string name, IEnumerable<PhoneDto> phoneDtos, string cardNumber, DateTime? birthday, ICredentials credentials)
        {
            Check(credentials);
            var client = AddClient(id, name, phoneDtos, cardNumber);
            client.BirthDate = birthday;
            return client;
        }

        internal Client AddClient(Guid id, string name, IEnumerable<PhoneDto> phoneDtos, string cardNumber)
        {
            if (_host.Clients.Any(c => c.Id == id))
                throw new InvalidOperationException($"Client {id} already exists");
            var client = new Client
            {
                Id = id, Name = name, CardNumber = cardNumber,
                PhoneList = (phoneDtos ?? Enumerable.Empty<PhoneDto>()).Select(p => new Phone { Value = p.PhoneValue, IsMain = p.IsMain }).ToList()
            };
            _host.Clients.Add(client);
            return client;
        }

        private Client EditableClient(IClient client, ICredentials credentials)
        {
            Check(credentials);
            return _host.ClientById(client?.Id) ?? throw new EntityNotFoundException($"Client {client?.Id} not found");
        }

        public void ChangeClientName(string name, IClient client, ICredentials credentials) => EditableClient(client, credentials).Name = name;
        public void ChangeClientSurname(string surname, IClient client, ICredentials credentials) => EditableClient(client, credentials).Surname = surname;

        public void ChangeClientEmails(IEnumerable<EmailDto> emails, IClient client, ICredentials credentials) =>
            EditableClient(client, credentials).EmailList = emails.Select(e => new Email { Value = e.EmailValue, IsMain = e.IsMain, Comment = e.Comment }).ToList();

        public bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var found = EditableClient(client, credentials);
            if (entity.CustomerIdList.Contains(found.Id))
                return false;
            entity.CustomerIdList.Add(found.Id);
            _host.OrderChanged(entity);
            return true;
        }

        public bool RemoveOrderClient(IOrder order, IClient client, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var removed = entity.CustomerIdList.Remove(client?.Id ?? Guid.Empty);
            if (removed)
                _host.OrderChanged(entity);
            return removed;
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _host.PaymentTypes.ToList();

        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey) =>
            _host.PaymentTypes.Where(p => p.IsEnabled && p.PaymentSystemKey == paymentSystemKey).ToList();

        public IPaymentType TryGetPaymentTypeById(Guid id) => _host.PaymentTypes.FirstOrDefault(p => p.Id == id);

        public IPaymentItem AddPaymentItem(decimal sum, IPaymentAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPaymentItem parent = null)
        {
            var entity = Editable(order, credentials);
            var item = NewPayment(sum, paymentType, false);
            entity.PaymentList.Add(item);
            var processor = _host.PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == item.PaymentType.PaymentSystemKey);
            try
            {
                processor?.OnPaymentAdded(entity, item, (User)credentials, this, null, ViewManager, null);
            }
            catch (Exception)
            {
                // A payment system that refuses the payment leaves the order without it.
                entity.PaymentList.Remove(item);
                throw;
            }
            _host.OrderChanged(entity);
            return item;
        }

        internal PaymentItem NewPayment(decimal sum, IPaymentType paymentType, bool prepay)
        {
            var type = _host.PaymentTypes.FirstOrDefault(p => p.Id == paymentType?.Id) ?? throw new EntityNotFoundException($"Payment type {paymentType?.Id} not found");
            if (!type.IsEnabled)
                throw new InvalidOperationException($"Payment type {type.Name} is disabled");
            return new PaymentItem { Id = Guid.NewGuid(), PaymentType = type, Sum = sum, IsPrepay = prepay, IsPreliminary = prepay };
        }

        private PaymentItem EditablePayment(Order order, IPaymentItem paymentItem) =>
            order.PaymentList.FirstOrDefault(p => p.Id == paymentItem?.Id) ?? throw new EntityNotFoundException($"Payment {paymentItem?.Id} not found in order {order.Number}");

        public void ChangePaymentItemSum(decimal sum, decimal? tipsSum, decimal? donationSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            EditablePayment(entity, paymentItem).Sum = sum;
            _host.OrderChanged(entity);
        }

        public void ChangePreliminaryPaymentItemSum(decimal sum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var payment = EditablePayment(entity, paymentItem);
            if (!payment.IsPreliminary)
                throw new InvalidOperationException("The payment is not preliminary");
            payment.Sum = sum;
            _host.OrderChanged(entity);
        }

        /// <summary>Processes a prepayment; the cash session must be open.</summary>
        public void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            if (_host.CafeSession.IsClosed)
                throw new InvalidOperationException("Cafe session is closed");
            var payment = EditablePayment(entity, paymentItem);
            payment.IsPrepay = true;
            payment.Status = PaymentStatus.Processed;
            entity.WasPrepaid = true;
            _host.OrderChanged(entity);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            if (_host.PaymentProcessors.Any(p => p.PaymentSystemKey == paymentProcessor.PaymentSystemKey))
                throw new InvalidOperationException($"Payment system {paymentProcessor.PaymentSystemKey} is already registered");
            _host.PaymentProcessors.Add(paymentProcessor);
            return Disposable.Create(() => _host.PaymentProcessors.Remove(paymentProcessor));
        }

        public void CancelBill(IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            if (entity.Status != OrderStatus.Bill)
                throw new InvalidOperationException($"Order {entity.Number} is not billed");
            entity.Status = OrderStatus.New;
            _host.OrderChanged(entity);
        }

        public IDiscountType TryGetDiscountTypeById(Guid id) => _host.DiscountTypes.FirstOrDefault(d => d.Id == id);

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var type = _host.DiscountTypes.FirstOrDefault(d => d.Id == discountType?.Id) ?? throw new EntityNotFoundException($"Discount type {discountType?.Id} not found");
            if (!type.DiscountByFlexibleSum)
                throw new InvalidOperationException($"Discount {type.Name} is not a flexible-sum discount");
            entity.DiscountList.RemoveAll(d => d.Type.Id == type.Id);
            entity.DiscountList.Add(new DiscountItem { Type = type, DiscountSum = sum });
            _host.OrderChanged(entity);
        }

        public void ChangeSelectiveDiscount(IEnumerable<(Guid orderItemId, decimal sum)> discountSumByOrderItemId, IOrder order, IDiscountType discountType, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var item = entity.DiscountList.FirstOrDefault(d => d.Type.Id == discountType?.Id) ?? throw new InvalidOperationException("The discount is not in the order");
            item.SumByItem = discountSumByOrderItemId.GroupBy(p => p.orderItemId).ToDictionary(g => g.Key, g => g.Sum(p => p.sum));
            item.DiscountSum = item.SumByItem.Values.Sum();
            _host.OrderChanged(entity);
        }

        /// <summary>The product, or null; a product group's id throws InvalidCastException, as the host does.</summary>
        public IProduct TryGetProductById(Guid id) =>
            _host.GroupById(id) != null ? throw new InvalidCastException($"{id} is a product group") : _host.Products.FirstOrDefault(p => p.Id == id);
        public IProduct GetProductById(Guid id) => TryGetProductById(id) ?? throw new EntityNotFoundException($"Product {id} not found");
        public IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale scale) =>
            _host.Products.Select(p => p.ScaleEntity).FirstOrDefault(s => s != null && s.Id == scale?.Id)?.Sizes.ToList<IProductSize>() ?? new List<IProductSize>();

        public Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts() =>
            _host.StopList.Select(p => (Product: _host.Products.FirstOrDefault(x => x.Id == p.Key), Amount: p.Value)).Where(p => p.Product != null)
                .ToDictionary(p => new ProductAndSize(p.Product, null), p => p.Amount);

        public void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials) =>
            AddOrderExternalData(key, value, false, order, credentials);

        /// <summary>
        /// The icon geometry is ignored, so the button gets only its caption in this stub. The real
        /// host draws the icon on the button.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry) =>
            AddButtonToOrderEditScreen(caption, callback);

        public IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize size = null,
            ICredentials credentials = null, OrderItemCourse course = OrderItemCourse.Main, decimal? price = null)
        {
            var entity = Editable(order, credentials);
            var item = _host.AddProduct(entity, _host.Products.First(p => p.Id == product.Id), amount);
            item.GuestId = guest?.Id ?? Guid.Empty;
            item.Course = course;
            if (price.HasValue)
                item.Price = price.Value;
            _host.OrderChanged(entity);
            return item;
        }

        public void ChangeOrderItemComment(string comment, IOrder order, IOrderCookingItem item, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            (entity.ItemList.FirstOrDefault(i => i.Id == item.Id) ?? throw new EntityNotFoundException($"Item {item.Id} not found")).CommentText = comment;
            _host.OrderChanged(entity);
        }

        /// <summary>
        /// The timeout is ignored, and the message only goes to the host's printed output. The real
        /// host shows the warning on the cash-desk screen.
        /// </summary>
        public void AddWarningMessage(string message, string source, TimeSpan? timeout = null) =>
            _host.Print($"[WARNING {source}] {message}");

        public void AddOrUpdateCustomData(string key, string value) => _host.CustomData[key] = value;
        public string TryGetCustomData(string key) => _host.CustomData.TryGetValue(key, out var value) ? value : null;
        public bool TryRemoveCustomData(string key) => _host.CustomData.Remove(key);

        /// <summary>Runs the edit on the order open on the order screen (FrontHost's current order), if any.</summary>
        public void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> edit, IViewManager viewManager = null)
        {
            var order = _host.OrderById(_host.CurrentOrderId);
            if (order != null && order.Status != OrderStatus.Closed && order.Status != OrderStatus.Deleted)
                edit((order, this, viewManager ?? ViewManager));
        }

        public IEditSession CreateEditSession() => new EditSession(_host);

        public IEntitiesSubmittedEvent SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            Check(credentials);
            return ((EditSession)editSession).Submit((User)credentials);
        }

        private static void Check(ICredentials credentials)
        {
            if (!(credentials is User))
                throw new ArgumentNullException(nameof(credentials), "Значение не может быть неопределенным.");
        }
    }

    public partial class FrontHostState
    {
        /// <summary>The order open on the order screen (FrontHost's current order).</summary>
        [Newtonsoft.Json.JsonIgnore] public Guid? CurrentOrderId { get; set; }
    }

    /// <summary>The host's notifications; FrontHost commands and the host operations raise them.</summary>
    public partial class HostNotifications : INotificationService
    {
        public Subject<EntityChangedEventArgs<IReserve>> ReserveChangedSubject { get; } = new Subject<EntityChangedEventArgs<IReserve>>();
        public Subject<EntityChangedEventArgs<IOrder>> OrderChangedSubject { get; } = new Subject<EntityChangedEventArgs<IOrder>>();
        public Subject<(IOrder order, Guid[] newOrdersIds, IUser user)> OrderSplittedSubject { get; } = new Subject<(IOrder, Guid[], IUser)>();
        public Subject<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrderSubject { get; } = new Subject<(IOrder, IUser, IViewManager)>();
        public Subject<IReadOnlyList<IUser>> UserSessionChangedSubject { get; } = new Subject<IReadOnlyList<IUser>>();
        public Subject<(IReceiptPrinter printer, IViewManager vm)> CafeSessionOpeningSubject { get; } = new Subject<(IReceiptPrinter, IViewManager)>();
        public Subject<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosingSubject { get; } = new Subject<(IReceiptPrinter, IViewManager)>();
        public Subject<IScreen> ScreenChangedSubject { get; } = new Subject<IScreen>();
        public Subject<(IOrder order, IUser user, IOperationService os, IViewManager vm)> BeforeOrderBillSubject { get; } = new Subject<(IOrder, IUser, IOperationService, IViewManager)>();
        public Subject<(IOrder order, IPointOfSale pos, IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreenSubject { get; } =
            new Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        public Subject<(IOrder order, Guid stornedOrderId, IUser user)> OrderStornedSubject { get; } = new Subject<(IOrder, Guid, IUser)>();

        public IObservable<EntityChangedEventArgs<IReserve>> ReserveChanged => ReserveChangedSubject;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => OrderChangedSubject;
        public IObservable<(IOrder order, Guid[] newOrdersIds, IUser user)> OrderSplittedByCashRegisters => OrderSplittedSubject;
        public IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder => BeforeDeleteOrderSubject;
        public IObservable<IReadOnlyList<IUser>> UserSessionChanged => UserSessionChangedSubject;
        public IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionOpening => CafeSessionOpeningSubject;
        public IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing => CafeSessionClosingSubject;
        public IObservable<IScreen> ScreenChanged => ScreenChangedSubject;
        public IObservable<(IOrder order, IUser user, IOperationService os, IViewManager vm)> BeforeOrderBill => BeforeOrderBillSubject;
        public IObservable<(IOrder order, IPointOfSale pos, IOperationService os, IViewManager vm, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => NavigatingToPaymentScreenSubject;
        public IObservable<(IOrder order, Guid stornedOrderId, IUser user)> OrderStorned => OrderStornedSubject;
        public IObservable<object> StopListProductsRemainingAmountsChanged => ProductsRemainingAmountsChangedSubject.Select(v => (object)v);
        public PluginHandlers<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager vm), bool> OrderEditCardSlided { get; } =
            new PluginHandlers<(CardInputDialogResult, IOrder, IOperationService, IViewManager), bool>();
        public PluginHandlers<Guid, CashCheque> CashChequePrinting { get; } = new PluginHandlers<Guid, CashCheque>(cheques => PrintAdded(cheques.Select(c => c?.AfterCheque)));
        public PluginHandlers<Guid, BillCheque> BillChequePrinting { get; } = new PluginHandlers<Guid, BillCheque>(cheques => PrintAdded(cheques.Select(c => c?.AfterFooter)));

        /// <summary>The host prints what the plugins add to a cheque on the receipt printer.</summary>
        private static void PrintAdded(IEnumerable<System.Xml.Linq.XElement> documents)
        {
            foreach (var document in documents.Where(d => d != null))
                FrontHostState.Current.PrintDocument(FrontHostState.Current.ReceiptPrinterName, document);
        }
    }

    public class OrderEditScreen : IOrderEditScreen
    {
        public OrderEditScreen(IOrder order) { Order = order; }
        public IOrder Order { get; }
    }

    /// <summary>Changes made in an edit session are kept and done together on submit.</summary>
    public partial class EditSession : IEditSession, IEntitiesSubmittedEvent
    {
        private readonly FrontHostState _host;
        private readonly List<Action<User>> _changes = new List<Action<User>>();
        private readonly Dictionary<Guid, Order> _newOrders = new Dictionary<Guid, Order>();
        private readonly HashSet<Guid> _touchedOrders = new HashSet<Guid>();
        private readonly HashSet<Guid> _touchedReserves = new HashSet<Guid>();

        public EditSession(FrontHostState host) { _host = host; }

        public bool HasChanges => _changes.Count > 0;

        private void Change(Action<User> change) => _changes.Add(change);

        private Order OrderOf(IOrderStub stub)
        {
            var order = _newOrders.TryGetValue(stub?.Id ?? Guid.Empty, out var created) ? created : _host.OrderById(stub?.Id)
                ?? throw new EntityNotFoundException($"Order {stub?.Id} not found");
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status} and cannot be changed");
            _touchedOrders.Add(order.Id);
            return order;
        }

        private Reserve ReserveOf(IReserve reserve)
        {
            var entity = _host.Reserves.FirstOrDefault(r => r.Id == reserve?.Id) ?? throw new EntityNotFoundException($"Reserve {reserve?.Id} not found");
            _touchedReserves.Add(entity.Id);
            return entity;
        }

        public IOrderStub CreateOrder(IEnumerable<ITable> tables, IClient client, bool isBanquet, IPriceCategory priceCategory = null)
        {
            var order = new Order
            {
                Id = Guid.NewGuid(), LastChangedTerminalId = _host.HostTerminal.Id, IsBanquetOrder = isBanquet,
                TableIds = tables.Select(t => t.Id).ToList(), OriginName = "Plugin"
            };
            if (client != null)
                order.CustomerIdList.Add(client.Id);
            _newOrders[order.Id] = order;
            Change(_ =>
            {
                order.Number = _host.Orders.Count == 0 ? 1 : _host.Orders.Max(o => o.Number) + 1;
                _host.Orders.Add(order);
            });
            return order;
        }

        public INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order)
        {
            var guest = new OrderGuest { Id = Guid.NewGuid(), Name = name };
            Change(_ =>
            {
                var entity = OrderOf(order);
                guest.Rank = entity.GuestList.Count + 1;
                entity.GuestList.Add(guest);
            });
            return guest;
        }

        public void BindReserveToOrder(IReserve reserve, IOrderStub order) =>
            Change(_ =>
            {
                var entity = OrderOf(order);
                var target = ReserveOf(reserve);
                target.OrderId = entity.Id;
                entity.IsBanquetOrder = target.IsBanquet;
            });

        public IOrderStub ActivateReserve(IReserve reserve)
        {
            if (reserve.IsBanquet)
                throw new InvalidOperationException("A banquet is started, not activated");
            var order = (Order)CreateOrder(reserve.Tables, reserve.Client, false);
            Change(_ =>
            {
                var target = ReserveOf(reserve);
                if (target.Status != ReserveStatus.New)
                    throw new InvalidOperationException($"Reserve {target.Id} is {target.Status} and cannot be activated");
                target.Status = ReserveStatus.Started;
                target.GuestsComingTime = DateTime.Now;
                target.OrderId = order.Id;
                order.EstimatedGuestsCount = target.GuestsCount;
            });
            return order;
        }

        public void StartBanquet(IReserve reserve, IUser user) =>
            Change(_ =>
            {
                var target = ReserveOf(reserve);
                if (!target.IsBanquet || target.Status != ReserveStatus.New)
                    throw new InvalidOperationException($"Reserve {target.Id} is no banquet waiting to start");
                if (target.OrderId == null)
                    throw new InvalidOperationException("The banquet has no order");
                target.Status = ReserveStatus.Started;
                target.GuestsComingTime = DateTime.Now;
            });

        public void ChangeReserveDuration(TimeSpan duration, IReserve reserve) => Change(_ => ReserveOf(reserve).Duration = duration);
        public void ChangeReserveComment(string comment, IReserve reserve) => Change(_ => ReserveOf(reserve).Comment = comment ?? "");
        public void ChangeReserveEstimatedStartTime(DateTime estimatedStartTime, IReserve reserve) => Change(_ => ReserveOf(reserve).EstimatedStartTime = estimatedStartTime);

        public void ChangeReserveGuestsCount(int guestsCount, IReserve reserve) =>
            Change(_ =>
            {
                if (guestsCount < 1)
                    throw new ArgumentOutOfRangeException(nameof(guestsCount), "At least one guest");
                ReserveOf(reserve).GuestsCount = guestsCount;
            });

        public void ChangeReserveReminder(bool shouldRemind, IReserve reserve) => Change(_ => ReserveOf(reserve).ShouldRemind = shouldRemind);

        public void ChangeReserveTables(IEnumerable<ITable> tables, IReserve reserve)
        {
            var ids = tables.Select(t => t.Id).ToList();
            Change(_ => ReserveOf(reserve).TableIds = ids);
        }

        public void ChangeEstimatedOrderGuestsCount(int guestsCount, IOrderStub order) => Change(_ => OrderOf(order).EstimatedGuestsCount = guestsCount);

        public void ChangeOrderTables(IOrderStub order, IEnumerable<ITable> tables)
        {
            var ids = tables.Select(t => t.Id).ToList();
            Change(_ => OrderOf(order).TableIds = ids);
        }

        public IPaymentItemStub AddExternalPaymentItem(decimal sum, bool isProcessed, IPaymentAdditionalData additionalData, object paymentAdditionalInfo,
            IPaymentType paymentType, IOrderStub order, object parent)
        {
            var item = _host.Operations.NewPayment(sum, paymentType, true);
            Change(_ => OrderOf(order).PaymentList.Add(item));
            return item;
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItemStub guest, IProductSize size)
        {
            var productEntity = _host.Products.FirstOrDefault(p => p.Id == product?.Id) ?? throw new EntityNotFoundException($"Product {product?.Id} not found");
            var item = new OrderProductItem { Id = Guid.NewGuid(), ProductEntity = productEntity, Amount = amount, Price = productEntity.Price, GuestId = (guest as OrderGuest)?.Id ?? Guid.Empty };
            Change(_ => OrderOf(order).ItemList.Add(item));
            return item;
        }

        private OrderProductItem ItemOf(IOrderStub order, IOrderCookingItemStub item) =>
            OrderOf(order).ItemList.FirstOrDefault(i => i == item || i.Id == (item as IOrderItem)?.Id) ?? throw new EntityNotFoundException("Order item not found");

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup productGroup, IOrderStub order, IOrderProductItemStub productItem) =>
            Change(_ =>
            {
                var item = ItemOf(order, productItem);
                if (productGroup == null && !item.ProductEntity.ModifierIds.Contains(modifier.Id))
                    throw new InvalidOperationException($"{modifier.Name} is no modifier of {item.ProductEntity.Name}");
                // The amount given is per unit of the item; the modifier holds it for the item's whole amount.
                item.ModifierList.Add(new OrderModifierItem { Id = Guid.NewGuid(), ProductEntity = _host.Products.First(p => p.Id == modifier.Id), Amount = amount * item.Amount });
            });

        public void ChangeOrderModifierItemAmount(decimal amount, IOrderStub order, IOrderProductItemStub productItem, IOrderModifierItem modifier) =>
            Change(_ =>
            {
                var item = ItemOf(order, productItem);
                item.ModifierList.First(m => m.Id == modifier.Id).Amount = amount * item.Amount;
            });

        public void DeleteOrderModifierItem(IOrderStub order, IOrderProductItemStub productItem, IOrderModifierItem modifier) =>
            Change(_ => ItemOf(order, productItem).ModifierList.First(m => m.Id == modifier.Id).Deleted = true);

        public void DeleteOrderItem(IOrderStub order, IOrderItem item) => Change(_ => ItemOf(order, item as IOrderCookingItemStub).Deleted = true);
        public void ChangeOrderItemComment(string comment, IOrderStub order, IOrderCookingItemStub item) => Change(_ => ItemOf(order, item).CommentText = comment);
        public void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order) =>
            Change(_ =>
            {
                var entity = ItemOf(order, item);
                // Modifier amounts are for the item's whole amount: they follow it.
                if (entity.Amount != 0)
                    entity.ModifierList.ForEach(m => m.Amount = m.Amount * amount / entity.Amount);
                entity.Amount = amount;
            });
        public void DeleteOrderExternalData(string key, IOrderStub order) => Change(_ => OrderOf(order).ExternalDataMap.Remove(key));

        public void DeleteDiscount(IDiscountItem discount, IOrderStub order) =>
            Change(_ => OrderOf(order).DiscountList.RemoveAll(d => d.Type.Id == discount.DiscountType.Id));

        public IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string cardNumber, DateTime dateCreated)
        {
            var client = new Client { Id = id };
            Change(_ =>
            {
                var created = _host.Operations.AddClient(id, name, phones, cardNumber);
                created.Surname = client.Surname;
            });
            return client;
        }

        public void ChangeClientSurname(string surname, IClientStub client) =>
            Change(_ =>
            {
                if (client is Client pending)
                    pending.Surname = surname;
                var entity = _host.ClientById((client as Client)?.Id);
                if (entity != null)
                    entity.Surname = surname;
            });

        /// <summary>Does the changes in order; the first that fails stops the rest. Then tells the plugin what changed.</summary>
        internal IEntitiesSubmittedEvent Submit(User user)
        {
            var changes = _changes.ToList();
            _changes.Clear();
            foreach (var change in changes)
                change(user);
            foreach (var id in _touchedReserves)
                _host.ReserveChanged(_host.Reserves.First(r => r.Id == id));
            foreach (var id in _touchedOrders)
            {
                var order = _host.OrderById(id);
                if (order != null)
                    _host.OrderChanged(order, _newOrders.ContainsKey(id) ? EntityEventType.Created : EntityEventType.Updated);
            }
            return this;
        }

        public IOrder Get(IOrderStub stub) => _host.OrderById(stub?.Id);
        public IOrderProductItem Get(INewOrderProductItemStub stub) => _host.Orders.SelectMany(o => o.ItemList).FirstOrDefault(i => i == stub);
        public IPaymentItem Get(IPaymentItemStub stub) => _host.Orders.SelectMany(o => o.PaymentList).FirstOrDefault(p => p == stub);
    }
}

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        public IReadOnlyList<IProduct> GetActiveProducts() => _host.Products.ToList();
    }
}
