/*
 * Shows a self-hiding sync status strip driven by three aggregator events: syncing, success and
 * failure. Each event handler forwards its integer state to UpdateUploadingState on the
 * application dispatcher. That method makes the panel visible, shows the one matching image, and
 * sets the label text and colour. Only the syncing state stays on screen; finish, failure and any
 * other state hide the whole panel three seconds later.
 */
using RensaTro.Data.Sync;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// DataSyncStatusPanel.xaml 的交互逻辑
    /// </summary>
    public partial class DataSyncStatusPanel : UserControl
    {
        public DataSyncStatusPanel()
        {
            InitializeComponent();
            SubscribeEvent();
        }
        /// <summary>
        /// Subscribed once per instance from the constructor, so every panel listens from creation.
        /// </summary>
        private void SubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncingFileStatusEvent>().Subscribe(DataSyncingFileEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncSuccessStatusEvent>().Subscribe(DataSyncSuccessEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>().Subscribe(DataSyncFailedEvent);
        }

        /// <summary>
        /// Aggregator events may be published off the UI thread, so each handler moves onto the
        /// application dispatcher before touching controls.
        /// </summary>
        private void DataSyncingFileEvent(int state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(DataSyncState.Syncing, state);
            });
        }
        private void DataSyncSuccessEvent(int state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(DataSyncState.SyncFinish, state);
            });
        }
        private void DataSyncFailedEvent(int state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(DataSyncState.SyncFailed, state);
            });
        }

        /// <summary>
        /// Public, so a caller on the UI thread can set a state directly; the integer appears only
        /// in the failure text, where for example 5 gives the suffix (5).
        /// </summary>
        public void UpdateUploadingState(DataSyncState dataSyncState, int state)
        {
            this.Visibility = Visibility.Visible;
            if (dataSyncState == DataSyncState.Syncing)
            {
                syncingImage.Visibility = Visibility.Visible;
                statesLabel.Visibility = Visibility.Visible;
                statesLabel.Content = "数据同步中...";
                // The label colour comes from an ARGB hex string, and each state sets its own
                // colour.
                var backgroundColor = ELLEDEX.Infrastructure.Utils.ColorFromArgbStr("#FF777777");
                statesLabel.Foreground = new SolidColorBrush(backgroundColor);
                syncSuccessImage.Visibility = Visibility.Hidden;
                syncFailedImage.Visibility = Visibility.Hidden;
            }
            else if (dataSyncState == DataSyncState.SyncFinish)
            {
                syncSuccessImage.Visibility = Visibility.Visible;
                statesLabel.Visibility = Visibility.Visible;
                statesLabel.Content = "数据同步完成";
                var backgroundColor = ELLEDEX.Infrastructure.Utils.ColorFromArgbStr("#FF77C179");
                statesLabel.Foreground = new SolidColorBrush(backgroundColor);
                syncingImage.Visibility = Visibility.Hidden;
                syncFailedImage.Visibility = Visibility.Hidden;
                // The hide is queued as a delayed continuation that may run off the UI thread, so
                // it is dispatched back before changing Visibility.
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Visibility = Visibility.Hidden;
                    });
                });
            }
            else if (dataSyncState == DataSyncState.SyncFailed)
            {
                syncFailedImage.Visibility = Visibility.Visible;
                statesLabel.Visibility = Visibility.Visible;
                statesLabel.Content = $"数据同步失败({state})";
                var backgroundColor = ELLEDEX.Infrastructure.Utils.ColorFromArgbStr("#FFFE6756");
                statesLabel.Foreground = new SolidColorBrush(backgroundColor);
                syncingImage.Visibility = Visibility.Hidden;
                syncSuccessImage.Visibility = Visibility.Hidden;
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Visibility = Visibility.Hidden;
                    });
                });
            }
            else
            {
                // Any other DataSyncState clears and hides the label and all images, and the panel
                // itself hides after the same delay.
                statesLabel.Content = "";
                syncingImage.Visibility = Visibility.Hidden;
                syncSuccessImage.Visibility = Visibility.Hidden;
                syncFailedImage.Visibility = Visibility.Hidden;
                statesLabel.Visibility = Visibility.Hidden;

                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Visibility = Visibility.Hidden;
                    });
                });
            }


        }
    }
}
