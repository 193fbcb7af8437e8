/*
 * Turns iikoFront notifications into RPC messages for kiosk clients and into menu reload requests.
 * The constructor subscribes to session, remaining-amount, product and product-group notifications
 * and pushes each subscription onto a stack, which Dispose empties in reverse order. Each
 * remaining-amount change is diffed against a static snapshot, giving a list of product ids with a
 * sale flag that is sent to clients. Session opening starts a shared static timer that polls every
 * second until all cafe sessions are open, then notifies clients and stops itself. Product and
 * group changes plan a menu reload when they touch the kiosk menu.
 */
using System.Reactive.Linq;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Newtonsoft.Json;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Services;

namespace LormeDor.Front.Plugin.SmartKiosk.iiko
{
    internal sealed class MenuChangeNotifier: IDisposable
    {
        /// <summary>
        /// Compares remaining-amount entries by product only and ignores the amount, so Except and
        /// Intersect can match one product across two snapshots even when its amount differs.
        /// </summary>
        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
        {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }
        
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> remainingsComparer = new ProductsComparer();
        
        /// <summary>
        /// A stack, so Dispose releases subscriptions in the reverse order of their creation.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        
        /// <summary>
        /// A product counts as allowed for sale only when its amount is strictly greater than this;
        /// with 0, an amount of 0 blocks it and 0.5 allows it.
        /// </summary>
        private readonly int allowedAmount = Settings.Default.StopListAmount;
        
        /// <summary>
        /// The last snapshot, static and shared by all instances; it starts empty, so the first
        /// change event reports every product as added.
        /// </summary>
        public static Dictionary<IProduct, decimal> OldRemainingAmounts = new Dictionary<IProduct, decimal>();

        /// <summary>
        /// Created without a schedule; CafeSessionOpening starts it and CheckSessions stops it.
        /// </summary>
        private static readonly Timer timer = new Timer(state =>
        {
            CheckSessions();
        });

        public MenuChangeNotifier()
        {
            _subscriptions.Push(PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosing));
            _subscriptions.Push(PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening));
            
            // Remaining amounts are only tracked when this setting is on; otherwise the snapshot
            // stays empty.
            if (Settings.Default.ApplyStoplists)
            {
                _subscriptions.Push(
                    PluginContext.Notifications.ProductsRemainingAmountsChanged
                        .Subscribe(ProductsRemainingAmountsChanged));
            }

                        _subscriptions.Push(
                PluginContext.Notifications.ProductChanged
                    .Subscribe(ProductChanged));
            
            _subscriptions.Push(
                PluginContext.Notifications.ProductGroupChanged
                    .Subscribe(ProductGroupChanged));
        }

        /// <summary>
        /// Timer callback; it does nothing until all sessions are open, then stops the timer first
        /// so later ticks do not send the opening notification again.
        /// </summary>
        private static void CheckSessions()
        {
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                timer.Change(-1, -1); // Stop timer
                // Notify clients about cafe session open
                RPCServer.Notify("CafeSessionChanged", new Dictionary<string, object>{
                    {"state", "opening"} // Variable values [opening, closing]
                });      
                // Restart shift if setting is true
                // 3 second is fastest interval to restart shift correct
                if (Settings.Default.ReOpenShiftSignal)
                {
                    // This pause delays the reopen signal by five seconds after the opening
                    // notification and blocks the timer thread meanwhile.
                    Thread.Sleep(5000);
                    RPCServer.Notify("ReopenShift", null);
                }
            }
        }

        private void ProductsRemainingAmountsChanged(VoidValue obj)
        {
            PluginContext.Log.Info("Products Remaining Amounts Changed in iikoFront");

            var currentRemainingAmounts = PluginContext.Operations.GetProductsRemainingAmounts();

            // Intersect keeps elements from the current amounts, so x.Value is the new amount; old
            // {A:5,B:2} and new {A:5,B:0,C:3} give Added C, Changed B, and no Deleted.
            var diff = new
            {
                AddedProducts = currentRemainingAmounts.Except(OldRemainingAmounts, remainingsComparer).ToArray(),
                ChangedProducts = currentRemainingAmounts
                    .Intersect(OldRemainingAmounts, remainingsComparer)
                    .Where(x => x.Value - OldRemainingAmounts[x.Key] != 0)
                    .Select(x => x.Key)
                    .ToArray(),
                DeletedProducts = OldRemainingAmounts.Except(currentRemainingAmounts, remainingsComparer).ToArray(),
                newDict = currentRemainingAmounts
            };
            // The snapshot is replaced before the notifications are built, so the next event is
            // diffed against this state.
            OldRemainingAmounts = diff.newDict;

            var stockProducts = new List<StockProductShort>();
            
            // Product becomes remaining !IF! it has amount more than 0
            if (diff.AddedProducts.Length != 0)
            {
                foreach (var addedProduct in diff.AddedProducts)
                {
                    // With allowedAmount 0, product C at 3 gives AllowedForSale true.
                    stockProducts.Add(new StockProductShort
                    {
                        Id = addedProduct.Key.Id,
                        AllowedForSale = addedProduct.Value > allowedAmount
                    });
                }
            }
            

            if (diff.ChangedProducts.Length != 0)
            {
                foreach (var changedProduct in diff.ChangedProducts)
                {
                    // Product B, now at 0, gives AllowedForSale false with allowedAmount 0.
                    stockProducts.Add(new StockProductShort
                    {
                        Id = changedProduct.Id,
                        AllowedForSale = currentRemainingAmounts[changedProduct] > allowedAmount
                    });
                }
            }

            if (diff.DeletedProducts.Length != 0)
            {
                foreach (var deletedProduct in diff.DeletedProducts)
                {
                    // Products that are no longer in the amounts list are reported as allowed for
                    // sale.
                    stockProducts.Add(new StockProductShort
                    {
                        Id = deletedProduct.Key.Id,
                        AllowedForSale = true // Obsolete logic
                    });
                }
            }

            PluginContext.Log.Info("stockProducts - " + JsonConvert.SerializeObject(stockProducts));
            // The log line above is written every time, but clients are only notified when at
            // least one product differs.
            if (stockProducts.Any())
            {
                RPCServer.Notify("RemainingAmountsChanged", stockProducts);
            }
        }
        
        /// <summary>
        /// Plans a reload when the product is one of the target dishes or passes the visibility
        /// check; exceptions are logged rather than thrown out of the handler.
        /// </summary>
        private void ProductChanged(IProduct product)
        {
            try
            {
                if (SSTMenu.TargetDishesIds.Contains(product.Id) || PluginContext.Operations.CheckProductVisibility(product))
                {
                    MenuLoader.PlanReload();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error updating menu from product", ex);
            }
        }

        /// <summary>
        /// Only groups listed in SSTMenu.TargetGroupIds trigger a reload; other groups are ignored.
        /// </summary>
        private void ProductGroupChanged(EntityChangedEventArgs<IProductGroup> args)
        {
            try
            {
                var productGroup = args.Entity;
                if (SSTMenu.TargetGroupIds.Contains(productGroup.Id))
                {
                    MenuLoader.PlanReload();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error updating menu from group", ex);
            }
        }
        
        /// <summary>
        /// Starts polling at once with a one-second period; CheckSessions sends the opening
        /// notification once every session is open.
        /// </summary>
        private void CafeSessionOpening((IReceiptPrinter, Resto.Front.Api.UI.IViewManager) tuple)
        {
            timer.Change(0, 1000); // Obsolete timer logic
        }
        
        /// <summary>
        /// Closing is announced at once, without polling.
        /// </summary>
        private void CafeSessionClosing((IReceiptPrinter, Resto.Front.Api.UI.IViewManager) tuple)
        {
            // Notify clients about cafe session close
            RPCServer.Notify("CafeSessionChanged", new Dictionary<string, object>{
                {"state", "closing"} // Variable values [opening, closing]
            });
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
    
    /// <summary>
    /// One entry of the RemainingAmountsChanged payload, and also the form that is serialized to
    /// the log.
    /// </summary>
    internal sealed class StockProductShort
    {
        public Guid Id { get; set; }
        public bool AllowedForSale { get; set; }
    }
}
