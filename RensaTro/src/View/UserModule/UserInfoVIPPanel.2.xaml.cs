/*
 * Provides a panel whose renew button fetches the VIP product's goods info from the server and
 * opens the VIP window with it, blocking the UI thread during the request.
 */
using ELLEDEX.Business.Service.Session;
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
            VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), VIPFunctionIDs.LogInfo);
        }
    }
}
