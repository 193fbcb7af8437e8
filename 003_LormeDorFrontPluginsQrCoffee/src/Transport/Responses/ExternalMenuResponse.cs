using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.QrCoffee.Transport.Responses
{
    /// <summary>
    /// The external menu as the transport API sends it: item groups with their items.
    /// </summary>
    public class ExternalMenuResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("itemGroups")]
        public List<ItemGroup> ItemGroups { get; set; }
    }

    public class ItemGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("items")]
        public List<Item> Items { get; set; }
    }

    public class Item
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>The article of the menu product.</summary>
        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }

    public class TokenResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
