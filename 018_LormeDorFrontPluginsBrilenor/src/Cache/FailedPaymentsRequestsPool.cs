using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.Brilenor.WebApiClient;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using LormeDor.RavenLicensing;

namespace LormeDor.Front.Plugins.Brilenor.Cache
{
    /// <summary>
    /// Класс для отправки неуспешных запросов на сервер. Постоянно хранит запросы на случай потери соединения с сервером.
    /// </summary>
    class FailedPaymentsRequestsPool
    {
        
        private const string FileName = "pool.json"; //Имя файла кэша.
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName); //Путь полный к файлу кэша.
        /// <summary>
        /// Order matters only for the file; entries are removed by reference after they are sent.
        /// </summary>
        private readonly List<ApiPurchase> _failedRequests = new List<ApiPurchase>(); //Список для хранения неотправленных запросов.
        private volatile bool _sendIsRunning;

        public FailedPaymentsRequestsPool()
        {
            PluginContext.Log.Info("Constructing FailedPaymentsRequestsPool");
            //Восстанавливаем список неотправленных запросов из файла (если таковой есть).
            if (File.Exists(_cacheFilePath))
            {
                try
                {
                    PluginContext.Log.Info("Загрузка кэша запросов из файла " + _cacheFilePath + "...");
                    // Replaces the field initializer; a file containing "null" gives a null list,
                    // and the Count call then sends it to the catch branch.
                    _failedRequests = JsonConvert.DeserializeObject<List<ApiPurchase>>(File.ReadAllText(_cacheFilePath));
                    PluginContext.Log.Info($"В пуле неотправленных {_failedRequests.Count} заказов.");
                }
                catch (Exception) //Если не удалось прочитать пул.
                {
                    _failedRequests = new List<ApiPurchase>();
                    // Same naming as the caches: "pool-dd-MM-yyyy-HH-mm-bug.json", and a second
                    // failure in the same minute makes the move throw.
                    var bugFilePath = _cacheFilePath.Remove(_cacheFilePath.LastIndexOf(".json")) + "-" + DateTime.Now.ToString(@"dd-MM-yyyy-HH-mm") + "-bug.json";
                    File.Move(_cacheFilePath, bugFilePath);
                    PluginContext.Log.Error("Не удалось загрузить кэш запросов, старый файл кэша перемещён в " + bugFilePath);
                }
            }
            PluginContext.Log.Info("FailedPaymentsRequestsPool constructed");
        }

        //Добавление запроса в пул.
        public void Add(ApiPurchase purchase)
        {
            if (purchase == null) throw new ArgumentNullException(nameof(purchase));

            _failedRequests.Add(purchase);
            // The whole list is rewritten at once, outside any queue, so a request persists even
            // if the process stops immediately after.
            File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_failedRequests));
        }

        //Отправка всех неотправленных запросов.
        public void SendAll()
        {
            // The check and the set below are two separate steps, so two calls at the same moment
            // can both get past this point.
            if(_sendIsRunning)
            {
                return;
            }

            _sendIsRunning = true;
            // One task per pooled request, all sent in parallel; an empty pool finishes at once
            // and just rewrites the file.
            var sendTasks = _failedRequests.Select(p => new Task(() => TrySendOrder(p))).ToArray();
            foreach (var sendTask in sendTasks)
            {
                sendTask.Start();
            }
            try
            {
                // Blocks the caller until every send finishes; an exception in any send is rethrown
                // here, and the flag below is still cleared.
                Task.WaitAll(sendTasks);
                // Only requests that were not confirmed remain in the list when it is saved.
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_failedRequests));
            }
            finally
            {
                _sendIsRunning = false;
            }
        }

        //Пробуем отправить один неотправленный запрос.
        private bool TrySendOrder(ApiPurchase purchase)
        {
            ApiResponse response = Tseh85WebApiClient.AddPurchase(purchase);
            switch (response.Result)
            {
                case 0:
                    PluginContext.Log.Info("Заказ из пула успешно отправлен.");
                    // Tasks remove entries in parallel, and List is not thread-safe.
                    lock (_failedRequests)
                    {
                        _failedRequests.Remove(purchase);
                    }
                    return true;
                // Result 2 is logged as a lost connection; the request stays in the pool for a
                // later try.
                case 2:
                    PluginContext.Log.Warn("Из пула не удалось отправить заказ (отсутствует связь с сервером)");
                    return false;
                // Every other non-zero result is also kept in the pool and retried.
                default:
                    PluginContext.Log.Warn("Из пула не удалось отправить заказ (" + response.ErrorMessage + ")");
                    return false;
            }
        }
    }
}
