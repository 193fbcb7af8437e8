using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace LormeDor.Common.Cache
{
    /// <summary>
    /// A dictionary kept in a JSON file: every change is written to the file, and a cache made on the same path after
    /// a restart reads back what was written. Safe to use from several threads.
    /// </summary>
    public class SerializableCache<TKey, TValue> : IDisposable
    {
        private readonly object _locker = new object();
        private readonly string _path;
        private readonly JsonSerializerSettings _settings;
        private readonly Dictionary<TKey, TValue> _items;

        public SerializableCache(string path, JsonSerializerSettings settings = null)
        {
            _path = path;
            _settings = settings ?? new JsonSerializerSettings();
            _items = Load() ?? new Dictionary<TKey, TValue>();
        }

        /// <summary>A copy of the values, safe to enumerate while the cache changes.</summary>
        public List<TValue> Items
        {
            get { lock (_locker) return _items.Values.ToList(); }
        }

        /// <summary>A copy of the keys.</summary>
        public List<TKey> Keys
        {
            get { lock (_locker) return _items.Keys.ToList(); }
        }

        /// <summary>A copy of the entries.</summary>
        public List<KeyValuePair<TKey, TValue>> KeyValuePair
        {
            get { lock (_locker) return _items.ToList(); }
        }

        public int Count()
        {
            lock (_locker) return _items.Count;
        }

        public bool Contains(TKey key)
        {
            lock (_locker) return _items.ContainsKey(key);
        }

        public bool TryGetById(TKey key, out TValue value)
        {
            lock (_locker) return _items.TryGetValue(key, out value);
        }

        /// <summary>The value stored under the key, or the type's default when there is none.</summary>
        public TValue GetById(TKey key)
        {
            lock (_locker) return _items.TryGetValue(key, out var value) ? value : default;
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            lock (_locker)
            {
                _items[key] = value;
                Save();
            }
        }

        public void Delete(TKey key)
        {
            lock (_locker)
            {
                if (_items.Remove(key))
                    Save();
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _items.Clear();
                Save();
            }
        }

        public void Dispose()
        {
            lock (_locker) Save();
        }

        private Dictionary<TKey, TValue> Load()
        {
            if (!File.Exists(_path))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(File.ReadAllText(_path), _settings);
            }
            catch (JsonException)
            {
                // A file that no longer fits the stored type starts the cache empty; the next change overwrites it.
                return null;
            }
        }

        private void Save()
        {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_items, Formatting.Indented, _settings));
        }
    }

    /// <summary>A <see cref="SerializableCache{TKey,TValue}"/> keyed by Guid.</summary>
    public class SerializableCache<T> : SerializableCache<Guid, T>
    {
        public SerializableCache(string path, JsonSerializerSettings settings = null) : base(path, settings)
        {
        }
    }
}
