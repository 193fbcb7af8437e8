using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    /// <summary>
    /// The TRN nomenclature: its groups with the additional text shown as a group's second name.
    /// </summary>
    public class TRNNomenclatureInfo
    {
        [JsonProperty("groups")]
        public TRNNomenclatureGroup[] Groups { get; set; } = new TRNNomenclatureGroup[0];
    }

    public class TRNNomenclatureGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("additionalInfo")]
        public string AdditionalInfo { get; set; }
    }

    /// <summary>
    /// One group of a combo specification: the products (with their sizes) a guest can pick from it.
    /// </summary>
    public class PackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("products")]
        public PackageGroupProduct[] Products { get; set; } = new PackageGroupProduct[0];
    }

    public class PackageGroupProduct
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }
    }

    /// <summary>
    /// How a combo's price modification applies: to the whole package or to each group.
    /// </summary>
    public enum PriceModificationType
    {
        PackagePrice = 0,
        GroupPrice = 1
    }
}
