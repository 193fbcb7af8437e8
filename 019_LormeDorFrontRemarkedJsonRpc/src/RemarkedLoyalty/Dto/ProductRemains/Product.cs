/*
 * Per-product sale availability keyed by product Guid, serialized as id and allowedForSale.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.ProductRemains
{
	public class Product
	{
		[JsonProperty("id")]
		public Guid ProductId { get; set; }

		[JsonProperty("allowedForSale")]
		public bool AllowedForSale { get; set; }
	}
}
