/*
 * Test JSON-RPC settings service that returns a kiosk's stored configuration. Both methods unbox
 * the JSON-RPC context value as a Guid session id and ask RPCServer.CheckAuthorization for the
 * kiosk id linked to it. They then read ConfigStorage by that id.
 */
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back.Data.DTO;
using System;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    public class SettingsService : AustinHarris.JsonRpc.JsonRpcService, ISettingsService, ITestService
    {
        /// <summary>
        /// Part of the test-service contract; InitTestData seeds nothing, since configs come from
        /// ConfigStorage.
        /// </summary>
        public bool TestDataInitiated { get; set; }

        public void InitTestData()
        {
        }

        [AustinHarris.JsonRpc.JsonRpcMethod]
        public VisualConfig GetTheme()
        {
            // The unboxing cast throws if the context value is anything but a Guid.
            var sstId = RPCServer.CheckAuthorization((Guid)AustinHarris.JsonRpc.JsonRpcContext.Current().Value);
       
            // A null kiosk id from the authorization check means this session has not authorized
            // yet.
            if (!sstId.HasValue)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }

            // Returns only the visual part of the kiosk's configuration, whereas GetConfig returns
            // the whole thing.
            return ConfigStorage.GetConfigById(sstId.Value).VisualConfig;
        }

        [AustinHarris.JsonRpc.JsonRpcMethod]
        public SSTConfig GetConfig()
        {
            // Same authorization gate as GetTheme, with the same -32604 error.
            var sstId = RPCServer.CheckAuthorization((Guid)AustinHarris.JsonRpc.JsonRpcContext.Current().Value);

            if (!sstId.HasValue)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }

            return ConfigStorage.GetConfigById(sstId.Value);
        }
    }
}
