using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Extensions;
using Resto.Front.Api.V5.UI;

namespace LormeDor.Front.Plugins.Brilenor.Cache
{
    /// <summary>
    /// Класс для устойчивого хранения пар <Гуид ордера-информации о пользователе>.
    /// Гуиды добавляются в кэш только когда клиент выбирает карту. По закрытию кассовой смены кэш сбрасывается.
    /// </summary>
    public class OrderCheckinCache : IDisposable
    {
        /// <summary>
        /// Kept in the plugin data directory so card bindings survive a restart until the till
        /// shift closes.
        /// </summary>
        private const string FileName = "cardcache.json"; //Имя файла кэша.
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName); //Путь полный к файлу кэша.
        private readonly IDictionary<Guid, OrderCheckin> _dictionary = new Dictionary<Guid, OrderCheckin>(); //Словарь пар <ид заказа-информация по карте>
        private readonly IDisposable _subscription;
        private readonly SerialQueue queue = new SerialQueue();

        public OrderCheckinCache()
        {
            PluginContext.Log.Info("Constructing OrderCheckinCache");

            //Восстанавливаем словарь кэша из файла (если таковой есть).
            if (File.Exists(_cacheFilePath))
            {
                try
                {
                    PluginContext.Log.Info("Загрузка кэша карт из файла " + _cacheFilePath + "...");

                    var tempDictionary = JsonConvert.DeserializeObject<Dictionary<Guid, OrderCheckin>>(File.ReadAllText(_cacheFilePath));
                    // Replaces the field initializer; the loaded map is copied, so later changes
                    // never touch the deserialized object.
                    _dictionary = new ConcurrentDictionary<Guid, OrderCheckin>(tempDictionary.ToDictionary(t => t.Key, t => t.Value));

                    foreach (var item in _dictionary)
                    {
                        // A stored entry with a null ClientInfo throws here and sends the whole
                        // file to the catch branch.
                        PluginContext.Log.Info($"{item.Key} - {item.Value.ClientInfo.Id} - {item.Value.PointsToSpend} ");
                    }
                }
                catch (Exception) //Если не удалось прочитать кэша карт.
                {
                    // Starting empty keeps the plugin running; the bad file is moved aside rather
                    // than deleted so it can be inspected and is not read again on the next start.
                    _dictionary = new Dictionary<Guid, OrderCheckin>();
                    // For "cardcache.json" at 14:05 on 3 March 2021 this gives
                    // "cardcache-03-03-2021-14-05-bug.json"; a second failure in the same minute
                    // makes File.Move throw, because the target already exists.
                    var bugFilePath = _cacheFilePath.Remove(_cacheFilePath.LastIndexOf(".json")) + "-" + DateTime.Now.ToString(@"dd-MM-yyyy-HH-mm") + "-bug.json";
                    File.Move(_cacheFilePath, bugFilePath);
                    PluginContext.Log.Error("Не удалось загрузить кэш карт, старый файл кэша перемещён в " + bugFilePath);
                }
            }

            // The subscription is released in Dispose, so the cache must be disposed when the
            // plugin stops.
            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);
            PluginContext.Log.Info("OrderCheckinCache constructed");
        }

        //Метод возвращает true, если  в словаре уже есть кортеж с таким orderid.
        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        //Метод для добавления пар в кэш. Кортежи добавляются только с разными guid заказов.
        public void Add(Guid orderId, OrderCheckin checkin)
        {
            // Null is rejected before the duplicate check, so nothing is written for a bad value.
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (Contains(orderId))
            {
                // Adding an order twice is an error; use Update or AddOrUpdate to replace a card.
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} already exists in cache.");
            }

            _dictionary.Add(orderId, checkin);
            // The file write runs on the queue after this returns; the log line below can come
            // first.
            SerializeCacheToFileAsync();
            // GetOrderById runs after the entry is stored and saved, so if it fails the binding is
            // still kept.
            PluginContext.Log.Info($"К заказу {PluginContext.Operations.GetOrderById(orderId).Number} привязана карта {checkin.ClientInfo.Id}");
        }

        //Метод служит для перепривязки карты к заказу.
        public void Update(Guid orderId, OrderCheckin checkin)
        {
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            // The old value is read only for the log line.
            var oldValue = _dictionary[orderId];
            _dictionary[orderId] = checkin;
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"В заказе {PluginContext.Operations.GetOrderById(orderId).Number} перепривязана карта. " +
                $"Старая:{oldValue.ClientInfo.Id} Новая:{checkin.ClientInfo.Id} " +
                $"Сумма баллов к списанию {checkin.PointsToSpend}");
        }

        //Метод для удаления пар из кэша. Удаляет по заданному orderId.
        public void Delete(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            // Removing a missing order throws here, unlike PurchaseCache.Delete, which ignores it.
            _dictionary.Remove(orderId);
            SerializeCacheToFileAsync();
            PluginContext.Log.Info($"Очищена информация по карте из заказа {orderId}.");
        }

        //Получить значение по ключу orderid
        public OrderCheckin GetById(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            return _dictionary[orderId];
        }

        //Получить значение по ключу orderid, если такого нет - возвращается false
        public bool TryGetById(Guid orderId, out OrderCheckin info)
        {
            return _dictionary.TryGetValue(orderId, out info);
        }

        //Для добавления информации по карте. Если для этого заказа кэше есть запись, то она будет перезаписана.
        public void AddOrUpdate(Guid orderId, OrderCheckin checkin)
        {
            if (checkin == null) throw new ArgumentNullException(nameof(checkin));

            if (Contains(orderId))
            {
                // Both branches repeat the null check and save the file themselves.
                Update(orderId, checkin);
                return;
            }
            Add(orderId, checkin);
        }

        //Обработчик, очищающий кэш по закрытию кассовой смены.
        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            PluginContext.Log.Info("Удаление кэш файла для привязок карт(закрытие кассовой смены).");
            Clear();
        }

        //Метод для удаления всех записей из кэша.
        private void Clear()
        {
            _dictionary.Clear();
            // The file is deleted at once, outside the queue; a save still waiting in the queue
            // can write the old entries back.
            File.Delete(_cacheFilePath);
        }

        //Сохраняет _dictionary в файл по пути _cacheFilePath
        private void SerializeCacheToFileAsync()
        {
            // The snapshot is taken now, so the queued write stores the state as of this call and
            // not whatever the map holds when the task runs.
            var currentDictionary = new Dictionary<Guid, OrderCheckin>(_dictionary);
            queue.Enqueue(() =>
            {
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(currentDictionary));
            });
        }

        public void Dispose()
        {
            // Unsubscribing comes first so no shift-close clear arrives while pending writes are
            // awaited.
            _subscription.Dispose();
            // Blocks until the last queued write has finished, so no save is lost on shutdown.
            queue.Dispose();
        }
    }
}
