/*
 * Describes a product's size scale for JSON output. Only sizes that are not disabled are kept, and
 * each one is wrapped as a MenuProductSizeFull priced for the given product. The default size is
 * kept only if it survives that filtering.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuProductScaleFull
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("defaultSize")]
        public Guid? DefaultSize { get; set; }
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("sizes")]
        public List<MenuProductSizeFull> Sizes { get; set; }

        /// <summary>
        /// disabledSizeIds holds the ids to exclude. For example, a scale with sizes S, M and L and an
        /// excluded M yields only S and L.
        /// </summary>
        public MenuProductScaleFull(IProduct product, IProductScale scale, List<Guid> disabledSizeIds)
        {
            Id = scale.Id;
            Name = scale.Name;
            // disabledSizeIds must be non-null. The sizes keep the order returned by
            // GetProductScaleSizes.
            var sizes = PluginContext.Operations.GetProductScaleSizes(scale).Where(p => !disabledSizeIds.Contains(p.Id)).ToList();
            // If the scale's default is M and M is disabled, DefaultSize stays null rather than
            // pointing at a size that is absent from Sizes.
            if (scale.DefaultSize != null && sizes.Any(s => s.Id == scale.DefaultSize.Id))
                DefaultSize = scale.DefaultSize.Id;
            Sizes = new List<MenuProductSizeFull>();
            foreach (var size in sizes)
            {
                Sizes.Add(new MenuProductSizeFull(product, size));
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;
                if (!(obj is MenuProductScaleFull))
                    return false;

                MenuProductScaleFull scale = obj as MenuProductScaleFull;

                // Sizes is compared by reference, so two separately built scales are equal here
                // only when they share one list instance.
                return Id == scale.Id && DefaultSize == scale.DefaultSize && Sizes == scale.Sizes && Name == scale.Name;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
