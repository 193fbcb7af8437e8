/*
 * Wraps one child modifier from the front API in a JSON-serializable object. The constructor
 * copies seven values out of the API object once, and Equals compares those same seven values. The
 * copy is a snapshot, so later changes to the source modifier do not show here.
 */
using Resto.Front.Api.Data.Assortment;
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuChildModifier
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }
        [JsonProperty("hideIfDefaultAmount")]
        public bool HideIfDefaultAmount { get; set; }
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }
        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }
        [JsonProperty("amountIndependentOfParentAmount")]
        public bool AmountIndependentOfParentAmount { get; set; }

        /// <summary>
        /// childModifier and its Product must be non-null, since the constructor reads them without
        /// a check.
        /// </summary>
        public MenuChildModifier(IChildModifier childModifier)
        {
            ProductId = childModifier.Product.Id;
            DefaultAmount = childModifier.DefaultAmount;
            HideIfDefaultAmount = childModifier.HideIfDefaultAmount;
            MinimumAmount = childModifier.MinimumAmount;
            MaximumAmount = childModifier.MaximumAmount;
            FreeOfChargeAmount = childModifier.FreeOfChargeAmount;
            AmountIndependentOfParentAmount = childModifier.AmountIndependentOfParentAmount;
        }

        public override bool Equals(object obj)
        {
            try
            {
                // A null or an object of another type gives false before any field is read.
                if (obj == null)
                    return false;
                if (!(obj is MenuChildModifier))
                    return false;

                MenuChildModifier modifier = obj as MenuChildModifier;

                // Every copied field takes part, so two modifiers for the same product that differ
                // only in HideIfDefaultAmount are not equal.
                return ProductId == modifier.ProductId && MinimumAmount == modifier.MinimumAmount && MaximumAmount == modifier.MaximumAmount &&
                       DefaultAmount == modifier.DefaultAmount && FreeOfChargeAmount == modifier.FreeOfChargeAmount &&
                       AmountIndependentOfParentAmount == modifier.AmountIndependentOfParentAmount && HideIfDefaultAmount == modifier.HideIfDefaultAmount;
            }
            catch (Exception)
            {
                // Any exception during comparison becomes false instead of propagating to the
                // caller.
                return false;
            }
        }
    }
}
