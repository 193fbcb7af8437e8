/*
 * JSON shape of a table's status; the reserve it belongs to goes under reserveGUID, and all fields
 * are strings.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetTableStatusLogic.GetTableStatusDTO
{
    internal class TableStatus
    {
        [JsonProperty("guid")]
        public string TableId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("reserveGUID")]
        public string ReserveId { get; set; }
    }
}
