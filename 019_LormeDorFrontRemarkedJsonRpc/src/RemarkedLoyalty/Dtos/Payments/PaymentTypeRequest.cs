using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.Payments
{
    /// <summary>
    /// Тип оплаты iiko для выгрузки на сервер лояльности.
    /// </summary>
    public class PaymentTypeRequest
    {
        [JsonProperty("guid")]
        public string PaymentTypeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Disabled types are sent too, with is_enabled false, so the server gets the full list.
        /// </summary>
        public static List<PaymentTypeRequest> GetPaymentTypeItems()
        {
            return PluginContext.Operations.GetPaymentTypes()
                .Select(p => new PaymentTypeRequest { PaymentTypeId = p.Id.ToString(), Name = p.Name, IsEnabled = p.IsEnabled })
                .ToList();
        }
    }
}
