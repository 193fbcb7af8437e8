/*
 * Answers with the terminal's local time as text with a numeric UTC offset, under CurrentTime.
 */
using AustinHarris.JsonRpc;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public object GetCurrentTime()
        {
            return new { CurrentTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz") };
        }
    }
}
