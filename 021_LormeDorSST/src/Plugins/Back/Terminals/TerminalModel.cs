/*
 * Wraps one SSTConfig for data binding: getters read from it, and setters write straight into it,
 * raise PropertyChanged and set HasChanges when a stored value really changes. The Groups, Tables,
 * TakeawayTables, TakeawayOrderTypes and OrderTypes collections must be assigned before
 * SetCurrentConfig is called. That method swaps the config, refills the lists and re-announces
 * every bound property. The default-table and takeaway-table setters each rebuild the other's
 * choice list without the table just picked. GetCurrentConfig returns the same object, with the
 * edits already in it.
 */
using System;
using System.Linq;
using System.Windows.Media;
using LormeDor.SST.Data.DTO;
using System.Collections.Generic;
using System.ComponentModel;
using Resto.Data;
using Resto.Framework.Data;
using LormeDor.SST.Plugins.Back.Data.DTO;

namespace LormeDor.SST.Plugins.Back.Terminals {
    class TerminalModel : INotifyPropertyChanged {
        /// <summary>
        /// Null until SetCurrentConfig runs; while it is null, most properties return a placeholder
        /// ("", "-", " ", 0 or null) and ignore writes.
        /// </summary>
        private SSTConfig _config;
        /// <summary>
        /// Set by setters and palette presets when they store something; within this class only
        /// SetCurrentConfig clears it.
        /// </summary>
        public bool HasChanges = false;

        public string Name {
            get {
                if (this._config == null) {
                    return "";
                }
                return this._config.Name;
            }
            // Writes are ignored until a config is loaded, and writing the stored text again
            // raises no event and leaves HasChanges alone; Code follows the same rules.
            set {
                if (this._config != null) {
                    if (this._config.Name != value) {
                        HasChanges = true;
                        this._config.Name = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
        }
        /// <summary>
        /// RestaurantGroup searches this list to turn the stored SalePointId into a Group, so it
        /// has to hold the config's group before SetCurrentConfig runs.
        /// </summary>
        public System.ComponentModel.BindingList<Group> Groups { get; set; }
        public string Code {
            get {
                if (this._config == null) {
                    return "";
                }
                return this._config.Code;
            }
            set {
                if (this._config != null) {
                    if (this._config.Code != value) {
                        HasChanges = true;
                        this._config.Code = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Code"));
                    }
                }
            }
        }
        /// <summary>
        /// Hostname, Mac and LastRevision are read-only views of the config, with "-" while none is
        /// loaded.
        /// </summary>
        public string Hostname {
            get {
                if (this._config == null) {
                    return "-";
                }
                return this._config.Hostname;
            }
        }
        public string Mac {
            get {
                if (this._config == null) {
                    return "-";
                }
                return this._config.MAC;
            }
        }
        public string LastRevision {
            get {
                if (this._config == null) {
                    return "-";
                }
                // A config without a last revision shows "-". The pattern is day-month-year, then
                // hours:minutes.seconds.
                return this._config.LastRevision?.ToString("dd-MM-yyyy HH:mm.ss") ?? "-";
            }
        }
        public LayoutType Layout {
            get {
                // Falls back to the enum's default when either the config or its VisualConfig is
                // missing.
                return this._config?.VisualConfig?.Layout ?? default(LayoutType);
            }
            set {
                // A layout change discards the current colours: SetLightPalette loads the new
                // layout's light preset, if one is registered, before the events fire, so views
                // re-reading ColorPalette see the new keys.
                if (this._config != null && value != this._config.VisualConfig.Layout) {
                    this._config.VisualConfig.Layout = value;
                    HasChanges = true;
                    this.SetLightPalette();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Layout"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
                }
            }
        }
        public string LayoutString {
            get {
                return this._config?.VisualConfig.Layout.ToString() ?? "";
            }
            set {
                LayoutType e;
                // Enum.TryParse here is case-sensitive and also takes numeric text; text that
                // matches no member is ignored. Unlike the Layout setter, a change made here keeps
                // the stored colour strings and does not announce Layout.
                if (this._config != null && System.Enum.TryParse(value, out e)) {
                    if (this._config.VisualConfig.Layout.ToString() != value) {
                        HasChanges = true;
                        this._config.VisualConfig.Layout = e;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LayoutString"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
                    }
                }
            }
        }
        public Dictionary<string, SolidColorBrush> ColorPalette {
            get {
                // A fresh dictionary is built on every read, so edits made to the returned
                // dictionary do not reach the config; a dictionary has to be assigned back to
                // store them.
                Dictionary<string, SolidColorBrush> buff = new Dictionary<string, SolidColorBrush>();
                if (this._config != null) {
                    LayoutType layout = this._config.VisualConfig?.Layout ?? LayoutType.Default;
                    // Keys come from the layout's option list, not from the stored palette. A
                    // listed key that is missing or blank in the config shows as black, stored
                    // keys that are not listed are left out, and a layout without an option list
                    // yields an empty dictionary.
                    if (VisualConfig.LayoutPaletteOptions.ContainsKey(layout)) {
                        var pallet = this._config.VisualConfig.ColorPalette;
                        foreach (var key in VisualConfig.LayoutPaletteOptions[this._config.VisualConfig.Layout]) {
                            string colorString = "";
                            if (pallet.TryGetValue(key, out colorString) && !string.IsNullOrWhiteSpace(colorString)) {
                                // The string overload of ConvertColor yields the brush; the setter
                                // below uses the brush overload to go back to a string.
                                buff[key] = this._config.VisualConfig.ColorPalette[key].ConvertColor();
                            } else {
                                buff[key] = Brushes.Black;
                            }
                        }
                    }
                }
                return buff;
            }
            // Only the entries passed in are written; keys absent from the value stay in the
            // config. An entry is stored when its key is new or its converted string differs, and
            // each stored entry raises its own ColorPalette event, so three changed colours raise
            // three events.
            set {
                if (this._config != null) {
                    foreach (var item in value) {
                        string res = item.Value.ConvertColor();
                        string prev;
                        if (!this._config.VisualConfig.ColorPalette.TryGetValue(item.Key, out prev) || prev != res) {
                            this._config.VisualConfig.ColorPalette[item.Key] = res;
                            HasChanges = true;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the whole palette with the dark preset for the current layout and marks the
        /// model changed even if the colours already matched. Nothing happens when no preset is
        /// registered for the layout.
        /// </summary>
        public void SetDarkPalette() {
            if (this._config != null) {
                var layout = this._config.VisualConfig?.Layout ?? LayoutType.Default;
                if (VisualConfig.DarkPallets.ContainsKey(layout)) {
                    this._config.VisualConfig.ColorPalette = VisualConfig.DarkPallets[layout];
                    HasChanges = true;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
                }
            }
        }
        /// <summary>
        /// Same as SetDarkPalette but with the light presets; the Layout setter calls it after
        /// every layout change.
        /// </summary>
        public void SetLightPalette() {
            if (this._config != null) {
                var layout = this._config.VisualConfig?.Layout ?? LayoutType.Default;
                if (VisualConfig.LightPallets.ContainsKey(layout)) {
                    this._config.VisualConfig.ColorPalette = VisualConfig.LightPallets[layout];
                    HasChanges = true;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
                }
            }
        }
        /// <summary>
        /// Stored as given with no range check; 0 is shown while no config is loaded.
        /// </summary>
        public int Rotation {
            get {
                return this._config?.VisualConfig.Rotation ?? 0;
            }
            set {
                if (this._config != null && this._config.VisualConfig.Rotation != value) {
                    HasChanges = true;
                    this._config.VisualConfig.Rotation = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rotation"));
                }
            }
        }
        /// <summary>
        /// The five currency text properties share one pattern: a single space while no config is
        /// loaded, and a write equal to the stored text is ignored.
        /// </summary>
        public string CurrencyLabel {
            get {
                return this._config?.VisualConfig.CurrencyLabel ?? " ";
            }
            set {
                if (this._config != null && this._config.VisualConfig.CurrencyLabel != value) {
                    HasChanges = true;
                    this._config.VisualConfig.CurrencyLabel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyLabel"));
                }
            }
        }
        public string KopeckLabel {
            get {
                return this._config?.VisualConfig.KopeckLabel ?? " ";
            }
            set {
                if (this._config != null && this._config.VisualConfig.KopeckLabel != value) {
                    HasChanges = true;
                    this._config.VisualConfig.KopeckLabel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KopeckLabel"));
                }
            }
        }
        public string CurrencyFullLabel {
            get {
                return this._config?.VisualConfig.CurrencyFullLabel ?? " ";
            }
            set {
                if (this._config != null && this._config.VisualConfig.CurrencyFullLabel != value) {
                    HasChanges = true;
                    this._config.VisualConfig.CurrencyFullLabel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyFullLabel"));
                }
            }
        }
        public string CurrencySymbol {
            get {
                return this._config?.VisualConfig.CurrencySymbol ?? " ";
            }
            set {
                if (this._config != null && this._config.VisualConfig.CurrencySymbol != value) {
                    HasChanges = true;
                    this._config.VisualConfig.CurrencySymbol = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencySymbol"));
                }
            }
        }

        public string CurrencyName {
            get {
                return this._config?.VisualConfig.CurrencyName ?? " ";
            }
            set {
                if (this._config != null && this._config.VisualConfig.CurrencyName != value) {
                    HasChanges = true;
                    this._config.VisualConfig.CurrencyName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyName"));
                }
            }
        }
        public Group RestaurantGroup {
            get {
                // Null when no sale point id is stored or when no entry in Groups carries that id.
                if (this._config?.SalePointId == null) {
                    return null;
                }
                return this.Groups.Where(g => g.Id == this._config.SalePointId.Value).FirstOrDefault();
            }
            set {
                if (this._config != null) {
                    // Clearing the choice removes the sale point id and notifies, but it neither
                    // sets HasChanges nor empties the table lists.
                    if (value == null) {
                        this._config.SalePointId = null;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RestaurantGroup"));
                        return;
                    }
                    // For a new group, all three table lists are rebuilt from every non-deleted
                    // table in all of its sections, ordered by Num. The stored default and
                    // takeaway ids are kept, and their getters return null while those ids are not
                    // among the new tables.
                    if (this._config.SalePointId != value.Id) {
                        HasChanges = true;

                        this._config.SalePointId = value.Id;
                        this.Tables.Clear();
                        this.TakeawayTables.Clear();
                        this.TablesList.Clear();
                        foreach (var item in value.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted).OrderBy(t => t.Num)) {
                            this.Tables.Add(item);
                            this.TakeawayTables.Add(item);
                            this.TablesList.Add(item);
                        }
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RestaurantGroup"));
                    }
                }
            }
        }
        public Table DefaultTable {
            get {
                // Searched in Tables, which leaves out the takeaway table.
                if (this._config?.DefaultTableId == null) {
                    return null;
                }
                return this.Tables.Where(g => g.Id == this._config.DefaultTableId.Value).FirstOrDefault();
            }
            set {
                if (this._config != null) {
                    // A null choice only re-announces the property; the stored default id stays.
                    if (value == null) {

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DefaultTable"));
                        return;
                    }
                    if (this._config.DefaultTableId != value.Id) {
                        HasChanges = true;
                        this._config.DefaultTableId = value.Id;

                        // The takeaway id is saved before the rebuild; Guid.Empty stands for none.
                        var takeawayTable = this._config.TakeawayTableId ?? Guid.Empty;
                        // TakeawayTables becomes every non-deleted table except the new default,
                        // taken from TablesList in Num order.
                        this.TakeawayTables.Clear();
                        foreach (var item in this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).OrderBy(t => t.Num)) {
                            this.TakeawayTables.Add(item);
                        }
                        // Example: default T1, takeaway T2, and the user picks T2 as default.
                        // Nothing is found because T2 is now excluded, so the TakeawayTable setter
                        // only raises its event. The next step writes T2 back, so the stored
                        // takeaway id stays T2 while the TakeawayTable getter returns null. When a
                        // takeaway id was stored and a table is found, that table carries the same
                        // id, so the setter changes nothing and does not call back here.
                        TakeawayTable = this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).Where(t => t.Id == takeawayTable).FirstOrDefault();
                        // A config that had no takeaway id ends up with Guid.Empty here instead of
                        // null.
                        this._config.TakeawayTableId = takeawayTable;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DefaultTable"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayTable"));
                    }
                }
            }
        }
        public Table TakeawayTable {
            get {
                // Searched in TakeawayTables, and it never returns the table stored as the
                // default.
                if (this._config?.TakeawayTableId == null) {
                    return null;
                }
                return this.TakeawayTables.Where(g => g.Id == this._config.TakeawayTableId.Value && g.Id != this._config.DefaultTableId.Value).FirstOrDefault();
            }
            set {
                if (this._config != null) {
                    if (value == null) {

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayTable"));
                        return;
                    }
                    // This mirrors the DefaultTable setter. Tables is rebuilt without the new
                    // takeaway table, the default is looked up among the rest, and the saved
                    // default id (Guid.Empty when there was none) is written back. With default T1
                    // and T1 then picked as takeaway, DefaultTable becomes null on screen while
                    // DefaultTableId stays T1.
                    if (this._config.TakeawayTableId != value.Id) {
                        HasChanges = true;
                        this._config.TakeawayTableId = value.Id;

                        var defaultTable = this._config.DefaultTableId ?? Guid.Empty;
                        this.Tables.Clear();
                        foreach (var item in this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).OrderBy(t => t.Num)) {
                            this.Tables.Add(item);
                        }
                        DefaultTable = this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).Where(t => t.Id == defaultTable).FirstOrDefault();
                        this._config.DefaultTableId = defaultTable;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayTable"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DefaultTable"));
                    }
                }
            }
        }
        public Resto.Data.OrderType TakeawayOrderType {
            get {
                // Resolved against TakeawayOrderTypes; a null choice only notifies and keeps the
                // stored id.
                if (this._config?.TakeawayOrderTypeId == null) {
                    return null;
                }
                return this.TakeawayOrderTypes.Where(g => g.Id == this._config.TakeawayOrderTypeId.Value).FirstOrDefault();
            }
            set {
                if (this._config != null) {
                    if (value == null) {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayOrderType"));
                        return;
                    }
                    if (this._config.TakeawayOrderTypeId != value.Id) {
                        HasChanges = true;
                        this._config.TakeawayOrderTypeId = value.Id;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayOrderType"));
                    }
                }
            }
        }
        public bool HasActiveTables {
            get {
                // True when Tables has any entry. Its change is announced only by
                // SetCurrentConfig, not when the table setters rebuild Tables.
                return this.Tables.Any();
            }
        }
        /// <summary>
        /// These collections are not created in this class. SetCurrentConfig clears the binding
        /// lists in place, so bound views keep the same instances, while it replaces TablesList
        /// with a new list.
        /// </summary>
        public BindingList<Table> Tables { get; set; }
        public BindingList<Table> TakeawayTables { get; set; }
        /// <summary>
        /// Holds all non-deleted tables of the chosen sale point in Num order; Tables and
        /// TakeawayTables are derived from it by leaving one table out.
        /// </summary>
        public List<Table> TablesList { get; set; }
        public BindingList<OrderType> TakeawayOrderTypes { get; set; }
        public BindingList<OrderType> OrderTypes { get; set; }

        /// <summary>
        /// Every read builds a new five-entry array, so changes made to a returned array are lost.
        /// </summary>
        public string[] Currencies => new string[] { "RUB", "USD", "EUR", "AED", "SAR" };
        public string[] CurrencyLabels => new string[] { "₽", "$", "€", "AED", "SAR" };

        public string[] CurrencyFullLabels => new string[] { "₽", "$", "€", "AED", "SAR" };
        public string[] KopeckLabels => new string[] { "₽", "$", "€", "AED", "SAR" };
        public string[] CurrencySymbols => new string[] { "₽", "$", "€", "AED", "SAR" };

        public event PropertyChangedEventHandler PropertyChanged;

        public OrderType OrderType {
            get {
                // Same lookup rules as TakeawayOrderType, but against OrderTypes, which
                // SetCurrentConfig fills with the same items.
                if (this._config?.OrderTypeId == null) {
                    return null;
                }
                return OrderTypes.Where(g => g.Id == this._config.OrderTypeId.Value).FirstOrDefault();
            }
            set {
                if (this._config != null) {
                    if (value == null) {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderType"));
                        return;
                    }
                    if (this._config.OrderTypeId != value.Id) {
                        HasChanges = true;
                        this._config.OrderTypeId = value.Id;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderType"));
                    }
                }
            }
        }

        /// <summary>
        /// The config must not be null, since its SalePointId is read directly. When a sale point
        /// is set, Groups must contain that group, because its sections are read through
        /// RestaurantGroup.
        /// </summary>
        public void SetCurrentConfig(SSTConfig config) {
            this._config = config;
            // Filling the lists below bypasses the setters, so the model starts out unchanged.
            this.HasChanges = false;
            this.Tables.Clear();
            this.TakeawayTables.Clear();
            this.TakeawayOrderTypes.Clear();
            this.OrderTypes.Clear();
            this.TablesList = new List<Table>();
            // Only non-deleted order types of the COMMON service type are offered, and the same
            // items go into both lists.
            foreach (var item in EntityManager.INSTANCE.GetAllNotDeleted<OrderType>().Select(s => s).Where(w => w.OrderServiceType == OrderServiceType.COMMON)) {
                this.TakeawayOrderTypes.Add(item);
                this.OrderTypes.Add(item);
            }
            // Without a sale point the table lists stay empty. Example with tables T1, T2 and T3
            // (Num 1, 2, 3), default T1 and takeaway T3: TablesList is T1, T2, T3, Tables is T1,
            // T2, and TakeawayTables is T2, T3.
            if (config.SalePointId != null) {
                foreach (var item in this.RestaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted).OrderBy(t => t.Num)) {
                    this.TablesList.Add(item);
                }
                var takeawayId = this._config.TakeawayTableId ?? Guid.Empty;
                foreach (var item in this.RestaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted && t.Id != takeawayId).OrderBy(t => t.Num)) {
                    this.Tables.Add(item);
                }
                var defaultId = this._config.DefaultTableId ?? Guid.Empty;
                foreach (var item in this.RestaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted && t.Id != defaultId).OrderBy(t => t.Num)) {
                    this.TakeawayTables.Add(item);
                }
            }
            // Every bound property is announced after the lists are filled, so getters such as
            // DefaultTable and TakeawayTable find their tables when views re-read them.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Code"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Mac"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastRevision"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Hostname"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Layout"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rotation"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyLabel"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyFullLabel"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencyName"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KopeckLabel"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrencySymbol"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorPalette"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RestaurantGroup"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Groups"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DefaultTable"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayTable"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayOrderType"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tables"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayTables"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TakeawayOrderTypes"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderTypes"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderType"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasActiveTables"));
        }
        /// <summary>
        /// Returns the instance passed to SetCurrentConfig, with every setter's edit already
        /// applied, or null before any config is loaded.
        /// </summary>
        public SSTConfig GetCurrentConfig() {
            return this._config;
        }
    }
}
