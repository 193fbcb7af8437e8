using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using Newtonsoft.Json;
using System;
using System.Linq;

// Joined from 021 Data/DTO/SSTConfig.cs with the newer VisualConfig/WorkingState (008/009).
namespace LormeDor.SST.Data.DTO
{
    /// <summary>
    /// One kiosk's settings. Only VisualConfig is renamed in JSON, and the other members keep their
    /// C# names.
    /// </summary>
    public class SSTConfig
    {
        public Guid Id { get; set; }
        public string Hostname { get; set; }
        public string MAC { get; set; }
        public string Code { get; set; }
        public WorkingState Mode { get; set; }
        public Guid? SalePointId { get; set; }
        public string Name { get; set; }
        public bool PrintReports { get; set; }
        public WorkingState[] WorkingModes { get; set; }
        /// <summary>
        /// The JSON name is "visualConfig"; every other member is written under its C# name.
        /// </summary>
        [JsonProperty("visualConfig")]
        public VisualConfig VisualConfig { get; set; } = new VisualConfig();
        public Guid? DefaultTableId { get; set; }
        public Guid? TakeawayTableId { get; set; }
        public Guid? TakeawayOrderTypeId { get; set; }
        public Guid? OrderTypeId { get; set; }
        public DateTime? LastRevision { get; set; }

        /// <summary>
        /// Member-by-member equality. An exception thrown by any check makes it return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;
                var config2 = obj as SSTConfig;
                if (config2 == null) return false;
                var idCheck = Id == config2.Id;
                var hostnamecheck = Hostname == config2.Hostname;
                var MACcheck = MAC == config2.MAC;
                var codecheck = Code == config2.Code;
                var modecheck = Mode == config2.Mode;
                var checksalepoint = SalePointId == config2.SalePointId;
                var namecheck = Name == config2.Name;
                var printcheck = PrintReports == config2.PrintReports;
                // This compares the array elements in order.
                var listcheck = WorkingModes == config2.WorkingModes ||
                    (WorkingModes != null && config2.WorkingModes != null && WorkingModes.SequenceEqual(config2.WorkingModes));
                // A null VisualConfig on this side throws, which the catch turns into false, so
                // two configs that both lack it are never equal.
                var visualcheck = VisualConfig.Equals(config2.VisualConfig);
                var defaultcheck = DefaultTableId == config2.DefaultTableId;
                var takeawaytablecheck = TakeawayTableId == config2.TakeawayTableId;
                var takeawaycheck = TakeawayOrderTypeId == config2.TakeawayOrderTypeId;
                var OrderTypecheck = OrderTypeId == config2.OrderTypeId;
                // DateTime equality compares ticks only, so the same ticks in local and UTC kinds
                // count as equal.
                var checkdatetime = LastRevision == config2.LastRevision;
                // Every check is computed before they are combined, so an exception in any of them
                // makes the result false.
                return idCheck && hostnamecheck && MACcheck && codecheck && modecheck && checksalepoint && namecheck && 
                    printcheck && listcheck && visualcheck && defaultcheck && takeawaytablecheck && takeawaycheck && checkdatetime && OrderTypecheck;
            }
            catch(Exception e)
            {
                return false;
            }
        }
    }
}
