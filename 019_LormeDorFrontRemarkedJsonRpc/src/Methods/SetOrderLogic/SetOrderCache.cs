/*
 * Opens a SerializableCache of SetOrderCacheData backed by setOrderCache.json in the plugin's data
 * storage directory. The path field is initialised before the constructor body runs, so the cache
 * receives the full path.
 */
using System.IO;
using LormeDor.Common.Cache;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    internal class SetOrderCache
    {
        private const string _fileName = "setOrderCache.json";
        
        public SerializableCache<SetOrderCacheData> Cache { get; set; }
        private string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), _fileName);
        
        public SetOrderCache()
        {
            Cache = new SerializableCache<SetOrderCacheData>(_cacheFilePath);
        }
    }
}
