/*
 * Call arguments as named values, which may be null.
 */
using System.Collections.Generic;

namespace LormeDor.Binaries.ExternalOperations.RPC;

public class RpcRequest
{
    public Dictionary<string, object>? Params { get; set; }
}
