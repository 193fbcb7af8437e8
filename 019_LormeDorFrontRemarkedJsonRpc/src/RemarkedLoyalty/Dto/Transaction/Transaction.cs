using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction
{
    /// <summary>
    /// Транзакция лояльности: запрос подтверждения/отката и ответ сервера.
    /// </summary>
    public class Transaction : BaseToken
    {
        public Transaction()
        {
        }

        /// <summary>
        /// Null payments leave Payments null, and then "payments" is dropped from the JSON; an
        /// empty sequence is sent as [].
        /// </summary>
        public Transaction(int? transactionId, IEnumerable<IPaymentItem> payments)
        {
            TransactionId = transactionId;
            // The payment type Guid is sent in its default hyphenated form.
            Payments = payments?.Select(p => new TransactionPayment { PaymentTypeId = p.Type.Id.ToString(), Sum = p.Sum }).ToList();
        }

        [JsonProperty("transaction_id")]
        public int? TransactionId { get; set; }

        [JsonProperty("payments", NullValueHandling = NullValueHandling.Ignore)]
        public List<TransactionPayment> Payments { get; set; }

        [JsonProperty("show_info")]
        public ShowInfo ShowInfo { get; set; }

        [JsonProperty("cheque")]
        public Cheque Cheque { get; set; }

        /// <summary>
        /// Only the id changes; payments, show_info and cheque keep their values.
        /// </summary>
        public void ChangeTransactionId(int transactionId)
        {
            TransactionId = transactionId;
        }
    }

    public class TransactionPayment
    {
        [JsonProperty("guid")]
        public string PaymentTypeId { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }

    /// <summary>
    /// Текст и QR код для печати на чеке.
    /// </summary>
    public class Cheque
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("qr")]
        public string Qr { get; set; }
    }
}
