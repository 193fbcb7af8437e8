/*
 * Turns RPC requests and responses into UTF-8 JSON bytes with Newtonsoft.Json, and back again. The
 * two decoders handle bad input differently: a request that cannot be parsed throws RpcException,
 * but a response that cannot be parsed comes back as a failed RpcResponse.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace LormeDor.Binaries.ExternalOperations.RPC;

public static class Helper
{
    public static byte[] RequestToByteArray(RpcRequest request)
    {
        var serialized = JsonConvert.SerializeObject(request);
        return Encoding.UTF8.GetBytes(serialized);
    }

    public static byte[] ResponseToByteArray(RpcResponse response)
    {
        var serialized = JsonConvert.SerializeObject(response);
        return Encoding.UTF8.GetBytes(serialized);
    }

    public static RpcRequest ByteArrayToRequest(byte[] array)
    {
        var serialized = Encoding.UTF8.GetString(array);
        try {
            return JsonConvert.DeserializeObject<RpcRequest>(serialized);
        } catch (Exception e) {
            // Keeps only the parser's message, so the caller sees RpcException rather than a
            // Newtonsoft exception type.
            throw new RpcException(e.Message);
        }
    }

    public static RpcResponse ByteArrayToResponse(byte[] array)
    {
        var serialized = Encoding.UTF8.GetString(array);
        try {
            return JsonConvert.DeserializeObject<RpcResponse>(serialized);
        } catch (Exception e) {
            // Malformed response bytes become an ordinary failure result that callers read through
            // Success and Exception.
            return new RpcResponse { Success = false, Exception = new RpcException(e.Message) };
        }
    }
}
