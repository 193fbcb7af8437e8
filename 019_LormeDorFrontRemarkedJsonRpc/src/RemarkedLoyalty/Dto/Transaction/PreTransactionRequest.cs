/*
 * Token-bearing bodies: one for a guest's order with optional bonus withdrawal, one changing an
 * existing transaction's withdrawal.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction
{
    public class PreTransactionRequest: BaseToken
    {
        [JsonProperty("guest_id")] 
        public int GuestId { get; set; }
        
        /// <summary>
        /// Writes withdraw_bonuses as null instead of dropping the key when no amount is set.
        /// </summary>
        [JsonProperty("withdraw_bonuses", NullValueHandling = NullValueHandling.Include)] 
        public int? WithdrawBonuses { get; set; }
        
        [JsonProperty("order")]
        public BaseOrder Order { get; set; }
    }

    public class UpdateTransactions : BaseToken
    {
        [JsonProperty("transaction_id")]
        public int TransactionId { get; set; }
        [JsonProperty("withdraw_bonuses")]
        public int WinthdrawBonuses { get; set; }
    }
}
