using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction.CheckTransaction
{
    public class CheckTransactionRequest : BaseToken
    {
        /// <summary>
        /// confirmationCode is optional; when it is null, "code" is left out of the JSON, not sent
        /// as null.
        /// </summary>
        public CheckTransactionRequest(int transactionId, int? confirmationCode = null)
        {
            TransactionId = transactionId;
            ConfirmationCode = confirmationCode;
        }

        [JsonProperty("transaction_id")]
        public int TransactionId { get; set; }

        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public int? ConfirmationCode { get; set; }
    }

    public class CheckTransactionResponse
    {
        /// <summary>
        /// The status is read by member name; a name that matches no member makes deserialization
        /// throw.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("status")]
        public CheckTransactionStatus CheckTransactionStatus { get; set; }
    }
}
