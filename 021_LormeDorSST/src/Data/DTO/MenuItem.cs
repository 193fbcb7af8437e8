/*
 * Turns a product tree entry into a flat menu record through an implicit conversion, keeping its
 * id and name and linking it to its parent. Groups are marked as non-products with no code, while
 * other entries use their number as the code.
 */
using Resto.Data;
using System;

namespace LormeDor.SST.Data.DTO
{
    public class MenuItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public Guid? PID { get; set; }
        public bool IsProduct { get; set; } = true;

        public static implicit operator MenuItem(ProductTreeEntity entity)
        {
            var menuItem = new MenuItem()
            {
                Id = entity.Id,
            };
            // A default parent id leaves PID null, so entries at the root have no parent.
            if (entity.ParentId != default)
            {
                menuItem.PID = entity.ParentId;
            }

            menuItem.Name = entity.Name.ToString();

            if (entity is ProductGroup)
            {
                menuItem.IsProduct = false;
            }
            else
            {
                menuItem.Code = entity.Num;
            }
            return menuItem;
        }
    }
}
