/*
 * Payment notification body mapping order reference, terminal, transaction, amounts, currency,
 * order Guid, response code and message, auth code and creation time.
 */
using System;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class WebhookApiResponse
    {
        public string order_reference { get; set; }
        public string terminal_id { get; set; }
        public string transaction_id { get; set; }
        /// <summary>
        /// Nullable, so a missing or null amount deserializes as null rather than 0.
        /// </summary>
        public int? amount { get; set; }
        public int? reward_amount { get; set; }
        public int? card_amount { get; set; }
        public string currency { get; set; }
        public Guid iiko_order_id { get; set; }
        public int? response_code { get; set; }
        public string response_message { get; set; }
        public string auth_code { get; set; }
        public DateTime created_at { get; set; }
    }
}
