/*
 * Sends queued loyalty API requests and offline point earnings. A timer calls SendAll every ten
 * minutes; SendAll replays each cached request and deletes the entry once a response comes back.
 * Opening or closing a cafe session first runs EarnPointsOffline for every cached purchase checkin
 * and then clears both checkin caches. Dispose stops the timer and then releases both session
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.EvreVik.Cache;
using LormeDor.Front.Plugins.EvreVik.Properties;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using Resto.Front.Api;
using System.Linq;
using LormeDor.Front.Plugins.EvreVik.Printer;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik
{
    public class RequestQueueShareLoyalty : IDisposable
    {
        private readonly SerializableCache<OrderCheckin> _purchaseCheckinCache;
        private readonly SerializableCache<OrderCheckin> _orderCheckinCache;
        /// <summary>
        /// Cached requests keyed by order id; an entry stays until the API client returns a
        /// non-null response for it.
        /// </summary>
        private readonly SerializableCache<ApiPaymentCache> _cache;
        private Timer _timer;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public RequestQueueShareLoyalty(SerializableCache<OrderCheckin> purchaseSerializableCache, SerializableCache<OrderCheckin> orderCheckinCache, SerializableCache<ApiPaymentCache> _apiCache)
        {
            _purchaseCheckinCache = purchaseSerializableCache;
            _orderCheckinCache = orderCheckinCache;

            var sessionOpeningSubscription = PluginContext.Notifications.CafeSessionOpening.Subscribe(args => HandlerCafeSessionOpening(args));
            var sessionClosingSubscription = PluginContext.Notifications.CafeSessionClosing.Subscribe(args => HandlerCafeSessionClosing(args));

            _cache = _apiCache;
            // Timer callbacks run on thread-pool threads, not on the front's notification threads.
            _timer = new Timer(OnTimer);
            // The first tick comes ten minutes after construction, and then every ten minutes.
            _timer.Change(600000, 600000); // 600 000 мс = 10 мин
            _subscriptions.Add(sessionOpeningSubscription);
            _subscriptions.Add(sessionClosingSubscription);
        }

        private void OnTimer(object state) => SendAll();

        public void SendAll()
        {
            if (_cache != null)
            {
                // Each request is tried on its own: a failure is logged and the loop moves on, and
                // the failed entry stays cached for the next tick.
                foreach (ApiPaymentCache request in _cache.Items)
                {
                    PluginContext.Log.Info($"Trying to send data from api cache for order {request.OrderId}");
                    try
                    {
                        var response = SolvimexApiClient.SetStatusFromCache(request.RequestParameters);

                        if (response != null) _cache.Delete(request.OrderId);
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error($"Error processing order {request.OrderId} from cache. Error: {ex.Message}");
                    }
                }
            }
        }

        private void HandlerCafeSessionClosing((IReceiptPrinter printer, IViewManager viewManager) obj)
        {
            // Pending purchase checkins are sent before the caches are cleared, so earnings are
            // attempted before the cache entries are lost.
            EarnPointsOffline();
            PluginContext.Log.Info($"Clearing checkin cache (On Cafe Closing).");
            _purchaseCheckinCache.Clear();
            _orderCheckinCache.Clear();
        }

        private void HandlerCafeSessionOpening((IReceiptPrinter printer, IViewManager viewManager) obj)
        {
            EarnPointsOffline();
            PluginContext.Log.Info($"Clearing checkin cache (On Cafe Opening).");
            _purchaseCheckinCache.Clear();
            _orderCheckinCache.Clear();
        }

        /// <summary>
        /// For each cached purchase checkin, fetches the member data for its card, stores it on the
        /// checkin, then sends the earn request for its order. A single try wraps the whole loop,
        /// so an exception ends the pass at that item, and the session handlers clear the cache
        /// afterwards either way.
        /// </summary>
        public void EarnPointsOffline()
        {
            try
            {
                PluginContext.Log.Info($"Start offline Earn Points");
                if (_purchaseCheckinCache != null)
                {
                    foreach (var item in _purchaseCheckinCache.Items)
                    {
                        PluginContext.Log.Info($"Call ApiMemberRequest.");
                        var memberResponse = SolvimexApiClient.ApiMemberRequest(item.CardInfo);
                        item.ClientInfo = memberResponse;
                        PluginContext.Log.Info($"End call.");
                        var earnResponse = SolvimexApiClient.ApiEarnRequest(item.Order, item) as ApiEarnPointsShareResponse;
                        // The status check ignores case, and any status containing "success"
                        // counts; other statuses are not logged.
                        if (earnResponse.Status.ToLower().Contains("success"))
                            PluginContext.Log.Info($"Offline Earn Share points DONE! orderId = {item.Order.Id}");
                    }
                }
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);

            }
        }

        public void Dispose()
        {
            // The timer is disposed first so that no further SendAll ticks start while the
            // subscriptions are being released.
            _timer.Dispose();
            foreach (var token in _subscriptions)
            {
                try
                {
                    PluginContext.Log.Info($"Trying to dispose {token.GetType()}");
                    token.Dispose();
                    PluginContext.Log.Info($"{token.GetType()} disposed");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got error while disposing {token.GetType()}", ex);
                }
            }
        }
    }
}
