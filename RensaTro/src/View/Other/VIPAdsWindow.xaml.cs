/*
 * Shows a VIP upsell window that records its display and its cancellation, and on confirmation
 * leads the user through login and purchase. Clicking the main button closes the window and shows
 * a modal login window if the user is offline. It then opens the VIP purchase window for the VIP
 * product only when the user is online and not yet a VIP.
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

namespace RensaTro.View.Other
{
    /// <summary>
    /// VIPAdsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPAdsWindow : Window
    {
        /// <summary>
        /// Forwarded to the VIP window as the source of the upsell; an empty value is replaced with
        /// a default label at click time.
        /// </summary>
        private string _functionID;
        public VIPAdsWindow(string functionID="")
        {
            InitializeComponent();
            this._functionID = functionID;
            UIUtil.SetOwnerToMainWindow(this);
            // Tracking waits for Loaded, so the view is recorded only once the window has actually
            // loaded.
            this.Loaded += VIPAdsWindow_Loaded;
        }

        private void VIPAdsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GoogleTrackManager.Instance.RecordViewVIPAds();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (!Constant.User.Instance.isOnline)
            {
                // ShowDialog blocks until the login window closes, so the check below sees the
                // outcome of the login attempt.
                UserLoginWindow ulw = new UserLoginWindow(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.UpgradeVIPRecommendationPageNow);
                ulw.ShowDialog();
            }

            // Users who stayed offline or are already VIP get nothing further, since the ads
            // window is already closed.
            if (Constant.User.Instance.isOnline && !Constant.User.Instance.IsVIP)
            {
                if(string.IsNullOrEmpty(_functionID))
                {
                    _functionID = "会员提示弹窗";
                }
                VipWindow.ShowVipWindow(ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID), _functionID);

            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
            GoogleTrackManager.Instance.RecordCloseVIPAds();
        }
    }
}
