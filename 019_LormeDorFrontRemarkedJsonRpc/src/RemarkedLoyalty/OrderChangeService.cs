/*
 * On the main cash register, a timer repeatedly takes the orders still in status New and
 * recalculates loyalty for each. It asks LoyaltyHelper for discounts and gifts, then hands the
 * response to LoyaltyProvider.CheckLoyaltyResponse to apply. When SendNotAuthorizedOrder is off,
 * only orders carrying GuestInfo external data are processed. An order open in the edit screen is
 * changed inside TryEditCurrentOrder, and any other order goes through PluginContext.Operations.
 * Both paths reload the order first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class OrderChangeService : IDisposable
    {
        /// <summary>
        /// Таймер вызова обновлений внесённых скидок
        /// </summary>
        private readonly Timer _handeOrderTimer;

        /// <summary>
        /// The timer exists only on the main terminal; elsewhere the field stays null, which the
        /// null-conditional in Dispose allows. The first tick comes 30 seconds after construction,
        /// then every OrderUpdateTime seconds, a value read once here.
        /// </summary>
        public OrderChangeService()
        {
            if (PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal)
            {
                _handeOrderTimer = new Timer(HandleOrderUpdateByTimer, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(RemarkedPlugin.CurrentPluginSettings.Loyalty.OrderUpdateTime));
                PluginContext.Log.Warn("Is the main cash register, the order update timer started.");
            }
            else
            {
                PluginContext.Log.Warn("This is not the main cash register, the order update timer will not start.");
            }
        }

        /// <summary>
        /// Обновление заказов и начисление баллов по нему
        /// </summary>
        /// <param name="state"></param>
        private void HandleOrderUpdateByTimer(object state)
        {
            try
            {
                var orders = PluginContext.Operations.GetOrders(false, true)
                    .Where(o => o.Status.Equals(OrderStatus.New)).ToList();

                if (!RemarkedPlugin.CurrentPluginSettings.Loyalty.SendNotAuthorizedOrder)
                {
                    orders = orders.Where(o => !string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey("GuestInfo"))).ToList();
                }

                if (!orders.Any())
                {
                    return;
                }

                // Orders are handled one after another on the timer thread. An exception from one
                // order leaves the loop, so the remaining orders wait for the next tick and the
                // catch below only logs it.
                foreach (var order in orders)
                {
                    HandleOrder(order);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(HandleOrderUpdateByTimer)}", e);
            }
        }

        private void HandleOrder(IOrder order)
        {
            // This check runs per order, so while the pay screen is shown every order of the tick
            // is skipped with one log line each.
            if (RemarkedPlugin.CurrentScreen is IOrderPayScreen)
            {
                PluginContext.Log.Warn("Order update can't be handle in current moment, because current screen is pay screen");
                return;
            }

            var guestId = LoyaltyHelper.GetGuestIdFromOrder(order);
            var promocodeString = order.TryGetOrderExternalDataByKey("PromocodeData");
            ICollection<string> promocodesForCurrentOrder = new List<string>();
            if (!string.IsNullOrEmpty(promocodeString))
            {
                // PromocodeData must hold a JSON array of strings; a missing or empty value leaves
                // the promocode list empty.
                promocodesForCurrentOrder = JsonConvert.DeserializeObject<ObservableCollection<string>>(promocodeString);
            }

            // The match is by order id, so an edit screen showing a different order sends this one
            // down the ordinary path.
            if (RemarkedPlugin.CurrentScreen is IOrderEditScreen screen && screen.Order.Id.Equals(order.Id))
            {
                PluginContext.Operations.TryEditCurrentOrder(tuple =>
                {
                    try
                    {
                        tuple.Item3.ChangeProgressBarMessage("");
                        //вот тут нужно обновить заказ, так как могут добавиться новые блюда от кассира
                        order = tuple.Item2.GetOrderById(order.Id);
                        var loyaltyResponse = LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guestId, promocodesForCurrentOrder.ToList());
                        // Item2 and Item1 take the places that PluginContext.Operations and the
                        // order hold in the other branch, so the response is applied inside the
                        // edit call.
                        LoyaltyProvider.CheckLoyaltyResponse(loyaltyResponse, tuple.Item2, tuple.Item1);
                    }
                    catch (Exception exception)
                    {
                        PluginContext.Log.Error("Got exception in TryEditCurrentOrder", exception);
                        // Rethrowing lets the failure leave TryEditCurrentOrder and reach the
                        // timer's catch.
                        throw;
                    }
                });
            }
            else
            {
                // The order captured when the list was built may be stale, so a fresh copy is
                // fetched before the request.
                order = PluginContext.Operations.GetOrderById(order.Id);
                var loyaltyResponse = LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guestId, promocodesForCurrentOrder.ToList());
                LoyaltyProvider.CheckLoyaltyResponse(loyaltyResponse, PluginContext.Operations, order);
            }
        }

        public void Dispose()
        {
            _handeOrderTimer?.Dispose();
        }
    }
}
