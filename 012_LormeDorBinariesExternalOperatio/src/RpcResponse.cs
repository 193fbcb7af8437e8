/*
 * Outcome of a call: success flag, error, and returned named values.
 */
using System.Collections.Generic;

namespace LormeDor.Binaries.ExternalOperations.RPC;

public class RpcResponse
{
    public bool Success { get; set; }
    public RpcException? Exception { get; set; }
    public Dictionary<string, object>? Params { get; set; }
}
