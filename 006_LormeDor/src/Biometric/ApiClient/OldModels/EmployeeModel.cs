/*
 * JSON data contracts for the biometric API, mapped by Newtonsoft attributes to camelCase keys: an
 * employee record holding its fingerprint entries, card and PIN, and a refresh/access token pair.
 */
using System;
using System.Collections.Generic;

namespace LormeDor.Biometric.ApiClient.OldModels
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class EmployeeModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("employeeId")]
        public System.Guid EmployeeId { get; set; }

        /// <summary>
        /// Stays null when the JSON omits the key, so callers should check before iterating.
        /// </summary>
        [JsonProperty("fingers")]
        public List<FingerprintModel> Fingers { get; set; }

        [JsonProperty("card")]
        public string Card { get; set; }

        /// <summary>
        /// Stored as an int, so a PIN with leading zeros loses them.
        /// </summary>
        [JsonProperty("pin")]
        public int Pin { get; set; }
    }

    public class FingerprintModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }

        [JsonProperty("employeeId")]
        public System.Guid EmployeeId { get; set; }
    }

    public class TokenObtainPair
    {
        [JsonProperty("refresh")]
        public string Refresh { get; set; }

        [JsonProperty("access")]
        public string Access { get; set; }
    }
}
