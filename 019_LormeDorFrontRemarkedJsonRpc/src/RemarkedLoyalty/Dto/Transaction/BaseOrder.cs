using System;
using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate;
using Newtonsoft.Json;
using SetOrderDTO = LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction
{
    /// <summary>
    /// Заказ, отправляемый на сервер лояльности.
    /// </summary>
    public class BaseOrder
    {
        /// <summary>
        /// The lists and the certificates info are kept by reference, so changing them later
        /// changes what gets serialized.
        /// </summary>
        public BaseOrder(Guid orderId, DateTime openDate, decimal resultSum, List<SetOrderDTO.Item> items,
            ICollection<string> promocodes, OrderCertificatesInfo certificatesInfo)
        {
            OrderId = orderId;
            // No culture is passed, so ':' becomes the current culture's time separator. For a
            // DateTime the offset is always the local machine's, whatever openDate's Kind.
            CreatedAt = openDate.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            OrderSum = resultSum;
            Items = items;
            Promocodes = promocodes;
            CertificatesInfo = certificatesInfo;
        }

        [JsonProperty("guid")]
        public Guid OrderId { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("sum")]
        public decimal OrderSum { get; set; }

        [JsonProperty("items")]
        public List<SetOrderDTO.Item> Items { get; set; }

        [JsonProperty("promocodes")]
        public ICollection<string> Promocodes { get; set; }

        [JsonProperty("certificates")]
        public OrderCertificatesInfo CertificatesInfo { get; set; }
    }

    /// <summary>
    /// Тело запросов order/update, order/bill и transaction/makeorupdate.
    /// </summary>
    public class MakeOrUpdateTransactionRequest : PreTransactionRequest
    {
        public MakeOrUpdateTransactionRequest()
        {
        }

        public MakeOrUpdateTransactionRequest(int guestId, BaseOrder order, int? transactionId, int? withdrawBonuses, string splittedOrder)
        {
            GuestId = guestId;
            Order = order;
            TransactionId = transactionId;
            WithdrawBonuses = withdrawBonuses;
            SplittedOrder = splittedOrder;
        }

        [JsonProperty("transaction_id")]
        public int? TransactionId { get; set; }

        [JsonProperty("splitted_order")]
        public string SplittedOrder { get; set; }
    }
}
