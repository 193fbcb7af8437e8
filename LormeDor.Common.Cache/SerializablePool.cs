using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace LormeDor.Common.Cache
{
    /// <summary>
    /// A list kept in a JSON file: every change is written to the file, and a pool made on the same path after a
    /// restart reads back what was written. Safe to use from several threads.
    /// </summary>
    public class SerializablePool<T> : IDisposable
    {
        private readonly object _locker = new object();
        private readonly string _path;
        private readonly List<T> _items;

        public SerializablePool(string path)
        {
            _path = path;
            _items = Load() ?? new List<T>();
        }

        /// <summary>A copy of the items, so callers may remove items while enumerating it.</summary>
        public List<T> List
        {
            get { lock (_locker) return new List<T>(_items); }
        }

        public void Add(T item)
        {
            lock (_locker)
            {
                _items.Add(item);
                Save();
            }
        }

        public void Remove(T item)
        {
            lock (_locker)
            {
                if (_items.Remove(item))
                    Save();
            }
        }

        public void Dispose()
        {
            lock (_locker) Save();
        }

        private List<T> Load()
        {
            if (!File.Exists(_path))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(_path));
            }
            catch (JsonException)
            {
                // A file that no longer fits the stored type starts the pool empty; the next change overwrites it.
                return null;
            }
        }

        private void Save()
        {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_items, Formatting.Indented));
        }
    }
}
