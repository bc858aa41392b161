/*
 * Shows a modal window that previews the local and cloud versions of a conflicting map side by
 * side. The static Show method creates one shared instance. Loading the window calls
 * RequestConflictFileInfo, which asks FileSyncManager for the conflict pairs and picks the pair
 * that matches MapModel by identifier. It then either renders both maps at once or fills the two
 * file lists for a folder. Choosing an item in either list finds the item with the same identifier
 * in the other tree and renders both sides. Local nodes come from the database and cloud nodes
 * from CloudDataTransMg, and the callbacks check the shared instance so they stop once the window
 * has closed.
 */
using RensaTro.Data;
using RensaTro.Data.Sync;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using MM.UI.Commons;
using MM.UI.Commons.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using ELLEDEX.Business.Repository;
using System.Threading.Tasks;
using ELLEDEX.DAL.Entity;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// ConflictFilePreviweWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConflictFilePreviweWindow : Window
    {
        /// <summary>
        /// The one live instance. Show reuses it, the Closed handler clears it, and the callbacks
        /// and rendering methods read it, so null here means the window has closed.
        /// </summary>
        private static ConflictFilePreviweWindow conflictFilePreviweWindow;
        /// <summary>
        /// The map the user asked to inspect. It is set only through Show, and
        /// RequestConflictFileInfo does nothing while it is null.
        /// </summary>
        public MapModel MapModel { get; private set; }
        /// <summary>
        /// Root of the local side of the matched conflict pair. It is reset to null before each
        /// request, and ListView_SelectionChanged searches it for counterparts of cloud items.
        /// </summary>
        public MapModel LocalConflictMap { get; private set; }
        /// <summary>
        /// Root of the cloud side of the matched conflict pair. It is reset to null before each
        /// request, and ListView_SelectionChanged searches it for counterparts of local items.
        /// </summary>
        public MapModel CloudConflictMap { get; private set; }

        public ConflictFilePreviweWindow()
        {
            InitializeComponent();

            UIUtil.SetOwnerToMainWindow(this);

            // Both preview panels are only for viewing, so their tab control, fold buttons and map
            // tool are hidden.
            this.centerPanel1.tabControl.Visibility = Visibility.Collapsed;
            this.centerPanel1.fileListFoldBtn.Visibility = Visibility.Collapsed;
            this.centerPanel1.rightViewFoldBtn.Visibility = Visibility.Collapsed;
            this.centerPanel1.mapTool.Visibility = Visibility.Collapsed;
            this.centerPanel2.tabControl.Visibility = Visibility.Collapsed;
            this.centerPanel2.fileListFoldBtn.Visibility = Visibility.Collapsed;
            this.centerPanel2.rightViewFoldBtn.Visibility = Visibility.Collapsed;
            this.centerPanel2.mapTool.Visibility = Visibility.Collapsed;

            this.Closed += ConflictFilePreviweWindow_Closed;
            this.Loaded += ConflictFilePreviweWindow_Loaded;

            this.localListView.SelectionChanged += ListView_SelectionChanged;
            this.cloudListView.SelectionChanged += ListView_SelectionChanged;

            // The retry panel starts visible; showLoadingDialog hides it once the request begins.
            errorRetryPanel.Visibility = Visibility.Visible;
            errorRetryPanel.RetryHandler += ErrorRetryPanel_RetryHandler;
        }

        /// <summary>
        /// A retry runs the whole request again, which first resets both conflict maps to null.
        /// </summary>
        private void ErrorRetryPanel_RetryHandler()
        {
            RequestConflictFileInfo();
        }

        #region 显示冲突信息
        /// <summary>
        /// Handles a selection in either file list: mapModel is the selected item and listView
        /// tells which side it came from. The counterpart is the map with an equal identifier among
        /// all maps under the other side's conflict root. For example, picking a local file with
        /// identifier X selects the cloud map whose identifier is also X.
        /// </summary>
        private void ListView_SelectionChanged(MapModel mapModel, SyncFilelistView listView)
        {
            //显示冲突文件信息
            MemoryClear();
            // A null selection leaves the previews as they are; the memory trim has already been
            // queued.
            if (mapModel == null)
                return;
            
            MapModel localRenderMap = null;
            MapModel cloudRenderMap = null;

            if (listView == this.localListView)
            {
                localRenderMap = mapModel;
                var allCloudMaps = this.CloudConflictMap.GetAllMapModel();
                cloudRenderMap = allCloudMaps.FirstOrDefault(p => p.identifier.Equals(localRenderMap.identifier));
                 
                // Unselect runs first, so if no counterpart exists nothing stays selected on the
                // cloud side.
                this.cloudListView.Unselect();
                this.cloudListView.Select(cloudRenderMap);
            }
            else if (listView == this.cloudListView)
            {
                cloudRenderMap = mapModel;
                var allLocalMaps= this.LocalConflictMap.GetAllMapModel();
                localRenderMap = allLocalMaps.FirstOrDefault(p => p.identifier.Equals(cloudRenderMap.identifier));

                // Same as the local case in reverse: the local list is cleared before the matching
                // local map is selected.
                this.localListView.Unselect();
                this.localListView.Select(localRenderMap);
            }

            // With no counterpart, that side reaches ShowLocalFile or ShowCloudFile as null and
            // shows the "file does not exist" tip.
            if (localRenderMap == null)
                this.localListView.Unselect();

            if (cloudRenderMap == null)
                this.cloudListView.Unselect();

            // Selecting a folder only changes the list selection. For a file, both mind maps are
            // cleared before each side is rendered, so the earlier pair is not left on screen.
            if (mapModel.FileType != MMMapType.Folder)
            {
                centerPanel1.mindMap.Clear();
                centerPanel2.mindMap.Clear();
                this.ShowLocalFile(localRenderMap);
                this.ShowCloudFile(cloudRenderMap);
            }
        }

        /// <summary>
        /// Runs Win32.ClearMemory on a thread-pool task so the selection handler does not wait for
        /// it.
        /// </summary>
        private void MemoryClear()
        {
            Task.Run(()=> {
                Win32.ClearMemory();
            });
        }
        #endregion

        private void ConflictFilePreviweWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.RequestConflictFileInfo();
        }

        /// <summary>
        /// Fetches all conflict pairs and works out which pair belongs to MapModel. First the
        /// dictionary keys are searched: a key with MapModel's identifier becomes CloudConflictMap
        /// and its value becomes LocalConflictMap. Otherwise, if a key's identifier appears among
        /// MapModel.GetAllMapModel(), the first such key's RootFileModel tree is searched for
        /// MapModel's identifier. That result is the cloud side, and MapModel itself is the local
        /// side.
        /// </summary>
        private void RequestConflictFileInfo()
        {
            if (this.MapModel == null)
                return;

            try
            {
                this.showLoadingDialog(true);
                FileSyncManager.GetInstance().RequestConfictFiles((Map, status) =>
                {
                    // The loading panel is hidden whatever the outcome; the later steps choose
                    // between the content grid and the error panel.
                    this.showLoadingDialog(false);
                    var localMaps = Map?.Keys.ToList();
                    var cloudMaps = Map?.Values.ToList();

                    this.LocalConflictMap = null;
                    this.CloudConflictMap = null;
                    // A null or empty result, on either the key or value side, is reported with
                    // the status code from the sync manager.
                    if (localMaps != null && cloudMaps != null && localMaps.Count > 0 && cloudMaps.Count > 0)
                    {
                        this.CloudConflictMap = localMaps.FirstOrDefault(m => m.identifier.Equals(MapModel.identifier));
                        if (this.CloudConflictMap != null)
                        {
                            Map.TryGetValue(this.CloudConflictMap, out MapModel local);
                            this.LocalConflictMap = local;
                        }
                        else
                        {
                            var allLocalMaps = MapModel.GetAllMapModel();
                            var mapModels = localMaps.FindAll((MapModel map) =>
                            {
                                var localMap = allLocalMaps.FirstOrDefault(m => m.identifier.Equals(map.identifier));
                                if (localMap != null)
                                    return true;

                                return false;
                            });

                            if (mapModels != null && mapModels.Count > 0)
                            {
                                // Only the first matching key is used; its root tree is the only
                                // one searched for MapModel.
                                var rootMaps = mapModels.FirstOrDefault().RootFileModel?.GetAllMapModel();
                                this.CloudConflictMap = rootMaps?.FirstOrDefault(m => m.identifier.Equals(MapModel.identifier));
                                this.LocalConflictMap = MapModel;
                            }
                        }

                        // If either side is missing, the code passes TaskStatusCode.Ok, which
                        // showErrorMsg shows as the fixed "no conflict info" message, not an error
                        // code.
                        if (this.CloudConflictMap != null && this.LocalConflictMap != null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                // The request can finish after the window has closed; the shared
                                // instance is then null and nothing is shown.
                                if (conflictFilePreviweWindow == null)
                                    return;
                                // If either side has child files, the pair is shown as a folder
                                // with two lists; otherwise both maps are rendered directly.
                                if ((this.CloudConflictMap.ChildFileModels != null && this.CloudConflictMap.ChildFileModels.Count > 0)
                                || (this.LocalConflictMap.ChildFileModels != null && this.LocalConflictMap.ChildFileModels.Count > 0))
                                {
                                    this.showConflictFolder(this.LocalConflictMap, this.CloudConflictMap);
                                }
                                else
                                {
                                    this.showConflictMap(this.LocalConflictMap, this.CloudConflictMap);
                                }
                            });

                        }
                        else
                        {
                            this.showErrorMsg(TaskStatusCode.Ok);
                        }
                    }
                    else
                    {
                        this.showErrorMsg(status);
                    }
                });
            }
            catch (Exception e)
            {
                // Only exceptions thrown while the request is being issued reach this block. The
                // loader is hidden and the error logged, but the retry panel is not shown again.
                this.showLoadingDialog(false);
                Logger.LogException("Exception Occurred When Request Conflict File Info !", e);
            }
        }


        #region 请求云端冲突信息
        /// <summary>
        /// Showing the loader also hides the content grid and the retry panel. Hiding it touches
        /// only the loader, so the caller must reveal the content or the error panel afterwards.
        /// </summary>
        private void showLoadingDialog(bool show)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (show)
                {
                    this.loadingPanel.Visibility = Visibility.Visible;
                    this.rootGrid.Visibility = Visibility.Hidden;
                    this.errorRetryPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.loadingPanel.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Ok means a response came back with no usable pair, so it gets a fixed message and no
        /// subtitle. Any other code is shown as its integer value, so a status of 5 gives a message
        /// ending in (5). The subtitle comes from getErroDesc when that returns text.
        /// </summary>
        private void showErrorMsg(TaskStatusCode statusCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.rootGrid.Visibility = Visibility.Hidden;
                this.errorRetryPanel.Visibility = Visibility.Visible;

                if (statusCode == TaskStatusCode.Ok)
                {
                    this.errorRetryPanel.ErrorMessage = "未请求到冲突文件信息！";
                    this.errorRetryPanel.subTitleLabel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.errorRetryPanel.ErrorMessage = string.Format("获取冲突文件信息时出错({0})", (int)statusCode);
                    string msg = this.getErroDesc(statusCode);
                    if (string.IsNullOrEmpty(msg))
                    {
                        this.errorRetryPanel.subTitleLabel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.subTitleLabel.Content = "";
                    }
                    else
                    {
                        this.errorRetryPanel.subTitleLabel.Visibility = Visibility.Visible;
                        this.errorRetryPanel.subTitleLabel.Content = msg;
                    }
                }

            });
        }

        /// <summary>
        /// Maps the logout, expired-login, network and no-conflict statuses to short descriptions.
        /// Any other status returns an empty string, and showErrorMsg then collapses the subtitle.
        /// </summary>
        private string getErroDesc(TaskStatusCode taskStatus)
        {
            string errorDesc = string.Empty;
            switch (taskStatus)
            {
                case TaskStatusCode.Unauthorized:
                    errorDesc = "用户已退出登录";
                    break;
                case TaskStatusCode.AuthInformationNotFoundInDB:
                    errorDesc = "用户登录信息已失效";
                    break;
                case TaskStatusCode.NetworkError:
                case TaskStatusCode.NetworkTimeOut:
                    errorDesc = "网络错误";
                    break;
                case TaskStatusCode.CloudFileConflictedNotFound:
                case TaskStatusCode.AllMapsHaveBeenSyncedSoNoConflictFile:
                    errorDesc = "未发现冲突文件信息";
                    break;
            }

            return errorDesc;
        }
        #endregion

        /// <summary>
        /// Used when neither side has child files. Both previews are rendered, and the first two
        /// grid columns are set to zero width so they take no space.
        /// </summary>
        private void showConflictMap(MapModel localMap, MapModel cloudMap)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.rootGrid.Visibility = Visibility.Visible;
                this.errorRetryPanel.Visibility = Visibility.Hidden;

                ShowLocalFile(localMap);
                ShowCloudFile(cloudMap);

                GridLength w = new GridLength(0);
                this.rootGrid.ColumnDefinitions[0].Width = w;
                this.rootGrid.ColumnDefinitions[1].Width = w;
            });
        }

        /// <summary>
        /// Loads each list with its single root map. Single files are rendered later through
        /// ListView_SelectionChanged, when the user picks one.
        /// </summary>
        private void showConflictFolder(MapModel localMap, MapModel cloudMap)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.rootGrid.Visibility = Visibility.Visible;
                this.errorRetryPanel.Visibility = Visibility.Hidden;

                // This goes through the shared instance, not this; the two are the same window
                // while it is open.
                conflictFilePreviweWindow.localListView.LoadWithMaps(new List<MapModel>() { localMap });
                conflictFilePreviweWindow.cloudListView.LoadWithMaps(new List<MapModel>() { cloudMap });
            });
        }

        /// <summary>
        /// Clearing the shared instance lets the next Show create a new window, and the pending
        /// callbacks stop.
        /// </summary>
        private void ConflictFilePreviweWindow_Closed(object sender, EventArgs e)
        {
            conflictFilePreviweWindow = null;
        }

        /// <summary>
        /// Creates the shared instance only when none exists, so a call while a window exists keeps
        /// the earlier MapModel. A new thread dispatches ShowDialog to the application dispatcher,
        /// so Show returns before the dialog closes. That thread stays blocked in Invoke until the
        /// dialog closes.
        /// </summary>
        public static void Show(MapModel mapModel)
        {
            if (conflictFilePreviweWindow==null)
            {
                conflictFilePreviweWindow = new ConflictFilePreviweWindow() { MapModel = mapModel };
            }

            Thread gomokuBoardThread = new Thread(new ThreadStart(ShowInMainThread));
            gomokuBoardThread.Start();
        }

        private static void ShowInMainThread()
        {
            // With no current Application, the null-conditional skips the call and nothing is
            // shown.
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                conflictFilePreviweWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// Renders one map in the left panel. A null map shows the "file does not exist" tip. If
        /// the nodes are not loaded yet, they are read from the SQLiteForNew repository on the
        /// calling thread. If the root node is still null afterwards, the "cannot open" tip is
        /// shown; otherwise the mind map loads with the map's skin.
        /// </summary>
        private void ShowLocalFile(MapModel mapModel)
        {
            if (mapModel == null)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    conflictFilePreviweWindow.centerPanel1.Visibility = Visibility.Hidden;
                    conflictFilePreviweWindow.tipsTextBlock1.Visibility = Visibility.Visible;
                    conflictFilePreviweWindow.tipsTextBlock1.Text = "文件不存在";
                });
                return;
            }

            Application.Current?.Dispatcher.Invoke(() =>
            {
                conflictFilePreviweWindow.centerPanel1.Visibility = Visibility.Visible;
                conflictFilePreviweWindow.tipsTextBlock1.Visibility = Visibility.Hidden;
            });

            if (mapModel.RootNodeModel == null)
            {
                NodeRepository nodeRepository = new NodeRepository(DatabaseType.SQLiteForNew);
                nodeRepository.GetNodeModelsByMap(mapModel);
            }


            // The async lambda is passed as an Action, so Invoke returns at the first await inside
            // LoadData and the rest runs later on the UI thread.
            Application.Current?.Dispatcher.Invoke(new Action(async () =>
            {
                if (mapModel.RootNodeModel == null)
                {
                    conflictFilePreviweWindow.centerPanel1.Visibility = Visibility.Hidden;
                    conflictFilePreviweWindow.tipsTextBlock1.Visibility = Visibility.Visible;
                    conflictFilePreviweWindow.tipsTextBlock1.Text = "文件无法打开";
                }
                else
                {
                    conflictFilePreviweWindow.centerPanel1.Visibility = Visibility.Visible;
                    conflictFilePreviweWindow.tipsTextBlock1.Visibility = Visibility.Hidden;

                    SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);
                    await conflictFilePreviweWindow.centerPanel1.mindMap.LoadData(mapModel, skinInfo, DatabaseType.SQLiteForOld, false);
                }
            }));
        }

        /// <summary>
        /// Renders one map in the right panel like ShowLocalFile, except that missing nodes are
        /// fetched from the cloud through CloudDataTransMg, not from the local database.
        /// </summary>
        private void ShowCloudFile(MapModel mapModel)
        {
            if (mapModel == null)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Hidden;
                    conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Visible;
                    conflictFilePreviweWindow.tipsTextBlock2.Text = "文件不存在";
                });
                return;
            }

            Application.Current?.Dispatcher.Invoke(() =>
            {
                conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Visible;
                conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Hidden;
            });

            if (mapModel.RootNodeModel == null)
            {
                // The loading HUD stays up while the cloud request runs. If the request fails, the
                // callback only hides the HUD, and the panel stays visible with no tip.
                conflictFilePreviweWindow.centerPanel2.mindMap.ShowLoadingHud(true);
                CloudDataTransMg.GetInstance().RequestCloudMapData(mapModel,
                (success, dataRequestResult) =>
                {
                    Application.Current?.Dispatcher.Invoke(new Action(async () =>
                    {
                        // The cloud reply can arrive after the window has closed; the shared
                        // instance is then null and the result is dropped.
                        if (conflictFilePreviweWindow == null)
                            return;
                        if (success)
                        {
                            // A successful request can still leave RootNodeModel null, and that is
                            // shown as a file that cannot be opened.
                            if (mapModel.RootNodeModel == null)
                            {
                                conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Hidden;
                                conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Visible;
                                conflictFilePreviweWindow.tipsTextBlock2.Text = "文件无法打开";
                            }
                            else
                            {
                                conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Visible;
                                conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Hidden;

                                SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);
                                await conflictFilePreviweWindow.centerPanel2.mindMap.LoadData(mapModel, skinInfo, DatabaseType.SQLiteForOld, false);
                            }
                        }
                        else
                        {
                          conflictFilePreviweWindow.centerPanel2.mindMap.ShowLoadingHud(false);
                        }
                    }));
                });
            }
            else
            {
                // The nodes are already present, so the map is rendered at once with the same skin
                // lookup and LoadData call as the cloud path.
                Application.Current?.Dispatcher.Invoke(new Action(async () =>
                {
                    if (mapModel.RootNodeModel == null)
                    {
                        conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Hidden;
                        conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Visible;
                        conflictFilePreviweWindow.tipsTextBlock2.Text = "文件无法打开";
                        return;
                    }
                    conflictFilePreviweWindow.centerPanel2.Visibility = Visibility.Visible;
                    conflictFilePreviweWindow.tipsTextBlock2.Visibility = Visibility.Hidden;
                    SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);
                    await conflictFilePreviweWindow.centerPanel2.mindMap.LoadData(mapModel, skinInfo, DatabaseType.SQLiteForOld, false);
                }));
            }

        }
    }
}
