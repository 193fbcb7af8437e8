using System.Collections.Generic;
using System.Text;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using Xunit;

namespace ExternalOperations.Tests
{
    public class WireFormatTests
    {
        /// <summary>
        /// The round trip goes through Helper's byte encoders in both directions, so the Cyrillic
        /// strings only compare equal if encoding and decoding agree.
        /// </summary>
        [Fact]
        public void RequestAndResponseCrossTheWireAsUtf8Json()
        {
            var request = Helper.ByteArrayToRequest(Helper.RequestToByteArray(new RpcRequest { Params = new Dictionary<string, object> { ["code"] = "Кофе 1" } }));
            var response = Helper.ByteArrayToResponse(Helper.ResponseToByteArray(new RpcResponse { Success = false, Exception = new RpcException("нет заказа") }));

            Assert.Equal("Кофе 1", request.Params["code"]);
            Assert.False(response.Success);
            Assert.Equal("нет заказа", response.Exception.Error);
        }

        [Fact]
        public void UnreadableRequestThrowsAndUnreadableResponseFails()
        {
            // The same bad bytes are handled differently: request decoding throws RpcException,
            // while response decoding gives back a failed response that carries an exception.
            var garbage = Encoding.UTF8.GetBytes("{not json");

            Assert.Throws<RpcException>(() => Helper.ByteArrayToRequest(garbage));
            var response = Helper.ByteArrayToResponse(garbage);
            Assert.False(response.Success);
            Assert.NotNull(response.Exception);
        }
    }
}
