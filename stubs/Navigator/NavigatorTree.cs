// Stand-in for the host's navigator tree: a TreeView built from the navigator nodes of instruments. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// Shows navigator nodes (their elements, children and selection), offers their commands in a context
    /// menu, starts drags from nodes with a drag data provider and passes drags over a node on to it. The
    /// nodes report their changes through the sinks the tree sets on them.
    /// </summary>
    public class NavigatorTree : TreeView
    {
        private TreeNode dragNode;
        private bool syncing;

        public NavigatorTree()
        {
            this.DrawMode = TreeViewDrawMode.OwnerDrawText;
            this.AllowDrop = true;
            this.HideSelection = false;
            this.ShowNodeToolTips = true;
            this.ItemHeight = 20;
        }

        /// <summary>The navigator node a tree node shows, or null.</summary>
        public static INavigatorInfo InfoOf(TreeNode node) => (node?.Tag as NodeLink)?.Info;

        public TreeNode AddRoot(INavigatorInfo info)
        {
            TreeNode node = this.CreateNode(info);
            this.Nodes.Add(node);
            this.ApplyExpanded(node);
            return node;
        }

        /// <summary>The tree node that shows info, or null.</summary>
        public TreeNode FindNode(INavigatorInfo info) => FindNode(this.Nodes, info);

        /// <summary>The menu of the node's commands.</summary>
        public ContextMenuStrip GetContextMenu(TreeNode node)
        {
            var menu = new ContextMenuStrip();
            INavigatorInfo info = InfoOf(node);
            if (info != null)
            {
                foreach (NavigatorCommand command in info.Commands)
                {
                    var item = new ToolStripMenuItem(command.Text) { Enabled = command.IsEnabled };
                    item.Click += (s, e) => command.Execute();
                    menu.Items.Add(item);
                }
            }
            return menu;
        }

        /// <summary>The drag data of the node: each format of its provider, filled by the provider; null without provider.</summary>
        public DataObject CreateDragData(TreeNode node) => CreateDragData(InfoOf(node)?.DragDataProvider);

        /// <summary>The drag data of a provider: each of its formats, filled by it; null without provider or data.</summary>
        public static DataObject CreateDragData(IDragDataProvider provider)
        {
            if (provider == null)
            {
                return null;
            }
            var data = new DataObject();
            foreach (string format in provider.GetSupportedDragFormats())
            {
                IDragDataMerger merger = provider.CreateDragDataMerger(format);
                if (merger != null)
                {
                    provider.InsertDragData(merger);
                    merger.SetData(data);
                }
            }
            return data.GetFormats().Length > 0 ? data : null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ClearSinks(this.Nodes);
            }
            base.Dispose(disposing);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            INavigatorInfo info = InfoOf(e.Node);
            if (this.syncing || info == null)
            {
                return;
            }
            this.syncing = true;
            try
            {
                if (ModifierKeys == Keys.Control)
                {
                    info.AddToSelection();
                }
                else
                {
                    info.Select();
                }
            }
            finally
            {
                this.syncing = false;
            }
            this.Invalidate();
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Right)
            {
                this.SelectedNode = e.Node;
                ContextMenuStrip menu = this.GetContextMenu(e.Node);
                if (menu.Items.Count > 0)
                {
                    menu.Show(this, e.Location);
                }
            }
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            DataObject data = this.CreateDragData(e.Item as TreeNode);
            if (data != null)
            {
                this.DoDragDrop(data, DragDropEffects.Link | DragDropEffects.Copy);
            }
        }

        protected override void OnDragEnter(DragEventArgs e) => this.DragOverNode(e);

        protected override void OnDragOver(DragEventArgs e) => this.DragOverNode(e);

        protected override void OnDragLeave(EventArgs e)
        {
            InfoOf(this.dragNode)?.OnDragLeave(e);
            this.dragNode = null;
            base.OnDragLeave(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            TreeNode node = this.NodeAtScreen(e);
            if (node != this.dragNode)
            {
                this.DragOverNode(e);
            }
            InfoOf(node)?.OnDragDrop(e);
            this.dragNode = null;
            base.OnDragDrop(e);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            INavigatorInfo info = InfoOf(e.Node);
            if (info == null || e.Bounds.IsEmpty)
            {
                e.DrawDefault = true;
                return;
            }
            NavigatorItemState state = NavigatorItemState.None;
            if ((e.State & TreeNodeStates.Selected) != 0 || info.IsSelected)
            {
                state |= NavigatorItemState.Selected;
            }
            if (info.IsAlert)
            {
                state |= NavigatorItemState.Alert;
            }
            int width = info.Elements.Sum(element => element.NecessaryWidth + 3);
            if ((state & NavigatorItemState.Selected) != 0)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.X, e.Bounds.Y, width, e.Bounds.Height);
            }
            int x = e.Bounds.X;
            foreach (NavigatorItemElement element in info.Elements)
            {
                int w = element.NecessaryWidth;
                int h = element is NavigatorItemImageElement ? Math.Min(16, e.Bounds.Height) : e.Bounds.Height;
                element.Bounds = new Rectangle(x, e.Bounds.Y + (e.Bounds.Height - h) / 2, w, h);
                element.Draw(e.Graphics, state);
                x += w + 3;
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, INavigatorInfo info)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = InfoOf(node) == info ? node : FindNode(node.Nodes, info);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // The node's text: its text elements, padded with spaces so the tree gives room for its images.
        private static string TextOf(INavigatorInfo info)
        {
            string text = string.Join(" ", info.Elements.OfType<NavigatorItemTextElement>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
            int imageWidth = info.Elements.Where(element => !(element is NavigatorItemTextElement)).Sum(element => element.NecessaryWidth + 3);
            return text + new string(' ', imageWidth / 3 + 2);
        }

        private TreeNode CreateNode(INavigatorInfo info)
        {
            var node = new TreeNode();
            var link = new NodeLink(this, node, info);
            node.Tag = link;
            this.UpdateNode(node);
            info.SetNotificationSink(link);
            info.Children?.SetNotificationSink(link);
            this.AddChildren(node);
            return node;
        }

        private void AddChildren(TreeNode node)
        {
            INavigatorInfos children = InfoOf(node).Children;
            if (children == null)
            {
                return;
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] != null)
                {
                    node.Nodes.Add(this.CreateNode(children[i]));
                }
            }
        }

        private void ApplyExpanded(TreeNode node)
        {
            if (InfoOf(node).Children?.Expanded ?? false)
            {
                node.Expand();
            }
            foreach (TreeNode child in node.Nodes)
            {
                this.ApplyExpanded(child);
            }
        }

        private void UpdateNode(TreeNode node)
        {
            INavigatorInfo info = InfoOf(node);
            node.Text = TextOf(info);
            node.ToolTipText = info.Elements.Select(element => element.ToolTipText).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? string.Empty;
        }

        // The nodes no longer shown report to no tree.
        private void ClearSinks(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                this.ClearSinks(node.Nodes);
                InfoOf(node).SetNotificationSink(null);
                InfoOf(node).Children?.SetNotificationSink(null);
            }
        }

        private void RebuildChildren(TreeNode node)
        {
            this.BeginUpdate();
            this.ClearSinks(node.Nodes);
            node.Nodes.Clear();
            this.AddChildren(node);
            this.ApplyExpanded(node);
            this.EndUpdate();
            this.SyncSelection(node);
        }

        // Puts the tree selection on the first node under start whose navigator node is selected.
        private void SyncSelection(TreeNode start)
        {
            if (this.syncing)
            {
                return;
            }
            TreeNode selected = InfoOf(start).IsSelected ? start : start.Nodes.Cast<TreeNode>().FirstOrDefault(n => InfoOf(n).IsSelected);
            if (selected != null && this.SelectedNode != selected)
            {
                this.syncing = true;
                this.SelectedNode = selected;
                this.syncing = false;
            }
            this.Invalidate();
        }

        private TreeNode NodeAtScreen(DragEventArgs e) => this.GetNodeAt(this.PointToClient(new Point(e.X, e.Y)));

        private void DragOverNode(DragEventArgs e)
        {
            TreeNode node = this.NodeAtScreen(e);
            if (node != this.dragNode)
            {
                InfoOf(this.dragNode)?.OnDragLeave(EventArgs.Empty);
                this.dragNode = node;
                e.Effect = DragDropEffects.None;
                InfoOf(node)?.OnDragEnter(e);
            }
            else if (node != null)
            {
                InfoOf(node).OnDragOver(e);
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>The sink of one tree node: content, selection and child-list changes of its navigator node.</summary>
        private sealed class NodeLink : INavigatorInfoCallback, INavigatorInfosCallback
        {
            private readonly NavigatorTree tree;
            private readonly TreeNode node;

            public NodeLink(NavigatorTree tree, TreeNode node, INavigatorInfo info)
            {
                this.tree = tree;
                this.node = node;
                this.Info = info;
            }

            public INavigatorInfo Info { get; }

            public void OnContentChanged()
            {
                this.tree.UpdateNode(this.node);
                this.tree.Invalidate();
            }

            public void OnSelectionStateChanged() => this.tree.SyncSelection(this.node);

            public void OnCollectionChanged() => this.tree.RebuildChildren(this.node);
        }
    }
}
