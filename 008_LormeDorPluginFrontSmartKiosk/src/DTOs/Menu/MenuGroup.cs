using System;
using System.Linq;
using Newtonsoft.Json;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    /// <summary>A menu group as the kiosk shows it (joined from 015 JsonRPC/DTO/Menu/MenuGroup.cs).</summary>
    public class MenuGroup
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
        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("childGroups")]
        public MenuGroup[] ChildGroups = new MenuGroup[0];

        [JsonProperty("childPackages")]
        public Guid[] ChildPackages = new Guid[0];

        [JsonProperty("childProducts")]
        public Guid[] ChildProducts = new Guid[0];

        /// <summary>
        /// Converting one group converts its whole subtree, since each child group passes through
        /// this operator again. Every level scans all of SSTMenu.SrcHierarchy.Items and asks
        /// PluginContext.Operations for the source group. ChildPackages stays empty.
        /// </summary>
        public static implicit operator MenuGroup(HierarchyMenuItem group)
        {
            var sourceGroup = PluginContext.Operations.GetProductGroupById(group.Id);
            return new MenuGroup
            {
                Name = group.Name,
                NameForeign = group.SecondName,
                MenuIndex = sourceGroup.MenuIndex,
                HasMenuImage = sourceGroup.HasMenuImage,
                Order = group.Order,
                Id = group.Id,
                ParentId = group.PID,
                ChildProducts = SSTMenu.SrcHierarchy.Items.Where(i => i.IsProduct && i.PID == group.Id).Select(i => i.Id).ToArray(),
                ChildGroups = SSTMenu.SrcHierarchy.Items.Where(i => !i.IsProduct && i.PID == group.Id).Select(i => (MenuGroup)i).ToArray()
            };
        }

        /// <summary>
        /// Child arrays compare in order, and child groups use this same Equals, so the whole
        /// subtree takes part. NameForeign and Order are left out.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is MenuGroup group && Id == group.Id && Name == group.Name && MenuIndex == group.MenuIndex && ParentId == group.ParentId
            && HasMenuImage == group.HasMenuImage && ChildGroups.SequenceEqual(group.ChildGroups)
            && ChildPackages.SequenceEqual(group.ChildPackages) && ChildProducts.SequenceEqual(group.ChildProducts);

        /// <summary>
        /// Uses Id alone, which Equals also compares, so equal groups hash alike.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();
    }
}
