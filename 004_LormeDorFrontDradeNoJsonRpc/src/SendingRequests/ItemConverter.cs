/*
 * Flattens an order's items into a single list of OrderItem DTOs, with every numeric value turned
 * into a string. The constructor does all the work and stores the result in ResultList. It adds
 * modifier items found directly in Order.Items first, then each product followed by its assigned
 * modifiers, then each compound item followed by its component and common modifiers. All three
 * converters use IikoModifierToItem to build modifier rows.
 */
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    public class ItemConverter
    {
        public List<OrderItem> ResultList { get; set; }

        /// <summary>
        /// The order of the three AddRange calls fixes the order of rows in ResultList. An order
        /// with no items yields an empty list, not null.
        /// </summary>
        public ItemConverter(IOrder Order)
        {
            ResultList = new List<OrderItem>();
            ResultList.AddRange(IikoModifierToItem(Order.Items.OfType<IOrderModifierItem>().ToList()));
            ResultList.AddRange(IikoProductToItem(Order.Items.OfType<IOrderProductItem>().ToList()));
            ResultList.AddRange(IikoCompoundProductToItem(Order.Items.OfType<IOrderCompoundItem>().ToList()));
        }

        private static List<OrderItem> IikoModifierToItem(List<IOrderModifierItem> modifiers)
        {
            var resultList = new List<OrderItem>();
            foreach (var modifier in modifiers)
            {
                // Discount is filled from TaxPercent as text and stays null when the item has no
                // TaxPercent.
                var discount = modifier.TaxPercent.HasValue ? modifier.TaxPercent.Value.ToString() : null;
                resultList.Add(new OrderItem { ItemId = modifier.Id.ToString(), Name = modifier.Product.Name, Count = modifier.Amount.ToString(), Price = modifier.Product.Price.ToString(), Discount = discount, Cost = modifier.ResultSum.ToString() });
            }
            return resultList;
        }

        private List<OrderItem> IikoProductToItem(List<IOrderProductItem> items)
        {
            var resultList = new List<OrderItem>();
            foreach (var item in items)
            {
                var discount = item.TaxPercent.HasValue ? item.TaxPercent.Value.ToString() : null;
                resultList.Add(new OrderItem { ItemId = item.Id.ToString(), Name = item.Product.Name, Count = item.Amount.ToString(), Price = item.Product.Price.ToString(), Discount = discount, Cost = item.ResultSum.ToString() });
                // Each product's assigned modifiers follow it directly, so a product with two
                // modifiers yields three consecutive rows.
                resultList.AddRange(IikoModifierToItem(item.AssignedModifiers.ToList()));
            }
            return resultList;
        }

        private static List<OrderItem> IikoCompoundProductToItem(List<IOrderCompoundItem> compounds)
        {
            var resultList = new List<OrderItem>();
            foreach (var compound in compounds)
            {
                // With a secondary component the amount is halved for each half, so Amount 2 gives
                // Count "1" on both rows. Without one, the primary row takes the whole Amount.
                // Price and Cost come from the component, not from the compound.
                resultList.Add(new OrderItem { ItemId = compound.PrimaryComponent.Id.ToString(), Name = compound.PrimaryComponent.Product.Name, Count = compound.SecondaryComponent != null ? (compound.Amount / 2).ToString() : compound.Amount.ToString(), Price = compound.PrimaryComponent.Product.Price.ToString(), Discount = compound.PrimaryComponent.TaxPercent.ToString(), Cost = compound.PrimaryComponent.Cost.ToString() });
                // Only primary-component modifiers with a positive ResultSum are kept, while
                // secondary and common modifiers are passed through unfiltered.
                resultList.AddRange(IikoModifierToItem(compound.PrimaryComponent.Modifiers.Where(i => i.ResultSum > 0).ToList()));
                if (compound.SecondaryComponent != null)
                {
                    resultList.Add(new OrderItem { ItemId = compound.SecondaryComponent.Id.ToString(), Name = compound.SecondaryComponent.Product.Name, Count = (compound.Amount / 2).ToString(), Price = compound.SecondaryComponent.Product.Price.ToString(), Discount = compound.SecondaryComponent.TaxPercent.ToString(), Cost = compound.SecondaryComponent.Cost.ToString() });
                    resultList.AddRange(IikoModifierToItem(compound.SecondaryComponent.Modifiers.ToList()));
                }
                resultList.AddRange(IikoModifierToItem(compound.CommonModifiers.ToList()));
            }
            return resultList;
        }
    }
}
