/*
 * Edits the SST menu (a flat list of product groups and products with parent links) and stores it
 * as JSON inside this plugin's `PluginSettings` record under the key "SSTMenu". `LoadData` calls
 * `LoadMenu`, which calls `LoadSettings` to rebuild the hierarchy and fill `Model.TreeItems`. Add
 * and delete operations edit `TreeItems` and set `Model.IsChanged`. `SaveData` converts the tree
 * rows back to menu items, and `SaveSettings` serialises them and pushes the record to the front
 * update service. `LoadData` must run before `SaveData`, because `externalHierarchy` is only
 * assigned there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using Newtonsoft.Json;
using Resto.BackApi.Core.Plugin;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Common;
using Resto.Framework.Data;
using Resto.Framework.UI.Common;
using Resto.UI.Common;
using Resto.UI.Common.Helpers;
using LormeDor.SST.Data.DTO;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.SST.Plugins.Back
{
    internal class SSTMenuController : IExternalHierarchyEditorController
    {
        private readonly IWin32Window form;
        private SSTHierarchy externalHierarchy;

        /// <summary>
        /// Reads and writes the stored `SettingsMenu` payload; `RawHierarchy` uses Newtonsoft only
        /// to produce an indented view of the current hierarchy.
        /// </summary>
        private static readonly System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
        public string RawHierarchy => JsonConvert.SerializeObject(externalHierarchy, Formatting.Indented);

        public SSTMenuController(IWin32Window form)
        {
            this.form = form;
            Model = new ExternalHierarchyEditorModel();
        }

        public ExternalHierarchyEditorModel Model { get; }

        /// <summary>
        /// Groups are added before products, and a group links to its parent only if that parent is
        /// already in the list. For example, if a child group precedes its parent in the selection,
        /// it stays unlinked. Ids already present are skipped. The method always returns true.
        /// </summary>
        public bool AddSelectedProductsAndGroups(List<ProductTreeEntity> allSelectedItems)
        {
            // List events are suspended during the bulk insert and replaced by one
            // `ResetBindings`, so bound views refresh once rather than once per item.
            Model.TreeItems.RaiseListChangedEvents = false;

            var groups = allSelectedItems.Where(e => e is ProductGroup).ToArray();
            foreach (var g in groups)
            {
                CreateTreeItemAndAddToListByGroup(g as ProductGroup);
            }

            foreach (var product in allSelectedItems.Where(e => e.NotIn(groups)))
            {
                CreateTreeItemAndAddToListByProduct(product as Product);
            }

            Model.TreeItems.RaiseListChangedEvents = true;
            Model.TreeItems.ResetBindings();

            Model.IsChanged = true;
            return true;
        }
        
        /// <summary>
        /// `Items` is rebuilt wholesale from the tree rows. If saving throws, the error is shown
        /// and `IsChanged` stays true; `CanClose` relies on this to detect a failed save.
        /// </summary>
        public void SaveData(bool close)
        {
            externalHierarchy.Items.Clear();
            foreach (var newUItem in Model.TreeItems)
            {
                externalHierarchy.Items.Add(ExternalHierarchyTreeItemToMenuItem(newUItem));
            }

            try
            {
                SaveSettings(externalHierarchy);
                Model.IsChanged = false;
                if (close)
                {
                    Close();
                }
            }
            catch (Exception e)
            {
                GuiUtil.ShowErrorMessage(form, e.Message, "An error has occurred while trying to save settings");
            }
        }

        public void LoadData()
        {
            externalHierarchy = LoadMenu();
            Model.TreeItems.RaiseListChangedEvents = false;
            // Groups are added first, then products, so group rows precede product rows in
            // `TreeItems`.
            if (externalHierarchy.Items.Count > 0)
            {
                foreach (var item in externalHierarchy.Items.Where(i => !i.IsProduct))
                {
                    CreateTreeItemAndAddToListByExternalGroup(item);
                }
            }
            foreach (var item in externalHierarchy.Items.Where(i => i.IsProduct))
            {
                CreateTreeItemAndAddToListByExternalProduct(item);
            }

            Model.TreeItems.RaiseListChangedEvents = true;
            Model.TreeItems.ResetBindings();
            Model.LastRevision = externalHierarchy.LastRevision;
            // The freshly loaded state counts as saved, even though adding the rows went through
            // the list.
            Model.IsChanged = false;
        }

        /// <summary>
        /// Returns an empty `SettingsMenu` when there is no record for `AssemblyId`, no "SSTMenu"
        /// entry, or any exception. An exception is reported to the user first.
        /// </summary>
        public SettingsMenu LoadSettings()
        {
            try
            {
                var record = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>();
                EntityManager.INSTANCE.SaveEntities();
                var restoSettings = record.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId);
                if (restoSettings == null)
                {
                    return new SettingsMenu();
                }
                
                var pluginSettings = PluginSettingsService.Deserialize(restoSettings.RawValue);
                var configurationSettings = pluginSettings.FirstOrDefault(c => c.Key == "SSTMenu");
                if (configurationSettings == null)
                {
                    return new SettingsMenu();
                }

                // The entry is expected to be a `TextBox` holding JSON, as `SaveSettings` writes
                // it; any other setting type throws and falls into the catch.
                var val = ((TextBox) configurationSettings).Value;
                return serializer.Deserialize<SettingsMenu>(val);
            }
            catch (Exception e)
            {
                GuiUtil.ShowErrorMessage(form, e.Message, "An error has occurred while loading settings");
                return new SettingsMenu();
            }
        }

        /// <summary>
        /// Builds a `SettingsMenu` stamped with the current time and replaces the "SSTMenu" entry
        /// in the plugin's settings list, keeping all other entries. It writes the new raw value
        /// into the record and sends it to the front update service.
        /// </summary>
        private void SaveSettings(SSTHierarchy sstMenu)
        {
            var guidList = new SettingsMenu(sstMenu);
            guidList.LastRevision = DateTime.Now.ToLocalTime();

            var data = serializer.Serialize(guidList);
            // The model's revision is updated as soon as the payload is built, before the record
            // is written or pushed.
            Model.LastRevision = guidList.LastRevision;

            var record = EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId)
                         ?? CreateSettingsRecord();
            var pluginSettings = PluginSettingsService.Deserialize(record.RawValue);
            // Removing every "SSTMenu" entry before adding one guarantees the list holds exactly
            // one menu entry after the save.
            pluginSettings.RemoveAll(s => s.Key == "SSTMenu");
            var guidSettings = new TextBox
            {
                LabelText = "SSTMenu",
                Key = "SSTMenu",
                IsReadonly = false,
                Value = data
            };
            pluginSettings.Add(guidSettings);

            var newRawValue = PluginSettingsService.Serialize(pluginSettings);
            record.RawValue = newRawValue;
            // The push is skipped only when the stored revision is newer than this save's
            // timestamp. A missing record, a missing entry or an error in `CheckRevisionDate` all
            // lead to a push.
            if (!CheckRevisionDate(guidList.LastRevision))
            {
                IServiceMethodCall<object> serviceCall = ServiceClientFactory.FrontUpdateService
                    .UpdatePluginSettings(new List<ByValue<PluginSettings>>() {new ByValue<PluginSettings>(record)});
                new AsyncCallHelper<object>().Call(serviceCall);
            }
        }

        /// <summary>
        /// Returns true only when the stored menu's `LastRevision` is later than `lastRevision`. A
        /// null stored revision makes the cast throw, which is swallowed, so the result is false. A
        /// null argument also yields false through the lifted comparison.
        /// </summary>
        private bool CheckRevisionDate(DateTime? lastRevision)
        {
            try
            {
                var record = EntityManager.INSTANCE.GetAll<PluginSettings>();
                EntityManager.INSTANCE.SaveEntities();
                var restoSettings = record.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId);

                if (restoSettings != null)
                {
                    var pluginSettings = PluginSettingsService.Deserialize(restoSettings.RawValue);
                    var configurationSettings = pluginSettings.FirstOrDefault(c => c.Key == "SSTMenu");

                    if (configurationSettings != null)
                    {
                        var val = ((TextBox) configurationSettings).Value;
                        var settings = serializer.Deserialize<SettingsMenu>(val);
                        var data = (DateTime) settings.LastRevision;
                        return data > lastRevision;
                    }
                }
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Creates a record with a new Id, keyed by `AssemblyId` and holding an empty serialised
        /// settings list, and sends it asynchronously to the front update service.
        /// </summary>
        public PluginSettings CreateSettingsRecord()
        {
            var emptyRecord = PluginSettingsService.Serialize(new List<Setting>());
            var newSettings = new PluginSettings(Guid.NewGuid(), ConfigurationPlugin.AssemblyId, "SSTMenu",
                emptyRecord);
            IServiceMethodCall<object> serviceCall = ServiceClientFactory.FrontUpdateService
                .UpdatePluginSettings(new List<ByValue<PluginSettings>>() {new ByValue<PluginSettings>(newSettings)});
            new AsyncCallHelper<object>().Call(serviceCall);

            // The record is read back by AssemblyId after the push; the new record is kept if it is
            // not yet present.
            newSettings = EntityManager.INSTANCE.GetAll<PluginSettings>()
                .FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId) ?? newSettings;
            
            return newSettings;
        }

        /// <summary>
        /// Products are matched by `Num` against `settings.Products`, and groups are looked up by
        /// Id from `settings.ProductGroups`; groups that no longer exist are skipped. Parent links
        /// in the result come from each entity's own `ParentId` through `ToMenuItem`. On failure,
        /// an empty hierarchy is returned after showing the error.
        /// </summary>
        public SSTHierarchy LoadMenu()
        {
            try
            {
                var settings = LoadSettings();
                var guidEntities = new List<ProductTreeEntity>();

                foreach (var product in EntityManager.INSTANCE.GetAll<Product>().Where(p =>
                    p.Num != null && settings.Products.Contains(p.Num)))
                {
                    guidEntities.Add(product);
                }

                foreach (var group in settings.ProductGroups)
                {
                    var menuGroup = EntityManager.INSTANCE.Get<ProductGroup>(group);
                    if (menuGroup != null)
                    {
                        guidEntities.Add(menuGroup);
                    }
                }

                var sstHierarchy = new SSTHierarchy();
                sstHierarchy.AddTreeEntities(guidEntities);
                // A stored revision is converted to local time; a missing one becomes
                // `default(DateTime)`.
                sstHierarchy.LastRevision = settings.LastRevision?.ToLocalTime() ?? default(DateTime);
                return sstHierarchy;
            }
            catch (Exception e)
            {
                GuiUtil.ShowErrorMessage(form, e.Message, "An error has occurred while trying to load menu");
                return new SSTHierarchy();
            }
        }

        public void DeleteSelectedItems(IList<ExternalHierarchyTreeItem> selectedNodes)
        {
            // A null or empty selection returns before any confirmation is shown.
            if (selectedNodes == null || selectedNodes.Count <= 0)
            {
                return;
            }

            if (GuiUtil.ShowYesNoMessageBox(form, Properties.Resources.ExternalHierarchyDeleteItem) ==
                DialogResult.Yes)
            {
                DeleteSelectedItemsWithNoRequest(selectedNodes);
            }
        }

        public void Close()
        {
            TabManager.INSTANCE.DeleteCurrentTab();
        }

        /// <summary>
        /// If nothing changed, closing is allowed. On Yes, the data is saved and closing is allowed
        /// only if the save cleared `IsChanged`. On No, closing is allowed without saving. On
        /// Cancel, which is also the default button, closing is refused.
        /// </summary>
        public bool CanClose()
        {
            if (!Model.IsChanged)
            {
                return true;
            }
            var result = GuiUtil.ShowMessageBox(form, Properties.Resources.ExternalHierarchySaveDataBeforeClose,
                Resto.UI.Common.Properties.Resources.SaveDataCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button3);
            if (result == DialogResult.Yes)
            {
                SaveData(false);
                return !Model.IsChanged;
            }

            return result != DialogResult.Cancel;
        }

        public void CloseWithoutSave()
        {
            if (GuiUtil.ShowYesNoMessageBox(form, Properties.Resources.ExternalHierarchyAllUnsavedDataWillBeDisposed) ==
                DialogResult.No)
            {
                return;
            }

            // The flag is cleared before `Close` so the discarded edits no longer count as
            // unsaved.
            Model.IsChanged = false;
            Close();
        }

        /// <summary>
        /// Opens the nomenclature editor that matches the row type; rows of any other type are
        /// ignored.
        /// </summary>
        public void EditNode(ExternalHierarchyTreeItem record)
        {
            if (record is ExternalHierarchyTreeItemProduct)
            {
                NomenclatureEditorsInstance.Instance.OpenProductEditor(record.Id);
            }
            else if (record is ExternalHierarchyTreeItemGroup)
            {
                NomenclatureEditorsInstance.Instance.OpenProductGroupEditor(record.Id);
            }
        }

        private void DeleteSelectedItemsWithNoRequest(IEnumerable<ExternalHierarchyTreeItem> selectedNodes)
        {
            Model.TreeItems.RaiseListChangedEvents = false;
            foreach (var selectedNode in selectedNodes)
            {
                DeleteItemsRecursive(selectedNode);
            }

            Model.TreeItems.RaiseListChangedEvents = true;
            Model.TreeItems.ResetBindings();
            Model.IsChanged = true;
        }

        /// <summary>
        /// Deletes children before the node itself, depth-first. The `ToList` snapshot is needed
        /// because removals change `TreeItems` during the loop. The `Id` guard stops endless
        /// recursion on a row that names itself as parent. The `Contains` check covers nodes
        /// already removed as descendants: with group G and its child P both selected, deleting G
        /// removes P, and P's own turn then does nothing.
        /// </summary>
        private void DeleteItemsRecursive(ExternalHierarchyTreeItem selectedNode)
        {
            foreach (var item in Model.TreeItems.Where(i => i.ParentId == selectedNode.Id && i.Id != selectedNode.Id).ToList())
            {
                DeleteItemsRecursive(item);
            }

            if (!Model.TreeItems.Contains(selectedNode))
            {
                return;
            }

            Model.TreeItems.Remove(selectedNode);
        }

        private void CreateTreeItemAndAddToListByExternalProduct(HierarchyMenuItem menuProduct)
        {
            var product = EntityManager.INSTANCE.Get<Product>(menuProduct.Id);
            var addedItem = new ExternalHierarchyTreeItemProduct
            {
                Id = product.Id,
                FullName = string.IsNullOrEmpty(product.FullName) ? product.NameLocal : product.FullName,
                ProductName = product.NameLocal
            };

            // The saved `PID` is applied only when the product has a parent in the nomenclature;
            // root products stay unlinked.
            if (product.ParentId != Guid.Empty)
            {
                addedItem.ParentId = menuProduct.PID;
            }

            addedItem.Product = product;
            Model.TreeItems.Add(addedItem);
        }

        private void CreateTreeItemAndAddToListByExternalGroup(HierarchyMenuItem menuGroup)
        {
            var group = EntityManager.INSTANCE.Get<ProductGroup>(menuGroup.Id);
            var addedItem = new ExternalHierarchyTreeItemGroup
            {
                Id = group.Id,
                FullName = group.Name.ToString()
            };

            if (group.ParentId != Guid.Empty)
            {
                addedItem.ParentId = menuGroup.PID;
            }

            addedItem.Group = group;
            Model.TreeItems.Add(addedItem);
        }

        /// <summary>
        /// Unlike groups, a product always takes its nomenclature `ParentId`, even when that parent
        /// is not in the tree.
        /// </summary>
        private void CreateTreeItemAndAddToListByProduct(Product product)
        {
            if (Model.TreeItems.Any(i => i.Id == product.Id))
            {
                return;
            }

            var addedItem = new ExternalHierarchyTreeItemProduct
            {
                Id = product.Id,
                FullName = string.IsNullOrEmpty(product.FullName) ? product.NameLocal : product.FullName,
                ProductName = product.NameLocal,
                ParentId = product.ParentId,
                Product = product
            };

            Model.TreeItems.Add(addedItem);
        }

        private void CreateTreeItemAndAddToListByGroup(ProductGroup group)
        {
            if (Model.TreeItems.Any(i => i.Id == group.Id))
            {
                return;
            }

            var addedItem = new ExternalHierarchyTreeItemGroup
            {
                Id = group.Id,
                FullName = group.Name.ToString(),
                Group = group
            };

            // Linking only to a parent already present keeps group rows from pointing at groups
            // that are absent from the tree.
            if (Model.TreeItems.Any(i => i.Id == group.ParentId))
            {
                addedItem.ParentId = group.ParentId;
            }

            Model.TreeItems.Add(addedItem);
        }

        /// <summary>
        /// `PID` is copied for every row. Groups give their Id and group name with `IsProduct`
        /// false; products give the product's Id, name and `Num` as code. A row of any other type
        /// yields an item carrying only `PID`.
        /// </summary>
        public HierarchyMenuItem ExternalHierarchyTreeItemToMenuItem(ExternalHierarchyTreeItem src)
        {
            var menuItem = new HierarchyMenuItem
            {
                PID = src.ParentId
            };

            if (src is ExternalHierarchyTreeItemGroup grouptn)
            {
                menuItem.Id = grouptn.Id;
                menuItem.Name = grouptn.Group.Name.ToString();
                menuItem.IsProduct = false;
            }
            else if (src is ExternalHierarchyTreeItemProduct prodtn)
            {
                menuItem.Id = prodtn.Product.Id;
                menuItem.Name = prodtn.Product.Name.ToString();
                menuItem.Code = prodtn.Product.Num;
            }

            return menuItem;
        }
    }
}
