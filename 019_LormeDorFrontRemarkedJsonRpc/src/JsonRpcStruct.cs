/*
 * Holds the four JSON-RPC envelope fields; the JsonProperty attributes name each one, so _params
 * is serialized as "params".
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc
{
    internal class JsonRpcStruct<T>
    {
        [JsonProperty("jsonrpc")]
        internal string jsonrpc { get; set; }
        
        [JsonProperty("method")]
        internal string method { get; set; }
        
        [JsonProperty("params")]
        internal T _params { get; set; }

        [JsonProperty("id")]
        internal string id { get; set; }
    }
}
