/*
 * Turns product tree entities into a flat list of menu items, and from there into a split settings
 * list. The SSTHierarchy constructor maps each entity through HierarchyMenuItem's implicit
 * conversion, which records the parent link, the name, and either a code for products or a group
 * flag. SettingsMenu then reads those items, putting product codes in one list and group ids in
 * another.
 */
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.JsonRPC.DTO;
namespace LormeDor.SST.Data.DTO
{
    public class SSTHierarchy
    {
        public List<HierarchyMenuItem> Items { get; set; }
        public DateTime? LastRevision { get; set; }
        public SSTHierarchy()
        {
            Items = new List<HierarchyMenuItem>();
        }
        /// <summary>
        /// Converts each entity through the implicit operator on HierarchyMenuItem. The input
        /// order is kept.
        /// </summary>
        public SSTHierarchy(IEnumerable<ProductTreeEntity> entities)
        {
            Items = new List<HierarchyMenuItem>();
            foreach (var entity in entities)
            {
                Items.Add((HierarchyMenuItem)entity);
            }
        }
    }
}
namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    public class HierarchyMenuItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public Guid? PID { get; set; }
        public bool IsProduct { get; set; } = true;
        public static implicit operator HierarchyMenuItem(ProductTreeEntity entity)
        {
            var it = new HierarchyMenuItem()
            {
                Id = entity.Id
            };
            // An empty ParentId leaves PID null, so top-level entities have no parent link.
            if (entity.ParentId != default(Guid))
                it.PID = entity.ParentId;
            it.Name = entity.Name.ToString();
            // Groups get IsProduct false and no Code; every other entity type keeps the default
            // true and takes its Num as Code.
            if (entity is ProductGroup)
            {
                it.IsProduct = false;
            }
            else
            {
                it.Code = entity.Num;
            }
            return it;
        }

    }
}
namespace LormeDor.SST.Data.DTO
{
    public class SettingsMenu
    {
        public List<string> Products { get; set; }
        public List<Guid> ProductGroups { get; set; }
        public DateTime? LastRevision { get; set; }
        public SettingsMenu()
        {
            Products = new List<string>();
            ProductGroups = new List<Guid>();
        }
        internal SettingsMenu(SSTHierarchy hierarchicalMenu)
        {
            Products = new List<string>();
            ProductGroups = new List<Guid>();
            foreach (var item in hierarchicalMenu.Items)
            {
                // Order follows Items, and duplicates are kept; LastRevision is not copied from
                // the hierarchy.
                if (item.IsProduct) Products.Add(item.Code); else ProductGroups.Add(item.Id);
            }
        }

    }
}
