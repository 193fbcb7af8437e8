/*
 * Relays front events to RPC clients through RPCServer.Notify. Changes in product remaining
 * amounts become a RemainingAmountsChanged list of per-product sale flags, and session closing is
 * reported at once. Session opening starts a one-second poll that reports opening when all cafe
 * sessions are open, and product changes reload the menu when the product is one the menu tracks.
 * All subscriptions are made in the constructor and kept on a stack that Dispose empties.
 */
namespace LormeDor.Front.Plugins.RPC.JSON.iiko
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using LormeDor.Front.Plugins.JsonRPC;
    using LormeDor.Front.Plugins.JsonRPC.DTO;
    using LormeDor.Front.Plugins.JsonRPC.Transport.Services;
    using LormeDor.Front.Plugins.RPC.JSON.Socket;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Extensions;
    using Resto.Front.Api.UI;

    internal sealed class StopListChangeNotifier : IDisposable
    {
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Equality looks only at the product, so Except and Intersect below compare which products
        /// are present, not their amounts.
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> RemainingsComparer = new ProductsComparer();
        /// <summary>
        /// A product is flagged allowed for sale only when its remaining amount is strictly greater
        /// than this setting.
        /// </summary>
        private readonly int allowedAmount = LormeDor.Front.Plugins.JsonRPC.Properties.Settings.Default.StopListAmount;

        public StopListChangeNotifier()
        {
            // Подписка на события касс
            _subscriptions.Push(PluginContext.Notifications.SubscribeOnCafeSessionClosing(CafeSessionClosing));
            _subscriptions.Push(PluginContext.Notifications.SubscribeOnCafeSessionOpening(CafeSessionOpening));

            // Подписка на изменение остатков товаров
            var remainingAmounts = PluginContext.Operations.GetProductsRemainingAmounts();
            // On each change the new amounts are diffed against the previous snapshot, which Do
            // then replaces. With snapshot {A:5, B:2} and current {A:3, C:1}, C is added, A
            // changed and B deleted. Intersect yields the current entries, so a changed product's
            // difference is taken against its old amount.
            IDisposable subscription = PluginContext.Notifications.ProductsRemainingAmountsChanged
                                                              .Select(_ => PluginContext.Operations.GetProductsRemainingAmounts())
                                                              .Select(currentAmounts => new
                                                              {
                                                                  AddedProducts = currentAmounts.Except(remainingAmounts, RemainingsComparer).ToArray(),
                                                                  ChangedProducts = currentAmounts.Intersect(remainingAmounts, RemainingsComparer).Where(x => x.Value - remainingAmounts[x.Key] != 0).Select(x => x.Key).ToArray(),
                                                                  DeletedProducts = remainingAmounts.Except(currentAmounts, RemainingsComparer).ToArray(),
                                                                  RemainingAmounts = currentAmounts
                                                              })
                                                              .Do(changes => remainingAmounts = changes.RemainingAmounts)
                                                              .Select(changes =>
                                                              {
                                                                  // With allowedAmount 2, C at 1 is sent as not
                                                                  // allowed, A at 3 as allowed and B as allowed. An
                                                                  // empty list is filtered out and nothing is sent.
                                                                  var stockProducts = new List<StockProductShort>();

                                                                  if(changes.AddedProducts.Length != 0)
                                                                  {
                                                                      foreach(var p in changes.AddedProducts) stockProducts.Add(new StockProductShort { Id = p.Key.Id, AllowedForSale = p.Value > allowedAmount});
                                                                  }
                                                                  if(changes.ChangedProducts.Length != 0)
                                                                  {
                                                                      // remainingAmounts has already been replaced by Do
                                                                      // at this point, so this reads the product's current
                                                                      // amount.
                                                                      foreach(var p in changes.ChangedProducts) stockProducts.Add(new StockProductShort { Id = p.Id, AllowedForSale = remainingAmounts[p] > allowedAmount });
                                                                  }
                                                                  if(changes.DeletedProducts.Length != 0)
                                                                  {
                                                                      // A product that disappeared from the remaining
                                                                      // amounts is always reported as allowed for sale.
                                                                      foreach(var p in changes.DeletedProducts) stockProducts.Add(new StockProductShort { Id = p.Key.Id, AllowedForSale = true });
                                                                  }
                                                                  return stockProducts;
                                                              })
                                                              .Where(stockProducts => stockProducts.Any())
                                                              .Subscribe(stockProducts =>
                                                              {
                                                                  // отправка событий
                                                                  Task.Run(async () =>{ await RPCServer.Notify("RemainingAmountsChanged", stockProducts); }).Wait();
                                                              });

            _subscriptions.Push(subscription);

            _subscriptions.Push(PluginContext.Notifications.ProductChanged.Subscribe(ProductChanged));
        }

        /// <summary>
        /// Created with no schedule, so it does not tick until CafeSessionOpening starts it.
        /// </summary>
        private static readonly Timer Timer = new Timer(
            state =>
            {
                CheckSessions();
            });

        private static void CheckSessions()
        {
            //ищем открытую смену
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                // Polling stops before the notification so that later ticks do not report opening
                // again. While sessions are not all open, the timer keeps ticking every second.
                Timer.Change(-1, -1);
                Task.Run(async () =>
                {
                    await RPCServer.Notify("CafeSessionChanged", new Dictionary<string, object> { { "state", "opening" } });
                }).Wait();
            }
        }

        public void Dispose()
        {
            // Subscriptions are disposed in reverse order of creation. A RemotingException from
            // one is ignored so the rest are still disposed.
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }
            PluginContext.Log.Info("Observer stopped");
        }

        private void ProductChanged(IProduct product)
        {
            // TargetProductsIds is filled while menu products are converted, so changes to
            // products outside the menu are ignored.
            if (SSTMenu.TargetProductsIds.Contains(product.Id))
            {
                DirectoryService.ReloadMenu();
            }
        }

        private void CafeSessionOpening(IReceiptPrinter printer, IViewManager viewManager)
        {
            // Checks right away and then every second; each start resets the schedule.
            Timer.Change(0, 1000);
        }

        private void CafeSessionClosing(IReceiptPrinter printer, IViewManager viewManager)
        {
            // Blocks the notification thread until the closing message has been sent.
            Task.Run(async () => { await RPCServer.Notify("CafeSessionChanged", new Dictionary<string, object> { { "state", "closing" } } ); }).Wait();
        }

        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
        {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                // This calls the static object.Equals on the two products, not this method.
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                // Hashing only the product keeps the hash consistent with Equals.
                return obj.Key.GetHashCode();
            }
        }
    }
}
