/*
 * Serves product and product-group menu images as Base64 strings, caching them in a shared static
 * dictionary keyed by item id. TryGetById answers from the cache first and otherwise loads the
 * image through GetImageById, storing only non-null results. GetImageById looks the id up as a
 * product and falls back to a product-group lookup when the product lookup throws
 * InvalidCastException. ReloadImagesDictionary clears the cache and refills it from the ids kept
 * under "visibleProducts".
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.JsonRPC.Services
{
    class SavedImageService
    {
        /// <summary>
        /// Shared, public cache of id to Base64 image; TryGetById and ReloadImagesDictionary both
        /// write to it.
        /// </summary>
        public static Dictionary<Guid, string> Images = new Dictionary<Guid, string>();

        /// <summary>
        /// Ids without an image are not cached, so each later call for them repeats the lookup.
        /// </summary>
        public static string TryGetById(Guid key)
        {
            if (Images.ContainsKey(key))
                return Images[key];

            // Any exception from the lookup or the cache insert is swallowed and the method
            // returns null.
            try
            {
                var value = GetImageById(key);

                if (value != null)
                {
                    Images.Add(key, value);
                    return value;
                }
            }
            catch {}

            return null;
        }

        private static string GetImageById(Guid id)
        {
            try
            {
                // A Guid that does not resolve to a product may throw InvalidCastException, which
                // sends control to the product-group lookup below; other exception types leave
                // this method.
                var product = PluginContext.Operations.TryGetProductById(id);
                if (product != null)
                {
                    if (product.HasMenuImage)
                    {
                        var img = PluginContext.Operations.GetProductMenuImage(product);
                        if (img != null)
                            return Convert.ToBase64String(img);
                    }
                }
            }
            catch (InvalidCastException)
            {
                try
                {
                    var productGroup = PluginContext.Operations.TryGetProductGroupById(id);
                    if (productGroup != null)
                    {
                        if (productGroup.HasMenuImage)
                        {
                            var img = PluginContext.Operations.GetProductGroupMenuImage(productGroup);
                            if (img != null)
                                return Convert.ToBase64String(img);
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
            // Only the keys of the loaded dictionary are used; its string lists are ignored.
            var ids = iiko.DebugHelper.LoadFromFile<Dictionary<Guid, List<string>>>("visibleProducts").Keys;

            // An exception other than InvalidCastException from GetImageById stops the loop,
            // leaving the images loaded so far in the cache.
            foreach (var id in ids)
            {
                var value = GetImageById(id);
                if (value != null)
                    Images.Add(id, value);
            }

            PluginContext.Log.Info($"Image reload completed. Count: {Images.Count}");
        }
    }
}
