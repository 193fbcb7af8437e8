using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.TransportApi
{
    /// <summary>
    /// Запрос и ответ получения токена iikoTransport.
    /// </summary>
    public class AuthorizationDto
    {
        /// <summary>
        /// Only apiLogin is set here; the same type also carries the token or the error description
        /// read back from the reply.
        /// </summary>
        public AuthorizationDto(string apiKey)
        {
            ApiKey = apiKey;
        }

        [JsonProperty("apiLogin")]
        public string ApiKey { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }
    }

    public class CustomerInfoRequest
    {
        public CustomerInfoRequest(CustomerSearchType type, string value)
        {
            Type = type;
            Value = value;
        }

        [JsonProperty("type")]
        public CustomerSearchType Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class TransportCustomerInfoResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
