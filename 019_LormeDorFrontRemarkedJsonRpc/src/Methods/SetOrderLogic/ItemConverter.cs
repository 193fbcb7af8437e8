/*
 * Flattens an order's non-deleted lines into a flat list of SetOrderDTO.Item records in
 * ResultList, built entirely inside the constructor. Plain product lines come first, each followed
 * by its modifiers; compound lines follow, emitted as primary component, its modifiers, optional
 * secondary component, its modifiers, then the shared modifiers. A flag passed to the constructor
 * switches the output between two shapes. With the flag set, items carry product ids and gift
 * marks and numbers stay numeric. Without it, items carry guest rank, course and status and
 * numbers become strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    class ItemConverter
    {
		/// <summary>
		/// Static, so it holds the flag from the most recently constructed converter; every
		/// conversion method reads it instead of taking a parameter.
		/// </summary>
		private static bool _requestFromLoyalty;
		/// <summary>
		/// Filled only when the flag is true, and read only in that same mode, by the IsGiftItem
		/// checks.
		/// </summary>
		private static List<Guid> _giftedOrderItemsIds;
		/// <summary>
		/// Fully populated once the constructor returns; callers read it afterwards.
		/// </summary>
		public List<SetOrderDTO.Item> ResultList { get; set; }
        public ItemConverter(IOrder order, bool isNeedToSplitOrder = false)
        {
            ResultList = new List<SetOrderDTO.Item>();
			// Must be set before the conversion calls below, since they read these statics while
			// building each item.
			_requestFromLoyalty = isNeedToSplitOrder;
			if (isNeedToSplitOrder)
			{
				_giftedOrderItemsIds = LoyaltyHelper.GetGiftedOrderItemsIds(order);
			}
            // Deleted lines are dropped before conversion, and OfType splits the remaining lines
            // into plain products here and compounds below.
            ResultList.AddRange(IikoProductToItem(order.Items.Where(i => !i.Deleted).OfType<IOrderProductItem>().ToList()));
            ResultList.AddRange(IikoCompoundProductToItem(
                order.Items.Where(i => !i.Deleted).OfType<IOrderCompoundItem>().ToList()));
        }

        /// <summary>
        /// Produces one item per modifier, in input order; callers filter deleted modifiers before
        /// passing them in.
        /// </summary>
        private static List<SetOrderDTO.Item> IikoModifierToItem(List<IOrderModifierItem> modifiers)
        {
	        var resultModifiers = new List<SetOrderDTO.Item>();
            foreach (var modifier in modifiers)
            {
                // Tax percent is written into Discount as text, or null when the modifier has
                // none.
                var tax = modifier.TaxPercent.HasValue
                    ? modifier.TaxPercent.Value.ToString()
                    : null;
                resultModifiers.Add(new SetOrderDTO.Item
                {
                    ItemId = modifier.Id.ToString(),
                    ProductId = _requestFromLoyalty ? modifier.Product.Id.ToString() : null,
                    Name = modifier.Product.Name,
                    Count = _requestFromLoyalty ? modifier.Amount : modifier.Amount.ToString(),
                    Price = _requestFromLoyalty ? modifier.Product.Price : modifier.Product.Price.ToString(),
                    Discount = tax,
                    Cost = _requestFromLoyalty ? modifier.ResultSum : modifier.ResultSum.ToString()
                });
            }

            return resultModifiers;
        }
        
        private static List<SetOrderDTO.Item> IikoProductToItem(List<IOrderProductItem> items)
        {
	        var resultItems = new List<SetOrderDTO.Item>();
            foreach (var item in items)
            {
                var tax = item.TaxPercent.HasValue
                    ? item.TaxPercent.Value.ToString()
                    : null;
                resultItems.Add(new SetOrderDTO.Item
                {
                    ItemId = item.Id.ToString(),
                    ProductId = _requestFromLoyalty ? item.Product.Id.ToString() : null,
                    IsGiftItem = _requestFromLoyalty ? _giftedOrderItemsIds.Contains(item.Id) : null,
	                GuestRank = _requestFromLoyalty ? null : (int?)item.Guest.Rank,
	                Course = _requestFromLoyalty ? null : (OrderItemCourse?)item.Course,
	                Status = _requestFromLoyalty ? null : (OrderItemStatus?)item.Status,
                    Name = item.Product.Name,
                    Count = _requestFromLoyalty ? item.Amount : item.Amount.ToString(),
                    Price = _requestFromLoyalty ? item.Product.Price : item.Product.Price.ToString(),
                    Discount = tax,
                    Cost = _requestFromLoyalty ? item.ResultSum : item.ResultSum.ToString()
                });
                // Modifiers are appended directly after their owning item, so each product's
                // entries stay contiguous in ResultList.
                resultItems.AddRange(IikoModifierToItem(item.AssignedModifiers.Where(m => !m.Deleted).ToList()));
            }

            return resultItems;
        }
        
        /// <summary>
        /// Each compound yields up to two component items, each followed by its own modifiers, and
        /// then the common modifiers.
        /// </summary>
        private static List<SetOrderDTO.Item> IikoCompoundProductToItem(List<IOrderCompoundItem> compounds)
        {
	        var resultItems = new List<SetOrderDTO.Item>();
	        foreach (var compound in compounds)
            {
                resultItems.Add(new SetOrderDTO.Item
                {
                    ItemId = compound.PrimaryComponent.Id.ToString(),
                    ProductId = _requestFromLoyalty ? compound.PrimaryComponent.Product.Id.ToString() : null,
                    IsGiftItem = _requestFromLoyalty ? _giftedOrderItemsIds.Contains(compound.PrimaryComponent.Id) : null,
                    GuestRank = _requestFromLoyalty ? null : (int?)compound.Guest.Rank,
                    Course = _requestFromLoyalty ? null : (OrderItemCourse?)compound.Course,
                    Status = _requestFromLoyalty ? null : (OrderItemStatus?)compound.Status,
                    Name = compound.PrimaryComponent.Product.Name,
                    Count = _requestFromLoyalty ? compound.SecondaryComponent != null ? compound.Amount / 2 : compound.Amount : compound.SecondaryComponent != null ? (compound.Amount / 2).ToString() : compound.Amount.ToString(),
                    Price = _requestFromLoyalty ? compound.PrimaryComponent.Product.Price : compound.PrimaryComponent.Product.Price.ToString(),
                    Discount = compound.PrimaryComponent.TaxPercent.ToString(),
                    Cost = _requestFromLoyalty ? compound.PrimaryComponent.ResultSum : compound.PrimaryComponent.ResultSum.ToString()
                });
                // For the primary component, only non-deleted modifiers with a positive ResultSum
                // are kept.
                resultItems.AddRange(IikoModifierToItem(compound.PrimaryComponent.Modifiers.Where(m => !m.Deleted).Where(i => i.ResultSum > 0)
                    .ToList()));
                // A compound without a secondary component produces only the primary item, its
                // modifiers and the common modifiers.
                if (compound.SecondaryComponent != null)
                {
                    resultItems.Add(new SetOrderDTO.Item
                    {
                        ItemId = compound.SecondaryComponent.Id.ToString(),
                        ProductId = _requestFromLoyalty ? compound.SecondaryComponent.Product.Id.ToString() : null,
                        IsGiftItem = _requestFromLoyalty ? _giftedOrderItemsIds.Contains(compound.SecondaryComponent.Id) : null,
                        GuestRank = _requestFromLoyalty ? null : (int?)compound.Guest.Rank,
                        Course = _requestFromLoyalty ? null : (OrderItemCourse?)compound.Course,
                        Status = _requestFromLoyalty ? null : (OrderItemStatus?)compound.Status,
                        Name = compound.SecondaryComponent.Product.Name,
                        Count = _requestFromLoyalty ? compound.Amount / 2 : (compound.Amount / 2).ToString(),
                        Price = _requestFromLoyalty ? compound.SecondaryComponent.Product.Price : compound.SecondaryComponent.Product.Price.ToString(),
                        Discount = compound.SecondaryComponent.TaxPercent.ToString(),
                        Cost = _requestFromLoyalty ? compound.SecondaryComponent.ResultSum : compound.SecondaryComponent.ResultSum.ToString()
                    });
                    // The secondary component's modifiers are filtered only on Deleted, not on
                    // ResultSum.
                    resultItems.AddRange(
                        IikoModifierToItem(compound.SecondaryComponent.Modifiers.Where(m => !m.Deleted).ToList()));
                }
                // Common modifiers come last, after both components of the compound.
                resultItems.AddRange(IikoModifierToItem(compound.CommonModifiers.Where(m => !m.Deleted).ToList()));
            }

            return resultItems;
        }
    }
}
