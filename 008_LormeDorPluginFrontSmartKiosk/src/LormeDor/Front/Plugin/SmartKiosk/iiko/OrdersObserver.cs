/*
 * Deletes kiosk orders that have stayed in New status longer than a configured number of minutes,
 * and sends a refund code to the kiosk client when a cached kiosk order is deleted. A static timer
 * scans AutoDeleteStuckOrdersCache every minute, using credentials obtained once from the
 * configured PIN. An OrderChanged subscription, filtered to deleted orders, calls OrderDeleted.
 * OrderDeleted looks the order up in KioskOrderCache, finds the RPC client whose terminal value
 * matches the cached Tid, sends ReturnPayment and shows the code in a window on the UI dispatcher.
 */
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using LormeDor.Plugin.Front.SmartKiosk.WPF;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.iiko;

namespace LormeDor.Front.Plugin.SmartKiosk.iiko
{
    internal sealed class OrdersObserver: IDisposable
    {
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        // Start of deleteing stuck orders
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.iikoPin);

        // Timer to check stuck orders to delete
        private static Timer _checkOrderTimer = new Timer(state =>
        {
            // Timer callback, run on a thread-pool thread once a minute.
            CheckOrdersToDelete();
        });
        // End of deleteing stuck orders
        
        public OrdersObserver()
        {
            // Starts at once with a 60-second period; because the timer is static, every new
            // instance restarts the same schedule.
            _checkOrderTimer.Change(0, 60 * 1000);
            // Listen orders
            _subscriptions.Push(
                PluginContext.Notifications.OrderChanged
                    .Where(x => x.Entity.Status.Equals(OrderStatus.Deleted))
                    .Select(x => x.Entity)
                .Subscribe(OrderDeleted));
        }

        private static void CheckOrdersToDelete()
        {
            // Returns early when the cache is missing or empty.
            if (SmartKioskPlugin.AutoDeleteStuckOrdersCache == null || SmartKioskPlugin.AutoDeleteStuckOrdersCache.Keys.Count <= 0)
            {
                return;
            }

            // Profit of "ToList": the cache can be changed while enumerating a copy
            foreach (var item in SmartKioskPlugin.AutoDeleteStuckOrdersCache.KeyValuePair.ToList())
            {
                // Skips entries younger than DeleteStuckOrdersTime minutes; an entry added at time
                // T with a setting of 15 is kept until T plus 15 minutes.
                if (item.Value.AddMinutes(Settings.Default.DeleteStuckOrdersTime) >= DateTime.Now) continue;

                // Declared outside the try so the catch log can show the number if the order was
                // fetched before the failure; otherwise it shows 0.
                int orderNumber = 0;
                try
                {
                    var order = PluginContext.Operations.GetOrderById(item.Key);
                    orderNumber = order.Number;

                    // Only New orders are removed; orders in any other status are logged and left
                    // as they are.
                    if (order.Status.Equals(OrderStatus.New))
                    {
                        if (order is IDeliveryOrder deliveryOrder)
                        {
                            // Delivery orders are cancelled with the first available cancel cause
                            // and an empty comment instead of being deleted; if there are no
                            // causes, First throws and the catch below logs it.
                            PluginContext.Operations.CancelNewDelivery(_credentials, deliveryOrder, PluginContext.Operations.GetDeliveryCancelCauses().First(), "");
                        }
                        else
                        {
                            PluginContext.Operations.DeleteOrder(_credentials, order);
                        }

                        // Dropping the cached order means that OrderDeleted, if it looks this
                        // order up afterwards, finds nothing and sends no refund.
                        SmartKioskPlugin.KioskOrderCache.Delete(item.Key);
                        PluginContext.Log.Info($"Stuck order #{order.Number} was deleted");
                    }
                    else
                    {
                        PluginContext.Log.Info($"Unable to delete stuck order #{order.Number}: order status is {order.Status}");
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Info($"Unable to delete stuck order #{orderNumber}: {ex}");
                }
                
                // Removed from the stuck cache in every outcome (deleted, wrong status or error),
                // so each order is tried only once.
                SmartKioskPlugin.AutoDeleteStuckOrdersCache.Delete(item.Key);
            }
        }

        // OrderChanged additional event for sended refund messagess (kiosk application update flow)
        public static void OrderDeleted(IOrder order)
        {
            try
            {
                // The two-second pause comes before the cache lookup and blocks the notification
                // thread for that time.
                Thread.Sleep(2000); // Wait 2 seconds, for when work with remote as preforming the chanse notify for clients on reception
                // Deleted orders that are not in the kiosk cache are ignored.
                if (SmartKioskPlugin.KioskOrderCache.TryGetById(order.Id, out var cachedOrder))
                {
                    if (!Settings.Default.SendReturnPaymentNotification)
                    {
                        PluginContext.Log.Info("Notification will not be sent - \"SendReturnPaymentNotification\" from plugin config is false");
                        return;
                    }

                    // When NotifyForRefund is already true, the cache entry is removed and no
                    // message is sent.
                    if (cachedOrder.NotifyForRefund)
                    {
                        PluginContext.Log.Info("Notification will not be sent - \"NotifyForRefund\" from order cache is true");
                        SmartKioskPlugin.KioskOrderCache.Delete(order.Id);
                        return;
                    }

                    // Picks the first client whose optional second tuple value equals the cached
                    // Tid; Guid.Empty means no client matched.
                    var clientId = Guid.Empty;
                    foreach (var client in RPCServer.Clients)
                    {
                        if (client.Value.Item2.HasValue)
                        {
                            if (client.Value.Item2.Value.Equals(cachedOrder.Tid))
                            {
                                clientId = client.Key;
                                break;
                            }
                        }
                    }

                    if (clientId.Equals(Guid.Empty))
                    {
                        PluginContext.Log.Info("Notification will not be sent - \"clientId\" equals \"Guid.Empty\"");
                        return;
                    }

                    // Only the matched client receives the refund data, not every connected
                    // client.
                    RPCServer.NotifyClient(clientId, "ReturnPayment", cachedOrder.KioskRefundData);

                    PluginContext.Log.Info(Resources.RefundCode + " " + cachedOrder.KioskRefundData.Code);

                    // The window is created and shown modally on the UI dispatcher.
                    LormeDor.Front.UI.UiDispatcher.DispatcherCallback(() =>
                    {
                        ReturnCodeWPF returnWindow = new ReturnCodeWPF(cachedOrder.KioskRefundData.Code);
                        returnWindow.ShowDialog();
                    });

                    PluginContext.Log.Info("Refund code(" + cachedOrder.KioskRefundData.Code + ") sended by the notify message");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing refund code, is logged and not thrown out of
                // the handler.
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// RemotingException is swallowed, so one failed disposal does not stop the remaining
        /// subscriptions from being released.
        /// </summary>
        public void Dispose()
        {
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch(System.Runtime.Remoting.RemotingException)
                {
                }
            }
            PluginContext.Log.Info("Observer stopped");
        }
    }
}
