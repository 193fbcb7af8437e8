/*
 * Holds one child modifier of a menu entry in a JSON-serializable shape. It copies the amount
 * limits and flags from a TemplatedChildModifier and stamps the result with a sequence number from
 * a class-wide counter. Equality compares the copied settings but not that number, so two
 * instances built from identical settings still match.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    using System;
    using Newtonsoft.Json;

    internal class MenuChildModifier
    {
        //Used for optimizing menu request
        public static int Index;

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

        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        /// <summary>
        /// Every field except MenuIndex is copied one to one from the templated child modifier, so
        /// the amounts keep whatever ranges the source had.
        /// </summary>
        public MenuChildModifier(TemplatedChildModifier childModifier)
        {
            this.ProductId = childModifier.ProductId;
            this.DefaultAmount = childModifier.DefaultAmount;
            this.HideIfDefaultAmount = childModifier.HideIfDefaultAmount;
            this.MinimumAmount = childModifier.MinimumAmount;
            this.MaximumAmount = childModifier.MaximumAmount;
            this.FreeOfChargeAmount = childModifier.FreeOfChargeAmount;
            this.AmountIndependentOfParentAmount = childModifier.AmountIndependentOfParentAmount;
            // This is a post-increment of a static counter that every instance of this class
            // shares: if Index is 0, the first instance built gets MenuIndex 0, the next gets 1,
            // and so on in construction order.
            this.MenuIndex = Index++;
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;

                var menuChildModifier = obj as MenuChildModifier;
                if (menuChildModifier == null)
                    return false;

                // MenuIndex is left out, so two modifiers with the same product and the same
                // amounts and flags are equal even when they were built at different times.
                return
                    this.ProductId.Equals(menuChildModifier.ProductId) &&
                    this.MinimumAmount == menuChildModifier.MinimumAmount &&
                    this.MaximumAmount == menuChildModifier.MaximumAmount &&
                    this.DefaultAmount == menuChildModifier.DefaultAmount &&
                    this.FreeOfChargeAmount == menuChildModifier.FreeOfChargeAmount &&
                    this.AmountIndependentOfParentAmount == menuChildModifier.AmountIndependentOfParentAmount &&
                    this.HideIfDefaultAmount == menuChildModifier.HideIfDefaultAmount;
            }
            catch (Exception)
            {
                // Any exception during the comparison is reported as inequality rather than thrown
                // to the caller.
                return false;
            }
        }
    }
}
