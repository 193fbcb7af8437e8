using System;
using System.Collections.Generic;

// The SmartKiosk settings kept in the plugin-storage HTTP store and in the host plugin settings, shared by the
// front (008) and back-office (009) plugins; members as their callers use them.
namespace SST.Data.Menu
{
    /// <summary>The organisation this SmartKiosk install belongs to (plugin setting "SKRegistration").</summary>
    public class SKRegistration
    {
        public Guid? CompanyId { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>The store's answer: the data itself is JSON inside the RawData string.</summary>
    public class SettingsResponse
    {
        public string RawData { get; set; }
    }

    /// <summary>The kiosk menu ("SKMenu"): groups with their parent group and products.</summary>
    public class SettingsMenu
    {
        public List<KioskHierarchy> KioskHierarchy { get; set; } = new List<KioskHierarchy>();
        public DateTime? LastRevision { get; set; }
    }

    public class KioskHierarchy
    {
        public Guid GroupId { get; set; }
        public Guid? ParrentGroupId { get; set; }
        public List<Guid> Products { get; set; } = new List<Guid>();
    }

    public enum AutoAddingDishType
    {
        None = 0,
        ForTheWholeOrder = 1,
        ForDish = 2
    }

    /// <summary>A dish added to kiosk orders automatically (per order, or per dish).</summary>
    public class SKAutoAddingDish
    {
        public int Id { get; set; }
        public Guid AddingDishId { get; set; }
        public Guid? AddingDishSizeId { get; set; }
        public Guid? DishId { get; set; }
        public bool? ForEveryDish { get; set; }
        public AutoAddingDishType Type { get; set; }
        public decimal Amount { get; set; }
    }
}

namespace LormeDor.Plugin.Front.SmartKiosk.Menu
{
    using global::SST.Data.Menu;

    /// <summary>The organisation-wide kiosk settings ("SKGeneralSettings").</summary>
    public class SKGeneralSettings
    {
        public List<SKAutoAddingDish> AutoAddingDishes { get; set; } = new List<SKAutoAddingDish>();
        public Guid? PromoDishId { get; set; }
        public List<string> AutoRefreshTime { get; set; } = new List<string>();
        public List<SKProductSettings> ProductSettings { get; set; } = new List<SKProductSettings>();
    }

    public class SKProductSettings
    {
        public Guid ProductId { get; set; }
        public List<SKSizeSettings> SizeSettings { get; set; } = new List<SKSizeSettings>();
    }

    public class SKSizeSettings
    {
        public Guid SizeId { get; set; }
        public string SizeName { get; set; }
        public bool IsVisible { get; set; }
    }
}
