/*
 * Keeps each order's loyalty binding in a dictionary keyed by order id and mirrors it to a JSON
 * file in the plugin's data storage directory. The constructor reloads that file, or moves an
 * unreadable one aside and starts empty. Add, Update and Delete each rewrite the whole file
 * through a SerialQueue, so writes run one at a time in call order. Closing the cafe session
 * empties the dictionary and deletes the file. Dispose unsubscribes and waits for the last queued
 * write.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Extensions;
using Resto.Front.Api.V6.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeDor.Front.Plugins.AzsLoyalty.Cache
{
    public class OrderCheckinCache : IDisposable
    {
        private const string FileName = "checkinCache.json";
        /// <summary>
        /// Field initializers run before the constructor body, so PluginContext.Integration must
        /// already be available when the cache is created.
        /// </summary>
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);

        private IDictionary<Guid, OrderCheckin> _dictionary = new ConcurrentDictionary<Guid, OrderCheckin>();
        private readonly IDisposable _subscription;

        /// <summary>
        /// Chains the file writes so that a later snapshot never runs before an earlier one.
        /// </summary>
        private readonly SerialQueue queue = new SerialQueue();

        public OrderCheckinCache()
        {
            PluginContext.Log.Info("Constructing OrderCheckinCache");
            //Загрузка кэша из файла
            if (File.Exists(_cacheFilePath))
            {
                try
                {
                    PluginContext.Log.Info("Загрузка кэша карт из файла " + _cacheFilePath + "...");
                    // If the file holds the JSON literal null, this returns null and ToDictionary
                    // throws, sending control to the backup path below.
                    var dictionary = JsonConvert.DeserializeObject<Dictionary<Guid, OrderCheckin>>(File.ReadAllText(_cacheFilePath));
                    _dictionary = new ConcurrentDictionary<Guid, OrderCheckin>(dictionary.ToDictionary(t => t.Key, t => t.Value));
                    foreach (var item in _dictionary)
                    {
                        PluginContext.Log.Info($"{item.Key} - {item.Value.ClientCode} - {item.Value.Bonus} ");
                    }
                }
                catch (Exception)
                {
                    _dictionary = new Dictionary<Guid, OrderCheckin>();
                    // Strips ".json" and appends a minute-resolution timestamp, giving for example
                    // checkinCache-<day>-<month>-<year>-<hour>-<minute>-bug.json.
                    var backupFilename = _cacheFilePath.Remove(_cacheFilePath.LastIndexOf(".json"), 5) + "-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm") + "-bug.json";
                    File.Move(_cacheFilePath, backupFilename);
                    PluginContext.Log.Error($"Не удалось загрузить кэш карт, старый файл кэша перемещён в {backupFilename}");
                }
            }

            // The subscription handle is kept so that Dispose can detach the handler.
            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);

            PluginContext.Log.Info("OrderCheckinCache constructed");
        }

        public bool Contains(Guid orderId) => _dictionary.ContainsKey(orderId);

        public void Add(Guid orderId, [NotNull] OrderCheckin checkin)
        {
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} already exists in cache.");
            }

            // Throws if the key appeared between the Contains check and this call; the log after
            // it needs the order to exist in the front.
            _dictionary.Add(orderId, checkin);
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"К заказу {PluginContext.Operations.GetOrderById(orderId).Number} привязан клиент {checkin.ClientCode}");
        }

        public void Update(Guid orderId, [NotNull] OrderCheckin checkin)
        {
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            var oldClientCode = _dictionary[orderId].ClientCode;
            // Replaces the whole entry rather than merging it, so callers must pass every field,
            // including Bonus.
            _dictionary[orderId] = checkin;
            SerializeCacheToFileAsync();
            PluginContext.Log.Info(
                $"В заказе {PluginContext.Operations.GetOrderById(orderId).Number} перепривязана клиент. " +
                $"Старый: {oldClientCode} Новый:{checkin.ClientCode} Сумма баллов к списанию {checkin.Bonus}");
        }

        public void Delete(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            _dictionary.Remove(orderId);
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"Очищена информация по карте из заказа {orderId}.");
        }

        [NotNull]
        public OrderCheckin GetById(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, [CanBeNull] out OrderCheckin info)
        {
            // Unlike GetById this does not throw; a missing order gives false and a null info.
            return _dictionary.TryGetValue(orderId, out info);
        }

        public void AddOrUpdate(Guid orderId, OrderCheckin checkin)
        {
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (Contains(orderId))
            {
                Update(orderId, checkin);
            }
            else
            {
                Add(orderId, checkin);
            }
        }

        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            PluginContext.Log.Info("Удаление кэш файла для привязок карт(закрытие кассовой смены).");
            Clear();
        }

        private void Clear()
        {
            _dictionary.Clear();
            // The file is removed only here; after a restart the cache then loads empty.
            File.Delete(_cacheFilePath);
        }

        private void SerializeCacheToFileAsync()
        {
            // Сериализация состояния выполняется в очереди.
            // Это нужно, чтобы файл всегла был в корректном состоянии
            queue.Enqueue(() =>
            {
                // The dictionary is read when the task runs, not when it is queued, so each write
                // stores the latest state.
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_dictionary));
            });
        }

        public void Dispose()
        {
            _subscription.Dispose();
            queue.Dispose();
        }
    }
}
