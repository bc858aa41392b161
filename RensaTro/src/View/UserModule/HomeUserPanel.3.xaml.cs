/*
 * Hosts six account sub-panels, shows exactly one of them at a time in response to their events,
 * and pulls the user's cloud data after a login notification. Each navigation handler sets one
 * panel Visible and the other five Collapsed, and some also refresh the panel they show. A login
 * notification with a token or online flag moves to the user-info panel and starts
 * DownloadDataFromCloud. That method fetches the cloud map list, downloads map data with progress,
 * then saves maps and nodes in two chained transactions. The SyncEnabled flag blocks another
 * download until retry or a signed-out notification resets it.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Security;
using MM.UI.Commons;
using RensaTro.View.Other;
using RensaTro.Data;
using RensaTro.Data.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeUserPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeUserPanel : UserControl
    {
        /// <summary>
        /// Raised only after both the map save and the node save succeed, outside any dispatcher
        /// call, so it runs on whichever thread runs the save callback.
        /// </summary>
        public delegate void DataSyncComplete();
        public event DataSyncComplete DataSyncCompleteEvent;

        /// <summary>
        /// Raised with false when a download starts and with true when any of its end paths
        /// finishes, so a host can lock its own controls while syncing.
        /// </summary>
        public delegate void ControlStateChanged(bool enabled);
        public event ControlStateChanged ControlStateChangedEvent;

        /// <summary>
        /// Download guard. DownloadDataFromCloud clears it on entry and nothing in the download
        /// sets it back. Only the retry handler and a notification without token or online state
        /// restore it, so after a successful sync a later login notification does not download
        /// again unless a signed-out one came in between.
        /// </summary>
        private bool SyncEnabled = true;

        public HomeUserPanel()
        {
            InitializeComponent();

            string edition = GetEdition();
            versionBlock.Text = string.Format("版本 {0}", edition);

            // The login panel is the starting view; the other five start collapsed.
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
            ObserveEvents();
        }

        private string GetEdition()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        private void ObserveEvents()
        {
            // Each sub-panel's navigation event is wired to the handler that shows the next panel,
            // and the shared LoginNotify event, which LoginPanel publishes after a successful
            // login, goes to GetUserInformation.
            loginPanel.OnLoginCompleteEvent += LoginPanel_OnLoginCompleteEvent;
            loginPanel.OnForgetPwdEvent += LoginPanel_OnForgetPwdEvent;
            loginPanel.OnRegisterEvent += LoginPanel_OnRegisterEvent;

            registerPanel.OnLoginEvent += RegisterPanel_OnLoginEvent;
            registerPanel.OnSetPwdEvent += RegisterPanel_OnSetPwdEvent;

            setPwdPanel.OnSetPwdComplete += SetPwdPanel_OnSetPwdComplete;
            // The set-password, modify-password and forgot-password panels all share ShowLogPanel
            // for going back to login.
            setPwdPanel.OnLoginEvent += ShowLogPanel;

            modifyPwdPanel.OnModifyPwdEvent += ModifyPwdPanel_OnModifyPwdEvent;
            modifyPwdPanel.OnLoginEvent += ShowLogPanel;

            forgetPwdPanel.OnSetPwdEvent += ForgetPwdPanel_OnSetPwdEvent;
            forgetPwdPanel.OnLoginEvent += ShowLogPanel;

            userInfoPanel.OnModifyPwdEvent += UserInfoPanel_OnModifyPwdEvent;
            userInfoPanel.OnRetryDownloadEvent += UserInfoPanel_OnRetryDownloadEvent;

            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.LoginNotify>().Subscribe(GetUserInformation);
        }

        private void GetUserInformation(bool state)
        {
            // The bool payload is ignored; the decision rests only on the current User having a
            // non-empty token or being online. If neither holds, the panels stay as they are and
            // only the download guard is re-armed.
            if (!string.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline)
            {
                loginPanel.Visibility = Visibility.Collapsed;
                registerPanel.Visibility = Visibility.Collapsed;
                setPwdPanel.Visibility = Visibility.Collapsed;
                modifyPwdPanel.Visibility = Visibility.Collapsed;
                userInfoPanel.Visibility = Visibility.Visible;
                forgetPwdPanel.Visibility = Visibility.Collapsed;

                // Refreshed before the download starts; the download then drives this same panel's
                // description, progress bar and retry button.
                this.userInfoPanel.UpdateUserInfo();
                DownloadDataFromCloud();
            }
            else
            {
                SyncEnabled = true;
            }
        }

        private void ShowLogPanel()
        {
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void UserInfoPanel_OnModifyPwdEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Visible;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void ForgetPwdPanel_OnSetPwdEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            // The two paths into setPwdPanel differ only in this argument: 1 from forgot-password,
            // 0 from registration.
            setPwdPanel.UpdateUserInfo(1);
            setPwdPanel.Visibility = Visibility.Visible;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void ModifyPwdPanel_OnModifyPwdEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Collapsed;

            // Same end state as a completed login: the info panel is shown with freshly loaded
            // user details.
            userInfoPanel.UpdateUserInfo();
        }

        private void RegisterPanel_OnSetPwdEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.UpdateUserInfo(0);
            setPwdPanel.Visibility = Visibility.Visible;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void RegisterPanel_OnLoginEvent()
        {
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void LoginPanel_OnRegisterEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Visible;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Collapsed;
        }

        private void LoginPanel_OnForgetPwdEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Collapsed;
            forgetPwdPanel.Visibility = Visibility.Visible;
        }

        private void LoginPanel_OnLoginCompleteEvent()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Collapsed;

            userInfoPanel.UpdateUserInfo();
        }

        private void SetPwdPanel_OnSetPwdComplete()
        {
            loginPanel.Visibility = Visibility.Collapsed;
            registerPanel.Visibility = Visibility.Collapsed;
            setPwdPanel.Visibility = Visibility.Collapsed;
            modifyPwdPanel.Visibility = Visibility.Collapsed;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Collapsed;

            userInfoPanel.UpdateUserInfo();
        }

        /// <summary>
        /// Locks or unlocks the logout, switch-account and modify-password buttons together and
        /// forwards the same flag to ControlStateChangedEvent. Calls from the download and save
        /// callbacks go through the dispatcher because these are UI elements.
        /// </summary>
        void UpdateControlState(bool enabled)
        {
            this.userInfoPanel.logoutBtn.IsEnabled = enabled;
            this.userInfoPanel.switchAccountBtn.IsEnabled = enabled;
            this.userInfoPanel.modifyPassBtn.IsEnabled = enabled;

            ControlStateChangedEvent?.Invoke(enabled);
        }

        private void DownloadDataFromCloud()
        {
            // Re-entry guard: a call while a download is running, or after one ended without a
            // reset, returns at once.
            if (!SyncEnabled)
                return;
            SyncEnabled = false;

            // These buttons stay disabled until the full-success, download-failure, save-failure or
            // no-data path re-enables them.
            UpdateControlState(false);

            // Hides the retry button left by an earlier failure and resets the bar before the list
            // request.
            userInfoPanel.retryBtn.Visibility = Visibility.Collapsed;
            userInfoPanel.UpdateDescription("正在请求云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
            userInfoPanel.UpdateProgress(0, false);
            // If this step failed, the process will stop, because the local data structure depends on the root map model.
            MapModel localRootMapModel = null;
            List<MapModel> cloudMaps;
            DataRequestResult mapIDRequestResult;
            // Runs on the calling thread and fills the cloud map list and the request result
            // checked below.
            FileSyncManager.GetInstance().RequestCloudFileList(out localRootMapModel, out cloudMaps, out mapIDRequestResult);
            string requestResultState = mapIDRequestResult.State;
            // Success needs status "200" and at least one map; for example, "200" with an empty
            // list goes to the no-data branch.
            bool requestIsSuccess = !string.IsNullOrEmpty(requestResultState) && requestResultState.Equals("200") && cloudMaps.Count > 0;
            if (requestIsSuccess)
            {
                // The list must also hold a map whose identifier equals DefaultRootFileID; for
                // example, "200" with three maps but none carrying that ID is also treated as no
                // data.
                if (cloudMaps.FindAll(p => !string.IsNullOrEmpty(p.identifier) && p.identifier.Equals(MapModel.DefaultRootFileID)).Count == 0)
                {
                    requestIsSuccess = false;
                }
            }
            if (requestIsSuccess)
            {
                userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                userInfoPanel.UpdateProgress(0, true);
                // The download is asynchronous: the first callback receives the success flag and
                // result, and the second receives progress. Both reach the UI through the
                // dispatcher.
                CloudDataTransMg.GetInstance().RequestCloudMapData(cloudMaps, (success, dataRequestResult) =>
                {
                    if (success)
                    {
                        // Runs once the download reports success, before either save; the success
                        // message box also appears before the data is written.
                        DataAccount.UpdateAccount();
                        System.Windows.Application.Current.Dispatcher.Invoke(() => { MMMessageBox.Show("数据同步成功！"); });

                        // Gathers the node models of every downloaded map into one list so all
                        // nodes are saved in a single transaction after the maps.
                        List<NodeModel> nodeModels = new List<NodeModel>();
                        foreach (MapModel mapModel in cloudMaps)
                        {
                            List<NodeModel> tempNodeModels = mapModel.GetNodeModels().Select(p => p).ToList();
                            nodeModels.AddRange(tempNodeModels);
                        }

                        MapRepository mapRepository = new MapRepository(DatabaseType.wcModelDB);
                        NodeRepository nodeRepository = new NodeRepository(DatabaseType.wcModelDB);

                        // Maps are saved first. The node save is started only from this callback
                        // when the map save reports success, so nodes are written only after their
                        // maps were accepted.
                        DataInstanceManager.DataTransactionChangeAction(() =>
                        {
                            mapRepository.SaveToDatabase(cloudMaps);
                        },
                        (success1) =>
                        {
                            // On failure only the map repository is rolled back and the retry
                            // button is shown; returning skips the node save.
                            if (!success1)
                            {
                                // If save to database failed, it may be some data is null.
                                // RollBack to last save point.
                                mapRepository.RollBack();
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                                    userInfoPanel.UpdateProgress(0, false);
                                    userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                                    UpdateControlState(true);
                                });
                                return;
                            }

                            DataInstanceManager.DataTransactionChangeAction(() =>
                            {
                                nodeRepository.SaveToDatabase(nodeModels);
                            },
                            (success2) =>
                            {
                                // A node-save failure rolls back the node repository only; this
                                // code does not touch the maps saved in the first transaction.
                                if (!success2)
                                {
                                    // If save to database failed, it may be some data is null.
                                    // RollBack to last save point.
                                    nodeRepository.RollBack();
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                                        userInfoPanel.UpdateProgress(0, false);
                                        userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                                        UpdateControlState(true);
                                    });
                                    return;
                                }

                                // Full success: progress goes to 100, retry is hidden and controls
                                // are unlocked, then DataSyncCompleteEvent is raised.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    userInfoPanel.UpdateDescription("数据同步完成！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                                    userInfoPanel.UpdateProgress(100, true);
                                    userInfoPanel.retryBtn.Visibility = Visibility.Collapsed;
                                    UpdateControlState(true);
                                });

                                DataSyncCompleteEvent?.Invoke();
                            }, false);
                        }, false);
                    }
                    else
                    {
                        // Download failure leaves the same retry state as the save failures.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                            userInfoPanel.UpdateProgress(0, false);
                            userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                            UpdateControlState(true);
                        });
                    }
                }, (progress) =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // At 100 or above the text switches to the data-processing message because
                        // saving follows the download; below 100 it keeps the syncing message.
                        if (progress >= 100)
                        {
                            userInfoPanel.UpdateDescription("数据处理中，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                        }
                        else
                        {
                            userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                        }
                        userInfoPanel.UpdateProgress(progress, true);
                    });
                }, true);
            }
            else
            {
                // With no usable cloud list, reports that there is no data and unlocks controls;
                // retry stays hidden because it was collapsed at the start.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    userInfoPanel.UpdateDescription("没有云端数据可同步", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                    userInfoPanel.UpdateProgress(0, false);
                    UpdateControlState(true);
                });
            }
        }

        private void UserInfoPanel_OnRetryDownloadEvent()
        {
            // Re-arms the guard so an explicit retry always runs a fresh download, even though the
            // failed attempt left SyncEnabled false.
            SyncEnabled = true;
            DownloadDataFromCloud();
        }

        private void PalyBtn_Click(object sender, RoutedEventArgs e)
        {
            VideoPlayerWindow winVideoPlayer = new VideoPlayerWindow();
            // ShowDialog is modal and blocks this handler until the video window closes.
            winVideoPlayer.ShowDialog();
        }
    }
}
