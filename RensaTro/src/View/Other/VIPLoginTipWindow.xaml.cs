/*
 * Tells the user a function is for VIP members only and, on confirmation, leads them to login and
 * then to the VIP purchase window. The title defaults to a members-only message and each caller
 * can override it.
 */
using RensaTro.View.UserModule;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using System.Windows;
using MM.UI.Commons;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Tracker.Manager;
using Constant = ELLEDEX.Constant;
using ELLEDEX.Constant;

namespace RensaTro.View.Other
{
    /// <summary>
    /// VIPLoginTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPLoginTipWindow : Window
    {
        string _functionID = "";
        public VIPLoginTipWindow(string functionID, string title = "该功能仅对会员开放")
        {
            InitializeComponent();
            // Forwarded unchanged to the VIP window; unlike the ads window, an empty value is not
            // replaced with a default.
            this._functionID = functionID;
            UIUtil.SetOwnerToMainWindow(this);
            this.titleTB.Text = title; 
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (!Constant.User.Instance.isOnline)
            {
                // The login window is modal, so the online check below reflects whether login
                // succeeded.
                UserLoginWindow ulw = new UserLoginWindow(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.UpgradeToVIPPage);
                ulw.ShowDialog();
            }

            // Only online status is checked here, not IsVIP, so a user who is already VIP and
            // confirms still sees the VIP window.
            if (Constant.User.Instance.isOnline)
            {
                VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), this._functionID);
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling only closes the window; no tracking is recorded here.
            Close();
        }
    }
}
