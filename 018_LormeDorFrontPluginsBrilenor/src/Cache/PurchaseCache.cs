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
    /// Класс для устойчивого хранения информации по покупкам.
    /// </summary>
    public class PurchaseCache : IDisposable
    {
        private const string FileName = "purchasecache.json"; //Имя файла кэша.
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName); //Путь полный к файлу кэша.
        /// <summary>
        /// The key is the order id, so each order has at most one stored purchase.
        /// </summary>
        private readonly IDictionary<Guid, Purchase> _dictionary = new Dictionary<Guid, Purchase>(); //Словарь пар <ордер гкид-информация об оплате>
        private readonly IDisposable _subscription;
        private readonly SerialQueue queue = new SerialQueue();

        public PurchaseCache()
        {
            PluginContext.Log.Info("Constructing PurchaseCache");
            //Восстанавливаем словарь кэша из файла (если таковой есть).
            if (File.Exists(_cacheFilePath))
            {
                try
                {
                    PluginContext.Log.Info("Загрузка кэша покупок из файла " + _cacheFilePath + "...");
                    var tempDictionary = JsonConvert.DeserializeObject<Dictionary<Guid, Purchase>>(File.ReadAllText(_cacheFilePath));
                    // Replaces the field initializer; the loaded map is copied into a new
                    // Dictionary.
                    _dictionary = new Dictionary<Guid, Purchase>(tempDictionary.ToDictionary(t => t.Key, t => t.Value));

                    foreach (var item in _dictionary)
                    {
                        PluginContext.Log.Info($"{item.Key} - {item.Value.Price} ");
                    }
                }
                catch (Exception) //Если не удалось прочитать кэш покупок.
                {
                    // Starting empty keeps the plugin running; the bad file is moved aside and is
                    // not read again on the next start.
                    _dictionary = new Dictionary<Guid, Purchase>();
                    // For "purchasecache.json" this gives
                    // "purchasecache-dd-MM-yyyy-HH-mm-bug.json" using local time; a second failure
                    // in the same minute makes File.Move throw.
                    var bugFilePath = _cacheFilePath.Remove(_cacheFilePath.LastIndexOf(".json")) + "-" + DateTime.Now.ToString(@"dd-MM-yyyy-HH-mm") + "-bug.json";
                    File.Move(_cacheFilePath, bugFilePath);
                    PluginContext.Log.Error("Не удалось загрузить кэш покупок, старый файл кэша перемещён в " + bugFilePath);
                }
            }

            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);
            PluginContext.Log.Info("PurchaseCache constructed");
        }

        //Метод возвращает true, если  в словаре уже есть кортеж с таким orderid.
        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        //Метод для удаления пар из кэша. Удаляет по заданному orderId.
        public void Delete(Guid orderId)
        {
            if(Contains(orderId)) //Если есть значение - удаляем. Если его нет можно проигнорировать (дело уже сделано).
            {
                // The order lookup runs before removal, so if it throws, the entry stays in the
                // cache.
                PluginContext.Log.Info($"Из кэша удалена оплата заказа №{PluginContext.Operations.GetOrderById(orderId).Number}");
                _dictionary.Remove(orderId);
                SerializeCacheToFileAsync();
            }
        }

        //Метод для добавления пар в кэш. Кортежи добавляются только с разными guid заказов.
        public void Add(Guid orderId, Purchase purchase)
        {
            if (purchase == null) throw new ArgumentNullException(nameof(purchase));

            if (Contains(orderId))
            {
                // At most one purchase per order; a second one for the same order is refused.
                throw new ArgumentException($"orderId already exists in cache.");
            }

            _dictionary.Add(orderId, purchase);
            PluginContext.Log.Info($"В кэш добавлена оплата заказа №{PluginContext.Operations.GetOrderById(orderId).Number} " +
                $"с картой {purchase.ClientId} на сумму {purchase.Price}, баллов использовано {purchase.Points}");
            // Saved after logging, so an exception from GetOrderById leaves the entry in memory
            // but not on disk.
            SerializeCacheToFileAsync();
        }

        //Получить значение по ключу orderid
        public Purchase GetById(Guid orderId)
        {
            if (!Contains(orderId))
            {
                throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache.");
            }

            return _dictionary[orderId];
        }

        //Получить значение по ключу orderid, если такого нет - возвращается false
        public bool TryGetById(Guid orderId, out Purchase purchase)
        {
            return _dictionary.TryGetValue(orderId, out purchase);
        }

        //Обработчик, очищающий кэш по закрытию кассовой смены.
        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            PluginContext.Log.Info("Удаление кэш файла для покупок (закрытие кассовой смены).");
            Clear();
        }

        //Метод для удаления всех записей из кэша.
        private void Clear()
        {
            _dictionary.Clear();
            // Unlike the card cache, the file is kept and overwritten with an empty map through
            // the queue, which keeps the order after any earlier pending writes.
            SerializeCacheToFileAsync();
        }

        //Сохраняет _dictionary в файл по пути _cacheFilePath
        private void SerializeCacheToFileAsync()
        {
            // The snapshot is taken now, so the queued write stores the state as of this call.
            var currentDictionary = new Dictionary<Guid, Purchase>(_dictionary);
            queue.Enqueue(() =>
                {
                    File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(currentDictionary));
                });
        }

        public void Dispose()
        {
            _subscription.Dispose();
            // Waits for the last queued write so shutdown does not cut a save short.
            queue.Dispose();
        }
    }
}
