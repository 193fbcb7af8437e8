using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    /// <summary>
    /// Позиция номенклатуры iiko для выгрузки на сервер лояльности.
    /// </summary>
    public class NomenclatureItem
    {
        [JsonProperty("guid")]
        public Guid ProductId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Null when the product has no parent group; then it is sent as JSON null.
        /// </summary>
        [JsonProperty("category")]
        public Guid? CategoryId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// A snapshot of the active products at the moment of the call, one item per product, each
        /// with its own current price.
        /// </summary>
        public static List<NomenclatureItem> GetNomenclatureItems()
        {
            return PluginContext.Operations.GetActiveProducts().Select(p => new NomenclatureItem
            {
                ProductId = p.Id,
                Name = p.Name,
                CategoryId = p.TryGetParent()?.Id,
                Price = p.Price
            }).ToList();
        }
    }

    /// <summary>
    /// Ответ сервера на выгрузку данных.
    /// </summary>
    public class BaseApiResponse
    {
        [JsonProperty("status_code")]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Ответ сервера с ошибкой.
    /// </summary>
    public class UnsuccessfulResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
