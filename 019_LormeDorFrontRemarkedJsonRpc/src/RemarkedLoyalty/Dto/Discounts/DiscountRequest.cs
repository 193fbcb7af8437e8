/*
 * Builds the discount-type list request by wrapping each discount type from
 * PluginContext.Operations.GetDiscountTypes() in a DiscountItem.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Discounts
{
    /// <summary>
    /// Запрос список типов скидок
    /// </summary>
    public class DiscountRequest
    {
        public DiscountRequest()
        {
            // This is the same mapping as DiscountItem.GetDiscountItems, and the snapshot is taken
            // when the request is constructed.
            Items = PluginContext.Operations.GetDiscountTypes().Select(d => new DiscountItem(d)).ToList();
        }

        /// <summary>
        /// Список типов скидок.
        /// </summary>
        [JsonProperty("items")]
        public List<DiscountItem> Items { get; set; }
    }
}
