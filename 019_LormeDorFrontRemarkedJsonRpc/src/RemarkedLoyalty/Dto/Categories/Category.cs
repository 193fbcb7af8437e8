/*
 * Category record keyed by Guid; parent is nullable, so a category without one serializes with a
 * null parent.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Categories
{
	public class Category
	{
		[JsonProperty("guid")]
		public Guid CategoryId { get; set; }

		[JsonProperty("name")]
		public string CategoryName { get; set; }

		[JsonProperty("parent")]
		public Guid? ParentCategoryId { get; set; }
	}
}
