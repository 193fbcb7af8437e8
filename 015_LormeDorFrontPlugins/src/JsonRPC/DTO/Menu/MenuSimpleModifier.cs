/*
 * Wraps a simple modifier from the front API for JSON output. The constructor copies its product
 * id and amount limits once, and Equals compares all six copied values. Unlike MenuChildModifier,
 * it carries no HideIfDefaultAmount flag.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using System;


namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuSimpleModifier
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }
        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }
        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }
        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }
        [JsonProperty("amountIndependentOfParentAmount")]
        public bool AmountIndependentOfParentAmount { get; set; }

        /// <summary>
        /// simpleModifier and its Product must be non-null, as neither is checked.
        /// </summary>
        public MenuSimpleModifier(ISimpleModifier simpleModifier)
        {
            ProductId = simpleModifier.Product.Id;
            MinimumAmount = simpleModifier.MinimumAmount;
            MaximumAmount = simpleModifier.MaximumAmount;
            DefaultAmount = simpleModifier.DefaultAmount;
            FreeOfChargeAmount = simpleModifier.FreeOfChargeAmount;
            AmountIndependentOfParentAmount = simpleModifier.AmountIndependentOfParentAmount;
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;
                // Null and objects of other types are rejected before any cast.
                if (!(obj is MenuSimpleModifier))
                    return false;

                MenuSimpleModifier modifier = obj as MenuSimpleModifier;

                // Two modifiers are equal only when all six fields match, so a different
                // DefaultAmount alone makes them unequal.
                return ProductId == modifier.ProductId && MinimumAmount == modifier.MinimumAmount && MaximumAmount == modifier.MaximumAmount &&
                       DefaultAmount == modifier.DefaultAmount && FreeOfChargeAmount == modifier.FreeOfChargeAmount && 
                       AmountIndependentOfParentAmount == modifier.AmountIndependentOfParentAmount;
            }
            catch (Exception)
            {
                // Any exception during comparison yields false.
                return false;
            }
        }
    }
}
