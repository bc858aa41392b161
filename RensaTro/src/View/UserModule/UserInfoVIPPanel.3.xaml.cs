/*
 * The renew button looks up the VIP product's goods item through the server session and opens the
 * VIP window with it, tagged with the LogInfo function ID.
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
            var giftCardItem = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
            VipWindow.ShowVipWindow(giftCardItem, VIPFunctionIDs.LogInfo);         
        }
    }
}
