/*
 * Describes one table for the SetTables request: its number as the name, its id, and its section
 * id, all as strings.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetTablesLogic.SetTableDTO
{
    public class TablesToSend
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName = "guid")]
        public string TableId { get; set; }

        [JsonProperty(PropertyName = "hallGuid")]
        public string HallId { get; set; }
    }
}
