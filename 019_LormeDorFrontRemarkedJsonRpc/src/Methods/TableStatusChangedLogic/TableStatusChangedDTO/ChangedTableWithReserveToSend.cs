/*
 * Smaller table status payload with only the table id, status and reserve id. Its reserve key is
 * "ReserveGUID", with a capital R.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic.TableStatusChangedDTO
{
    public class ChangedTableWithReserveToSend
    {
        [JsonProperty("guid")]
        public string TableId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("ReserveGUID")]
        public string ReserveId { get; set; }
    }
}
