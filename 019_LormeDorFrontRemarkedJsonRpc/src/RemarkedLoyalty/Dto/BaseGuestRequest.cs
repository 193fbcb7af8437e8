/*
 * Guest request body with token, card number, phone and numeric id; Id is an int, so an unset id
 * is sent as 0.
 */
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    public class BaseGuestRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        
        [JsonProperty("card_number")]
        public string CardNumber { get; set; }
        
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
