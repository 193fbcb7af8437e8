/*
 * Envelope for a JSON-RPC 2.0 message, filled by RpcRequestConstructor. The JsonProperty
 * attributes let Newtonsoft serialize these internal properties, and they map _params to "params".
 */
using Newtonsoft.Json;

namespace LormeDor.Front.DradeNo.JsonRpc
{
    internal class JsonRpcStruct<T>
    {
        [JsonProperty("jsonrpc")]
        internal string jsonrpc
        {
            get;
            set;
        }

        [JsonProperty("method")]
        internal string method
        {
            get;
            set;
        }

        [JsonProperty("params")]
        internal T _params
        {
            get;
            set;
        }

        [JsonProperty("id")]
        internal string id
        {
            get;
            set;
        }
    }
}
