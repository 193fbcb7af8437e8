/*
 * Maps one fingerprint record to and from JSON, keeping its number, fingerprint string and
 * employee Guid together.
 */
using System;
using Newtonsoft.Json;


namespace LormeDor.Biometric.ApiClient.Models
{
    /// <summary>
    /// Сущность отпечатка пальца.
    /// </summary>
    public class FingerprintModel
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }
        /// <summary>
        /// No range is enforced here, so any Int32 value deserializes.
        /// </summary>
        [JsonProperty("number")]
        public Int32 Number { get; set; }
        [JsonProperty("fingerprint")]
        public String Fingerprint { get; set; }
        [JsonProperty("employeeId")]
        public Guid EmployeeId { get; set; }
    }
}
