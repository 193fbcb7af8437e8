/*
 * Builds the kiosk JSON form of one product by looking it up through PluginContext.Operations and
 * copying its values, then adjusting fields from plugin settings and shared menu state. The
 * constructor picks a scale and fills in barcodes, stop-list availability, menu index, foreign
 * texts, measuring unit and the minors flag. Equals lets callers detect changed products field by
 * field.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using PluginSettings = LormeDor.Plugin.Front.SmartKiosk.Properties.Settings;
using LormeDor.Front.Plugin.SmartKiosk;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    internal class MenuProductFull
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
        public int MenuIndex { get; set; } = int.MaxValue;

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("scale")]
        public MenuProductScaleFull Scale { get; set; }

        [JsonProperty("taxPercent")]
        public decimal? TaxPercent { get; set; }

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


        [JsonProperty("prohibitedToMinors")]
        public bool ProhibitedToMinors { get; set; }


        static readonly Encoding win1251 = Encoding.GetEncoding("Windows-1251");
        static readonly Encoding utf8 = Encoding.GetEncoding("UTF-8");

        /// <summary>
        /// Tag words from the AdultProductTags setting, passed through an encoding conversion and
        /// split on single spaces with empty pieces dropped, so "a  b" yields two tags; computed
        /// once when the type is first used.
        /// </summary>
        static readonly List<string> _adultProductTags =
            win1251
                .GetString(Encoding.Convert(utf8, win1251, win1251.GetBytes(PluginSettings.Default.AdultProductTags)))
                .Split(' ')
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();

        public MenuProductFull(Guid productId, int? index, List<string>? productsFromFile = null)
        {
            var product = PluginContext.Operations.GetProductById(productId);

            // Copies values from the product into this object through PropertyCopier; the lines
            // after it override or adjust several of them.
            PropertyCopier<IProduct, MenuProductFull>.Copy(product, this);
            // A missing tax percent is sent as -1 rather than null.
            TaxPercent = TaxPercent.HasValue ? TaxPercent.Value : -1;

            var productSizes = new List<Guid>();
            // Ids of sizes disabled for this product, which the scale leaves out of its size list.
            productSizes = PluginContext.Operations.TryGetDisabledSizesByProduct(product).Select(p => p.Id).ToList();
            // The template's scale takes precedence over the product's own; with neither, Scale
            // stays null.
            if (product.Template != null && product.Template.Scale != null)
            {
                this.Scale = new MenuProductScaleFull(product, product.Template.Scale, productSizes);
            }
            else if (product.Scale != null)
            {
                this.Scale = new MenuProductScaleFull(product, product.Scale, productSizes);
            }
            // The product number is always the first barcode; extra codes from the file follow in
            // their given order.
            Barcodes = new List<string> { product.Number };
            if (productsFromFile != null && productsFromFile.Count > 0)
                Barcodes.AddRange(productsFromFile);

            // With stop lists applied, the product is unavailable when its Id is in
            // SSTMenu.DisabledIds; otherwise it is always allowed.
            AllowedForSale = PluginSettings.Default.ApplyStoplists ? !SSTMenu.DisabledIds.Contains(Id) : true;
            // Without an index the position is int.MaxValue, the same as the property default.
            MenuIndex = index.HasValue ? index.Value : int.MaxValue;
            ForeignName = product.ForeignName;
            DescriptionForeign = product.DescriptionForeign;

            var listOfMeasurements = PluginSettings.Default.IncludedToSendMeasuringUnitNames;
            // The unit name is kept only when the setting is non-empty, contains the name as a
            // substring and, if it has commas, also lists it as one trimmed entry; e.g. the
            // setting "kg, l" keeps "l" but clears "g".
            if (string.IsNullOrEmpty(listOfMeasurements) ||
                listOfMeasurements.Contains(',') && listOfMeasurements.Split(new[] { ',' }).ToList().Any(x => x.Trim() == MeasuringUnitName) == false
                || listOfMeasurements.Contains(MeasuringUnitName) == false)
            {
                MeasuringUnitName = string.Empty;
            }

            // True when at least one tag occurs as a substring of the product's description or
            // foreign description; an empty tag list gives false.
            ProhibitedToMinors = _adultProductTags.Count != 0 && _adultProductTags.Any(t => product.Description != null && product.Description.Contains(t)
                    || product.DescriptionForeign != null && product.DescriptionForeign.Contains(t));
        }

        /// <summary>
        /// Any exception during comparison yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is MenuProductFull other))
                {
                    return false;
                }

                // Category compares by reference and Scale by its JSON form; Barcodes and
                // ProhibitedToMinors are ignored.
                return Id == other.Id && Name == other.Name && FullName == other.FullName && Description == other.Description
                    && ForeignName == other.ForeignName && DescriptionForeign == other.DescriptionForeign
                    && FoodValueFat == other.FoodValueFat && FoodValueProtein == other.FoodValueProtein && FoodValueCarbohydrate == other.FoodValueCarbohydrate
                    && FoodValueCaloricity == other.FoodValueCaloricity && Price == other.Price && Type == other.Type && Category == other.Category
                    && MenuIndex == other.MenuIndex && Number == other.Number && JsonConvert.SerializeObject(Scale) == JsonConvert.SerializeObject(other.Scale) && TaxPercent == other.TaxPercent && MeasuringUnitName == other.MeasuringUnitName
                    && AllowedForSale == other.AllowedForSale && HasMenuImage == other.HasMenuImage;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
