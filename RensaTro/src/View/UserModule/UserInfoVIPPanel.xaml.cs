/*
 * A panel whose renew button opens the purchase UI: a centered modal BuyVipWindow on the Global
 * platform, otherwise VipWindow fed with the VIP product's goods info.
 */
using RensaTro;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserInfoVIPPanel.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoVIPPanel : UserControl
    {
        public UserInfoVIPPanel()
        {
            InitializeComponent();
        }
        private void BtnRenew_Click(object sender, RoutedEventArgs e)
        {
            if(MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.Global)
            {
                BuyVipWindow window = new BuyVipWindow();
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                return;
            }
            // Unlike the popup's upgrade handler, this fetches the goods info synchronously on the
            // UI thread.
            VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), VIPFunctionIDs.LogInfo);
        }
    }
}
