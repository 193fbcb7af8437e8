/*
 * Carries one staff member's id, first name, last name and shift flag, serialized under lower-case
 * and snake_case JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Remarked.Methods.GetStaffLogic.GetStaffDTO {
    internal class GetStaffObjToReturn {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("shift_status")]
        public string ShiftStatus { get; set; }
    }
}
