// Stand-in for the DevExpress TreeList (not the real control): a data-bound tree over a WinForms TreeView. The rows of
// DataSource are linked into a tree by KeyFieldName/ParentFieldName; each node shows the first of Columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class TreeList : UserControl
    {
        private readonly TreeView _view = new TreeView { Dock = DockStyle.Fill, HideSelection = false, Name = "treeView" };
        private readonly Dictionary<TreeNode, TreeListNode> _nodes = new Dictionary<TreeNode, TreeListNode>();
        private IList _dataSource;

        public TreeList()
        {
            Controls.Add(_view);
            _view.DoubleClick += (s, e) => OnDoubleClick(e);
        }

        public string KeyFieldName { get; set; } = "Id";
        public string ParentFieldName { get; set; } = "ParentId";
        public List<string> Columns { get; } = new List<string>();

        public IList DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is IBindingList old)
                    old.ListChanged -= OnListChanged;
                _dataSource = value;
                if (_dataSource is IBindingList list)
                    list.ListChanged += OnListChanged;
                RefreshDataSource();
            }
        }

        public TreeListNodes Nodes => new TreeListNodes(_view.Nodes.Cast<TreeNode>().Select(Wrap).ToList());

        public TreeListNode FocusedNode
        {
            get => _view.SelectedNode == null ? null : Wrap(_view.SelectedNode);
            set => _view.SelectedNode = value?.TreeNode;
        }

        public object GetDataRecordByNode(TreeListNode node) => node?.TreeNode.Tag;

        /// <summary>Builds the nodes anew from DataSource, keeping the focused row.</summary>
        public void RefreshDataSource()
        {
            var focused = _view.SelectedNode?.Tag;
            _view.BeginUpdate();
            _view.Nodes.Clear();
            _nodes.Clear();
            var rows = (_dataSource ?? new object[0]).Cast<object>().ToList();
            var byKey = new Dictionary<object, TreeNode>();
            foreach (var row in rows)
                byKey[Field(row, KeyFieldName)] = new TreeNode { Tag = row };
            foreach (var row in rows)
            {
                var node = byKey[Field(row, KeyFieldName)];
                node.Text = Wrap(node).GetDisplayText(Columns.FirstOrDefault() ?? KeyFieldName);
                var parent = Field(row, ParentFieldName);
                if (parent != null && byKey.TryGetValue(parent, out var parentNode) && parentNode != node)
                    parentNode.Nodes.Add(node);
                else
                    _view.Nodes.Add(node);
            }
            _view.ExpandAll();
            _view.SelectedNode = byKey.Values.FirstOrDefault(n => n.Tag == focused);
            _view.EndUpdate();
        }

        private void OnListChanged(object sender, ListChangedEventArgs e) => RefreshDataSource();

        internal TreeListNode Wrap(TreeNode node)
        {
            if (node == null)
                return null;
            if (!_nodes.TryGetValue(node, out var wrapper))
                _nodes[node] = wrapper = new TreeListNode(this, node);
            return wrapper;
        }

        /// <summary>
        /// Looks up only a public CLR property of the row, so fields that exist just through type
        /// descriptors, such as the columns of a DataView's rows, give null here, though the
        /// DevExpress TreeList binds to them.
        /// </summary>
        internal static object Field(object row, string name) => row.GetType().GetProperty(name)?.GetValue(row);
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> _nodes;
        internal TreeListNodes(List<TreeListNode> nodes) { _nodes = nodes; }
        public int Count => _nodes.Count;
        public TreeListNode this[int index] => _nodes[index];
        public TreeListNode FirstNode => _nodes.FirstOrDefault();
        public TreeListNode LastNode => _nodes.LastOrDefault();
        public IEnumerator<TreeListNode> GetEnumerator() => _nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeListNode
    {
        private readonly TreeList _tree;
        internal TreeListNode(TreeList tree, TreeNode node) { _tree = tree; TreeNode = node; }
        internal TreeNode TreeNode { get; }

        public TreeListNodes Nodes => new TreeListNodes(TreeNode.Nodes.Cast<TreeNode>().Select(_tree.Wrap).ToList());
        public TreeListNode FirstNode => _tree.Wrap(TreeNode.FirstNode);
        public TreeListNode LastNode => _tree.Wrap(TreeNode.LastNode);
        public TreeListNode NextNode => _tree.Wrap(TreeNode.NextNode);
        public TreeListNode PrevNode => _tree.Wrap(TreeNode.PrevNode);
        public TreeListNode ParentNode => _tree.Wrap(TreeNode.Parent);

        /// <summary>The text of the row's field (column) as shown.</summary>
        public string GetDisplayText(string column) => TreeList.Field(TreeNode.Tag, column)?.ToString() ?? "";
    }
}
