using System;
using System.Collections.Generic;

// Joined from 021 Data/DTO/SSTHierarchy.cs (HierarchicalMenuItem renamed, Order and SecondName added): the kiosk
// menu tree 008 builds and 009's MenuExtensions reads.
namespace LormeDor.Plugin.Front.SmartKiosk.DTOs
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
        public string Code { get; set; }
        public Guid? PID { get; set; }
        public bool IsProduct { get; set; } = true;
        public int Order { get; set; }
        public string SecondName { get; set; }
    }
}
