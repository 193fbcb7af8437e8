/*
 * Order creation reply: the order number, a production flag under requiresProduction, and an extra
 * info list that starts empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public class CreateOrderResponse {
        public int Number { get; set; }
        [JsonProperty("requiresProduction")]
        public bool RequiresProduction { get; set; }
        public List<object> AdditionalInfo { get; set; } = new List<object>();
    }
}
