/*
 * Shows the file list header's sync control. A conflict mark follows sync-conflict status
 * published through the event aggregator. Clicking sync either asks the user how to resolve a
 * conflict, or records analytics, then raises AutosyncCommand with the chosen handling type. The
 * mark's visibility is the only state linking these two paths.
 */
using System;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Tracker;
using MM.UI.Commons.Tip;
using ELLEDEX.Business.Service;
using ELLEDEX.Infrastructure.LocalStorage;
using NetPowAnalysisUnite;
using GoogleAnalysis.Shared;

namespace RensaTro.View.LeftView
{
    /// <summary>
    ///  文件列表头部区
    /// </summary>
    public partial class FileListHeaderView : Border
    {
        public FileListHeaderView()
        {
            InitializeComponent();
            // Subscribing after InitializeComponent ensures conflictMark already exists when the
            // handler first runs.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncConflictExistStatusChanged>().Subscribe(FileSyncConflictExistStatusChanged);
        }
        public delegate void DeleWork(FileSyncConflictHandleType conflictHandleType);
        /// <summary>
        /// Subscribers receive the conflict handling type; with no subscriber, the ?.Invoke calls
        /// below do nothing.
        /// </summary>
        public event DeleWork AutosyncCommand;
        private void FileSyncConflictExistStatusChanged(bool conflictExist)
        {
            // conflictMark is a WPF element and may only be changed on the UI thread, so the
            // update goes through the dispatcher; Invoke blocks the publisher until it finishes.
            Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            if (conflictExist)
                            {
                                this.conflictMark.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                 // Hidden keeps the mark's layout space, so the header does not
                                 // reflow when the conflict clears.
                                 this.conflictMark.Visibility = Visibility.Hidden;
                            }
                        }
                    );
        }
        private void syncBtn_Click(object sender, RoutedEventArgs e)
        {
            // The mark's visibility serves as the conflict flag; while it shows, the click
            // resolves the conflict instead of running a plain sync.
            if (this.conflictMark.Visibility == Visibility.Visible)
            {
                MindMessageResult result = MindMessageBox.ShowQuestion("同步文件存在版本冲突", "本地和云端文件都发生了修改，您想要？", "上传本地文件", "下载云端文件", "取消");
                switch (result)
                {
                    // OK and Cancel both leave without raising the event.
                    case MindMessageResult.OK:
                    case MindMessageResult.Cancel: return;
                    case MindMessageResult.No:
                        AutosyncCommand?.Invoke(FileSyncConflictHandleType.Local); return;
                    case MindMessageResult.Yes:
                        AutosyncCommand?.Invoke(FileSyncConflictHandleType.Cloud); return;
                    // Any other result ends the method with no action.
                    default:break;
                }
            }
            else
            {
                AnalysisServices.SendDataBuriedPoint("同步云端");
                NetPowAnalysisManager.ReportPageLoad("同步云端");
                TrackManager.Instance.RecordSync();
                Control control = sender as Control;
                TrackManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
                // No here means an ordinary sync with no conflict to handle.
                AutosyncCommand?.Invoke(FileSyncConflictHandleType.No);
            } 
        }

        private void uploadBtn_Click(object sender, RoutedEventArgs e) { }

        private void MoreBtn_Click(object sender, RoutedEventArgs e) { }
    }
}
