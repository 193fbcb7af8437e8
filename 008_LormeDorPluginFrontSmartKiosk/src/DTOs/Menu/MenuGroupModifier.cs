/*
 * Builds the kiosk JSON form of one group modifier from the front API group and, for templated
 * products, from the template's modifier parameters. The constructor first collects children
 * overridden by the template, then the group's remaining children, each as a
 * TemplatedChildModifier. It then turns those with a positive maximum into MenuChildModifier
 * items. Along the way it reads SSTMenu.AllProductsIds and MenuLoader.TRNNomenclature, bumps the
 * shared counter, resets MenuChildModifier.Index and appends the kept child ids to
 * SSTMenu.TargetModifiersIds, so construction order decides each group's index.
 */
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    internal class MenuGroupModifier
    {
        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameForeign")]
        public string NameForeign { get; set; }

        [JsonProperty("items")]
        public IReadOnlyList<MenuChildModifier> Items { get; set; }

        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }
        /// <summary>
        /// Shared by all instances and not reset here; each constructor call takes the current
        /// value as its MenuIndex and then increments it, so groups get 0, 1, 2 in construction
        /// order.
        /// </summary>
        public static int counter;
        public MenuGroupModifier(IGroupModifier groupModifier, bool itsTamplate = false, IReadOnlyList<ITemplatedModifierParams>? templatedParams = null)
        {
            ITemplatedModifierParams? findedItem = null;
            List<TemplatedChildModifier> itemList = new List<TemplatedChildModifier>();
            if (itsTamplate)
            {
                // Group-level template entry: no product and the same product group; its amounts
                // later override the group's own.
                findedItem = templatedParams.Where(w => w.Product == null && w.ProductGroup != null
                     && w.ProductGroup.Id == groupModifier.ProductGroup.Id).FirstOrDefault();

                // Child-level template entries for this group, limited to products that appear in
                // SSTMenu.AllProductsIds.
                var modifierParamsList = templatedParams.Where(w => w.Product != null && w.ProductGroup != null
                    && w.ProductGroup.Id == groupModifier.ProductGroup.Id).Where(m => SSTMenu.AllProductsIds.Contains(m.Product.Id)).ToList();

                foreach (var modifier in modifierParamsList)
                {
                    // Template entries whose product is not a child of this group are skipped;
                    // matched children take the template's amounts.
                    var finded = groupModifier.Items.Where(w => w.Product.Id == modifier.Product.Id).FirstOrDefault();
                    if (finded != null)
                    {
                        itemList.Add(new TemplatedChildModifier(finded, itsTamplate, modifier));
                    }
                }
            }

            foreach (var modifier in groupModifier.Items)
            {
                // Remaining children join only when their own maximum is positive, the template
                // did not already add them and the product is in the menu; templated children
                // therefore come first, in template order.
                if (modifier.MaximumAmount > 0 && !itemList.Any(a => a.ProductId == modifier.Product.Id) && SSTMenu.AllProductsIds.Contains(modifier.Product.Id))
                {
                    itemList.Add(new TemplatedChildModifier(modifier));
                }
            }
            // The foreign name is the SeoDescription of the first nomenclature group with the same
            // name and a non-empty SeoDescription, with line feeds removed; with no nomenclature,
            // no groups or no match it is empty.
            var nominalGroupName = MenuLoader.TRNNomenclature != null && MenuLoader.TRNNomenclature.Groups != null ? MenuLoader.TRNNomenclature.Groups.Any(ng => ng.Name == groupModifier.ProductGroup.Name) &&
                MenuLoader.TRNNomenclature.Groups.Where(ng => ng.Name == groupModifier.ProductGroup.Name && !string.IsNullOrEmpty(ng.SeoDescription)).Any()
                        ? MenuLoader.TRNNomenclature.Groups.Where(ng => ng.Name == groupModifier.ProductGroup.Name && !string.IsNullOrEmpty(ng.SeoDescription))
                        .Select(s => s.SeoDescription).FirstOrDefault().Replace("\n", "") : string.Empty : string.Empty;

            // With a matching template entry, a set template minimum or maximum wins and an unset
            // one falls back to the group's value; e.g. a null template maximum and a group
            // maximum of 3 give 3, while free-of-charge always comes from the entry.
            MinimumAmount = itsTamplate && findedItem != null ? !findedItem.MinimumAmount.HasValue ? groupModifier.MinimumAmount : findedItem.MinimumAmount.Value : groupModifier.MinimumAmount;
            MaximumAmount = itsTamplate && findedItem != null ? !findedItem.MaximumAmount.HasValue ? groupModifier.MaximumAmount : findedItem.MaximumAmount.Value : groupModifier.MaximumAmount;
            FreeOfChargeAmount = itsTamplate && findedItem != null ? findedItem.FreeOfChargeAmount : groupModifier.FreeOfChargeAmount;
            GroupId = groupModifier.ProductGroup.Id;
            Name = groupModifier.ProductGroup.Name;
            NameForeign = nominalGroupName == null ? "" : nominalGroupName;
            MenuIndex = counter++;
            // Reset before Items is built on the next line, so this group's MenuChildModifier
            // instances are created with the index at zero.
            MenuChildModifier.Index = 0;
            // The filter uses the possibly overridden maximum: a child whose template sets maximum
            // 0 is dropped, while a template maximum of 2 keeps a child whose own maximum is 0.
            Items = itemList.Where(w => w.MaximumAmount > 0).Select(i => new MenuChildModifier(i)).ToList();
            var ids = Items.Select(i => i.ProductId).ToList();
            // Appends on every construction, so a product used in several groups is added once per
            // group.
            SSTMenu.TargetModifiersIds.AddRange(ids);
        }

        /// <summary>
        /// Equality ignores NameForeign and MenuIndex; any exception during comparison yields
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is MenuGroupModifier other))
                {
                    return false;
                }


                // Items is compared element by element, in order.
                return GroupId == other.GroupId && MinimumAmount == other.MinimumAmount && MaximumAmount == other.MaximumAmount &&
                    Name == other.Name && FreeOfChargeAmount == other.FreeOfChargeAmount &&
                    (Items == other.Items || (Items != null && other.Items != null && Items.SequenceEqual(other.Items)));
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Intermediate record of one child modifier's amounts after template overrides, which
    /// MenuGroupModifier turns into a MenuChildModifier.
    /// </summary>
    public class TemplatedChildModifier
    {
        public Guid ProductId { get; set; }

        public int DefaultAmount { get; set; }

        public bool HideIfDefaultAmount { get; set; }
        public int MinimumAmount { get; set; }

        public int MaximumAmount { get; set; }

        public int FreeOfChargeAmount { get; set; }

        public bool AmountIndependentOfParentAmount { get; set; }
        /// <summary>
        /// Without a template entry every value comes from the child. With one, default and
        /// free-of-charge amounts come from the template, and minimum and maximum only when set;
        /// e.g. a null template minimum and a child minimum of 1 give 1.
        /// </summary>
        public TemplatedChildModifier(IChildModifier childModifier, bool itsTemplate = false, ITemplatedModifierParams? templatedModifier = null)
        {
            ProductId = childModifier.Product.Id;
            DefaultAmount = itsTemplate && templatedModifier != null ? templatedModifier.DefaultAmount : childModifier.DefaultAmount;
            HideIfDefaultAmount = childModifier.HideIfDefaultAmount;
            MinimumAmount = itsTemplate && templatedModifier != null ? !templatedModifier.MinimumAmount.HasValue
                ? childModifier.MinimumAmount : templatedModifier.MinimumAmount.Value : childModifier.MinimumAmount;
            MaximumAmount = itsTemplate && templatedModifier != null ? !templatedModifier.MaximumAmount.HasValue ?
                childModifier.MaximumAmount : templatedModifier.MaximumAmount.Value
                : childModifier.MaximumAmount;
            FreeOfChargeAmount = itsTemplate && templatedModifier != null ? templatedModifier.FreeOfChargeAmount : childModifier.FreeOfChargeAmount;
            AmountIndependentOfParentAmount = childModifier.AmountIndependentOfParentAmount;
        }
    }
}
