/*
 * Data holder for a payment: a transaction-data dictionary, a code, a receipt delivery method and
 * a guest id.
 */
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.JsonRPC.iiko {
    public class SSTPaymentInfo
    {
        public Dictionary<string, object> TransactionData { get; set; }
        public string SSTCode { get; set; }

        public string ReceiptDeliveryMethod { get; set; }

        public string GuestId { get; set; }
    }
}
