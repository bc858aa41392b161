/*
 * A WPF popup that shows the signed-in user's account details, binds to User.Instance, and offers
 * logout, password change, upgrade, and links to the user agreement and privacy policy.
 * ShowInPosition keeps one static instance: it closes any open popup, builds a new one, shifts the
 * placement point 220 units left and opens it. The Opened and Closed events report page enter and
 * exit to TrackManager, and each button reports its click under the same tag. The upgrade handler
 * loads goods info on a background task and sends every UI step back through the Dispatcher,
 * showing a waiting notice in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using ELLEDEX.Constant;
using ELLEDEX.Tracker;
using RensaTro.UserAccount;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.IncidentReporting.Operation;
using ELLEDEX.Business.Model;
using MM.UI.Commons;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserInfoPopup.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoPopup : System.Windows.Controls.Primitives.Popup
    {
        //---------------------------------------------------------
        static string TAG = "用户信息";
        /// <summary>
        /// The popup that ShowInPosition created most recently; each call replaces it with a new
        /// instance.
        /// </summary>
        private static UserInfoPopup popIstance;
        /// <summary>
        /// Set only by ShowInPosition; the upgrade handler needs it to create the waiting notice
        /// and skips the notice when it is null.
        /// </summary>
        private MainWindow window;

        /// <summary>
        /// Pack URIs of images embedded in the application assembly, turned into bitmaps once by
        /// the static constructor.
        /// </summary>
        static private readonly string bgFree = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_free@2x.png";
        static private readonly string bgVip1 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_vip1@2x.png";
        static private readonly string bgVip2 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_vip2@2x.png";
        static private readonly string usrFree = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_free@2x.png";
        static private readonly string usrVip1 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_vip1@2x.png";
        static private readonly string usrVip2 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_vip2@2x.png";

        /// <summary>
        /// Shared by all instances, so each new popup reuses the same bitmaps instead of loading
        /// them again.
        /// </summary>
        static BitmapImage DefaultBgFree = null;
        static BitmapImage DefaultBgVip1 = null;
        static BitmapImage DefaultBgVip2 = null;
        static BitmapImage DefaultUserFree = null;
        static BitmapImage DefaultUserVip1 = null;
        static BitmapImage DefaultUserVip2 = null;

        static UserInfoPopup()
        {
            DefaultBgFree = new BitmapImage(new Uri(bgFree, UriKind.Absolute));
            DefaultBgVip1 = new BitmapImage(new Uri(bgVip1, UriKind.Absolute));
            DefaultBgVip2 = new BitmapImage(new Uri(bgVip2, UriKind.Absolute));
            DefaultUserFree = new BitmapImage(new Uri(usrFree, UriKind.Absolute));
            DefaultUserVip1 = new BitmapImage(new Uri(usrVip1, UriKind.Absolute));
            DefaultUserVip2 = new BitmapImage(new Uri(usrVip2, UriKind.Absolute));
        }
        //---------------------------------------------------------

        public static readonly DependencyProperty IsLifeLongProperty = DependencyProperty.Register(
            "IsLifeLong", typeof(bool), typeof(UserInfoPopup), new PropertyMetadata(true));

        /// <summary>
        /// The property is registered with a default of true, but InitPopupParam sets it to false
        /// on every construction.
        /// </summary>
        public bool IsLifeLong
        {
            get { return (bool)GetValue(IsLifeLongProperty); }
            set { SetValue(IsLifeLongProperty, value); }
        }

        public static readonly DependencyProperty ExpireTimeTextProperty = DependencyProperty.Register(
            "ExpireTimeText", typeof(string), typeof(UserInfoPopup), new PropertyMetadata(""));

        /// <summary>
        /// Holds the VIP expire time as text, or the localized trial label for free users; the
        /// default is an empty string.
        /// </summary>
        public string ExpireTimeText
        {
            get { return (string)GetValue(ExpireTimeTextProperty); }
            set { SetValue(ExpireTimeTextProperty, value); }
        }

        public UserInfoPopup()
        {
            // InitializeComponent must run before InitPopupParam, because that method writes to
            // named XAML elements.
            InitializeComponent();
            this.DataContext = User.Instance;
            this.Closed += UserInfoPop_Closed;
            this.Opened += UserInfoPopup_Opened;
            InitPopupParam();

            // The Evritra edition shows the Evritra ID and hides password change. Other editions
            // show the account instead.
            if(App.Platform == GoogleAnalysis.Shared.DataServicesPlatform.Evritra)
            {
                ModifyPwdBtn.Visibility = Visibility.Collapsed;
                tbUserEvritraID.Visibility = Visibility.Visible;
            }
            else
            {
                tbUserAccount.Visibility = Visibility.Visible;
            }
        }
        private void UserInfoPopup_Opened(object sender, EventArgs e)
        {
            TrackManager.Instance.PageEnter(TAG);
        }
        /// <summary>
        /// Reports the page exit, then sets IsOpen to false through Close.
        /// </summary>
        private void UserInfoPop_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.PageExist(TAG);
            Close();
        }
        public void Close()
        {
            IsOpen = false;
        }
        /// <summary>
        /// Example: a position of (500, 40) becomes a zero-size placement rectangle at (280, 40).
        /// StaysOpen is set to false after opening, so a click outside closes the popup and raises
        /// Closed.
        /// </summary>
        public static void ShowInPosition(MainWindow mainWindow, Point position)
        {
            // Closes the previous popup first, so at most one is open through this path.
            if (popIstance != null && popIstance.IsOpen)
            {
                popIstance.Close();
            }
            popIstance = new UserInfoPopup();
            popIstance.DataContext = User.Instance;
            position = new Point(position.X - 220, position.Y);
            popIstance.PlacementRectangle = new Rect(position, new Size());
            popIstance.window = mainWindow;
            popIstance.IsOpen = true;
            popIstance.StaysOpen = false;
        }

        /// <summary>
        ///  初始化用户信息懂
        /// </summary>
        public void InitPopupParam()
        {
            //用户到期时间
            string expireString = User.Instance.VIPExpireTime;
            // Starts from the server expire time and replaces it with the trial label for free
            // users. Whatever the level, the upgrade button stays collapsed here; only its caption
            // changes.
            UserLevel userLevel = User.Instance.GetUserLevel();
            IsLifeLong = false;
            this.btnUpgradePro.Content = "升级永久会员";
            this.btnUpgradePro.Visibility = Visibility.Collapsed;
            // Free users get the free background and icon; Pro and every other level get the vip1
            // images.
            if (userLevel == UserLevel.Free)
            {
                this.btnUpgradePro.Content = "升级专业版";
                expireString = LanguageHelper.GetValue("TrialVersion");
                // 标记为免费用户
                popBackgound.Source = DefaultBgFree;
                popUserIcon.Source = DefaultUserFree;
            }
            else if (userLevel == UserLevel.Pro)
            {
                popBackgound.Source = DefaultBgVip1;
                popUserIcon.Source = DefaultUserVip1;
            }
            else
            {
                popBackgound.Source = DefaultBgVip1;
                popUserIcon.Source = DefaultUserVip1;
            }
            ExpireTimeText = expireString;
        }

        /// <summary>
        /// Records the click, logs out, then closes the popup. If logout throws, the exception is
        /// only logged.
        /// </summary>
        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TrackManager.Instance.PageButton(TAG, "退出登录");

                UserAccountHelper.DefaultAccount.UserLogOut(LoginOrRegistrationOperation.Source.LogOut);
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("退出登录时出错！", ex);
            }
            finally
            {
                // The finally block always runs, so the token is cleared, the user config is
                // updated and LoginNotify(false) is published even when logout failed. This keeps
                // the rest of the UI in the logged-out state.
                User.Instance.token = null;
                ConfigHelper.UpdateUserLog();
                // 更新界面上的登陆状态
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }
        private void ModifyPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "修改密码");
            // The login window is created with the ChangePassword source before the popup closes,
            // and is then switched to its modify-password panel.
            UserLoginWindow loginWindow = new UserLoginWindow(LoginOrRegistrationOperation.Source.ChangePassword);
            Close();
            loginWindow.ShowModifyPwdPanel();

        }
        /// <summary>
        /// Waiting window shown while goods info loads; it is null when no load is pending.
        /// </summary>
        private Window notice;
        private void BtnUpgradePro_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "账号升级");

            // The server call runs on the thread pool so the UI stays responsive, and each window
            // is created or closed inside Dispatcher.Invoke on the UI thread.
            Task.Run(() =>
            {
                if (notice == null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (this.window != null)
                        {
                            notice = window.MainContentView.centerPanel.mindMap.CreateNoticeInfo("", "正在获取商品信息，请稍候...");
                        }
                    });
                }

                // Fetched on every click. On the Global platform the result is not used, and
                // BuyVipWindow opens instead.
                List<GoodsInfo> goodsInfos = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
                Dispatcher.Invoke(() =>
                {
                    if (notice != null)
                    {
                        notice.Close();
                    }
                    if (MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.Global)
                    {
                        BuyVipWindow window = new BuyVipWindow();
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        window.ShowDialog();
                    }
                    else
                    {
                        VipWindow.ShowVipWindow(goodsInfos, VIPFunctionIDs.LogInfo);
                    }
                    // Cleared after each run, so the next click creates a fresh notice.
                    notice = null;
                });

            });
        }

        /// <summary>
        /// 打开使用说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbReadVip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the click, then opens the payment instructions window modally.
            TrackManager.Instance.PageButton(TAG, "查看特权");

            PayInstructionWindow window = new PayInstructionWindow();
            window.ShowDialog();
        }

        /// <summary>
        /// 用户使用协议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbUserAgreement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenUserAgreement();
        }

        /// <summary>
        /// Also opened from the Help menu.
        /// </summary>
        public static void OpenUserAgreement()
        {
            // On the Global platform the English page address is passed to Process.Start; every
            // other platform gets the Chinese page.
            if (MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.Global)
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/protocol/audioEditor/protocol_en.html");
                return;
            }
            System.Diagnostics.Process.Start("https://www.vendor.example/protocol/audioEditor/protocol_cn.html");
        }

        /// <summary>
        /// 用户隐私政策
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbPrivacyPolicy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenPrivacyPolicy();
        }

        /// <summary>
        /// Also opened from the Help menu.
        /// </summary>
        public static void OpenPrivacyPolicy()
        {
            // Same platform choice as OpenUserAgreement: the English page on Global, the Chinese
            // page elsewhere.
            if (MainWindow.CurrentPlatform == GoogleAnalysis.Shared.DataServicesPlatform.Global)
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/moreapps/privacy_policy/mindmap/policy_mind_en.html");
                return;
            }
            System.Diagnostics.Process.Start("https://www.vendor.example/moreapps/privacy_policy/mindmap/policy_mind_cn.html");
        }
    }
}
