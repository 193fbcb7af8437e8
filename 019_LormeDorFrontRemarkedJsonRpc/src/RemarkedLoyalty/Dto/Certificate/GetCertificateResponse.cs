using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    /// <summary>
    /// Возвращает информацию о сертификате.
    /// </summary>
    public class GetCertificateResponse
    {
        /// <summary>
        /// Идентификатор предложения.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Название (заголовок) предложения.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Тип сертификатов, представленных данным предложением.
        /// </summary>
        [JsonProperty("type")]
        public CertificateType CertificateType { get; set; }

        /// <summary>
        /// Номинал сертификата.
        /// </summary>
        [JsonProperty("nominal")]
        public int Nominal { get; set; }

        /// <summary>
        /// Список блюд, к которым применим сертификат.
        /// </summary>
        [JsonProperty("dishes")]
        public List<Dish> Dishes { get; set; }

        /// <summary>
        /// Указывает, можно ли задавать в заказе сразу несколько блюд, к которым применим сертификат. Если
        /// false, то к заказу может быть привязано только одно блюдо из списка dishes.
        /// </summary>
        [JsonProperty("dish_multiselect")]
        public bool DishMultiselect { get; set; }

        /// <summary>
        /// Признак предложения продажи сертификата.
        /// </summary>
        [JsonProperty("for_sale")]
        public bool ForSale { get; set; }
    }
}
