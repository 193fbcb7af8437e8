/*
 * Token reply read from JSON, carrying a correlation id and the token string.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public class TokenResponse {
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
