/*
 * Older response shape: a Success flag, an RpcException on failure and named result parameters
 * keyed by string.
 */
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Helpers.ExternalOperations.RPC
{
    [Obsolete("Use ExternalOperationResponse")]
    public class RpcResponse
    {
        public bool Success { get; set; }
        public RpcException Exception { get; set; }
        public Dictionary<string, object> Params { get; set; }
    }
}
