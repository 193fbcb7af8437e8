/*
 * Keeps a cache of stop-list remaining amounts per product and size. On each change notification
 * it rereads the amounts, compares them with the cache and uploads availability flags for the
 * affected products through UploadDataService. The cache is filled when the single instance is
 * created and replaced on every notification. SendStopListWhenPluginStarted uses it to send one
 * full snapshot. Disposing ends the subscription.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.ProductRemains;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    internal class StopListChangeNotifier : IDisposable
    {
        private static readonly IEqualityComparer<KeyValuePair<ProductAndSize, decimal>> RemainingsComparer = new ProductsComparer();
        private static StopListChangeNotifier _instance;

        /// <summary>
        /// The instance is created on the first call, when the cache is read from the front, and
        /// the same instance is returned afterwards.
        /// </summary>
        public static StopListChangeNotifier Initialize()
        {
            return _instance ?? (_instance = new StopListChangeNotifier());
        }

        /// <summary>
        /// кэшированные остатки из стоп-листа
        /// </summary>
        Dictionary<ProductAndSize, decimal> _productRemainingAmount = PluginContext.Operations.GetStopListProductsRemainingAmounts();

        private readonly IDisposable _subscription;

        private StopListChangeNotifier()
        {
            // Intersect yields the entries of currentAmounts, so x.Value is the new amount while
            // the cache still holds the old one. Old 5 and new 1 counts as changed; old 5 and new
            // 5 does not.
            _subscription = PluginContext.Notifications.StopListProductsRemainingAmountsChanged
                .Select(_ => PluginContext.Operations.GetStopListProductsRemainingAmounts())
                .Select(currentAmounts =>
                    new
                    {
                        RemainingAmounts = currentAmounts,
                        AddedProducts = currentAmounts.Except(_productRemainingAmount, RemainingsComparer).ToArray(),
                        // продукты у которых остаток был изменён, но сам продукт в списке остался
                        ChangedProducts = currentAmounts.Intersect(_productRemainingAmount, RemainingsComparer)
                            .Where(x => x.Value - _productRemainingAmount[x.Key] != 0)
                            .Select(x => x.Key).ToArray(),
                        DeletedProducts = _productRemainingAmount.Except(currentAmounts, RemainingsComparer).ToArray()
                    })
                .Do(changes => _productRemainingAmount = changes.RemainingAmounts)
                .Select(changes =>
                {
                    // Do has already replaced the cache here, so _productRemainingAmount[...]
                    // below reads new amounts. The arrays were built with ToArray before that
                    // replacement, which keeps the comparison against the old values.
                    var result = new List<RemainingProduct>();

                    if (changes.AddedProducts.Length > 0)
                    {
                        // New entries are reported only at amount 1 or less: 0 marks the product
                        // unavailable, 1 or 0.5 marks it available, and 3 is not sent.
                        foreach (var product in changes.AddedProducts.Where(p => p.Value <= 1))
                        {
                            result.Add(new RemainingProduct { AllowedForSale = product.Value > 0, ProductId = product.Key.Product.Id});
                        }
                    }

                    if (changes.ChangedProducts.Length > 0)
                    {
                        // A changed amount of 1 or less marks the product unavailable (5 to 1
                        // sends false), while above 1 marks it available (1 to 4 sends true).
                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] <= 1))
                        {
                            result.Add(new RemainingProduct { AllowedForSale = false, ProductId = product.Product.Id });
                        }

                        foreach (var product in changes.ChangedProducts.Where(p => _productRemainingAmount[p] > 1))
                        {
                            result.Add(new RemainingProduct { AllowedForSale = true, ProductId = product.Product.Id });
                        }   
                    }

                    if (changes.DeletedProducts.Length > 0)
                    {
                        // A product leaving the stop list is reported available again, whatever
                        // its last amount was.
                        foreach (var product in changes.DeletedProducts)
                        {
                            result.Add(new RemainingProduct { AllowedForSale = true, ProductId = product.Key.Product.Id });
                        }
                    }

                    // Empty lists are filtered out next, so a notification such as a single
                    // product added at amount 3 causes no upload.
                    return result;
                })
                .Where(remainingProductList => remainingProductList.Any())
                .Subscribe(UploadDataService.SendRemainingProductsAsync);
        }

        /// <summary>
        /// При старте плагина раз отправляем остатки из кэша.
        /// Потому что стоплист приходит только при старте и при изменении остатков/стоп-лист.
        /// После старта при изменении будут приходить только измения остатков
        /// стоплист отправляется только при старте.
        /// </summary>
        public void SendStopListWhenPluginStarted()
        {
            if (_productRemainingAmount.Count > 0)
            {
                var remainingProducts = new List<RemainingProduct>();

                foreach(var item in _productRemainingAmount)
                {
                    // Every cached entry is sent, with 0 as unavailable and any positive amount as
                    // available; an empty cache sends nothing.
                    remainingProducts.Add(new RemainingProduct() { AllowedForSale = item.Value > 0, ProductId = item.Key.Product.Id });
                }

                UploadDataService.SendRemainingProductsAsync(remainingProducts);
            }
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }

        /// <summary>
        /// Entries are equal when their ProductAndSize keys are equal, whatever their amounts. This
        /// is what lets Except and Intersect separate added, kept and removed products.
        /// </summary>
        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<ProductAndSize, decimal>>
        {
            public bool Equals(KeyValuePair<ProductAndSize, decimal> x, KeyValuePair<ProductAndSize, decimal> y)
            {
                return object.Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<ProductAndSize, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }
    }
}
