/*
 * Header for the cloud file list: a title label that shows either a file count or free text, and a
 * refresh button that asks for a reload by publishing an event instead of calling a loader.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// CloudFileListHeader.xaml 的交互逻辑
    /// </summary>
    public partial class CloudFileListHeader : UserControl
    {
        public CloudFileListHeader()
        {
            InitializeComponent();

            // A transparent brush, unlike no background at all, makes the whole control area
            // respond to mouse hits.
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// 更新云端文件数量
        /// </summary>
        /// <param name="count">文件数量</param>
        public void UpdateFileCount(int count)
        {
            // A count of 12 shows 云端文件 (12); this method and UpdateTitle overwrite each other's
            // text.
            this.titleLabel.Content = string.Format("云端文件 ({0})", count);
        }

        /// <summary>
        /// 更新头部标题
        /// </summary>
        /// <param name="title">标题</param>
        public void UpdateTitle(string title)
        {
            this.titleLabel.Content = title;
        }

        /// <summary>
        /// 刷新点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // Publishes RefreshCloudFileList with true through the shared event aggregator; the
            // reload itself is left to its subscribers.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Publish(true);
        }
    }
}
