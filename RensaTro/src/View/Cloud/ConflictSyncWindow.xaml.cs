/*
 * Shows the cloud conflict dialog. When the window loads, a background task waits until
 * FileSyncManager reports that sync is enabled, then requests the conflict files. Back on the UI
 * thread, it either lists the files with upload or download wording, or shows a status message
 * with a single exit button. The view model holds the conflict list, the chosen handle type and a
 * HandleResult that decides what the confirm button does. Closing the window by any route sets
 * IsClose and calls SyncEnable on the manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using RensaTro.Data.Sync;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using MM.UI.Commons.Tip;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// ConflictSyncWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConflictSyncWindow : Window
    {
        /// <summary>
        /// Set once as the DataContext in the constructor, so XAML bindings read from this
        /// instance; assigning a new view model later does not rebind the window.
        /// </summary>
        public ConflictHandleViewModel ViewModel { get; set; }
        public ConflictSyncWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            ViewModel = new ConflictHandleViewModel();
            DataContext = ViewModel;
            // Loaded starts the conflict request and Closed releases the background wait, so both
            // are attached before the window is shown.
            this.Loaded += ConflictSyncWindow_Loaded;
            this.Closed += ConflictSyncWindow_Closed;
        }
        /// <summary>
        /// Runs for every close path (cancel, close button, confirm), so the flag is set and
        /// SyncEnable is called even when no conflict was handled.
        /// </summary>
        private void ConflictSyncWindow_Closed(object sender, System.EventArgs e)
        {
            IsClose = true;
            FileSyncManager.GetInstance().SyncEnable();
        }

        /// <summary>
        /// Read by the background task started in the Loaded handler; once true, the wait loop
        /// exits and no conflict request is sent.
        /// </summary>
        public bool IsClose { get; private set; }

        private void ConflictSyncWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The waiting indicator stays visible until the conflict response arrives.
            ViewModel.ShowWaitingCancel = Visibility.Visible;

            // The wait runs off the UI thread so the dialog stays responsive while sync is
            // unavailable.
            Task.Run(() =>
            {
                // Checks repeatedly with no delay and ends when sync becomes enabled or the window
                // closes, whichever comes first.
                while (!FileSyncManager.GetInstance().IsSyncEnabled() && !IsClose)
                {
                }
                // Closing the window during the wait skips the request entirely.
                if (!IsClose)
                {
                    RequestConflictFile();
                }
            });
        }

        private void RequestConflictFile()
        {
            // The callback's map values are the files to show; when the map is null or empty,
            // taskStatusCode explains why.
            FileSyncManager.GetInstance().RequestConfictFiles((conflictMaps, taskStatusCode) =>
            {
                // Invoke moves onto this window's UI thread, which the controls and the view model
                // collection need, because the request was issued from the background task.
                this.Dispatcher.Invoke(() =>
                {
                    // A non-empty map takes the list path; a null or empty map takes the message
                    // path below.
                    if (conflictMaps != null && conflictMaps.Count > 0)    // 返回冲突文件
                    {
                        var conflictFiles = conflictMaps.Values.ToList();
                        ViewModel.ShowWaitingCancel = Visibility.Collapsed;
                        if (conflictFiles != null && conflictFiles.Count > 0)
                        {
                            // Files are appended to the view model's collection, which then
                            // becomes the list source.
                            ViewModel.ConflictFileModels.AddRange(conflictFiles);
                            mListbox.ItemsSource = ViewModel.ConflictFileModels;
                            ViewModel.ShowConflictList = Visibility.Visible;
                            ViewModel.ShowChoiceGrid = Visibility.Visible;
                            cancleBtn.Visibility = Visibility.Visible;
                            cancleBtn.Content = "取消";
                            // Success makes the confirm button start a sync with this list; the
                            // message path sets Fail so that confirm only closes the window.
                            ViewModel.HandleResult = ConflictHandleResult.Success;
                            // For example, 3 conflicts with Upload chosen give the multi-file
                            // title and the upload-all button text, while exactly 1 gets the
                            // single-file upload title; None leaves the button text as it was.
                            if (conflictFiles.Count > 1)
                            {
                                TitleLabel.Text = $"检测到本地出现多个冲突文件";
                                ContentLabel.Visibility = Visibility.Visible;
                                switch (ViewModel.ConflictHandleType)
                                {
                                    case FileSyncConflictHandleType.None:
                                        break;
                                    case FileSyncConflictHandleType.Upload:
                                        ConfirmBtn.Content = "全部上传";
                                        ContentLabel.Text = $"是否全部上传";
                                        break;
                                    case FileSyncConflictHandleType.Download:
                                        ConfirmBtn.Content = "全部下载";
                                        ContentLabel.Text = $"是否全部下载";
                                        break;
                                }
                            }
                            else
                            {
                                switch (ViewModel.ConflictHandleType)
                                {
                                    case FileSyncConflictHandleType.None:
                                        break;
                                    case FileSyncConflictHandleType.Upload:
                                        TitleLabel.Text = $"即将上传如下冲突文件";
                                        ConfirmBtn.Content = "确认上传";
                                        break;
                                    case FileSyncConflictHandleType.Download:
                                        TitleLabel.Text = $"即将下载如下冲突文件";
                                        ConfirmBtn.Content = "确认下载";
                                        break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // With nothing to list, the choice grid shows only the exit button because
                        // the cancel button is hidden.
                        ViewModel.ShowChoiceGrid = Visibility.Visible;
                        cancleBtn.Visibility = Visibility.Hidden;
                        ConfirmBtn.Content = "退出";
                        this.ViewModel.HandleResult = ConflictHandleResult.Fail;
                        switch (taskStatusCode)
                        {
                            case TaskStatusCode.ConflictHandleFinish:
                                TitleLabel.Text = $"冲突处理完毕";
                                // Only the finished-handling status clears the manager's conflict
                                // flag; the forbidden, token and other codes leave it as it is.
                                FileSyncManager.GetInstance().IsConflictExist = false;
                                break;
                            case TaskStatusCode.SyncForbidden:
                                TitleLabel.Text = $"同步操作已被禁止，请稍后重试";
                                break;
                            case TaskStatusCode.SyncTokenError:
                                TitleLabel.Text = $"登录信息已过期，请重新登录";
                                break;
                            default:
                                // Codes without their own message are shown with the code value
                                // appended in parentheses.
                                TitleLabel.Text = $"同步发生异常，请稍后重试({taskStatusCode})";
                                break;
                        }
                    }
                });
            });
        }

        private void cancleBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FuncBtn1_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Raised from the SyncFiles callbacks in ConfirmBtn_Click so the window's owner can react
        /// to the sync outcome; with no subscriber, the notice still updates.
        /// </summary>
        public event FileSyncManager.SyncSucceedCallback SyncSucceed;
        public event FileSyncManager.SyncFailedCallback SyncFailed;
        public event FileSyncManager.SyncBeginCallback SyncBegin;
        /// <summary>
        /// Only a Success result starts a sync; with Fail, this just closes the window.
        /// </summary>
        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.HandleResult == ConflictHandleResult.Success)
            {
                var fileSyncInfo = new FileSyncInfo(true);
                fileSyncInfo.ConflictMaps = this.ViewModel.ConflictFileModels;
                fileSyncInfo.ConflictHandleType = ViewModel.ConflictHandleType;
                // The conflict flag is cleared before the sync starts, not when it succeeds.
                FileSyncManager.GetInstance().IsConflictExist = false;
                // Records a tracking event for the chosen direction; None records nothing.
                switch (fileSyncInfo.ConflictHandleType)
                {
                    case FileSyncConflictHandleType.None:
                        break;
                    case FileSyncConflictHandleType.Upload:
                        ELLEDEX.Tracker.Manager.TrackManager.Instance.RecordConflictUpload();
                        break;
                    case FileSyncConflictHandleType.Download:
                        ELLEDEX.Tracker.Manager.TrackManager.Instance.RecordConflictDownload();
                        break;
                }
                // Each callback first raises the matching public event and then updates the shared
                // notice: a loading notice on begin, closed as success or with the status-code
                // text on failure.
                FileSyncManager.GetInstance().SyncFiles(fileSyncInfo, beginCallback: () =>
                {
                    SyncBegin?.Invoke();
                    MindMessageNotice.ShowNotice($"正在同步中...", MessageNoticeType.Loading);
                }, syncSucceed: succeedResult =>
                {
                    SyncSucceed?.Invoke(succeedResult);
                    MindMessageNotice.CloseNotice($"同步成功", MessageNoticeType.Success);
                }, syncFailed: failedResult =>
                {
                    SyncFailed?.Invoke(failedResult);
                    MindMessageNotice.CloseNotice(TaskStatusCodeString.ToString(failedResult.TaskStatusCode), MessageNoticeType.Fail);
                });
            }
            // Close runs right after the sync request is issued, so the Closed handler's
            // SyncEnable follows the SyncFiles call.
            this.Close();
        }
    }
}
