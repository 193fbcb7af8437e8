/*
 * Builds the kiosk menu and keeps it cached, reloading it after changes settle. FillMenu loads the
 * first menu and creates the reload timer. PlanReload records a change and starts that timer.
 * ReloadIf then rebuilds through Load once changes have stopped for a while. Load takes the menu
 * layout either from a local file or from the plugin storage server; the server is addressed by
 * the company id stored in the plugin settings. FillItems then trims that layout to the products
 * the front currently shows and turns it into a flat parent/child list. It may also add group
 * descriptions fetched with TRNClient.
 */
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Settings;
using SST.Data.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Extensions;
using LormeDor.Front.Plugin.SmartKiosk;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    static class MenuLoader
    {
        /// <summary>
        /// Time of the most recent PlanReload call; ReloadIf waits until 60 seconds have passed
        /// since it.
        /// </summary>
        private static DateTime lastModification = DateTime.Now;
        public static SSTMenu CachedMenu;
        /// <summary>
        /// Created by FillMenu and left disabled until PlanReload enables it, so PlanReload needs
        /// FillMenu to have run first.
        /// </summary>
        private static Timer reloadTimer;
        /// <summary>
        /// Set by FillItems when building failed, so ReloadIf keeps the previous menu instead of
        /// replacing it with an empty one.
        /// </summary>
        private static bool lastFillFailed;
        public static TRNNomenclatureInfo TRNNomenclature = new TRNNomenclatureInfo();

        public static void FillMenu()
        {
            CachedMenu = Load();
            reloadTimer = new Timer(15000);
            reloadTimer.Elapsed += ReloadIf;
            reloadTimer.AutoReset = true;
        }

        private static SettingsMenu LoadSettings()
        {
            var reg = LoadSettingsFromPlugin();

            string url = Properties.Settings.Default.PluginStorageUrl + "?org=" + reg.CompanyId + "&data_type=SKMenu";
            string method = "GET";
            try
            {
                // Only WebException is caught below, so other failures, such as malformed JSON,
                // reach the caller.
                var response = (HttpWebResponse)ApiRequest(new Uri(url), method).GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var data = (new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd());
                    // The response wraps the menu as a JSON string in RawData, so the text is
                    // deserialized twice.
                    var settingsMenu = JsonConvert.DeserializeObject<SettingsResponse>(data).RawData;
                    var res = JsonConvert.DeserializeObject<SettingsMenu>(settingsMenu);
                    var revision = res.LastRevision.HasValue ? res.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";

                    PluginContext.Log.Info("Menu Latest Revision - "+ revision);

                    return res;
                }
                else
                {
                    PluginContext.Log.Warn("No Menu found in Plugin Settings, make sure Menu is saved");
                }

            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    var data = (new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd());

                    PluginContext.Log.Warn(ex.Message + "\n" + data);
                }

            }
            // A non-OK status or a WebException both end here with an empty layout.
            return new SettingsMenu();
        }

        private static global::SST.Data.Menu.SKRegistration LoadSettingsFromPlugin()
        {
            var settings = PluginContext.Integration.GetPluginSettings(global::LormeDor.Front.Plugin.SmartKiosk.SmartKioskPlugin.AssemblyId);

            if (settings == null)
            {
                PluginContext.Log.Warn("No Registration found in Plugin Settings, make new Registration");

                return new global::SST.Data.Menu.SKRegistration();
            }

            // The registration is stored as JSON in a text box setting keyed "SKRegistration".
            var reg = settings.GetSettings().FirstOrDefault(s => s.Key == "SKRegistration");

            if (reg != null)
            {

                return JsonConvert.DeserializeObject<global::SST.Data.Menu.SKRegistration>((reg as TextBox).Value);
            }
            else
            {
                PluginContext.Log.Warn("No Registration found in Plugin Settings, make new Registration");

                return new global::SST.Data.Menu.SKRegistration();
            }
        }

        public static SSTHierarchy FillItems(SettingsMenu guidList)
        {
            lastFillFailed = false;
            try
            {
                var hierarchy = new SSTHierarchy();

                var avalibleProducts = PluginContext.Operations.GetVisibleProducts();
                // A separate list, so groups can be removed from it while the loops below still
                // walk guidList.KioskHierarchy.
                var productInMenu = new List<KioskHierarchy>(guidList.KioskHierarchy);

                foreach (var productGroup in guidList.KioskHierarchy.ToArray())
                {
                    foreach (var productGuid in productGroup.Products.ToArray())
                    {
                        if (!avalibleProducts.Any(a => a == productGuid))
                        {
                            // Products are removed from the group found by GroupId; the inner loop
                            // walks a snapshot array, so this removal does not disturb the
                            // iteration.
                            productInMenu.Where(g => g.GroupId == productGroup.GroupId).FirstOrDefault().Products.Remove(productGuid);
                        }
                    }
                }

                // Child groups are pruned before root groups, so a root left with neither products
                // nor children is dropped too. Example: if child B loses its only product, B is
                // removed here, and its parent A, with no products, is then removed below.
                foreach (var kioskHierarchy in guidList.KioskHierarchy.ToArray().Where(g => g.ParrentGroupId.HasValue))
                {
                    if (kioskHierarchy.Products.Count == 0 && !productInMenu.Any(pl => pl.ParrentGroupId == kioskHierarchy.GroupId))
                    {
                        productInMenu.Remove(kioskHierarchy);
                    }
                }

                foreach
                    (var kioskHierarchy in guidList.KioskHierarchy.ToArray().Where(g => !g.ParrentGroupId.HasValue))
                {
                    if (kioskHierarchy.Products.Count == 0 && !productInMenu.Any(pl => pl.ParrentGroupId == kioskHierarchy.GroupId))
                    {
                        productInMenu.Remove(kioskHierarchy);
                    }
                }
                if (!String.IsNullOrEmpty(Properties.Settings.Default.TRNApiKey))
                {
                    var trnClient = new TRNClient(Properties.Settings.Default.TRNApiKey);

                    TRNNomenclature = trnClient.RequestNomenclatureInfo();
                    DebugHelper.DumpToFile("trnNomenclature", TRNNomenclature);


                }


                foreach (var group in productInMenu)
                {
                    var iikoGroup = PluginContext.Operations.GetProductGroupById(group.GroupId);
                    if (iikoGroup != null)
                    {
                        // Uses the first nomenclature group with the same name and a non-empty
                        // SeoDescription, with newlines stripped, and falls back to an empty
                        // string.
                        string seoDescription = TRNNomenclature != null
                        && TRNNomenclature.Groups != null
                        && TRNNomenclature.Groups.Any(ng => ng.Name == iikoGroup.Name)
                        && TRNNomenclature.Groups.Where(ng => ng.Name == iikoGroup.Name && !String.IsNullOrEmpty(ng.SeoDescription)).Any()
                        ? TRNNomenclature.Groups.Where(ng => ng.Name == iikoGroup.Name && !String.IsNullOrEmpty(ng.SeoDescription)).Select(s => s.SeoDescription).FirstOrDefault().Replace("\n","")
                        : String.Empty;

                        hierarchy.Items.Add(new HierarchyMenuItem()
                        {
                            Id = group.GroupId,
                            Name = iikoGroup.Name,
                            IsProduct = false,
                            PID = group.ParrentGroupId,
                            Order = hierarchy.Items.Count,
                            SecondName = seoDescription ?? ""
                        });

                        int order = 0;
                        foreach (var productGuid in group.Products)
                        {
                            var neededIikoProduct = PluginContext.Operations.GetProductById(productGuid);
                            if (neededIikoProduct != null)
                            {
                                hierarchy.Items.Add(new HierarchyMenuItem()
                                {
                                    Id = productGuid,
                                    Name = neededIikoProduct.Name,
                                    IsProduct = true,
                                    PID = group.GroupId,
                                    Code = neededIikoProduct.Number,
                                    Order = order++,
                                    SecondName = neededIikoProduct.ForeignName
                                });
                            }
                        }
                    }
                }
                // A layout without a revision yields default(DateTime).
                hierarchy.LastRevision = guidList.LastRevision.HasValue ? guidList.LastRevision.Value.ToLocalTime() : default(DateTime);

                return hierarchy;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("An error has occurred while trying to load menu", e);
                lastFillFailed = true;
                // Any failure yields an empty hierarchy, with the failure flagged for ReloadIf.
                return new SSTHierarchy();
            }

        }

        private static SSTMenu Load()
        {
            SettingsMenu menuConfiguration;

            PluginContext.Log.Info(string.Format("menuSchema - {0}", DebugHelper.ExistsFile("menuSchema")));
            // A local "menuSchema" file, when present, takes precedence over the server settings.
            if (DebugHelper.ExistsFile("menuSchema"))
            {
                PluginContext.Log.Info("!!!Loading currentMenu from file!!!");
                menuConfiguration = DebugHelper.LoadFromFile<SettingsMenu>("menuSchema");
                PluginContext.Log.Info("!!!Loading complete!!!");
            }
            else
            {
                PluginContext.Log.Info("!!!Loading currentMenu from iikoSettings!!!");
                menuConfiguration = LoadSettings();
                PluginContext.Log.Info("!!!Loading complete!!!");
            }

            // When no package group is configured, the names and ids of the menu's groups are
            // logged, so one of them can be chosen.
            if (Properties.Settings.Default.PackageGroupId.Equals(Guid.Empty))
            {
                foreach (var group in
                    PluginContext.Operations.GetProductGroups().Where(
                        g => menuConfiguration.KioskHierarchy.Select(s => s.GroupId).Contains(g.Id)))
                {
                    PluginContext.Log.Info(string.Format("Product group name: {0} - id: {1}", group.Name,
                        group.Id));
                }
            }

            var menu = new SSTMenu(FillItems(menuConfiguration));
            DebugHelper.DumpToFile("currentMenu", menu);


            return menu;
        }


        private static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {

            HttpWebRequest createReq = (HttpWebRequest)WebRequest.Create(uriWithQuerry);
            createReq.Method = method;
            createReq.ContentType = "application/json";
            var body = JsonConvert.SerializeObject(parameters);
            // With no parameters the serialized text is "null", so no request body is written,
            // which is the case for the GET used here.
            if (!body.Contains("null"))
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                using (var stream = createReq.GetRequestStream())
                {
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }
            return createReq;
        }


        /// <summary>
        /// Can be called repeatedly; each call pushes the reload back by resetting
        /// lastModification.
        /// </summary>
        public static void PlanReload()
        {
            lastModification = DateTime.Now;

            if (!reloadTimer.Enabled)
                reloadTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every 15 seconds while enabled. Example: after PlanReload at t=0, the ticks at 15,
        /// 30 and 45 do nothing and the reload happens on a tick after 60 seconds, such as t=75.
        /// </summary>
        private static void ReloadIf(Object source, ElapsedEventArgs e)
        {
            if ((DateTime.Now - lastModification).TotalSeconds > 60)
            {
                var oldMenu = CachedMenu;
                var planned = lastModification;
                var newMenu = Load();
                // CachedMenu is left unchanged and the timer stays enabled, so a later tick
                // retries.
                if (lastFillFailed)
                    return;
                CachedMenu = newMenu;
                if (oldMenu != null && !oldMenu.Equals(CachedMenu))
                {
                    RPCServer.Notify("MenuChanged", null);
                    // The timer stops after a changed menu has been published. It is re-enabled
                    // when PlanReload ran during the load, because that newer change is not yet
                    // covered. When the menu comes out unchanged, the timer stays enabled and each
                    // later tick reloads again.
                    reloadTimer.Enabled = false;
                    if (lastModification != planned)
                        reloadTimer.Enabled = true;
                }
            }
        }
    }
}
