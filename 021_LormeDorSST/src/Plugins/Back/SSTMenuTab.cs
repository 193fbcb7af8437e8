using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using Resto.BackApi.Core;
using Resto.Data;
using Resto.Framework.Data;

namespace LormeDor.SST.Plugins.Back
{
    /// <summary>
    /// Back-office tab with the kiosk menu editor.
    /// </summary>
    public class SSTMenuTab : PluginTabPageBase
    {
        public SSTMenuTab(string tabName) : base(tabName)
        {
        }

        public override UserControl CreateControl() => new SSTMenuEditor();
        public override string GetTabPageId() => "SSTMenuTab";

        public override bool LoadData(UserControl control)
        {
            ((SSTMenuEditor)control).Controller.LoadData();
            return true;
        }

        /// <summary>
        /// Unsaved changes are offered for saving first; Cancel keeps the tab open.
        /// </summary>
        public override bool Closed(UserControl control) => ((SSTMenuEditor)control).Controller.CanClose();
    }

    /// <summary>
    /// Menu editor view: the catalogue with check boxes on the left, the kiosk menu tree with its search box on the
    /// right, and the editor's commands below.
    /// </summary>
    internal class SSTMenuEditor : UserControl
    {
        /// <summary>
        /// Nodes are built for all entities first, so a parent is found whatever the sort order;
        /// the order below only decides sibling order.
        /// </summary>
        private readonly TreeView catalogueTree = new TreeView { Name = "catalogueTree", Dock = DockStyle.Fill, CheckBoxes = true };
        private readonly TreeList menuTree = new TreeList { Name = "menuTree", Dock = DockStyle.Fill };
        private readonly Button saveButton = new Button { Name = "saveButton", Text = "Save", AutoSize = true };

        public SSTMenuEditor()
        {
            Controller = new SSTMenuController(this);
            menuTree.Columns.Add("FullName");
            menuTree.DataSource = Controller.Model.TreeItems;
            menuTree.DoubleClick += (s, e) => EditFocused();
            FillCatalogue();

            var addButton = new Button { Name = "addButton", Text = "Add to menu", Dock = DockStyle.Bottom };
            addButton.Click += (s, e) => AddChecked();
            var left = new Panel { Dock = DockStyle.Left, Width = 300 };
            left.Controls.Add(catalogueTree);
            left.Controls.Add(addButton);

            var search = new ExternalHierarchyEditorSearchControl { Name = "search", TreeList = menuTree, Dock = DockStyle.Top };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            buttons.Controls.Add(NewButton("editButton", "Edit", EditFocused));
            buttons.Controls.Add(NewButton("deleteButton", "Delete", () => Controller.DeleteSelectedItems(FocusedItems())));
            buttons.Controls.Add(saveButton);
            buttons.Controls.Add(NewButton("saveCloseButton", "Save and close", () => Controller.SaveData(true)));
            buttons.Controls.Add(NewButton("closeButton", "Close without saving", Controller.CloseWithoutSave));
            saveButton.Click += (s, e) => Controller.SaveData(false);
            saveButton.Enabled = false;
            // Any model property change re-reads IsChanged, so Save is enabled only while there
            // are unsaved changes.
            Controller.Model.PropertyChanged += (s, e) => saveButton.Enabled = Controller.Model.IsChanged;

            // WinForms docks the last added control first, so menuTree, added first, fills what is
            // left; the splitter is added before the left panel so it sits just right of it.
            Controls.Add(menuTree);
            Controls.Add(search);
            Controls.Add(buttons);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(left);
        }

        public SSTMenuController Controller { get; }

        private static Button NewButton(string name, string text, Action click)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// Product groups nest by their parent; products sit under their group.
        /// </summary>
        private void FillCatalogue()
        {
            var entities = EntityManager.INSTANCE.GetAllNotDeleted<ProductTreeEntity>();
            // ToDictionary throws on two entities with the same Id. Products show their number
            // after the name, e.g. "Tea (12)".
            var nodes = entities.ToDictionary(e => e.Id, e => new TreeNode(e is Product ? $"{e.Name} ({e.Num})" : e.Name.ToString()) { Tag = e });
            // Groups come before products, then by name, so under each parent groups are listed
            // first.
            foreach (var entity in entities.OrderBy(e => e is Product).ThenBy(e => e.Name.ToString()))
            {
                // An entity whose parent is not loaded, or whose parent is a product rather than a
                // group, is placed at the root.
                if (nodes.TryGetValue(entity.ParentId, out var parent) && parent.Tag is ProductGroup)
                    parent.Nodes.Add(nodes[entity.Id]);
                else
                    catalogueTree.Nodes.Add(nodes[entity.Id]);
            }
            catalogueTree.ExpandAll();
        }

        private void AddChecked()
        {
            // The walk visits children too, so a checked group and its checked products are all
            // sent; boxes are cleared only after the controller call returns.
            var checkedNodes = All(catalogueTree.Nodes).Where(n => n.Checked).ToList();
            Controller.AddSelectedProductsAndGroups(checkedNodes.Select(n => (ProductTreeEntity)n.Tag).ToList());
            checkedNodes.ForEach(n => n.Checked = false);
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>
        /// Only the focused node is used, so Delete acts on at most one item; with no focus it
        /// passes an empty list.
        /// </summary>
        private IList<ExternalHierarchyTreeItem> FocusedItems() =>
            menuTree.FocusedNode == null
                ? new List<ExternalHierarchyTreeItem>()
                : new List<ExternalHierarchyTreeItem> { (ExternalHierarchyTreeItem)menuTree.GetDataRecordByNode(menuTree.FocusedNode) };

        private void EditFocused()
        {
            if (menuTree.FocusedNode != null)
            {
                Controller.EditNode((ExternalHierarchyTreeItem)menuTree.GetDataRecordByNode(menuTree.FocusedNode));
            }
        }
    }
}
