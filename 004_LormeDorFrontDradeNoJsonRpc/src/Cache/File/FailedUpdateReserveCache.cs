/*
 * Wraps a SerializablePool of FailedUpdateReserveCacheData that is bound to
 * failedUpdateReserveCache.json in the plugin's data storage directory, and builds that pool when
 * the cache object is constructed.
 */
using System.IO;
using LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs;
using LormeDor.Common.Cache;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.DradeNo.JsonRpc.Cache.File
{
    internal class FailedUpdateReserveCache
    {
        private const string _fileName = "failedUpdateReserveCache.json";

        /// <summary>
        /// The field initializer runs before the constructor body, so the path is already set when
        /// the pool is created. This also means PluginContext must be available whenever this class
        /// is instantiated.
        /// </summary>
        private string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), _fileName);

        internal SerializablePool<FailedUpdateReserveCacheData> Cache { get; set; }

        public FailedUpdateReserveCache()
        {
            Cache = new SerializablePool<FailedUpdateReserveCacheData>(_cacheFilePath);
        }
    }
}
