/*
 * Plain JSON shapes for a product inside a dish package: the chosen and default size, per-size
 * price changes, position and forbidden modifiers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    public class DishPackageProduct
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }

        [JsonProperty("defaultSizeId")]
        public Guid? DefaultSizeId { get; set; }

        [JsonProperty("sizes")]
        public List<Sizes> Sizes { get; set; }

        [JsonProperty("priceModificationAmount")]
        public decimal PriceModificationAmount { get; set; }

        /// <summary>
        /// Serialized under the JSON key "order" despite the property name.
        /// </summary>
        [JsonProperty("order")]
        public int OrderId { get; set; }

        [JsonProperty("forbiddenModifiers")]
        public string[] ForbiddenModifiers { get; set; }

        /// <summary>
        /// Only Id, SizeId and ForbiddenModifiers are compared; price, sizes, default size and
        /// order are ignored, and any exception yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is DishPackageProduct other))
                {
                    return false;
                }

                return Id == other.Id && SizeId == other.SizeId && ForbiddenModifiers == other.ForbiddenModifiers;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Price change for one size; both values may be null.
    /// </summary>
    public class Sizes
    {
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }

        [JsonProperty("priceModificationAmount")]
        public decimal? PriceModificationAmount { get; set; }
    }
}
