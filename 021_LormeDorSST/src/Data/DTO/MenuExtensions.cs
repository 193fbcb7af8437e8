/*
 * Converts product-tree entities into `HierarchyMenuItem` records and fills an `SSTHierarchy` with
 * them, keeping the input order. Groups are marked as non-products; every other entity gets its
 * `Num` as the item code.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using Resto.Data;
using Resto.Framework.Common;

namespace LormeDor.SST.Data.DTO
{
    public static class MenuExtensions
    {
        /// <summary>
        /// Replaces any existing `Items` with a new list rather than appending, so calling this
        /// twice leaves only the second set of entities.
        /// </summary>
        public static void AddTreeEntities(this SSTHierarchy sstHierarchy, IEnumerable<ProductTreeEntity> entities)
        {
            sstHierarchy.Items = new List<HierarchyMenuItem>();
            foreach (var entity in entities)
            {
                sstHierarchy.Items.Add(ToMenuItem(entity));
            }
        }

        public static HierarchyMenuItem ToMenuItem(this ProductTreeEntity entity)
        {
            var classObj = new HierarchyMenuItem()
            {
                Id = entity.Id,
            };

            // An empty parent Guid is treated as "no parent", so `PID` is left untouched for root
            // entities.
            if (entity.ParentId != Guid.Empty)
            {
                classObj.PID = entity.ParentId;
            }

            classObj.Name = entity.Name.ToString();
            // Only groups have `IsProduct` set here; for other entities `IsProduct` is left as
            // constructed, and `Code` is set instead.
            if (entity is ProductGroup)
            {
                classObj.IsProduct = false;
            }
            else
            {
                classObj.Code = entity.Num;
            }

            return classObj;
        }
    }
}
