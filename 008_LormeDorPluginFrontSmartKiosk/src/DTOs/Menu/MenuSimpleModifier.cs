/*
 * Describes one simple modifier for the menu request in JSON form. Its product id and amount
 * limits come from the ISimpleModifier, optionally overridden by a matching templated parameter.
 * Each instance also gets a sequence number from a static counter shared by all instances of the
 * class. Equality compares the product id and amount settings and ignores that number.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;

    //Used for request to API. We do not need to pack 200 products udes as modifiers.
    internal class MenuSimpleModifier
    {
        //Used for optimizing menu request (because of we have to use simple ids everywhere)
        public static int Index;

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

        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        public MenuSimpleModifier(ISimpleModifier simpleModifier, int index, bool itsTamplate = false,
            IReadOnlyList<ITemplatedModifierParams> templatedParams = null)
        {
            ITemplatedModifierParams templPms = null;
            if (itsTamplate)
            {
                // Picks the first template parameter bound to this exact product rather than to a
                // product group. If none matches, templPms stays null and every field below falls
                // back to the simple modifier's own values.
                templPms = templatedParams.Where(w =>
                    w.Product != null &&
                    w.ProductGroup == null &&
                    w.Product.Id == simpleModifier.Product.Id).FirstOrDefault();
            }

            this.ProductId = simpleModifier.Product.Id;

            // A template bound overrides only when it has a value. With a template MinimumAmount
            // of null and a modifier minimum of 1, the result is 1, while a template MaximumAmount
            // of 3 replaces the modifier's maximum.
            this.MinimumAmount = ((itsTamplate && templPms != null) ?
                (!templPms.MinimumAmount.HasValue ? simpleModifier.MinimumAmount : templPms.MinimumAmount.Value) :
                simpleModifier.MinimumAmount);

            this.MaximumAmount = (itsTamplate && templPms != null ?
                (!templPms.MaximumAmount.HasValue ? simpleModifier.MaximumAmount : templPms.MaximumAmount.Value) :
                simpleModifier.MaximumAmount);

            // Unlike the bounds, the default and free-of-charge amounts come from the template
            // whenever a matching template entry was found, with no fallback per value.
            this.DefaultAmount = itsTamplate && templPms != null ? templPms.DefaultAmount : simpleModifier.DefaultAmount;

            this.FreeOfChargeAmount = itsTamplate && templPms != null ?
                templPms.FreeOfChargeAmount :
                simpleModifier.FreeOfChargeAmount;

            // This flag always comes from the simple modifier, even in template mode.
            this.AmountIndependentOfParentAmount = simpleModifier.AmountIndependentOfParentAmount;
            // The shared counter is post-incremented, so instances are numbered in the order they
            // are constructed.
            this.MenuIndex = Index++;
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;

                var menuSimpleModifier = obj as MenuSimpleModifier;
                if (menuSimpleModifier == null)
                    return false;

                // MenuIndex is excluded, so the same product with the same amounts compares equal
                // regardless of when each instance was built.
                return
                    this.ProductId.Equals(menuSimpleModifier.ProductId) &&
                    this.MinimumAmount == menuSimpleModifier.MinimumAmount &&
                    this.MaximumAmount == menuSimpleModifier.MaximumAmount &&
                    this.DefaultAmount == menuSimpleModifier.DefaultAmount &&
                    this.FreeOfChargeAmount == menuSimpleModifier.FreeOfChargeAmount &&
                    this.AmountIndependentOfParentAmount == menuSimpleModifier.AmountIndependentOfParentAmount;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
