/*
 * Starts the plugin inside the front host. It loads settings, builds shared caches, and then,
 * depending on the reserve and loyalty flags, subscribes to order, reserve and session
 * notifications and registers menu buttons, payment systems and a waiter web server. Every handle
 * goes into one CompositeDisposable that Dispose releases. The order and reserve handlers map
 * order ids to reserve ids in file-backed caches and push states such as "come" and "cancel"
 * through Reserves.Update and Order.SetOrder. Both handlers share static state: the last seen
 * order and reserve, the cafe-session flags, and the RpcUpdateReserveActive switch, which stops
 * them from sending anything.
 */
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic;
using LormeDor.Common.Cache;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using UpdateReserveDTO = LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic.UpdateReserveDTO;

namespace LormeDor.Front.Remarked.JsonRpc
{
    using LormeDor.Front.Remarked.Methods.GetStaffLogic;
    using Methods.PingLogic;
    using Methods.SetOrderLogic;
    using Methods.SetTablesLogic;
    using Methods.UpdateReserveLogic;
    using PluginSettings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LormeDor.Front.Remarked.JsonRpc.Cache;
    using LormeDor.Front.Remarked.JsonRpc.Exceptions;
    using LormeDor.Front.Remarked.JsonRpc.Properties;
    using Resto.Front.Api;
    using Resto.Front.Api.Attributes;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Screens;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.UI;
    using static Methods.PingLogic.Ping;

    /// <summary>
    /// The host creates this IFrontPlugin implementation and later calls Dispose, which releases
    /// everything the constructor registered.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class RemarkedPlugin : IFrontPlugin
    {
        #region Constants

        /// <summary>
        /// Read once, when the type is first initialized, from the host restaurant that
        /// PluginContext returns at that moment. The static caches at the bottom also build their
        /// file paths from PluginContext during type initialization, before the constructor runs.
        /// </summary>
        public static readonly string RestaurantCurrency = PluginContext.Operations.GetHostRestaurant().Currency.ShortNameForGui;

        #endregion

        #region Object Construction and destruction

        public RemarkedPlugin()
        {
            // There are two failure paths. A settings exception shows an error and shuts the
            // plugin down. Any other exception is only logged, so the plugin stays loaded with
            // whatever was registered before the throw.
            try
            {
                // Created first so that each later subscription, button, payment system and server
                // handle has a single owner, even when a later step throws.
                _subscriptions = new CompositeDisposable();

                // Blocks on the asynchronous settings call. A null result becomes a
                // RemarkedSettingsException, so it reaches the catch that shuts the plugin down.
                CurrentPluginSettings = PluginSettingsHelper.GetPluginSettingsAsync().Result
                    ?? throw new RemarkedSettingsException("Error retrieving plugin settings.");

                // Made before any subscription, so a start step that throws later leaves no
                // handler without its caches.
                SetOrderCache = new SetOrderCache();
                // Public static, so other classes reach the same reserve cache and order state
                // queue that this plugin's handlers use.
                ReservesCache = new ReservesCache();
                OrdersStateQueue = new OrderStateQueue();

                // Order and reserve notifications, session hooks, the websocket buttons and the
                // websocket start all depend on this flag. When it is off, _webSocket stays unset
                // and the Send Tables button is not offered.
                if (CurrentPluginSettings.Reserve.Active)
                {
                    _subscriptions.Add(PluginContext.Notifications.ReserveChanged
                        .Subscribe(OnReserveChanged));

                    _subscriptions.Add(PluginContext.Notifications.OrderChanged
                        .Subscribe(OnOrderChanged));

                    // Orders split by cash registers are handled by separate observers.
                    // OnOrderChanged also hands split orders to them instead of handling them
                    // itself.
                    _subscriptions.Add(PluginContext.Notifications.OrderSplittedByCashRegisters
                        .Subscribe(SplittedOrdersReserveObserver.OnOrderSplitted));

                    _subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder
                        .Subscribe(SplittedOrdersBehavior.BeforeDeleteOrder));

                    _subscriptions.Add(PluginContext.Notifications.UserSessionChanged
                        .Subscribe(OnUserSessionChanged));

                    // On closing, both session flags are set, and the order snapshots, the
                    // order-to-reserve map and the split-order map are cleared, so the next
                    // session starts without stored mappings. Staff is then sent again.
                    _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing
                        .Subscribe(_ =>
                        {
                            _cafeSessionClosed = true;
                            CafeSessionClosed = true;
                            _ordersChangeCache.Clear();
                            _ordersReservesMap.Clear();
                            SplittedOrdersBehavior.OrderIdBySplittedOrderInfo.Clear();
                            SendStaff();
                        }));

                    // Opening only resets the flags and resends staff. The caches cleared at
                    // closing stay empty until new notifications fill them.
                    _subscriptions.Add(PluginContext.Notifications.CafeSessionOpening
                        .Subscribe(_ =>
                        {
                            _cafeSessionClosed = false;
                            CafeSessionClosed = false;
                            SendStaff();
                        }));

                    // Restart asks WebSocketLogic for a new instance, while Start takes the
                    // existing one through GetInstance. Either way, the stored reference changes
                    // only for later calls such as SetTables.
                    _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Restart WS", RestartWsButtonHandler));
                    _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("RemarkedPlugin: Start WS", x => StartWsButtonHandler(x.vm, x.printer)));
                    _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("RemarkedPlugin: Send Tables", x => SetTables(x.vm, x.printer)));
                    StartWs();
                }

                // Runs whether or not reserves are active. It runs again on each cafe session
                // opening and closing.
                SendStaff();
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("RemarkedPlugin: Send Staff", (x) => { SendStaff(); }));

                // The loyalty setup follows this order: log payment and discount types (the
                // discount step can shut the plugin down), send dictionaries, start the stop-list
                // notifier and the waiter server, and only then register the bonus and certificate
                // payment systems.
                if (CurrentPluginSettings.Loyalty.Active)
                {
                    FillPaymentsTypes();
                    FillDiscountsTypes();

                    UploadDataService.SendDictionariesAsync();
                    var stopListChangeNotifier = StopListChangeNotifier.Initialize();
                    _subscriptions.Add(stopListChangeNotifier);

                    InitializeWaiterWebServer();

                    if (CurrentPluginSettings.Loyalty.BonusWriteOff)
                    {
                        _subscriptions.Add(new SubscriptionsHandler());
                        // Each read of these properties creates a new processor, so the registered
                        // instances are separate objects from anything read from the properties
                        // later.
                        _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(BonusesPaymentProcessor));
                        _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(CertificatePaymentProcessor));
                        _subscriptions.Add(new ChequePrintHandler());
                    }

                    // CurrentScreen is overwritten on every screen change, so other code reads the
                    // most recent screen.
                    _subscriptions.Add(PluginContext.Notifications.ScreenChanged
                        .Subscribe(SetCurrentScreen));

                    _subscriptions.Add(new OrderChangeService());
                }

                // Added whether or not loyalty or reserves are active, as is the test button
                // below.
                _subscriptions.Add(new LoyaltyButtons());

                PluginContext.Operations.AddNotificationMessage(Resource.RemarkedPluginStartedSuccessfully,
                    nameof(RemarkedPlugin));

                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Remarked TEST: StartReserve", TryStartReserve));
            }
            catch (RemarkedSettingsException e)
            {
                // A settings failure informs the user first and then shuts the plugin down,
                // passing the exception message as the reason.
                PluginContext.Operations.AddErrorMessage("Не удалось запустить плагин Remarked. Обратитесь в техническую поддержку.",
                    nameof(RemarkedPlugin));
                PluginContext.Shutdown(e.Message);
            }
            catch (Exception e)
            {
                // Only logged. The constructor ends early, but the plugin is not shut down.
                PluginContext.Log.Error("Got " + e.GetType().Name + " in plugin ctor", e);
            }
        }

        /// <summary>
        /// Test action. It lists reserves with status New sorted by order number, lets the user
        /// pick one, activates it under credentials from the PIN in local settings, adds the
        /// reserve's client as a guest, submits, and then logs the reserve's guest coming time.
        /// </summary>
        private void TryStartReserve((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                var notStartedReserves = PluginContext.Operations.GetReserves()
                    .Where(r => r.Status == ReserveStatus.New)
                    .OrderBy(r => r.Order.Number)
                    .ToList();

                var dialogResult = tuple.Item1.ShowChooserPopup(
                    "Выберите резерв",
                    notStartedReserves.Select(r => r.Order.Number.ToString()).ToList());
                // -1 is treated as no choice, and nothing is changed.
                if (dialogResult == -1)
                {
                    return;
                }

                // The popup labels were built from this same ordered list, so the returned index
                // points at the chosen reserve. For example, index 1 of orders 12, 15, 20 is order
                // 15.
                var reserve = notStartedReserves[dialogResult];

                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.UserPin);
                var session = PluginContext.Operations.CreateEditSession();
                // ActivateReserve returns an order stub that AddOrderGuest uses inside the same
                // edit session. Nothing reaches the front until SubmitChanges commits the session,
                // and Get then resolves the stub.
                var orderStub = session.ActivateReserve(reserve);
                session.AddOrderGuest(reserve.Client.Name, orderStub);
                PluginContext.Operations.SubmitChanges(session, credentials).Get(orderStub);

                // Read again because the local reserve object was loaded before the submit and
                // still holds the old state.
                reserve = PluginContext.Operations.GetReserveById(reserve.Id);
                PluginContext.Log.Info($"GuestsComingTime: {reserve.GuestsComingTime}");
            }
            catch (Exception e)
            {
                // Any failure in the sequence is logged and shown to the user in a popup. Steps
                // already submitted stay in place.
                PluginContext.Log.Error($"{e}");
                tuple.Item1.ShowErrorPopup(e.Message);
            }
        }

        public static RemarkedBonusesPaymentProcessor BonusesPaymentProcessor => new RemarkedBonusesPaymentProcessor();

        public static RemarkedCertificatePaymentProcessor CertificatePaymentProcessor => new RemarkedCertificatePaymentProcessor();

        /// <summary>
        /// Public static and null until the constructor reaches the settings call. Static helpers
        /// such as InitializeWaiterWebServer and FillDiscountsTypes read it.
        /// </summary>
        public static PluginSettingsResponse CurrentPluginSettings;

        /// <summary>
        /// Passed into ReserveController when a cancelled reserve is handled in
        /// SendUpdateByReserve.
        /// </summary>
        private static SetOrderCache SetOrderCache { get; set; }

        private void InitializeWaiterWebServer()
        {
            try
            {
                _waiterWebServer =
                    WebApp.Start<WebServer>($"http://*:{CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port}/");
                _subscriptions.Add(_waiterWebServer);

                PluginContext.Log.Info(
                    $"Waiter web server started successfully on {CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port}!");
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"Error while initialize waiter web server:\n{exception}");
                PluginContext.Operations.AddErrorMessage(
                    string.Format(
                        Resource.RemarkedPluginIikoWaiterServerStartingError,
                        exception.InnerException != null
                            ? exception.InnerException.Message
                            : exception.Message),
                    nameof(RemarkedPlugin));
            }
        }

        private void SetCurrentScreen(IScreen screen)
        {
            CurrentScreen = screen;
        }

        /// <summary>
        /// Выводит в лог все доступные типы оплаты из iikoFront
        /// </summary>
        private void FillPaymentsTypes()
        {
            // Builds a single log entry: a header plus one "id : name" line for each enabled
            // payment type.
            var logString = $"=========== Available payments types =========== ";
            foreach (var paymentType in PluginContext.Operations.GetPaymentTypes().Where(x => x.IsEnabled))
            {
                logString += $"\n{paymentType.Id} : {paymentType.Name}";
            }
        
            PluginContext.Log.Info(logString);
        }
        
        /// <summary>
        /// Выводит в лог все доступные типы скидок из айкофронта и отмечает используемый RemarkedDiscountType
        /// </summary>
        private void FillDiscountsTypes()
        {
            var logString = $"=========== Available flexible sum discounts types =========== ";
            // Only flexible-sum discount types that are active and not deleted are listed.
            foreach (var discountType in PluginContext.Operations.GetDiscountTypes().Where(x => x.DiscountByFlexibleSum && x.IsActive && !x.Deleted))
            {
                // The type whose id matches LoyaltyProvider.RemarkedDiscountType gets the "== USED
                // == " prefix, so the log shows which listed type is in use.
                logString += $"\n{(LoyaltyProvider.RemarkedDiscountType != null && LoyaltyProvider.RemarkedDiscountType.Id == discountType.Id ? "== USED == " : string.Empty)}{discountType.Id} : {discountType.Name}";
            }
        
            PluginContext.Log.Info(logString);
        
            // With no discount type resolved, the configured DiscountId is logged, the user sees
            // an error, and shutdown is requested.
            if (LoyaltyProvider.RemarkedDiscountType == null)
            {
                PluginContext.Log.Info("Failed to configure discount, please check configuration DiscountId in config is '" + CurrentPluginSettings.Loyalty.DiscountId + "'");
                PluginContext.Operations.AddErrorMessage(Resource.RemarkedPluginDiscountConfigurationError, nameof(RemarkedPlugin));
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Pings first and sends staff only when the ping succeeds. Otherwise it just logs. Any
        /// exception is logged and not rethrown.
        /// </summary>
        private void SendStaff()
        {
            try
            {
                if (Ping.PingMethod())
                {
                    // Bitwise test on the user type flags. A user typed Waiter|Cashier is sent; a
                    // Cashier alone is not.
                    GetStaff.GetStaffMethod(PluginContext.Operations.GetUsers().Where(u => (u.Type & UserType.Waiter) == UserType.Waiter).ToList());
                }
                else
                {
                    PluginContext.Log.Error("Unable to get response from Remarked. No staff will be sent.");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.GetType().Name + " in SendStaff", ex);
            }
        }

        /// <summary>
        /// Needs an earlier snapshot of the order from _ordersChangeCache; without one it does
        /// nothing. Each prepay in the current order is compared with the snapshot's prepays. When
        /// a change is found, the bound reserve gets a status update, and if the reserve is closed
        /// and cancelled, "cancel" is sent only once every payment is billed.
        /// </summary>
        private void CheckForChangePrepay(IOrder order)
        {
            if (!_ordersChangeCache.TryGetById(order.Id, out var oldOrder))
            {
                return;
            }

            foreach (var prepay in order.Payments.Where(p => p.IsPrepay))
            {
                // If the snapshot had no payments at all, any prepay in the current order counts
                // as a change.
                if (oldOrder.Payments.Count == 0 || oldOrder.Payments
                    .Where(p => p.IsPrepay)
                    .Any(p => p.Id != prepay.Id || p.Id == prepay.Id && p.Sum != prepay.Sum || p.Status != prepay.Status))
                {
                    var reserve = TryGetReserveByOrderId(order.Id);
                    if (reserve == null)
                    {
                        continue;
                    }

                    if (!reserve.CancelReason.HasValue)
                    {
                        // Started or Closed maps to "come", and any other status maps to null. For
                        // example, a New reserve is updated with a null status.
                        var status = reserve.Status ==
                                     ReserveStatus.Started ||
                                     reserve.Status == ReserveStatus.Closed
                            ? "come"
                            : null;
                        Reserves.Update(reserve, status);

                        // The snapshot is refreshed only in this branch, so later prepay
                        // comparisons use this order as the baseline.
                        _ordersChangeCache.AddOrUpdate(order.Id, order);
                    }
                    else if (reserve.Status == ReserveStatus.Closed)
                    {
                        if (reserve.CancelReason.HasValue)
                        {
                            if (order.Payments.All(p => p.Status == PaymentStatus.Billed))
                            {
                                Reserves.Update(reserve, "cancel");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the reserve id in the persisted map and then reads the reserve from the front.
        /// A missing mapping returns null, and so does any failure, which is also logged, so
        /// callers skip the reserve.
        /// </summary>
        private IReserve TryGetReserveByOrderId(Guid orderId)
        {
            try
            {
                return _ordersReservesMap.TryGetById(orderId, out var reserveId)
                    ? PluginContext.Operations.GetReserveById(reserveId)
                    : null;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Can't get reserve id, from _ordersReservesMap cache!", ex);
                return null;
            }
        }

        /// <summary>
        /// Scans every reserve for one bound to this order id. Reserves with no order never match,
        /// and null means there is no binding.
        /// </summary>
        private static IReserve TryGetReserveByBindingOrderId(Guid bindingOrderId)
        {
            return PluginContext.Operations.GetReserves().FirstOrDefault(r => r.Order?.Id == bindingOrderId);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Split orders go to the split observer. For other orders, the handler records the order,
        /// maps it to its reserve, stores a first snapshot, and then, unless an RPC reserve update
        /// is running, waits five seconds in total before sending the order state and any reserve
        /// status.
        /// </summary>
        private void OnOrderChanged(EntityChangedEventArgs<IOrder> obj)
        {
            if (SplittedOrdersBehavior.IsSplittedOrder(obj.Entity))
            {
                SplittedOrdersReserveObserver.HandleOrder(obj.Entity);
            }
            else
            {
                _lastOrder = obj.Entity;
                var reserve = TryGetReserveByBindingOrderId(_lastOrder.Id);
                if (reserve != null)
                {
                    // Added only when absent, so an order stays mapped to the first reserve it was
                    // seen with.
                    if (!_ordersReservesMap.Contains(_lastOrder.Id))
                    {
                        _ordersReservesMap.AddOrUpdate(_lastOrder.Id, reserve.Id);
                    }
                }

                // Only the first snapshot is stored here. Later refreshes happen only in
                // CheckForChangePrepay and in the table check below.
                if (!_ordersChangeCache.Contains(obj.Entity.Id))
                {
                    _ordersChangeCache.AddOrUpdate(obj.Entity.Id, obj.Entity);
                }

                // While the public flag is true, the handler stops after updating the maps and the
                // snapshot, and sends nothing.
                if (RpcUpdateReserveActive) return;
                // Together with the sleep below, this blocks the notification thread for five
                // seconds on every non-split order change.
                Thread.Sleep(3000);

                var order = obj.Entity;
                try
                {
                    Thread.Sleep(2000);
                    // Receives the static last reserve and last order, which can come from
                    // different notifications, because both handlers overwrite them.
                    ReservesCache.CheckAndAdd(_lastReserve, _lastOrder);
                    CheckForChangePrepay(order);
                    // The reserve attached to the order takes priority. The cache is the fallback,
                    // for example once the binding is gone.
                    var reserveOut = order.Reserve ?? ReservesCache.TryGetReserveByOrderId(order.Id);

                    // On first sighting the order is recorded as New whatever its real status is,
                    // and it is sent once. If an order is first seen as Bill, the next Bill
                    // notification differs from the stored New and reaches the Bill branch.
                    if (!_ordersByStatus.ContainsKey(order.Id))
                    {
                        _ordersByStatus.Add(order.Id, OrderStatus.New);
                        Order.SetOrder(order, reserveOut);
                    }
                    else
                    {
                        var isSetOrder = false;
                        // Only transitions into Bill or Closed are stored and sent here. Other
                        // status changes leave the dictionary untouched.
                        if (order.Status is OrderStatus.Bill or OrderStatus.Closed)
                        {
                            if (_ordersByStatus[order.Id] != order.Status)
                            {
                                _ordersByStatus[order.Id] = order.Status;
                                if (reserveOut != null && order.Status == OrderStatus.Bill)
                                {
                                    Order.SetOrder(order, reserveOut);
                                }
                                else if (reserveOut != null && order.Status == OrderStatus.Closed)
                                {
                                    // Closed orders are sent with the third flag set, with or
                                    // without a reserve. isSetOrder stops the delete/close block
                                    // below from sending the reserve path again.
                                    Order.SetOrder(order, reserveOut, true);
                                    isSetOrder = true;
                                }
                                else
                                {
                                    Order.SetOrder(order, reserveOut, true);
                                    isSetOrder = true;
                                }
                            }
                        }

                        // Deleted or closed orders lose their snapshot and status entry, so a
                        // later notification for the same id is treated as a first sighting.
                        if (order.Status is OrderStatus.Deleted or OrderStatus.Closed)
                        {
                            if (_ordersChangeCache.Contains(order.Id))
                            {
                                _ordersChangeCache.Delete(order.Id);
                            }

                            _ordersByStatus.Remove(order.Id);

                            // A reserved order not yet sent in this pass is sent here. If it was
                            // deleted while the cafe session is open, the reserve also gets
                            // "cancel" with the current time and its persisted reserve object is
                            // dropped. The reserve then leaves ReservesCache.
                            if (reserveOut != null && !isSetOrder)
                            {
                                ReservesCache.GetTimeReserve(order.Id);
                                Order.SetOrder(order, reserveOut);

                                if (order.Status == OrderStatus.Deleted && !_cafeSessionClosed)
                                {
                                    Reserves.Update(reserveOut, "cancel",
                                        DateTime.Now);

                                    if (ReservesObjectCache.Contains(reserveOut.Id))
                                    {
                                        ReservesObjectCache.Delete(reserveOut.Id);
                                    }
                                }

                                ReservesCache.DeleteReserve(order.Id);
                            }
                            else if (isSetOrder && order.Status == OrderStatus.Closed
                                                && order.WasPrepaid
                                                && order.Payments.Count == 0)
                            {
                                // A closed, prepaid order with no payments left gets this
                                // fourth-flag send and returns, which skips the final send and the
                                // table check.
                                Order.SetOrder(order, reserveOut, false, true);
                                return;
                            }
                        }

                        // Every notification for a known order that did not return above ends with
                        // this send, in addition to any send made earlier in this pass.
                        Order.SetOrder(order, reserveOut);
                    }

                    // tablesChanged is set when the current order has any table whose id differs
                    // from some earlier table. For example, previous [A] and current [A, B] gives
                    // true because B differs from A.
                    if (_ordersChangeCache.TryGetById(order.Id, out var previousOrder))
                    {
                        var tablesChanged = false;

                        foreach (var table in previousOrder.Tables)
                        {
                            if (order.Tables.Any(t => t.Id != table.Id))
                            {
                                tablesChanged = true;
                            }
                        }

                        if (tablesChanged && reserveOut != null)
                        {
                            _ordersChangeCache.AddOrUpdate(order.Id, order);
                        }
                    }


                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(OnOrderChanged)}", ex);
                }
            }
        }

        /// <summary>
        /// Stores the reserve as the shared last reserve before checking the RPC flag, so
        /// OnOrderChanged sees it even when this handler sends nothing.
        /// </summary>
        private void OnReserveChanged(EntityChangedEventArgs<IReserve> obj)
        {
            _lastReserve = obj.Entity;
            var reserve = obj.Entity;
            if (RpcUpdateReserveActive) return;

            var waiterStart = ReserveStartedFromWaiter(reserve);
            SendUpdateByReserve(reserve, waiterStart);
        }

        /// <summary>
        /// Waits, updates the reserve cache and the order map, and then searches the waiter
        /// plugin's log for an activation call for this reserve. The result is true only when such
        /// a line exists and the last reserve is Closed. Any exception gives false.
        /// </summary>
        private bool ReserveStartedFromWaiter(IReserve reserve)
        {
            try
            {
                var waiterStart = false;
                Thread.Sleep(2000);
                ReservesCache.CheckAndAdd(_lastReserve, _lastOrder);
                if (reserve.Order != null)
                {
                    if (!_ordersReservesMap.Contains(reserve.Order.Id))
                    {
                        _ordersReservesMap.AddOrUpdate(reserve.Order.Id, reserve.Id);
                    }
                }

                var pathToPlugin = Environment.CurrentDirectory + "\\Plugins";
                PluginContext.Log.Info($"Path to plugin - {pathToPlugin}");
                // The match is case-insensitive because of ToLower. It accepts any path containing
                // "waiterserver.dll", or one containing "waiter.shared.dll" that also ends in
                // ".dll", because && binds tighter than ||.
                var pathToWaiter = Directory.GetFiles(pathToPlugin ?? "", "*.*", SearchOption.AllDirectories)
                    .Where(d => d.ToLower().Contains("waiterserver.dll") ||
                                d.ToLower().Contains("waiter.shared.dll") && d.ToLower().EndsWith(".dll"))
                    .ToArray();
                if (pathToWaiter.Length > 0)
                {
                    PluginContext.Log.Info($"Path to Waiter - {pathToWaiter[0]}");
                    var pathPartWaiter = pathToWaiter[0].Split('\\');
                    // Takes the second-to-last path segment, the folder holding the DLL. For
                    // example, "...\Plugins\Foo\WaiterServer.dll" gives "Foo", which names the log
                    // file searched for below.
                    var pluginOfficeName = pathPartWaiter[pathPartWaiter.Length - 2];
                    var directoryLogWaiter =
                        PluginContext.Integration.GetConfigsDirectoryPath().Split('\\');
                    var buildPathWaiter = "";
                    // Drops the last two segments of the configs path. For example,
                    // "C:\A\B\C\config" becomes "C:\A\B\", the root searched recursively for the
                    // log.
                    for (int i = 0; i < directoryLogWaiter.Length - 2; i++)
                    {
                        buildPathWaiter += directoryLogWaiter[i] + "\\";
                    }

                    PluginContext.Log.Info($"Path to log Waiter :: {buildPathWaiter}");
                    var paths = Directory.GetFiles(buildPathWaiter ?? "", $"plugin-{pluginOfficeName}.log",
                        SearchOption.AllDirectories);
                    Thread.Sleep(1000);
                    if (paths.Length > 0)
                    {
                        var logFile = new FileInfo(paths[0] ?? "");
                        // FileShare.ReadWrite lets the log be opened while its writer still has it
                        // open for writing.
                        using (StreamReader sw = new StreamReader(logFile.Open(FileMode.Open, FileAccess.Read
                            , FileShare.ReadWrite)))
                        {
                            var logs = sw.ReadToEnd().Split('\n');
                            PluginContext.Log.Info($"Start Check Log file Waiter :: {buildPathWaiter}");
                            var findReserveFromTime = logs
                                .Where(rce => rce.Contains($"{reserve.Id}")).ToList();
                            // _lastReserve is the shared field, which another notification may
                            // replace during the sleeps, not necessarily the reserve passed in.
                            waiterStart = findReserveFromTime.Any(s =>
                                s.Contains($"/api/v1/reserves/{reserve.Id}/activate")
                                && _lastReserve.Status == ReserveStatus.Closed);
                            foreach (var item in findReserveFromTime)
                            {
                                PluginContext.Log.Info(item ?? "");
                            }
                        }
                    }

                    PluginContext.Log.Info($"Result parse log - {waiterStart}");
                }

                PluginContext.Log.Info($"Status is cancel, result find info about guest come = {waiterStart}");
                return waiterStart;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message ?? "");
                return false;
            }
        }

        /// <summary>
        /// There are three outcomes. A closed, cancelled reserve not started from the waiter gets
        /// "cancel", unless ReservesCache still holds it. A started reserve with an order, a waiter
        /// start, or a closed uncancelled reserve during an open session gets "come". Anything else
        /// gets a plain update, but only while the cafe session is open.
        /// </summary>
        private void SendUpdateByReserve(IReserve reserve, bool reserveStartedFromWaiter)
        {
            try
            {
                if (reserve.Status == ReserveStatus.Closed && !reserveStartedFromWaiter)
                {
                    if (reserve.CancelReason.HasValue)
                    {
                        var setOrder = new ReserveController(reserve, SetOrderCache);
                        Thread.Sleep(500);
                        if (!ReservesCache.IsExistReserve(reserve.Id))
                        {
                            Reserves.Update(reserve, "cancel", DateTime.Now);
                        }

                        return;
                    }
                }

                if (reserve.Status == ReserveStatus.Started && reserve.Order != null || reserveStartedFromWaiter ||
                    (reserve.Status == ReserveStatus.Closed && !reserve.CancelReason.HasValue && !_cafeSessionClosed))
                {
                    Reserves.Update(reserve, "come");
                    // Returns early when the reserve has no order or no object is stored under
                    // that order id. Otherwise the stored object is removed.
                    if (reserve.Order == null || !ReservesObjectCache.Contains(reserve.Order.Id)) return;
                    ReservesObjectCache.Delete(reserve.Order.Id);
                }
                else if (!_cafeSessionClosed)
                {
                    Reserves.Update(reserve);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in OnReserveChanged {ex}");
            }
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Public and static, so it can be called without the plugin instance. It ignores both
        /// arguments.
        /// </summary>
        public static void StartWsButtonHandler(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            StartWs();
        }

        private static void StartWs()
        {
            _webSocket = WebSocketLogic.GetInstance();
        }

        private static void RestartWsButtonHandler((IViewManager, IReceiptPrinter) obj)
        {
            RestartWs();
        }

        public static void RestartWs()
        {
            _webSocket = WebSocketLogic.GetNewInstance();
        }

        /// <summary>
        /// Sends whichever users the session notification carries, without the waiter filter that
        /// SendStaff applies.
        /// </summary>
        private void OnUserSessionChanged(IReadOnlyList<IUser> list)
        {
            GetStaff.GetStaffMethod(list);
        }

        /// <summary>
        /// Uses whichever websocket instance is stored when the button is pressed. Both arguments
        /// are ignored.
        /// </summary>
        public static void SetTables(IViewManager viewManager, IReceiptPrinter receiptPrinter)
        {
            var obj = new SetTables(_webSocket);
            obj.SetTablesMethod();
        }

        #endregion

        /// <summary>
        /// Releases every handle collected in the constructor. RemotingException is swallowed, and
        /// other exceptions propagate. The static caches and flags are not reset here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _subscriptions?.Dispose();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
        }

        public static readonly object CallBackDataListLocker = new object();
        public static readonly List<string> CallBackDataList = new List<string>();
        /// <summary>
        /// Public switch read by both change handlers. While it is true, neither handler sends
        /// updates.
        /// </summary>
        public static bool RpcUpdateReserveActive = false;
        /// <summary>
        /// Persisted as JSON in the plugin data storage directory, so its entries survive a
        /// restart.
        /// </summary>
        public static readonly SerializableCache<Guid, UpdateReserveDTO.ReserveObj> ReservesObjectCache = new SerializableCache<Guid, UpdateReserveDTO.ReserveObj>(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "ReservesObjectCache.json"));
        private static readonly object[] services = { _rPCMethods };

        #region Fields
        /// <summary>
        /// Kept in memory only. After a restart, the first notification for each order is handled
        /// as a first sighting.
        /// </summary>
        private static readonly Dictionary<Guid, OrderStatus> _ordersByStatus
            = new Dictionary<Guid, OrderStatus>();

        private readonly CompositeDisposable _subscriptions;

        private IDisposable _waiterWebServer;

        /// <summary>
        /// Persisted map from order id to reserve id, cleared when the cafe session closes.
        /// </summary>
        private static readonly SerializableCache<Guid, Guid> _ordersReservesMap
            = new SerializableCache<Guid, Guid>(Path.Combine(
                PluginContext.Integration.GetDataStorageDirectoryPath(), "OrdersMapCache.json"));

        /// <summary>
        /// Persisted order snapshots used for comparisons. ReferenceLoopHandling.Ignore makes
        /// Json.NET skip members that refer back to an object already being serialized instead of
        /// throwing.
        /// </summary>
        private static readonly SerializableCache<Guid, IOrder> _ordersChangeCache
            = new SerializableCache<Guid, IOrder>(Path.Combine(
                PluginContext.Integration.GetDataStorageDirectoryPath(), "OrdersChangeCache.json"),
                settings: new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });

        /// <summary>
        /// Static copy of the session state for other classes. The instance field
        /// _cafeSessionClosed is what this class's own handlers test.
        /// </summary>
        public static bool CafeSessionClosed { get; private set; }

        private static WebSocketLogic _webSocket;
        public static OrderStateQueue OrdersStateQueue;
        public static ReservesCache ReservesCache;
        private static RPCMethods _rPCMethods = new RPCMethods();
        private static RpcMethods.PingLogic.RPCMethods _pingRpcMethods = new RpcMethods.PingLogic.RPCMethods();
        /// <summary>
        /// The last reserve and order seen by either handler, shared across notifications and
        /// overwritten on each one.
        /// </summary>
        private static IReserve _lastReserve;
        private static IOrder _lastOrder;
        private bool _cafeSessionClosed;
        public static IScreen CurrentScreen;
        #endregion
    }
}
