/*
 * Configuration record holding identity, host and MAC, working modes, sale point, table and order
 * type ids, and visual settings. Records are compared by value. Equals checks every property,
 * checks the visual settings through VisualConfig's own Equals, and returns false for null, for a
 * different type, or for any exception thrown while comparing.
 */
using System;
using System.Linq;
using LormeDor.SST.Plugins.Back.Data.DTO;
using LormeDor.SST.Plugins.Back.Enums;
using Newtonsoft.Json;

namespace LormeDor.SST.Data.DTO
{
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
        public Guid? DefaultTableId { get; set; }
        public Guid? TakeawayTableId { get; set; }
        public Guid? TakeawayOrderTypeId { get; set; }
        public Guid? OrderTypeId { get; set; }
        public DateTime? LastRevision { get; set; }

        /// <summary>
        /// Starts as a new VisualConfig, so Equals can call VisualConfig.Equals with no null check.
        /// If null is set here later, that call throws and the catch turns it into false.
        /// </summary>
        [JsonProperty("visualConfig")]
        public VisualConfig VisualConfig { get; set; } = new VisualConfig();

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                // The as cast yields null for any other type, so such objects compare unequal. A
                // subclass of SSTConfig still passes the cast.
                var box = obj as SSTConfig;

                if (box == null)
                {
                    return false;
                }

                bool idEqual = Id == box.Id;
                // Strings compare by value with ==, and two null strings count as equal.
                bool hostnameEqual = Hostname == box.Hostname;
                bool macEqual = MAC == box.MAC;
                bool codeEqual = Code == box.Code;
                bool modeEqual = Mode == box.Mode;
                // The nullable ids use lifted ==, so two nulls are equal and a null against a
                // value is not.
                bool salePointIdEqual = SalePointId == box.SalePointId;
                bool nameEqual = Name == box.Name;
                bool printReportsEqual = PrintReports == box.PrintReports;
                // Arrays are compared element by element, so two separately built arrays with the
                // same modes count as equal.
                bool workingModesEqual = WorkingModes == box.WorkingModes ||
                                         (WorkingModes != null && box.WorkingModes != null &&
                                          WorkingModes.SequenceEqual(box.WorkingModes));
                bool visualConfigEqual = VisualConfig.Equals(box.VisualConfig);
                bool defaultTableIdEqual = DefaultTableId == box.DefaultTableId;
                bool takeawayTableIdEqual = TakeawayTableId == box.TakeawayTableId;
                bool takeawayTypeIdEqual = TakeawayOrderTypeId == box.TakeawayOrderTypeId;
                bool typeIdEqual = OrderTypeId == box.OrderTypeId;
                // DateTime equality compares ticks only, so two revisions with the same ticks but
                // a different Kind still match.
                bool revisionEqual = LastRevision == box.LastRevision;

                // Every flag is computed before this && chain. A comparison that throws therefore
                // sends the whole call into the catch, even if an earlier field already differed.
                return idEqual &&
                       hostnameEqual &&
                       macEqual &&
                       codeEqual &&
                       modeEqual &&
                       salePointIdEqual &&
                       nameEqual &&
                       printReportsEqual &&
                       workingModesEqual &&
                       visualConfigEqual &&
                       defaultTableIdEqual &&
                       takeawayTableIdEqual &&
                       takeawayTypeIdEqual &&
                       revisionEqual &&
                       typeIdEqual;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
