/*
 * Exposes menu and catalogue data to authorized screen clients. Products, product groups and
 * enabled payment types come live from the front API, and the menu comes from MenuLoader's cache.
 * Images are resolved to saved file paths by SavedImageService. Every method first checks that the
 * calling connection has been authorized and fails with -32604 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.Front.Plugins.JsonRPC.Services;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    internal class DirectoryService : JsonRpcService, IDirectoryService, ITestService
    {
        public bool TestDataInitiated { get; set; }
        
        public void InitTestData(){}
        
        [JsonRpcMethod()]
        public IReadOnlyList<IProduct> GetActiveProducts() {
            {
                // Each method repeats this check in its own block, so maybeId stays scoped to that
                // block; the id itself is not used further.
                var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (maybeId == null)
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            return PluginContext.Operations.GetActiveProducts();
        }

        [JsonRpcMethod()]
        public IReadOnlyList<IProductGroup> GetProductGroups() {
            {
                var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (maybeId == null)
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            return PluginContext.Operations.GetProductGroups();
        }

        [JsonRpcMethod()]
        public IEnumerable<IPaymentType> GetPaymentTypes() {
            {
                var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (maybeId == null)
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            // Where is deferred, so the IsEnabled filter runs when the returned sequence is
            // enumerated, not inside this call.
            return PluginContext.Operations
                .GetPaymentTypes()
                .Where(t => t.IsEnabled);
        }

        [JsonRpcMethod()]
        public SSTMenu GetDirectory() {
            {
                var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (maybeId == null)
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            // Returns whatever menu MenuLoader last cached, without rebuilding it for each
            // request.
            return MenuLoader.CachedMenu;
        }

        [JsonRpcMethod()]
        public object GetImageById(string imageType, Guid imageId)
        {
            {
                var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (maybeId == null)
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            var path = SavedImageService.TryGetById(imageId);
            // A missing image is reported by setting error -27000 on the JSON-RPC context and
            // returning null, instead of throwing from the method.
            if (string.IsNullOrWhiteSpace(path)) {
                JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                return null;
            }
            // The anonymous result echoes the requested type and id alongside the resolved path.
            return new { imageType, path, imageId };
        }
    }
}
