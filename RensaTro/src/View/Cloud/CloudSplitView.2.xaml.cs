/*
 * Hosts the cloud part of the right-side list: a cloud file tree above a foldable recycle-bin
 * tree, divided by grid row 2 and a splitter. Only in the portable app type does the constructor
 * attach tree node managers to the two list views and subscribe to login, upload and refresh
 * events on the shared event aggregator. Login events show or hide the login panel, while upload
 * and file-refresh events call the file-list loader when the user is online. Unfolding the recycle
 * header restores the saved row height and fetches the recycle list on a background task, then
 * rebuilds that tree on the UI dispatcher.
 */
using RensaTro.Data;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Util;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Mind.Editor.ControlEx.MultiComboBox;
using MM.UI.Commons.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// CloudSplitView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSplitView : Border
    {
        /// <summary>
        /// Set in the constructor only for the portable app type; it stays null otherwise, as does
        /// the recycle manager below.
        /// </summary>
        private CloudFileTreeNodeMgr cloudFileTreeNodeMgr { get; set; }
        private CloudRecycleTreeNodeMgr recycleFileTreeNodeMgr { get; set; }

        /// <summary>
        /// Last expanded height of the recycle row, restored on unfold; raised to miniHeight before
        /// use when smaller, so a cached 150 becomes 200.
        /// </summary>
        private GridLength recycleHeightCatch = new GridLength(250);
        private int miniHeight = 200;
        /// <summary>
        /// Row height that marks the folded state; the fold handler compares row 2 against this
        /// value to decide which way to toggle.
        /// </summary>
        private GridLength collapsedHeight = new GridLength(30);

        public CloudSplitView()
        {
            InitializeComponent();

            // In other app types the view gets no managers and no event subscriptions, only its
            // XAML content.
            if (WPFUtil.CurrentAppType() == WPFUtil.AppType.PortableApp)
            {
                cloudFileTreeNodeMgr = new CloudFileTreeNodeMgr(cloudFileListView.treeView);
                recycleFileTreeNodeMgr = new CloudRecycleTreeNodeMgr(recycleListView.treeView);

                cloudFileListView.FileMG = cloudFileTreeNodeMgr;
                recycleListView.FileMG = recycleFileTreeNodeMgr;

                recycleListHeader.FoldedStateChanged += HeadView_FoldedStateChanged;

                SubscribeEvent();
            }
        }

        /// <summary>
        /// 云端列表默认是展开的状态 用户可点击折叠后隐藏列表
        /// </summary>
        /// <param name="folded"></param>
        private void HeadView_FoldedStateChanged(bool folded)
        {
            Logger.LogInfo(string.Format("用户事件-右侧列表-云端回收站列表{0}", (folded == true ? "隐藏" : "显示")));

            // The toggle direction comes from the current height of row 2, not from the folded
            // argument, which is only used for the log text.
            GridLength currentRowHeight = cloudSplitGrid.RowDefinitions[2].Height;
            if (recycleHeightCatch.Value < miniHeight)
            {
                recycleHeightCatch = new GridLength(miniHeight);
            }
            // GridLength.Equals compares both unit type and value, so only an absolute height of
            // exactly 30 counts as folded; any other height, star or auto included, is taken as
            // expanded and gets folded.
            if (currentRowHeight.Equals(collapsedHeight))   // 折叠状态
            {
                cloudSplitGrid.RowDefinitions[2].Height = recycleHeightCatch;
                splitter.IsEnabled = true;
                cloudSplitGrid.RowDefinitions[2].MinHeight = miniHeight;

                // Each unfold starts a fresh server fetch of the recycle list.
                LoadCloudRecycleDataList();
            }
            else        // 自定义高度
            {
                // Saves the height the user may have dragged with the splitter, so the next unfold
                // restores it.
                recycleHeightCatch = cloudSplitGrid.RowDefinitions[2].Height;
                cloudSplitGrid.RowDefinitions[2].Height = collapsedHeight;
                splitter.IsEnabled = false;
                // MinHeight drops to 30 so the row can shrink to the collapsed height, and with
                // the splitter disabled it cannot be dragged open again.
                cloudSplitGrid.RowDefinitions[2].MinHeight = collapsedHeight.Value;
            }
        }

        #region 事件
        /// <summary>
        /// Each of the four handlers takes a bool flag from its event.
        /// </summary>
        private void SubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FileUploadSuccessEvent>().Subscribe(OnFileUploadSuccessEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Subscribe(OnRefreshCloudFileList);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Subscribe(OnRefreshCloudRecycleList);

        }

        /// <summary>
        /// A false flag is ignored; the list is reloaded only when the flag is true and a user
        /// instance exists and is online.
        /// </summary>
        private void OnRefreshCloudFileList(bool state)
        {
            if (!state)
            {
                return;
            }
            if (User.Instance != null && User.Instance.isOnline)
            {
                Logger.LogInfo("用户事件-右侧列表-刷新云端文件列表");

                LoadServerDataList();
            }
        }

        private void OnRefreshCloudRecycleList(bool state)
        {
            if (!state)
            {
                return;
            }
            if (User.Instance != null && User.Instance.isOnline)
            {
                Logger.LogInfo("用户事件-右侧列表-刷新云端回收站列表");
            }
        }

        private void OnFileUploadSuccessEvent(bool state)
        {
            if (!state)
            {
                return;
            }
            if (User.Instance != null && User.Instance.isOnline)
            {
                Logger.LogInfo("用户事件-右侧列表-文件上传成功");

                LoadServerDataList();
            }
        }

        #endregion

        #region 获取用户信息
        /// <summary>
        /// The login panel is hidden only when the flag is true and the current user holds a
        /// non-empty token; a false flag, a missing user or token, or an exception in the check all
        /// leave it visible.
        /// </summary>
        private void GetUserInformation(bool state)
        {
            try
            {
                if (state)
                {
                    if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
                    {
                        cloudUserLoginPanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        cloudUserLoginPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    cloudUserLoginPanel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("获取用户信息时出错!", ex);
                cloudUserLoginPanel.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Marks the file list as loading; if that call throws, the error is logged and the list is
        /// set to failed with a count of zero on the dispatcher.
        /// </summary>
        private async Task LoadServerDataList()
        {
            try
            {
                cloudFileListView.UpdateLoadingState(LoadState.Loading);
            }
            catch (Exception ex)
            {
                Logger.LogException("加载云端文件列表时出错!", ex);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    cloudFileListView.UpdateLoadingState(LoadState.FAILURE);
                    cloudFileListView.UpdateFileCount(0);

                });
            }
        }

        /// <summary>
        /// Syncs local maps with the server: on a worker task it reads all local maps and the
        /// server's file info, requests files that are new or whose upload time differs, deletes
        /// local maps the server no longer lists, then rebuilds the file tree.
        /// </summary>
        private async void LoadServerData()
        {
            try
            {
                cloudFileListView.UpdateLoadingState(LoadState.Loading);

                var mapRepository = new MapRepository();
                var nodeRepository = new NodeRepository();

                List<MapModel> maplist = new List<MapModel>();

                await Task.Run(() =>
                {
                    string ServerState = "";
                    maplist = mapRepository.GetAll();

                    CloudDataInfo cloudDataInfo = ServerSessionUtil.RequestDataInfoList(User.Instance,out var requestResult1);

                    ServerState = requestResult1.State;
                    string SubState = requestResult1.State;

                    // Both states must be the string "200"; any other result, an empty state
                    // included, marks the list as failed with a count of zero.
                    if (!string.IsNullOrEmpty(ServerState) && ServerState.Equals("200") &&
                            !string.IsNullOrEmpty(SubState) && SubState.Equals("200"))
                    {
                        // A successful reply with no data counts as an empty cloud, not a failure.
                        if (cloudDataInfo == null)
                        {
                            cloudFileListView.UpdateLoadingState(LoadState.LOADED);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                cloudFileListView.UpdateFileCount(0);
                            });
                            return;
                        }


                        List<MapModel> serverFiles = cloudDataInfo.tfiles.ToModelList();
                        List<FileList> mapResult = new List<FileList>();
                        if (SubState == "200")
                        {
                            foreach (var fileModel in serverFiles)
                            {
                                // Server entries without an identifier are skipped. Example:
                                // server lists A with the same upload time as locally, B with a
                                // different time, and C not stored locally; only B and C go into
                                // the request list.
                                if (fileModel != null && !string.IsNullOrEmpty(fileModel.Identifier))
                                {
                                    MapModel map = maplist.FirstOrDefault(p => p.Identifier == fileModel.Identifier);
                                    if (map != null)
                                    {
                                        if (fileModel.UploadTime != map.UploadTime)
                                        {
                                            FileList file = new FileList(fileModel.Name, fileModel.Identifier);
                                            mapResult.Add(file);
                                        }
                                    }
                                    else
                                    {
                                        FileList file = new FileList(fileModel.Name, fileModel.Identifier);
                                        mapResult.Add(file);
                                    }
                                }
                            }

                            // Any local map whose identifier is absent from the server list is
                            // deleted recursively, so the local store matches the server.
                            foreach (var mapModel in maplist)
                            {
                                if (!serverFiles.Exists(c => c.Identifier == mapModel.Identifier))
                                {
                                    mapRepository.DeleteByRecursion(mapModel);
                                }
                            }

                            if (mapResult.Count > 0)
                            {
                                HttpWebRequest request = null;
                                // Each callback whose state is "200" and carries a model saves it
                                // to the database and then rebuilds the whole tree from the root
                                // folder.
                                ServerSessionUtil.RequestFileList(mapResult, ref request, async (progress, downloadModel, dataRequestResult) =>
                                {
                                    string SubState1 = dataRequestResult.State;
                                    if (downloadModel != null && "200".Equals(SubState1))
                                    {
                                        await downloadModel.SaveToDatabase();
                                        UpdateFileTreeView();
                                    }
                                });
                            }
                            else
                            {
                                // With nothing to request the tree is still rebuilt, so deletions
                                // made above show up.
                                UpdateFileTreeView();
                            }
                        }
                        else
                        {
                            UpdateFileTreeView();
                        }
                    }
                    else
                    {
                        cloudFileListView.UpdateLoadingState(LoadState.FAILURE);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            cloudFileListView.UpdateFileCount(0);
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException("加载云端文件列表时出错!", ex);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    cloudFileListView.UpdateLoadingState(LoadState.FAILURE);
                    cloudFileListView.UpdateFileCount(0);

                });
            }
        }

        /// <summary>
        /// 更新右侧文件树
        /// </summary>
        private void UpdateFileTreeView()
        {
            // The root folder is read on the calling thread; only the loading state and the
            // manager calls run on the UI dispatcher.
            var mapRepository = new MapRepository();
            MapModel rootMap = mapRepository.GetRootFolder();

            Application.Current.Dispatcher.Invoke(() =>
            {
                cloudFileListView.UpdateLoadingState(LoadState.LOADED);

                //右侧列表树重新加载
                cloudFileTreeNodeMgr.ClearAllNodes();
                // Nodes are cleared first so the reload does not append to the old tree.
                cloudFileTreeNodeMgr.LoadCloudTreeNode(rootMap);
            });
        }

        /// <summary>
        /// 加载右侧回收站列表
        /// 首次加载数据为空
        /// </summary>
        
        private void LoadCloudRecycleDataList()
        {
            // Sets the loading state, then fetches on a task that is not awaited, so the fold
            // handler returns at once.
            Application.Current.Dispatcher.Invoke(() =>
            {
                recycleListView.UpdateLoadingState(LoadState.Loading);
            });
            Task.Run(() =>
            {
                try
                {
                    string state = "";
                    List<CloudRecycleItem> cloudRecycleList = ServerSessionUtil.RequestCloudRecycleFileList(User.Instance, ref state);

                    // When the returned state is empty none of the branches below run, and the
                    // view keeps the loading state set above.
                    if (!string.IsNullOrEmpty(state))
                    {
                        if (state.Equals("200"))
                        {
                            // A null and an empty list are treated alike: zero count, loaded state
                            // and no tree source.
                            if (cloudRecycleList == null || !cloudRecycleList.Any())
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    recycleListView.UpdateLoadingState(LoadState.LOADED);
                                    recycleListHeader.UpdateRecycleFileCount(0);
                                    recycleListView.treeView.ItemsSource = null;
                                });
                                return;
                            }

                            //按照时间排序
                            cloudRecycleList.Sort((first, second) =>
                            {
                                // Negating CompareTo sorts newest first: for recycle times 5 and 9
                                // the compare gives -1, flipped to 1, so 9 comes before 5.
                                return first.recycleTime.CompareTo(second.recycleTime) * (-1);
                            });
                            List<MapModel> recycleList = new List<MapModel>();

                            cloudRecycleList.ForEach(recycleItem =>
                            {
                                // Items with no files are dropped here, so the shown count can be
                                // lower than the number of items the server returned.
                                if (recycleItem.tfiles != null && recycleItem.tfiles.Any())
                                {
                                    List<MapModel> mapModels = recycleItem.tfiles.ToModelList();

                                    //过滤根文件夹的展开和箭头状态
                                    mapModels.FindAll(p => p.ParentFileModel == null && p.FileType==MMMapType.NewFolder).ForEach(map =>
                                    {
                                        // Top-level folders are shown collapsed.
                                        map.Expanded = false;
                                    });

                                    //维护联系
                                    CloudDataTransMg.RebuildRelationship(mapModels);

                                    //获取被删除的节点
                                    MapModel recycleMapNode = mapModels.Find(p =>
                                    {
                                        // Only the model whose identifier matches the recycle item
                                        // becomes a tree root; its relations were rebuilt just
                                        // above, so the rest of its files hang beneath it. When no
                                        // model matches, the item is left out.
                                        return p.Identifier.Equals(recycleItem.identifier);
                                    });

                                    if (recycleMapNode != null)
                                    {
                                        recycleList.Add(recycleMapNode);
                                    }
                                }
                            });

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                //右侧列表树重新加载
                                recycleFileTreeNodeMgr.ClearAllNodes();

                                recycleListView.UpdateLoadingState(LoadState.LOADED);
                                recycleFileTreeNodeMgr.LoadRecycleTreeNode(recycleList);

                                // The shown count is the number of matched roots, not of all files
                                // inside them.
                                int fileCount = recycleList.Count;
                                recycleListHeader.UpdateRecycleFileCount(fileCount);
                                // The tree is bound to the manager's node collection only after
                                // the nodes are loaded.
                                recycleListView.treeView.ItemsSource = recycleFileTreeNodeMgr.Nodes;
                            });
                        }
                        else if (state.Equals("204") || state.Equals("205") || state.Equals("206"))
                        {
                            // For these states the user is told the login has expired and a false
                            // LoginNotify is published, which GetUserInformation turns into a
                            // visible login panel; the loading state is not changed in this
                            // branch.
                            MessageBox.Show("登录信息已过期，请重新登录后在试");
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().
                                      Publish(false);
                            });
                        }
                        else
                        {
                            // Any other non-empty state is shown as a failure with a count of
                            // zero.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                recycleListView.UpdateLoadingState(LoadState.FAILURE);
                                recycleListHeader.UpdateRecycleFileCount(0);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载云端回收站列表时出错！", ex);
                    // Exceptions from the request or from building the tree end in the same failed
                    // state with a count of zero.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        recycleListView.UpdateLoadingState(LoadState.FAILURE);
                        recycleListHeader.UpdateRecycleFileCount(0);
                    });
                }
            });
        }

        /// <summary>
        /// Loads the recycle tree through ServerHelp: it takes recycle entries of type 2, downloads
        /// their maps and nodes, rebuilds their relationships and loads the result, then adds each
        /// map that matches a requested identifier.
        /// </summary>
        private async void LoadRecycleData()
        {
            try
            {
                recycleListView.UpdateLoadingState(LoadState.Loading);
                var server = new ServerHelp();

                List<ServerMapModel> mapModels = new List<ServerMapModel>();
                List<ServerNodeModel> nodeModels = new List<ServerNodeModel>();

                List<MapModel> mapRecycleList = new List<MapModel>();
                List<NodeModel> nodeRecycleList = new List<NodeModel>();
                List<string> fileids = new List<string>();
                
                List<MapModel> recycleList = await Task.Run(() =>
                {
                    List<DataRecycleListItemInfo> list = server.RequestDataRecycleList();

                    // Only entries whose type is 2 are requested; other entries are left out of
                    // both the download and the count.
                    fileids = list.Where(p => p.type == 2).Select(s => s.identifier).ToList();
                    bool success = server.RequestDataRecycleDownload(fileids, out mapModels,  out nodeModels);
                    if (success)
                    {
                        mapRecycleList = mapModels.ToModelList();
                        nodeRecycleList = nodeModels.ToModelList();
                        // Returns null when the download reports failure, and that null is what
                        // reaches LoadRecycleTreeNode below.
                        return new DownloadModel().RebuildRelationship(mapRecycleList, nodeRecycleList);
                    }
                    return null;
                });

                // When this method is started on the UI thread, the code after the await runs
                // there too, so the views are updated without the dispatcher.
                recycleFileTreeNodeMgr.ClearAllNodes();
                recycleListView.UpdateLoadingState(LoadState.LOADED);
                recycleFileTreeNodeMgr.LoadRecycleTreeNode(recycleList);

                // The count grows only for identifiers found among the downloaded maps. Example:
                // three identifiers of which two have maps give a count of 2.
                int FileCount = 0;
                foreach (var fileid in fileids)
                {
                    MapModel recycleMap = mapRecycleList.FirstOrDefault(p => p.Identifier == fileid);
                    if (recycleMap != null)
                    {
                        recycleFileTreeNodeMgr.LoadRecycleTreeNode(recycleMap);
                        FileCount++;
                    }
                }
                recycleListHeader.UpdateRecycleFileCount(FileCount);
            }
            catch (Exception ex)
            {
                // A failure anywhere, the download included, resets the list to failed with a
                // count of zero.
                Logger.LogException("加载云端回收站时出错！", ex);
                recycleListView.UpdateLoadingState(LoadState.FAILURE);
                recycleListHeader.UpdateRecycleFileCount(0);
            }
        }
    }
}
