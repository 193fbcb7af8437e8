/*
 * Reconciliation batch for one merchant and business date: ApiReconciliationRequest wraps a list
 * of ReconciliationRecord entries, each describing one terminal transaction with its ids, type,
 * card, currency, amount, balance, fee and final status.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ReconciliationRecord
    {

        [JsonProperty("terminalTxNo")]
        public string TerminalTxNo { get; set; }

        /// <summary>
        /// The only numeric field; counts are sent as JSON numbers while amounts and balances go as
        /// strings.
        /// </summary>
        [JsonProperty("lineCount")]
        public int LineCount { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("cashierId")]
        public string CashierId { get; set; }

        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        [JsonProperty("gencode")]
        public string Gencode { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("balance")]
        public string Balance { get; set; }

        [JsonProperty("handlingFee")]
        public string HandlingFee { get; set; }

        [JsonProperty("finalStatus")]
        public string FinalStatus { get; set; }

    }

    public class ApiReconciliationRequest
    {
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        /// <summary>
        /// A plain string, so the caller sets its date format.
        /// </summary>
        [JsonProperty("businessDate")]
        public string BusinessDate { get; set; }

        /// <summary>
        /// Under default serializer settings this is written as null when left unset, since no
        /// NullValueHandling is set here.
        /// </summary>
        [JsonProperty("reconciliationRecords")]
        public List<ReconciliationRecord> ReconciliationRecords { get; set; }

    }
}
