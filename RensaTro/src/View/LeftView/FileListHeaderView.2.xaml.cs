/*
 * Keeps a header's conflict marker in step with sync conflict notifications and turns a sync
 * button click into an AutosyncCommand request. The constructor subscribes to
 * SyncConflictExistStatusChanged on the shared event aggregator, and the handler shows or hides
 * conflictMark. The click handler then reads that visibility back as the current conflict state
 * and, when a conflict is shown, asks the user how to resolve it before raising the event.
 */
using MM.UI.Commons.Tip;
using ELLEDEX.Constant;
using System;
using System.Windows;
using System.Windows.Controls;
using RensaTro.View.UserModule;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Model.Events;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Repository;
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Business.Service.Session;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// FileListHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class FileListHeaderView : Border
    {
        public FileListHeaderView()
        {
            InitializeComponent();       
            
            // Subscribing in the constructor makes the marker follow notifications from the moment
            // the view is built, once per instance.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncConflictExistStatusChanged>().Subscribe(FileSyncConflictExistStatusChanged);
        }

        private void FileSyncConflictExistStatusChanged(bool conflictExist)
        {
            // The visibility change goes through the application dispatcher so it runs on the UI
            // thread; Invoke blocks the publisher until it is applied.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (conflictExist)
                {
                    conflictMark.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the marker's layout space, so the header
                    // does not shift when conflicts clear.
                    conflictMark.Visibility = Visibility.Hidden;
                }
            });
        }


        public delegate void DeleWork(FileSyncConflictHandleType conflictHandleType);
        /// <summary>
        /// Raised with None for a plain sync, or with Upload or Download once the user has chosen;
        /// nothing is raised if the dialog is cancelled or dismissed.
        /// </summary>
        public event DeleWork AutosyncCommand;

        private void syncBtn_Click(object sender, RoutedEventArgs e)
        {
            // The marker's visibility is the only conflict state this view keeps, so it decides
            // whether the user is asked first.
            if (conflictMark.Visibility == Visibility.Visible)
            {
                var res = MindMessageBox.ShowQuestion("同步文件存在版本冲突", "本地和云端文件都发生了修改，您想要？", "上传本地文件", "下载云端文件", "取消");
                switch (res)
                {
                    case MindMessageResult.Cancel:
                    case MindMessageResult.None:
                        return;
                    // Yes maps to the first button (upload local file) and No to the second
                    // (download cloud file).
                    case MindMessageResult.Yes:
                        AutosyncCommand?.Invoke(FileSyncConflictHandleType.Upload);
                        break;
                    case MindMessageResult.No:
                        AutosyncCommand?.Invoke(FileSyncConflictHandleType.Download);
                        break;
                    default:
                        return;
                }
            }
            else
            {
                // Tracking is recorded only on the conflict-free path; a resolved conflict raises
                // the event without it.
                GoogleTrackManager.Instance.RecordSync();
                Control btn = sender as Control;
                GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, btn?.Name);

                AutosyncCommand?.Invoke(FileSyncConflictHandleType.None);
            }

        }

        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
