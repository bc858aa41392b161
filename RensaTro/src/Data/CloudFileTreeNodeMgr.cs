/*
 * Manages the cloud file tree by turning MapModel hierarchies into FileTreeNode items in Nodes,
 * which is the bound ItemsSource of the given TreeViewEx, and by tracking the current map.
 * Recycle, restore and recycle-delete actions go through OperateMapModel. That method calls
 * ServerHelp off the UI thread, then publishes refresh events rather than editing the tree itself.
 * SetSelectFile picks the map to jump to, and ChangeCurrentMapModel raises CurrentMapChanged only
 * when the current map changes.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using ELLEDEX.Business.Model.Adapter.Server;
using System.Threading.Tasks;
using System.Windows;
using ELLEDEX.Business.Service.Session;
using System.Timers;
using System.Windows.Controls;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Business.Model.Adapter;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Infrastructure;
using ELLEDEX.IncidentReporting.Operation;
using MM.UI.Commons;


namespace RensaTro.Data
{
    public class CloudFileTreeNodeMgr : BaseTreeNodeMgr
    {
        public event FileLoadDelegate FileLoadEvent;

        public event NoArgsHandle CurrentMapChanged;

        public ObservableCollection<FileTreeNode> Nodes { get; private set; }

        public MapModel CurrentMapModel { set; get; }

        public CloudFileTreeNodeMgr(TreeViewEx treeView) : base(treeView)
        {
            // Nodes is bound to the tree view once here, so later Add and Clear calls update the
            // view without rebinding.
            Nodes = new ObservableCollection<FileTreeNode>();
            TargetTreeView.ItemsSource = Nodes;
        }

        public void ClearAllNodes()
        {
            Nodes.Clear();
        }

        /// <summary>
        /// 从映射关系中恢复节点数据
        /// </summary>
        /// <param name="rootMap"></param>
        public void LoadCloudTreeNode(MapModel rootMap)
        {
            // A root is added to Nodes only when the recursive load returns a node, that is, when
            // the map is not already in the tree.
            if (rootMap == null) return;
            FileTreeNode rootFileTreeNode = LoadCloudTreeNode(null, rootMap);
            if (rootFileTreeNode != null)
            {
                Nodes.Add(rootFileTreeNode);
            }
        }

        //加载远端历史数据
        public FileTreeNode LoadCloudTreeNode(FileTreeNode parentNode, MapModel mapModel)
        {
            if (mapModel == null)
            {
                return null;
            }

            // When IsContainMapModel reports the map as present, this returns null and its whole
            // subtree is skipped rather than shown twice.
            if (IsContainMapModel(mapModel))
            {
                return null;
            }

            FileTreeNode currentTreeNode = CreateNewNode(mapModel);
            // The node is attached before its children load, so each recursive call gets an
            // already placed parent; recursion follows ChildFileModels depth-first.
            AddNodeToNodeTree(parentNode, mapModel, currentTreeNode);
            foreach (var childMap in mapModel.ChildFileModels)
            {
                LoadCloudTreeNode(currentTreeNode, childMap);
            }

            return currentTreeNode;
        }


        public void RestoreRecycleFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // A non-root node is taken out of its parent's Children before the server answers and
            // is not put back if the call fails. A root node stays in place.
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

        public void DeleteRecycleFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // Same pattern, sending DeleteRecycle; on success only the recycle list refresh event
            // is published.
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

        public void DeleteCloudFile(FileTreeNode node)
        {
            MapModel currentMapModel = node.MapModel;
            // Same pattern, sending AddRecycle; on success both the cloud list and the recycle
            // list refresh events are published.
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
        /// 下载文件
        /// </summary>
        /// <param name="fileTreeNode"></param>
        public void DownloadFile(FileTreeNode fileTreeNode)
        {
            void UserLogin()
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    new View.UserModule.UserLoginWindow(LoginOrRegistrationOperation.Source.DownloadFile);
                });
            }

            // With no token, the login window is created through the dispatcher so it belongs to
            // the UI thread, and the method returns.
            if (string.IsNullOrEmpty(User.Instance.token))
            {
                UserLogin();
                return;
            }

            // A node without a MapModel gets a message and is ignored.
            if (fileTreeNode.MapModel == null)
            {
                MessageBox.Show("指定内容其他平台删除！");
                return;
            }

            var loadingWindow = new View.Other.LoadingWindow();
            loadingWindow.SetTitle(LanguageHelper.GetValue("DealWithWait"));
        }

        /// <summary>
        /// Being async void, it cannot be awaited by callers. The server call runs on a pool
        /// thread, and the code after await resumes on the caller's context, where events are
        /// published or the failure message is shown.
        /// </summary>
        public async void OperateMapModel(MapModel mapModel, CommandType commandType)
        {
            if (mapModel != null)
            {
                // The server calls take a list, but only this one map's Identifier is sent.
                List<string> fileList = new List<string>();
                fileList.Add(mapModel.Identifier);

                var result = await Task.Run(() =>
                {
                    ServerHelp serverHelp = new ServerHelp();
                    bool res = false;
                    // A value outside the three enum members matches no case and leaves res false,
                    // which is reported as a failure.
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
                        // AddRecycle and RestoreData change both lists, so both refresh events are
                        // published with true. DeleteRecycle affects only the recycle list.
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

        /// <summary>
        /// Nested here, so it is a distinct type from CloudRecycleTreeNodeMgr.CommandType despite
        /// the same values.
        /// </summary>
        public enum CommandType
        {
            AddRecycle = 1,
            RestoreData = 2,
            DeleteRecycle = 3
        }

        public delegate void FileLoadDelegate(MapModel rootMap, List<MapModel> changeMaps);

        public delegate void NoArgsHandle();

        //跳转到指定的node
        public void SetSelectFile(MapModel mapModel, bool loadFile = true)
        {
            // Global maps are jumped to directly. Otherwise the last non-DataMap with a
            // RootNodeModel wins, because the loop never stops early; for example, [A with root, B
            // DataMap, C with root] selects C.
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
                // With loadFile false, CurrentMapModel is set without raising CurrentMapChanged.
                if (loadFile)
                {
                    ChangeCurrentMapModel(jumpToMap);
                }
                else
                {
                    CurrentMapModel = jumpToMap;
                }
            }
            else
            {
                // When no map qualifies, the given map's own node is selected and the current map
                // is left unchanged.
                SetSelectNode(mapModel.Identifier);
            }
        }

        /// <summary>
        /// 切换当前地图
        /// </summary>
        /// <param name="mapModel"></param>
        public void ChangeCurrentMapModel(MapModel mapModel)
        {
            // Setting the same map again raises nothing, so handlers run once per change.
            if (CurrentMapModel != mapModel)
            {
                CurrentMapModel = mapModel;

                CurrentMapChanged?.Invoke();
            }
        }


        /// <summary>
        /// Pre-order depth-first search that returns the first node whose map Identifier equals id,
        /// or null.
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
            // Returns the node's map followed by its descendants' maps in pre-order. For example,
            // root R with children X (child Y) and Z gives [R, X, Y, Z].
            List<MapModel> mapModels = new List<MapModel>();
            mapModels.Add(node.MapModel);
            foreach (var childNode in node.Children)
            {
                mapModels.AddRange(GetAllMapModels(childNode));
            }

            return mapModels;
        }
    }
}
