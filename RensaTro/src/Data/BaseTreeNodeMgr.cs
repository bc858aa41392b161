/*
 * Manages a TreeViewEx whose items are FileTreeNode objects, each wrapping a MapModel; only
 * subclasses can create it. Nodes are found by a depth-first search from the top-level items that
 * compares each MapModel.Identifier with the requested id, and the lookup, selection and folder
 * helpers build on that search. Selecting nodes hands them to the tree view and then resets every
 * node's font colour. ExpandParent walks up the Parent links, which are set when a node is
 * attached, to expand each ancestor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using System.Windows.Controls;
using System.Windows.Controls.DragNDrop;

namespace RensaTro.Data
{
    public class BaseTreeNodeMgr
    {
        /// <summary>
        /// Fixed at construction; every lookup and selection below reads from this view.
        /// </summary>
        public TreeViewEx TargetTreeView
        {
            get;
            private set;
        }
        public int NormalTreeViewNodeImageIndex = 0;

        public int FolderTreeViewNodeImageIndex = 1;
        public int NormalTreeViewNodeClickImageIndex = 2;

        protected BaseTreeNodeMgr(TreeViewEx treeViewEx)
        {
            TargetTreeView = treeViewEx;
        }

        #region 基础逻辑

        /// <summary>
        /// Detaching the items source empties the view, so GetTreeNode and GetAllMapModels find
        /// nothing until a new source is set.
        /// </summary>
        public void Clear()
        {
            TargetTreeView.ItemsSource = null;
        }

        #endregion
        #region 节点逻辑
        /// <summary>
        /// A null model yields null rather than a node, so callers must check the result before
        /// attaching it.
        /// </summary>
        protected FileTreeNode CreateNewNode(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return null;
            }
            var node = new FileTreeNode(mapModel);
            return node;
        }

        /// <summary>
        /// Does nothing if any argument or the tree view is null, and attaches only models that
        /// have a ParentFileModel; a model without one is not added here. A negative index appends,
        /// and any other index goes to Insert, which throws if it exceeds the child count. Parent
        /// is set before insertion so ExpandParent can walk upward from the new node.
        /// </summary>
        protected void AddNodeToNodeTree(FileTreeNode parentNode, MapModel mapModel, FileTreeNode node, int index = -1)
        {

            if (TargetTreeView == null ||
                mapModel == null ||
                node == null ||
                parentNode == null)
            {
                return;
            }

            if (mapModel.ParentFileModel != null)
            {
                string pid = mapModel.ParentFileModel.Identifier;
                // 如果不存在文件夹，将不显示在界面上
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
        /// mapModel must not be null; a model whose id is not in the tree is ignored.
        /// </summary>
        public void UpdateNodeText(ELLEDEX.Business.Model.Map.MapModel mapModel)
        {
            var node = GetTreeNode(mapModel.Identifier);
            if (node == null)
            {
                return;
            }
            node.Name = mapModel.Name;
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
        /// Returns the first match in depth-first order over the top-level items, or null when the
        /// id is null, empty or absent. Every top-level item must be a FileTreeNode with a
        /// MapModel, because each is passed to the private overload unchecked.
        /// </summary>
        public FileTreeNode GetTreeNode(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            foreach (var item in TargetTreeView.Items)
            {
                var node = GetTreeNode(item as FileTreeNode, id);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }
        #endregion
        #region 选中逻辑

        /// <summary>
        /// Keeps only the selected items that are FileTreeNode instances, in the order the view
        /// reports them; an empty selection gives an empty list.
        /// </summary>
        public List<FileTreeNode> GetCurrSelectNode()
        {
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            foreach (var item in TargetTreeView.SelectedItems)
            {
                if (item is FileTreeNode)
                {
                    FileTreeNode parent = item as FileTreeNode;
                    nodes.Add(parent);
                }
            }
            return nodes;
        }

        public List<MapModel> GetAllMapModels()
        {
            var maps = new List<MapModel>();
            // The walk runs synchronously on the UI dispatcher, so this can be called from another
            // thread, and the list is complete when Invoke returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var item in TargetTreeView.Items)
                {
                     maps.AddRange(GetAllMapModels(item as FileTreeNode));
                }
            });
            return maps;
        }


        /// <summary>
        /// Compares identifiers with string.Equals, which is ordinal and case-sensitive, then
        /// searches each child subtree in order.
        /// </summary>
        private FileTreeNode GetTreeNode(FileTreeNode node, string id)
        {
            if (node.MapModel.Identifier.Equals(id))
            {
                return node;
            }

            foreach (var item in node.Children)
            {
                var tn = GetTreeNode(item, id);
                if (tn != null)
                {
                    return tn;
                }
            }

            return null;
        }


        /// <summary>
        /// Lists a node's model before those of its descendants, so a parent always precedes its
        /// children in the result.
        /// </summary>
        private List<MapModel> GetAllMapModels(FileTreeNode node)
        {
            List<MapModel> models = new List<MapModel>();
            models.Add(node.MapModel);
            foreach (var item in node.Children)
            {
                models.AddRange(GetAllMapModels(item));
            }
            return models;
        }

        /// <summary>
        /// Resets each non-null node's FontColor to its DefaultFontColor and recurses through all
        /// descendants; null entries are skipped along with everything below them.
        /// </summary>
        public void SetTreeViewColor(ObservableCollection<FileTreeNode> items, Color color)
        {
            foreach (var item in items)
            {
                if (item != null)
                {
                    item.FontColor = item.DefaultFontColor;
                    ObservableCollection<FileTreeNode> children = item.Children;
                    SetTreeViewColor(children, color);
                }
            }
        }

        /// <summary>
        /// Ids that are not in the tree are skipped, and if none is found the current selection is
        /// left as it is.
        /// </summary>
        public void SetSelectNodes(List<MapModel> maps)
        {
            if (maps == null || maps.Count <= 0)
            {
                return;
            }
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            foreach (var item in maps)
            {
                var node = GetTreeNode(item.identifier);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            if (nodes.Count > 0)
            {
                SelectNodes(nodes);
            }
        }

        /// <summary>
        /// 设置选中的地图
        /// 如果输入的地图id未能找到，将选中上次打开的图
        /// </summary>
        /// <param name="mapId"></param>
        /// <returns></returns>
        public TreeNodeBase SetSelectNode(string mapId, string lastOpenID = null)
        {
            // Nothing is done only when both ids are empty. Otherwise mapId is tried first and
            // lastOpenID is the fallback: a mapId absent from the tree with a present lastOpenID
            // selects the last opened map.
            if (string.IsNullOrEmpty(mapId) && string.IsNullOrEmpty(lastOpenID))
            {
                return null;
            }           

            var node = GetTreeNode(mapId);
            if (node == null)
            {
                node = GetTreeNode(lastOpenID);
            }
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            nodes.Add(node);
            SelectNodes(nodes);
            // Expanding the ancestors makes the selected node visible in the view.
            if (node != null)
            {
                ExpandParent(node);
            }
            
            return node;
        }

        /// <summary>
        /// After selecting, the top-level items are copied into a new collection so
        /// SetTreeViewColor can reset font colours across the whole tree.
        /// </summary>
        private void SelectNodes(List<FileTreeNode> nodes)
        {
            TargetTreeView.SelectItems(nodes);
            ObservableCollection<FileTreeNode> items = new ObservableCollection<FileTreeNode>();
            foreach (var item in TargetTreeView.Items)
            {
                items.Add(item as FileTreeNode);
            }
            SetTreeViewColor(items, Colors.Black); // 重新刷新字体颜色
        }

        /// <summary>
        /// Recurses from the node up to the first node without a Parent, inside
        /// DataInstanceManager.DataTransactionChangeAction; each Parent must be a FileTreeNode with
        /// a MapModel. The model is written through MapRepository only when its Expanded flag was
        /// false, so repeat calls on an already expanded chain write nothing again. If the view has
        /// no container for a parent, only its model is expanded.
        /// </summary>
        public void ExpandParent(FileTreeNode node)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (node.Parent != null)
                {
                    FileTreeNode parent = node.Parent as FileTreeNode;
                    var treeViewExItem = this.TargetTreeView.GetTreeViewItemFor(parent);
                    if (!parent.MapModel.Expanded)
                    {
                        parent.SetExpand(true);
                        new MapRepository().SaveToDatabase(parent.MapModel);
                    }
                    else
                    {
                        parent.SetExpand(true);
                    }
                    if (treeViewExItem != null)
                    {
                        treeViewExItem.IsExpanded = true;
                    }
                    ExpandParent(parent);
                }
            });
        }

        /// <summary>
        /// 是否为文件夹
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool IsFolderNode(FileTreeNode node)
        {
            // Returns false for a null node or one without a model, and true only for
            // MMMapType.Folder.
            MapModel mapModel = GetMapModel(node);
            if (mapModel == null)
            {
                return false;
            }
            if (mapModel.FileType == MMMapType.Folder)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects dropping a node onto itself or onto any of its descendants, which would make the
        /// node its own ancestor. Nodes are compared by reference.
        /// </summary>
        public bool CanDrag(FileTreeNode dragNode, FileTreeNode targetNode)
        {
            if (dragNode == targetNode)
            {
                return false;
            }

            if (isContains(dragNode, targetNode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches dragNode's whole subtree, checking each level's direct children before
        /// descending.
        /// </summary>
        private bool isContains(FileTreeNode dragNode, FileTreeNode targetNode)
        {
            if (dragNode.Children.Contains(targetNode))
            {
                return true;
            }

            foreach (var item in dragNode.Children)
            {
                if (isContains(item, targetNode))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
        #region 判断逻辑   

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

        #endregion
    }
}
