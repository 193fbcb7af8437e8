/*
 * Loads the plugin's JSON settings once and exposes them through instance, which FireBaseClient
 * reads for its server address and timeout.
 */
namespace LormeDor.iiko.Back.Plugins.Biometric
{
    using System;
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// Настройки из конфига
    /// </summary>
    public class FireBaseSettings
    {
        private static SettingsJsonDTO _instance;

        public string serverAddress { get; set; }

        public int timeout { get; set; }

        /// <summary>
        /// Конфигурация приложения из json-файла
        /// </summary>
        public static SettingsJsonDTO instance
        {
            get
            {
                return _instance;
            }
        }

        static FireBaseSettings()
        {
            // Runs once, on first access to the class.
            _instance = LoadConfig();
        }

        /// <summary>
        /// Загружает конфигурацию приложения из json-файла
        /// </summary>
        private static SettingsJsonDTO LoadConfig()
        {
            try
            {
                // The relative file name resolves against the process's current directory.
                var fileContent = System.IO.File.ReadAllText("LormeDorBiometric.config.json");
                var config = JsonConvert.DeserializeObject<SettingsJsonDTO>(fileContent);
                return config;
            }
            catch (Exception)
            {
                // Any read or parse failure leaves instance null, and FireBaseClient then fails
                // when it first reads the settings.
                return null;
            }
        }
    }
}
