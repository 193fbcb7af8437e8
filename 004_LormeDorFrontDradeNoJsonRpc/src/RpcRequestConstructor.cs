/*
 * Builds a JSON-RPC 2.0 request string entirely in the constructor. The method name and parameters
 * are wrapped in JsonRpcStruct with version "2.0" and a new Guid id, and the serialized JSON is
 * left in ResultRequest.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.DradeNo.JsonRpc
{
    internal class RpcRequestConstructor<T>
    {
        private string _method
        {
            get;
            set;
        }

        public string ResultRequest
        {
            get;
            set;
        }

        public RpcRequestConstructor(string _method, T _params)
        {
            JsonRpcStruct<T> rpcRequsetbody = new JsonRpcStruct<T>()
            {
                jsonrpc = "2.0",
                method = _method,
                _params = _params,
                id = Guid.NewGuid().ToString()
            };

            ResultRequest = JsonConvert.SerializeObject(rpcRequsetbody);
        }
    }
}
