/*
 * One network account of a customer; JSON Identity and Params map to Id and Parameters.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiNetAccount
    {
        public string Type { get; set; }

        [JsonProperty("Identity")]
        public string Id { get; set; }

        [JsonProperty("Params")]
        public string Parameters { get; set; }
    }
}
