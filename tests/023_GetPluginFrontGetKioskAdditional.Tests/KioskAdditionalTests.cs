using System;
using System.Collections.Generic;
using System.Linq;
using Get.Plugin.Front.GetKioskAdditional;
using LormeDor.Binaries.ExternalOperations.RPC;
using Resto.Front.Api.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GetKioskAdditional.Tests
{
    /// <summary>
    /// Each test builds its own host with one terminal and one user, installed as the current host
    /// before the plugin is created.
    /// </summary>
    public class KioskAdditionalTests : IDisposable
    {
        private readonly FrontHostState _host = new FrontHostState();
        private readonly GetKioskAdditionalPlugin _plugin;

        public KioskAdditionalTests()
        {
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Cash desk" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            // The host is a shared static; the assembly attribute runs tests one at a time, so no
            // other test replaces it during a test.
            FrontHostState.Current = _host;
            _plugin = new GetKioskAdditionalPlugin();
        }

        public void Dispose() => _plugin.Dispose();

        /// <summary>
        /// Sends the parameters through the same byte serialization as the external-operation
        /// channel, to "changeOrderExternalNumber" of "GET_KIOSK_ADDITIONAL", and decodes the
        /// reply.
        /// </summary>
        private RpcResponse Call(Dictionary<string, object> parameters) =>
            Helper.ByteArrayToResponse(_host.Operations.CallExternalOperation("GET_KIOSK_ADDITIONAL", "changeOrderExternalNumber",
                Helper.RequestToByteArray(new RpcRequest { Params = parameters })));

        [Fact]
        public void ChangesTheOrderExternalNumber()
        {
            var order = _host.OpenOrder();

            var response = Call(new Dictionary<string, object> { ["orderId"] = order.Id, ["extOrderNumber"] = "K-17" });

            Assert.True(response.Success);
            Assert.Equal("K-17", order.ExternalNumber);
            // The reply carries the order's own number as well as the new external number.
            Assert.Equal(order.Number.ToString(), response.Params["orderNumber"].ToString());
            Assert.Equal("K-17", response.Params["extOrderNumber"].ToString());
        }

        [Fact]
        public void UnknownOrderAnswersFailureWithTheError()
        {
            // A fresh Guid matches no open order, so the failure must come back in the reply and
            // also be logged as an error.
            var response = Call(new Dictionary<string, object> { ["orderId"] = Guid.NewGuid(), ["extOrderNumber"] = "K-1" });

            Assert.False(response.Success);
            Assert.Contains("not found", response.Exception.Message);
            Assert.Contains(_host.Printed, l => l.StartsWith("[LOG ERROR]"));
        }
    }
}
