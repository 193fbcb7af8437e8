/*
 * Describes a product's size scale for the kiosk, listing only the sizes not disabled for the
 * product, each built as a MenuProductSizeFull with its own price.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    internal class MenuProductScaleFull
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("defaultSize")]
        public Guid? DefaultSize { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("sizes")]
        public List<MenuProductSizeFull> Sizes { get; set; }

        public MenuProductScaleFull(IProduct product, IProductScale scale, List<Guid> productSizes)
        {
            this.Id = scale.Id;
            this.Name = scale.Name;

            // The disabled sizes passed in by MenuProductFull are removed before anything else is
            // derived.
            var sizes = PluginContext.Operations.GetProductScaleSizes(scale).Where(p => !productSizes.Contains(p.Id)).ToList();
            // The default size is kept only if it survives that filter; if the default is
            // disabled, DefaultSize stays null.
            if (scale.DefaultSize != null && sizes.Any(s => s.Id == scale.DefaultSize.Id))
            {
                this.DefaultSize = scale.DefaultSize.Id;
            }
            // Sizes keep the order returned by GetProductScaleSizes; the list is empty when every
            // size is disabled.
            this.Sizes = new List<MenuProductSizeFull>();
            foreach (var size in sizes)
            {
                this.Sizes.Add(new MenuProductSizeFull(product, size));
            }
        }

        /// <summary>
        /// Any exception during comparison yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is MenuProductScaleFull other))
                {
                    return false;
                }

                return Id == other.Id && DefaultSize == other.DefaultSize && Sizes == other.Sizes && Name == other.Name;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
