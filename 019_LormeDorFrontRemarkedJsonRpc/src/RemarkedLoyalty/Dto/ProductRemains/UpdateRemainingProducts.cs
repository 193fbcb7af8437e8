using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.ProductRemains
{
    /// <summary>
    /// Базовый ответ запроса /ws/service/SetProductAvailability
    /// </summary>
    public class BaseUpdateEntityResponse
    {
        /// <summary>
        /// Статус запроса.
        ///
        /// `200` = Успех.
        ///
        /// `400` = Ошибка.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// Текстовое описание ошибки.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Request body listing product availability. Each product is identified by its Guid, and
    /// AllowedForSale sets whether it can be sold.
    /// </summary>
    public class RemainingProductsRequest
    {
        /// <summary>
        /// Список блюд.
        /// </summary>
        [JsonProperty("products")]
        public List<RemainingProduct> Products { get; set; }
    }

    /// <summary>
    /// Блюдо.
    /// </summary>
    public class RemainingProduct
    {
        /// <summary>
        /// Идентификатор блюда.
        /// </summary>
        [JsonProperty("guid")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Признак доступности блюда для продажи.
        /// </summary>
        [JsonProperty("allowedForSale")]
        public bool AllowedForSale { get; set; }
    }
}
