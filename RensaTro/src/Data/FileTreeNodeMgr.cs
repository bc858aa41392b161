/*
 * Builds and maintains the file tree shown in a TreeViewEx from a root MapModel. It marks each
 * node's sync state (conflict, modified, uploaded), keeps conflict copies next to their originals,
 * tracks the open tab nodes, and keeps back/forward stacks of map identifiers for navigation. One
 * shared instance is created by InitInstanceWithTreeView; GetInstance returns null until then.
 * LoadData fills Nodes through LoadTopData and LoadTreeNode, sorts conflict pairs, then sets
 * CurrentMapModel, whose setter pushes the previous id onto PreFileIDs and discards NextFileIDs.
 * Deletion recycles maps on a background task, deletes them in a data transaction, and then
 * updates the tree on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using RensaTro.Data.Sync;

namespace RensaTro.Data
{
    public class FileTreeNodeMgr : BaseTreeNodeMgr
    {
        /// <summary>
        /// Shared instance, created once by InitInstanceWithTreeView; later calls with another tree
        /// view are ignored.
        /// </summary>
        private static FileTreeNodeMgr DefaultMG;
        /// <summary>
        /// Backing field for CurrentMapModel. PreFile and NextFile assign it directly so that the
        /// setter's history handling is skipped, and SetDefaultFile reads it.
        /// </summary>
        private MapModel _curMap;
        /// <summary>
        /// Set by LoadData only when the root and its ChildFileModels are non-null;
        /// Node_InsertTopNode uses it as the parent when a map is inserted at top level.
        /// </summary>
        public MapModel RootMap;
        private MapModel _renderingMap;

        public List<MapModel> KnowledgeMapModels = new List<MapModel>();

        #region Events

        public delegate void NoArgsHandle();

        /// <summary>
        /// CurrentMapChanged is raised by ChangeCurrentMapModel, InitSelectedNode, PreFile and
        /// NextFile, but not by the CurrentMapModel setter. PreOrNextFilesChanged signals that the
        /// history stacks may have changed. MapClear is raised by SetDefaultFile when the tree
        /// items are null or no replacement file could be selected.
        /// </summary>
        public event NoArgsHandle CurrentMapChanged, TabNodesChanged, PreOrNextFilesChanged, MapClear;
        public event TabIndexChangedHandle TabIndexChanged;

        #endregion

        #region Prop

        public MapModel CurrentMapModel
        {
            get { return _curMap; }
            // Works like browser navigation: moving to a different map records the old identifier
            // on PreFileIDs and throws away forward history. Example: current A, set B, then
            // PreFileIDs top is A and NextFileIDs is empty. Assigning the same instance does
            // nothing. Assigning null still records the old id.
            set
            {
                if (_curMap != value)
                {
                    if (_curMap != null)
                        PreFileIDs.Push(_curMap.Identifier);
                    _curMap = value;

                    // A new stack instance replaces the old one, so any reference held to the
                    // previous NextFileIDs no longer reflects the manager's state.
                    NextFileIDs = new Stack<string>();

                    if (PreOrNextFilesChanged != null)
                        PreOrNextFilesChanged();
                }
            }
        }


        public MapModel RenderingMap
        {
            get => _renderingMap;
            set
            {
                _renderingMap = value;
            }
        }

        /// <summary>
        /// Top-level nodes. Several methods replace this list with a new instance instead of
        /// editing it, and then rebind it to the tree view.
        /// </summary>
        public List<FileTreeNode> Nodes { get; set; }

        public List<FileTreeNode> TabNodes { get; set; }

        /// <summary>
        /// The top of the stack is the most recently left map. Entries can go stale when maps are
        /// deleted; CanPreFile, PreFile and SetDefaultFile discard or filter those.
        /// </summary>
        public Stack<string> PreFileIDs { get; set; }

        public Stack<string> NextFileIDs { get; set; }

        #endregion

        #region Public

        public delegate void SubmapDeleteHandle(NodeModel sourceNodeModel, MapModel subMap);

        public event SubmapDeleteHandle SubmapRemoved;

        public event FileTreeNode.NotifyCloudToDelete NotifyCloudToDeleteEvent;


        public event FileTreeNode.ConflictMarkShouldUpdate ConflictMarkShouldUpdateEvent;


        /// <summary>
        /// Private so that instances come only from InitInstanceWithTreeView; all collections start
        /// empty.
        /// </summary>
        private FileTreeNodeMgr(TreeViewEx treeView)
            : base(treeView)
        {
            Nodes = new List<FileTreeNode>();
            TabNodes = new List<FileTreeNode>();
            PreFileIDs = new Stack<string>();
            NextFileIDs = new Stack<string>();
        }

        public static void InitInstanceWithTreeView(TreeViewEx treeView)
        {
            if (DefaultMG == null)
            {
                DefaultMG = new FileTreeNodeMgr(treeView);
            }
        }

        public static FileTreeNodeMgr GetInstance()
        {
            return DefaultMG;
        }


        public void LoadData(MapModel rootMap)
        {
            // Nodes is reset before the null check, so a null root, or a root without children,
            // leaves an empty tree while RootMap and CurrentMapModel keep their old values.
            Clear();
            Nodes = new List<FileTreeNode>();

            if (rootMap == null || rootMap.ChildFileModels == null) return;

            // The last opened id is read from config before loading, so that the default map can
            // be chosen once the whole tree exists.
            var lastRensaTroID = ConfigHelper.GetLastRensaTroId();
            RootMap = rootMap;
            foreach (var mapModel in rootMap.ChildFileModels)
            {
                LoadTopData(mapModel);
            }

            // Sorting waits until every top map is loaded, so a conflict copy and its original are
            // both present in the list when they are paired.
            Nodes = SortConflictNodes(Nodes);

            var defaultFile = rootMap.FindLastOpenMapOrDefault(lastRensaTroID);
            // Assigning through the property records any previous current map in PreFileIDs and
            // clears forward history; this does not raise CurrentMapChanged.
            CurrentMapModel = defaultFile;
        }

        /// <summary>
        /// 处理冲突文件名称相同情况下,不正确的顺序
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<FileTreeNode> CheckDisorderNodesInlayer(List<FileTreeNode> nodes)
        {
            // A conflict copy (a map with ConflictOriginalFile) must be immediately followed by
            // its original. Copies that sit last, or are followed by anything else, are returned.
            // Example: [C', X, C] flags C'; [C', C] flags nothing.
            var disOrderNodes = new List<FileTreeNode>();
            if (nodes != null && nodes.Count != 0)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    var node = nodes[i];
                    var mapModel = node.MapModel;
                    var conflictOriginFile = mapModel?.ConflictOriginalFile;

                    if (conflictOriginFile != null)
                    {
                        if (i < nodes.Count - 1)
                        {
                            if (nodes[i + 1].MapModel != conflictOriginFile)
                            {
                                disOrderNodes.Add(node);
                            }
                        }
                        else
                        {
                            disOrderNodes.Add(node);
                        }
                    }
                }
            }

            return disOrderNodes;
        }

        /// <summary>
        /// Each flagged copy gets its original pulled out of a working list and reinserted right
        /// after it. Example: [C', X, C] becomes [C', X] after the removal; C' is at index 0, so C
        /// goes to index 1, giving [C', C, X]. A copy whose original is not in this list stays
        /// where it is. An empty disorder list returns the input list itself.
        /// </summary>
        public List<FileTreeNode> SortDisorder(List<FileTreeNode> allNodes, List<FileTreeNode> disorderMaps)
        {
            if (allNodes?.Count != 0)
            {
                if (disorderMaps?.Count != 0)
                {
                    var collection = new List<FileTreeNode>();
                    collection.AddRange(allNodes);
                    foreach (var disorderNode in disorderMaps)
                    {
                        var map = disorderNode.MapModel;
                        var orignalMap = map.ConflictOriginalFile;

                        var originalNode = collection.Find(p => p.MapModel == orignalMap);
                        if (originalNode != null)
                        {
                            collection.Remove(originalNode);
                            var index = collection.IndexOf(disorderNode);
                            collection.Insert(index + 1, originalNode);
                        }
                    }

                    allNodes = collection;
                }
            }

            return allNodes;
        }

        /// <summary>
        /// Reorders one level, then recurses into each node's children. The sorted children are
        /// written back into the node's existing Children collection rather than into a new one. An
        /// empty input returns a new empty list.
        /// </summary>
        public List<FileTreeNode> SortConflictNodes(List<FileTreeNode> allNodes)
        {
            var result = new List<FileTreeNode>();
            if (allNodes?.Count != 0)
            {
                var allNodesCollection = new List<FileTreeNode>();
                allNodesCollection.AddRange(allNodes);
                var disorderNodes = CheckDisorderNodesInlayer(allNodes);

                result = SortDisorder(allNodes, disorderNodes);
                foreach (var tmpNode in allNodes)
                {
                    if (tmpNode.Children != null && tmpNode.Children.Count != 0)
                    {
                        var childNodesCollection = new List<FileTreeNode>();
                        childNodesCollection.AddRange(tmpNode.Children);
                        childNodesCollection = SortConflictNodes(childNodesCollection);


                        // The same Children collection object is kept; only its contents are
                        // replaced, in the sorted order.
                        tmpNode.Children.Clear();
                        foreach (var node in childNodesCollection)
                        {
                            tmpNode.Children.Add(node);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Nothing is added when topMap is null or when LoadTreeNode refuses it as already present.
        /// </summary>
        public void LoadTopData(MapModel topMap)
        {
            if (topMap == null)
                return;

            FileTreeNode topNode = LoadTreeNode(null, topMap, null);
            if (topNode != null)
            {
                Nodes.Add(topNode);
            }
        }


        /// <summary>
        /// Returns null without building anything when the map is null or IsContainMapModel already
        /// reports it. Otherwise it creates the node, wires its events to this manager, attaches it
        /// to the parent, sets its mark state and recurses depth-first into the child maps. Only
        /// this top call honours index; children are always loaded without one.
        /// </summary>
        public FileTreeNode LoadTreeNode(FileTreeNode parentNode, MapModel mapModel,
            Dictionary<string, string> knowledgeMapIDs = null, int index = -1)
        {
            if (mapModel == null || IsContainMapModel(mapModel))
                return null;

            FileTreeNode fileTreeNode = CreateNewNode(mapModel);
            fileTreeNode.DragNodes += Node_DragNodes;
            fileTreeNode.InsertTopMap += Node_InsertTopMap;
            fileTreeNode.TopMapRemove += Node_ProjectRemove;
            fileTreeNode.SubmapRemoved += Node_SubmapRemoved;
            fileTreeNode.NotifyCloudToDeleteEvent += Node_NotifyCloudToDeleteEvent;
            fileTreeNode.ConflictMarkShouldUpdateEvent += Node_ConflictMarkShouldUpdateEvent;
            fileTreeNode.BuildNewNode += Node_BuildNewNode;
            fileTreeNode.BuildNodeWithInsert += Node_BuildNodeWithInsert;

            // A negative index means no position was requested, so the overload without an index
            // is used.
            if (index < 0)
            {
                AddNodeToNodeTree(parentNode, mapModel, fileTreeNode);
            }
            else
            {
                AddNodeToNodeTree(parentNode, mapModel, fileTreeNode, index);
            }

            // State precedence is conflict first, then ModifyTime, then UploadTime, then none.
            // With a ModifyTime, a ModifyPriority above DataInit shows Modified; otherwise the
            // node shows Upload. Conflict and Modified are also pushed to the parents through
            // SetParentFileState; Upload and None affect only this node.
            if (fileTreeNode.MapModel.IsConflictFile)
            {
                fileTreeNode.SetFileState(FileTreeNode.FileMarkState.Conflict);
                fileTreeNode.SetParentFileState(FileTreeNode.FileMarkState.Conflict);
                fileTreeNode.TipContent = "与云端文件存在冲突";
                fileTreeNode.TipEnable = true;
                // Conflict nodes start collapsed, and their tooltip (conflicts with the cloud
                // file) is enabled.
                fileTreeNode.SetExpand(false);
            }
            else if (fileTreeNode.MapModel.ModifyTime != null)
            {
                if (fileTreeNode.MapModel.ModifyPriority > ModifyPriority.DataInit)
                {
                    fileTreeNode.SetFileState(FileTreeNode.FileMarkState.Modified);
                    fileTreeNode.SetParentFileState(FileTreeNode.FileMarkState.Modified);
                }
                else
                {
                    fileTreeNode.SetFileState(FileTreeNode.FileMarkState.Upload);
                }
            }
            else if (fileTreeNode.MapModel.UploadTime != null)
            {
                fileTreeNode.SetFileState(FileTreeNode.FileMarkState.Upload);
            }
            else
            {
                fileTreeNode.SetFileState(FileTreeNode.FileMarkState.None);
            }


            // The children are loaded without an index, so each one is attached under this node in
            // ChildFileModels order.
            foreach (var subMap in mapModel.ChildFileModels)
            {
                LoadTreeNode(fileTreeNode, subMap, knowledgeMapIDs);
            }


            return fileTreeNode;
        }

        /// <summary>
        /// An out-of-range index falls back to 0 with no target. A valid index uses the node
        /// already at that position as the target, and Node_InsertTopNode then places the dropped
        /// node after it. Example: with three top nodes, index 5 becomes 0 with no target; index 1
        /// targets Nodes[1]. Dropping a node onto itself does nothing.
        /// </summary>
        private void Node_InsertTopMap(FileTreeNode node, int index)
        {
            FileTreeNode targetNode = null;
            if (index < 0 || index >= Nodes.Count)
            {
                index = 0;
            }
            else
            {
                targetNode = Nodes[index];
            }

            if (targetNode != null && targetNode == node)
            {
                return;
            }

            Node_InsertTopNode(node, targetNode, true, index);
        }

        /// <summary>
        /// Flattens every top node's subtree, in top-level order, into one new list.
        /// </summary>
        public List<FileTreeNode> GetAllNodes()
        {
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            foreach (FileTreeNode node in Nodes)
            {
                nodes.AddRange(node.GetAllTreeNodes());
            }

            return nodes;
        }


        /// <summary>
        /// Places the map's node at index under parentnode, then passes each child map to
        /// Node_BuildNewNode with the new node as its parent.
        /// </summary>
        private void Node_BuildNodeWithInsert(FileTreeNode parentnode, MapModel mapModel, int index)
        {
            var fileTreeNode = LoadTreeNode(parentnode, mapModel, null, index);
            var childs = mapModel.ChildFileModels;
            if (childs.Any())
            {
                foreach (var map in childs)
                {
                    Node_BuildNewNode(fileTreeNode, map);
                }
            }
        }

        private void Node_BuildNewNode(FileTreeNode patentnode, MapModel mapModel)
        {
            LoadTreeNode(patentnode, mapModel);
        }

        /// <summary>
        /// Forwards node-level events to the manager's own subscribers so that callers need not
        /// subscribe to each node.
        /// </summary>
        private void Node_NotifyCloudToDeleteEvent(MapModel needDeleteNode)
        {
            NotifyCloudToDeleteEvent?.Invoke(needDeleteNode);
        }

        private void Node_ConflictMarkShouldUpdateEvent(MapModel mapModel)
        {
            ConflictMarkShouldUpdateEvent?.Invoke(mapModel);
        }

        public delegate void SearchFileCallback(bool success, List<FileTreeNode> nodes);

        /// <summary>
        /// Searches on a thread-pool task, and the callback runs on that background thread. It
        /// receives true with the matched top nodes, which is an empty list for an empty keyword,
        /// or false with null after an exception. An invalid root only logs a warning and never
        /// invokes the callback.
        /// </summary>
        public void LoadSearchedNodes(MapModel rootMap, string keyword, SearchFileCallback callback)
        {
            var SearchedTreeNodes = new List<FileTreeNode>();
            if (rootMap == null || rootMap.ChildFileModels == null)
            {
                Logger.LogWarn("参数错误");
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    SearchedTreeNodes.Clear();
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        foreach (var mapModel in rootMap.ChildFileModels)
                        {
                            if (mapModel != null)
                            {
                                FileTreeNode fileTreeNode = LoadSearchedMaps(null, mapModel, keyword);
                                if (fileTreeNode != null)
                                    SearchedTreeNodes.Add(fileTreeNode);
                            }
                        }
                    }

                    callback?.Invoke(true, SearchedTreeNodes);
                }
                catch (Exception e)
                {
                    Logger.LogException("搜索文件时出错！", e);
                    callback?.Invoke(false, null);
                }
            });
        }

        /// <summary>
        /// Stops at the first top node that reports a non-null nodeModel. When none matches, the
        /// out values are those left by the last top node searched; with no top nodes, both are
        /// null.
        /// </summary>
        public void FindMapAndNodeModelByNodeId(string nodeID, out MapModel mapModel, out NodeModel nodeModel)
        {
            mapModel = null;
            nodeModel = null;

            foreach (FileTreeNode treeNode in Nodes)
            {
                treeNode.FindMapAndNodeModelByNodeId(nodeID, out mapModel, out nodeModel);
                if (nodeModel != null) break;
            }
        }

        /// <summary>
        /// Builds a separate, read-only search tree. A map is kept only if some map from its
        /// GetAllMapModel has a Name containing the keyword (String.Contains, case-sensitive);
        /// otherwise it returns null before any node is created or attached. Drag, insert, drop and
        /// font-colour changes are switched off, and only the drag and remove events are wired.
        /// </summary>
        private FileTreeNode LoadSearchedMaps(FileTreeNode parentNode, MapModel mapModel, string keyword)
        {
            if (mapModel.GetAllMapModel().Find(p => (p != null && p.Name.Contains(keyword))) == null)
            {
                return null;
            }

            FileTreeNode fileTreeNode = CreateNewNode(mapModel);
            fileTreeNode.IsExpanded = true;
            // The Expanded flag is set on the MapModel itself, not only on the search node, so the
            // model's own expand state changes as well.
            mapModel.Expanded = true;
            fileTreeNode.AllowDrag = false;
            fileTreeNode.AllowInsert = false;
            fileTreeNode.AllowDrop = false;
            fileTreeNode.canChangeFontColor = false;
            fileTreeNode.DragNodes += Node_DragNodes;
            fileTreeNode.TopMapRemove += Node_ProjectRemove;
            fileTreeNode.SubmapRemoved += Node_SubmapRemoved;

            AddNodeToNodeTree(parentNode, mapModel, fileTreeNode);

            // Only maps whose own name contains the keyword are highlighted; ancestors kept just
            // for context are not.
            if (mapModel.Name.Contains(keyword))
            {
                fileTreeNode.UpdateSelectedRange(keyword);
            }

            // Child maps without any match return null before attaching, so they never appear
            // under this node.
            foreach (var subMap in mapModel.ChildFileModels)
            {
                LoadSearchedMaps(fileTreeNode, subMap, keyword);
            }

            return fileTreeNode;
        }

        private void Node_SubmapRemoved(NodeModel sourceNodeModel, MapModel subMap)
        {
            SubmapRemoved?.Invoke(sourceNodeModel, subMap);
        }

        #endregion

        #region Tab Node

        /// <summary>
        /// Replaces the whole tab list with the caller's list instance and notifies listeners.
        /// </summary>
        public void UpdateTabNodes(List<FileTreeNode> nodes)
        {
            TabNodes = nodes;

            if (TabNodesChanged != null)
                TabNodesChanged();
        }

        /// <summary>
        /// Recycle maps are never opened as tabs. A node that is already a tab raises
        /// TabIndexChanged instead of being added twice, and new tabs are put at the front.
        /// </summary>
        public void AddTabNodes(FileTreeNode node)
        {
            if (node.MapModel.FileType == MMMapType.Recycle)
                return;

            if (TabNodes.Contains(node))
            {
                if (TabIndexChanged != null)
                    TabIndexChanged(node);
                return;
            }

            TabNodes.Insert(0, node);
            TabNodesChanged?.Invoke();
        }

        public void RemoveTabNodes(FileTreeNode node)
        {
            TabNodes.Remove(node);
            TabNodesChanged?.Invoke();
        }

        #endregion

        #region Private

        public delegate void TabIndexChangedHandle(FileTreeNode treeNode);

        /// <summary>
        /// Applies only to top-level nodes. The removal happens on a copy, and the copy is rebound
        /// so the tree view gets a new list instance.
        /// </summary>
        public void RemoveNode(FileTreeNode node)
        {
            if (node == null || !Nodes.Contains(node))
            {
                return;
            }

            var nodes = new List<FileTreeNode>();
            nodes.AddRange(Nodes);
            nodes.Remove(node);
            updateNodes(nodes);
        }

        /// <summary>
        /// The delete record is added even when the node was not in Nodes, because RemoveNode
        /// returns silently in that case.
        /// </summary>
        private void Node_ProjectRemove(FileTreeNode node)
        {
            RemoveNode(node);
            TopFileDeleteManager.GetInstance().AddRecord(node.MapModel);
        }

        /// <summary>
        /// Selects the dragged nodes in the tree view.
        /// </summary>
        private void Node_DragNodes(List<FileTreeNode> dragNodes)
        {
            TargetTreeView.SelectItems(dragNodes);
        }

        /// <summary>
        /// Moves or inserts a node at top level, in both storage and the visible list. Within a
        /// data transaction it detaches the node from its old parent, inserts its map into RootMap
        /// at index and saves it. The visible position is then worked out separately. With a
        /// sourceNode, the node goes right after it; if sourceNode is missing, IndexOf gives -1, so
        /// the node goes to the front. Without a sourceNode it goes to index, or to the end when
        /// index is out of range.
        /// </summary>
        public void Node_InsertTopNode(FileTreeNode node, FileTreeNode sourceNode, bool refreshListView = true,
            int index = -1)
        {
            var nodes = new List<FileTreeNode>();
            nodes.AddRange(Nodes);

            if (index < 0)
            {
                // A negative index is replaced with the count taken before the node is removed, so
                // it refers to the end of the list.
                index = nodes.Count;
            }

            if (nodes.Contains(node))
                nodes.Remove(node);

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                var mapRepository = new MapRepository(DatabaseType.RensaTro);
                node.RemoveFromParent();

                mapRepository.InsertSubModel(node.MapModel, index, true, RootMap);
                mapRepository.SaveData(node.MapModel);
            });

            if (sourceNode != null)
            {
                index = nodes.IndexOf(sourceNode);
                index += 1;

                // Example: Nodes [A, B, C], moving C with sourceNode A gives [A, B] after removal;
                // A is at 0, so C is inserted at 1, giving [A, C, B].
                if (index >= nodes.Count)
                    nodes.Add(node);
                else
                    nodes.Insert(index, node);
            }
            else
            {
                if (index >= 0 && index < nodes.Count)
                    nodes.Insert(index, node);
                else
                    nodes.Add(node);
            }

            // With refreshListView false, only Nodes is swapped; the tree view keeps showing the
            // old list until it is rebound.
            if (refreshListView)
            {
                updateNodes(nodes);
                SetSelectNode(node.MapModel.Identifier);
            }
            else
            {
                Nodes = nodes;
            }
        }

        public void RefreshTabNode()
        {
            TabNodesChanged?.Invoke();
        }

        /// <summary>
        /// A plain List raises no change notifications, so the tree view only picks up changes when
        /// a different list instance is assigned as its ItemsSource.
        /// </summary>
        private void updateNodes(List<FileTreeNode> nodes)
        {
            Nodes = nodes;
            TargetTreeView.ItemsSource = Nodes;
        }

        /// <summary>
        /// Expanding or collapsing is wrapped in a data transaction because ExpandAllNode on the
        /// nodes can change model state.
        /// </summary>
        public void ExpandAllNode(bool expand)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                foreach (var node in Nodes)
                {
                    node.ExpandAllNode(expand);
                }
            });
        }

        public void ExpandAllNode(List<FileTreeNode> treeNodes, bool expand)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                foreach (var node in treeNodes)
                {
                    node.ExpandAllNode(expand);
                }
            });
        }

        /// <summary>
        /// 1.先查询本地库是否存在记录
        /// 2.批量插入到回收站
        /// </summary>
        public void DeleteTopMaps(List<MapModel> maps, FileSyncManager.DeleteCallback deleteCallback)
        {
            // Maps without a tree node are skipped silently. If none are found, DeleteNodes still
            // runs and reports false, because recycling an empty list fails.
            if (maps != null && maps.Count > 0)
            {
                var nodes = new List<FileTreeNode>();
                foreach (var map in maps)
                {
                    var node = GetTreeNode(map.identifier);
                    if (node != null)
                        nodes.Add(node);
                }
                DeleteNodes(nodes, deleteCallback);
            }
        }

        /// <summary>
        /// Runs on a background task. First every map is copied into the recycle database in one
        /// transaction; if that fails, the callback gets false and nothing is deleted. Next, a
        /// RensaTro data transaction removes each map from its parent. Maps embedded in a node
        /// (SourceNodeModel) are also unlinked from that node, and SubmapRemoved is raised, still
        /// on the background thread. Exceptions are logged and reported as false.
        /// </summary>
        public void DeleteNodes(List<FileTreeNode> nodes, FileSyncManager.DeleteCallback deleteCallback)
        {
            Task.Run(() =>
                {
                    try
                    {
                        bool success = false;
                        var mapRepository = new MapRepository(DatabaseType.RensaTro);
                        var datas = new List<object>();
                        foreach (var node in nodes)
                        {
                            datas.Add(node.MapModel);
                        }

                        success = RecycleDatas(datas);
                        if (!success)
                        {
                            deleteCallback?.Invoke(false);
                            return;
                        }


                        DataInstanceManager.DataTransactionChangeAction(() =>
                            {
                                foreach (var node in nodes)
                                {
                                    var map = node.MapModel;

                                    mapRepository.DeleteSubModel(map, true, false, map.ParentFileModel);

                                    if (map.SourceNodeModel != null)
                                    {
                                        var sourceNode = map.SourceNodeModel;
                                        var nodeRepository = new NodeRepository(DatabaseType.RensaTro);
                                        nodeRepository.RemoveContentMapModel(map, map.SourceNodeModel);
                                        SubmapRemoved?.Invoke(sourceNode, map);
                                    }
                                }
                            },
                            o =>
                            {
                                // The tree is only changed when the transaction reports success.
                                // deleteCallback is then invoked with the recycle result.
                                if (o)
                                {
                                    // Dispatcher.Invoke blocks the background task until the UI
                                    // update finishes. When Application.Current is null, the
                                    // update is skipped.
                                    Application.Current?.Dispatcher.Invoke(delegate
                                    {
                                        foreach (var node in nodes)
                                        {
                                            // Top-level nodes go through Node_ProjectRemove, which
                                            // also records the top-file deletion. Child nodes are
                                            // removed from their parent, and the parent map is
                                            // given a high modify priority stamped with the
                                            // current time.
                                            if (node.Parent == null)
                                            {
                                                Node_ProjectRemove(node);
                                            }
                                            else
                                            {
                                                node.Parent.Children.Remove(node);
                                                node.Parent.MapModel?.SetHighModifyPriority(Utils
                                                    .GetCurrentTimeStamp());
                                            }
                                        }
                                    });
                                }

                                deleteCallback?.Invoke(success);
                            });
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("删除本地文件时出错！", e);
                        deleteCallback?.Invoke(false);
                    }
                }
            );
        }

        /// <summary>
        /// Returns false without opening a transaction when there is nothing to recycle. Objects
        /// that are not MapModel instances are ignored. Otherwise the result is the recycle
        /// transaction's outcome.
        /// </summary>
        private bool RecycleDatas(List<object> datas)
        {
            bool success = false;
            if (datas != null && datas.Count > 0)
            {
                var recycleRepository = new RecycleRepository(DatabaseType.RensaTroRecycle);
                success = new TransactionManager(DatabaseType.RensaTroRecycle).ExecuteTransaction(() =>
                {
                    foreach (var obj in datas)
                    {
                        if (obj is MapModel model)
                            recycleRepository.RecycleData(model);
                    }
                });
            }

            return success;
        }


        /// <summary>
        /// Returns false for null or empty input. Otherwise it returns true, even when the first
        /// map has no openable file. With loadDefaultFile, the first map is resolved to an openable
        /// map and made current, which records history, raises CurrentMapChanged and saves the last
        /// id. All given maps are then selected in the tree.
        /// </summary>
        public bool SetSelectFiles(List<MapModel> maps, bool loadDefaultFile = true)
        {
            if (maps == null || maps.Count <= 0)
                return false;


            if (loadDefaultFile)
            {
                //选中第一个Map
                var map = maps[0];
                var openMap = GetOpenFile(map);
                if (openMap != null)
                {
                    ChangeCurrentMapModel(openMap);
                }
            }

            SetSelectNodes(maps);

            return true;
        }

        /// <summary>
        /// 选择多个文件时应该进行判断 当前文件 需要为mapModel
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="loadFile"></param>
        /// <returns></returns>
        public bool SetSelectFile(MapModel mapModel, bool loadFile = true)
        {
            // With loadFile, the result is ChangeCurrentMapModel's result, which is false when the
            // map is already current. Without it, the property is set quietly: history is updated,
            // but CurrentMapChanged is not raised and the last-open id is not saved. When no
            // openable map exists, the given map's own node is selected and false is returned.
            var openMap = GetOpenFile(mapModel);
            if (openMap != null)
            {
                SetSelectNode(openMap.Identifier);

                if (loadFile)
                    return ChangeCurrentMapModel(openMap);

                CurrentMapModel = openMap;
                return true;
            }

            SetSelectNode(mapModel.Identifier);

            return false;
        }

        /// <summary>
        /// A mind map is returned as is. For any other type, the last entry in GetAllMapModel order
        /// that is non-null, not a recycle map and has a RootNodeModel is returned, because the
        /// loop never stops early. It returns null when nothing qualifies.
        /// </summary>
        MapModel GetOpenFile(MapModel mapModel)
        {
            MapModel openMap = null;
            if (mapModel.FileType == MMMapType.MindMap)
            {
                openMap = mapModel;
            }
            else
            {
                var allmaps = mapModel.GetAllMapModel();
                foreach (var map in allmaps)
                {
                    if (map != null && map.FileType != MMMapType.Recycle && map.RootNodeModel != null)
                    {
                        openMap = map;
                    }
                }
            }

            return openMap;
        }


        /// <summary>
        /// init渲染知识地图时需要选中的节点
        /// </summary>
        public void InitSelectedNode(MapModel mapModel = null)
        {
            // Runs inside a data transaction. When mapModel has a tree node that differs from the
            // current map, that map becomes current, which raises CurrentMapChanged. The current
            // map is then reselected and CurrentMapChanged is raised again, so listeners can see
            // the event twice. Exceptions are logged and swallowed.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                try
                {
                    if (mapModel != null)
                    {
                        var node = SetSelectNode(mapModel.Identifier) as FileTreeNode;
                        if (node != null && CurrentMapModel != node.MapModel)
                        {
                            ChangeCurrentMapModel(node.MapModel);
                        }
                    }

                    if (CurrentMapModel != null)
                    {
                        SetSelectNode(CurrentMapModel.Identifier);
                        CurrentMapChanged?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("选中默认文件时出错！", e);
                }
            });
        }

        /// <summary>
        /// Returns true only when the map actually changes. Besides the setter's history handling,
        /// it raises CurrentMapChanged and saves a non-empty identifier to config, so the next
        /// LoadData reopens this map.
        /// </summary>
        public bool ChangeCurrentMapModel(MapModel mapModel)
        {
            if (CurrentMapModel != mapModel)
            {
                CurrentMapModel = mapModel;

                CurrentMapChanged?.Invoke();

                if (mapModel != null && !string.IsNullOrEmpty(mapModel.identifier))
                {
                    ConfigHelper.UpdateLastRensaTroId(mapModel.identifier);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebinding a fresh copy through DataContext and calling Items.Refresh forces the tree to
        /// redraw. This overload also makes the copy the new Nodes.
        /// </summary>
        public void RefreshData()
        {
            var dataCollection = new List<FileTreeNode>();
            dataCollection.AddRange(Nodes);
            Nodes = dataCollection;
            TargetTreeView.DataContext = dataCollection;
            TargetTreeView.Items.Refresh();
        }

        /// <summary>
        /// Unlike the overload without arguments, this shows the given nodes without changing
        /// Nodes.
        /// </summary>
        public void RefreshData(List<FileTreeNode> treeNodes)
        {
            var dataCollection = new List<FileTreeNode>();
            dataCollection.AddRange(treeNodes);
            TargetTreeView.DataContext = dataCollection;
            TargetTreeView.Items.Refresh();
        }

        /// <summary>
        /// Chooses a new current file after lastNode is removed, trying in order: the
        /// previous-history stack, the next-history stack, mind maps beside lastNode under its
        /// parent, mind maps anywhere under the current map's root, and finally any non-recycle map
        /// with a root node. If all of these fail, MapClear is raised. Nothing happens when there
        /// is no current map.
        /// </summary>
        public void SetDefaultFile(FileTreeNode lastNode)
        {
            var items = TargetTreeView.GetTreeViewAllItems();
            if (_curMap == null)
                return;

            if (items == null)
            {
                MapClear?.Invoke();
            }


            var lastNodeMap = lastNode.MapModel;
            var lastNodeMapId = lastNode?.MapModel.Identifier;
            var currMapId = _curMap?.Identifier;

            var isSet = false;


            //1.返回到上一个文件
            if (!isSet && PreFileIDs.Count > 0)
            {
                // Enumerating a Stack goes from top to bottom, so First picks the most recent
                // entry that is neither the current map nor lastNode. Example: pushes A, B, C with
                // current D and lastNode B give [C, B, A], which filters to [C, A], so C is
                // chosen.
                var ids = PreFileIDs.ToList().FindAll(p => !p.Equals(currMapId) && !p.Equals(lastNodeMapId));
                if (ids.Any())
                {
                    var id = ids.First();
                    var map = GetMapModel(id);

                    if (map != null)
                    {
                        if (CurrentMapModel == null || !map.Identifier.Equals(CurrentMapModel.Identifier))
                        {
                            if (map != CurrentMapModel)
                            {
                                isSet = SetSelectFile(map, true);
                            }
                        }
                    }

                    // When a file was just selected, the setter had pushed the previous current id
                    // onto PreFileIDs, so this Pop removes that entry rather than the chosen one.
                    try
                    {
                        if (PreFileIDs.Count > 0)
                            PreFileIDs.Pop();
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("删除文件，设置默认选中文件时出现堆栈为空! ", e);
                    }
                }
            }

            //2.跳转到下一个文件
            if (!isSet && NextFileIDs.Count > 0)
            {
                var ids = NextFileIDs.ToList().FindAll(p => !p.Equals(currMapId) && !p.Equals(lastNodeMapId));
                if (ids.Any())
                {
                    var id = ids.First();
                    var map = GetMapModel(id);
                    if (map != null)
                    {
                        if (CurrentMapModel == null || !map.Identifier.Equals(CurrentMapModel.Identifier))
                        {
                            if (map != CurrentMapModel)
                            {
                                isSet = SetSelectFile(map);
                            }
                        }
                    }

                    NextFileIDs.Pop();
                }
            }


            if (!isSet && lastNode != null && lastNode.MapModel.ParentFileModel != null)
            {
                // Only sibling mind maps that have a root node and are neither lastNode nor the
                // current map qualify; the first one in ChildFileModels order is used.
                var list = lastNode.MapModel.ParentFileModel.ChildFileModels.ToList().FindAll(p =>
                    p.FileType == MMMapType.MindMap && p.RootNodeModel != null && p != lastNodeMap &&
                    p != CurrentMapModel);
                if (list.Any())
                {
                    //3.返回到同级文件夹下的文件
                    var map = list.First();
                    isSet = SetSelectFile(map);
                }
                else
                {
                    //4.在中央知识地图中查找同级文件夹有没有文件存在
                    var allMaps = CurrentMapModel.RootFileModel.GetAllMapModel().FindAll(p =>
                        p.FileType == MMMapType.MindMap && p.RootNodeModel != null && p != lastNodeMap &&
                        p != CurrentMapModel);
                    if (allMaps.Any())
                    {
                        var map = allMaps.First();
                        isSet = SetSelectFile(map);
                    }
                }
            }

            if (!isSet)
            {
                //遍历查看所有文件  是否存在知识地图的地图 存在则claer 不存在则全部删除
                var allMaps = GetAllMapModels();
                var hasAns = false;
                foreach (var map in allMaps)
                {
                    if (map != null && map.FileType != MMMapType.Recycle && map.RootNodeModel != null)
                    {
                        isSet = SetSelectFile(map);
                        hasAns = true;
                        break;
                    }
                }
            }


            if (!isSet)
            {
                MapClear?.Invoke();
            }

            // Always raised, because the history stacks may have changed on any of the paths
            // above.
            PreOrNextFilesChanged?.Invoke();
        }


        /// <summary>
        /// Searches each top node's subtree through ContainNode; an empty or null Nodes gives
        /// false.
        /// </summary>
        public bool ContainedNode(FileTreeNode node)
        {
            if (Nodes != null && Nodes.Count > 0)
            {
                foreach (var n in Nodes)
                {
                    if (n.ContainNode(node))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the top of PreFileIDs. If that id resolves to a map other than the current one,
        /// the current id is pushed onto NextFileIDs and _curMap is set directly, bypassing the
        /// setter so forward history survives. For a mind map, SetSelectFile then finds it already
        /// current and only selects its node. Example: Pre [B, A] with B on top and current C gives
        /// Next [C], current B, Pre [A].
        /// </summary>
        public void PreFile()
        {
            if (PreFileIDs.Count > 0)
            {
                var id = PreFileIDs.First();
                var map = GetMapModel(id);
                if (map != null)
                {
                    if (_curMap == null || !map.Identifier.Equals(_curMap.Identifier))
                    {
                        if (_curMap != null)
                        {
                            NextFileIDs.Push(_curMap.Identifier);
                        }

                        _curMap = map;

                        SetSelectFile(map);

                        CurrentMapChanged?.Invoke();

                        PreFileIDs.Pop();
                        PreOrNextFilesChanged?.Invoke();
                        return;
                    }
                }

                // An entry that no longer resolves, or that equals the current map, is discarded,
                // and the next one is tried. The stack shrinks on each call, so the recursion
                // ends. PreOrNextFilesChanged may then fire once per level.
                PreFileIDs.Pop();
                PreFile();
            }

            PreOrNextFilesChanged?.Invoke();
        }

        /// <summary>
        /// Mirrors PreFile: the current id moves onto PreFileIDs, _curMap is set directly, and
        /// stale entries at the top of NextFileIDs are popped and skipped.
        /// </summary>
        public void NextFile()
        {
            if (NextFileIDs.Count > 0)
            {
                var id = NextFileIDs.First();
                var map = GetMapModel(id);
                if (map != null)
                {
                    if (_curMap == null || !map.Identifier.Equals(_curMap.Identifier))
                    {
                        if (_curMap != null)
                        {
                            PreFileIDs.Push(_curMap.Identifier);
                        }

                        _curMap = map;

                        SetSelectFile(map);

                        CurrentMapChanged?.Invoke();
                        NextFileIDs.Pop();

                        PreOrNextFilesChanged?.Invoke();
                        return;
                    }
                }

                NextFileIDs.Pop();
                NextFile();
            }

            PreOrNextFilesChanged?.Invoke();
        }

        /// <summary>
        /// Has a side effect: top entries whose ids no longer have a tree node are popped until a
        /// valid one is found or the stack is empty.
        /// </summary>
        public bool CanPreFile()
        {
            while (PreFileIDs.Count > 0)
            {
                var id = PreFileIDs.Peek();
                var node = GetTreeNode(id);

                if (node != null)
                {
                    return true;
                }

                PreFileIDs.Pop();
            }

            return false;
        }

        /// <summary>
        /// Like CanPreFile, it removes stale top entries from NextFileIDs before answering.
        /// </summary>
        public bool CanNextFile()
        {
            while (NextFileIDs.Count > 0)
            {
                var id = NextFileIDs.Peek();
                var node = GetTreeNode(id);
                if (node != null)
                {
                    return true;
                }

                NextFileIDs.Pop();
            }

            return false;
        }

        /// <summary>
        /// Copies each model's Expanded flag onto its TreeViewItem for recycle maps and maps with
        /// child files, then recurses into the child nodes. Any exception ends the walk silently.
        /// </summary>
        private void configNodeExpandState(FileTreeNode node)
        {
            try
            {
                var mapModel = node.MapModel;
                if (mapModel.FileType == MMMapType.Recycle || mapModel.ChildFileModels.Count > 0)
                {
                    var treeNode = GetTreeNode(mapModel.Identifier);
                    var treeViewItem = TargetTreeView.GetTreeViewItemFor(treeNode);
                    treeViewItem.IsExpanded = mapModel.Expanded;
                }

                if (node.Children != null && node.Children.Count > 0)
                {
                    foreach (FileTreeNode n in node.Children)
                    {
                        configNodeExpandState(n);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #region mark operation

        /// <summary>
        /// Returns an empty list when there are no top nodes.
        /// </summary>
        public List<FileTreeNode> GetAllModifyStateNode()
        {
            var result = new List<FileTreeNode>();

            if (Nodes != null && Nodes.Count > 0)
            {
                var modifyNode = GetModifyStateNodes(Nodes);
                result.AddRange(modifyNode);
            }

            return result;
        }


        /// <summary>
        /// 从传入的treenodes中查找含有修改标记的node
        /// </summary>
        /// <param name="nodes"></param>
        private List<FileTreeNode> GetModifyStateNodes(List<FileTreeNode> nodes)
        {
            // Recursion only continues below a node that has a ModifyTime itself, so a modified
            // child under an unmodified parent is not collected.
            var collection = new List<FileTreeNode>();
            foreach (var node in nodes)
            {
                if (node?.MapModel?.ModifyTime != null)
                {
                    collection.Add(node);
                    if (node.Children.Any())
                    {
                        collection.AddRange(GetModifyStateNodes(node.Children.ToList()));
                    }
                }
            }

            return collection;
        }

        public void ReSetAllNodesMark()
        {
            SetNodesMark(Nodes);
        }

        /// <summary>
        /// Unlike LoadTreeNode, this detects conflicts through ConflictOriginalFile, the copy from
        /// the cloud, and shows Modified for any ModifyTime, whatever its ModifyPriority. A map
        /// with ConflictFile, the local side, is collapsed with its tooltip turned off, and then
        /// goes through the same state chain as any other node.
        /// </summary>
        public void SetNodesMark(List<FileTreeNode> treeNodes)
        {
            foreach (var node in treeNodes)
            {
                if (node.MapModel.ConflictFile != null)
                {
                    node.TipContent = "本地文件";
                    node.TipEnable = false;
                    node.SetExpand(false);
                }

                if (node.MapModel.ConflictOriginalFile != null)
                {
                    node.SetFileState(FileTreeNode.FileMarkState.Conflict);
                    node.SetParentFileState(FileTreeNode.FileMarkState.Conflict);
                    node.TipContent = "冲突文件，此文件来自云端";
                    node.TipEnable = true;
                    node.SetExpand(false);
                }
                else if (node.MapModel.ModifyTime != null)
                {
                    node.SetFileState(FileTreeNode.FileMarkState.Modified);
                    node.SetParentFileState(FileTreeNode.FileMarkState.Modified);
                }
                else if (node.MapModel.UploadTime != null)
                {
                    node.SetFileState(FileTreeNode.FileMarkState.Upload);
                }
                else
                {
                    node.SetFileState(FileTreeNode.FileMarkState.None);
                }

                // Recurses into a snapshot of the children, so every level of the tree is
                // re-marked.
                if (node.Children.Count != 0)
                {
                    SetNodesMark(node.Children.ToList());
                }
            }
        }

        #endregion
    }
}
