using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    /// <summary>
    /// The kiosk menu built from the menu hierarchy (joined from 015 JsonRPC/Services/SSTMenu.cs): top groups with
    /// their child groups and products, the products in full (modifiers, sizes, stop list), and the dish packages
    /// (combos) of the package group from TRN. The static id lists are shared and rebuilt by each menu.
    /// </summary>
    internal class SSTMenu
    {
        public static SSTHierarchy SrcHierarchy { get; set; }
        public static List<Guid> TargetGroupIds = new List<Guid>();
        public static List<Guid> TargetDishesIds = new List<Guid>();
        public static List<Guid> TargetModifiersIds = new List<Guid>();
        public static List<Guid> AllProductsIds { get; set; } = new List<Guid>();
        public static List<Guid> DisabledIds = new List<Guid>();
        /// <summary>The packages' main courses (the product each combo is sold as).</summary>
        public static List<Guid> MainCourseIds = new List<Guid>();

        [JsonProperty("products")]
        public List<MenuProductFull> Products { get; set; } = new List<MenuProductFull>();

        [JsonProperty("dishPackages")]
        public DishPackage[] DishPackages = new DishPackage[0];

        [JsonProperty("groups")]
        public List<MenuGroup> Groups = new List<MenuGroup>();

        public SSTMenu(SSTHierarchy extHierarchy)
        {
            AllProductsIds = PluginContext.Operations.GetVisibleProducts();
            DisabledIds = PluginContext.Operations.GetProductsRemainingAmounts()
                .Where(s => s.Value < Settings.Default.StopListAmount).Select(s => s.Key.Id).ToList();
            extHierarchy.Items = extHierarchy.Items.Where(p => AllProductsIds.Contains(p.Id) || !p.IsProduct).ToList();
            SrcHierarchy = extHierarchy;
            TargetModifiersIds = new List<Guid>();
            TargetDishesIds = extHierarchy.Items.Where(i => i.IsProduct).Select(i => i.Id).ToList();
            var hierarchyGroups = extHierarchy.Items.Where(i => !i.IsProduct).ToList();
            Groups = hierarchyGroups.Where(i => i.PID == null || !hierarchyGroups.Any(g => g.Id == i.PID))
                .Select(i => (MenuGroup)i).ToList();
            TargetGroupIds = hierarchyGroups.Select(g => g.Id).ToList();

            if (!string.IsNullOrWhiteSpace(Settings.Default.TRNApiKey) && Settings.Default.PackageGroupId != Guid.Empty)
                LoadPackages();
            MainCourseIds = DishPackages.Select(p => p.Id).ToList();

            var barcodes = DebugHelper.LoadFromFile<Dictionary<Guid, List<string>>>("barcodes");
            var order = extHierarchy.Items.Where(i => i.IsProduct).GroupBy(i => i.Id).ToDictionary(g => g.Key, g => (int?)g.First().Order);
            // Modifiers are collected while products are built, so the list grows during the loop.
            for (var i = 0; i < TargetDishesIds.Distinct().Count(); i++)
            {
                var id = TargetDishesIds.Distinct().ElementAt(i);
                if (Products.Any(p => p.Id == id))
                    continue;
                Products.Add(new MenuProductFull(id, order.TryGetValue(id, out var index) ? index : null,
                    barcodes != null && barcodes.TryGetValue(id, out var codes) ? codes : null));
            }
            foreach (var id in TargetModifiersIds.Distinct().Where(id => Products.All(p => p.Id != id)).ToList())
                Products.Add(new MenuProductFull(id, null, barcodes != null && barcodes.TryGetValue(id, out var codes) ? codes : null));

            PluginContext.Log.Info($"Kiosk menu: {Groups.Count} top groups, {Products.Count} products, {DishPackages.Length} packages");
        }

        /// <summary>The combos of the package group (setting PackageGroupId) that TRN specifies.</summary>
        private void LoadPackages()
        {
            var info = new TRNClient(Settings.Default.TRNApiKey).RequestPackageInfo();
            if (info?.Specifications == null)
                return;
            DebugHelper.DumpToFile("trnResponse", info);
            var packageGroup = PluginContext.Operations.GetProductGroupById(Settings.Default.PackageGroupId);
            var packageIds = PluginContext.Operations.GetActiveProducts()
                .Where(p => PluginContext.Operations.TryGetParentByProduct(p)?.Id == packageGroup.Id).Select(p => p.Id).ToList();
            var packages = new List<DishPackage>();
            foreach (var specification in info.Specifications)
            {
                var package = new DishPackage(specification);
                if (package.Groups.Length > 0 && packageIds.Contains(package.Id) && packages.All(p => p.Id != package.Id))
                    packages.Add(package);
            }
            DishPackages = packages.ToArray();
            if (packages.Count == 0)
                return;
            Groups.RemoveAll(g => g.Id == packageGroup.Id);
            Groups.Add(new MenuGroup
            {
                Id = packageGroup.Id, Name = packageGroup.Name, MenuIndex = packageGroup.MenuIndex, HasMenuImage = packageGroup.HasMenuImage,
                ChildPackages = packages.Select(p => p.Id).ToArray()
            });
        }

        /// <summary>Equal menus have the same groups, products and packages (a reload that changed nothing).</summary>
        public override bool Equals(object obj) =>
            obj is SSTMenu other && Products.SequenceEqual(other.Products) && Groups.SequenceEqual(other.Groups)
            && DishPackages.Select(p => p.Id).SequenceEqual(other.DishPackages.Select(p => p.Id));

        public override int GetHashCode() => Products.Count ^ Groups.Count;
    }
}
