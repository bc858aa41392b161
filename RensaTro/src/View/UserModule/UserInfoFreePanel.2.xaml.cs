/*
 * A user-info panel for free accounts. Its one handler opens the upgrade window: it looks up the
 * goods info for the VIP product id through the session utility and passes that along with the
 * log-info function id.
 */
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserInfoFreePanel.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoFreePanel : UserControl
    {
        public UserInfoFreePanel()
        {
            InitializeComponent();
        }

        #region Event Hanlder

        private void BtnUpgradePro_Click(object sender, RoutedEventArgs e)
        {
            VipWindow.ShowVipWindow(
                    ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID),
                    VIPFunctionIDs.LogInfo);
        }
        #endregion
    }
}
