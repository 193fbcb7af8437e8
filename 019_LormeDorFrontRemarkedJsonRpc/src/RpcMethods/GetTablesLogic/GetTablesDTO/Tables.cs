/*
 * JSON shape of a table with its name and the id of its hall, stored under hallGuid.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetTablesLogic.GetTablesDTO
{
    internal class Tables
    {
        [JsonProperty("guid")]
        public string TableId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("hallGuid")]
        public string HallId { get; set; }
    }
}
