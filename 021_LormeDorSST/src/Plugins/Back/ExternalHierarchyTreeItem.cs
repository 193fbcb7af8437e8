/*
 * Data items for a tree, each linked to its parent through ParentId, with one subclass holding a
 * Product and another holding a ProductGroup.
 */
using System;
using Resto.Data;

namespace LormeDor.SST.Plugins.Back
{
    public abstract class ExternalHierarchyTreeItem
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public string FullName { get; set; }

        public string ProductName { get; set; }
    }

    public class ExternalHierarchyTreeItemProduct : ExternalHierarchyTreeItem
    {
        public Product Product { get; set; }
    }

    public class ExternalHierarchyTreeItemGroup : ExternalHierarchyTreeItem
    {
        public ProductGroup Group { get; set; }
    }
}
