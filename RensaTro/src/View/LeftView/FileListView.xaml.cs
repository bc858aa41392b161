using GalaSoft.MvvmLight;
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Data;
using RensaTro.Data;
using RensaTro.Data.Sync;
using RensaTro.UserAccount;
using RensaTro.View.Cloud;
using RensaTro.View.Other;
using RensaTro.View.UserModule;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using NetPowAnalysisUnite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static RensaTro.Data.FileTreeNode;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// Interaction logic for FileListView.xaml
    /// 左侧目录图
    /// </summary>
    public partial class FileListView : Border
    {
        private FileTreeNodeMgr fileMG;

        /// <summary>
        /// One-shot work run after the next ItemChanged and then cleared.
        /// </summary>
        public Action TreeViewUpdateAction;
        /// <summary>
        /// 文件树管理类的GET，SET
        /// </summary>
        public FileTreeNodeMgr FileMG
        {
            get => fileMG;
            set
            {
                if (fileMG != null)
                {
                    fileMG.ConflictMarkShouldUpdateEvent -= FileMG_ConflictMarkShouldUpdateEvent;
                }

                fileMG = value;
                fileMG.ConflictMarkShouldUpdateEvent += FileMG_ConflictMarkShouldUpdateEvent;
            }
        }

        /// <summary>
        /// 画布，文件选中时的事件
        /// </summary>
        public event SelectionChange SelectionChanged;
        public delegate void SelectionChange(List<FileTreeNode> selectNodes);

        /// <summary>
        /// 画布，新建文件事件
        /// </summary>
        public event FileEventArgs NewFileCreated;
        public delegate void FileEventArgs(FileTreeNode node);
        /// <summary>
        /// 画布，文件删除事件
        /// </summary>
        public event FileEventArgs FileDeleted;

        //画布 文件搜索事件
        public event StringArgsDelegate FileSearchEvent;
        public delegate void StringArgsDelegate(string keyword);
        public event StringArgsDelegate RerenderMap;
        //文件加载
        public event FileLoadDelegate FileLoadEvent;
        public delegate void FileLoadDelegate(ELLEDEX.Business.Model.Map.MapModel mapModel, bool needReRenderMap);

        public delegate void UploadCallbackAction(bool success, string message);
        
        /// <summary>
        /// 当前修改处于冲突状态的节点
        /// </summary>
        private FileTreeNode _needRenameNode;

        /// <summary>
        /// 当前界面展示模式
        /// </summary>
        FileDisplayMode fileDisplayMode = FileDisplayMode.File;
        private ConflictSyncWindow ConflictSyncWindow;

        /// <summary>
        /// Results of the last search, used by expand and collapse in search mode.
        /// </summary>
        List<FileTreeNode> searchedTreeNodes = new List<FileTreeNode>();

        /// <summary>
        /// The node the menu commands act on; null means the empty area.
        /// </summary>
        FileTreeNode _rightClickNode = null;

        /// <summary>
        /// The last keyword passed to LoadSearchFile.
        /// </summary>
        string currKeyword;

        private bool _isCopyProject =false;










        /// <summary>
        /// 构造方法
        /// </summary>
        public FileListView()
        {
            // InitializeComponent must run first, because treeView, FileSearchBar and
            // fileListHeader come from the XAML.
            InitializeComponent();
            treeView.OnSelecting += new EventHandler<SelectionChangedCancelEventArgs>(TreeView_OnSelecting);

            treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
            treeView.ItemEndEdting += new System.Windows.Controls.TreeViewEx.TreeViewItemEvent(TreeView_ItemEndEdting);
            treeView.ItemChanged += TreeView_ItemChanged;
            treeView.ItemExpandChanged += TreeView_ItemExpandChanged;
            treeView.MouseDoubleClick += TreeView_MouseDoubleClick;
            treeView.ItemEnter += TreeView_ItemEnter;
            treeView.ItemLeave += TreeView_ItemLeave;

            SubscribeEvent();

            FileSearchBar.TextChanged += FileSearchBar_TextChanged;
            treeView.ScrollChangedEvent += ScrollChangedHandler;

            fileListHeader.AutosyncCommand += FileListHeader_AutosyncCommand;
        }

        private void FileListHeader_AutosyncCommand(FileSyncConflictHandleType conflictHandleType)
        {
            LogOrSync(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.SyncCloud, conflictHandleType);
        }

        /// <summary>
        /// 用户操作-同步云端
        /// </summary>
        /// <param name="conflictHandleType"></param>
        /// <param name="flag">是否跳过会员检查</param>
        public void SyncFile(FileSyncConflictHandleType conflictHandleType = FileSyncConflictHandleType.None, bool flag = false)
        {
            TrackManager.Instance.RecordSync();
            // Only logged-in users without membership are stopped here; LogOrSync sends users
            // without a token to login first. flag skips the check. The web platform gets the
            // modal purchase window, other platforms get the VIP window for data sync.
            if (!User.Instance.IsVIP && !string.IsNullOrEmpty(User.Instance.token) && !flag)
            {
                if (MainWindow.CurrentPlatform == DataServicesPlatform.Web)
                {
                    var window = new BuyVipWindow
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    window.ShowDialog();
                    return;
                }
                VipWindow.ShowVipWindow(ELLEDEX.Business.Service.Session.ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID),VIPFunctionIDs.DataSynchronizationID);
                return;
            }
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.SynchronizationDataUpload("开始", "无");

            // Only maps whose ModifyPriority is at least Name get the syncing mark. This relies on
            // the enum order, where Name is the lowest level that counts as a change to sync.
            List<FileTreeNode> needSyncTreeNodes = new List<FileTreeNode>();
            var result = FileMG.GetAllModifyStateNode();

            if (result.Count>0)
            {
                foreach (var fileTreeNode in result)
                {
                    if (fileTreeNode.MapModel.ModifyPriority >= ModifyPriority.Name)
                    {
                        needSyncTreeNodes.Add(fileTreeNode);
                    }
                }
            }

            FileSyncManager.GetInstance().SyncFiles(new FileSyncInfo()
            {
                ConflictHandleType = conflictHandleType,
                IsSyncByHand = true
            }, new FileSyncManager.SyncBeginCallback(() =>
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncingFileStatusEvent>().Publish(0);

                SetSyncMark(needSyncTreeNodes, Visibility.Visible);

                MindMessageNotice.ShowNotice(LanguageHelper.GetValue("Synchronizating"), MessageNoticeType.MessageNoticeTypeOfLoading);
            })
            , new FileSyncManager.SyncSucceedCallback(succeedResult =>
            {
                // This runs on the callback's thread, before the UI work is marshalled below.
                FileSyncManager.GetInstance().PublishSyncState(TaskStatusCode.Succeed);
                // Sync callbacks may arrive off the UI thread, so UI work goes through the
                // dispatcher. Application.Current is null during shutdown, and the work is then
                // skipped.
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    MindMessageNotice.CloseNotice(LanguageHelper.GetValue("SynchronizationSuccess"), MessageNoticeType.MessageNoticeTypeOfSuccess);
                    AnalysisServices.SendDataBuriedPoint("同步成功");
                    NetPowAnalysisManager.ReportPageLoad("同步成功");
                    ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.SynchronizationDataUpload("成功", "无");

                    SetSyncMark(needSyncTreeNodes, Visibility.Collapsed);

                    // The file list is reloaded only when the sync returned a root and asked for a
                    // reload.
                    if (succeedResult.RootMap != null && succeedResult.NeedReloadLocalFileList)
                    {
                        FileLoadEvent?.Invoke(succeedResult.RootMap,succeedResult.NeedReRenderMap);
                    }

                    if (succeedResult.NeedReloadLocalRecycleFileList)
                    {
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalRecycleList>().Publish(true);
                    }
                }));
            })
            , new FileSyncManager.SyncFailedCallback(failedResult =>
            {
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    MindMessageNotice.CloseNotice(TaskStatusCodeString.ToString(failedResult.TaskStatusCode), MessageNoticeType.MessageNoticeTypeOfFailed);
                    SetSyncMark(needSyncTreeNodes, Visibility.Collapsed);

                    // A default text is set so that the log line and the upload are never empty.
                    if (string.IsNullOrEmpty(failedResult.ErrorMessage))
                    {
                        failedResult.ErrorMessage = "未知错误！";
                    }

                    Logger.LogError("同步失败：" + failedResult.ErrorMessage);
                    ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.SynchronizationDataUpload("失败", failedResult.ErrorMessage);
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>().Publish((int)failedResult.TaskStatusCode);
                }));

                // BeginInvoke queues the conflict question behind the failure notice above instead
                // of blocking the sync callback. A chosen side starts a fresh SyncFile with that
                // handling type; the membership check runs again. Cancel and Close do nothing.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (failedResult.TaskStatusCode == TaskStatusCode.FileConflict)
                    {
                        MindMessageResult result = MindMessageBox.ShowQuestion(LanguageHelper.GetValue("SyncFileVersionConflict"), LanguageHelper.GetValue("LocalCloudModify"), LanguageHelper.GetValue("UploadLocalFile"), LanguageHelper.GetValue("DownLoadCloudFile"), LanguageHelper.GetValue("Cancel"));
                        switch (result)
                        {
                            case MindMessageResult.Cancel:
                            case MindMessageResult.Close:
                                break;
                            case MindMessageResult.OK1:
                                SyncFile(FileSyncConflictHandleType.UploadOnConfilct);
                                break;
                            case MindMessageResult.OK2:
                                SyncFile(FileSyncConflictHandleType.DownloadOnConflict);
                                break;
                        }
                    }
                }));
            }));
        }


        /// <summary>
        /// Only clearing the box fires the event here; a non-empty search waits for SearchStarted.
        /// </summary>
        private void FileSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(FileSearchBar.Text))
            {
                FileSearchEvent?.Invoke("");
            }
        }
        /// <summary>
        /// 订阅事件
        /// </summary>
        private void SubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<MapNameChangedEvent>().Subscribe(MapNameChanged);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncStatusEvent>().Subscribe(OnDataSyncSuccessStatusEvent);
        }
        /// <summary>
        /// 节点名称变化
        /// </summary>
        /// <param name="map"></param>
        private void MapNameChanged(ELLEDEX.Business.Model.Map.MapModel map)
        {
            RefreshTreeNodeName(map);
            NameChangeToRefreshTabNodes(map);
        }

        /// <summary>
        /// 节点名称变化通知Map
        /// </summary>
        /// <param name="map"></param>
        private void NameChangeToRefreshTabNodes(ELLEDEX.Business.Model.Map.MapModel map)
        {
            if (FileMG.TabNodes != null)
            {
                foreach (FileTreeNode node in FileMG.TabNodes)
                {
                    if (node.MapModel.Identifier.Equals(map.Identifier))
                        FileMG.RefreshTabNode();
                }
            }
        }

        /// <summary>
        /// 通知文件列表目录树节点的名称发生变化
        /// </summary>
        /// <param name="mapModel"></param>
        private void RefreshTreeNodeName(ELLEDEX.Business.Model.Map.MapModel mapModel, FileTreeNode treeNode = null)
        {
            if (treeView == null || mapModel == null)
                return;

            FileTreeNode node = FileMG.GetTreeNode(mapModel.Identifier);

            if (node == null)
                return;

            var newName = mapModel.Name;
            if (!string.IsNullOrEmpty(newName))
            {
                //创建新文件夹，里边第一张地图会复制文件夹名称，如果文件夹重名，以下循环向上修改名称
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    MapRepository _mapRepository = new MapRepository(DatabaseType.RensaTro);
                    try
                    {
                        var parent = node.Parent;
                        while (parent != null && !string.IsNullOrEmpty(parent.Name) && (parent.Name == LanguageHelper.GetValue("CreateNewFloder")
                                               || parent.Name == LanguageHelper.GetValue("NewFile")
                                               || parent.Name == LanguageHelper.GetValue("CenterNode")) && parent.Children.Count == 1)
                        {
                            parent.Name = newName;
                            parent.MapModel.Name = newName;
                            _mapRepository.SaveToDatabase(parent.MapModel);
                            parent = parent.Parent;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each ancestor is saved as it is renamed. An exception is logged and
                        // swallowed, so ancestors renamed before the failure keep their new name.
                        Logger.LogException("刷新本地文件列表时出错！", ex);
                    }
                });
            }
            if(node != null)
            node.Name = mapModel.Name;
            RefreshTreeView();
        }
        /// <summary>
        /// 刷新文件列表
        /// </summary>
        public void RefreshTreeView()
        {
            List<FileTreeNode> nodes = new List<FileTreeNode>();
            nodes.AddRange(FileMG.Nodes);
            FileMG.Nodes = nodes;
            treeView.ItemsSource = FileMG.Nodes;
        }
        /// <summary>
        /// 文件双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogInfo("用户事件-左侧列表-文件列表双击打开选中文件");
            // 打开TabNode
            TreeViewExItem item = treeView.GetTreeViewExItem(e.GetPosition(treeView));
            if (item != null)
            {

                object data = item.DataContext;
                if (data is FileTreeNode fileTreeNode)
                {
                    FileMG.AddTabNodes(fileTreeNode);
                }
            }
        }

        /// <summary>
        /// Saves a folder's expanded state. Nodes no longer in their parent's Children belong to a
        /// tree that has been replaced and are ignored. Matching states are skipped so expanding
        /// does not write to the database each time.
        /// </summary>
        private void TreeView_ItemExpandChanged(TreeViewExItem item)
        {
            Logger.LogInfo("用户事件-左侧列表-本地文件收起展开子文件");
            //变更文件夹的收起属性

            if (item.DataContext is FileTreeNode)
            {
                FileTreeNode treeNode = (item.DataContext as FileTreeNode);
                if (treeNode.Parent != null && !treeNode.Parent.Children.Contains(treeNode))
                {
                    return;
                }
                MapModel mapModel = treeNode?.MapModel;
                if (item.IsExpanded == mapModel.Expanded)
                    return;
                MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);
                treeNode.SetExpand(item.IsExpanded);
                mapRepository.SaveToDatabase(mapModel);
            }
        }

        /// <summary>
        /// Fires when the tree regenerates its item containers. A node waiting for rename mode
        /// stays pending until GetTreeViewItemFor can find its container.
        /// </summary>
        private void TreeView_ItemChanged(TreeViewExItem item)
        {
            // 当需要进入编辑状态时
            if (_needRenameNode != null)
            {
                TreeViewExItem _item = treeView.GetTreeViewItemFor(_needRenameNode);
                if (_item != null)
                {
                    FileMG.SetSelectFile(_needRenameNode.MapModel,true);
                    treeView.EditItem(_item);
                    _needRenameNode = null;
                }
            }
            //递归调用会报错
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TreeViewUpdateAction != null)
                {
                    TreeViewUpdateAction.Invoke();
                    TreeViewUpdateAction = null;
                }
            }));
        }

        /// <summary>
        /// 当前文件列表取消文件选择
        /// </summary>
        public void Unselect()
        {
            FileMG.CurrentMapModel = null;
            foreach (var item in treeView.SelectedItems)
            {
                if (item is FileTreeNode fileNode)
                {
                    fileNode.FontColor = fileNode.DefaultFontColor;

                }
            }
            treeView.SelectItems(new List<FileTreeNode>());
        }

        /// <summary>
        /// Commits an inline rename. An unchanged name returns without saving.
        /// </summary>
        private void TreeView_ItemEndEdting(TreeViewExItem item)
        {
            if (item.DataContext is FileTreeNode)
            {
                FileTreeNode node = (item.DataContext as FileTreeNode);
                var newName = item.Header.ToString();

                if (node.MapModel.Name.Equals(newName))
                {
                    return;
                }

                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    MapRepository _mapRepository = new MapRepository(DatabaseType.RensaTro);
                    //脑图更新需要通知
                    List<ELLEDEX.Business.Model.Map.MapModel> modifyMaps = new List<ELLEDEX.Business.Model.Map.MapModel>();

                    var timeNow = ELLEDEX.Infrastructure.Utils.GetCurrentTimeStamp();

                    /* 计算文件树从父级修改名称 */
                    var currentMap = node.MapModel;
                    if (currentMap != null)
                    {
                        currentMap.Name = newName;
                        // The priority is raised to Name but never lowered, so a pending content
                        // change is kept. ModifyTime marks the map for the next sync.
                        if (currentMap.ModifyPriority < ModifyPriority.Name)
                        {
                            currentMap.ModifyPriority = ModifyPriority.Name;
                        }
                        currentMap.ModifyTime = timeNow;
                        modifyMaps.Add(currentMap);
                    }

                    _mapRepository.SaveToDatabase(node.MapModel);
                    bool parentValueChanged = false;

                    // Unlike RefreshTreeNodeName, only the direct parent is renamed here, and only
                    // if it still has a default name and this node is its only child.
                    var parent = node.Parent;
                    while (parent != null && 
                    (parent.Name == MM.UI.Commons.LanguageHelper.GetValue("CreateNewFloder") || 
                    parent.Name == MM.UI.Commons.LanguageHelper.GetValue("NewFile") || 
                    parent.Name == MM.UI.Commons.LanguageHelper.GetValue("CenterNode")) 
                    && parent.Children.Count == 1)
                    {

                        /* 计算文件树从父级修改名称 */
                        parent.Name = newName;
                        if (parent.MapModel is ELLEDEX.Business.Model.Map.MapModel model)
                        {
                            model.Name = newName;
                            if (model.ModifyPriority < ModifyPriority.Name)
                            {
                                model.ModifyPriority = ModifyPriority.Name;
                            }
                            model.ModifyTime = timeNow;
                            modifyMaps.Add(model);
                        }
                        parentValueChanged = true;
                        //这里只修改直接父节点，否则上级的同名节点都会修改
                        break;
                    }

                    // Distinct by MapComparer keeps one entry per map before the batch save.
                    modifyMaps = modifyMaps.Distinct(new MapComparer()).ToList();

                    if (modifyMaps != null && modifyMaps.Count > 0)
                    {
                        _mapRepository.SaveToDatabase(modifyMaps);
                    }

                    // Only a parent rename changes another visible row, so only then is the tree
                    // rebuilt.
                    if (parentValueChanged)
                    {
                        RefreshTreeView();
                    }
                });
                NameChangeToRefreshTabNodes(node.MapModel);
            }
        }

        /// <summary>
        /// 在文件列表弹出菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _rightClickNode = null;
            TreeViewExItem item = treeView.GetTreeViewExItem(e.GetPosition(treeView));
            if (item != null)
            {
                object data = item.DataContext;
                if (data is FileTreeNode treeNode)
                {
                    item.IsRightClick = true;

                    _rightClickNode = treeNode;
                    treeView.ContextMenu = createMenu(treeNode);
                }

            }
            else
            {
                treeView.clearRightItem();
                treeView.ContextMenu = createMenu(null);
            }

        }

        /// <summary>
        /// Narrows the name so that it ellipsizes before the hover buttons. In conflict the sync
        /// mark gives way to the conflict buttons.
        /// </summary>
        private void TreeView_ItemEnter(TreeViewExItem item)
        {
            var data = item.DataContext;
            if (data is FileTreeNode treeNode)
            {
                var itemWidth = 0.0;
                var isConflict = false;
                if (treeNode.FileState == FileMarkState.Conflict)
                {
                    isConflict = true;
                }
                itemWidth = GetConflictBtnPosition(item, isConflict);
                treeNode.TextWidth = itemWidth;
                if (isConflict)
                {
                    if (treeNode.SyncMarkVisible == Visibility.Visible)
                    {
                        treeNode.SyncMarkVisible = Visibility.Collapsed;
                    }

                    treeNode.ShowConflictEdit = Visibility.Visible;
                    treeNode.ShowConflictDel = Visibility.Visible;
                }
                treeNode.ShowMoreButton = Visibility.Visible;
            }
        }

        /// <summary>
        /// Width left for the name text: tree width plus horizontal scroll, minus the item's
        /// indent, minus room for the hover buttons (80, or 140 with the conflict buttons). For
        /// example, 300 + 0 - 40 - 80 = 180, or 120 in conflict.
        /// </summary>
        public double GetConflictBtnPosition(TreeViewExItem item, bool showConflict = false)
        {
            var itemOffset = item.Offset;
            var itemBtnWidth = 80;

            var TreeViewWidth = item.ParentTreeView.ActualWidth;
            var TreeViewScrollWidth = item.ParentTreeView.ScrollPositionX;
            //因为又存在删除按钮
            if (showConflict)
            {
                itemBtnWidth = 140;
            }
            var itemWidth = TreeViewWidth + TreeViewScrollWidth - itemOffset - itemBtnWidth;
            return itemWidth;
        }
        private void TreeView_ItemLeave(TreeViewExItem item)
        {
            var data = item.DataContext;
            if (data is FileTreeNode treeNode)
            {
                // NaN restores automatic width.
                treeNode.TextWidth = double.NaN;

                // ShowConflictDel is used as the sign that the conflict buttons were opened on
                // enter.
                if (treeNode.ShowConflictDel == Visibility.Visible)
                {
                    treeNode.ShowConflictEdit = Visibility.Collapsed;
                    treeNode.ShowConflictDel = Visibility.Collapsed;
                }
                treeNode.ShowMoreButton = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 创建右键菜单
        /// </summary>
        /// <returns></returns>
        private ContextMenu createMenu(FileTreeNode node)
        {
            bool isEmptyArea = node == null;
            _isCopyProject = PasteBoard.DefaultPasteBoard().pasteMapModels.Count>0;

            ContextMenu contextMenu = new ContextMenu() { FontSize = 14 };
            contextMenu.MaxHeight = 600;


            MenuItem item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateNewMindMap"), item_AddVertiRensaTro_Click);
            contextMenu.Items.Add(item);

            //流程图
            item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateNewFlowchart"), item_AddFlowChart_Click);
            contextMenu.Items.Add(item);

            item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateNewFloder"), item_AddFolder_Click);
            contextMenu.Items.Add(item);
            contextMenu.Items.Add(new Separator());

            if (_rightClickNode?.MapModel != null && _rightClickNode.FileState == FileMarkState.Conflict)
            {
                MenuItem conflictMenu = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ConflictResolution"));
                contextMenu.Items.Add(conflictMenu);

                MenuItem uploadLocalItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("UploadLocalFile"), item_HandleConflict_Upload_Click);
                MenuItem downloadCloudItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("DownLoadCloudFile"), item_HandleConflict_Download_Click);
                MenuItem previewConflictItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("PreviewConflictingFiles"), item_HandleConflict_Preview_Click);

                conflictMenu.Items.Add(uploadLocalItem);
                conflictMenu.Items.Add(downloadCloudItem);
                conflictMenu.Items.Add(previewConflictItem);

                contextMenu.Items.Add(new Separator());
            }


            MenuItem importItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ImportingFiles"), item_ImportFile_Click);
            contextMenu.Items.Add(importItem);

            MenuItem exportItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportFile"), item_ExportFile_Click);
            exportItem.IsEnabled = !isEmptyArea;
            contextMenu.Items.Add(exportItem);
            contextMenu.Items.Add(new Separator());

            bool needSeparator = false;
            // The local app syncs through login or sync and needs a clicked node. Other app types
            // use item_AutoSync_Click.
            if (WPFUtil.CurrentAppType() == WPFUtil.AppType.Local)
            {
                MenuItem syncItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("SyncToCloud"), item_UploadFile_Click);
                if (_rightClickNode == null)
                {
                    syncItem.IsEnabled = false;
                }
                needSeparator = true;
                contextMenu.Items.Add(syncItem);
            }
            else
            {
                MenuItem syncItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("SyncToCloud"), item_AutoSync_Click);
                needSeparator = true;
                contextMenu.Items.Add(syncItem);
            }
            if (needSeparator)
            {
                contextMenu.Items.Add(new Separator());
            }

            MenuItem copyItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Copy"), item_Copy_Click);
            copyItem.IsEnabled = !isEmptyArea;
            contextMenu.Items.Add(copyItem);

            MenuItem pasteItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Paste"), item_Paste_Click);
            if (_isCopyProject)
            {
                pasteItem.IsEnabled = true;
            }
            else
            {
                pasteItem.IsEnabled = false;
            }

            contextMenu.Items.Add(pasteItem);
            contextMenu.Items.Add(new Separator());

            MenuItem renameItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Rename"), item_ReName_Click);
            renameItem.IsEnabled = !isEmptyArea;
            contextMenu.Items.Add(renameItem);
            contextMenu.Items.Add(new Separator());

            MenuItem deleteItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Delete"), item_Delete_Click);
            deleteItem.IsEnabled = !isEmptyArea;
            contextMenu.Items.Add(deleteItem);
            contextMenu.Items.Add(new Separator());


            MenuItem expandAllItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExpandAll"), item_ExpandAllNode_Click);
            contextMenu.Items.Add(expandAllItem);


            MenuItem collapseAllItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CollapseAll"), item_CollapseAllNode_Click);
            contextMenu.Items.Add(collapseAllItem);

            if (WPFUtil.CurrentAppType() != WPFUtil.AppType.Local)
            {
                contextMenu.Items.Add(new Separator());
            }

            return contextMenu;
        }
        private void item_AutoSync_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-右键-自动同步");
            AnalysisServices.SendDataBuriedPoint("同步云端");
            NetPowAnalysisManager.ReportPageLoad("同步云端");
        }

        /// <summary>
        /// 根据节点获取Map
        /// </summary>
        private ELLEDEX.Business.Model.Map.MapModel GetRootMapModelsInTreeView()
        {
            foreach (FileTreeNode node in FileMG.Nodes)
            {
                ELLEDEX.Business.Model.Map.MapModel rootMap = node.MapModel.RootFileModel;
                if (rootMap != null)
                {
                    return rootMap;
                }
            }

            return null;
        }
        /// <summary>
        /// 清空文件列表
        /// </summary>
        public void ClearAllNodes()
        {
            fileMG.Nodes = new List<FileTreeNode>();
            treeView.ItemsSource = FileMG.Nodes;
        }

        #region 搜索


        /// <summary>
        /// 加载搜索文件
        /// </summary>
        /// <param name="keyword"></param>
        public void LoadSearchFile(string keyword)
        {
            if (keyword.Equals(currKeyword))
                return;

            currKeyword = keyword;
            if (string.IsNullOrEmpty(keyword))
            {
                fileDisplayMode = FileDisplayMode.File;
                noContentTips.Visibility = Visibility.Collapsed;
                loading.Visibility = Visibility.Visible;
                LoadAllFiles();
                loading.Visibility = Visibility.Collapsed;
                return;
            }
            /* 搜索 */

            fileDisplayMode = FileDisplayMode.Search;

            loading.Visibility = Visibility.Visible;
            ELLEDEX.Business.Model.Map.MapModel rootMap = GetRootMapModelsInTreeView();
            FileMG.LoadSearchedNodes(rootMap, keyword, (success, nodes) =>
            {
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    loading.Visibility = Visibility.Collapsed;

                    treeView.ItemsSource = nodes;
                    // The list is cleared before the result check, so a failed search leaves
                    // expand and collapse with nothing to act on.
                    searchedTreeNodes.Clear();
                    if (!success || nodes.Count == 0)
                    {
                        noContentTips.Visibility = Visibility.Visible;
                        return;
                    }

                    noContentTips.Visibility = Visibility.Collapsed;
                    searchedTreeNodes.AddRange(nodes);
                }));
            });
        }
        #endregion

        #region 加载文件
        /// <summary>
        /// 载入本地文件列表
        /// </summary>
        public void LoadAllFiles()
        {
            ELLEDEX.Business.Model.Map.MapModel rootMap = GetRootMapModelsInTreeView();
            FileMG.LoadData(rootMap);
            treeView.ItemsSource = FileMG.Nodes;
            loading.Visibility = Visibility.Collapsed;
            if (IsLoaded)
            {
                // InitSelectedNode needs the item containers of the new ItemsSource, which exist
                // only after the next ItemChanged. It is therefore deferred through
                // TreeViewUpdateAction. Nothing is queued before the view has loaded.
                TreeViewUpdateAction = () =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {

                        FileMG.InitSelectedNode();
                    }));
                };
            }
        }

        /// <summary>
        /// 加载顶层node
        /// </summary>
        /// <param name="mapModel"></param>
        /// <returns></returns>
        public FileTreeNode LoadTopNode(ELLEDEX.Business.Model.Map.MapModel mapModel)
        {
            FileTreeNode treeNode = FileMG.LoadTreeNode(null, mapModel);
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                int index = 0;
                var currentModel = FileMG.CurrentMapModel;
                var rootMap = FileMG.RootMap;
                if (currentModel != null && rootMap != null)
                {
                    //默认设置为最上级
                    index = rootMap.ChildFileModels.Count;
                }

                if (index < 0)
                {
                    index = rootMap.ChildFileModels.Count;
                }

                FileMG.Node_InsertTopNode(treeNode, sourceNode: null, refreshListView: true, index: index);
                FileMG.SetSelectFile(treeNode.MapModel);
            });
            return treeNode;
        }

        /// <summary>
        /// node重新定位
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="mapModel"></param>
        /// <param name="insert"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public FileTreeNode LoadFileNode(FileTreeNode parentNode, ELLEDEX.Business.Model.Map.MapModel mapModel, bool insert, int index, bool forbidCopy = false)
        {
            if (parentNode == null)
            {
                if (!string.IsNullOrEmpty(mapModel.ParentId))
                {
                    parentNode = FileMG.GetTreeNode(mapModel.ParentId);
                }
                if (parentNode == null)
                {
                    return LoadTopNode(mapModel);
                }
            }

            FileTreeNode node = FileMG.LoadTreeNode(parentNode, mapModel);
            if (node == null)
                return node;

            if (insert && index < parentNode.Children.Count)
                node.InsertTo(parentNode, index, forbidCopy);
            else
                node.AddTo(parentNode, forbidCopy);

            return node;
        }
        #endregion

        #region 冲突状态处理
        /// <summary>
        /// 冲突状态标记发生变化
        /// </summary>
        /// <param name="mapModel"></param>
        private void FileMG_ConflictMarkShouldUpdateEvent(ELLEDEX.Business.Model.Map.MapModel mapModel)
        {
            try
            {
                if (mapModel == null)
                {
                    return;
                }

                MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);
                List<FileTreeNode> allTreeNodes = FileMG.GetAllNodes();
                FileTreeNode treeNode = allTreeNodes.FirstOrDefault(p => p.MapModel.Identifier.Equals(mapModel.Identifier));
                FileTreeNode relatedTreeNode = null;

                //更改数据库
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    if (mapModel.ConflictOriginalFile != null)
                    {
                        var originalFile = mapModel.ConflictOriginalFile;
                        relatedTreeNode = allTreeNodes.FirstOrDefault(p => p.MapModel.Identifier.Equals(originalFile.Identifier));
                        if (treeNode != null && treeNode.Parent == null && relatedTreeNode != null && relatedTreeNode.Parent == null)
                        {
                            //根节点没发生变化，子节点发生了冲突变化，无需从树上消除标记
                            return;
                        }

                        // While both nodes still sit under the same parent the pair is left
                        // marked.
                        if (treeNode != null && relatedTreeNode != null && treeNode.Parent != null && relatedTreeNode.Parent != null && treeNode.Parent == relatedTreeNode.Parent)
                        {
                            //节点同级发生变化，无需从树上消除标记
                            return;
                        }
                        //删除冲突标记
                        originalFile.ConflictFile = null;
                        originalFile.ConflictFileId = null;
                        mapModel.ConflictOriginalFile = null;

                        // Raising the priority to FileContent and stamping ModifyTime makes the
                        // next sync treat the surviving file as changed.
                        originalFile.ModifyPriority = ModifyPriority.FileContent;
                        originalFile.FileModifyPriority = ModifyPriority.FileContent;
                        originalFile.ModifyTime = ELLEDEX.Infrastructure.Utils.GetCurrentTimeStamp();

                        mapRepository.SaveToDatabase(originalFile);

                        if (relatedTreeNode != null)
                        {
                            relatedTreeNode.SetFileTip();
                        }
                        if (treeNode != null)
                        {
                            treeNode.FontColor = treeNode.DefaultFontColor;
                            treeNode.RemoveConflictMark();
                        }
                    }
                    else if (mapModel.ConflictFile != null)
                    {
                        var conflictFile = mapModel.ConflictFile;
                        relatedTreeNode = allTreeNodes.FirstOrDefault(p => p.MapModel.Identifier.Equals(conflictFile.Identifier));
                        if (treeNode != null && treeNode.Parent == null && relatedTreeNode != null && relatedTreeNode.Parent == null)
                        {
                            //根节点没发生变化，子节点发生了冲突变化，无需从树上消除标记
                            return;
                        }

                        if (treeNode != null && relatedTreeNode != null && treeNode.Parent != null && relatedTreeNode.Parent != null && treeNode.Parent == relatedTreeNode.Parent)
                        {
                            //节点同级发生变化，无需从树上消除标记
                            return;
                        }

                        conflictFile.ConflictOriginalFile = null;
                        mapModel.ConflictFile = null;
                        mapModel.ConflictFileId = null;
                        conflictFile.ModifyPriority = ModifyPriority.FileContent;
                        conflictFile.FileModifyPriority = ModifyPriority.FileContent;
                        conflictFile.ModifyTime = ELLEDEX.Infrastructure.Utils.GetCurrentTimeStamp();

                        mapRepository.SaveToDatabase(conflictFile);
                        if (relatedTreeNode != null)
                        {
                            relatedTreeNode.FontColor = relatedTreeNode.DefaultFontColor;
                            relatedTreeNode.RemoveConflictMark();
                        }

                        if (treeNode != null)
                        {
                            treeNode.SetFileTip();
                        }
                    }
                });

                // Runs outside the transaction, after the marks are gone, so the parent's conflict
                // mark is recalculated from the updated children.
                if (relatedTreeNode != null && relatedTreeNode.Parent != null)
                {
                    relatedTreeNode.SolveParentMark(FileMarkState.Conflict);
                }

                //更改文件树UI
                string tabType = "";
                string layoutType = "无";
                if (treeNode.IsGroup == 0)
                {
                    tabType = "文件夹";
                    layoutType = "无";
                }
                else if (treeNode.IsFlowChart == 0)
                {
                    tabType = "流程图";
                    layoutType = "流程图";
                }
                else
                {
                    tabType = "思维导图";
                    layoutType = ELLEDEX.IncidentReporting.Operation.FileOperation.LayoutType.GetLayoutType(treeNode.MapModel.LayoutType);
                }
                // The event is reported as a move from the file list whatever triggered it.
                ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload("移动", tabType, layoutType, "文件列表拖动");
            }
            catch (Exception ex)
            {
                Logger.LogException("更新文件列表冲突标记状态时出错！", ex);
            }
        }
        #endregion

        /// <summary>
        /// 删除 ⭐️
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Delete_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-左侧列表-文件删除");
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "删除文件");
            if (_rightClickNode != null)
            {
                ItemDelete(null);
            }
        }

        /// <summary>
        /// 获取db中记录
        /// </summary>
        /// <param name="mainNodes"></param>
        /// <returns></returns>
        public List<MapDelRecord> GetDelRecordfromMainNodes(List<FileTreeNode> mainNodes)
        {
            List<MapDelRecord> needSaveDelRecords = new List<MapDelRecord>();
            if (mainNodes == null || !mainNodes.Any())
                return needSaveDelRecords;

            foreach (var node in mainNodes)
            {
                MapDelRecord mapDelRecord = new MapDelRecord();
                if (node != null)
                {
                    mapDelRecord.identifier = node.MapModel.identifier;
                    mapDelRecord.uploadTime = node.MapModel.UploadTime;
                    needSaveDelRecords.Add(mapDelRecord);
                }
            }
            return needSaveDelRecords;
        }

        public delegate void ItemDeleteCallBack(bool success);
        /// <summary>
        /// Deletes the selected maps after confirmation. Only nodes with no parent produce deletion
        /// records for sync. Search mode is left first so that _rightClickNode points at a node of
        /// the full tree. DeleteNodes may call back before returning; in that case
        /// needShowLoadingHud is already false and the loading window is never shown. Otherwise
        /// ShowDialog blocks until the callback closes it.
        /// </summary>
        public void ItemDelete(ItemDeleteCallBack itemDeleteCallBack)
        {
            // 选中的文件及文件夹
            if (_rightClickNode == null || _rightClickNode.MapModel == null)
                return;

            List<FileTreeNode> mainNodes = new List<FileTreeNode>();
            List<MapModel> selectedMaps = GetSelectedMapsWhileRightClick();

            if (selectedMaps.Count <= 0)
                return;

            /* 当前打开的文件是否属于准备删除的节点 */
            bool needSetDefaultFile = needSetDefaultFileAfterDelete(selectedMaps);

            /* 选中节点的顶级节点（若该节点存在父节点则需先删除） */
            List<FileTreeNode> topmostNodes = new List<FileTreeNode>();
            // selectedMaps is already reduced to topmost maps. Nodes that are not found in the
            // tree are skipped.
            for (int i = 0; i < selectedMaps.Count; i++)
            {
                var item = selectedMaps[i];
                FileTreeNode node = fileMG.GetTreeNode(item.identifier);
                if (node != null)
                {
                    topmostNodes.Add(node);
                    if (node.Parent == null)
                    {
                        mainNodes.Add(node);
                    }
                }
            }

            List<MapDelRecord> needSaveDelRecords = GetDelRecordfromMainNodes(mainNodes);

            if (MindMessageBox.ShowQuestion(LanguageHelper.GetValue("SureDeleteSelectedFiles"), LanguageHelper.GetValue("RecoveredFromRecycleBin")) == MindMessageResult.OK1)
            {

                ExitSearchState(ref _rightClickNode);

                bool needShowLoadingHud = true;
                LoadingWindow loading = new LoadingWindow();
                loading.SetTitle(LanguageHelper.GetValue("DeletingWait"));

                FileMG.DeleteNodes(topmostNodes, (success) =>
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (success)
                        {
                            FileDeleted?.Invoke(null);

                            //同步用-中转站记录
                            if (needSaveDelRecords != null && needSaveDelRecords.Any())
                            {
                                ELLEDEX.Business.Service.DeleteSyncService.Instance.SaveAllRecords(needSaveDelRecords);
                            }

                            // 重置选中
                            treeView.SelectedItems.Clear();

                            // After the open map is deleted a default file is chosen; otherwise
                            // the open map is selected again in the rebuilt tree.
                            if (needSetDefaultFile)
                            {
                                FileMG.SetDefaultFile(_rightClickNode);
                            }
                            else
                            {
                                FileMG.SetSelectNode(FileMG.CurrentMapModel.Identifier);
                            }

                            itemDeleteCallBack?.Invoke(true);
                        }
                        else
                        {
                            itemDeleteCallBack?.Invoke(false);
                            MindMessageBox.ShowError(LanguageHelper.GetValue("FailedToDelete"));
                        }

                        needShowLoadingHud = false;
                        if (loading != null && loading.IsVisible)
                            loading.Close();
                        TrackManager.Instance.RecordRecycle();
                    }));
                });

                if (needShowLoadingHud)
                    loading.ShowDialog();
            }
            IncidentReporting(selectedMaps[0], "删除", "文件列表右键菜单");
        }

        /// <summary>
        /// 当前打开的文件是否属于准备删除的节点
        /// </summary>
        /// <param name="selectedMaps"></param>
        /// <returns></returns>
        private bool needSetDefaultFileAfterDelete(List<MapModel> selectedMaps)
        {
            bool needSetDefaultFile = false;

            /* 当前打开的文件是否属于准备删除的节点 */
            if (FileMG.CurrentMapModel != null)
            {
                MapModel parentModel = FileMG.CurrentMapModel;
                while (parentModel != null)
                {
                    var rootMapModel = selectedMaps.Find(m => m.identifier.Equals(parentModel.identifier));
                    if (rootMapModel != null)
                    {
                        needSetDefaultFile = true;
                        break;
                    }
                    parentModel = parentModel.ParentFileModel;
                }
            }
            else
            {
                needSetDefaultFile = true;
            }

            return needSetDefaultFile;
        }

        /// <summary>
        ///  重命名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_ReName_Click(object sender, EventArgs e)
        {
            if (_rightClickNode == null)
                return;

            TreeViewExItem item = treeView.GetTreeViewItemFor(_rightClickNode);
            treeView.EditItem(item);

            Logger.LogInfo("用户事件-左侧列表-文件重命名");
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件重命名");
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload("重命名", "未知", "无", "文件列表右键菜单");
        }
        private void item_HandleConflict_Upload_Click(object sender, EventArgs e)
        {

        }
        private void item_HandleConflict_Download_Click(object sender, EventArgs e)
        {

        }
        private void item_HandleConflict_Preview_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_AddFolder_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-左侧列表-新建文件夹");

            TrackManager.Instance.RecordNewFolder(this.GetType().Name);
            MindMap.PaymentSource = "新建文件夹";
            AnalysisServices.SendDataBuriedPoint("新建文件夹");
            NetPowAnalysisManager.ReportPageLoad("新建文件夹");
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "文件夹", "无", "文件列表右键菜单");
            CreateFolderInTreeView(_rightClickNode);
        }

        private void item_AddVertiRensaTro_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-左侧列表-新建思维导图");
            TrackManager.Instance.RecordNewFile(this.GetType().Name);
            MindMap.PaymentSource = "新建思维导图";
            AnalysisServices.SendDataBuriedPoint("新建思维导图");
            NetPowAnalysisManager.ReportPageLoad("新建思维导图");
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "思维导图", "无", "文件列表右键菜单");
            CreateFileInTreeView(PageLayoutType.UpDown, _rightClickNode);
            LoadVIPAds();
        }

        /// <summary>
        /// Each new mind map uses up one trial count. A user who is not a member and has no counts
        /// left, with more than three files (folders not counted), gets the purchase prompt. The
        /// counter is then reset to 3. For example, a counter of 1 drops to 0; with 4 files the
        /// prompt shows and the next prompt comes after three more creations.
        /// </summary>
        private void LoadVIPAds()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                VIPFunctionManager.VIPAdsTrailCount--;
                if (FileMG?.RootMap != null && !UIUtil.IsVipForUser(User.Instance) && !User.Instance.IsVIP && VIPFunctionManager.VIPAdsTrailCount <= 0)
                {
                    var maps = FileMG.RootMap.GetAllMapModel().FindAll(s => s.FileType == MMMapType.File);
                    if (maps != null && maps.Count > 3)
                    {
                        VIPFunctionManager.VIPAdsTrailCount = 3;

                        if (MainWindow.CurrentPlatform == DataServicesPlatform.Web)
                        {
                            var window = new BuyVipWindow
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterScreen
                            };
                            window.ShowDialog();
                            return;
                        }
                        VipWindow.ShowVipWindow(ELLEDEX.Business.Service.Session.ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID),VIPFunctionIDs.CreateMap);
                        
                    }
                }
            }));
        }

        private void item_AddFlowChart_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-左侧列表-新建流程图");
            TrackManager.Instance.RecordNewFlowChart(this.GetType().Name);
            AnalysisServices.SendDataBuriedPoint("新建流程图");
            NetPowAnalysisManager.ReportPageLoad("新建流程图");
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "流程图", "无", "文件列表右键菜单");
            CreateFlowChartInTreeView(_rightClickNode);
        }
        private void CreateFlowChartInTreeView(FileTreeNode node)
        {
            if (!User.Instance.IsVIP)
            {
                VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
                return;
            }

            // When the target reports NeedCreateMainPage the chart is placed relative to it;
            // otherwise it goes at top level.
            ExitSearchState(ref node);
            if (node != null && node.NeedCreateMainPage())
            {
                AddNewChartFlowMap(node);
            }
            else
            {
                AddNewTopPage(PageLayoutType.Chart, MMMapType.File, MMItemType.ChartFlow);
            }
        }
        private void AddNewChartFlowMap(FileTreeNode targetNode)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapModel newModel = createNewMap(PageLayoutType.UpDown, MMMapType.File, MMLineType.Curved, MMItemType.ChartFlow);
                FileTreeNode node = AddNewNode(newModel, targetNode);
                FileMG.SetSelectFile(node.MapModel);
                NewFileCreated?.Invoke(node);
            });
        }

        /// <summary>
        /// 创建鱼骨图
        /// </summary>
        /// <param name="node">编辑界面用</param>
        private void CreateFishBoneInTreeView(FileTreeNode node)
        {
            if (!User.Instance.IsVIP)
            {
                VIPTipManager.ShowTip(true, VIPFunctionIDs.FishBornID, "该功能仅对会员开放");
                return;
            }

            ExitSearchState(ref node);
            if (node != null && node.NeedCreateMainPage())
            {
                AddNewFishBoneMap(node);
            }
            else
            {
                AddNewTopPage(PageLayoutType.Fishbone, MMMapType.File, MMItemType.Map, "新建鱼骨图");
            }
        }

        private void AddNewFishBoneMap(FileTreeNode targetNode)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapModel newModel = createNewMap(PageLayoutType.Fishbone, MMMapType.File, MMLineType.Straight, MMItemType.Map, "新建鱼骨图");
                FileTreeNode node = AddNewNode(newModel, targetNode);
                FileMG.SetSelectFile(node.MapModel);
                NewFileCreated?.Invoke(node);
            });
        }

        private void CreateFolderInTreeView(FileTreeNode node)
        {
            ExitSearchState(ref node);
            if (node != null && node.NeedCreateMainPage())
            {
                AddNewPage(node, PageLayoutType.UpDown, MMMapType.Folder);
            }
            else
            {
                AddNewTopPage(PageLayoutType.UpDown, MMMapType.Folder);
            }
        }

        /// <summary>
        /// The tree nodes are rebuilt by LoadAllFiles, so a node taken from the search results no
        /// longer belongs to the tree. It is looked up again by identifier and handed back through
        /// ref. If the lookup fails the node becomes null and callers fall back to top-level
        /// creation.
        /// </summary>
        private void ExitSearchState(ref FileTreeNode node)
        {
            // 若不是默认模式则要先退出搜索状态
            if (fileDisplayMode == FileDisplayMode.Search)
            {
                fileDisplayMode = FileDisplayMode.File;
                MapModel mapModel = node?.MapModel;
                // Clearing the keyword means a later search for the same word is not ignored by
                // the repeat check in LoadSearchFile.
                currKeyword = "";
                LoadAllFiles();

                if (node != null && mapModel != null)
                {
                    node = FileMG.GetTreeNode(mapModel.Identifier);
                }
            }
        }
        private void CreateFileInTreeView(PageLayoutType pageLayoutType, FileTreeNode node, MMItemType itemType = MMItemType.Map)
        {
            ExitSearchState(ref node);
            if (node != null && node.NeedCreateMainPage())
            {
                AddNewPage(node, pageLayoutType, MMMapType.File, itemType);
            }
            else
            {
                AddNewTopPage(pageLayoutType, MMMapType.File, itemType);
            }
            // Chart layouts are also recorded as a new flowchart.
            if (pageLayoutType == PageLayoutType.Chart)
            {
                TrackManager.Instance.RecordNewFlowChart(this.GetType().Name);
            }
        }

        /// <summary>
        /// 新建TopPage（文件/文件夹）
        /// </summary>
        private void AddNewTopPage(PageLayoutType layoutType, MMMapType mapType, MMItemType itemType = MMItemType.Map, string mapName = null)
        {
            if (itemType == MMItemType.ChartFlow && !ELLEDEX.Constant.User.Instance.IsVIP)
            {
                VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
                return;
            }
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapModel oldRootMapModel = FileMG.RootMap;

                MapModel newModel = createNewMap(layoutType, mapType, itemType: itemType, mapName: mapName);
                // Default names are set only when no name was given. These are the names that
                // rename propagation treats as placeholders.
                if (string.IsNullOrEmpty(mapName))
                {
                    switch (mapType)
                    {
                        case MMMapType.Folder:
                            newModel.Name = LanguageHelper.GetValue("CreateNewFloder");
                            break;
                        case MMMapType.File:
                            switch (itemType)
                            {
                                case MMItemType.Map:
                                    newModel.Name = LanguageHelper.GetValue("NewFile");
                                    break;
                                case MMItemType.ChartFlow:
                                    newModel.Name = LanguageHelper.GetValue("CreateNewFlowchart");
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                };
                MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);
                mapRepository.AddSubModel(newModel, true, oldRootMapModel);
                FileTreeNode node = LoadTopNode(newModel);

                // A new file is announced so it can be opened. A new folder instead waits in
                // _needRenameNode to enter rename mode once its row exists.
                if (newModel.FileType == MMMapType.File)
                {
                    NewFileCreated?.Invoke(node);
                }
                else
                {
                    _needRenameNode = node;
                }



            });
        }

        /// <summary>
        /// Always uses the default names. Errors are logged and swallowed, so a failed creation
        /// leaves nothing in the tree.
        /// </summary>
        private void AddNewPage(FileTreeNode targetNode, PageLayoutType layoutType, MMMapType mapType, MMItemType itemType = MMItemType.Map)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                try
                {
                    MapModel newModel = createNewMap(layoutType, mapType, itemType: itemType);
                    switch (mapType)
                    {
                        case MMMapType.Folder:
                            newModel.Name = LanguageHelper.GetValue("CreateNewFloder");
                            break;
                        case MMMapType.File:
                            switch (itemType)
                            {
                                case MMItemType.Map:
                                    newModel.Name = LanguageHelper.GetValue("NewFile");
                                    break;
                                case MMItemType.ChartFlow:
                                    newModel.Name = LanguageHelper.GetValue("CreateNewFlowchart");
                                    break;

                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    };
                    FileTreeNode node = AddNewNode(newModel, targetNode);
                    FileMG.SetSelectFile(node.MapModel);
                    if (newModel.FileType == MMMapType.File)
                    {
                        NewFileCreated?.Invoke(node);
                    }
                    else
                    {
                        _needRenameNode = node;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("新建文件出错！", ex);
                }
            });
        }

        /// <summary>
        /// 通过layouttype和filetype创建导图
        /// </summary>
        /// <param name="layoutType"></param>
        /// <param name="mapType"></param>
        /// <returns></returns>
        private MapModel createNewMap(PageLayoutType layoutType, MMMapType mapType, MMLineType lineType = MMLineType.Curved, MMItemType itemType = MMItemType.Map, string mapName = null)
        {
            /* 继承上级文件的设置 */
            // 皮肤
            MapModel oldRootMapModel = fileMG.CurrentMapModel;
            int skinIndex = 0;
            bool isFreelayout = false;
            if (oldRootMapModel != null)
            {
                if (oldRootMapModel.FileType == MMMapType.File)
                {

                    if (oldRootMapModel.ItemType != MMItemType.ChartFlow)
                    {
                        isFreelayout = oldRootMapModel.isFreelayout;
                    }

                    skinIndex = 20;
                    layoutType = oldRootMapModel.LayoutType;
                }
            }

            MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);
            MapModel newModel = mapRepository.CreateNewMapModel(skinIndex, layoutType, itemType: itemType, mapType: mapType, isFreelayout: isFreelayout, mapName: mapName);

            return newModel;
        }

        /// <summary>
        /// 新建子地图
        /// </summary>
        /// <param name="sourceNodeModel"></param>
        public void NewSubmap(NodeModel sourceNodeModel)
        {
            if (sourceNodeModel.NodeType == MMNodeType.Image)
            {
                return;
            }

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapRepository _mapRepository = new MapRepository(DatabaseType.RensaTro);

                NodeRepository _nodeRepository = new NodeRepository(DatabaseType.RensaTro);

                MapModel newModel = _mapRepository.CreateNewMapModel(sourceNodeModel.MapModel.SkinIndex, sourceNodeModel.MapModel.LayoutType, sourceNodeModel.MapModel.LineType, MMMapType.File, sourceNodeModel.MapModel.isFreelayout);

                if (sourceNodeModel.NodeType == MMNodeType.SubMap)
                {
                    newModel.Name = LanguageHelper.GetValue("NewFile");
                }
                else
                {
                    if (sourceNodeModel.Text.Length > 80)
                        newModel.Name = sourceNodeModel.Text.Substring(0, 80);
                    else
                        newModel.Name = sourceNodeModel.Text;
                    newModel.RootNodeModel.Text = newModel.Name;
                }

                _nodeRepository.AddContentMapModel(newModel, sourceNodeModel, ContentMapType.MainContentMap);

                FileTreeNode targetNode = FileMG.GetTreeNode(sourceNodeModel.MapId);
                FileTreeNode node = AddNewNode(newModel, targetNode, true);
                FileMG.SetSelectFile(node.MapModel);
                if (newModel.FileType == MMMapType.File)
                {
                    NewFileCreated?.Invoke(node);
                }
                else
                {
                    _needRenameNode = node;
                }
            });
        }
        /// <summary>
        /// 记录新创建的node
        /// </summary>
        public FileTreeNode AddNewNode(MapModel newModel, FileTreeNode targetNode, bool forceToChild = false)
        {
            FileTreeNode parentNode = null;
            bool insert = false;
            int index = 0;
            if (targetNode.MapModel.FileType == MMMapType.Folder || forceToChild)
                parentNode = targetNode;
            else
            {
                parentNode = targetNode.Parent;
                if (parentNode != null)
                {
                    insert = true;
                    index = parentNode.Children.IndexOf(targetNode) + 1;
                }
            }
            // ParentId is set so that it matches the parent LoadFileNode will use.
            if (parentNode != null)
                newModel.ParentId = parentNode.MapModel.Identifier;
            return LoadFileNode(parentNode, newModel, insert, index, true);
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Copy_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件复制");
            if (_rightClickNode == null)
                return;

            List<MapModel> selectedMaps = GetSelectedMapsWhileRightClick();
            List<MapModel> copyMaps = new List<MapModel>();
            foreach (var map in selectedMaps)
            {
                MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);

                var tempMap = mapRepository.CopyMapModel(map);
                mapRepository.RebuildHyperlinksInMap(tempMap);

                tempMap.ParentFileModel = null;
                tempMap.ParentId = null;

                copyMaps.Add(tempMap);
            }

            if (copyMaps.Any())
            {
                PasteBoard.DefaultPasteBoard().AddMapModels(copyMaps);
            }
            IncidentReporting(selectedMaps[0], "复制", "文件列表右键菜单");
        }

        /// <summary>
        /// 查找出顶级节点（存在父节点的节点不被计入）
        /// </summary>
        /// <param name="maps"></param>
        /// <returns></returns>
        private List<MapModel> GetTopmostMaps(List<MapModel> maps)
        {
            List<MapModel> topmostMaps = new List<MapModel>();
            foreach (var item in maps)
            {
                MapModel parentModel = item.ParentFileModel;
                while (parentModel != null)
                {
                    if (maps.Contains(parentModel))
                    {
                        break;
                    }
                    parentModel = parentModel.ParentFileModel;
                }

                // 顶级节点
                if (parentModel == null)
                    topmostMaps.Add(item);
            }
            return topmostMaps;
        }

        /// <summary>
        /// 获取右键点击前选中的文件列表
        /// </summary>
        /// <returns></returns>
        private List<MapModel> GetSelectedMapsWhileRightClick()
        {
            List<MapModel> selectedMaps = new List<MapModel>();

            if (_rightClickNode == null)
                return selectedMaps;

            // 复制到粘贴板
            List<FileTreeNode> copyNodes = FileMG.GetCurrSelectNode();

            if (copyNodes != null && copyNodes.Count > 0)
                selectedMaps = copyNodes.Select(s => s.MapModel).ToList();

            MapModel fileMapModel = _rightClickNode.MapModel;

            // 若右键点击的节点不是正在选中的节点，则所有操作只针对右键点击的节点
            if (!selectedMaps.Contains(fileMapModel))
            {
                selectedMaps.Clear();
                selectedMaps.Add(fileMapModel);
            }

            if (selectedMaps.Count > 1)
                selectedMaps = GetTopmostMaps(selectedMaps);
            return selectedMaps;
        }
        #region 复制粘贴
        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Paste_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件粘贴");
            ExitSearchState(ref _rightClickNode);
            MapModel mapModel = null;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (PasteBoard.DefaultPasteBoard().pasteMapModels.Count <= 0)
                    return;

                List<MapModel> maps = PasteBoard.DefaultPasteBoard().pasteMapModels;
                if (maps != null && maps.Count > 0)
                {
                    mapModel = maps[0];
                }
                CreateTreeNodebyMaps(maps);
            });

            IncidentReporting(mapModel, "粘贴", "文件列表右键菜单");
        }

        /// <summary>
        /// 粘贴导图
        /// </summary>
        /// <param name="maps"></param>
        public void CreateTreeNodebyMaps(List<MapModel> maps)
        {
            List<MapModel> newMaps = new List<MapModel>();
            bool isTopest = false;
            bool isLast = false;
            int offsetIndex = 1;
            MapRepository mapRepository = new MapRepository(DatabaseType.RensaTro);
            foreach (var map in maps)
            {
                /* 使用复制而非直接使用原有对象作为创建的新节点 */
                var tempMap = mapRepository.CopyMapModel(map);
                mapRepository.RebuildHyperlinksInMap(tempMap);
                FileTreeNode newNode = FileMG.LoadTreeNode(null, tempMap);
                if (_rightClickNode != null)
                {
                    if (_rightClickNode.MapModel.FileType == MMMapType.Folder)
                    {
                        newNode.AddTo(_rightClickNode);
                    }
                    else
                    {
                        var parentNode = _rightClickNode.Parent;
                        if (parentNode != null)
                        {
                            var index = parentNode.MapModel.ChildFileModels.IndexOf(_rightClickNode.MapModel);
                            // offsetIndex keeps the pasted maps in board order after the clicked
                            // file. For example, with the clicked file at index 2, three maps go
                            // to indexes 3, 4 and 5.
                            newNode.InsertTo(parentNode, index + offsetIndex);
                            offsetIndex++;
                        }
                        else
                        {
                            // At top level the position comes from the parent model's
                            // ChildFileModels. Every map is inserted at index + 1, so each one
                            // lands directly after the clicked file, ahead of the maps pasted
                            // before it.
                            var index = _rightClickNode.MapModel.ParentFileModel.ChildFileModels.IndexOf(_rightClickNode.MapModel);
                            FileMG.Node_InsertTopNode(newNode, null, false, index + 1);
                            isTopest = true;
                        }
                    }
                }
                else
                {
                    // Pasting with nothing clicked appends at the end of the top level (-1), and
                    // the view scrolls to the bottom.
                    FileMG.Node_InsertTopNode(newNode, null, false, -1);
                    isLast = true;
                    isTopest = true;
                }
                newMaps.Add(newNode.MapModel);
            }
            if (newMaps.Count > 0)
            {
                // Top-level inserts change FileMG.Nodes in place. ItemsSource is reset to null and
                // back so the tree picks up the new roots.
                if (isTopest)
                {
                    treeView.ItemsSource = null;
                    treeView.ItemsSource = FileMG.Nodes;
                }

                if (isLast)
                {
                    treeView.ScrollToBottom();
                }


                //将UI里的选中设置，放到后台启动一个线程
                Task.Run(() =>
                {
                    Thread.Sleep(50);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (newMaps.Count > 1)
                        {
                            FileMG.SetSelectFiles(newMaps);
                        }
                        else
                        {
                            FileMG.SetSelectFile(newMaps[0]);
                        }
                    }));
                });
            }


        }
        #endregion
        /// <summary>
        /// 展开全部节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_ExpandAllNode_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件展开");
            CollapseOrExpendAllNode(true);
        }

        /// <summary>
        /// 收起全部节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_CollapseAllNode_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件收起");
            CollapseOrExpendAllNode(false);
        }

        /// <summary>
        /// With a clicked node only its subtree is changed. Otherwise the whole tree or the search
        /// results are changed, depending on the display mode, and the matching data is refreshed.
        /// </summary>
        private void CollapseOrExpendAllNode(bool expend)
        {
            if (_rightClickNode != null)
            {
                _rightClickNode.ExpandAllNode(expend);
            }
            else
            {
                if (fileDisplayMode == FileDisplayMode.File)
                {
                    FileMG.ExpandAllNode(expend);
                }
                else
                {
                    FileMG.ExpandAllNode(searchedTreeNodes, expend);
                }
            }

            if (fileDisplayMode == FileDisplayMode.File)
            {
                FileMG.RefreshData();
            }
            else
            {
                FileMG.RefreshData(searchedTreeNodes);
            }
        }

        #region 导出导入节点导图
        /// <summary>
        /// 文件列表导入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_ImportFile_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "节点右键导入MKR");
            AnalysisServices.SendDataBuriedPoint("导入文件");
            NetPowAnalysisManager.ReportPageLoad("导入文件");

            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                // Only .mkr files are offered here, although GetExportModelFromFile also accepts
                // .xmind.
                openFileDialog.Filter = $"{LanguageHelper.GetValue("MapFile")}(*.mkr)|*.mkr";

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ImportFile(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// 导入一个已经存在的MAP
        /// </summary>
        /// <param name="filePath"></param>
        public void ImportFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                bool isImport = false;
                bool needShowLoadingHud = true;
                LoadingWindow loading = new LoadingWindow();
                GetExportModelFromFile(filePath, (success, mapExModel) =>
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!success)
                        {
                            if (loading != null)
                            {
                                loading.Close();
                            }
                            MindMessageBox.ShowError(LanguageHelper.GetValue("Infomation"), LanguageHelper.GetValue("FileImportFailed"));
                            return;
                        }
                        else
                        {

                            if (mapExModel != null)
                            {
                                MapRepository _mapRepository = new MapRepository(DatabaseType.RensaTro);


                                // A map with the same identifier already exists. The user can
                                // continue the import or open the existing map. Cancel and Close
                                // are handled like opening it: the else branch below selects the
                                // existing file.
                                FileTreeNode existFile = FileMG.GetTreeNode(mapExModel.identifier);
                                if (existFile != null)
                                {
                                    if (loading != null)
                                    {
                                        loading.Close();
                                    }
                                    MindMessageResult result = MindMessageBox.ShowQuestion(LanguageHelper.GetValue("FileImportSame"), null, LanguageHelper.GetValue("OpenExistingFile"), LanguageHelper.GetValue("ContinueImport"));
                                    switch (result)
                                    {
                                        case MindMessageResult.Cancel:
                                        case MindMessageResult.Close:
                                            break;
                                        case MindMessageResult.OK1:
                                            //打开已存在的文件
                                            break;
                                        case MindMessageResult.OK2:
                                            //继续导入
                                            isImport = true;
                                            // This path closed the first loading window, so
                                            // needShowLoadingHud is set again to open a fresh one
                                            // for saving. On the other path the still-open unzip
                                            // window is retitled and reused.
                                            needShowLoadingHud = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    isImport = true;
                                }

                                if (loading != null && loading.IsVisible)
                                {
                                    loading.SetTitle(LanguageHelper.GetValue("SavingPleaseWait"));
                                }
                                if (isImport)
                                {
                                    ExitSearchState(ref _rightClickNode);
                                    // Conversion and saving run on a worker inside a transaction.
                                    // Tree changes are sent back to the UI thread.
                                    Task.Run(() =>
                                    {
                                        DataInstanceManager.DataTransactionChangeAction(() =>
                                        {
                                            var newMap = BusinessToExportExtension.ToModel(mapExModel);
                                            _mapRepository.LoadAllImageForContentImageNode(newMap, ZipPath.tempFilePath);
                                            newMap = _mapRepository.CopyMapModel(newMap);
                                            _mapRepository.RebuildHyperlinksInMap(newMap);

                                            // The map is placed relative to the clicked node only
                                            // if that node is still part of the tree. Otherwise it
                                            // is added at top level.
                                            if (_rightClickNode != null && FileMG.ContainedNode(_rightClickNode))
                                            {
                                                newMap.SaveImage();
                                                Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    FileTreeNode node = AddNewNode(newMap, _rightClickNode);
                                                    _mapRepository.SaveData(newMap);
                                                    if (loading != null)
                                                    {
                                                        loading.Close();
                                                    }

                                                    FileMG.SetSelectFile(node.MapModel);
                                                }));
                                            }
                                            else
                                            {
                                                newMap.SaveImage();
                                                Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    FileTreeNode node = FileMG.LoadTreeNode(null, newMap);
                                                    FileMG.Node_InsertTopNode(node, sourceNode: null, refreshListView: true);
                                                    if (loading != null)
                                                    {
                                                        loading.Close();
                                                    }

                                                    FileMG.SetSelectFile(node.MapModel);
                                                }));

                                            }
                                            needShowLoadingHud = false;
                                        });
                                    });

                                    if (needShowLoadingHud)
                                    {
                                        needShowLoadingHud = false;
                                        loading = new LoadingWindow();
                                        loading.SetTitle(LanguageHelper.GetValue("SavingPleaseWait"));
                                        loading.ShowDialog();
                                    }
                                }
                                else
                                {
                                    if (existFile != null)
                                    {
                                        if (loading != null)
                                        {
                                            loading.Close();
                                        }
                                        FileMG.SetSelectFile(existFile.MapModel);
                                    }
                                    else
                                    {
                                        if (loading != null)
                                        {
                                            loading.Close();
                                        }

                                        MindMessageBox.ShowError(LanguageHelper.GetValue("FileImportFailed"));
                                    }
                                }
                            }

                        }
                    }));
                });

                if (needShowLoadingHud)
                {
                    needShowLoadingHud = false;
                    loading.SetTitle(LanguageHelper.GetValue("UnzipPleaseWait"));
                    loading.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(LanguageHelper.GetValue("FileImportFailed"), ex);
            }
        }
        /// <summary>
        /// 文件列表导出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_ExportFile_Click(object sender, EventArgs e)
        {
            if (_rightClickNode == null)
                return;

            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "从文件列表导出MKR");
            MindMapUtils.ExportFile(_rightClickNode.MapModel);
            AnalysisServices.SendDataBuriedPoint("导出文件");
            NetPowAnalysisManager.ReportPageLoad("导出文件");
        }

        /// <summary>
        /// 解析压缩文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="callback"></param>
        private void GetExportModelFromFile(string path, UnzipRensaTroFileCallback callback)
        {
            Task.Run(() =>
            {
                if (string.IsNullOrEmpty(path))
                {
                    callback?.Invoke(true, null);
                    return;
                }

                try
                {
                    string unZipPath = ZipPath.tempFilePath;
                    if (Directory.Exists(unZipPath))
                    {
                        Directory.Delete(unZipPath, true);
                    }
                    var unzipFilePaths = ZipHelper.GetInstance().UnZip(path, unZipPath);
                    //Path.GetFilenameWithoutExtension(path)思维导图139  获取的"思维导图139"
                    string fileName = Path.GetFileNameWithoutExtension(path);

                    #region XMindFile
                    if (Path.GetExtension(path).ToLower().Equals(".xmind"))
                    {
                        AnalysisXMind(unzipFilePaths, fileName, callback);
                    }
                    #endregion
                    else
                    {
                        bool callbackInvoked = false;
                        foreach (string tempFile in unzipFilePaths)
                        {
                            if (tempFile.Contains("json"))
                            {
                                StreamReader streamReader = new StreamReader(tempFile, Encoding.UTF8);
                                string retval = streamReader.ReadToEnd();
                                if (retval.Length > 0)
                                {
                                    try
                                    {
                                        MMMapExportModel model = JsonConvert.DeserializeObject<MMMapExportModel>(retval);
                                        if (model != null)
                                        {
                                            if (!string.IsNullOrEmpty(fileName))
                                            {
                                                model.name = fileName;
                                            }
                                            streamReader.Dispose();
                                            streamReader.Close();
                                            callbackInvoked = true;
                                            callback?.Invoke(true, model);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogException("GetExportModelFromFile", e);
                                        callbackInvoked = true;
                                        callback?.Invoke(false, null);
                                    }
                                    finally
                                    {

                                        streamReader.Dispose();
                                        streamReader.Close();
                                    }
                                }
                            }
                        }
                        if (!callbackInvoked)
                        {
                            callback?.Invoke(false, null);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException("GetExportModelFromFile", ex);

                    callback?.Invoke(false, null);
                }

            });

        }
        public delegate void UnzipRensaTroFileCallback(bool success, MMMapExportModel exportModel);

        /// <summary>
        /// Reads the last extracted path containing "content.json". Only the first sheet is
        /// converted, and it is titled with the file name. When nothing is converted the callback
        /// gets false.
        /// </summary>
        private void AnalysisXMind(List<string> unzipFilePaths, string fileName, UnzipRensaTroFileCallback callback)
        {

            string tempFile = unzipFilePaths.FindLast(x => { return x.Contains("content.json"); });
            if (tempFile != null)
            {
                StreamReader streamReader = new StreamReader(tempFile);
                string retval = streamReader.ReadToEnd();
                if (retval.Length > 0)
                {
                    try
                    {
                        List<XMindEx.XMindModel> models = JsonConvert.DeserializeObject<List<XMindEx.XMindModel>>(retval);
                        if (models != null && models.Count > 0 && !string.IsNullOrEmpty(fileName))
                        {
                            models[0].Title = fileName;
                            var model = XMindEx.XMToMMHelp.XMMToMM(models?[0]);
                            NetPowAnalysisManager.ReportPageLoad("导入XMind导图");
                            if (callback != null)
                            {
                                callback(true, model);
                            }
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("GetExportModelFromFile", ex);
                        if (callback != null)
                        {
                            callback(false, null);
                        }
                        return;
                    }
                    finally
                    {
                        streamReader.Dispose();
                        streamReader.Close();
                    }

                }
            }
            callback?.Invoke(false, null);
        }
        #endregion
        /// <summary>
        /// 同步云端
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_UploadFile_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件上传");
            MindMap.PaymentSource = "同步云端";
            AnalysisServices.SendDataBuriedPoint("同步云端");
            NetPowAnalysisManager.ReportPageLoad("同步云端");
            LogOrSync(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.SyncCloud, FileSyncConflictHandleType.None);
        }

        /// <summary>
        /// 处理时间到底是登陆还是诶同步
        /// </summary>
        /// <param name="source"></param>
        /// <param name="conflictHandleType"></param>
        public void LogOrSync(string source, FileSyncConflictHandleType conflictHandleType = FileSyncConflictHandleType.None)
        {
            if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
            {
                SyncFile(conflictHandleType);
            }
            else
            {
                UserLogin(source);
            }
        }

        public void LogOrSync(FileSyncConflictHandleType conflictHandleType)
        {
            LogOrSync(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.SyncCloud, conflictHandleType);
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        private void UserLogin(string source)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                UserAccountHelper.DefaultAccount.ShowLoginView(source, false,
                    () =>
                    {
                        if (UserAccountHelper.IsLogin && User.Instance.IsVIP)
                        {
                            SyncFile();
                        }
                    });
            }));

        }

        /// <summary>
        /// Null or empty lists are ignored.
        /// </summary>
        public void SetSyncMark(List<FileTreeNode> targetTreeNode, Visibility visible)
        {
            if (targetTreeNode != null && targetTreeNode.Any())
            {
                targetTreeNode.ForEach(node => { node.SyncMarkVisible = visible; });
            }
        }

        private void OnDataSyncSuccessStatusEvent(List<ELLEDEX.Business.Model.Map.MapModel> needUploadKnowledgeLibMaps)
        {

        }

        /// <summary>
        /// 文件选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "文件选择");
            List<FileTreeNode> currSelects = new List<FileTreeNode>();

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
                    if (item is FileTreeNode node)
                    {
                        currSelects.Add(node);
                    }
                }
            }


            SelectionChanged?.Invoke(currSelects);
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        public void NewFile(PageLayoutType filetype = PageLayoutType.RightLeft, MMItemType itemType = MMItemType.Map)
        {
            FileTreeNode node = DefaultNode();
            CreateFileInTreeView(filetype, node, itemType);
        }

        /// <summary>
        /// 添加文件夹
        /// </summary>
        public void NewFolder()
        {
            FileTreeNode node = DefaultNode();
            CreateFolderInTreeView(node);
        }

        /// <summary>
        /// The target for toolbar creation. With several nodes selected, the open map's node is
        /// used; with one, that node; with none, null, which creates at top level.
        /// </summary>
        private FileTreeNode DefaultNode()
        {
            List<FileTreeNode> nodes = FileMG.GetCurrSelectNode();
            FileTreeNode node = null;
            if (nodes.Count > 1 && FileMG.CurrentMapModel != null)
            {
                node = FileMG.GetTreeNode(FileMG.CurrentMapModel.Identifier);
            }
            else if (nodes.Count > 0)
            {
                node = nodes[0];
            }
            else
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// Empty searches are ignored; clearing is handled by FileSearchBar_TextChanged.
        /// </summary>
        private void SearchBarStyle_SearchStarted(object sender, FunctionEventArgs<string> e)
        {
            if (!string.IsNullOrEmpty(e.Info))
            {
                AnalysisServices.SendDataBuriedPoint("本地文件搜索");
                NetPowAnalysisManager.ReportPageLoad("本地文件搜索");
                FileSearchEvent?.Invoke(e.Info);
            }
        }

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void ScrollChangedHandler(object sender, ScrollChangedEventArgs e)
        {


        }

        private void conflictUploadBtn_Click(object sender, RoutedEventArgs e)
        {
            handleConflictWithUpload();
        }
        private void conflictDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            handleConflictWithDownload();
        }

        private void conflictPreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            var conflcitedMap = ((sender as Button).DataContext as FileTreeNode).MapModel;
            if (conflcitedMap != null)
            {
                previewConflict(conflcitedMap);
            }
        }

        /// <summary>
        /// Lets the "…" button open the same menu as a right-click. _rightClickNode is set so the
        /// menu commands act on this row. The menu opens on this view at the mouse position.
        /// </summary>
        private void ItemMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var data = btn.DataContext;
            FileTreeNode treeNode = data as FileTreeNode;
            _rightClickNode = treeNode;
            var menu = createMenu(treeNode);
            if (menu != null)
            {
                this.ContextMenu = menu;
                ContextMenu.PlacementTarget = btn as UIElement;
                ContextMenu.Placement = PlacementMode.Mouse;
                ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// （上传本地冲突文件到云端）
        /// </summary>
        private void handleConflictWithUpload()
        {
            if (ConflictSyncWindow == null || ConflictSyncWindow.IsClose)
            {
                ConflictSyncWindow = new ConflictSyncWindow();
                ConflictSyncWindow.SyncSucceed += ConflictSyncWindow_SyncSucceed;
                ConflictSyncWindow.SyncFailed += ConflictSyncWindow_SyncFailed;
                ConflictSyncWindow.ViewModel.ConflictHandleType = FileSyncConflictHandleType.UploadOnConfilct;
                ConflictSyncWindow.ShowDialog();
            }
        }

        private void handleConflictWithDownload()
        {
            if (ConflictSyncWindow == null || ConflictSyncWindow.IsClose)
            {
                ConflictSyncWindow = new ConflictSyncWindow();
                ConflictSyncWindow.SyncSucceed += ConflictSyncWindow_SyncSucceed;
                ConflictSyncWindow.SyncFailed += ConflictSyncWindow_SyncFailed;
                ConflictSyncWindow.ViewModel.ConflictHandleType = FileSyncConflictHandleType.DownloadOnConflict;
                ConflictSyncWindow.ShowDialog();
            }
        }

        private void previewConflict(MapModel mapModel)
        {
            ConflictFilePreviweWindow.Show(mapModel);
        }

        private void ConflictSyncWindow_SyncSucceed(Data.Sync.SyncSucceedResult succeedResult)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                if (succeedResult.RootMap != null && succeedResult.NeedReloadLocalFileList)
                {
                    FileLoadEvent?.Invoke(succeedResult.RootMap,succeedResult.NeedReRenderMap);
                }

                if (succeedResult.NeedReloadLocalRecycleFileList)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalRecycleList>().Publish(true);
                }
            }));
        }

        private void ConflictSyncWindow_SyncFailed(SyncFailedResult failedResult)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                Logger.LogError("冲突处理-文件同步失败！");
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>().Publish((int)failedResult.TaskStatusCode);
            }));
        }

        /// <summary>
        /// Null maps are not reported. Anything that is not a folder, flowcharts included, is
        /// reported as a mind map.
        /// </summary>
        private void IncidentReporting(ELLEDEX.Business.Model.Map.MapModel mapModel, string ActionType, string Source)
        {
            if (mapModel == null) return;

            string tabType;
            string layoutType;
            if (mapModel.FileType == MMMapType.Folder)
            {
                tabType = "文件夹";
                layoutType = "无";
            }
            else
            {
                tabType = "思维导图";
                layoutType = ELLEDEX.IncidentReporting.Operation.FileOperation.LayoutType.GetLayoutType(mapModel.LayoutType);
            }

            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.FileOperationDataUpload(ActionType, tabType, layoutType, Source);
        }
    }
}
