/*
 * Header strip of the cloud file list. Its title label shows either the file count or free text.
 * The refresh button click publishes RefreshCloudFileList with true through the shared event
 * aggregator, so the header needs no reference to the code that reloads the list.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using MM.UI.Commons.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// 云端文件列表控件头部
    /// </summary>
    public partial class CloudFileListHeader : UserControl
    {
        public CloudFileListHeader()
        {
            this.InitializeComponent();
            // A transparent brush, unlike a null background, makes the empty parts of the header
            // hit-testable.
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        public void UpdateFileCount(int count)
        {
            // This overwrites any text set by UpdateTitle; for example, a count of 12 shows as
            // 云端文件 (12).
            this.titleLabel.Content = $"云端文件 ({count})";
        }

        public void UpdateTitle(string title)
        {
            this.titleLabel.Content = title;
        }
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Publish(true);
        }
    }
}
