/*
 * Builds a flat list of menu items from product tree entities and stores it on a hierarchy object,
 * one item per entity in input order, with parent links kept as ids.
 */
using System;
using System.Collections.Generic;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Resto.Data;

namespace LormeDor.SST.Data.DTO
{
    public static class MenuExtensions
    {
        public static void AddTreeEntities(this SSTHierarchy sstHierarchy, IEnumerable<ProductTreeEntity> entities)
        {
            // A new list replaces any existing items, so repeated calls do not accumulate entries.
            sstHierarchy.Items = new List<HierarchyMenuItem>();
            foreach (var entity in entities)
            {
                sstHierarchy.Items.Add(entity.ToMenuItem());
            }
        }
			
        public static HierarchyMenuItem ToMenuItem(this ProductTreeEntity entity)
        {
            var item = new HierarchyMenuItem
            {
                Id = entity.Id
            };
            // An empty parent id leaves PID unset on the item.
            if (entity.ParentId != Guid.Empty)
            {
                item.PID = entity.ParentId;
            }
            item.Name = entity.Name.ToString();
            // Groups are marked as non-products and get no code; other entities copy their code
            // and leave IsProduct untouched.
            if (entity is ProductGroup)
            {
                item.IsProduct = false;
            }
            else
            {
                item.Code = entity.Code;
            }
            return item;
        }
    }
}
