/*
 * Error reply read from JSON, pairing a correlation id with the text under errorDescription.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    public class TRNErr
    {
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }
        [JsonProperty("errorDescription")]
        public string Err { get; set; }
    }
}
