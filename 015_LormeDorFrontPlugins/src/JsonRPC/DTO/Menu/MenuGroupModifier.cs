/*
 * Wraps a group modifier from the front API for JSON output. The constructor copies the group's
 * limits, id and name, and wraps each of its items as a MenuChildModifier. Construction also
 * changes shared state: it adds every item's product id to Services.SSTMenu.TargetModifiersIds, so
 * each instance that is built registers its modifiers there.
 */
using Resto.Front.Api.Data.Assortment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuGroupModifier
    {
        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("items")]
        public IReadOnlyList<MenuChildModifier> Items { get; set; }
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }
        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }

        /// <summary>
        /// groupModifier, its ProductGroup and its Items must be non-null, since none of them is
        /// checked.
        /// </summary>
        public MenuGroupModifier(IGroupModifier groupModifier)
        {
            MinimumAmount = groupModifier.MinimumAmount;
            MaximumAmount = groupModifier.MaximumAmount;
            FreeOfChargeAmount = groupModifier.FreeOfChargeAmount;
            GroupId = groupModifier.ProductGroup.Id;
            Name = groupModifier.ProductGroup.Name;
            // ToList fixes Items as a snapshot in source order, and the element-by-element
            // comparison in Equals depends on that order.
            Items = groupModifier.Items.Select(i => { return new MenuChildModifier(i); }).ToList();
            List<Guid> modifierIds = Items.Select(i => i.ProductId).ToList();
            // The ids are added every time this constructor runs, in Items order.
            Services.SSTMenu.TargetModifiersIds.AddRange(modifierIds);
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;
                if (!(obj is MenuGroupModifier))
                    return false;

                MenuGroupModifier modifier = obj as MenuGroupModifier;

                // Items is compared element by element, in order.
                return GroupId == modifier.GroupId && MinimumAmount == modifier.MinimumAmount && MaximumAmount == modifier.MaximumAmount &&
                       Name == modifier.Name && FreeOfChargeAmount == modifier.FreeOfChargeAmount &&
                       (Items == modifier.Items || (Items != null && modifier.Items != null && Items.SequenceEqual(modifier.Items)));
            }
            catch (Exception)
            {
                // Exceptions while comparing yield false.
                return false;
            }
        }
    }
}
