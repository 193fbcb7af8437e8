/*
 * Describes one size of a product for JSON output. The display name is chosen by a setting, and
 * the price is the one the front API reports for that product and size at the current time.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    
    class MenuProductSizeFull
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }
        [JsonProperty("price")]
        public decimal Price { get; set; }

        public MenuProductSizeFull(IProduct product, IProductSize size)
        {
            Id = size.Id;
            // When the KitchenSizeNaming setting is on, the kitchen name is shown instead of the
            // regular size name.
            Name = Properties.Settings.Default.KitchenSizeNaming ? size.KitchenName : size.Name;
            MenuIndex = size.MenuIndex;
            try
            {
                // If the price lookup throws, the error is logged and Price keeps its default of
                // 0, so one failing size does not stop the scale from being built.
                Price = PluginContext.Operations.GetPrice(product, size, null, System.DateTime.Now);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while getting price for product size", ex);
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;
                if (!(obj is MenuProductSizeFull))
                    return false;

                MenuProductSizeFull size = obj as MenuProductSizeFull;

                return Id == size.Id && MenuIndex == size.MenuIndex && Price == size.Price && Name == size.Name;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
