/*
 * Holds a list of employee photos, shared by all instances through static fields, and mirrors it
 * to a JSON file in the plugin data directory. Each constructor reloads the list from that file if
 * it exists; UpdateList replaces it with a fresh download from IIkoClient.GetImages and queues a
 * rewrite of the file. TryGetByName finds a photo by exact user name.
 */
using LormeDor.Front.Plugins.Brilenor.Cache;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LormeDor.iiko.Front.Biometric.IIkoApiClient;
using Resto.Front.Api.V4;
using Newtonsoft.Json;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    public class ImageCache : IDisposable
    {
        private readonly static string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);
        private const string FileName = "imagecache.json";
        private static readonly SerialQueue queue = new SerialQueue();
        private static List<ApiImage> _list;

        public ImageCache()
        {
            if (File.Exists(_cacheFilePath))
            {
                PluginContext.Log.Info("Загрузка фото из файла " + _cacheFilePath + "...");
                _list = JsonConvert.DeserializeObject<List<ApiImage>>(File.ReadAllText(_cacheFilePath));
            }
            PluginContext.Log.Info("Image Cache constructed");
        }

        public void Dispose()
        {
        }
        public static bool UpdateList()
        {
            var list = IIkoClient.GetImages();
            // GetImages returns null only on a web error, so the old list is kept and false
            // returned; a partial download still replaces it.
            if (list != null)
            {
                _list = list;
                SerializeCacheToFileAsync();
                return true;
            }

            return false;
        }

        public ApiImage? TryGetByName(string name)
        {
            // With no list loaded yet, _list is null, FirstOrDefault throws and the catch returns
            // null.
            try
            {
                return _list.FirstOrDefault(i => i.UserName == name);
            }
            catch (Exception)
            {
                ApiImage? apiImage = null;
                return apiImage;
            }
        }
        
        private static void SerializeCacheToFileAsync()
        {
            queue.Enqueue(() =>
            {
                File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(_list));
            });
        }
    }
}
