/*
 * Holds the refresh and access token strings mapped from the JSON keys "refresh" and "access".
 */
using Newtonsoft.Json;

namespace LormeDor.Biometric.ApiClient.NewDTOs {
    public class TokenObtainPair
    {

        [JsonProperty("refresh")]
        public string Refresh { get; set; }

        [JsonProperty("access")]
        public string Access { get; set; }
    }
}
