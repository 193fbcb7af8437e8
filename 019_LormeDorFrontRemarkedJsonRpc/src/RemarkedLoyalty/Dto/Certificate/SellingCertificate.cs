using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    /// <summary>
    /// Информация о предложении продажи сертификата.
    /// </summary>
    public class SellingCertificate
    {
        /// <summary>
        /// Marks the parameterless constructor for Newtonsoft.Json so that the (id, orderItemId)
        /// overload is not used during deserialization.
        /// </summary>
        [JsonConstructor]
        public SellingCertificate()
        { }
        
        /// <summary>
        /// orderItemId is written to JSON as "item_guid".
        /// </summary>
        public SellingCertificate(int id, Guid orderItemId)
        {
            Id = id;
            OrderItemId = orderItemId;
        }
        
        /// <summary>
        /// Идентификатор предложения.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Идентификатор позиции сессионных скидок или номера карты (если в разделе “Скидки” установлена опция
        /// привязки номера карты к скидке, и кассиром был отсканирован номер карты) совместно с идентификатором
        /// промо-акции.
        /// </summary>
        [JsonProperty("item_guid")]
        public Guid OrderItemId { get; set; }
    }
}
