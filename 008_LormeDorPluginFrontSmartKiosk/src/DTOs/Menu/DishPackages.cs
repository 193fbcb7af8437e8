/*
 * Builds the combo-menu view sent to the kiosk from a Front API package specification. DishPackage
 * finds the single-product trigger group, takes the combo's identity and texts from that product,
 * then wraps each remaining group in a DishPackageGroup and keeps only the groups that end up with
 * dishes. Each DishPackageGroup resolves its products through PluginContext.Operations and drops
 * those not in SSTMenu.AllProductsIds or whose size does not fit the product's scale. It records
 * every accepted id in SSTMenu.TargetDishesIds. So SSTMenu.AllProductsIds must be filled before
 * any package is built, and building one changes shared SSTMenu state.
 */
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    /// <summary>
    /// Группа комбо-меню.
    /// </summary>
    public class DishPackageGroup
    {
        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty("id")]
        public object Id { get; set; }

        /// <summary>
        /// Название группы.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Порядок в комбо-меню.
        /// </summary>
        [JsonProperty("order")]
        public int Order { get; set; }

        /// <summary>
        /// Блюда, входящие в группу.
        /// </summary>
        [JsonProperty("dishes")]
        public List<DishPackageProduct> Dishes { get; set; } = new List<DishPackageProduct>();

        /// <summary>
        /// Доплата за позицию из этой группы.
        /// </summary>
        [JsonProperty("price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// Признак основной группы комбо-меню.
        /// </summary>
        [JsonIgnore]
        public bool IsMain { get; set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="packageGroup">Группа комбо-меню.</param>
        /// <param name="idx">Порядок в комбо-меню.</param>
        public DishPackageGroup(PackageGroup packageGroup, int idx, PackageSpecification comboSpecification, bool isMain)
        {
            // Price depends only on the combo specification, so every group of one combo gets the
            // same value.
            Id = packageGroup.Id;
            Name = packageGroup.Name;
            Price = GetComboPrice(comboSpecification);
            Order = idx;
            IsMain = isMain;
            // j is the dish's position within the group; it advances only for products that pass
            // every check below, so skipped or unknown products leave no gap in OrderId.
            var j = 0;
            foreach (var childModifier in packageGroup.Products)
            {
                // Products the terminal does not know fall to the else branch and are only logged.
                var product = PluginContext.Operations.TryGetProductById(childModifier.ProductId);
                if (product != null)
                {
                    // Products outside the sellable set are skipped with a warning and do not
                    // consume a position.
                    if (!SSTMenu.AllProductsIds.Any(pid => pid == product.Id))
                    {
                        PluginContext.Log.Warn(product.Name + " is not allowed for sale.");
                        continue;
                    }
                    // A size is required exactly when the product has a scale: a scaled product
                    // without SizeId and an unscaled product with one are both skipped.
                    if (product.Scale != null && !childModifier.SizeId.HasValue)
                    {
                        PluginContext.Log.Warn($"No size specified for {product.Name} at package group {packageGroup.Id} : {packageGroup.Name}.");
                        continue;
                    }
                    if (product.Scale == null && childModifier.SizeId.HasValue)
                    {
                        PluginContext.Log.Warn($"Size specified for {product.Name} without scale at package group {packageGroup.Id} : {packageGroup.Name}.");
                        continue;
                    }
                    if (SSTMenu.AllProductsIds.Contains(childModifier.ProductId))
                    {
                        // The entries already present for this product id decide how the row is
                        // merged, since one product can appear in a group once per size.
                        List<DishPackageProduct> existed = Dishes.Where(d => d.Id == childModifier.ProductId).ToList();
                        switch (existed.Count())
                        {
                            // First occurrence: a new entry whose selected and default size are
                            // this row's size, and whose surcharge defaults to 0 when none is set.
                            case 0:
                                Dishes.Add(new DishPackageProduct
                                {
                                    Id = childModifier.ProductId,
                                    SizeId = childModifier.SizeId,
                                    DefaultSizeId = childModifier.SizeId,
                                    PriceModificationAmount = childModifier.PriceModificationAmount ?? 0,
                                    Sizes = childModifier.SizeId.HasValue ? new List<Sizes> { new Sizes { SizeId = childModifier.SizeId, PriceModificationAmount = childModifier.PriceModificationAmount } } : null,
                                    OrderId = j,
                                    ForbiddenModifiers = Array.Empty<string>()
                                });
                                break;

                            // Second occurrence: the existing entry is taken out and re-added at
                            // the end of Dishes with this row's size appended to its Sizes. Its
                            // SizeId, DefaultSizeId and OrderId stay those of the first row, so
                            // rows for sizes S then M give one entry with Sizes [S, M] and SizeId
                            // S. An entry with no Sizes list gets nothing appended.
                            case 1:
                                Dishes.Remove(existed.FirstOrDefault());
                                DishPackageProduct first = existed.FirstOrDefault();
                                first.Sizes?.Add(new Sizes { SizeId = childModifier.SizeId, PriceModificationAmount = childModifier.PriceModificationAmount });
                                Dishes.Add(first);
                                break;

                            // With more than one entry already present, the row is added as a
                            // further separate entry built the same way as in case 0.
                            default:
                                Dishes.Add(new DishPackageProduct
                                {
                                    Id = childModifier.ProductId,
                                    SizeId = childModifier.SizeId,
                                    DefaultSizeId = childModifier.SizeId,
                                    PriceModificationAmount = childModifier.PriceModificationAmount ?? 0,
                                    Sizes = childModifier.SizeId.HasValue ? new List<Sizes> { new Sizes { SizeId = childModifier.SizeId, PriceModificationAmount = childModifier.PriceModificationAmount } } : null,
                                    OrderId = j,
                                    ForbiddenModifiers = Array.Empty<string>()
                                });

                                break;
                        }

                        // Every accepted product id is recorded in the shared
                        // SSTMenu.TargetDishesIds, once per accepted row, so a product listed in
                        // several sizes is added several times.
                        SSTMenu.TargetDishesIds.Add(childModifier.ProductId);
                    }
                    j++;
                }
                else
                {
                    // Unknown product ids are logged with the group id and name and do not advance
                    // j.
                    PluginContext.Log.Warn($"No product found for id {childModifier.ProductId} at package group {packageGroup.Id}:{packageGroup.Name}");
                }
            }
        }

        private decimal? GetComboPrice(PackageSpecification comboSpecification)
        {
            // Only a Fix price modification yields a group surcharge, equal to the combo's
            // PriceModification; Ignore, Increase and any other type give null.
            return comboSpecification.PriceModificationType switch
            {
                (int)PriceModificationType.Ignore => null,
                (int)PriceModificationType.Fix => comboSpecification.PriceModification,
                (int)PriceModificationType.Increase => null,
                _ => null,
            };
        }

        /// <summary>
        /// Проверяет наличие группы в комбо-меню
        /// </summary>
        /// <param name="obj">Объект сравнения.</param>
        /// <returns>Результат.</returns>
        public override bool Equals(object obj)
        {
            // Equal only for another DishPackageGroup with the same Id, Name, Order and the same
            // Dishes list instance. Id is typed object, so == compares it by reference. Price and
            // IsMain are not compared.
            try
            {
                if (obj == null) return false;
                if (!(obj is DishPackageGroup compareableGroup)) return false;
                return Id == compareableGroup.Id
                    && Name == compareableGroup.Name
                    && Order == compareableGroup.Order
                    && Dishes == compareableGroup.Dishes;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// ComboDTO
    /// </summary>
    internal class DishPackage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="comboSpecification">Комбо группа</param>
        public DishPackage(PackageSpecification comboSpecification)
        {
            // The trigger group is the first group whose lower-cased name contains "триггер" or
            // "trigger" and that has exactly one product. With no such group, every property keeps
            // its default: Guid.Empty Id, zero Price, empty Groups and null Meta.
            var mainCourse = comboSpecification.Groups.Where(g => g.Name.ToLower().Contains("триггер") || g.Name.ToLower().Contains("trigger")).FirstOrDefault(g => g.Products.Length == 1);
            if (mainCourse != null)
            {
                var mainCourseProduct = mainCourse.Products.First();
                // If the trigger product is not found, the same defaults remain.
                var product = PluginContext.Operations.TryGetProductById(mainCourseProduct.ProductId);
                if (product != null)
                {
                    // The combo takes its identity and texts from the trigger product, not from
                    // the specification.
                    Id = product.Id;
                    Name = product.Name;
                    NameForeign = product.ForeignName;
                    Description = product.Description;
                    DescriptionForeign = product.DescriptionForeign;
                    ComboType = comboSpecification.PriceModificationType;
                    // Meta carries the specification's source action and category, the trigger
                    // group's id and the raw PriceModification, all as strings.
                    Meta = new Dictionary<string, string>
                    {
                        { "sourceActionId", comboSpecification.SourceActionId.ToString() },
                        { "categoryId", comboSpecification.CategoryId.ToString() } ,
                        { "mainCourseId", mainCourse.Id.ToString() },
                        {"price",comboSpecification.PriceModification.ToString() }
                    };
                    var groups = new List<DishPackageGroup>();
                    var i = 0;
                    // The trigger group itself is excluded. i counts only kept groups, so Order
                    // runs 0, 1, 2 without gaps even when empty groups are dropped.
                    foreach (var group in comboSpecification.Groups.Where(g => g.Id != mainCourse.Id))
                    {
                        // Each constructed group also adds its accepted product ids to
                        // SSTMenu.TargetDishesIds, even if the group is then dropped for having no
                        // dishes.
                        var dishGroup = new DishPackageGroup(group, i, comboSpecification, group.IsMainGroup);
                        if (dishGroup.Dishes.Count > 0)
                        {
                            groups.Add(dishGroup);
                            i++;
                        }
                    }
                    Groups = groups.ToArray();
                    // With PriceModificationType 0 the combo price is PriceModification as is;
                    // otherwise it is multiplied by the number of kept groups, e.g. 100 with three
                    // non-empty groups gives 300.
                    Price = comboSpecification.PriceModificationType == 0 ? comboSpecification.PriceModification : comboSpecification.PriceModification * (decimal)Groups.Length;
                }
            }


        }

        /// <summary>
        /// Идентификатор комбо-меню.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Название комбо-меню.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Имя на иностранном языке комбо-меню
        /// </summary>
        [JsonProperty("nameForeign")]
        public string NameForeign { get; set; }

        /// <summary>
        /// Описание комбо-меню
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Описание на иностранном языке комбо-меню
        /// </summary>
        [JsonProperty("descriptionForeign")]
        public string DescriptionForeign { get; set; }

        /// <summary>
        /// Цена комбо-меню.
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Тип комбо-меню.
        /// </summary>
        [JsonProperty("comboType")]
        public int ComboType { get; set; }

        /// <summary>
        /// Группы комбо-меню.
        /// </summary>
        [JsonProperty("groups")]
        public DishPackageGroup[] Groups = Array.Empty<DishPackageGroup>();

        /// <summary>
        /// Meta
        /// </summary>
        [JsonProperty("meta")]
        public Dictionary<string, string> Meta { get; set; }

        /// <summary>
        /// Проверяет наличие группы в комбо-меню
        /// </summary>
        /// <param name="obj">Объект сравнения.</param>
        /// <returns>Результат.</returns>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;
                if (!(obj is DishPackage compareableGroup)) return false;
                // Id, Name, Description and Price are compared by value, but Groups and Meta by
                // reference, so two separately built packages with identical contents are unequal.
                return Id == compareableGroup.Id
                    && Name == compareableGroup.Name
                    && Description == compareableGroup.Description
                    && Price == compareableGroup.Price
                    && Groups == compareableGroup.Groups
                    && Meta == compareableGroup.Meta;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
