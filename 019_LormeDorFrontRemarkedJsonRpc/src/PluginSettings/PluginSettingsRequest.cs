/*
 * Serializes as a single "token" field whose value is read from the ConfigToken application
 * setting on every access; the property has no setter.
 */
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.PluginSettings
{
    public class PluginSettingsRequest
    {
        [JsonProperty("token")]
        public string Token
        {
            get => Settings.Default.ConfigToken;
        }
    }
}
