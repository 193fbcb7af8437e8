/*
 * Payload of a "TableStatusChange" message. The JsonProperty attributes set each JSON key, so
 * TableId is written as "guid" and OrderId as "orderGuid". Every value is a preformatted string.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic.TableStatusChangedDTO
{
    public class ChangedTableWOReserveToSend
    {
        [JsonProperty("guid")]
        public string TableId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("reserveGUID")]
        public string ReserveId { get; set; }
        [JsonProperty("openTime")]
        public string OpenTime { get; set; }
        [JsonProperty("orderGuid")]
        public string OrderId { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
    }
}
