/*
 * Keeps pending Firebase orders keyed by order id, mirrors them to a JSON file in the plugin data
 * directory and periodically pushes them to Firebase. The constructor reloads any saved file, then
 * starts a timer whose callback, TrySendOrders, sends each cached order through
 * FireBaseClient.SendOrder and deletes the ones that succeed. Every successful Add, Update and
 * Delete queues a rewrite of the whole dictionary to the file on a SerialQueue, so the file tracks
 * what is still unsent.
 */
using LormeDor.Front.Plugins.Brilenor.Cache;
using LormeDor.iiko.Front.Biometric.FirebaseApiClient;
using Newtonsoft.Json;
using Resto.Front.Api.V4;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.IO;
using System.Linq;
using System.Threading;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    public class FirebaseCache : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the path is ready when the constructor
        /// checks for a saved file.
        /// </summary>
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);
        private const string FileName = "firebasecache.json";
        private readonly SerialQueue queue = new SerialQueue();
        private Timer _sendTimer;
        /// <summary>
        /// Replaced in the constructor when a saved file exists; both versions are concurrent
        /// dictionaries, because the timer thread and callers use it at the same time.
        /// </summary>
        private readonly IDictionary<Guid, FireBaseOrder> _dictionary = new ConcurrentDictionary<Guid, FireBaseOrder>();

        public FirebaseCache()
        {
            if (File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info("Загрузка заказов из файла " + _cacheFilePath + "...");
                var dict = JsonConvert.DeserializeObject<Dictionary<Guid, FireBaseOrder>>(File.ReadAllText(_cacheFilePath));
                // The loaded entries are copied into a new ConcurrentDictionary so the field keeps
                // its concurrent type.
                _dictionary = new ConcurrentDictionary<Guid, FireBaseOrder>(dict.ToDictionary(t => t.Key, t => t.Value));
            }
            PluginContext.Log.Info("Firebase Cache constructed");
            _sendTimer = new Timer(state =>
            {
                TrySendOrders();
            });
            // Due time and period are both SyncMinutesCount minutes in milliseconds, so the first
            // send happens one interval after construction, not at once; with 5 minutes both are
            // 300000.
            _sendTimer.Change(60 * 1000 * Properties.Settings.Default.SyncMinutesCount, 60 * 1000 * Properties.Settings.Default.SyncMinutesCount);
        }

        public void Dispose()
        {
           
        }

        public bool Contains(Guid employeeId)
        {
            return _dictionary.ContainsKey(employeeId);
        }

        public bool Add(Guid orderId, [NotNull] FireBaseOrder order)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            // A duplicate id is rejected with false rather than overwritten; use Update or
            // AddOrUpdate for that.
            if (Contains(orderId))
            {
                return false;
            }

            _dictionary.Add(orderId, order);
            SerializeCacheToFileAsync();
            return true;
        }

        public bool Update(Guid orderId, [NotNull] FireBaseOrder order)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            if (!Contains(orderId))
            {
                return false;
            }
            _dictionary[orderId] = order;
            SerializeCacheToFileAsync();

            return true;
        }

        public void Delete(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }
            _dictionary.Remove(orderId);
            SerializeCacheToFileAsync();
        }

        [NotNull]
        public FireBaseOrder GetById(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, [CanBeNull] out FireBaseOrder info)
        {
            return _dictionary.TryGetValue(orderId, out info);
        }

        public void AddOrUpdate(Guid orderId, FireBaseOrder order)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            if (Contains(orderId))
            {
                Update(orderId, order);
            }
            else
            {
                Add(orderId, order);
            }
        }

        private void SerializeCacheToFileAsync()
        {
            queue.Enqueue(() =>
            {
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_dictionary));
            });
        }

        private void TrySendOrders()
        {
            PluginContext.Log.Info("Trying to send Firebase Orders");
            // ToList snapshots the entries so Delete can remove sent orders during the loop; an
            // order that fails to send stays for the next tick.
            foreach (var firebaseOrder in _dictionary.ToList())
            {
                PluginContext.Log.Info($"Trying to send {firebaseOrder.Key}");
                if (FireBaseClient.SendOrder(firebaseOrder.Value))
                {
                    Delete(firebaseOrder.Key);
                }
                else PluginContext.Log.Info($"Failed to send {firebaseOrder.Key}");
            }
        }
    }
}
