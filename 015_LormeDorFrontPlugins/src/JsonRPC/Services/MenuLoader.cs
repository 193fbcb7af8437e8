/*
 * Builds the menu that is served to RPC clients, keeps it in the shared static CachedMenu, and
 * rebuilds it after changes have stopped arriving for a while. FillMenu does the first load and
 * creates a 15-second repeating timer without starting it. PlanReload stamps lastModification and
 * starts that timer. Each tick, ReloadIf rebuilds only once more than 60 seconds have passed since
 * the last stamp. When the new menu differs, it sends a "MenuChanged" notification. PlanReload
 * needs FillMenu to have run first, because reloadTimer is null until then.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.DTO.Menu;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.RPC.JSON;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.JsonRPC.Services
{
    static class MenuLoader
    {
        public static SSTMenu CachedMenu;
        private static DateTime lastModification = DateTime.Now;
        private static System.Timers.Timer reloadTimer;

        /// <summary>
        /// Because AutoReset is true, once Enabled the timer keeps firing every 15 s until ReloadIf
        /// switches it off.
        /// </summary>
        public static void FillMenu()
        {
            CachedMenu = Load();
            reloadTimer = new System.Timers.Timer(15000);
            reloadTimer.Elapsed += ReloadIf;
            reloadTimer.AutoReset = true;
        }

        private static SettingsMenu LoadSettings()
        {
            // When no settings exist, or the "SSTMenu" entry is absent, an empty SettingsMenu is
            // returned rather than null, so FillItems always gets an object.
            var settings = PluginContext.Integration.GetPluginSettings(JSONRPCPlugin.AssemblyId);

            if (settings == null)
            {
                PluginContext.Log.Warn("No Menu found in Plugin Settings, make sure Menu is saved");
                return new SettingsMenu();
            }

            var menuSetting = settings.GetSettings().FirstOrDefault(s => s.Key == "SSTMenu");
            if (menuSetting != null)
            {
                // The entry's text is the menu serialized as JSON, read through the TextBox
                // setting type.
                var setting = JsonConvert.DeserializeObject<SettingsMenu>(((TextBox)menuSetting).Value);
                var revision = setting.LastRevision != null ? setting.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";
                PluginContext.Log.Info("Menu Latest Revision - " + revision);
                return setting;
            }
            else
            {
                PluginContext.Log.Warn("No Menu found in Plugin Settings, make sure Menu is saved");
                return new SettingsMenu();
            }
        }

        private static SSTHierarchy FillItems(SettingsMenu menu)
        {
            var hierarchy = new SSTHierarchy();
            // Products are selected by their Number, not their Id, against the numbers saved in
            // the settings menu.
            var menuItems = PluginContext.Operations.GetActiveProducts()
                .Where(p => menu.Products.Contains(p.Number));

            //При наличии в конфиге Api-ключа для TRN подгружаем с него дополнительные данные для отсоединения групп
            TRNNomenclatureInfo trnInfo = null;
            if (!string.IsNullOrEmpty(Settings.Default.TRNApiKey))
            {
                TRNClient trnClient = new TRNClient(Settings.Default.TRNApiKey);
                trnInfo = trnClient.RequestNomenclatureInfo();
                DebugHelper.DumpToFile("trnNomenclature", trnInfo);
            }

            foreach (var i in menuItems)
            {
                IProductGroup productParent = PluginContext.Operations.TryGetParentByProduct(i);
                var item = new HierarchyMenuItem()
                {
                    Id = i.Id,
                    PID = productParent?.Id,
                    Name = i.Name
                };
                hierarchy.Items.Add(item);
            }

            // Group ids that no longer resolve are skipped silently.
            foreach (var groupId in menu.ProductGroups)
            {
                var group = PluginContext.Operations.TryGetProductGroupById(groupId);
                if (group != null)
                {
                    IProductGroup parent = PluginContext.Operations.TryGetParentByProductGroup(group);
                    // SecondName comes from the first TRN group with the same Name and non-empty
                    // AdditionalInfo; it falls back to an empty string without a TRN key or match.
                    var additionalInfo = trnInfo?.Groups.Where(w => w.Name == group.Name && !string.IsNullOrEmpty(w.AdditionalInfo))
                        .Select(s => s.AdditionalInfo).FirstOrDefault() ?? string.Empty;

                    var item = new HierarchyMenuItem()
                    {
                        Id = group.Id,
                        PID = parent?.Id,
                        Name = group.Name,
                        IsProduct = false,
                        SecondName = additionalInfo ?? ""
                    };
                    hierarchy.Items.Add(item);
                }
            }
            return hierarchy;
        }

        private static SSTMenu Load()
        {
            var hierarchy = FillItems(LoadSettings());
            var SSTmenu = new SSTMenu(hierarchy);
            DebugHelper.DumpToFile("currentMenu", SSTmenu);
            return SSTmenu;
        }

        /// <summary>
        /// Each call pushes the rebuild back. With calls at t=0 s and t=40 s, nothing reloads until
        /// a tick falls more than 60 s after t=40 s.
        /// </summary>
        public static void PlanReload()
        {
            MenuLoader.lastModification = DateTime.Now;
            if (!MenuLoader.reloadTimer.Enabled)
            {
                MenuLoader.reloadTimer.Enabled = true;
            }
        }

        private static void ReloadIf(object source, System.Timers.ElapsedEventArgs e)
        {
            // Ticks within 60 s of the last PlanReload do nothing, so a burst of changes produces
            // one rebuild.
            if ((DateTime.Now - lastModification).TotalSeconds > 60)
            {
                // The stamp is snapshotted so the code can tell whether PlanReload ran again while
                // Load was rebuilding.
                DateTime plannedModification = lastModification;
                SSTMenu oldMenu = CachedMenu;
                CachedMenu = Load();
                if (!oldMenu.Equals(CachedMenu) && oldMenu != null)
                {
                    // Blocks the timer thread until the notification task completes.
                    Task.Run(async () => await RPCServer.Notify("MenuChanged")).Wait();

                    // The timer stays on if a newer PlanReload arrived during the rebuild, so that
                    // change gets its own reload. It also stays on when the menus compare equal.
                    if (MenuLoader.lastModification == plannedModification)
                    {
                        reloadTimer.Enabled = false;
                    }
                }
            }
        }
    }
}
