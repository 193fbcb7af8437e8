/*
 * Turns Front API events into outgoing JSON-RPC notifications and menu reload requests. The
 * constructor subscribes to cafe session opening and closing, remaining-amount changes, product
 * changes and product group changes, and pushes each subscription onto a stack that Dispose
 * unwinds. Remaining amounts are compared against a snapshot taken in the constructor, and the
 * snapshot is replaced after each change. Session opening only starts a shared static timer, which
 * polls each second until all cafe sessions are open and then sends the opening notification.
 * Every notification blocks the calling thread until RPCServer.Notify finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.RPC.JSON.iiko
{
    class MenuChangeNotifier : IDisposable
    {
        /// <summary>
        /// A stack, so Dispose releases subscriptions in the reverse order they were made.
        /// </summary>
        readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Matches entries by product only and ignores the amount, so Except and Intersect sort
        /// products by whether they are present.
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> remainingsComparer = new ProductsComparer();
        /// <summary>
        /// A product counts as allowed for sale only when its remaining amount is strictly above
        /// this value; with 5, an amount of 5 gives false and 6 gives true.
        /// </summary>
        private readonly int allowedAmount = Settings.Default.StopListAmount;

        /// <summary>
        /// Has no due time, so it stays idle until CafeSessionOpening calls Change. Being static,
        /// it is shared by every instance.
        /// </summary>
        private static readonly Timer timer = new Timer(state =>
        {
            CheckSessions();
        });

        private static void CheckSessions()
        {
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                // Stops polling before the notification is sent, so later ticks do not send
                // another opening notification.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                Task.Run(async () => await RPCServer.Notify(
                        "CafeSessionChanged",
                        new Dictionary<string, object>
                        {
                            { "state", "opening"}
                        }
                    )
                ).Wait();
            }
        }

        public MenuChangeNotifier()
        {
            _subscriptions.Push(
                    PluginContext.Notifications.SubscribeOnCafeSessionClosing(CafeSessionClosing)
                );
            _subscriptions.Push(
                PluginContext.Notifications.SubscribeOnCafeSessionOpening(CafeSessionOpening)
            );

            // Baseline snapshot captured by the lambdas below; the Do step overwrites it after
            // every diff.
            var remainingAmounts = PluginContext.Operations.GetProductsRemainingAmounts();

            // Diff example: previous {A:3, B:2} and current {B:4, C:1} give Added C, Changed B
            // (4-2 is not 0) and Deleted A.
            _subscriptions.Push(
                PluginContext.Notifications.ProductsRemainingAmountsChanged.Select(x => {
                    // The event payload is ignored and a full snapshot is read again.
                    return PluginContext.Operations.GetProductsRemainingAmounts();
                }).Select(currentAmounts => new
                {
                    AddedProducts = currentAmounts.Except(remainingAmounts, remainingsComparer).ToArray(),
                    ChangedProducts = currentAmounts.Intersect(remainingAmounts, remainingsComparer).Where(x => x.Value - remainingAmounts[x.Key] != 0).Select(x => x.Key).ToArray(),
                    DeletedProducts = remainingAmounts.Except(currentAmounts, remainingsComparer).ToArray(),
                    RemainingAmounts = currentAmounts
                }).Do(changes => remainingAmounts = changes.RemainingAmounts).Select(changes =>
                {
                    // Runs after Do, so remainingAmounts already holds the current snapshot here.
                    var stockProducts = new List<StockProductShort>();
                    if (changes.AddedProducts.Length != 0)
                    {
                        foreach (var product in changes.AddedProducts)
                        {
                            stockProducts.Add(new StockProductShort()
                            {
                                Id = product.Key.Id,
                                AllowedForSale = product.Value > allowedAmount
                            });
                        }
                    }
                    if (changes.ChangedProducts.Length != 0)
                    {
                        foreach (var product in changes.ChangedProducts)
                        {
                            // Reads the new amount, because the snapshot was already replaced
                            // before this step.
                            stockProducts.Add(new StockProductShort()
                            {
                                Id = product.Id,
                                AllowedForSale = remainingAmounts[product] > allowedAmount
                            });
                        }
                    }
                    if (changes.DeletedProducts.Length != 0)
                    {
                        foreach (var product in changes.DeletedProducts)
                        {
                            // A product that no longer has a remaining amount is reported as
                            // allowed for sale.
                            stockProducts.Add(new StockProductShort()
                            {
                                Id = product.Key.Id,
                                AllowedForSale = true
                            });
                        }
                    }
                    // An empty list is dropped by the Where that follows, so no notification is
                    // sent when nothing changed.
                    return stockProducts;
                }).Where(stockProducts => stockProducts.Any()).Subscribe(stockProducts =>
                {
                    // Wait blocks the notification thread until the RPC message has been sent.
                    Task.Run(async () => await RPCServer.Notify(
                        "RemainingAmountsChanged",
                        stockProducts
                    )).Wait();
                })
            );

            _subscriptions.Push(PluginContext.Notifications.ProductChanged.Subscribe(ProductChanged));
            _subscriptions.Push(PluginContext.Notifications.ProductGroupChanged.Subscribe(ProductGroupChanged));
        }

        public void Dispose()
        {
            // Drains the whole stack; a RemotingException from one entry is swallowed so the
            // remaining entries are still disposed.
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (RemotingException)
                {
                    //In rare case two subscriptions share same disposable
                }
            }

            PluginContext.Log.Info("Observer stopped");
        }

        private void ProductChanged(IProduct product)
        {
            try
            {
                // Asks for a menu reload when the product is a target dish or is visible according
                // to CheckProductVisibility.
                if (SSTMenu.TargetDishesIds.Contains(product.Id) || PluginContext.Operations.CheckProductVisibility(product))
                    MenuLoader.PlanReload();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error updating menu from product", ex);
            }
        }

        private void ProductGroupChanged(EntityChangedEventArgs<IProductGroup> args)
        {
            try
            {
                // Only groups listed in SSTMenu.TargetGroupIds trigger a reload.
                if (SSTMenu.TargetGroupIds.Contains(args.Entity.Id))
                    MenuLoader.PlanReload();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error updating menu from group", ex);
            }
        }

        /// <summary>
        /// Equality and hash both come from the product key, which keeps them consistent for the
        /// LINQ set operations.
        /// </summary>
        private class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>> {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        private void CafeSessionOpening(IReceiptPrinter printer, IViewManager viewManager)
        {
            // Starts polling at once and then every 1000 ms; CheckSessions stops the timer when
            // all sessions are open.
            timer.Change(0, 1000);
        }

        private void CafeSessionClosing(IReceiptPrinter printer, IViewManager viewManager)
        {
            // Closing is sent straight away without polling and blocks until it is delivered.
            Task.Run(async () => await RPCServer.Notify(
                        "CafeSessionChanged",
                        new Dictionary<string, object>
                        {
                            { "state", "closing"}
                        }
                    )
                ).Wait();
        }
    }

    /// <summary>
    /// One entry of the RemainingAmountsChanged payload: a product id and whether it is allowed for
    /// sale.
    /// </summary>
    class StockProductShort {
        public Guid Id { get; set; }
        public bool AllowedForSale { get; set; }
    }
}
