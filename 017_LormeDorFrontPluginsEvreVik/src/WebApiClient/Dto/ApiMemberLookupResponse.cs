/*
 * Member lookup reply mapped by explicit JsonProperty keys: a status code, a FindClient flag, and
 * a nested Res with the member's id, names, mobile and balance.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiMemberLookupResponse
    {
        [JsonProperty("Status_Code")]
        public string StatusCode { get; set; }

        /// <summary>
        /// Stays null if the reply omits Res, so check it before reading member fields.
        /// </summary>
        [JsonProperty("Res")]
        public Res Res { get; set; }

        [JsonProperty("FindClient")]
        public bool FindClient { get; set; }
    }

    public class Res
    {
        [JsonProperty("member_id")]
        public string MemberId { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("balance")]
        public string Balance { get; set; }
    }
}
