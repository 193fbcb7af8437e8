/*
 * Test JSON-RPC directory endpoints that give an authorized terminal its reference data: active
 * products, product groups, enabled payment types, the cached menu and saved images. Each method
 * first runs RPCServer.CheckAuthorization on the connection id from the JSON-RPC context. A null
 * result throws -32604 "Unauthorized", so a terminal has to call Authorize first. The data itself
 * comes from PluginContext.Operations, MenuLoader or SavedImageService.
 */
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using System;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Test
{
    class DirectoryService : JsonRpcService, IDirectoryService, ITestService
    {
        public bool TestDataInitiated { get; set; }

        public void InitTestData() { }

        [JsonRpcMethod]
        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            var sstId = (Guid)JsonRpcContext.Current().Value;
            var authorizedImage = RPCServer.CheckAuthorization(sstId);
            if (authorizedImage == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            return PluginContext.Operations.GetActiveProducts();
        }

        [JsonRpcMethod]
        public IReadOnlyList<IProductGroup> GetProductGroups()
        {
            var sstId = (Guid)JsonRpcContext.Current().Value;
            if (RPCServer.CheckAuthorization(sstId) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            return PluginContext.Operations.GetProductGroups();
        }

        [JsonRpcMethod]
        public IEnumerable<IPaymentType> GetPaymentTypes()
        {
            var sstId = (Guid)JsonRpcContext.Current().Value;
            if (RPCServer.CheckAuthorization(sstId) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            // Disabled payment types are filtered out. Where is deferred, so the filter runs when
            // the result is enumerated during serialization.
            return PluginContext.Operations.GetPaymentTypes().Where(t => t.IsEnabled);
        }

        [JsonRpcMethod]
        public SSTMenu GetDirectory()
        {
            var sstId = (Guid)JsonRpcContext.Current().Value;
            if (RPCServer.CheckAuthorization(sstId) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            // The menu is returned from MenuLoader's cache without being reloaded here.
            return MenuLoader.CachedMenu;
        }

        [JsonRpcMethod]
        public object GetImageById(string imageType, Guid imageId)
        {
            var sstId = (Guid)JsonRpcContext.Current().Value;
            if (RPCServer.CheckAuthorization(sstId) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            var image = SavedImageService.TryGetById(imageId);
            // An empty or whitespace image string is treated the same as a missing image.
            if (string.IsNullOrWhiteSpace(image))
            {
                // The error is set on the JSON-RPC context instead of thrown, so the call returns
                // null with error -27000 attached.
                JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                return null;
            }

            // The image id is echoed back under the name productId, alongside the requested type
            // and the image data.
            return new
            {
                imageType,
                image,
                productId = imageId,
            };
        }
    }
}
