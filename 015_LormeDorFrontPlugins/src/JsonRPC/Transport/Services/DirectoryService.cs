/*
 * Serves catalog data over JSON-RPC: active products, product groups, enabled payment types, the
 * cached menu and stored images. Each method first takes the caller's Guid from the current
 * JSON-RPC context and passes it to RPCServer.CheckAuthorization. A null result ends the call with
 * error -32604. Otherwise the data comes from PluginContext.Operations, MenuLoader.CachedMenu or
 * SavedImageService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services
{
#pragma warning disable CS1591
// No need to document as it explains itself.
    internal class DirectoryService : JsonRpcService, IDirectoryService
    {
        [JsonRpcMethod("")]
        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            // The cast needs the context value to be a boxed Guid; any other value throws before
            // authorization is checked.
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            else return PluginContext.Operations.GetActiveProducts();
        }

        [JsonRpcMethod("")]
        public IReadOnlyList<IProductGroup> GetProductGroups()
        {
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            else return PluginContext.Operations.GetProductGroups();
        }

        [JsonRpcMethod("")]
        public IEnumerable<IPaymentType> GetPaymentTypes()
        {
            // Disabled payment types are dropped; Where is deferred, so the IsEnabled filter runs
            // only when the result is enumerated.
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            else return PluginContext.Operations.GetPaymentTypes().Where(t => t.IsEnabled);
        }

        [JsonRpcMethod("")]
        public SSTMenu GetDirectory()
        {
            // Returns the menu already held by MenuLoader instead of building one for each
            // request.
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            else return MenuLoader.CachedMenu;
        }

        [JsonRpcMethod("")]
        public object GetImageById(string imageType, Guid imageId)
        {
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            // The lookup uses only imageId; imageType is never checked and is just echoed back in
            // the response.
            string image = SavedImageService.TryGetById(imageId);
            // A null, empty or whitespace-only result counts as no image.
            if (string.IsNullOrWhiteSpace(image))
            {
                // The error -27000 is set on the context instead of thrown, and the method returns
                // null.
                JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                return null;
            }
            return new
            {
                imageType,
                imageData = image,
                itemId = imageId
            };
        }
    }
}
