using System;
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    /// <summary>
    /// Flat list of menu tree nodes. Parent links sit in each item's PID, not in nesting.
    /// </summary>
    public class SSTHierarchy
    {
        public List<HierarchyMenuItem> Items { get; set; } = new List<HierarchyMenuItem>();
        public DateTime? LastRevision { get; set; }
    }

    public class HierarchyMenuItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SecondName { get; set; }
        public string Code { get; set; }
        public Guid? PID { get; set; }
        public bool IsProduct { get; set; } = true;
    }

    /// <summary>
    /// The kiosk menu as the back office stores it under "SSTMenu": product numbers and group ids.
    /// </summary>
    public class SettingsMenu
    {
        public List<string> Products { get; set; } = new List<string>();
        public List<Guid> ProductGroups { get; set; } = new List<Guid>();
        public DateTime? LastRevision { get; set; }
    }
}
