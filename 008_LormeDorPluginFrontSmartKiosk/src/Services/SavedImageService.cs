/*
 * Caches menu images for products and product groups as Base64 strings, keyed by id, in one shared
 * static dictionary. TryGetById serves cached images and otherwise fetches the image and caches
 * it. ReloadImagesDictionary clears the cache and refills it for the ids saved under
 * "visibleProducts". GetImageById treats the id as a product first and tries a product group only
 * when the product lookup throws InvalidCastException.
 */
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using System;
using System.Collections.Generic;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    class SavedImageService
    {
        public static Dictionary<Guid, string> Images = new Dictionary<Guid, string>();

        public static string TryGetById(Guid key)
        {
            if (Images.ContainsKey(key))
            {
                return Images[key];
            }
            else
            {
                try
                {
                    // Lookup failures are swallowed and null results are not cached, so a later
                    // call for the same id tries again.
                    var image = GetImageById(key);
                    if (image != null)
                    {
                        Images.Add(key, image);
                        return image;
                    }
                }
                catch { }
                return null;
            }
        }

        private static string GetImageById(Guid id)
        {
            try
            {
                var product = PluginContext.Operations.TryGetProductById(id);
                if (product != null && product.HasMenuImage)
                {
                    var menuImage = PluginContext.Operations.TryGetProductMenuImage(product);
                    if (menuImage != null)
                    {
                        return Convert.ToBase64String(menuImage);
                    }
                }
            }
            catch (InvalidCastException)
            {
                // A product found without an image returns null here; the group is tried only
                // after an InvalidCastException.
                try
                {
                    var group = PluginContext.Operations.TryGetProductGroupById(id);
                    if (group != null && group.HasMenuImage)
                    {
                        var menuImage = PluginContext.Operations.TryGetProductGroupMenuImage(group);
                        if (menuImage != null)
                        {
                            return Convert.ToBase64String(menuImage);
                        }
                    }
                }
                catch (InvalidCastException) { }
            }
            return null;
        }

        public static void ReloadImagesDictionary()
        {
            Images.Clear();
            // Only the keys of the saved map are used; its string lists are ignored.
            var keys = DebugHelper.LoadFromFile<Dictionary<Guid, List<string>>>("visibleProducts").Keys;
            foreach (var id in keys)
            {
                var image = GetImageById(id);
                if (image != null)
                {
                    Images.Add(id, image);
                }
            }
            PluginContext.Log.Info($"Image reload completed. Count: {Images.Count}");
        }
    }
}
