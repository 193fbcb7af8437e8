using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;

namespace LormeDor.Front.Plugins.JsonRPC.DTO.Menu
{
    /// <summary>
    /// A dish of the kiosk menu with the modifiers the guest can add. Building it records the modifiers' products in
    /// Services.SSTMenu.TargetModifiersIds, so their full descriptions are sent with the menu.
    /// </summary>
    class MenuDish
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("template")]
        public Guid? Template { get; set; }
        [JsonProperty("simpleModifiers")]
        public List<MenuSimpleModifier> SimpleModifiers { get; set; }
        [JsonProperty("groupModifiers")]
        public List<MenuGroupModifier> GroupModifiers { get; set; }

        public MenuDish(Guid productId)
        {
            var product = PluginContext.Operations.GetProductById(productId);
            var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;
            Id = product.Id;
            Template = product.Template?.Id;
            SimpleModifiers = product.GetSimpleModifiers(priceCategory).Select(m => new MenuSimpleModifier(m)).ToList();
            GroupModifiers = product.GetGroupModifiers(priceCategory).Select(m => new MenuGroupModifier(m)).ToList();
            Services.SSTMenu.TargetModifiersIds.AddRange(SimpleModifiers.Select(m => m.ProductId));
        }
    }
}
