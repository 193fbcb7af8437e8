/*
 * Wraps one SSTConfig for a data-bound editor: each property reads through to the config or its
 * VisualConfig and falls back to a placeholder while no config is loaded, and most setters write
 * only when the value differs, set HasChanges and raise PropertyChanged. SetCurrentConfig must run
 * before any edit. It swaps in the config, resets HasChanges, refills the order type lists from
 * EntityManager and, when a sale point is stored, fills the three table lists from that group's
 * live tables. The default and takeaway table lists each leave out the table chosen in the other,
 * so choosing one rebuilds the other's list. The colour palette is rebuilt into brushes on each
 * read, and a layout change resets it to that layout's light palette.
 */
using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.SST.Data;
using LormeDor.SST.Data.DTO;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace LormeDor.Plugin.Back.SmartKiosk.Terminals
{
  internal class TerminalModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The config being edited, null until SetCurrentConfig; setters write straight into this
    /// object, so GetCurrentConfig hands back the same instance with every accepted edit already
    /// applied.
    /// </summary>
    private SSTConfig _config;

    public string Name
    {
      get { return this._config == null ? "" : this._config.Name; }
      set
      {
        // Both guards matter: with no config the value is dropped, and assigning the current value
        // raises no event and leaves HasChanges as it was, so a binding echoing a value back does
        // not mark the terminal dirty.
        if (_config != null && this._config.Name != value)
        {
          this.HasChanges = true;
          this._config.Name = value;
          this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Name)));
        }
      }
    }

    public string Code
    {
      get { return _config == null ? "" : _config.Code; }
      set
      {
        if (_config != null && this._config.Code != value)
        {
          this.HasChanges = true;
          this._config.Code = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Code)));
        }
      }
    }
    
    public string Hostname
    {
      // Hostname and Mac are read-only here and show "-" instead of an empty string while nothing
      // is loaded.
      get { return _config == null ? "-" : _config.Hostname; }

    }
    
    public string Mac
    {
      get { return _config == null ? "-" : _config.MAC; }
    }
    public string LastRevision
    {
      // Either a missing config or a missing LastRevision gives "-"; the format puts a dot, not a
      // colon, between minutes and seconds.
      get { return this._config?.LastRevision?.ToString("dd-MM-yyyy HH:mm.ss") ?? "-"; }
     
    }

    public LayoutType Layout
    {
      // Falls back to the enum's default value when either the config or its VisualConfig is null.
      get { return _config?.VisualConfig?.Layout ?? default(LayoutType); }
      set
      {
        // Picking a layout discards any custom colours, because the palette is replaced by the
        // light palette stored for the new layout, when one exists.
        if (_config != null && value != _config.VisualConfig.Layout)
        {
          _config.VisualConfig.Layout = value;
          HasChanges = true;

          // Must come after the layout is written, because SetLightPalette looks up its palette by
          // the layout now stored in the config.
          SetLightPalette();
          
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Layout)));
          // ColorPalette is announced as well because the set of keys it returns depends on the
          // layout.
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
        
        }
      }
    }

    public string LayoutString
    {
      get { return _config?.VisualConfig.Layout.ToString() ?? ""; }
      set
      {
        // Only names Enum.TryParse accepts are stored and anything else is ignored; unlike Layout,
        // this path keeps the current colours rather than loading the light palette.
        if (this._config != null && Enum.TryParse<LayoutType>(value, out var result) && this._config.VisualConfig.Layout.ToString() != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.Layout = result;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (LayoutString)));
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
        }
      }
    }
    /// <summary>
    /// Each read builds a new dictionary, so editing the returned one changes nothing until it is
    /// assigned back through the setter.
    /// </summary>
    public Dictionary<string, SolidColorBrush> ColorPalette
    {
      get
      {

        Dictionary<string, SolidColorBrush> solidColorBrushDictionary = new Dictionary<string, SolidColorBrush>();
        if (this._config != null)
        {
          LayoutType layouts = _config.VisualConfig?.Layout ?? LayoutType.LAYOUT_1;
          // The keys come only from the layout's entry in LayoutPaletteOptions, so stored colours
          // under other keys never appear and a layout with no entry yields an empty dictionary.
          if (VisualConfig.LayoutPaletteOptions.ContainsKey(layouts))
          {
            Dictionary<string, string> colorPalette = this._config.VisualConfig.ColorPalette;
            foreach (string key in VisualConfig.LayoutPaletteOptions[_config.VisualConfig.Layout])
            {
              // A key with no stored colour or a blank one shows as black; for example, if the
              // layout lists K1 and K2 but only K1 has a colour, K2 comes back as Brushes.Black.
              if (colorPalette.TryGetValue(key, out string storedColor) && !string.IsNullOrWhiteSpace(storedColor))
                solidColorBrushDictionary[key] = colorPalette[key].ConvertColor();
              else
                solidColorBrushDictionary[key] = Brushes.Black;
            }
          }
        }
        return solidColorBrushDictionary;
      }
      // Merges rather than replaces: keys absent from the assigned dictionary keep their stored
      // colours, and each changed key raises its own notification.
      set
      {
        if (this._config == null)
          return;
        
        foreach (KeyValuePair<string, SolidColorBrush> keyValuePair in value)
        {
          // Colours are compared as strings after ConvertColor, so a brush that converts to the
          // stored string counts as unchanged and does not set HasChanges.
          string convertColor = keyValuePair.Value.ConvertColor();
          string storedColor;
          if (!this._config.VisualConfig.ColorPalette.TryGetValue(keyValuePair.Key, out storedColor) || storedColor != convertColor)
          {
            this._config.VisualConfig.ColorPalette[keyValuePair.Key] = convertColor;
            this.HasChanges = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
          }
        }
      }
    }


    public int Rotation
    {
      // Rotation reads 0 when no config is loaded.
      get { return _config?.VisualConfig.Rotation ?? 0; }
      set
      {
        if (_config != null && this._config.VisualConfig.Rotation != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.Rotation = value;
          PropertyChanged?.Invoke( this, new PropertyChangedEventArgs(nameof (Rotation)));
        }
      }
    }

    public string CurrencyLabel
    {
      // The currency text properties fall back to a single space rather than an empty string.
      get { return _config?.VisualConfig.CurrencyLabel ?? " "; }
      set
      {
        if (this._config != null && this._config.VisualConfig.CurrencyLabel != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.CurrencyLabel = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyLabel)));
        }
      }
    }

    public string KopeckLabel
    {
      get { return _config?.VisualConfig.KopeckLabel ?? " "; }
      set
      {
        if (_config != null && this._config.VisualConfig.KopeckLabel != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.KopeckLabel = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (KopeckLabel)));
        }
      }
    }

    public string CurrencyFullLabel
    {
      get { return _config?.VisualConfig.CurrencyFullLabel ?? " "; }
      set
      {
        if (this._config != null && this._config.VisualConfig.CurrencyFullLabel != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.CurrencyFullLabel = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyFullLabel)));
        }
      }
    }

    public string CurrencySymbol
    {
      get { return _config?.VisualConfig.CurrencySymbol ?? " "; }
      set
      {
        if (this._config != null && this._config.VisualConfig.CurrencySymbol != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.CurrencySymbol = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencySymbol)));
        }
      }
    }
    
    public string CurrencyName
    {
      get { return _config?.VisualConfig.CurrencyName ?? " "; }
      set
      {
        if (this._config != null && this._config.VisualConfig.CurrencyName != value)
        {
          this.HasChanges = true;
          this._config.VisualConfig.CurrencyName = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyName)));
        }
      }
    }
    public Group RestaurantGroup
    {
      get
      {
        // Resolves the stored sale point id against Groups, so an id that is not in Groups gives
        // null even though the id stays stored.
        return this._config?.SalePointId == null ? null : this.Groups.FirstOrDefault(g => g.Id == this._config.SalePointId.Value);
      }
      set
      {
        if (_config == null)
          return;
        if (value == null)
        {
          // Clearing the group drops only the id; the three table lists keep the previous group's
          // tables.
          this._config.SalePointId = null;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (RestaurantGroup)));
        }
        else
        {
          Guid? salePointId = this._config.SalePointId;
          Guid id = value.Id;
          // An unchanged choice returns here with nothing touched.
          if (salePointId == id)
            return;
          this.HasChanges = true;
          this._config.SalePointId = value.Id;
          // All three lists are refilled with the same live tables ordered by Num, with no
          // exclusions. The stored default and takeaway ids are kept, so their getters return a
          // table only if the new group has it.
          this.Tables.Clear();
          this.TakeawayTables.Clear();
          this.TablesList.Clear();
          foreach (Table table in value.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted).OrderBy(t => t.Num))
          {
            this.Tables.Add(table);
            this.TakeawayTables.Add(table);
            this.TablesList.Add(table);
          }
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (RestaurantGroup)));
        }
      }
    }

    public Table DefaultTable
    {
      get
      {
        // Searches Tables, which leaves out the takeaway table, so a default id equal to the
        // takeaway id reads as null.
        return this._config?.DefaultTableId == null ? null : this.Tables.FirstOrDefault(g => g.Id == this._config.DefaultTableId.Value);
      }
      set
      {
        if (this._config == null)
          return;
        if (value == null)
        {
          // A null choice keeps the stored id and only notifies, so a bound control reads back and
          // shows the stored table again.
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (DefaultTable)));
        }
        else
        {
          Guid? defaultTableId = this._config.DefaultTableId;
          Guid id = value.Id;
          if (defaultTableId == id)
            return;
          this.HasChanges = true;
          this._config.DefaultTableId = value.Id;
          // Captured before the takeaway list is rebuilt so the stored takeaway choice can be
          // restored afterwards.
          Guid takeawayId = this._config.TakeawayTableId ?? Guid.Empty;
          this.TakeawayTables.Clear();
          foreach (Table table in this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).OrderBy(t => t.Num))
            this.TakeawayTables.Add(table);
          // If the takeaway table is unchanged, its setter returns early on the equal id, which
          // keeps the two setters from rebuilding each other's lists in turn. For example, with
          // tables T1, T2, T3 and takeaway T3, choosing T2 as default leaves TakeawayTables as T1,
          // T3 and takeaway T3. If T2 was also the takeaway, the lookup finds nothing and the
          // takeaway reads as null.
          this.TakeawayTable = this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id && t.Id == takeawayId).FirstOrDefault();
          // Writes back the takeaway id read before the rebuild, so the stored takeaway choice
          // survives even when the lookup above found no table.
          this._config.TakeawayTableId = takeawayId;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (DefaultTable)));
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayTable)));
        }
      }
    }

    public Table TakeawayTable
    {
      get
      {
        // Looks only in TakeawayTables and also rejects a match equal to the stored default id, so
        // a table chosen in both roles shows only as the default.
        return this._config?.TakeawayTableId == null ? null : this.TakeawayTables.FirstOrDefault(g => g.Id == this._config.TakeawayTableId.Value && g.Id != this._config.DefaultTableId.Value);
      }
      set
      {
        if (this._config == null)
          return;
        if (value == null)
        {
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayTable)));
        }
        else
        {
          Guid? takeawayTableId = this._config.TakeawayTableId;
          Guid id = value.Id;
          if (takeawayTableId == id)
            return;
          this.HasChanges = true;
          this._config.TakeawayTableId = value.Id;
          // Mirrors the DefaultTable setter: Tables is rebuilt without the new takeaway table, and
          // the default is re-selected from the full list.
          Guid defaultId = this._config.DefaultTableId ?? Guid.Empty;
          this.Tables.Clear();
          foreach (Table table in this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id).OrderBy(t => t.Num))
            this.Tables.Add(table);
          // Equal ids make the DefaultTable setter return at once; a default that now equals the
          // takeaway resolves to null and only triggers a notification.
          this.DefaultTable = this.TablesList.Select(s => s).Where(t => !t.Deleted && t.Id != value.Id && t.Id == defaultId).FirstOrDefault();
          this._config.DefaultTableId = defaultId;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayTable)));
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (DefaultTable)));
        }
      }
    }

    public OrderType TakeawayOrderType
    {
      get
      {
        // Resolved against TakeawayOrderTypes; a null choice below only notifies and leaves the
        // stored id as it was.
        return this._config?.TakeawayOrderTypeId == null ? null : this.TakeawayOrderTypes.FirstOrDefault(g => g.Id == this._config.TakeawayOrderTypeId.Value);
      }
      set
      {
        if (_config == null)
          return;
        if (value == null)
        {
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayOrderType)));
        }
        else
        {
          Guid? orderTypeId = this._config.TakeawayOrderTypeId;
          var id = value.Id;
          if (orderTypeId != id)
          {
            this.HasChanges = true;
            this._config.TakeawayOrderTypeId = value.Id;
            PropertyChanged?.Invoke(this, new  PropertyChangedEventArgs(nameof (TakeawayOrderType)));
          }
        }
      }
    }

    public OrderType OrderType
    {
      get
      {
        // Resolved against OrderTypes, which SetCurrentConfig fills with the same filtered order
        // types as TakeawayOrderTypes.
        return this._config?.OrderTypeId == null ? null : this.OrderTypes.FirstOrDefault(g => g.Id == this._config.OrderTypeId.Value);
      }
      set
      {
        if (this._config == null)
          return;
        if (value == null)
        {
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (OrderType)));
        }
        else
        {
          Guid? orderTypeId = this._config.OrderTypeId;
          var id = value.Id;
          if (orderTypeId == id)
            return;
          this.HasChanges = true;
          this._config.OrderTypeId = value.Id;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (OrderType)));
        }
      }
    }

    public bool HasActiveTables
    {
      // Derived from Tables; only SetCurrentConfig announces it, so the table rebuilds in other
      // setters raise no change event for it.
      get => this.Tables.Any();
    }

    /// <summary>
    /// Assigned from outside and must be set before SetCurrentConfig, which reads RestaurantGroup
    /// and so searches Groups whenever a sale point id is stored.
    /// </summary>
    public BindingList<Group> Groups { get; set; }

    /// <summary>
    /// These binding lists are cleared, not created, by SetCurrentConfig, so they must already
    /// exist when it is called; their own list change events keep bound controls current.
    /// </summary>
    public BindingList<Table> Tables { get; set; }

    public BindingList<Table> TakeawayTables { get; set; }

    /// <summary>
    /// The group's full set of live tables; Tables and TakeawayTables are rebuilt from it after
    /// each default or takeaway choice.
    /// </summary>
    public List<Table> TablesList { get; set; }

    public BindingList<OrderType> TakeawayOrderTypes { get; set; }

    public BindingList<OrderType> OrderTypes { get; set; }

    public string[] Currencies
    {
      get
      {
        // Each of these choice lists is a new seven-entry array on every read, so changes made to
        // a returned array are not kept.
        return new string[] {"RUB", "USD", "EUR", "GBP", "AED", "SAR", "AZN"};
      }
    }

    public string[] CurrencyLabels
    {
      get
      {
        return new string[] {"₽", "$", "€", "£", "AED", "SAR", "₼"};
      }
    }

    public string[] CurrencyFullLabels
    {
      get
      {
        return new string[] {"₽", "$", "€", "£", "AED", "SAR", "₼"};
      }
    }

    public string[] KopeckLabels
    {
      get
      {
        return new string[] {"₽", "$", "€", "£", "AED", "SAR", "₼"};
      }
    }

    public string[] CurrencySymbols
    {
      get
      {
        return new string[] {"₽", "$", "€", "£", "AED", "SAR", "₼"};
      }
    }
    

    /// <summary>
    /// A plain field, so it raises no notification; setters set it to true, and only
    /// SetCurrentConfig sets it back to false.
    /// </summary>
    public bool HasChanges;
    
    /// <summary>
    /// Replaces the whole palette with the one stored under the current layout in DarkPallets; when
    /// the layout has no entry, nothing changes and HasChanges is left alone.
    /// </summary>
    public void SetDarkPalette()
    {
      if (_config == null)
        return;
      
      
      LayoutType layouts = _config.VisualConfig?.Layout ?? LayoutType.LAYOUT_1;
      if (VisualConfig.DarkPallets.ContainsKey(layouts))
      {
        this._config.VisualConfig.ColorPalette = VisualConfig.DarkPallets[layouts];
        this.HasChanges = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
      }
    }

    
    /// <summary>
    /// The light counterpart of SetDarkPalette, also run by the Layout setter after each layout
    /// change.
    /// </summary>
    public void SetLightPalette()
    {
      if (_config == null)
        return;

      LayoutType layouts = _config.VisualConfig?.Layout ?? LayoutType.LAYOUT_1;
      if (VisualConfig.LightPallets.ContainsKey(layouts))
      {
        this._config.VisualConfig.ColorPalette = VisualConfig.LightPallets[layouts];
        HasChanges = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
      }
    }

    public void SetCurrentConfig(SSTConfig config)
    {
      // Stored first because the RestaurantGroup lookup below reads the sale point id from the new
      // config, which therefore must not be null.
      this._config = config;
      this.HasChanges = false;
      this.Tables.Clear();
      this.TakeawayTables.Clear();
      this.TakeawayOrderTypes.Clear();
      this.OrderTypes.Clear();
      this.TablesList = new List<Table>();
      
        
      // Only order types with the COMMON or DELIVERY_PICKUP service type are offered, and both
      // lists receive the same set in the same order.
      foreach (OrderType orderType in EntityManager.INSTANCE.GetAllNotDeleted<OrderType>().Select(s => s).Where(w =>
                 w.OrderServiceType == OrderServiceType.COMMON || w.OrderServiceType == OrderServiceType.DELIVERY_PICKUP))
      {
        this.TakeawayOrderTypes.Add(orderType);
        this.OrderTypes.Add(orderType);
      }
      
      
      
      
      // TablesList gets all live tables, Tables leaves out the stored takeaway table and
      // TakeawayTables leaves out the stored default. For example, with tables numbered 1, 2 and
      // 3, default 2 and takeaway 3, the lists become 1 2 3, 1 2 and 1 3.
      if (this._config.SalePointId.HasValue)
      {
        var restaurantGroup = this.RestaurantGroup;
        if (restaurantGroup?.RestaurantSections != null)
        {
          foreach (Table table in restaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted).OrderBy(t => t.Num))
            this.TablesList.Add(table);
          Guid takeawayId = this._config.TakeawayTableId ?? Guid.Empty;
          foreach (Table table in restaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted && t.Id != takeawayId).OrderBy(t => t.Num))
            this.Tables.Add(table);
          Guid defaultId = this._config.DefaultTableId ?? Guid.Empty;
          foreach (Table table in restaurantGroup.RestaurantSections.SelectMany(s => s.Tables).Where(t => !t.Deleted && t.Id != defaultId).OrderBy(t => t.Num))
            this.TakeawayTables.Add(table);
        }
      }
      // Every bound name is announced after the swap so views re-read all values from the new
      // config, including the computed palette and HasActiveTables.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Name)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Code)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Mac)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (LastRevision)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Hostname)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Layout)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Rotation)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyLabel)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyFullLabel)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencyName)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (KopeckLabel)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (CurrencySymbol)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (ColorPalette)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (RestaurantGroup)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Groups)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (DefaultTable)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayTable)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayOrderType)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (Tables)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayTables)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (TakeawayOrderTypes)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (OrderTypes)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (OrderType)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof (HasActiveTables)));
    }

    /// <summary>
    /// Returns the live instance that the setters edit; HasChanges tells whether it was modified
    /// since it was loaded.
    /// </summary>
    public SSTConfig GetCurrentConfig() => this._config;
  }
}
