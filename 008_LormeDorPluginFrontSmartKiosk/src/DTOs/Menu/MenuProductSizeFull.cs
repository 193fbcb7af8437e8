/*
 * Describes one size of a product for the kiosk: its id, display name, menu position, current
 * price and whether the kiosk should hide it.
 */
using LormeDor.Front.Plugin.SmartKiosk;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    internal class MenuProductSizeFull
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("menuIndex")]
        public int MenuIndex { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("hideInProduct")]
        public bool HideInProduct { get; set; }

        public MenuProductSizeFull(IProduct product, IProductSize size)
        {
            Id = size.Id;
            // The KitchenSizeNaming setting switches the displayed name to the size's kitchen
            // name.
            Name = Properties.Settings.Default.KitchenSizeNaming ? size.KitchenName : size.Name;
            MenuIndex = size.MenuIndex;

            // Sizes listed in SmartKioskPlugin.ProhibitedSizes stay in the list but are flagged as
            // hidden.
            if (SmartKioskPlugin.ProhibitedSizes.Contains(size.Id))
            {
                HideInProduct = true;
            }

            // The price is taken for the current time; if the lookup throws, the error is logged
            // and Price stays 0, so the constructor still completes.
            try
            {
                Price = PluginContext.Operations.GetPrice(product, size, null, DateTime.Now);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while getting price for product size", ex);
            }
        }

        /// <summary>
        /// HideInProduct is not compared; any exception yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is MenuProductSizeFull other))
                {
                    return false;
                }

                return Id == other.Id && MenuIndex == other.MenuIndex && Price == other.Price && Name == other.Name;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
