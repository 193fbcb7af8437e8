using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.QrCoffee.Cache
{
    /// <summary>
    /// Ids of the orders whose codes were already served, kept in a file of the plugin's data
    /// directory so that a restart does not print them again.
    /// </summary>
    public class OrderCache : IDisposable
    {
        private static OrderCache _instance;
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly HashSet<Guid> _orders;

        private OrderCache()
        {
            _path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "QrCoffeeOrderCache.json");
            _orders = File.Exists(_path)
                ? JsonConvert.DeserializeObject<HashSet<Guid>>(File.ReadAllText(_path)) ?? new HashSet<Guid>()
                : new HashSet<Guid>();
        }

        public static OrderCache Instance => _instance ?? (_instance = new OrderCache());

        public bool Contains(Guid orderId)
        {
            lock (_lock)
            {
                return _orders.Contains(orderId);
            }
        }

        public void Add(Guid orderId)
        {
            lock (_lock)
            {
                if (_orders.Add(orderId))
                {
                    File.WriteAllText(_path, JsonConvert.SerializeObject(_orders));
                }
            }
        }

        /// <summary>
        /// Ends this instance; the next start reads the file again.
        /// </summary>
        public void Dispose()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
