/*
 * Guest record as mapped to JSON. The field names are lowercase, the id is an integer, and cards
 * are plain strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest
{
    public interface IGuestInfo
    {
        [JsonProperty("id")] int Id { get; set; }

        [JsonProperty("phone")] string Phone { get; set; }

        [JsonProperty("email")] string Email { get; set; }

        [JsonProperty("surname")] string Surname { get; set; }

        [JsonProperty("name")] string Name { get; set; }

        [JsonProperty("cards")] List<string> Cards { get; set; }
    }
}
