/*
 * Builds a JSON tree of menu groups from the flat item list in Services.SSTMenu.SrcHierarchy.
 * Converting one hierarchy item looks up its product group through PluginContext.Operations to get
 * the menu index and image flag. It then scans the flat list for items whose PID equals its Id:
 * products become ChildProducts ids, and groups are converted by the same operator, so the whole
 * subtree below is built recursively. SrcHierarchy must already be filled before any conversion
 * runs. Equals then compares two such trees structurally.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Linq;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    class MenuGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("nameForeign")]
        public string NameForeign { get; set; }
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("parentId")]
        public Guid? ParentId { get; set; }
        [JsonProperty("hasImage")]
        public bool HasMenuImage { get; set; }

        /// <summary>
        /// The child arrays start empty rather than null, which keeps the SequenceEqual calls in
        /// Equals usable on instances whose children were never filled.
        /// </summary>
        [JsonProperty("childGroups")]
        public MenuGroup[] ChildGroups = new MenuGroup[0];

        [JsonProperty("childPackages")]
        public Guid[] ChildPackages = new Guid[0];

        [JsonProperty("childProducts")]
        public Guid[] ChildProducts = new Guid[0];

        /// <summary>
        /// For example, group A plus product P and group B that both have PID A yields
        /// A.ChildProducts = [P] and A.ChildGroups = [B], and a further scan finds B's own
        /// children.
        /// </summary>
        public static implicit operator MenuGroup(HierarchyMenuItem group)
        {
            var sourceGroup = PluginContext.Operations.GetProductGroupById(group.Id);
            // ChildPackages is not set here, so converted groups keep an empty array.
            return new MenuGroup
            {
                Name = group.Name,
                NameForeign = group.SecondName,
                MenuIndex = sourceGroup.MenuIndex,
                HasMenuImage = sourceGroup.HasMenuImage,
                Id = group.Id,
                ParentId = group.PID,
                ChildProducts = Services.SSTMenu.SrcHierarchy.Items
                    .Where(i => i.IsProduct && i.PID == group.Id)
                    .Select(i => i.Id)
                    .ToArray(),
                ChildGroups = Services.SSTMenu.SrcHierarchy.Items
                    .Where(i => !i.IsProduct && i.PID == group.Id)
                    .Select(i => (MenuGroup)i)
                    .ToArray()
            };
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;
                if (!(obj is MenuGroup))
                    return false;

                MenuGroup group = obj as MenuGroup;

                // The three child arrays are compared element by element, so two separately built
                // copies with identical children compare equal. NameForeign takes no part in the
                // comparison.
                return Id == group.Id && 
                       Name == group.Name && 
                       MenuIndex == group.MenuIndex &&
                       ChildGroups.SequenceEqual(group.ChildGroups) &&
                       ChildPackages.SequenceEqual(group.ChildPackages) &&
                       ChildProducts.SequenceEqual(group.ChildProducts) &&
                       ParentId == group.ParentId &&
                       HasMenuImage == group.HasMenuImage;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
