/*
 * Answers the JSON-RPC Ping call with a new, empty object.
 */
using AustinHarris.JsonRpc;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.PingLogic
{
	internal class RPCMethods : JsonRpcService
	{
		[JsonRpcMethod]
		public object Ping()
		{
			return new object();
		}
	}
}
