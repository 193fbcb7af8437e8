/*
 * Serializes as token (from BaseToken's loyalty settings), guest_id and order; an unset GuestId is
 * sent as 0.
 */
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    public class PayWaysByTransactionRequest: BaseToken
    {
        /// <summary>
        /// В документации тип number
        /// </summary>
        [JsonProperty("guest_id")]
        public int GuestId { get; set; }

        [JsonProperty("order")]
        public BaseOrder Order { get; set; }
    }
}
