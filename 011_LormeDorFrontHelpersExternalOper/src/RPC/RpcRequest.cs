/*
 * Older request shape: named parameters in a string-keyed dictionary, serialized by Helper.
 */
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Helpers.ExternalOperations.RPC
{
    [Obsolete("Use ExternalOperationRequest")]
    public class RpcRequest
    {
        public Dictionary<string, object> Params { get; set; }
    }
}
