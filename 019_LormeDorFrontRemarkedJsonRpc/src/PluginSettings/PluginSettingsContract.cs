/*
 * Shapes the JSON for reading plugin settings: SettingsRequest sends the configured token, and
 * PluginSettings receives the reserve, loyalty and transport sections.
 */
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.Properties;

namespace LormeDor.Front.Remarked.JsonRpc.PluginSettings
{
    /// <summary>
    /// Объект с настройками плагина
    /// </summary>
    public class PluginSettings
    {
        [JsonProperty("reserve")]
        public Reserve Reserve { get; set; }

        [JsonProperty("loyalty")] 
        public Loyalty Loyalty { get; set; }

        [JsonProperty("transport_settings")]
        public TransportSettings TransportSettings { get; set; }
    }

    /// <summary>
    /// Запрос для получения настроек плагина
    /// </summary>
    public class SettingsRequest
    {
        /// <summary>
        /// Getter-only and read on each access, so serialization sends the current stored token and
        /// deserialization leaves it untouched.
        /// </summary>
        [JsonProperty("token")]
        public string Token => Settings.Default.ConfigToken;
    }
}
