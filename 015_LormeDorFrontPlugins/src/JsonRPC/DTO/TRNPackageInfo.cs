/*
 * Package data read from JSON: a list of specifications and a list of categories, each category
 * with an id and a name.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    public class TRNPackageInfo
    {
        [JsonProperty("comboSpecifications")]
        public PackageSpecification[] Specifications { get; set; }
        [JsonProperty("comboCategories")]
        public ComboCategory[] Categories { get; set; }
    }

    public class ComboCategory
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class PackageSpecification
    {
        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }
        /// <summary>
        /// Nullable, so a specification may arrive without a category id.
        /// </summary>
        [JsonProperty("categoryId")]
        public Guid? CategoryId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// The type arrives as a plain int and the modification as a decimal, and no conversion is
        /// applied here.
        /// </summary>
        [JsonProperty("priceModificationType")]
        public int PriceModificationType { get; set; }
        [JsonProperty("priceModification")]
        public decimal PriceModification { get; set; }
        [JsonProperty("groups")]
        public PackageGroup[] Groups { get; set; }
    }
}
