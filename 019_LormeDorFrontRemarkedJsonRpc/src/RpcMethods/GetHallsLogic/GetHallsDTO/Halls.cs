/*
 * JSON shape of a hall: its name and its identifier, kept as a string.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetHallsLogic.GetHallsDTO
{
    internal class Halls
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("guid")]
        public string HallId { get; set; }
    }
}
