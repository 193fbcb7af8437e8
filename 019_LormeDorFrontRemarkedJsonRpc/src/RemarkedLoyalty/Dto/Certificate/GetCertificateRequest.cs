using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    /// <summary>
    /// Запрос информации о сертификате.
    /// </summary>
    public class GetCertificateRequest
    {
        /// <summary>
        /// IsForSale chooses whether SearchData is looked up among sale offers (true) or among
        /// already issued certificates (false).
        /// </summary>
        public GetCertificateRequest(string searchData, bool isForSale = false)
        {
            SearchData = searchData;
            IsForSale = isForSale;
        }

        /// <summary>
        /// Идентификатор или код предложения.
        /// </summary>
        [JsonProperty("search_data")]
        public string SearchData { get; private set; }

        /// <summary>
        /// true, если поиск идет среди предложений на покупку.
        /// </summary>
        [JsonProperty("for_sale")]
        public bool IsForSale { get; private set; }
    }
}
