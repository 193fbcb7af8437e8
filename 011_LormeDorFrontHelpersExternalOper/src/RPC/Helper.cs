/*
 * Converts the obsolete RPC request and response objects to and from UTF-8 JSON bytes with
 * Newtonsoft.Json, so the bytes can travel and be turned back into objects.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace LormeDor.Front.Helpers.ExternalOperations.RPC
{
    public static class Helper
    {
        public static byte[] RequestToByteArray(RpcRequest request)
        {
            var jsonData = JsonConvert.SerializeObject(request);
            return Encoding.UTF8.GetBytes(jsonData);
        }

        public static byte[] ResponseToByteArray(RpcResponse response)
        {
            var jsonData = JsonConvert.SerializeObject(response);
            return Encoding.UTF8.GetBytes(jsonData);
        }

        /// <summary>
        /// A JSON failure is rethrown as RpcException carrying only the original message; a null
        /// array fails in GetString before the try and is not wrapped.
        /// </summary>
        public static RpcRequest ByteArrayToRequest(byte[] array)
        {
            string request = Encoding.UTF8.GetString(array);
            try
            {
                return JsonConvert.DeserializeObject<RpcRequest>(request);
            }
            catch (Exception e)
            {
                throw new RpcException(e.Message);
            }
        }

        /// <summary>
        /// Unlike ByteArrayToRequest, a JSON failure does not throw: the caller gets a response
        /// with Success false and the error text in Exception.
        /// </summary>
        public static RpcResponse ByteArrayToResponse(byte[] array)
        {
            string response = Encoding.UTF8.GetString(array);
            try
            {
                return JsonConvert.DeserializeObject<RpcResponse>(response);
            }
            catch (Exception e)
            {
                return new RpcResponse
                {
                    Success = false,
                    Exception = new RpcException(e.Message)
                };
            }
        }
    }
}
