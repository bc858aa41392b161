/*
 * Shows map files as a tree of FileTreeNode items with sync-state marks, selection colouring and
 * conflict-resolution buttons. LoadWithMaps first calls Clear to show the loading indicator, then
 * on the UI dispatcher builds one root per MapModel through the recursive LoadTreeNode and binds
 * the roots as the tree's ItemsSource. Selection changes from the tree recolour nodes and raise
 * SelectionChanged, while Select and Unselect drive the selection from code. Lookups by identifier
 * walk the bound roots depth-first. The RunInTests property gates the cloud/local name suffixes,
 * the hover conflict buttons and the ConflictHandleEvent raised by those buttons.
 */
using RensaTro.Data;
using ELLEDEX.Business.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// Interaction logic for SyncFilelistView.xaml
    /// </summary>
    public partial class SyncFilelistView : Border
    {
        /// <summary>
        /// Signature for SelectionChanged; receives the single newly selected node's MapModel and
        /// this view.
        /// </summary>
        public delegate void SelectionChangedEvent(MapModel mapModel, SyncFilelistView listView);
        /// <summary>
        /// Raised by TreeView_OnSelecting only when exactly one FileTreeNode is being selected;
        /// Select does not raise it directly.
        /// </summary>
        public SelectionChangedEvent SelectionChanged;
        /// <summary>
        /// Backed by RunInTestProperty (default false); when false, CreateNewNode adds no name
        /// suffix and the hover and conflict-button handlers return at once.
        /// </summary>
        public bool RunInTests
        {
            get => (bool)GetValue(RunInTestProperty);
            set => SetValue(RunInTestProperty, value);
        }

        /// <summary>
        /// Flattens the tree by collecting what GetAllTreeNodes returns for each root item; a new
        /// list is built on every read, so Select pays a full walk per call.
        /// </summary>
        public List<FileTreeNode> Nodes
        {
            get
            {
                List<FileTreeNode> nodes = new List<FileTreeNode>();
                foreach (FileTreeNode item in treeView.Items)
                {
                    nodes.AddRange(item.GetAllTreeNodes());
                }
                return nodes;
            }
        }

        public SyncFilelistView()
        {
            InitializeComponent();
            this.treeView.OnSelecting += TreeView_OnSelecting;
            treeView.ItemEnter += TreeView_ItemEnter;
            treeView.ItemLeave += TreeView_ItemLeave;
        }

        /// <summary>
        /// Runs before the tree applies a selection change: unselected nodes go back to their
        /// DefaultFontColor and newly selected nodes turn white.
        /// </summary>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            var nodes = new List<FileTreeNode>();
            if (e.ItemsToUnSelect != null)
            {
                foreach (var item in e.ItemsToUnSelect)
                {
                    if (item is FileTreeNode fileNode)
                    {
                        fileNode.FontColor = fileNode.DefaultFontColor;
                    }
                }
            }
            if (e.ItemsToSelect != null)
            {
                foreach (var item in e.ItemsToSelect)
                {
                    if (item is FileTreeNode)
                    {
                        var node = item as FileTreeNode;
                        node.FontColor = Colors.White.ToString();
                        nodes.Add(node);
                    }
                }
            }
            // Only a change that selects exactly one file raises SelectionChanged; a multi-select
            // or a pure deselection raises nothing.
            if (nodes.Count == 1)
            {
                MapModel mapModel = nodes.FirstOrDefault().MapModel;
                SelectionChanged?.Invoke(mapModel, this);
            }
        }
        /// <summary>
        /// Colours every currently selected FileTreeNode with the black colour name, then clears
        /// the selection by passing an empty list.
        /// </summary>
        public void Unselect()
        {
            foreach (var item in treeView.SelectedItems)
            {
                if (item is FileTreeNode fileNode)
                {
                    fileNode.FontColor = System.ConsoleColor.Black.ToString();
                }
            }
            treeView.SelectItems(new List<FileTreeNode>());
        }
        /// <summary>
        /// Selects one node whose MapModel identifier equals the given one; does nothing for a null
        /// model or when nothing matches.
        /// </summary>
        public void Select(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            foreach (var item in Nodes)
            {
                FileTreeNode node = item;
                if (item != null && node.MapModel.identifier.Equals(mapModel.identifier))
                {
                    nodes.Add(node);
                }
            }
            // The same identifier may appear in several places, so a match whose ParentId equals
            // the model's ParentId wins; otherwise the first match in Nodes order is used.
            if (nodes.Count > 0)
            {
                FileTreeNode node = null;
                if (!string.IsNullOrEmpty(mapModel.ParentId))
                {
                    node = nodes.FirstOrDefault((p) => { return mapModel.ParentId.Equals(p.MapModel.ParentId); });
                }
                if (node == null)
                {
                    node = nodes.FirstOrDefault();
                }
                if (node != null)
                {
                    node.FontColor = System.ConsoleColor.White.ToString();
                    treeView.SelectItems(new List<FileTreeNode>() { node });
                }
            }
        }
        /// <summary>
        /// Marshals to the UI thread so callers may run on any thread; nulling ItemsSource before
        /// assigning an empty list makes the tree drop its old items.
        /// </summary>
        public void Clear()
        {
            // Leaves the view in the loading state, with tree and empty-content tip both hidden,
            // until LoadWithMaps shows one of them.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                treeView.ItemsSource = null;
                treeView.ItemsSource = new List<FileTreeNode>();
                treeView.Visibility = Visibility.Hidden;
                noContentTips.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
            }));
        }
        /// <summary>
        /// Rebuilds the whole tree from the given models; Clear runs first so the loading indicator
        /// shows during the build.
        /// </summary>
        public void LoadWithMaps(List<MapModel> mapModels)
        {
            Clear();
            try
            {
                // Null or empty input swaps the loading indicator for the no-content tip and
                // leaves the tree hidden.
                if (mapModels == null || mapModels.Count <= 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.noContentTips.Visibility = Visibility.Visible;
                        loading.Visibility = Visibility.Hidden;
                    }));
                    return;
                }
                List<FileTreeNode> nodes = new List<FileTreeNode>();
                // Nodes are created on the dispatcher thread because they are bound to the tree;
                // each root comes from LoadTreeNode with a null parent.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (MapModel item in mapModels)
                    {
                        FileTreeNode node = LoadTreeNode(null, item);
                        nodes.Add(node);
                    }
                    treeView.Visibility = Visibility.Visible;
                    loading.Visibility = Visibility.Hidden;
                    this.treeView.ItemsSource = null;
                    this.treeView.ItemsSource = nodes;
                }));
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Builds the node for mapModel, attaches it under parentNode, sets its state mark, then
        /// recurses into ChildFileModels; returns the node, or null for a null model.
        /// </summary>
        public FileTreeNode LoadTreeNode(FileTreeNode parentNode, MapModel mapModel, Dictionary<string, string> knowledgeMapIDs = null, int index = -1)
        {
            if (mapModel == null)
            {
                return null;
            }
            var node = CreateNewNode(mapModel);
            node.AllowDrag = false;
            node.AllowDrop = false;
            node.AllowInsert = false;
            // A node is marked as knowledge only when its Identifier is a key of knowledgeMapIDs;
            // the dictionary is passed unchanged to every child.
            if (knowledgeMapIDs != null && knowledgeMapIDs.Count > 0 && knowledgeMapIDs.Keys.Contains(mapModel.Identifier))
            {
                node.IsKnowledge = Visibility.Visible;
            }
            // A negative index appends to the parent's children; any other value inserts at that
            // position. Children in the recursion below always append.
            if (index < 0)
            {
                AddNodeToNodeTree(parentNode, mapModel, node);
            }
            else
            {
                AddNodeToNodeTree(parentNode, mapModel, node, index);
            }
            // Branches are checked in order and only the first matching one applies: conflict
            // flag, local conflict copy, cloud conflict copy, modify time, upload time, then none.
            if (node.MapModel.IsConflictFile)
            {
                node.SetFileState(FileTreeNode.FileMarkState.Conflict);
                node.SetParentFileState(FileTreeNode.FileMarkState.Conflict);
            }
            else if (node.MapModel.ConflictFile != null)
            {
                node.TipContent = "冲突文件，此文件为本地文件";
                node.TipEnable = true;
                node.SetExpand(false);
            }
            else if (node.MapModel.ConflictOriginalFile != null)
            {
                node.SetFileState(FileTreeNode.FileMarkState.Conflict);
                node.SetParentFileState(FileTreeNode.FileMarkState.Conflict);
                node.TipContent = "冲突文件，此文件来自云端";
                node.TipEnable = true;
                node.SetExpand(false);
            }
            else if (!string.IsNullOrEmpty(node.MapModel.ModifyTime))
            {
                // Example: a ModifyPriority whose int value is 2 marks this node and its parents
                // Modified, while 0 or 1 marks only this node Upload.
                if ((int)node.MapModel.ModifyPriority > 1)
                {
                    node.SetFileState(FileTreeNode.FileMarkState.Modified);
                    node.SetParentFileState(FileTreeNode.FileMarkState.Modified);
                }
                else
                {
                    node.SetFileState(FileTreeNode.FileMarkState.Upload);
                }
            }
            else if (!string.IsNullOrEmpty(node.MapModel.UploadTime))
            {
                node.SetFileState(FileTreeNode.FileMarkState.Upload);
            }
            else
            {
                node.SetFileState(FileTreeNode.FileMarkState.None);
            }
            foreach (var item in mapModel.ChildFileModels)
            {
                LoadTreeNode(node, item, knowledgeMapIDs);
            }
            return node;
        }
        /// <summary>
        /// Links node under parentNode, but only when every argument is non-null and the model has
        /// a ParentFileModel; root nodes are not linked here and reach the tree through
        /// LoadWithMaps' ItemsSource.
        /// </summary>
        protected void AddNodeToNodeTree(FileTreeNode parentNode, MapModel mapModel, FileTreeNode node, int index = -1)
        {
            if (treeView == null || mapModel == null || node == null || parentNode == null)
            {
                return;
            }
            if (mapModel.ParentFileModel != null)
            {
                if (parentNode == null)
                {
                    return;
                }
                node.Parent = parentNode;
                if (index < 0)
                {
                    parentNode.Children.Add(node);
                }
                else
                {
                    parentNode.Children.Insert(index, node);
                }
            }
        }
        /// <summary>
        /// Wraps mapModel in a new FileTreeNode; in RunInTests mode the display name gets a suffix
        /// telling cloud files from local ones.
        /// </summary>
        public FileTreeNode CreateNewNode(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return null;
            }
            FileTreeNode node = new FileTreeNode(mapModel, null);
            if (RunInTests)
            {
                if (mapModel.IsCloudFile)
                {
                    node.Name += "(云)";
                }
                else
                {
                    node.Name += "(本)";
                }
            }
            return node;
        }
        /// <summary>
        /// Searches each bound root depth-first, parent before children, and returns the first node
        /// whose Identifier equals id, or null for an empty id or no match.
        /// </summary>
        public FileTreeNode GetTreeNode(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            foreach (FileTreeNode item in treeView.Items)
            {
                FileTreeNode node = GetTreeNode(item as FileTreeNode, id);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }
        /// <summary>
        /// Recursive step; expects a non-null node with a non-null MapModel, since it reads
        /// MapModel.Identifier straight away.
        /// </summary>
        private FileTreeNode GetTreeNode(FileTreeNode node, string id)
        {
            if (node.MapModel.Identifier.Equals(id))
            {
                return node;
            }
            foreach (FileTreeNode item in node.Children)
            {
                FileTreeNode node1 = GetTreeNode(item, id);
                if (node1 != null)
                {
                    return node1;
                }
            }
            return null;
        }
        public MapModel GetMapModel(string id)
        {
            var node = GetTreeNode(id);
            if (node != null)
            {
                return node.MapModel;
            }
            return null;
        }
        public MapModel GetMapModel(FileTreeNode node)
        {
            if (node == null)
            {
                return null;
            }
            if (node.MapModel != null)
            {
                return node.MapModel;
            }
            return null;
        }
        /// <summary>
        /// On hover in RunInTests mode, a Conflict-marked node or a cloud conflict copy hides its
        /// sync mark, narrows its text to end at the button position and shows both conflict
        /// buttons.
        /// </summary>
        private void TreeView_ItemEnter(TreeViewExItem item)
        {
            if (!RunInTests)
            {
                return;
            }
            var dataContext = item.DataContext;
            var p = Mouse.GetPosition(item);
            if (dataContext is FileTreeNode)
            {
                var node = dataContext as FileTreeNode;
                var positionX = GetConflictBtnPosition(item);
                if (node.FileState == FileTreeNode.FileMarkState.Conflict)
                {
                    if (node.SyncMarkVisible == Visibility.Visible)
                    {
                        node.SyncMarkVisible = Visibility.Collapsed;
                    }
                    node.TextWidth = positionX;
                    node.ShowConflictEdit = Visibility.Visible;
                    node.ShowConflictDel = Visibility.Visible;
                }
                else
                {
                    if (node.MapModel.ConflictOriginalFile != null)
                    {
                        if (node.SyncMarkVisible == Visibility.Visible)
                        {
                            node.SyncMarkVisible = Visibility.Collapsed;
                        }
                        node.TextWidth = (positionX);
                        node.ShowConflictEdit = Visibility.Visible;
                        node.ShowConflictDel = Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the x position for the conflict buttons inside the item: tree width plus
        /// horizontal scroll minus the item's offset minus 120. Example: width 400, scroll 0,
        /// offset 40 gives 240.
        /// </summary>
        public double GetConflictBtnPosition(TreeViewExItem item)
        {
            var winPositionX = item.Offset;
            var dataContext = item.DataContext;
            double width = item.ParentTreeView.ActualWidth;
            var scrollPositionX = item.ParentTreeView.ScrollPositionX;
            return width + scrollPositionX - winPositionX - 120;
        }
        /// <summary>
        /// Undoes TreeView_ItemEnter when the buttons are showing: NaN hands the text width back to
        /// automatic layout and both buttons collapse.
        /// </summary>
        private void TreeView_ItemLeave(TreeViewExItem item)
        {
            if (!RunInTests)
            {
                return;
            }
            var dataContext = item.DataContext;
            if (dataContext is FileTreeNode)
            {
                var node = dataContext as FileTreeNode;
                if (node.ShowConflictDel == Visibility.Visible)
                {
                    node.TextWidth = Double.NaN;
                    node.ShowConflictEdit = Visibility.Collapsed;
                    node.ShowConflictDel = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// True when some node in the tree has this identifier; uses the same depth-first search as
        /// GetTreeNode.
        /// </summary>
        protected bool IsContainMapModel(string id)
        {
            return GetMapModel(id) != null;
        }
        protected bool IsContainMapModel(MapModel model)
        {
            if (model == null)
            {
                return false;
            }
            return IsContainMapModel(model.Identifier);
        }
        /// <summary>
        /// Signature for ConflictHandleEvent; useLocal is true from the upload button and false
        /// from the download button.
        /// </summary>
        public delegate void HandleConflictEvent(SyncFilelistView listView, bool useLocal);
        public event HandleConflictEvent ConflictHandleEvent;
        /// <summary>
        /// Registered under the name "RunInTest" with a default of false.
        /// </summary>
        public static readonly DependencyProperty RunInTestProperty = DependencyProperty.Register("RunInTest", typeof(bool), typeof(SyncFilelistView), new PropertyMetadata(false));

        /// <summary>
        /// Raises ConflictHandleEvent with useLocal false, and only in RunInTests mode.
        /// </summary>
        private void conflictDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!RunInTests)
            {
                return;
            }
            ConflictHandleEvent?.Invoke(this, false);
        }

        /// <summary>
        /// Raises ConflictHandleEvent with useLocal true, and only in RunInTests mode.
        /// </summary>
        private void conflictUploadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!RunInTests)
            {
                return;
            }
            ConflictHandleEvent?.Invoke(this, true);
        }
    }
}
