/*
 * Builds the JSON-shaped combo menu from a front API package specification. DishPackage picks as
 * main course the first group whose lowercased name contains "триггер" or "trigger" and that holds
 * exactly one product, copies that product's id, name and description, and turns each other group
 * into a DishPackageGroup. Each group constructor filters its products against
 * SSTMenu.AllProductsIds and size rules, and also records every kept id in
 * SSTMenu.TargetDishesIds, so building packages fills that shared collection as a side effect.
 * Groups left without dishes are dropped, and prices follow the specification's
 * PriceModificationType.
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.JsonRPC.Services;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    /// <summary>
    /// One product offered inside a group; DishPackageGroup fills it with an empty
    /// ForbiddenModifiers array.
    /// </summary>
    public class DishPackageProduct
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }
        [JsonProperty("forbiddenModifiers")] 
        public string[] ForbiddenModifiers { get; set; }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;

                var p = obj as DishPackageProduct;

                if (p == null) return false;

                // ForbiddenModifiers is compared with ==, so two products match only when they
                // hold the same array instance; any exception yields false.
                return Id == p.Id && SizeId == p.SizeId && ForbiddenModifiers == p.ForbiddenModifiers;
            }
            catch (Exception _)
            {
                return false;
            }
        }
    }

    public class DishPackageGroup
    {
        [JsonProperty("id")]
        public object Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("order")]
        public int Order { get; set; }
        
        [JsonProperty("dishes")]
        public List<DishPackageProduct> Dishes { get; set; }

        /// <summary>
        /// Holds the per-group PriceModification only for GroupPrice specifications and is null for
        /// any other type.
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// Copies id and name, takes Order from the caller's index among kept groups, and keeps a
        /// product only if it is found, listed in SSTMenu.AllProductsIds, and has a size exactly
        /// when it has a scale; each skip is logged as a warning.
        /// </summary>
        public DishPackageGroup(PackageGroup packageGroup, int idx, PackageSpecification comboSpecification)
        {
            Dishes = new List<DishPackageProduct>();
            this.Id = packageGroup.Id;
            this.Name = packageGroup.Name;
            this.Price = this.GetComboPrice(comboSpecification);
            this.Order = idx;
            foreach (var pr in packageGroup.Products)
            {
                var product = PluginContext.Operations.TryGetProductById(pr.ProductId);

                if (product != null)
                {
                    if (!SSTMenu.AllProductsIds.Any(pid => pid == product.Id))
                    {
                        PluginContext.Log.Warn($"{product.Name} is not allowed for sale.");
                        continue;
                    }
                    
                    // A scaled product needs a size id and an unscaled one must have none; either
                    // mismatch drops the product from this group.
                    if (product.Scale != null && pr.SizeId == null)
                    {
                        PluginContext.Log.Warn($"No size specified for {product.Name} at package group {packageGroup.Id}:{packageGroup.Name}.");
                        continue;
                    }
                    
                    if (product.Scale == null && pr.SizeId != null)
                    {
                        PluginContext.Log.Warn($"Size specified for {product.Name} without scale at package group {packageGroup.Id}:{packageGroup.Name}.");
                        continue;
                    }
                    
                    if (SSTMenu.AllProductsIds.Contains(pr.ProductId))
                    {
                        Dishes.Add(new DishPackageProduct
                        {
                            Id = pr.ProductId, 
                            SizeId = pr.SizeId, 
                            ForbiddenModifiers = new string[] {}
                        });
                        
                        // Runs once per kept product per group, so a product that appears in
                        // several groups is added once for each of them.
                        SSTMenu.TargetDishesIds.Add(pr.ProductId);
                    }
                }
                else
                {
                    PluginContext.Log.Warn($"No product found for id {pr.ProductId} at package group {packageGroup.Id}:{packageGroup.Name}");
                }
            }
        }

        /// <summary>
        /// Under PackagePrice the whole combo carries the price at DishPackage level, so groups get
        /// null; GroupPrice puts PriceModification on each group; any other type also gives null.
        /// </summary>
        private decimal? GetComboPrice(PackageSpecification comboSpecification)
        {
            switch (comboSpecification.PriceModificationType)
            {
                case (int)PriceModificationType.PackagePrice:
                    return null;
                case (int)PriceModificationType.GroupPrice:
                    return comboSpecification.PriceModification;
                default:
                    return null;
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;

                var p = obj as DishPackageGroup;

                if (p == null) return false;

                // Id is typed object, so == compares references, and Dishes is compared as a list
                // reference; any exception yields false.
                return Id == p.Id && Name == p.Name && Order == p.Order && Dishes == p.Dishes;
            }
            catch (Exception _)
            {
                return false;
            }
        }
    }

    class DishPackage
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("comboType")] 
        public int ComboType { get; set; }
        
        [JsonProperty("meta")]
        public Dictionary<string, string> Meta { get; set; }
        
        [JsonProperty("groups")]
        public DishPackageGroup[] Groups = new DishPackageGroup[] { };

        /// <summary>
        /// If no trigger group with a single product exists, or its product is not found, the
        /// constructor leaves the defaults: empty Guid id, null name, description and meta, price 0
        /// and an empty Groups array.
        /// </summary>
        public DishPackage(PackageSpecification comboSpecification)
        {
            // It'd be better to search group by name here, but group name will differ in each restaurant :(
            // The only constant is that main dish is the only dish 
            // from the single-dish group that has triggers
            var mainCourse = comboSpecification.Groups.Where(g => 
                    g.Name.ToLower().Contains("триггер") || g.Name.ToLower().Contains("trigger"))
                .FirstOrDefault(g => g.Products.Length == 1);
            if (mainCourse != null)
            {
                // The filter above admits only groups with exactly one product, so First is the
                // main dish.
                var mainCourseComponent = mainCourse.Products.First();
                var comboProduct = PluginContext.Operations.TryGetProductById(mainCourseComponent.ProductId);

                if (comboProduct != null)
                {
                    this.Id = comboProduct.Id;
                    this.Name = comboProduct.Name;
                    this.Description = comboProduct.Description;
                    this.ComboType = comboSpecification.PriceModificationType;
                    // Meta carries the source action id, category id, main-course group id and raw
                    // price modification, each converted with ToString.
                    this.Meta = new Dictionary<string, string>
                    {
                        {
                            "sourceActionId", comboSpecification.SourceActionId.ToString()
                        }, 
                        {
                            "categoryId", comboSpecification.CategoryId.ToString()
                        }, 
                        {
                            "mainCourseId", mainCourse.Id.ToString()
                        },
                        {
                            "price", comboSpecification.PriceModification.ToString()
                        }
                    };

                    var groups = new List<DishPackageGroup>();

                    var idx = 0;
                    // The main-course group is excluded by id, and idx advances only for kept
                    // groups, so Order stays contiguous: if the first remaining group has no
                    // allowed dishes and the next two do, those get Order 0 and 1.
                    foreach (var otherGroup in comboSpecification.Groups.Where(g => g.Id != mainCourse.Id))
                    {
                        var newGroup = new DishPackageGroup(otherGroup, idx, comboSpecification);
                        if (newGroup.Dishes.Count > 0)
                        {
                            groups.Add(newGroup);
                            idx++;
                        }
                    }

                    this.Groups = groups.ToArray();
                    // Example: GroupPrice with PriceModification 150 and three kept groups gives
                    // Price 450 while each group shows 150; PackagePrice 150 gives Price 150 with
                    // null group prices; other types multiply like GroupPrice.
                    this.Price = comboSpecification.PriceModificationType == (int)PriceModificationType.PackagePrice
                        ? comboSpecification.PriceModification
                        : comboSpecification.PriceModification * this.Groups.Length;
                }
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;

                var p = obj as DishPackage;

                if (p == null) return false;

                // Groups and Meta are compared by reference, so separately built packages match
                // only when they share those instances; ComboType is not compared.
                return Id == p.Id && 
                       Name == p.Name && 
                       Description == p.Description && 
                       Price == p.Price && 
                       Groups == p.Groups && 
                       Meta == p.Meta;
            }
            catch (Exception _)
            {
                return false;
            }
        }
    }
}
