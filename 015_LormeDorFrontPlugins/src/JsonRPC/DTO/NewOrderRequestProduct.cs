/*
 * Describes one ordered product: its id, an integer quantity, the simple and group modifiers
 * chosen for it, and an optional portion size id.
 */
namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    using System;
    using System.Collections.Generic;

    public class NewOrderRequestProduct
    {
        public Guid Id { get; set; }

        public int Amount { get; set; }

        public List<NewOrderRequestProductModifier> SimpleModifiers { set; get; }

        public List<NewOrderRequestGroupModifier> GroupModifiers { set; get; }

        /// <summary>
        /// Объём порции для товаров с порциями
        /// </summary>
        public Guid? Size { get; set; }
    }
}
