/*
 * Watches order changes and reports each newly closed order's payment to the loyalty server,
 * against the card checked in on that order. Orders already closed at construction are seeded into
 * _closedOrderIds, so they are never reported. Each id is added to the set before OnOrderClosed
 * runs, so repeated Closed notifications are dropped. OnOrderClosed skips orders in the payments
 * cache, orders with no checked-in card, and blocked or archived cards. The request runs on a
 * separate task; failed requests go to the pool, which is flushed after the next successful send.
 */
namespace LormeDor.Front.Plugins.Welrelio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Cache;
    using JetBrains.Annotations;
    using Models;
    using Resto.Front.Api.V4;
    using Resto.Front.Api.V4.Data.Orders;
    using WebApiClient;
    using Settings = Properties.Settings;

    internal class OrderClosedSubscriber : IDisposable
    {
        private readonly IOrderCheckinCache _checkinCache;
        private readonly HashSet<Guid> _closedOrderIds;
        private readonly IPaymentsCache _paymentsCache;
        private readonly IDisposable _subcription;

        /// <summary>
        /// Holds orders whose send failed. SendAll is attempted only after a successful send.
        /// </summary>
        private readonly FailedPaymentsRequestsPool _pool = new FailedPaymentsRequestsPool();

        /// <summary>
        /// Read once per instance from settings and sent with every payment.
        /// </summary>
        private readonly int _terminalId = Settings.Default.TerminalId;


        public OrderClosedSubscriber([NotNull] IOrderCheckinCache checkinCache,
            [NotNull] IPaymentsCache paymentsCache)
        {
            if (checkinCache == null) throw new ArgumentNullException(nameof(checkinCache));
            if (paymentsCache == null) throw new ArgumentNullException(nameof(paymentsCache));

            _checkinCache = checkinCache;
            _paymentsCache = paymentsCache;

            //Храним закрытые заказы в HashSet, чтобы не обрабатывать два и более раза один и тот же заказ
            _closedOrderIds =
                PluginContext.Operations.GetOrders()
                    .Where(o => o.Status == OrderStatus.Closed)
                    .Select(o => o.Id)
                    .ToHashSet();

            //Подписываемся на изменения заказов: закрытый заказ, которого еще нет в HashSet,
            //значит только что был закрыт
            _subcription = PluginContext.Notifications.OrderChanged
                .Where(o => o.Status == OrderStatus.Closed && !_closedOrderIds.Contains(o.Id))
                .Do(o => _closedOrderIds.Add(o.Id))
                .Subscribe(OnOrderClosed);
        }


        public void Dispose()
        {
            _subcription.Dispose();
        }

        private void OnOrderClosed(IOrder order)
        {
            // The checks run in this order, so an order paid with bonuses is skipped even when a
            // card is checked in.
            bool paymentsContained = _paymentsCache.Contains(order.Id);
            bool cacheContainsOrderWithId = _checkinCache.Contains(order.Id);

            if (paymentsContained)
            {
                PluginContext.Log.Info($"Заказ {order.Number} не будет отправлен, он был оплачен бонусами");

                return;
            }

            if (!cacheContainsOrderWithId)
            {
                PluginContext.Log.Info($"Заказ {order.Number} не будет отправлен, не было привязки карты");

                return;
            }

            ILoyaltyCard card = _checkinCache.GetById(order.Id);
            // Only these two statuses stop the send; New and Active cards are sent.
            if (card.Status == CardStatus.Blocked || card.Status == CardStatus.Archived)
            {
                PluginContext.Log.Info(
                    $"Заказ {order.Number} не будет отправлен, карта заблокирована или архивирована");

                return;
            }

            SendOrderAsync(order, card);
        }

        /// <summary>
        /// Starts the task and returns at once, so the notification handler does not wait on the
        /// web request. ApiException and WebException put the order into the pool; other exceptions
        /// are not caught here.
        /// </summary>
        private void SendOrderAsync(IOrder order, ILoyaltyCard loyaltyCard)
        {
            var sendTask = new Task(() =>
            {
                try
                {
                    WelrelioWebApiClient.RegisterPayment(loyaltyCard.AccountNumber,
                        order.CloseTime.Value,
                        order.ResultSum,
                        order.Number,
                        _terminalId);
                    PluginContext.Log.Info($"Закрытый заказ {order.Number} успешно отправлен.");

                    // A successful send shows the server answered, so the queued failures are
                    // retried now.
                    _pool.SendAll();
                }
                catch (ApiException)
                {
                    _pool.Add(loyaltyCard, order);
                    PluginContext.Log.Warn(
                        $"Ошибка сервера при отправке заказа {order.Number}, добавлено в пул запросов.");
                }
                catch (WebException e)
                {
                    _pool.Add(loyaltyCard, order);
                    PluginContext.Log.Warn(
                        $"Ошибка при отправке заказа {order.Number}, добавлено в пул запросов. {e.Message}");
                }
            });

            sendTask.Start();
        }
    }
}
