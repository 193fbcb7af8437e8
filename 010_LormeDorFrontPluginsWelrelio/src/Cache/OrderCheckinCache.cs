/*
 * Keeps, per order id, the loyalty card linked to that order in a concurrent dictionary that is
 * mirrored to a JSON file in the plugin's data storage directory, so the links survive a restart.
 * The constructor reloads that file if it exists and subscribes to cafe session closing; when the
 * session closes, the dictionary is emptied and the file deleted. Add and Update each log the
 * order number and rewrite the whole file in the background. AddOrUpdate chooses between them
 * using Contains. Dispose only drops the session-closing subscription.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Common;
using Resto.Front.Api.V4.UI;
using Resto.Front.Api.V4.Extensions;
using LormeDor.Front.Plugins.Welrelio.Models;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Resto.Front.Api.V4.Data.Orders;

namespace LormeDor.Front.Plugins.Welrelio.Cache
{
    internal class OrderCheckinCache : IOrderCheckinCache
    {
        private const string FileName = "cardcache.json";

        private readonly IDisposable _subscription;

        /// <summary>
        /// Resolved when the instance is created, so PluginContext must already be initialized at
        /// that point; every read, write and delete uses this one path.
        /// </summary>
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);

        /// <summary>
        /// Starts empty and is replaced in the constructor when a cache file is found, which a
        /// readonly field allows only during construction.
        /// </summary>
        private readonly IDictionary<Guid, ILoyaltyCard> _dictionary = new ConcurrentDictionary<Guid, ILoyaltyCard>();

        public OrderCheckinCache()
        {
            System.Diagnostics.Debug.WriteLine("OrderCheckin constructed");

            //Загружаем файл кэша если есть
            if (System.IO.File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info("Загрузка кэша карт из файла " + _cacheFilePath + "...");
                // Deserialized into the concrete LoyaltyCard type because Json.NET cannot create
                // instances of an interface, then each value is cast back to ILoyaltyCard for the
                // concurrent copy.
                var collection = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<Guid, LoyaltyCard>>(System.IO.File.ReadAllText(_cacheFilePath));
                _dictionary = new ConcurrentDictionary<Guid, ILoyaltyCard>(collection.ToDictionary(t => t.Key, t => (ILoyaltyCard)t.Value));

                foreach (var cache in _dictionary)
                {
                    PluginContext.Log.Info($"{cache.Key} - {cache.Value.AccountNumber}");
                }
            }

            //Планируем обновление кэша
            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);
            System.Diagnostics.Debug.WriteLine("OrderCheckin constructed");
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }

        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        public void Add(Guid orderId, [NotNull] ILoyaltyCard card)
        {
            if (card == null) throw new ArgumentNullException(nameof(card));
            // A duplicate is refused, so an existing link is only replaced deliberately through
            // Update or AddOrUpdate.
            if (Contains(orderId)) { throw new ArgumentException("orderId already exists in cache."); }

            _dictionary.Add(orderId, card);
            PluginContext.Log.Info($"К заказу {PluginContext.Operations.GetOrderById(orderId).Number} привязана карта {card.AccountNumber}");
            SerializeCacheToFileAsync();
        }

        public void Update(Guid orderId, [NotNull] ILoyaltyCard card)
        {
            if (card == null) throw new ArgumentNullException(nameof(card));
            if (!Contains(orderId)) { throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache."); }
            // The previous card is read before it is overwritten so the log line can show both
            // account numbers.
            var oldCard = _dictionary[orderId];
            _dictionary[orderId] = card;

            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"В заказе {PluginContext.Operations.GetOrderById(orderId).Number} перепривязана карта. Старая:{oldCard.AccountNumber} Новая:{card.AccountNumber}");
            
        }

        [NotNull]
        public ILoyaltyCard GetById(Guid orderId)
        {
            if (!Contains(orderId)) { throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache."); }

            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, [CanBeNull] out ILoyaltyCard card)
        {
            return _dictionary.TryGetValue(orderId, out card);
        }


        public void AddOrUpdate(Guid orderId, ILoyaltyCard card)
        {
            if (card == null) throw new ArgumentNullException(nameof(card));

            // Checking first avoids the exception Add raises for an order it already knows and the
            // one Update raises for an order it does not know.
            if (Contains(orderId))
            {
                Update(orderId, card);
            }
            else
            {
                Add(orderId, card);
            }
            
        }

        /// <summary>
        /// The printer and progress bar are what the session-closing subscription passes in; they
        /// are not used, and the links simply expire with the session.
        /// </summary>
        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            PluginContext.Log.Info("Удаление кэш файла для привязок карт(закрытие кассовой смены).");
            Clear();
        }

        private void Clear()
        {
            _dictionary.Clear();

            // The file is removed as well, otherwise the next constructor would reload links from
            // the closed session.
            System.IO.File.Delete(_cacheFilePath);
        }

        private void SerializeCacheToFileAsync()
        {
            // The whole dictionary is serialized on a separate task and the caller does not wait
            // for it, so the file can briefly lag behind the in-memory state.
            var task = new Task(() =>
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_dictionary)));
            task.Start();
        }
    }
}
