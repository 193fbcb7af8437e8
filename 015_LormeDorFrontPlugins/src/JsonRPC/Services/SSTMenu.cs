/*
 * Turns a product and group hierarchy into the menu DTO serialized as "products", "dishes",
 * "dishPackages" and "groups". The constructor drops products not in the visible list and marks
 * low-stock ids as disabled. It keeps only top-level groups, optionally adds TRN dish packages,
 * then builds dishes and products, attaching barcodes loaded from a "barcodes" file. The working
 * id lists and the hierarchy are static, so every construction overwrites what earlier instances
 * left there. LoadPackages reads TargetDishesIds and Groups, so it must run after the constructor
 * has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.DTO.Menu;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.JsonRPC.Services
{
    class SSTMenu
    {
        public static SSTHierarchy SrcHierarchy { get; set; }
        public static List<Guid> TargetGroupIds = new List<Guid>();
        public static List<Guid> TargetDishesIds = new List<Guid>();
        public static List<Guid> TargetModifiersIds = new List<Guid>();
        public static List<Guid> AllProductsIds { get; set; }
        public static Dictionary<Guid, List<string>> productsFromFile = new Dictionary<Guid, List<string>>();
        /// <summary>
        /// Refilled on each rebuild, so ids stay listed only while their stock is low.
        /// </summary>
        public static List<Guid> DisabledIds = new List<Guid>();
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                SSTMenu objAsPart = obj as SSTMenu;
                if (objAsPart == null)
                {
                    return false;
                }

                // == on these List and array members compares references, so two menus are equal
                // only when they hold the very same collection instances.
                return Products == objAsPart.Products && Dishes == objAsPart.Dishes && DishPackages == objAsPart.DishPackages &&
                       Groups == objAsPart.Groups;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        [JsonProperty("products")]
        public List<MenuProductFull> Products { get; set; }

        [JsonProperty("dishes")]
        public List<MenuDish> Dishes = new List<MenuDish>();

        [JsonProperty("dishPackages")]
        public DishPackage[] DishPackages = new DishPackage[0];

        [JsonProperty("groups")]
        public List<MenuGroup> Groups = new List<MenuGroup>();
        
        public SSTMenu(SSTHierarchy extHierarchy)
        {
            // Ids whose remaining amount is below StopListAmount are disabled. For example, with a
            // threshold of 1, an amount of 0 is listed and 1 is not.
            AllProductsIds = PluginContext.Operations.GetVisibleProducts();
            DisabledIds.Clear();
            foreach (var r in PluginContext.Operations.GetProductsRemainingAmounts()
                         .Where(s => s.Value < Properties.Settings.Default.StopListAmount))
            {
                DisabledIds.Add(r.Key.Id);
            }

            // Groups are always kept; products survive only if their Id is in the visible products
            // list.
            extHierarchy.Items = extHierarchy.Items.Where(p => AllProductsIds.Any(pid => p.Id == pid) || !p.IsProduct).ToList();
            SrcHierarchy = extHierarchy;
            // With UseAllProducts this is the same list instance as AllProductsIds, so the later
            // AddRange also extends AllProductsIds.
            TargetDishesIds = Properties.Settings.Default.UseAllProducts
                ? AllProductsIds
                : extHierarchy.Items.Where(i => i.IsProduct).Select(i => i.Id).ToList();
            List<HierarchyMenuItem> hierarchyGroups = extHierarchy.Items.Where(i => !i.IsProduct).ToList();

            // A group is top-level when it has no parent or its parent is not itself in the
            // hierarchy. For groups A (no parent), B (parent A) and C (parent outside the list), A
            // and C qualify.
            var topGroups = extHierarchy.Items.Where(i => !i.IsProduct && (i.PID == null ||
                                                          !hierarchyGroups.Any(g => g.Id == i.PID)));
            Groups = topGroups.Select(i => (MenuGroup)i).ToList();
            TargetGroupIds = Groups.Select(grp => grp.Id).ToList();

            // Packages load only when both a TRN key and a non-empty org id are configured.
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.TRNApiKey) &&
                Properties.Settings.Default.TRNOrgId != Guid.Empty)
            {
                LoadPackages();
            }
            else
            {
                PluginContext.Log.Warn("Not loading packages due to empty config.");
            }
            // Dishes are built before the modifier ids are appended, so they exclude modifiers;
            // Distinct drops repeated ids.
            Dishes = TargetDishesIds.Distinct().Select(i => new MenuDish(i)).ToList();
            TargetDishesIds.AddRange(TargetModifiersIds);
            Products = new List<MenuProductFull>();
            // If the file load yields null, every product is created without barcodes.
            productsFromFile = DebugHelper.LoadFromFile<Dictionary<Guid, List<string>>>("barcodes");
            
            
            
            // Products cover dishes plus modifiers, once per distinct id.
            foreach (Guid dishesId in TargetDishesIds.Distinct())
            {
                if (productsFromFile != null && productsFromFile.ContainsKey(dishesId))
                {
                    Products.Add(new MenuProductFull(
                        dishesId,
                        productsFromFile.Where(g => g.Key == dishesId).Select(s => s.Value)
                            .FirstOrDefault()));
                }
                else
                {
                    Products.Add(new MenuProductFull(
                        dishesId));
                }
                
            }
            
            PluginContext.Log.Info($"Ext products count: {extHierarchy.Items.Count(i => i.IsProduct)}");
            PluginContext.Log.Info($"Ext groups count: {hierarchyGroups.Count}");
            PluginContext.Log.Info($"Target top group IDs count: {Groups.Count}");
            // This count is taken before Distinct, so it can exceed the product count logged
            // below.
            PluginContext.Log.Info($"Target product IDs count: {TargetDishesIds.Count}");
            PluginContext.Log.Info($"All products count: {AllProductsIds.Count}");
            PluginContext.Log.Info($"Target products count: {Products.Count}");
        }
        
        /// <summary>
        /// The package group is found by its configured name. Only its child products that are also
        /// target dishes count as combos.
        /// </summary>
        public void LoadPackages()
        {
            TRNClient trnClient = new TRNClient(Properties.Settings.Default.TRNApiKey);
            var trnResponse = trnClient.RequestPackageInfo();
            if (trnResponse != null)
            {
                DebugHelper.DumpToFile("trnResponse", trnResponse);
                var currProducts = PluginContext.Operations.GetVisibleProducts();


                var packageGroup = PluginContext.Operations.GetProductGroups()
                    .FirstOrDefault(g => g.Name == Properties.Settings.Default.PackageGroupName);
                if (packageGroup != null)
                {
                    var targetComboIds = packageGroup
                        .GetChildProducts(PluginContext.Operations)
                        .Where(p => TargetDishesIds.Contains(p.Id))
                        .Select(p => p.Id).ToList();

                    var targetPackages = new List<DishPackage>();
                    foreach (var packageSpec in trnResponse.Specifications)
                    {
                        DishPackage package = new DishPackage(packageSpec);
                        // A TRN specification is kept only if it has at least one group, is the
                        // first with its Id, and is a target combo.
                        if (package.Groups.Count() > 0 &&
                            !targetPackages.Any(p => p.Id == package.Id) &&
                            targetComboIds.Contains(package.Id))
                        {
                            targetPackages.Add(package);
                        }
                    }

                    // Runs even with no matches, leaving an empty array; Groups is then left
                    // unchanged.
                    DishPackages = targetPackages.ToArray();
                    if (targetPackages.Count > 0)
                    {
                        // Any existing top-level entry for the package group is removed and
                        // replaced with one that lists the matched packages as ChildPackages, so
                        // the group appears once.
                        var packageGroupIdx =
                            Groups.FindIndex(g => g.Id == packageGroup.Id);
                        if (packageGroupIdx != -1)
                        {
                            Groups.RemoveAt(packageGroupIdx);
                        }

                        var groupDto = new MenuGroup()
                        {
                            Id = packageGroup.Id,
                            MenuIndex = packageGroup.MenuIndex,
                            Name = packageGroup.Name,
                            ChildPackages = DishPackages.Where(p => targetComboIds.Contains(p.Id)).Select(p => p.Id)
                                .ToArray(),
                            HasMenuImage = packageGroup.HasMenuImage,
                        };
                        Groups.Add(groupDto);
                    }
                }
                else
                {
                    PluginContext.Log.Warn("Not loading packages due to insufficient package group.");
                }
            }
        }
    }
}
