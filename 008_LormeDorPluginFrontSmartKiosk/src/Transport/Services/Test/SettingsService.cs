/*
 * Test settings service that hands a kiosk device its configuration over JSON-RPC. Each call first
 * resolves the device from the Guid carried in the current JSON-RPC context through
 * RPCServer.CheckAuthorization, then reads that device's config from ConfigStorage. GetTheme
 * returns only the visual part of that config.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Test
{
    public class SettingsService : JsonRpcService, ISettingsService, ITestService
    {
        public bool TestDataInitiated { get; set; }

        public void InitTestData()
        {
            
        }

        [JsonRpcMethod]
        public VisualConfig GetTheme()
        {
            // The context value is cast to Guid, so a context without a Guid throws before
            // authorization. A null device id maps to error -32604.
            var deviceId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (deviceId == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            return ConfigStorage.GetConfigById(deviceId.Value).VisualConfig;
        }

        [JsonRpcMethod]
        public SST.Data.DTO.SSTConfig GetConfig()
        {
            // Same authorization step as GetTheme; here the whole config for the device is
            // returned.
            var deviceId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (deviceId == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            return ConfigStorage.GetConfigById(deviceId.Value);
        }
    }
}
