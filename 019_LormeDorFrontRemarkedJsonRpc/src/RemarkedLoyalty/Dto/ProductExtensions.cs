/*
 * Converts iiko products into a JSON nomenclature list: Nomeclature wraps each IProduct in a
 * Product, which copies its id, name, parent id, type, price and description and builds its
 * modifier lists. The loyalty token comes from BaseToken. Modifiers are read for the price
 * category of the host terminal group.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    /// <summary>
    /// Наменклатура из iiko
    /// </summary>
    public class Nomeclature: BaseToken
    {
        public Nomeclature(List<IProduct> activeIikoProducts)
        {
            // Created here, so an empty input list still serializes as an empty products array
            // rather than null.
            Products = new List<Product>();
            
            foreach (var product in activeIikoProducts)
                Products.Add(new Product(product));
        }
        
        [JsonProperty("products")]
        public List<Product> Products { get; set; }
    }
    
    /// <summary>
    /// Продукт
    /// </summary>
    public class Product
    {
        public Product(IProduct iikoProduct)
        {
            ProductId = iikoProduct.Id;
            Name = iikoProduct.Name;
            // The null-conditional leaves CategoryId null when TryGetParent returns no parent.
            CategoryId = iikoProduct.TryGetParent()?.Id;
            Type = iikoProduct.Type;
            Price = iikoProduct.Price;
            Description = iikoProduct.Description; 
            Modifiers = new List<Modifier>();

            // PriceCategory queries PluginContext on each access, so the terminal group is looked
            // up twice per product, once for simple and once for group modifiers.
            foreach (var iikoProductDefaultScheme in iikoProduct.GetSimpleModifiers(this.PriceCategory))
                Modifiers.Add(new Modifier(iikoProductDefaultScheme));

            GroupModifiers = new List<GroupModifier>();
            
            foreach (var iikoProductGroupScheme in iikoProduct.GetGroupModifiers(this.PriceCategory))
                GroupModifiers.Add(new GroupModifier(iikoProductGroupScheme));
        } 
        
        [JsonIgnore]
        private IPriceCategory PriceCategory => PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        [JsonProperty("guid")]
        public Guid ProductId { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("category")]
        public Guid? CategoryId { get; set; }
        
        /// <summary>
        /// Writes Type as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("type")]
        public ProductType Type { get; set; }
        
        [JsonProperty("price")]
        public decimal Price { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("modifiers")]
        public List<Modifier> Modifiers { get; set; }

        [JsonProperty("groupModifiers")]
        public List<GroupModifier> GroupModifiers { get; set; }
    }
}
