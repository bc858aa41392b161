/*
 * Upgrade button handler for the free-user info panel. On the Microsoft platform it opens a modal
 * purchase window, and on any other platform it opens the VIP window.
 */
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Infrastructure.Manager;
using GoogleAnalysis.Shared;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for UserInfoFreePanel.xaml
    /// </summary>
    public partial class UserInfoFreePanel : UserControl
    {
        public UserInfoFreePanel()
        {
            InitializeComponent();
        }

        private void BtnUpgradePro_Click(object sender, RoutedEventArgs e)
        {
            if(MainWindow.CurrentPlatform == DataServicesPlatform.Microsoft)
            {
                BuyVipWindow buyVipWindow = new BuyVipWindow();
                buyVipWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                buyVipWindow.ShowDialog();
            }
            else
            {
                // The goods info comes from the session lookup by the VIP product id. The function
                // id passed with it is VIPFunctionIDs.LogInfo.
                VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), VIPFunctionIDs.LogInfo);
            }
        }
    }
}
