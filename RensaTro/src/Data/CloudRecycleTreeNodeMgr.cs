/*
 * Recycle-bin counterpart of the cloud tree manager. It loads MapModel hierarchies into Nodes, the
 * bound ItemsSource of the TreeViewEx, and sends restore, recycle or recycle-delete commands for a
 * chosen node to the server. Several maps can be loaded at once, each becoming its own root. After
 * a successful server call it publishes refresh events rather than editing the tree, and a failure
 * shows a message box.
 */
using ELLEDEX.Business.Model.Map;
using System.Collections.Generic;
using System.IO.Compression;
using ELLEDEX.Infrastructure;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model.Adapter.Server;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Infrastructure.Log;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace RensaTro.Data
{
    public class CloudRecycleTreeNodeMgr : BaseTreeNodeMgr
    {
        public event NoArgsHandle CurrentMapChanged;

        public ObservableCollection<FileTreeNode> Nodes { get; private set; }

        public MapModel CurrentMapModel { set; get; }

        public CloudRecycleTreeNodeMgr(TreeViewEx treeView) : base(treeView)
        {
            // Bound to the tree view once, so clearing or adding roots here updates the display
            // directly.
            Nodes = new ObservableCollection<FileTreeNode>();
            TargetTreeView.ItemsSource = Nodes;
        }

        public void ClearAllNodes()
        {
            Nodes.Clear();
        }

        public void LoadRecycleTreeNode(MapModel mapModel)
        {
            if (mapModel != null)
            {
                // A root is added only when LoadTreeNode returns a node.
                FileTreeNode rootNode = LoadTreeNode(null, mapModel);
                if (rootNode != null)
                {
                    Nodes.Add(rootNode);
                }
            }
        }

        public void LoadRecycleTreeNode(List<MapModel> list)
        {
            // Each entry is loaded as a separate root in list order. An entry that
            // IsContainMapModel reports as already present, such as one loaded earlier as a child
            // of a previous entry, adds nothing.
            list.ForEach(map =>
            {
                LoadRecycleTreeNode(map);
            });
        }

        public FileTreeNode LoadTreeNode(FileTreeNode parentNode, MapModel mapModel)
        {
            if (mapModel == null)
            {
                return null;
            }

            // A map already in the tree stops the recursion for its whole subtree.
            if (IsContainMapModel(mapModel))
            {
                return null;
            }

            FileTreeNode currentTreeNode = CreateNewNode(mapModel);
            AddNodeToNodeTree(parentNode, mapModel, currentTreeNode);
            // Children go under the node just created for this map, depth-first along
            // ChildFileModels.
            foreach (var childMap in mapModel.ChildFileModels)
            {
                LoadTreeNode(currentTreeNode, childMap);
            }

            return currentTreeNode;
        }

        public void RestoreRecycleFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // A non-root node leaves the view immediately, whatever the server result; a root node
            // stays in place.
            if (!currentMapModel.IsRootMap)
            {
                node.Parent.Children.Remove(node);
                OperateMapModel(currentMapModel, CommandType.RestoreData);
            }
            else
            {
                OperateMapModel(currentMapModel, CommandType.RestoreData);
            }
        }

        /// <summary>
        /// 删除回收站文件
        /// </summary>
        /// <param name="node"></param>
        public void DeleteRecycleFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // Same pattern, sending DeleteRecycle; on success only the recycle list is told to
            // refresh.
            if (!currentMapModel.IsRootMap)
            {
                node.Parent.Children.Remove(node);
                OperateMapModel(currentMapModel, CommandType.DeleteRecycle);
            }
            else
            {
                OperateMapModel(currentMapModel, CommandType.DeleteRecycle);
            }
        }


        /// <summary>
        /// 删除云端文件
        /// </summary>
        /// <param name="node"></param>
        public void DeleteCloudFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // Same pattern, sending AddRecycle; on success both lists are told to refresh.
            if (!currentMapModel.IsRootMap)
            {
                node.Parent.Children.Remove(node);
                OperateMapModel(currentMapModel, CommandType.AddRecycle);
            }
            else
            {
                OperateMapModel(currentMapModel, CommandType.AddRecycle);
            }
        }

        /// <summary>
        /// Private here, unlike the cloud manager's version. The ServerHelp call runs on a pool
        /// thread, and the await resumes on the caller's context.
        /// </summary>
        private async void OperateMapModel(MapModel mapModel, CommandType commandType)
        {
            if (mapModel != null)
            {
                List<string> fileList = new List<string>();
                fileList.Add(mapModel.Identifier);


                var result = await Task.Run(() =>
                {
                    ServerHelp serverHelp = new ServerHelp();
                    bool res = false;
                    // Any other value leaves res false and ends in the failure message.
                    switch (commandType)
                    {
                        case CommandType.AddRecycle:
                            res = serverHelp.RecycleCloudData(fileList);
                            break;
                        case CommandType.RestoreData:
                            res = serverHelp.RestoreDataRecycle(fileList);
                            break;
                        case CommandType.DeleteRecycle:
                            res = serverHelp.DeleteRecycle(fileList);
                            break;
                    }

                    return res;
                });

                if (result)
                {
                    //通知刷新云端列表和回收站列表
                    if (commandType == CommandType.AddRecycle || commandType == CommandType.RestoreData)
                    {
                        // Restoring or recycling changes both lists, so both refresh events are
                        // published; DeleteRecycle changes only the recycle list.
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Publish(true);
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Publish(true);
                    }
                    else
                    {
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Publish(true);
                    }
                }
                else
                {
                    MessageBox.Show("操作失败,请重新操作!");
                }
            }
        }

        //跳转到指定的node
        public void SetSelectFile(MapModel mapModel, bool loadFile = true)
        {
            // Global maps are jumped to directly. For other maps, the last non-DataMap with a
            // RootNodeModel found in GetAllMapModel wins, since the loop keeps overwriting
            // jumpToMap.
            MapModel jumpToMap = null;
            if (mapModel.FileType == MMMapType.GlobalMap)
            {
                jumpToMap = mapModel;
            }
            else
            {
                foreach (var map in mapModel.GetAllMapModel())
                {
                    if (map != null && map.FileType != MMMapType.DataMap)
                    {
                        if (map.RootNodeModel != null)
                        {
                            jumpToMap = map;
                        }
                    }
                }
            }

            if (jumpToMap != null)
            {
                SetSelectNode(jumpToMap.Identifier);
                if (loadFile)
                {
                    ChangeCurrentMapModel(jumpToMap);
                }
                else
                {
                    // Assigns the map without raising CurrentMapChanged.
                    CurrentMapModel = jumpToMap;
                }
            }
            else
            {
                // With no candidate, only the given map's node is selected.
                SetSelectNode(mapModel.Identifier);
            }
        }

        /// <summary>
        /// 切换当前地图
        /// </summary>
        /// <param name="mapModel"></param>
        public void ChangeCurrentMapModel(MapModel mapModel)
        {
            // Raises CurrentMapChanged only on a change; repeated calls with the same map are
            // silent.
            if (CurrentMapModel != mapModel)
            {
                CurrentMapModel = mapModel;

                CurrentMapChanged?.Invoke();
            }
        }


        /// <summary>
        /// Depth-first pre-order search that returns the first match or null.
        /// </summary>
        private FileTreeNode GetTreeNode(FileTreeNode node, string id)
        {
            if (node.MapModel.Identifier.Equals(id))
            {
                return node;
            }

            foreach (var child in node.Children)
            {
                var targetNode = GetTreeNode(child, id);
                if (targetNode != null)
                {
                    return targetNode;
                }
            }

            return null;
        }


        /// <summary>
        /// 获取对应映射下地所有地图模型
        /// </summary>
        /// <returns></returns>
        private List<MapModel> GetAllMapModels(FileTreeNode node)
        {
            // Flattens the node's map and its descendants' maps in pre-order.
            List<MapModel> mapModels = new List<MapModel>();
            mapModels.Add(node.MapModel);
            foreach (var childNode in node.Children)
            {
                mapModels.AddRange(GetAllMapModels(childNode));
            }

            return mapModels;
        }

        /// <summary>
        /// A separate nested enum with the same values as the cloud manager's.
        /// </summary>
        public enum CommandType
        {
            AddRecycle = 1,
            RestoreData = 2,
            DeleteRecycle = 3
        }

        public delegate void NoArgsHandle();
    }
}
