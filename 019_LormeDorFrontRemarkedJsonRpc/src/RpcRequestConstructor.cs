using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc
{
    internal class RpcRequestConstructor<T>
    {
        /// <summary>
        /// String representation of the method to be invoked
        /// </summary>
        private string _method { get; set; }
        
        /// <summary>
        /// structured value that holds interface array values.
        /// </summary>
        private T __params { get; set; }

        /// <summary>
        /// ready to use json type rpc request
        /// </summary>
        public string ReadyJson { get; set; }

        /// <summary>
        /// unique rpc sessions id
        /// </summary>
        public string Id { get; set; }


        public RpcRequestConstructor(string _method, T __params)
        {
            
            // A fresh GUID per request, so a caller can match a reply in the callback list by this
            // id.
            Id = Guid.NewGuid().ToString();
            
            JsonRpcStruct<T> newRequest = new JsonRpcStruct<T>()
            {
                jsonrpc = "2.0",
                method = _method,
                _params = __params,
                id = Id
            };

            // The JSON is built once here; later changes to the properties do not alter ReadyJson.
            ReadyJson = JsonConvert.SerializeObject(newRequest);
        }
    }
}
