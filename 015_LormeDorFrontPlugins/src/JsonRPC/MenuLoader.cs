/*
 * Turns the menu selection stored in this plugin's settings into a flat list of product and group
 * items and wraps it in an SSTMenu. Products are picked from the active assortment by their Number
 * and groups by id, and each item records its parent's id. Any failure yields a menu over an empty
 * hierarchy.
 */
namespace LormeDor.Front.Plugins.JsonRPC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LormeDor.Front.Plugins.JsonRPC.DTO;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Settings;

    internal class MenuLoader
    {
        private static readonly string fileName = "menu.json";

        public static SSTMenu LoadFromPluginSetting()
        {
            var hierarchy = new SSTHierarchy();

            try
            {
                // Only the setting with key SSTMenu is read. Without it the hierarchy stays as
                // constructed and a warning is logged.
                var setting = PluginContext.Integration.GetPluginSettings(new Guid("50691b54-08fc-47e3-a490-55490599234c")).GetSettings()
                                    .FirstOrDefault(s => s.Key == "SSTMenu");

                if (setting != null)
                {
                    // The setting is expected to hold JSON text. If it is not a TextBox, the
                    // as-cast yields null, the access throws, and the catch below returns an empty
                    // hierarchy.
                    var menu = JsonConvert.DeserializeObject<SettingsMenu>((setting as TextBox).Value);

                    var items  = new List<MenuItem>();

                    // A product is included only if it is active and its Number appears in the
                    // settings' product list. Its PID is null when the front finds no parent.
                    foreach (var p in PluginContext.Operations.GetActiveProducts().Where(p => menu.Products.Contains(p.Number)))
                    {
                        var pt = PluginContext.Operations.TryGetParentByProduct(p);
                        var mi = new MenuItem 
                        {
                            Id = p.Id,
                            PID = pt?.Id,
                            Name = p.Name,
                            Code = p.Number,
                        };

                        items.Add(mi);
                    }

                    foreach (var groupId in menu.ProductGroups)
                    {
                        try
                        {
                            var group = PluginContext.Operations.TryGetProductGroupById(groupId);

                            if (group != null)
                            { 
                                var parent = PluginContext.Operations.TryGetParentByProductGroup(group);
                                var mi = new MenuItem
                                {
                                    Id = group.Id,
                                    PID = parent?.Id,
                                    Name = group.Name,
                                    IsProduct = false,
                                };

                                items.Add(mi);
                            }
                        }
                        catch (InvalidCastException)
                        {
                            // maybe it a parent group with corrent id, which is cannot be converted to IProductGroup
                            // just skip it
                        }
                    }

                    hierarchy.Items = items;
                }
                else
                    PluginContext.Log.Warn("No Menu found in Plugin Settings, make sure Menu is saved");
            }
            catch (Exception ex)
            {
                // Replaces the hierarchy so callers still get a menu even when reading the
                // settings failed.
                hierarchy = new SSTHierarchy();
                PluginContext.Log.Error("Task exception: ", ex);
            }

            return new SSTMenu(hierarchy);
        }
    }
}
