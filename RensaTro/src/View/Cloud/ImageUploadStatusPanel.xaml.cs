/*
 * Shows a self-hiding image upload status strip fed by three aggregator events: progress,
 * completion and error. Progress and completion carry a count dictionary that UpdateUploadingState
 * reads for the label text. The error event's bool is ignored. Each handler moves onto the
 * application dispatcher; the uploading state stays visible and every other state hides the panel
 * after three seconds.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// ImageUploadStatusPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ImageUploadStatusPanel : UserControl
    {
        public ImageUploadStatusPanel()
        {
            InitializeComponent();
            SubscribeEvent();
        }
        /// <summary>
        /// Subscribed once per instance from the constructor, to the progress, success and error
        /// events.
        /// </summary>
        private void SubscribeEvent()
        {
            //监听图片上传进度
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadingStatusEvent>().Subscribe(ImageUploadingEevent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadSuccessStatusEvent>().Subscribe(ImageUploadSuccessEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadErrorStatusEvent>().Subscribe(ImageUploadErrorEvent);
        }

        /// <summary>
        /// Handlers move onto the UI thread because these events may be raised from elsewhere.
        /// </summary>
        private void ImageUploadingEevent(Dictionary<string, int> uploadInfo)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(UploadState.Uploading, uploadInfo);
            });
        }
        private void ImageUploadSuccessEvent(Dictionary<string, int> uploadInfo)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(UploadState.UploadSuccess, uploadInfo);
            });
        }
        /// <summary>
        /// The bool payload is not used; any error event shows the failed state.
        /// </summary>
        private void ImageUploadErrorEvent(bool state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUploadingState(UploadState.UploadFailed);
            });
        }

        /// <summary>
        /// uploadInfo defaults to null, and the uploading and success states then show plain text
        /// without counts.
        /// </summary>
        public void UpdateUploadingState(UploadState uploadState, Dictionary<string, int> uploadInfo = null)
        {
            this.Visibility = Visibility.Visible;
            if (uploadState == UploadState.Uploading)
            {
                uploadingImage.Visibility = Visibility.Visible;
                uploadDoneImage.Visibility = Visibility.Hidden;
                uploadErrorImage.Visibility = Visibility.Hidden;
                statesLabel.Visibility = Visibility.Visible;
                if (uploadInfo != null)
                {
                    // TryGetValue leaves a count at 0 when its key is missing, so a dictionary
                    // holding only waiting = 4 shows remaining (4) and failed (0).
                    int restCount;
                    uploadInfo.TryGetValue("waiting", out restCount);
                    int uploadFailedCount;
                    uploadInfo.TryGetValue("failed", out uploadFailedCount);
                    statesLabel.Content = $"图片上传中...剩余({restCount})，失败({uploadFailedCount})";
                }
                else
                {
                    statesLabel.Content = $"图片上传中...";
                }
            }
            else if (uploadState == UploadState.UploadSuccess)
            {
                uploadingImage.Visibility = Visibility.Hidden;
                uploadDoneImage.Visibility = Visibility.Visible;
                uploadErrorImage.Visibility = Visibility.Hidden;
                statesLabel.Visibility = Visibility.Visible;

                if (uploadInfo != null)
                {
                    int uploadFailedCount;
                    // Completion reads only the failed key; for example, failed = 2 appends (2).
                    uploadInfo.TryGetValue("failed", out uploadFailedCount);
                    statesLabel.Content = $"图片上传完成！ 其中失败({uploadFailedCount})";
                }
                else
                {
                    statesLabel.Content = $"图片上传完成";
                }
                // The delayed hide fires after 3000 ms and is dispatched back to the UI thread,
                // because the continuation may run on a pool thread.
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Visibility = Visibility.Hidden;
                    });
                });
            }
            else if (uploadState == UploadState.UploadFailed)
            {
                uploadingImage.Visibility = Visibility.Hidden;
                uploadDoneImage.Visibility = Visibility.Hidden;
                uploadErrorImage.Visibility = Visibility.Visible;
                statesLabel.Visibility = Visibility.Visible;
                statesLabel.Content = "图片上传失败";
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
                // Any other UploadState hides the images and label at once, and hides the panel
                // after the same delay.
                uploadingImage.Visibility = Visibility.Hidden;
                uploadDoneImage.Visibility = Visibility.Hidden;
                uploadErrorImage.Visibility = Visibility.Hidden;
                statesLabel.Visibility = Visibility.Hidden;
                statesLabel.Content = "";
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
