/*
 * Builds the full JSON description of one product, looked up by id from the front API. The
 * constructor first fills this object from the IProduct through PropertyCopier. It then adjusts or
 * adds the parts that need extra work: -1 for a missing tax rate, a scale with disabled sizes
 * removed, a barcode list, and the sale flag taken from SSTMenu.DisabledIds. Equals compares a
 * fixed set of fields in stages and returns false at the first stage that does not match.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using LormeDor.Front.Plugins.JsonRPC.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.JsonRPC.Properties;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuProductFull
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("nameForeign")]
        public string ForeignName { get; set; }
        [JsonProperty("descriptionForeign")]
        public string DescriptionForeign { get; set; }
        [JsonProperty("foodValueFat")]
        public decimal FoodValueFat { get; set; }
        [JsonProperty("foodValueProtein")]
        public decimal FoodValueProtein { get; set; }
        [JsonProperty("foodValueCarbohydrate")]
        public decimal FoodValueCarbohydrate { get; set; }
        [JsonProperty("foodValueCaloricity")]
        public decimal FoodValueCaloricity { get; set; }
        [JsonProperty("price")]
        public decimal Price { get; set; }
        [JsonProperty("type")]
        public ProductType Type { get; set; }
        [JsonProperty("category")]
        public IProductCategory Category { get; set; }
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("scale")]
        public MenuProductScaleFull Scale { get; set; }
        [JsonProperty("taxPercent")]
        public decimal ? TaxPercent { get; set; }
        [JsonProperty("measuringUnitName")]
        public string MeasuringUnitName { get; set; }
        [JsonProperty("allowedForSale")]
        public bool AllowedForSale { get; set; }
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("hasImage")]
        public bool HasMenuImage { get; set; }
        [JsonProperty("barcodes")]
        public List<string> Barcodes { get; set; }

        /// <summary>
        /// barcodesFromFile supplies extra barcodes that are appended after the product number.
        /// </summary>
        public MenuProductFull(Guid productId, List<string> barcodesFromFile = null)
        {
            // productId must resolve to a product, because every step below uses the result
            // without a null check.
            IProduct product = PluginContext.Operations.GetProductById(productId);
            // Copy runs first because the later steps read fields it fills. Id in particular is
            // assigned nowhere else in this constructor, yet the AllowedForSale check depends on
            // it.
            PropertyCopier<IProduct, MenuProductFull>.Copy(product, this);

            // A missing tax rate becomes -1 so the JSON always carries a number: null gives -1,
            // while 20 stays 20.
            TaxPercent = TaxPercent != null ? TaxPercent.Value : -1;

            List<Guid> disabledSizeIds = new List<Guid>();
            // These are the ids of sizes that the front reports as disabled for this product,
            // passed on so the scale can leave them out.
            disabledSizeIds = PluginContext.Operations.TryGetDisabledSizesByProduct(product).Select(p => p.Id).ToList();

            // The product's own scale takes precedence. The template's scale is used only when the
            // product has none, and with neither, Scale is not assigned here.
            if (product.Scale != null)
            {
                Scale = new MenuProductScaleFull(product, product.Scale, disabledSizeIds);
            }
            else if (product.Template != null && product.Template.Scale != null)
            {
                Scale = new MenuProductScaleFull(product, product.Template.Scale, disabledSizeIds);
            }

            // The product number is always the first barcode: Number A1 with file barcodes [B2,
            // B3] gives [A1, B2, B3], and a null or empty file list leaves just [A1].
            Barcodes = new List<string> { product.Number };

            if (barcodesFromFile != null && barcodesFromFile.Count > 0)
                Barcodes.AddRange(barcodesFromFile);

            // A product is offered for sale unless its id appears in SSTMenu.DisabledIds.
            AllowedForSale = !SSTMenu.DisabledIds.Contains(this.Id);
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is MenuProductFull))
                {
                    return false;
                }
                MenuProductFull product = obj as MenuProductFull;

                // The checks run in stages and stop at the first stage with a difference. The
                // order affects only how early false is returned, not the result.
                if ( !(Id == product.Id && Name == product.Name && FullName == product.FullName && Description == product.Description) )
                {
                    return false;
                }

                if ( !(ForeignName == product.ForeignName && DescriptionForeign == product.DescriptionForeign && FoodValueFat == product.FoodValueFat && FoodValueProtein == product.FoodValueProtein) )
                {
                    return false;
                }

                if ( !(FoodValueCarbohydrate == product.FoodValueCarbohydrate && FoodValueCaloricity == product.FoodValueCaloricity && Price == product.Price && Type == product.Type) )
                {
                    return false;
                }

                // Category is compared by reference, Scale by its JSON form, and Barcodes is not
                // compared at all, so a barcode-only change never shows as a difference.
                if ( !(Category == product.Category && MenuIndex == product.MenuIndex && Number == product.Number
                                                && JsonConvert.SerializeObject(Scale) == JsonConvert.SerializeObject(product.Scale)
                                                && TaxPercent == product.TaxPercent && MeasuringUnitName == product.MeasuringUnitName) )
                {
                    return false;
                }

                if ( !(AllowedForSale == product.AllowedForSale && HasMenuImage == product.HasMenuImage) )
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception here, including one from serializing Scale, is reported as not
                // equal.
                return false;
            }
        }
    }
}
