/*
 * Connects the POS to a DradeNo JSON-RPC WebSocket channel. The constructor checks two required
 * settings, gets the shared reserve and order caches, subscribes to session, order and reserve
 * notifications, starts the single socket client and adds two menu buttons. Reserve and order
 * changes are filtered by timing and by what the caches already hold before they are pushed as
 * partial notifications. A paid, closed order that is bound to a reserve is handed to
 * SetOrderLogic. Prepayments queued in a JSON file are replayed once all cafe sessions are open,
 * and most state is static so the handlers and WebSocketClient share one set of caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests;
using LormeDor.Front.DradeNo.JsonRpc.Properties;
using AustinHarris.JsonRpc;

namespace LormeDor.Front.DradeNo.JsonRpc
{
    [PluginLicenseModuleId(82081118)]
    public class DradeNoPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Assigned only through WebSocketClient.GetInstance, so once set it holds the single
        /// client that SetTables sends through.
        /// </summary>
        private static WebSocketClient _webSocket;
        /// <summary>
        /// Set when either required setting is empty; the constructor then disposes and returns
        /// before any cache or handler exists.
        /// </summary>
        private readonly bool _needShutDown;
        /// <summary>
        /// Dispose releases only what is added to this list.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public DradeNoPlugin()
        {
            // The global handlers are attached before the checks and Dispose does not remove them,
            // so they keep logging even after an early shutdown.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            try
            {
                // Both settings are checked before deciding, so the user sees one message for each
                // value that is missing.
                if (string.IsNullOrEmpty(AppSettings.Default.Adress))
                {
                    PluginContext.Operations.AddNotificationMessage("Адрес заведения dradeno введен неправильно, плагин будет остановлен!", "Dradeno Plugin", null);
                    _needShutDown = true;
                }

                if (string.IsNullOrEmpty(AppSettings.Default.PaymentTypeName))
                {
                    PluginContext.Operations.AddNotificationMessage("Имя типа оплаты для dradeno введено неправильно, плагин будет остановлен!", "Dradeno Plugin", null);
                    _needShutDown = true;
                }

                if (_needShutDown)
                {
                    // The subscription list is still empty here, so Dispose has nothing to
                    // release, and returning leaves the static caches null.
                    Dispose();
                    return;
                }

                // The caches are obtained before the subscriptions below because the handlers read
                // them as soon as events arrive.
                ReservesWithCreationTime = Cache.Memory.Reserves.GetInstance();
                OrdersWithCreationTime = Cache.Memory.Orders.GetInstance();
                _partialReserveNotification = PartialReserveNotification.GetInstance();
                _partialOrderNotification = PartialOrderNotification.GetInstance();

                _subscriptions.Add(PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening));
                _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosing));
                PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged);
                PluginContext.Notifications.ReserveChanged.Subscribe(OnReserveChanged);

                // The socket is started before the SetTables button exists, so that button finds
                // _webSocket assigned.
                StartWs();
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("DradeNo: Start WS", StartWsButtonHandler));
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("DradeNo: SetTables", SetTables));
                PluginContext.Operations.AddNotificationMessage("DradeNoPlugin - Плагин запущен!", "Dradeno Plugin", null);
                // Sets the first real status; until then CafeSessionsStatus stays Closed.
                SetCafeSassionStatus();
                FailedUpdateReserveCache = new Cache.File.FailedUpdateReserveCache();
                // Seeds the partial order notification with the orders that already exist at
                // startup.
                FillOrderMemoryCache();
            }
            catch (Exception e)
            {
                // Any failure after the setting checks is logged here, and initialisation stops at
                // the step that failed.
                PluginContext.Log.Error(string.Format("Error in WebSocket logic {0}", e));
            }
        }

        internal static Cache.File.FailedUpdateReserveCache FailedUpdateReserveCache
        {
            get;
            set;
        }

        internal static Cache.Memory.Reserves ReservesWithCreationTime
        {
            get;
            set;
        }

        internal static Cache.Memory.Orders OrdersWithCreationTime
        {
            get;
            set;
        }

        private static PartialReserveNotification _partialReserveNotification
        {
            get;
            set;
        }

        private static PartialOrderNotification _partialOrderNotification
        {
            get;
            set;
        }

        /// <summary>
        /// Polls until every session reports closed; the task is not awaited, so the notification
        /// returns at once while polling continues in the background.
        /// </summary>
        private void CafeSessionClosing((IReceiptPrinter ReceiptPrinter, IViewManager ViewManager) obj)
        {
            try
            {
                PluginContext.Log.Info("Cafe session closing");
                CheckCafeSessionStatus(CafeSessionStatusType.Closed);
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn(e.Message ?? "");
            }
        }

        /// <summary>
        /// Replays queued prepayments without awaiting them; any exception inside the replay is
        /// caught and logged there.
        /// </summary>
        private void CafeSessionOpening((IReceiptPrinter ReceiptPrinter, IViewManager ViewManager) obj)
        {
            try
            {
                PluginContext.Log.Info("Cafe session openning");
                AddedReservesPrePaysFromQueue();
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn(e.Message ?? "");
            }

        }

        /// <summary>
        /// GetInstance creates the client only once, so calling this again or pressing the Start WS
        /// button only reassigns the same client; reconnecting is left to the client's own loop.
        /// </summary>
        public static void StartWs()
        {
            _webSocket = WebSocketClient.GetInstance();
        }

        public static void StartWsButtonHandler((IViewManager, IReceiptPrinter) obj)
        {
            _webSocket = WebSocketClient.GetInstance();
        }

        public static void SetTables((IViewManager, IReceiptPrinter) obj)
        {
            var setTablesRequest = new SetTables(_webSocket);
            setTablesRequest.SetTablesMethod();
        }

        /// <summary>
        /// The do-while waits 5 seconds before its first check and has no limit; a status that
        /// changes at 12 s is seen on the third check, at 15 s.
        /// </summary>
        private async Task CheckCafeSessionStatus(CafeSessionStatusType expectedStatus)
        {
            try
            {
                do
                {
                    await Task.Delay(5000);
                    SetCafeSassionStatus();
                } while (CafeSessionsStatus != expectedStatus);
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn(e.Message ?? "");
            }

        }

        /// <summary>
        /// Open only when all cafe sessions are open; a single closed session gives Closed, which
        /// is logged as "One of cafe sessions is Closed".
        /// </summary>
        private void SetCafeSassionStatus()
        {
            CafeSessionsStatus = PluginContext.Operations.IsAllCafeSessionsOpen() ? CafeSessionStatusType.Open : CafeSessionStatusType.Closed;
            PluginContext.Log.Info(
                $"{(CafeSessionsStatus == CafeSessionStatusType.Open ? "All" : "One of")} cafe sessions is {CafeSessionsStatus}");
        }

        private static readonly object[] _services = new object[] { new ProcessingRequests.RPCMethods.RPCMethods() };

        /// <summary>
        /// Stamped when a reserve is registered for the first time; order changes within 3 seconds
        /// of it are not sent.
        /// </summary>
        private static DateTime _timeLastReserve = DateTime.Now;

        /// <summary>
        /// Starts at zero ticks, the same value as DateTime.MinValue.
        /// </summary>
        public static DateTime GuestsComingTime = new DateTime(0L);

        public static CafeSessionStatusType CafeSessionsStatus = CafeSessionStatusType.Closed;
        /// <summary>
        /// Persisted queue that maps a reserve id to the int later passed to
        /// ReserveHelper.AddPrePay; it is kept in updateReserveQueueData.json in the plugin data
        /// directory, so entries survive restarts.
        /// </summary>
        internal static readonly Common.Cache.SerializableCache<Guid, int> ReservsPrepaysQueueCache = new Common.Cache.SerializableCache<Guid, int>(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "updateReserveQueueData.json"));

        /// <summary>
        /// Ids of orders bound to reserves that are already tracked; CheckNecessityAddOrUpdate
        /// never sends notifications for these orders.
        /// </summary>
        private static List<Guid> _reservedOrders
        {
            get;
            set;
        } = new List<Guid>();

        /// <summary>
        /// Re-entry guard: a session opening while a replay is still running returns at once. It is
        /// reset after the catch, so an error does not leave it set.
        /// </summary>
        private bool _isProcessingUpdateReserveQueue;
        private async Task AddedReservesPrePaysFromQueue()
        {
            try
            {
                if (_isProcessingUpdateReserveQueue)
                {
                    return;
                }

                _isProcessingUpdateReserveQueue = true;
                // Holds the replay until all sessions are open.
                await CheckCafeSessionStatus(CafeSessionStatusType.Open);

                // When this setting is true, the queue is left untouched here.
                if (!AppSettings.Default.ProcessPrepayWithClosedCafeSession)
                {
                    if (ReservsPrepaysQueueCache.Count() > 0)
                    {
                        // Iterates over a snapshot because entries are deleted inside the loop.
                        foreach (var reservInfo in ReservsPrepaysQueueCache.KeyValuePair.ToArray())
                        {
                            try
                            {
                                await Task.Delay(1000);
                                PluginContext.Log.Info($"Trying process a deferred payment {reservInfo.Value} for reserve {reservInfo.Key}");
                                var result = LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.ReserveHelper.AddPrePay(reservInfo.Key, reservInfo.Value, true);
                                // The entry is deleted whatever the result, so a FAILED prepayment
                                // is not retried; only an exception from AddPrePay keeps it for
                                // the next session opening.
                                ReservsPrepaysQueueCache.Delete(reservInfo.Key);
                                PluginContext.Log.Info($"Result of process a deferred payment for reserve {reservInfo.Key} - {(result == ProcessingRequests.DTOs.PrePayStatusType.PrePayAdded ? "PROCESSED" : "FAILED")}. Task removed from the queue.");
                            }
                            catch (Exception e)
                            {
                                PluginContext.Log.Error($"Task for reserve {reservInfo.Key} was not processed.\n Error: {e.Message}");
                            }
                        }
                    }
                    else
                    {
                        PluginContext.Log.Info("No unprocessed prepayments");
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn(e.Message ?? "");
            }

            _isProcessingUpdateReserveQueue = false;

        }

        public void OnReserveChanged(EntityChangedEventArgs<IReserve> reserve)
        {
            try
            {
                // Events that arrive while ReserveHelper.IsRpcActive is true are ignored, and so
                // are deletions.
                if (ProcessingRequests.ReserveHelper.IsRpcActive || reserve.EventType == EntityEventType.Deleted)
                {
                    return;
                }

                // A reserve that is already tracked is sent again even when it is closed, and its
                // bound order is remembered so that change notifications for that order are
                // suppressed.
                if (ReservesWithCreationTime.ReservesCollection.ContainsKey(reserve.Entity.Id))
                {
                    PluginContext.Log.Info($"In reserve changed notifications reserveId: {reserve.Entity.Id}!");
                    if (reserve.Entity.Order != null)
                    {
                        _reservedOrders.Add(reserve.Entity.Order.Id);
                    }

                    ReservesWithCreationTime.AddOrUpdate(reserve.Entity.Id, DateTime.Now);
                    _partialReserveNotification.AddOrUpdate(reserve.Entity);
                    return;
                }

                // A reserve seen for the first time is skipped if it is already closed; otherwise
                // it is tracked and stamps _timeLastReserve.
                if (reserve.Entity.Status == ReserveStatus.Closed)
                {
                    return;
                }

                ReservesWithCreationTime.AddOrUpdate(reserve.Entity.Id, DateTime.Now);
                _partialReserveNotification.AddOrUpdate(reserve.Entity);
                _timeLastReserve = DateTime.Now;

            }
            catch (Exception e)
            {
                PluginContext.Log.Error(string.Format("{0}", e));
            }
        }

        /// <summary>
        /// Worked cases: any call within 3 s of the last new reserve returns false, and so do
        /// banquet orders and orders bound to reserves. An untracked order returns true. A tracked
        /// open order last sent 10 s ago returns false and one sent 20 s ago returns true. A closed
        /// or deleted tracked order returns true at any interval.
        /// </summary>
        private static bool CheckNecessityAddOrUpdate(IOrder order)
        {
            if ((DateTime.Now - _timeLastReserve).TotalSeconds < 3)
            {
                return false;
            }
            if (!order.IsBanquetOrder && !_reservedOrders.Contains(order.Id))
            {
                if (OrdersWithCreationTime.OrdersCollection.ContainsKey(order.Id))
                {
                    var oldTime = OrdersWithCreationTime.OrdersCollection[order.Id];
                    var tempIntervalSecond = (DateTime.Now - oldTime).TotalSeconds;
                    if (order.Status != OrderStatus.Closed && order.Status != OrderStatus.Deleted && !(tempIntervalSecond > 15))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        public static void OnOrderChanged(EntityChangedEventArgs<IOrder> order)
        {
            try
            {
                // The send check and the cache stamp run in a separate task started below; the
                // reserve-binding check that follows does not depend on its outcome.
                var delaySending = new Task(() =>
                {
                    if (CheckNecessityAddOrUpdate(order.Entity))
                    {
                        // The order is sent first and then stamped, so the 15-second window is
                        // counted from this send.
                        _partialOrderNotification.AddOrUpdate(order.Entity, updateCache: true);
                        OrdersWithCreationTime.AddOrUpdate(order.Entity.Id, DateTime.Now);
                    }
                });
                delaySending.Wait(500);
                Task.Delay(500);
                delaySending.Start();

                // Only a closed order that is not a deletion event, has at least one payment and
                // is bound to a reserve goes to SetOrderLogic.
                if (order.Entity.Status == OrderStatus.Closed && order.EventType != EntityEventType.Deleted && order.Entity.Payments.Count > 0 && TryGetReserveByBindingOrderId(order.Entity.Id, out var reserve)
                    )
                {
                    SetOrderLogic.SetOrder(order.Entity, reserve);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(string.Format("{0}", e));
            }
        }

        /// <summary>
        /// Scans every reserve in turn and takes the first match; a reserve without an order
        /// compares null to the id and never matches.
        /// </summary>
        private static bool TryGetReserveByBindingOrderId(Guid bindingOrderId, out IReserve reserve)
        {
            reserve = PluginContext.Operations
                .GetReserves()
                .FirstOrDefault(r => r.Order?.Id == bindingOrderId);
            return reserve != null;
        }

        /// <summary>
        /// Passes updateCache false and does not stamp OrdersWithCreationTime, so the first later
        /// change of each of these orders passes the 15-second check.
        /// </summary>
        private void FillOrderMemoryCache()
        {
            var orderList = PluginContext.Operations.GetOrders(addLightDishes: false);
            foreach (var orderInMemory in orderList)
            {
                _partialOrderNotification.AddOrUpdate(orderInMemory, updateCache: false);
                PluginContext.Log.Info($"Order with id {orderInMemory.Id} added in memory cache");
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Only logs the exception; it is not marked as observed.
            PluginContext.Log.Error($"Unobserver exception in task scheduler", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error($"Unhandled exception in app domain", (Exception)e.ExceptionObject);
        }
        /// <summary>
        /// Detaches the session subscriptions and the menu buttons; the socket and its loop are left running.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _subscriptions)
            {
                disposable.Dispose();
            }
        }
    }
}
