/*
 * JSON shape of a loyalty wallet: "Oid" maps to Id, "BonusClass" to Class and "Lock" to Locked.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiWallet
    {
        [JsonProperty("Oid")]
        public System.Guid Id { get; set; }

        [JsonProperty("BonusClass")]
        public ApiBonusClass Class { get; set; }

        public decimal Current { get; set; }
        public decimal Value { get; set; }

        [JsonProperty("Lock")]
        public bool Locked { get; set; }
    }
}
