using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
	/// <summary>
	/// Holds pending order item changes to add or remove.
	/// </summary>
	public class ItemsCacheModel
	{
		/// <summary>
		/// Содержит в себе информацию об позиции на удаление или на добавление
		/// </summary>
		public List<CacheItem> OrderCacheItems { get; set; }
	}

	public class CacheItem
	{
		public string ItemId { get; set; }

		public string ProductId { get; set; }

		/// <summary>
		/// Tells whether the item is to be added or removed.
		/// </summary>
		public OrderItemAction Action { get; set; }
	}
}
