/*
 * Hosts six account sub-panels (login, register, set password, modify password, user info, forgot
 * password) and shows one at a time by switching visibility in reaction to each sub-panel's
 * events. A LoginNotify from the event aggregator reaches GetUserInformation, which shows the user
 * info panel and starts DownloadDataFromCloud when a token exists or the user is online. The
 * download fetches the cloud file list, checks it holds the root folder, and then has
 * CloudDataTransMg fetch the map data, with progress and completion callbacks. On success, maps
 * and then nodes are saved in two chained transactions. The SyncEnabled flag makes repeat download
 * requests return early, and the account buttons stay disabled from the start of a download until
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Model.Map;
using RensaTro.Data.Sync;
using RensaTro.Data;
using MM.UI.Commons;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Mind;
using RensaTro.View.Other;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeUserPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeUserPanel : UserControl
    {
        /// <summary>
        /// Raised only after both the map and node saves succeed. It is invoked directly in the
        /// node-save callback, not through the dispatcher, so handlers should not assume they run
        /// on the UI thread.
        /// </summary>
        public delegate void DataSyncComplete();//数据同步完成
        public event DataSyncComplete DataSyncCompleteEvent;

        /// <summary>
        /// Raised by UpdateControlState with the same flag that enables or disables the logout,
        /// switch-account and modify-password buttons: false when a download starts, true when it
        /// ends in any way.
        /// </summary>
        public delegate void ControlStateChanged(bool enabled);
        public event ControlStateChanged ControlStateChangedEvent;

        // 是否开启同步，若在同步过程中再型的同步请求被忽略
        private bool SyncEnabled = true;

        /// <summary>
        /// Starts on the login panel with the other five hidden, and shows the assembly version in
        /// the version text block.
        /// </summary>
        public HomeUserPanel()
        {
            InitializeComponent();

            string version = this.GetEdition();
            this.versionBlock.Text = string.Format("版本 {0}", version);

            this.loginPanel.Visibility = Visibility.Visible;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;

            // Without this wiring the sub-panels' buttons would not switch panels, and login
            // notifications would never trigger a cloud sync.
            this.ObserveEvents();
        }

        private string GetEdition()
        {
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Version _version = _assembly.GetName().Version;

            return _version.ToString(3);
        }

        /// <summary>
        /// Subscribes a handler to each sub-panel event. The back-to-login events of the
        /// set-password, modify-password and forgot-password panels all share ShowLogPanel. It also
        /// subscribes to the global LoginNotify event, which is what drives the cloud download.
        /// </summary>
        private void ObserveEvents()
        {
            //登录
            this.loginPanel.OnLoginCompleteEvent += new HomeLoginPanel.LoginCompleteEvent(LoginPanel_OnLoginCompleteEvent);
            this.loginPanel.OnForgetPwdEvent += new HomeLoginPanel.ForgetPwdEvent(LoginPanel_OnForgetPwdEvent);
            this.loginPanel.OnRegisterEvent += new HomeLoginPanel.RegisterEvent(LoginPanel_OnRegisterEvent);


            //注册
            this.registerPanel.OnLoginEvent += new HomeRegisterPanel.LoginEvent(RegisterPanel_OnLoginEvent);
            this.registerPanel.OnSetPwdEvent += new HomeRegisterPanel.SetPwdEvent(RegisterPanel_OnSetPwdEvent);


            //设置密码/修改密码
            this.setPwdPanel.OnSetPwdComplete += new HomeSetPwdPanel.SetPwdComplete(SetPwdPanel_OnSetPwdComplete);
            this.setPwdPanel.OnLoginEvent += new HomeSetPwdPanel.LoginEvent(ShowLogPanel);

            //修改密码/修改密码
            this.modifyPwdPanel.OnModifyPwdEvent += new HomeModifyPwdPanel.ModifyPwdEvent(ModifyPwdPanel_OnModifyPwdEvent);
            this.modifyPwdPanel.OnLoginEvent += new HomeModifyPwdPanel.LoginEvent(ShowLogPanel);


            //忘记密码
            this.forgetPwdPanel.OnSetPwdEvent += new HomeForgetPwdPanel.SetPwdEvent(ForgetPwdPanel_OnSetPwdEvent);
            this.forgetPwdPanel.OnLoginEvent += new HomeForgetPwdPanel.LoginEvent(ShowLogPanel);


            //个人信息
            this.userInfoPanel.OnModifyPwdEvent += new HomeUserInfoPanel.ModifyPwdEvent(UserInfoPanel_OnModifyPwdEvent);
            this.userInfoPanel.OnRetryDownloadEvent += new HomeUserInfoPanel.RetryDownloadEvent(UserInfoPanel_OnRetryDownloadEvent);

            // 事件监听
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.LoginNotify>().Subscribe(GetUserInformation);
        }

        /// <summary>
        /// The bool argument is not used. The choice rests only on a non-empty User.Instance.token
        /// or User.Instance.isOnline.
        /// </summary>
        private void GetUserInformation(bool state)
        {
            if (!string.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline)
            {
                this.loginPanel.Visibility = Visibility.Hidden;
                this.registerPanel.Visibility = Visibility.Hidden;
                this.setPwdPanel.Visibility = Visibility.Hidden;
                this.modifyPwdPanel.Visibility = Visibility.Hidden;
                this.userInfoPanel.Visibility = Visibility.Visible;
                this.forgetPwdPanel.Visibility = Visibility.Hidden;
                this.userInfoPanel.UpdateUserInfo();

                // Returns at once if SyncEnabled is false, so a second notification during a sync
                // does nothing.
                this.DownloadDataFromCloud();
            }
            else
            {
                // With no session, SyncEnabled is reset here so that the next successful login can
                // sync again.
                this.SyncEnabled = true;
            }
        }

        /// <summary>
        /// Has the same effect as RegisterPanel_OnLoginEvent: it returns to the login panel with
        /// every other panel hidden.
        /// </summary>
        private void ShowLogPanel()
        {
            this.loginPanel.Visibility = Visibility.Visible;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Switches from the user info panel to the modify-password panel.
        /// </summary>
        private void UserInfoPanel_OnModifyPwdEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Visible;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void ForgetPwdPanel_OnSetPwdEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;

            // The set-password panel receives a different argument depending on where it was
            // opened from: 1 here from the forgot-password flow, and 0 from
            // RegisterPanel_OnSetPwdEvent.
            this.setPwdPanel.UpdateUserInfo(1);
            this.setPwdPanel.Visibility = Visibility.Visible;

            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs after a password change and returns to the user info panel.
        /// </summary>
        private void ModifyPwdPanel_OnModifyPwdEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Visible;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;

            // Refreshes the user info so the panel matches the account after the change.
            this.userInfoPanel.UpdateUserInfo();
        }

        /// <summary>
        /// Registration continues to the set-password panel instead of logging in directly.
        /// </summary>
        private void RegisterPanel_OnSetPwdEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;

            this.setPwdPanel.UpdateUserInfo(0);
            this.setPwdPanel.Visibility = Visibility.Visible;

            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void RegisterPanel_OnLoginEvent()
        {
            this.loginPanel.Visibility = Visibility.Visible;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        private void LoginPanel_OnRegisterEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Visible;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the forgot-password panel and carries over any email typed on the login panel.
        /// </summary>
        private void LoginPanel_OnForgetPwdEvent(string emailText)
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Hidden;
            this.forgetPwdPanel.Visibility = Visibility.Visible;

            // A null or empty emailText clears the box, so no email from an earlier visit is left
            // behind.
            string text = "";
            if (!string.IsNullOrEmpty(emailText))
            {
                text = emailText;
            }
            this.forgetPwdPanel.emailBox.Text = text;

        }

        /// <summary>
        /// Only switches panels and refreshes user info. The cloud download is started by
        /// GetUserInformation when a LoginNotify arrives, not here.
        /// </summary>
        private void LoginPanel_OnLoginCompleteEvent()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Visible;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;

            this.userInfoPanel.UpdateUserInfo();
        }

        /// <summary>
        /// After a password is set, from either flow, the user lands on the user info panel.
        /// </summary>
        private void SetPwdPanel_OnSetPwdComplete()
        {
            this.loginPanel.Visibility = Visibility.Hidden;
            this.registerPanel.Visibility = Visibility.Hidden;
            this.setPwdPanel.Visibility = Visibility.Hidden;
            this.modifyPwdPanel.Visibility = Visibility.Hidden;
            this.userInfoPanel.Visibility = Visibility.Visible;
            this.forgetPwdPanel.Visibility = Visibility.Hidden;

            this.userInfoPanel.UpdateUserInfo();
        }

        /// <summary>
        /// Disables the account-changing buttons while a download runs, so the account cannot
        /// change mid-sync, then forwards the same state to ControlStateChangedEvent listeners.
        /// </summary>
        private void UpdateControlState(bool enabled)
        {
            this.userInfoPanel.logoutBtn.IsEnabled = enabled;
            this.userInfoPanel.switchAccountBtn.IsEnabled = enabled;
            this.userInfoPanel.modifyPassBtn.IsEnabled = enabled;

            ControlStateChangedEvent?.Invoke(enabled);
        }

        // 前往云端更新数据
        private void DownloadDataFromCloud()
        {
            // The gate that drops repeat requests. Once a download has started, SyncEnabled stays
            // false until a retry or a login notification without a session sets it back to true.
            if (!SyncEnabled) //同步被忽略
            {
                return;
            }

            // The flag is cleared before any other work so that a call arriving during the request
            // below returns at the gate.
            this.SyncEnabled = false; // 开启同步
            this.UpdateControlState(false);

            // Resets the retry button, status text and progress bar left over from an earlier
            // attempt before the new request.
            this.userInfoPanel.retryBtn.Visibility = Visibility.Hidden;
            this.userInfoPanel.UpdateDescription("正在请求云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
            this.userInfoPanel.UpdateProgress(0, false);

            MapModel cloudRootModel = null;
            List<MapModel> cloudMaps = null;
            DataRequestResult result = null;
            // All three results come back through out parameters. The code reads result.State and
            // cloudMaps.Count straight after this call.
            FileSyncManager.GetInstance().RequestCloudFileList(out cloudRootModel, out cloudMaps, out result);

            // A request counts as successful only if State is exactly "200" and at least one map
            // came back. For example, State "200" with an empty map list gives the "no cloud data"
            // message.
            bool request_success = result.State != null && result.State.Equals("200") && cloudMaps.Count > 0;
            // A non-empty list is also rejected if no map's identifier equals
            // MapModel.DefaultRootFileID, so data without a root folder is never synced.
            if (request_success)
            {
                // 检测 Root 文件夹
                if (cloudMaps.FindAll(p => !string.IsNullOrEmpty(p.identifier) && p.identifier.Equals(MapModel.DefaultRootFileID)).Count == 0)
                {
                    request_success = false;
                }
            }

            if (request_success)
            {
                this.userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                this.userInfoPanel.UpdateProgress(0, true);

                // Passes the map list, a completion callback, a progress callback and the flag
                // true. Every UI change inside these callbacks goes through Application.Current's
                // dispatcher.
                CloudDataTransMg.GetInstance().RequestCloudMapData(cloudMaps,
                     (bool success, DataRequestResult dataRequestResult1) =>
                     {
                         if (success)
                         {
                             // The account data is updated and the success message shown before
                             // the local saves run, so the message can appear even if a save below
                             // later fails.
                             ELLEDEX.Constant.DataAccount.UpdateAccount();
                             Application.Current?.Dispatcher.Invoke(() =>
                             {
                                 MMMessageBox.Show(LanguageHelper.GetValue("DataSyncSucceeded"), 1500);
                             });

                             // Collects the nodes of every cloud map into one list, so all of them
                             // are written in a single transaction after the maps.
                             List<NodeModel> nodeModels = new List<NodeModel>();

                             foreach (var item in cloudMaps)
                             {
                                 var nodes = item.GetNodeModels().ToList();
                                 nodeModels.AddRange(nodes);
                             }

                             MapRepository mapRepository = new MapRepository(DatabaseType.RESOURCE);
                             NodeRepository nodeRepository = new NodeRepository(DatabaseType.RESOURCE);
                             // Maps are saved first. The node save is started only from this
                             // callback and only when mapsSaved is true, so nodes are never
                             // written without their maps.
                             DataInstanceManager.DataTransactionChangeAction(() =>
                             {
                                 mapRepository.SaveToDatabase(cloudMaps);
                             },
                             (bool mapsSaved) =>
                             {
                                 if (!mapsSaved)
                                 {
                                     // On a failed map save, the map repository is rolled back,
                                     // the failure message and retry button are shown, and the
                                     // controls are enabled again.
                                     mapRepository.RollBack();
                                     Application.Current?.Dispatcher.Invoke(() =>
                                     {
                                         this.userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                                         this.userInfoPanel.UpdateProgress(0, false);

                                         this.userInfoPanel.retryBtn.Visibility = Visibility.Visible;

                                         this.UpdateControlState(true);
                                     });
                                     return;
                                 }
                                 DataInstanceManager.DataTransactionChangeAction(() =>
                                 {
                                     nodeRepository.SaveToDatabase(nodeModels);
                                 },
                                 (bool nodesSaved) =>
                                 {
                                     if (!nodesSaved)
                                     {
                                         // Only the node repository is rolled back here, because
                                         // the maps were saved by the earlier transaction.
                                         nodeRepository.RollBack();
                                         Application.Current?.Dispatcher.Invoke(() =>
                                         {
                                             this.userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                                             this.userInfoPanel.UpdateProgress(0, false);

                                             this.userInfoPanel.retryBtn.Visibility = Visibility.Visible;

                                             this.UpdateControlState(true);
                                         });
                                         return;
                                     }
                                     Application.Current?.Dispatcher.Invoke(() =>
                                     {
                                         // Success path: progress is set to 100, the retry button
                                         // is hidden and the controls are enabled again.
                                         // SyncEnabled stays false, so later LoginNotify events do
                                         // not download again.
                                         this.userInfoPanel.UpdateDescription("数据同步完成！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                                         this.userInfoPanel.UpdateProgress(100, true);

                                         this.userInfoPanel.retryBtn.Visibility = Visibility.Hidden;

                                         this.UpdateControlState(true);
                                     });

                                     this.DataSyncCompleteEvent?.Invoke();
                                 }, false);
                             }, false);
                         }
                         else
                         {
                             Application.Current?.Dispatcher.Invoke(() =>
                             {
                                 this.userInfoPanel.UpdateDescription("下载失败，请重试！", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                                 this.userInfoPanel.UpdateProgress(0, false);

                                 this.userInfoPanel.retryBtn.Visibility = Visibility.Visible;

                                 this.UpdateControlState(true);
                             });
                         }
                     },
                     (double progress) =>
                     {
                         Application.Current?.Dispatcher.Invoke(() =>
                         {
                             // A value of 100 or more means the transfer has finished but
                             // processing is still going on, so the status text changes while the
                             // bar stays full.
                             if (progress >= 100)
                             {
                                 this.userInfoPanel.UpdateDescription("数据处理中，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                             }
                             else
                             {
                                 this.userInfoPanel.UpdateDescription("正在同步云端数据，请稍候...", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#77C179"));
                             }
                             this.userInfoPanel.UpdateProgress(progress, true);
                         });
                     }, true);
            }
            else
            {
                // When there are no usable cloud maps, the controls are enabled again but the
                // retry button stays hidden, since hiding it was the first step of this attempt.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    this.userInfoPanel.UpdateDescription("没有云端数据可同步", ELLEDEX.Infrastructure.Utils.ColorFromRgbStr("#FE6756"));
                    this.userInfoPanel.UpdateProgress(0, false);

                    this.UpdateControlState(true);
                });
            }
        }

        /// <summary>
        /// SyncEnabled must be set back to true first. Otherwise the gate in DownloadDataFromCloud
        /// would return at once, because every earlier attempt leaves the flag false.
        /// </summary>
        private void UserInfoPanel_OnRetryDownloadEvent()
        {
            this.SyncEnabled = true;
            this.DownloadDataFromCloud();
        }

        /// <summary>
        /// Opens the video player as a modal window. ShowDialog blocks this handler until the
        /// window is closed.
        /// </summary>
        private void PalyBtn_Click(object sender, RoutedEventArgs e)
        {
            VideoPlayerWindow videoPlayerWindow = new VideoPlayerWindow();
            videoPlayerWindow.ShowDialog();
        }
    }
}
