/*
 * Panel that shows cloud storage use as a progress bar and a "used/rated" text, plus an upgrade
 * button for users without VIP. updateCloudSpaceInfo adds data and image usage, formats both
 * totals with getFileSize and works out the percentage, and falls back to fixed defaults by VIP
 * status when given no model. The upgrade button opens one of two purchase flows depending on the
 * current data platform.
 */
using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Service;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// CloudSpacePanel.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSpacePanel : UserControl
    {
        /// <summary>
        /// 构造
        /// </summary>
        public CloudSpacePanel()
        {
            InitializeComponent();
            // VIP status is read once at construction; the button is not updated here if the
            // status changes later.
            if (User.Instance.IsVIP)
            {
                upgradeBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                upgradeBtn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 更新空间信息
        /// </summary>
        /// <param name="cloudSpaceModel"></param>
        public void updateCloudSpaceInfo(CloudSpaceModel cloudSpaceModel)
        {
            if(cloudSpaceModel != null)
            {
                long usedDataSpace = cloudSpaceModel.usedDataSpace;
                long usedImgSpace = cloudSpaceModel.usedImgSpace;
                // Image and data usage together make up the used amount shown, e.g. 300 + 212 =
                // 512.
                long usedSpace = usedDataSpace + usedImgSpace;
                long ratedSpace = cloudSpaceModel.ratedSpace;

                string usedSpaceStr = getFileSize(usedSpace);
                string ratedSpaceStr = getFileSize(ratedSpace);

                // Done in long arithmetic before the conversion to double, e.g. 512 used of 1024
                // rated gives 50.
                double proportion = usedSpace * 100 / ratedSpace;
                // Rounds to two decimals and never lets the bar value drop below 0.01, even when
                // nothing is used.
                proportion = Math.Max(Math.Round(proportion,2),0.01);
                progressBar.Value = proportion;
                cloudSpaceTb.Text = usedSpaceStr + "/" + ratedSpaceStr;
            }
            else
            {
                progressBar.Value = 0;
                if (User.Instance.IsVIP)
                {
                    // Fixed defaults for a missing model, differing by VIP status.
                    cloudSpaceTb.Text = "0MB/1GB";
                }
                else
                {
                    cloudSpaceTb.Text = "0MB/100MB";
                }
            }
        }

        /// <summary>
        /// 格式换文件大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private string getFileSize(long size)
        {
            double baseVal = 1024.0;
            // The input is read as kilobytes: under 1024 shows as KB, and each further power of
            // 1024 moves up a unit, e.g. 1536 gives "1.50MB" and 2097152 gives "2.00GB".
            if (size < baseVal)
            {
                return size.ToString() + "KB";
            }
            else if (size < Math.Pow(baseVal, 2))
            {
                return (size / baseVal).ToString("f2") + "MB";
            }
            else if (size < Math.Pow(baseVal, 3))
            {
                return (size / Math.Pow(baseVal, 2)).ToString("f2") + "GB";
            }
            else if (size < Math.Pow(baseVal, 4))
            {
                return (size / Math.Pow(baseVal, 3)).ToString("f2") + "TB";
            }
            else
            {
                return (size / Math.Pow(baseVal, 4)).ToString("f2") + "PB";
            }
        }

        /// <summary>
        /// 升级会员, 按当前平台打开对应的购买窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpgradeBtn_Click(object sender, RoutedEventArgs e)
        {
            DataServicesPlatform platform = MainWindow.CurrentPlatform;
            // One platform gets the modal BuyVipWindow; all others look up the VIP product and
            // open VipWindow instead.
            if (platform == DataServicesPlatform.MicrosoftAccount)
            {
                BuyVipWindow buyVipWindow = new BuyVipWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                buyVipWindow.ShowDialog();
            }
            else
            {
                List<GoodsInfo> productInfo = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
                VipWindow.ShowVipWindow(productInfo, VIPFunctionIDs.LogInfo);
            }
        }
    }
}
