/*
 * Finds the next tree list node whose FullName column text contains the search string, ignoring
 * case, and focuses it. Changing the search text searches forward and may keep the focused node,
 * while Next and Previous skip past it. Each search walks the tree, wraps back to the roots and
 * stops after coming full circle to its starting node. SetTextColor reports whether a match was
 * found.
 */
using System;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Resto.Framework.Common;
using Resto.UI.Common;

namespace LormeDor.SST.Plugins.Back
{
    internal class ExternalHierarchyEditorSearchControl : RestoSearchControl
    {
        /// <summary>
        /// Must be assigned before any search runs, since Search reads it without a null check.
        /// </summary>
        public TreeList TreeList { get; set; }

        protected override void RefreshNavigation()
        {
            base.RefreshNavigation();

            if (SearchString.IsNullOrWhiteSpace())
                return;

            // Passing true lets the focused node stay selected when it still matches the new text.
            SearchForward(true);
        }

        private void SearchForward(bool acceptCurrent)
        {
            Search(acceptCurrent, nodes => nodes.FirstNode, node => node.FirstNode, node => node.NextNode);
        }

        protected override void Previous()
        {
            base.Previous();

            Search(false, nodes => nodes.LastNode, node => node.LastNode, node => node.PrevNode);
        }

        /// <summary>
        /// firstNode picks the root to start from or wrap to, firstChildNode the child to descend
        /// into, and nextNode the sibling to move to. Previous passes the last-child and
        /// previous-sibling versions to walk the other way.
        /// </summary>
        private void Search(bool acceptCurrent, Func<TreeListNodes, TreeListNode> firstNode, Func<TreeListNode, TreeListNode> firstChildNode, Func<TreeListNode, TreeListNode> nextNode)
        {
            // With an empty tree, node is null and the loop never runs, so the text color is left
            // unchanged.
            var node = TreeList.FocusedNode ?? firstNode(TreeList.Nodes);
            var visited = node;

            while (node != null)
            {
                if (CheckNode(node, SearchString))
                {
                    if (acceptCurrent || node != visited)
                    {
                        TreeList.FocusedNode = node;
                        SetTextColor(true);

                        return;
                    }
                    else
                    {
                        // When acceptCurrent is false, a match on the starting node is passed over
                        // and the walk goes on.
                        acceptCurrent = true;
                    }
                }

                if (node.Nodes.Count > 0)
                {
                    node = firstChildNode(node);
                }
                else if (nextNode(node) != null)
                {
                    node = nextNode(node);
                }
                else
                {
                    if (node.ParentNode != null)
                    {
                        // Climbs until an ancestor has a following sibling. For example, if the
                        // last leaf under root A has no sibling, the walk climbs to A and then
                        // moves to A's next root sibling.
                        while (node.ParentNode != null && nextNode(node.ParentNode) == null)
                            node = node.ParentNode;

                        node = node.ParentNode != null ? nextNode(node.ParentNode) : null;
                    }
                    else
                    {
                        node = null;
                    }
                }

                if (node == null)
                {
                    // Running off the end wraps the walk back to the first root.
                    node = firstNode(TreeList.Nodes);
                }

                // Getting back to the start means a full cycle found no other match.
                if (node == visited)
                {
                    SetTextColor(false);

                    return;
                }
            }
        }

        private static bool CheckNode(TreeListNode currentNode, string searchString)
        {
            return currentNode.GetDisplayText("FullName").ToLower().Contains(searchString.ToLower());
        }

        protected override void Next()
        {
            base.Next();

            SearchForward(false);
        }
    }
}
