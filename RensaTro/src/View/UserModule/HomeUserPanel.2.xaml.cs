/*
 * Hosts six sub-panels for login, registration, password setting, password change, forgotten
 * password and user info, switching which one is visible in response to the events each sub-panel
 * raises. A LoginNotify message that finds a token or online flag shows the info panel and starts
 * a cloud download guarded by SyncEnabled. The download fetches a file list and checks it for a
 * root file. It then transfers map data with progress reporting and saves maps and their nodes in
 * two separate database transactions. At each outcome it updates the info panel's status text,
 * progress bar, retry button and button states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RensaTro.Data;
using RensaTro.Data.Sync;
using RensaTro.View.Other;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;

namespace RensaTro.View.UserModule
{
    /// <summary>
    ///     HomeUserPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeUserPanel : UserControl
    {
        public delegate void ControlStateChanged(bool enabled);


        public delegate void DataSyncComplete();

        /// <summary>
        /// Stays false from the start of a download until a retry or a signed-out LoginNotify
        /// resets it. A finished, failed or empty download does not reset it, so repeated sign-in
        /// notifications do not start a second sync.
        /// </summary>
        private bool SyncEnabled = true; //防止同步多次启动

        public HomeUserPanel()
        {
            InitializeComponent();

            string version = GetEdition();
            versionBlock.Text = $"版本 {version}";

            // Starts on the login panel; GetUserInformation switches to the info panel once a
            // LoginNotify message finds a session.
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;

            ObserveEvents();
        }

        private string GetEdition()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        ///     监听来自子面板的事件
        /// </summary>
        private void ObserveEvents()
        {
            loginPanel.OnLoginCompleteEvent += LoginPanel_OnLoginCompleteEvent;
            loginPanel.OnForgetPwdEvent += LoginPanel_OnForgetPwdEvent;
            loginPanel.OnRegisterEvent += LoginPanel_OnRegisterEvent;

            registerPanel.OnLoginEvent += RegisterPanel_OnLoginEvent;
            registerPanel.OnSetPwdEvent += RegisterPanel_OnSetPwdEvent;

            setPwdPanel.OnSetPwdComplete += SetPwdPanel_OnSetPwdComplete;
            setPwdPanel.OnLoginEvent += ShowLogPanel;

            modifyPwdPanel.OnModifyPwdEvent += ModifyPwdPanel_OnModifyPwdEvent;
            modifyPwdPanel.OnLoginEvent += ShowLogPanel;

            forgetPwdPanel.OnSetPwdEvent += ForgetPwdPanel_OnSetPwdEvent;
            forgetPwdPanel.OnLoginEvent += ShowLogPanel;

            userInfoPanel.OnModifyPwdEvent += UserInfoPanel_OnModifyPwdEvent;

            userInfoPanel.OnRetryDownloadEvent += UserInfoPanel_OnRetryDownloadEvent;

            // Every LoginNotify publish, including the false one sent by HomeUserInfoPanel's
            // sign-out buttons, lands in GetUserInformation.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }

        /// <summary>
        ///     获取用户信息
        /// </summary>
        /// <param name="state"></param>
        private void GetUserInformation(bool state)
        {
            // Decides from the shared User singleton rather than from the state argument: a
            // non-empty token or an online flag counts as signed in.
            if (!string.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline)
            {
                loginPanel.Visibility = Visibility.Hidden;
                registerPanel.Visibility = Visibility.Hidden;
                setPwdPanel.Visibility = Visibility.Hidden;
                modifyPwdPanel.Visibility = Visibility.Hidden;
                userInfoPanel.Visibility = Visibility.Visible;
                forgetPwdPanel.Visibility = Visibility.Hidden;

                userInfoPanel.UpdateUserInfo();
                // Returns immediately when SyncEnabled is false, so a second sign-in notification
                // during or after a sync does not download again.
                DownloadDataFromCloud();
            }
            else
            {
                // Signing out re-arms the download so the next sign-in syncs again.
                SyncEnabled = true;
            }
        }


        /// <summary>
        ///     显示登录面板
        /// </summary>
        private void ShowLogPanel()
        {
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }


        private void UserInfoPanel_OnModifyPwdEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Visible;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void ForgetPwdPanel_OnSetPwdEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            // The forgotten-password path passes 1 and the registration path passes 0; otherwise
            // both switches are the same.
            setPwdPanel.UpdateUserInfo(1);
            setPwdPanel.Visibility = Visibility.Visible;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void ModifyPwdPanel_OnModifyPwdEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Hidden;

            userInfoPanel.UpdateUserInfo();
        }

        private void RegisterPanel_OnSetPwdEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.UpdateUserInfo(0);
            setPwdPanel.Visibility = Visibility.Visible;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void RegisterPanel_OnLoginEvent()
        {
            loginPanel.Visibility = Visibility.Visible;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        ///     跳转到注册页
        /// </summary>
        private void LoginPanel_OnRegisterEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Visible;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        ///     跳转到忘记密码页
        /// </summary>
        private void LoginPanel_OnForgetPwdEvent(string emailText)
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Hidden;
            forgetPwdPanel.Visibility = Visibility.Visible;

            // A null or empty address becomes an empty string, so the forgotten-password box is
            // cleared rather than keeping text from an earlier visit.
            string email = "";
            if (!string.IsNullOrEmpty(emailText))
            {
                email = emailText;
            }

            forgetPwdPanel.emailBox.Text = email;
        }

        /// <summary>
        ///     到用户信息页
        /// </summary>
        private void LoginPanel_OnLoginCompleteEvent()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Hidden;

            // Refreshes the email and status visibility but, unlike GetUserInformation, does not
            // start a cloud download.
            userInfoPanel.UpdateUserInfo();
        }

        private void SetPwdPanel_OnSetPwdComplete()
        {
            loginPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            userInfoPanel.Visibility = Visibility.Visible;
            forgetPwdPanel.Visibility = Visibility.Hidden;

            userInfoPanel.UpdateUserInfo();
        }


        public event ControlStateChanged ControlStateChangedEvent; //控件可用状态改变

        /// <summary>
        /// Locks the sign-out, switch-account and change-password buttons while a sync runs, and
        /// raises ControlStateChangedEvent with the same flag.
        /// </summary>
        private void UpdateControlState(bool enabled)
        {
            userInfoPanel.logoutBtn.IsEnabled = enabled;
            userInfoPanel.switchAccountBtn.IsEnabled = enabled;
            userInfoPanel.modifyPassBtn.IsEnabled = enabled;
            ControlStateChangedEvent?.Invoke(enabled);
        }

        /// <summary>
        ///     登录成功后 从云端获取数据
        /// </summary>
        private void DownloadDataFromCloud()
        {
            if (!SyncEnabled)
                return;
            // Cleared before any request is made. Nothing in this method sets it back to true;
            // that is left to a retry or to sign-out.
            SyncEnabled = false;

            UpdateControlState(false);

            userInfoPanel.retryBtn.Visibility = Visibility.Hidden;
            userInfoPanel.UpdateDescription("正在请求云端数据，请稍候...", Utils.ColorFromRgbStr("#77C179"));
            userInfoPanel.UpdateProgress(0, false);


            // The file list and request result arrive through out parameters, so the call finishes
            // before the checks below read them.
            FileSyncManager.GetInstance().RequestCloudFileList(out var rootFileWhoseIDIsLocal, out var cloudFiles, out var dataRequestResult);
            // Success needs the state string 200 and a non-empty list. The && short-circuits, so
            // Count is read only after a 200 state, and a null or empty state fails at once.
            bool success = !string.IsNullOrEmpty(dataRequestResult.State) && dataRequestResult.State.Equals("200");
            success = success && cloudFiles.Count > 0;

            if (success) //云端数据中没有根文件，则可判定云端分片结构错误
            {
                // Counts maps whose identifier equals MapModel.DefaultRootFileID. A list of five
                // maps with none matching is treated as a broken split structure and falls into
                // the no-cloud-data branch.
                int mapCountToRoot = cloudFiles.FindAll(map => !string.IsNullOrEmpty(map.identifier) && map.identifier.Equals(MapModel.DefaultRootFileID)).Count;
                if (mapCountToRoot == 0) success = false;
            }

            if (success)
            {
                userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", Utils.ColorFromRgbStr("#77C179"));
                userInfoPanel.UpdateProgress(0, true);
                // Takes the file list, a completion callback, a progress callback and a true flag.
                // Both callbacks wrap control updates in Dispatcher.Invoke, so they work whichever
                // thread calls them.
                CloudDataTransMg.GetInstance().RequestCloudMapData(cloudFiles, (bool success2, DataRequestResult dataRequestResult1) =>
                    {
                        //账户文件已经转换成功，则更新账户成功状态位，以避免重复操作。
                        if (success2)
                        {
                            // The account is marked as converted as soon as the cloud data
                            // arrives, before either database save below runs.
                            DataAccount.UpdateAccount();

                            Application.Current.Dispatcher.Invoke(() => { MMMessageBox.Show("数据同步成功！"); });

                            // Flattens the nodes of every downloaded map into one list for the
                            // second transaction; maps holding 3 and 4 nodes give 7.
                            List<NodeModel> nodeModels = new List<NodeModel>();
                            foreach (MapModel map in cloudFiles)
                            {
                                List<NodeModel> tempNodes = map.GetNodeModels().ToList();
                                nodeModels.AddRange(tempNodes);
                            }

                            MapRepository mapRepository = new MapRepository(DatabaseType.SqlCe);
                            NodeRepository nodeRepository = new NodeRepository(DatabaseType.SqlCe);

                            // Maps are saved first, and nodes only in the success callback of that
                            // save, so nodes are never written when the map transaction fails.
                            // Each failure rolls back only its own repository.
                            DataInstanceManager.DataTransactionChangeAction(() =>
                                {
                                    mapRepository.SaveToDatabase(cloudFiles);
                                },
                                (bool success3) =>
                                {
                                    if (!success3)
                                    {
                                        // Shows the retry button and re-enables controls;
                                        // SyncEnabled stays false until the retry handler sets it
                                        // back.
                                        mapRepository.RollBack();
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            userInfoPanel.UpdateDescription("下载失败，请重试！", Utils.ColorFromRgbStr("#FE6756"));
                                            userInfoPanel.UpdateProgress(0, false);
                                            userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                                            UpdateControlState(true);
                                        });
                                    }
                                    else
                                    {
                                        DataInstanceManager.DataTransactionChangeAction(() =>
                                            {
                                                nodeRepository.SaveToDatabase(nodeModels);
                                            },
                                            (bool success4) =>
                                            {
                                                if (!success4)
                                                {
                                                    // By this point the maps from the first transaction
                                                    // are already saved; only the node repository is
                                                    // rolled back.
                                                    nodeRepository.RollBack();
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        userInfoPanel.UpdateDescription("下载失败，请重试！", Utils.ColorFromRgbStr("#FE6756"));
                                                        userInfoPanel.UpdateProgress(0, false);
                                                        userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                                                        UpdateControlState(true);
                                                    });
                                                }
                                                else
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        userInfoPanel.UpdateDescription("数据同步完成！", Utils.ColorFromRgbStr("#77C179"));
                                                        // A full bar, the success text and the hidden retry
                                                        // button mark the end of the sync.
                                                        userInfoPanel.UpdateProgress(100, true);
                                                        userInfoPanel.retryBtn.Visibility = Visibility.Hidden;
                                                        UpdateControlState(true);
                                                    });

                                                    // Raised only when the transfer and both saves
                                                    // succeed. It runs on the thread running this
                                                    // callback, after the UI update above has returned.
                                                    DataSyncCompleteEvent?.Invoke();
                                                }
                                            }, false);
                                    }
                                }, false);
                        }
                        else
                        {
                            // On a failed transfer the retry button is shown, and neither the maps
                            // nor the account are saved or updated.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                userInfoPanel.UpdateDescription("下载失败，请重试！", Utils.ColorFromRgbStr("#FE6756"));
                                userInfoPanel.UpdateProgress(0, false);
                                userInfoPanel.retryBtn.Visibility = Visibility.Visible;
                                UpdateControlState(true);
                            });
                        }
                    },
                    (double progress) =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // A value of 100 or more means the transfer part is done, so the text
                            // switches to the data-processing message; 42.5 keeps the syncing text
                            // and 100 switches it.
                            if (progress >= 100)
                                userInfoPanel.UpdateDescription("数据处理中，请稍候...", Utils.ColorFromRgbStr("#77C179"));
                            else
                                userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", Utils.ColorFromRgbStr("#77C179"));

                            userInfoPanel.UpdateProgress(progress, true);
                        });
                    },
                    true);
            }
            else
            {
                // Covers a non-200 state, an empty list and a list with no root file. Controls are
                // re-enabled, but the retry button stays hidden as set at the start.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    userInfoPanel.UpdateDescription("没有云端数据可同步", Utils.ColorFromRgbStr("#FE6756"));
                    userInfoPanel.UpdateProgress(0, false);
                    UpdateControlState(true);
                });
            }
        }


        public event DataSyncComplete DataSyncCompleteEvent; //数据同步完成


        /// <summary>
        ///     重新开始数据下载
        /// </summary>
        private void UserInfoPanel_OnRetryDownloadEvent()
        {
            // Re-arms the guard before calling, since every earlier attempt left SyncEnabled
            // false.
            SyncEnabled = true;
            DownloadDataFromCloud();
        }

        private void PalyBtn_Click(object sender, RoutedEventArgs e)
        {
            VideoPlayerWindow p = new VideoPlayerWindow();
            // ShowDialog blocks this handler until the video window closes.
            p.ShowDialog();
        }
    }
}
