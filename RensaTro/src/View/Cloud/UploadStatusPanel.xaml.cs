/*
 * Shows upload progress as a small status panel driven by three events published on the shared
 * event aggregator. The constructor subscribes to the uploading, success and error events. Each
 * handler ignores its bool payload and moves to the UI dispatcher before calling
 * UpdateUploadingState. That method makes the panel visible and shows one image and message per
 * state. For success, error and any other state it also schedules the panel to collapse three
 * seconds later.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// Interaction logic for UploadStatusPanel.xaml
    /// </summary>
    public partial class UploadStatusPanel :UserControl
    {
        public UploadStatusPanel()
        {
            InitializeComponent();
            SubscribeEvent();
        }
        /// <summary>
        /// Subscribes once per panel instance; each instance gets its own subscriptions to the
        /// aggregator returned by EventAggregatorRepository.GetInstance().
        /// </summary>
        private void SubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadingFileStatusEvent>().Subscribe(UploadingFileEevent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadFileSuccessStatusEvent>().Subscribe(UploadFileSuccessEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadFileErrorStatusEvent>().Subscribe(UploadFileErrorEvent);
        }
        /// <summary>
        /// The bool payload is not read; receiving the event alone switches the panel to the
        /// uploading state.
        /// </summary>
        private void UploadingFileEevent(bool state)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateUploadingState(UploadState.Uploading);
            }));
        }
        private void UploadFileSuccessEvent(bool state)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateUploadingState(UploadState.Success);
            }));
        }
        private void UploadFileErrorEvent(bool state)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateUploadingState(UploadState.Error);
            }));
        }

        /// <summary>
        /// Must run on the UI thread because it sets control properties directly; the event
        /// handlers above ensure this.
        /// </summary>
        public void UpdateUploadingState(UploadState uploadState)
        {
            this.Visibility = Visibility.Visible;
            // Uploading shows the spinner image and message and schedules no hide, so the panel
            // stays until a later state arrives.
            if (uploadState == UploadState.Uploading)
            {
                this.uploadingImage.Visibility = Visibility.Visible;
                this.uploadDoneImage.Visibility = Visibility.Collapsed;
                this.uploadErrorImage.Visibility = Visibility.Collapsed;
                this.statesLabel.Visibility = Visibility.Visible;
                this.statesLabel.Content = "文件上传中...";
            }
            else if (uploadState == UploadState.Success)
            {
                this.uploadingImage.Visibility = Visibility.Collapsed;
                this.uploadDoneImage.Visibility = Visibility.Visible;
                this.uploadErrorImage.Visibility = Visibility.Collapsed;
                this.statesLabel.Visibility = Visibility.Visible;
                this.statesLabel.Content = "文件上传完成";

                // The delay runs off the UI thread, so the continuation goes back through the
                // dispatcher to collapse the panel; each scheduled hide runs whatever state was
                // set since.
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Collapsed;
                    }));
                });
            }
            else if (uploadState == UploadState.Error)
            {
                this.uploadingImage.Visibility = Visibility.Collapsed;
                this.uploadDoneImage.Visibility = Visibility.Collapsed;
                this.uploadErrorImage.Visibility = Visibility.Visible;
                this.statesLabel.Visibility = Visibility.Visible;
                this.statesLabel.Content = "文件上传失败";
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Collapsed;
                    }));
                });
            }
            else
            {
                this.uploadingImage.Visibility = Visibility.Collapsed;
                this.uploadDoneImage.Visibility = Visibility.Collapsed;
                this.uploadErrorImage.Visibility = Visibility.Collapsed;
                this.statesLabel.Visibility = Visibility.Collapsed;
                this.statesLabel.Content = "";
                Task.Delay(3000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Collapsed;
                    }));
                });
            }
        }
    }
}
