/*
 * Maps one employee's registration record to and from JSON through Newtonsoft attributes, pairing
 * the employee's Guid with fingerprint records, a card string and a PIN.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;



namespace LormeDor.Biometric.ApiClient.Models
{
    /// <summary>
    /// Сущность регистрации сотрудника
    /// </summary>
    public class EmployeeModel
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }
        [JsonProperty("employeeId")]
        public Guid EmployeeId { get; set; }
        [JsonProperty("fingers")]
        public List<FingerprintModel> Fingers { get; set; }
        [JsonProperty("card")]
        public String Card { get; set; }
        /// <summary>
        /// Pin is an Int32, so a PIN written with leading zeros, such as 0042, comes back as 42.
        /// </summary>
        [JsonProperty("pin")]
        public Int32 Pin { get; set; }
    }
}
