/*
 * Holds a guest lookup reply read from JSON: identity, name, lock code and point figures. Keys
 * missing from the payload keep the defaults set here, which are null strings, zero points and
 * false.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public class GuestIdentificationResult {
        [JsonProperty("guestId")]
        public string Id { get; set; } = null;
        [JsonProperty("guestName")]
        public string Name { get; set; } = null;
        [JsonProperty("lockCode")]
        public string LockCode { get; set; } = null;
        [JsonProperty("points")]
        public int Points { get; set; } = 0;
        [JsonProperty("pointsEquiv")]
        public int PointsEquiv { get; set; } = 0;
        [JsonProperty("pointsEnabled")]
        public bool PointsEnabled { get; set; } = false;
    }
}
