/*
 * Subscribes to the front's order-changed and navigating-to-payment notifications and moves
 * loyalty check-in data between shared caches as an order moves forward. When the cashier opens
 * the payment screen for an order already in the order check-in cache, the order gets a snapshot
 * of its product lines and full sum and is marked to earn points. Any pending cancel or gift card
 * entries for the order are dropped at that point. When the order later closes, the snapshot is
 * sent as an earn request. On success both check-in caches forget the order; otherwise its entry
 * moves to the purchase cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.EvreVik.Cache;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using LormeDor.Front.Plugins.EvreVik.Properties;
using LormeDor.Common.Cache;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.EvreVik
{


    /// <summary>
    /// The four caches are passed in from outside, and this class only reads, writes and deletes
    /// their entries by order id.
    /// </summary>
    internal class SubscriptionHandler : IDisposable
    {
        // Кэш данных о заказах
        private SerializableCache<OrderCheckin> _purchaseCheckinCache;

        /// <summary>
        /// Holds orders that have a client check-in. Entries are filled in at payment and removed
        /// when the order closes or is deleted.
        /// </summary>
        private SerializableCache<OrderCheckin> _orderCheckinCache;

        //Кэш данных отмены заказа
        public SerializableCache<ApiCancelPointsShareRequest> _cancelCache;

        //Кэш данных подарочной карты
        public SerializableCache<GiftCardCheckin> _giftCardCache;
        /// <summary>
        /// Filled in the constructor and released one by one in Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public SubscriptionHandler(SerializableCache<OrderCheckin> purchaseSerializableCache,
                                    SerializableCache<OrderCheckin> orderCheckinCache,
                                    SerializableCache<ApiCancelPointsShareRequest> cancelCache,
                                    SerializableCache<GiftCardCheckin> giftCardCache
                                   )
        {
            _purchaseCheckinCache = purchaseSerializableCache;
            _orderCheckinCache = orderCheckinCache;
            _cancelCache = cancelCache;
            _giftCardCache = giftCardCache;
            // Handlers are live as soon as these calls return, so the caches must be assigned
            // first, as they are above.
            var disposableOrder = PluginContext.Notifications.OrderChanged.Subscribe(HandlerOrderChanged);
            var disposablePayment = PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(HandlerNavigatingToPaymentScreen);
            _subscriptions.Add(disposableOrder);
            _subscriptions.Add(disposablePayment);
        }

        /// <summary>
        /// The tuple items are the order, point of sale, operation service, view manager and
        /// navigation context; the handler uses the order, the operation service and the view
        /// manager.
        /// </summary>
        private void HandlerNavigatingToPaymentScreen((Resto.Front.Api.Data.Orders.IOrder, IPointOfSale, IOperationService, IViewManager, Resto.Front.Api.OperationContexts.INavigatingToPaymentScreenOperationContext) arg)
        {
            try
            {
                // Only orders that already have a check-in are filled in; other orders go straight
                // to the cache cleanup below.
                if (_orderCheckinCache.Contains(arg.Item1.Id))
                {
                    if (arg.Item1 == null)
                    {
                        throw new PaymentActionFailedException(
                          Resource.Failed2ReceiveOrder + " (Order == null)");
                    }

                    var orderCheckin = _orderCheckinCache.GetById(arg.Item1.Id);
                    // The prompt appears only when the order type name lacks "GoGreen". Answering
                    // no switches the order to a type whose name contains both the current name
                    // and "GoGreen", for example "Delivery" to "Delivery GoGreen", if one exists.
                    if (orderCheckin != null && arg.Item1.OrderType != null && !arg.Item1.OrderType.Name.Contains("GoGreen"))
                    {
                        if (arg.Item4.ShowYesNoPopup("Go Green", "Do you want to print a receipt?") == false)
                        {
                            var ordrType = arg.Item3.GetOrderTypes().Where(w => w.Name.Contains(arg.Item1.OrderType.Name) && w.Name.Contains("GoGreen")).FirstOrDefault();
                            if (ordrType != null)
                            {
                                var orderEditor = arg.Item3.CreateEditSession();
                                orderEditor.SetOrderType(ordrType, arg.Item1);
                                // The edit session is submitted with credentials from
                                // PaymentProcessor, so the type change applies before payment.
                                arg.Item3.SubmitChanges(PaymentProcessor.GetCredentials(arg.Item3), orderEditor);
                            }
                        }
                    }

                    PluginContext.Log.Info($"Start collecting order data {arg.Item1.Number}");
                    orderCheckin.EarnOrBurn = PaymentProcessor.PayOption.Earn;
                    orderCheckin.CardInfo = orderCheckin.ClientInfo.Res.MemberId;

                    var products = new List<ProductsCache>();
                    // Only product items are kept; other kinds of order items do not go into the
                    // snapshot.
                    var items = arg.Item1.Items.ToList().Where(i => i is Resto.Front.Api.Data.Orders.IOrderProductItem).Select(i => i as Resto.Front.Api.Data.Orders.IOrderProductItem);

                    foreach (Resto.Front.Api.Data.Orders.IOrderProductItem item in items)
                    {
                        var prodCahe = new ProductsCache
                        {
                            Amount = item.Amount,
                            Cost = item.Cost,
                            FastCode = item.Product.FastCode
                        };
                        products.Add(prodCahe);
                    }

                    // The snapshot is rebuilt each time the payment screen opens, so it reflects
                    // the order as it was on the last visit.
                    orderCheckin.Order = new OrderCache()
                    {
                        Id = arg.Item1.Id,
                        Products = products,
                        FullSum = arg.Item1.FullSum,
                    };
                    _orderCheckinCache.AddOrUpdate(arg.Item1.Id, orderCheckin);
                }

                // Opening the payment screen discards any pending cancel and gift card data for
                // this order.
                if (_cancelCache.Contains(arg.Item1.Id))
                {
                    _cancelCache.Delete(arg.Item1.Id);
                }

                if (_giftCardCache.Contains(arg.Item1.Id))
                {
                    _giftCardCache.Delete(arg.Item1.Id);
                }
            }
            catch (Exception e)
            {
                // Any exception, including the PaymentActionFailedException thrown above, is only
                // logged and does not reach the caller.
                PluginContext.Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Acts only on the Closed and Deleted statuses; all other changes to an order are ignored.
        /// </summary>
        private void HandlerOrderChanged(Resto.Front.Api.Data.Common.EntityChangedEventArgs<Resto.Front.Api.Data.Orders.IOrder> obj)
        {
            // Declared outside the try so the catch block can move the entry found here into the
            // purchase cache.
            OrderCheckin orderCheck = null;
            try
            {
                if (obj.Entity.Status == Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                {
                    PluginContext.Log.Info("The process of HandlerOrderChanged started.");
                    PluginContext.Log.Info("Order Status == Closed. An operation is in progress to Earn points.");

                    // An order with no check-in is logged along with the whole cache and gets no
                    // earn request.
                    if (!_orderCheckinCache.TryGetById(obj.Entity.Id, out var orderCheckin))
                    {
                        PluginContext.Log.Warn("Payment is not possible. The guest card is not attached to the order.");
                        PluginContext.Log.Info("Order ID on method OrderChanged - " + obj.Entity.Id);
                        PluginContext.Log.Info("Order Checkin Cache: \n " + JsonConvert.SerializeObject(_orderCheckinCache));
                        return;
                    }
                    orderCheck = orderCheckin;
                    var response = SolvimexApiClient.ApiEarnRequest(orderCheckin.Order, orderCheckin) as ApiEarnPointsShareResponse;

                    // The match ignores case and looks for a substring, so "Success" and "SUCCESS"
                    // both count.
                    if (response.Status.ToLower().Contains("success"))
                    {
                        _orderCheckinCache.Delete(orderCheckin.Order.Id);
                        _purchaseCheckinCache.Delete(orderCheckin.Order.Id);
                    }
                    else
                    {
                        PluginContext.Log.Error(Resource.EarnFalse ?? "");
                        _orderCheckinCache.Delete(orderCheckin.Order.Id);
                        // On failure the entry moves from the order cache to the purchase cache
                        // under the same id.
                        _purchaseCheckinCache.AddOrUpdate(obj.Entity.Id, orderCheckin);
                    }
                }
                else if (obj.Entity.Status == Resto.Front.Api.Data.Orders.OrderStatus.Deleted)
                {
                    PluginContext.Log.Info("The process of HandlerOrderChanged started.");
                    PluginContext.Log.Info("Order Status == Deleted. The order will be removed from the cache.");
                    _orderCheckinCache.Delete(obj.Entity.Id);
                }
            }
            catch (Exception)
            {
                PluginContext.Log.Error(Resource.EarnFalse ?? "");
                // Any exception triggers the same move as a failed response.
                _orderCheckinCache.Delete(obj.Entity.Id);
                _purchaseCheckinCache.AddOrUpdate(obj.Entity.Id, orderCheck);
            }
        }

        public void Dispose()
        {
            // Each subscription is disposed inside its own try, so one failure does not stop the
            // rest.
            foreach (var disposable in _subscriptions)
            {
                try
                {
                    PluginContext.Log.Info($"Trying to dispose {disposable.GetType()}");
                    disposable.Dispose();
                    PluginContext.Log.Info($"{disposable.GetType()} disposed");
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"Got error while disposing {disposable.GetType()}", e);
                }
            }
        }
    }
}
