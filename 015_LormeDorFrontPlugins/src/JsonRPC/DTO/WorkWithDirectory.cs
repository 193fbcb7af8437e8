/*
 * Builds the menu tree sent to clients from flat MenuItem records through implicit conversions.
 * Converting a group pulls its child products and child groups out of SSTMenu.SrcHierarchy.Items
 * by parent id, recursing down the tree, and converting each product reads its modifiers from the
 * front API. Both conversions read the static SSTMenu.SrcHierarchy, which must be set first, and
 * product conversion appends to the shared SSTMenu.TargetProductsIds.
 */
namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Resto.Front.Api.Data.Assortment;

    internal class MenuProduct
    {
        public IReadOnlyList<MenuSimpleModifier> SimpleModifiers;

        public IReadOnlyList<MenuGroupModifier> GroupModifiers;

        public IReadOnlyList<MenuTemplatedModifierParams> TemplatedModifierParams;

        public List<Guid> RelatedProducts = new List<Guid>();

        public Guid? Template { get; set; }

        public Guid Id { get; set; }

        public static implicit operator MenuProduct(MenuItem hierarchyProduct)
        {
            var result = new MenuProduct();
            // Simple modifiers whose product is not of type Modifier are kept only as ids in
            // RelatedProducts, while those that are become SimpleModifiers.
            var p = Resto.Front.Api.PluginContext.Operations.GetProductById(hierarchyProduct.Id);

            // result.Id is not assigned anywhere else in this conversion, so the Id added to
            // TargetProductsIds below comes from this copy.
            Services.PropertyCopier<IProduct, MenuProduct>.Copy(p, result);

            // разметка связанных продуктов
            result.RelatedProducts =
                p.GetSimpleModifiers(Resto.Front.Api.PluginContext.Operations)
                    .Where(m => m.Product.Type != Resto.Front.Api.Data.Assortment.ProductType.Modifier)
                    .Select(m => m.Product.Id)
                    .ToList();

            // доп. опции
            result.SimpleModifiers =
                p.GetSimpleModifiers(Resto.Front.Api.PluginContext.Operations)
                    .Where(m => m.Product.Type == Resto.Front.Api.Data.Assortment.ProductType.Modifier)
                    .Select(m => new MenuSimpleModifier(m))
                    .ToList();
                                  
            // группы опций
            result.GroupModifiers = p.GetGroupModifiers(Resto.Front.Api.PluginContext.Operations)
                                     .Select(m => new MenuGroupModifier(m))
                                     .ToList();

            // группы опций с параметром
            result.TemplatedModifierParams = p.GetTemplatedModifiersParams(Resto.Front.Api.PluginContext.Operations)
                                              .Select(t => new MenuTemplatedModifierParams(t))
                                              .ToList();

            result.Template = p.Template?.Id;
            // Records the product, its Modifier-type simple modifiers and its related products, so
            // that a later change to any of them can trigger a menu reload. For a product with two
            // such modifiers and one related product, four ids are added.
            SSTMenu.TargetProductsIds.Add(result.Id);
            var modifiersId = result.SimpleModifiers.Select(m => m.ProductId).ToList();
            SSTMenu.TargetProductsIds.AddRange(modifiersId);
            SSTMenu.TargetProductsIds.AddRange(result.RelatedProducts);
            return result;
        }
    }

    internal class MenuGroup
    {
        public string Name { get; set; }

        public int MenuIndex { get; set; }

        public Guid Id { get; set; }

        public List<MenuGroup> ChildGroups { get; set; }

        public List<MenuProduct> ChildProducts { get; set; }

        public Guid? ParentId { get; set; }

        public static implicit operator MenuGroup(MenuItem group)
        {
            var g = Resto.Front.Api.PluginContext.Operations.GetProductGroupById(group.Id);
            // Child products keep the hierarchy order, while child groups are sorted by the
            // front's MenuIndex. Each child group conversion recurses, so this builds the whole
            // subtree below the group.
            var result = new MenuGroup
            {
                Name = @group.Name,
                MenuIndex = g.MenuIndex,
                Id = group.Id,
                ParentId = group.PID,
                ChildProducts = SSTMenu.SrcHierarchy.Items.Where(i => i.IsProduct && i.PID == @group.Id).Select(i => (MenuProduct)i).ToList(),
                ChildGroups = SSTMenu.SrcHierarchy.Items.Where(i => !i.IsProduct && i.PID == @group.Id).Select(i => (MenuGroup)i).OrderBy(i => i.MenuIndex).ToList()
            };
            return result;
        }
    }
}
