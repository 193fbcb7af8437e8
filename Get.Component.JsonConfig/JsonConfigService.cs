using System;
using System.IO;
using Get.Component.JsonConfig.Abstractions;
using Newtonsoft.Json;

namespace Get.Component.JsonConfig
{
    /// <summary>
    /// Keeps the settings object in a JSON file. A missing file is created with the defaults of
    /// <typeparamref name="T"/>; only then may the old .NET config be migrated into it.
    /// </summary>
    public class JsonConfigService<T> : IConfigService<T> where T : class, new()
    {
        private readonly string _path;
        private T _settings;

        public JsonConfigService(string path, IConfigLogger logger)
        {
            _path = path;
            Logger = logger;
            if (File.Exists(path))
            {
                _settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T();
                Logger.Info($"Settings read from {path}");
                return;
            }

            _settings = new T();
            Created = true;
            Save(_settings);
            Logger.Info($"Settings file {path} created with default values");
        }

        /// <summary>True when this service created the file, i.e. the settings were never stored in JSON before.</summary>
        internal bool Created { get; }

        internal IConfigLogger Logger { get; }

        internal T Settings => _settings;

        public TV Get<TV>(Func<T, TV> selector) => selector(_settings);

        internal void Save(T settings)
        {
            _settings = settings;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }
}
