/*
 * Serves the kiosk's read-only catalog data over JSON-RPC: products, product groups, enabled
 * payment types, the cached menu and stored images. It also looks up a product by a weight or
 * piece barcode. Each method passes the caller's connection id from JsonRpcContext to
 * RPCServer.CheckAuthorization, and most of them answer a null result with an Unauthorized error.
 * The data comes from PluginContext.Operations, the MenuLoader cache and SavedImageService.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;


namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    internal class DirectoryService : JsonRpcService, IDirectoryService
    {
        [JsonRpcMethod]
        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.Unauthorized, "Unauthorized", "Authorize first!");
            }

            return PluginContext.Operations.GetActiveProducts();
        }

        [JsonRpcMethod]
        public IReadOnlyList<IProductGroup> GetProductGroups()
        {
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.Unauthorized, "Unauthorized", "Authorize first!");
            }

            return PluginContext.Operations.GetProductGroups();
        }

        [JsonRpcMethod("getDish")]
        public GetDishResult GetDish(string barcode)
        {
            RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);

            try
            {
                int prefixe;

                // Only 13-character barcodes whose first two digits match one of the two prefix
                // settings are decoded. Characters 2–6 are the product number and 7–11 the amount,
                // and the last character is not read. For example, "2212345012507" with prefix 22
                // gives product "12345" and amount "01250".
                if (barcode.Length == 13 && Int32.TryParse(barcode.Substring(0, 2), out prefixe) &&
                    (prefixe == Properties.Settings.Default.BarcodePrefixeForWeightGoods ||
                    prefixe == Properties.Settings.Default.BarcodePrefixeForPieceGoods))
                {
                    var productNumber = barcode.Substring(2, 5);

                    // Matches the product's Number as a string, so all five digits, leading zeros
                    // included, must equal it exactly.
                    var actProduct = PluginContext.Operations.GetActiveProducts().FirstOrDefault(x => x.Number == productNumber);

                    if (actProduct == null)
                    {
                        throw new Exception();
                    }

                    decimal productAmount = 0;

                    // Weight barcodes carry thousandths, so "01250" becomes 1.25; piece barcodes
                    // use the number as it stands, which gives 1250.
                    if (prefixe == Properties.Settings.Default.BarcodePrefixeForWeightGoods)
                    {
                        productAmount = (decimal.Parse(barcode.Substring(7, 5)) / 1000);
                    }
                    else
                    {
                        productAmount = (decimal.Parse(barcode.Substring(7, 5)));
                    }

                    // Only the product id goes into the product item; the dish carries the decoded
                    // amount and is marked read-only.
                    var productItem = new MenuProductFull(actProduct.Id, null);

                    return
                        new GetDishResult()
                        {
                            Dish = new DishResult()
                            {
                                Amount = productAmount,
                                Readonly = true,
                            },

                            Product = productItem
                        };
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Every failure above is reported as error 1302. That includes a null or wrongly
                // sized barcode, an unknown prefix or product, and an amount that cannot be
                // parsed.
                throw new JsonRpcException(1302, $"Dish with barcode {barcode} not found", null);
            }
        }

        [JsonRpcMethod]
        public IEnumerable<Resto.Front.Api.Data.Payments.IPaymentType> GetPaymentTypes()
        {
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.Unauthorized, "Unauthorized", "Authorize first!");
            }

            // Only payment types flagged as enabled are returned; the Where filter runs when the
            // result is enumerated.
            return PluginContext.Operations.GetPaymentTypes().Where(t => t.IsEnabled);
        }

        [JsonRpcMethod]
        public SSTMenu GetDirectory()
        {
            var connectionId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (!connectionId.HasValue)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.Unauthorized, "Unauthorized", "Authorize first!");
            }

            // Returns the menu MenuLoader has already cached instead of building it per request;
            // the log line reads its product and group counts.
            SSTMenu menu = MenuLoader.CachedMenu;
            PluginContext.Log.Info($"Menu returned: dishes- {menu.Products.Count}, groups-{menu.Groups.Count}");
            return menu;
        }

        [JsonRpcMethod]
        public object GetImageById(string imageType, Guid imageId)
        {
            var connectionId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (!connectionId.HasValue)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.Unauthorized, "Unauthorized", "Authorize first!");
            }
            // An empty or whitespace string counts as missing. In that case error -27000 is set on
            // the context and null is returned instead of throwing.
            string base64Image = SavedImageService.TryGetById(imageId);
            if (string.IsNullOrWhiteSpace(base64Image))
            {
                JsonRpcContext.SetException(new JsonRpcException(-27000, "No image found", null));
                return null;
            }
            // The caller's image type is echoed back as code, together with the base64 data and
            // the id.
            return new
            {
                code = imageType,
                data = base64Image,
                id = imageId
            };
        }
    }
}
