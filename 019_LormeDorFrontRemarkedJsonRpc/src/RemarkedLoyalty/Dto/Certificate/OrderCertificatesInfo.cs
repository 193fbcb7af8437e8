/*
 * Wraps an order's two certificate lists, the applied certificates and the sale offers, into one
 * object whose properties serialize under "for_use" and "for_sale".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    /// <summary>
    /// Информация о примененных сертификатах в заказе.
    /// </summary>
    public class OrderCertificatesInfo
    {
        /// <summary>
        /// Both lists are stored by reference as passed, with no copy or null check, so a null
        /// argument leaves its property null.
        /// </summary>
        public OrderCertificatesInfo(List<AppliedCertificate> appliedCertificates,
            List<SellingCertificate> sellingCertificates)
        {
            AppliedCertificates = appliedCertificates;
            SellingCertificates = sellingCertificates;
        }

        /// <summary>
        /// Примененные сертификаты.
        /// </summary>
        [JsonProperty("for_use")]
        public List<AppliedCertificate> AppliedCertificates { get; private set; }

        /// <summary>
        /// Предложения для покупки.
        /// </summary>
        [JsonProperty("for_sale")]
        public List<SellingCertificate> SellingCertificates { get; private set; }
    }
}
