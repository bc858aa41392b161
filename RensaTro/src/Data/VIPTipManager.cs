/*
 * Opens a membership window for the function named by functionID: a centred modal BuyVipWindow
 * when the platform is reported as other, otherwise VipWindow for the goods looked up by
 * VIPFunctionManager.VIPProductID.
 */
using RensaTro.View.UserModule;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Manager;
using System.Windows;

namespace RensaTro.Data {
    public class VIPTipManager {

        /// <summary>
        /// Both branches make the same platform choice: the first runs when the user is offline or
        /// needShowTip is set, the second when the user is online, so a window opens for any
        /// combination of inputs.
        /// </summary>
        public static void ShowTip(bool needShowTip, string functionID, string message = "该功能仅对会员开放") {
            if (!User.Instance.isOnline || needShowTip) {
                if (MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.other) {
                    BuyVipWindow window = new BuyVipWindow();
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    window.ShowDialog();
                } else {
                    VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), functionID);
                }
            }
            else {
                if (User.Instance.isOnline == true) {
                    if (MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.other) {
                        BuyVipWindow window = new BuyVipWindow();
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowDialog();
                    } else {
                        VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), functionID);
                    }
                }
            }
        }
    }
}
