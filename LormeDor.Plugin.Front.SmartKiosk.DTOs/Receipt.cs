using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs
{
    /// <summary>
    /// A slip the kiosk prints: the name of its template (e.g. "giftcard") and the values put into it.
    /// </summary>
    public class Receipt
    {
        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }
    }
}
