/*
 * Shows a dropdown popup with the signed-in user's membership tier and offers logout, password
 * change, upgrade and payment-instruction actions. The tier sets the background and icon images,
 * the upgrade button caption and the expiry text. ShowInPosition closes any open instance kept in
 * a shared static field, builds a new one 220 units left of the given point, and records the main
 * window used later for a waiting notice. The six images are loaded once in the static constructor
 * and shared by every instance. InitPopupParam runs from the instance constructor, so the tier
 * shown is read from User.Instance when the popup is built. The upgrade action fetches goods info
 * on a background task and sends all window work back to the UI thread through the Dispatcher.
 */
using RensaTro.View;

using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Mind.Editor;
using MM.UI.Commons;

using System;
using System.Dynamic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// 使用者信息下拉框
    /// </summary>
    public partial class UserInfoPopup : Popup
    {
        /// <summary>
        /// Holds the most recently shown popup so ShowInPosition can close it before creating a
        /// replacement; shared by all instances.
        /// </summary>
        private static UserInfoPopup popIstance;
        /// <summary>
        /// Set only by ShowInPosition; when it is null, the upgrade flow skips creating the waiting
        /// notice.
        /// </summary>
        private MainWindow window;

        private static readonly string bgFree = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_free@2x.png";
        private static readonly string bgVip1 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_vip1@2x.png";
        private static readonly string bgVip2 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_bg_vip2@2x.png";
        private static readonly string usrFree = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_free@2x.png"; 
        private static readonly string usrVip1 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_vip1@2x.png";
        private static readonly string usrVip2 = "pack://application:,,,/RensaTro;component/Resource/Img/User/user_icon_vip2@2x.png";
        /// <summary>
        /// Filled once by the static constructor from the pack URIs above, then assigned as image
        /// sources by InitPopupParam.
        /// </summary>
        private static BitmapImage DefaultBgFree = null;
        private static BitmapImage DefaultBgVip1 = null;
        private static BitmapImage DefaultBgVip2 = null;
        private static BitmapImage DefaultUserFree = null;
        private static BitmapImage DefaultUserVip1 = null;
        private static BitmapImage DefaultUserVip2 = null;

        /// <summary>
        /// The default metadata value is true, but InitPopupParam first resets it to false and sets
        /// it true only in its final else branch.
        /// </summary>
        public bool IsLifeLong
        {
            get { return (bool)GetValue(IsLifeLongProperty); }
            set { SetValue(IsLifeLongProperty, value); }
        }
        public static readonly DependencyProperty IsLifeLongProperty =
            DependencyProperty.Register("IsLifeLong", typeof(bool), typeof(UserInfoPopup), new PropertyMetadata(true));

        /// <summary>
        /// Set at the end of InitPopupParam to the VIP expiry time, or to fixed status text for the
        /// free and lifelong tiers.
        /// </summary>
        public string ExpireTimeText
        {
            get { return (string)GetValue(ExpireTimeTextProperty); }
            set { SetValue(ExpireTimeTextProperty, value); }
        }
        public static readonly DependencyProperty ExpireTimeTextProperty =
            DependencyProperty.Register("ExpireTimeText", typeof(string), typeof(UserInfoPopup), new PropertyMetadata(""));

        static UserInfoPopup()
        {
            DefaultBgFree = new BitmapImage(new Uri(bgFree, UriKind.Absolute));
            DefaultBgVip1 = new BitmapImage(new Uri(bgVip1, UriKind.Absolute));
            DefaultBgVip2 = new BitmapImage(new Uri(bgVip2, UriKind.Absolute));
            DefaultUserFree = new BitmapImage(new Uri(usrFree, UriKind.Absolute));
            DefaultUserVip1 = new BitmapImage(new Uri(usrVip1, UriKind.Absolute));
            DefaultUserVip2 = new BitmapImage(new Uri(usrVip2, UriKind.Absolute));
        }
        public UserInfoPopup()
        {
            InitializeComponent();
            this.DataContext= User.Instance;
            Closed += new EventHandler(UserInfoPop_Closed);
            Opened += new EventHandler(UserInfoPopup_Opened);
            InitPopupParam();
        }

        private void UserInfoPopup_Opened(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs after the popup has closed, for example when StaysOpen is false and the user clicks
        /// outside, and routes through Close so IsOpen reads false.
        /// </summary>
        void UserInfoPop_Closed(object sender, EventArgs e)
        {
            Close();
        }

        public void Close()
        {
            IsOpen = false;
        }
        
        public static void ShowInPosition(MainWindow mainWindow, Point position)
        {
            if (popIstance != null && popIstance.IsOpen==true)
            {
                popIstance.Close();
            }
            popIstance = new UserInfoPopup();
            popIstance.DataContext = User.Instance;
            // The anchor moves 220 units left: a click at (900, 40) gives a placement rectangle at
            // (680, 40), with an empty size so only the point matters.
            position = new Point(position.X - 220, position.Y);
            popIstance.PlacementRectangle = new Rect(position, new Size());
            popIstance.window = mainWindow;
            popIstance.IsOpen = true;
            popIstance.StaysOpen = false;
        }

        /// <summary>
        /// 初始化弹出窗口UI界面
        /// </summary>
        public void InitPopupParam()
        {
            var expireStr = User.Instance.VIPExpireTime;
            var level = User.Instance.GetUserLevel();
            // Defaults are set before branching (not lifelong, lifelong-upgrade caption, read-VIP
            // link hidden), so each branch overrides only what differs.
            IsLifeLong = false;
            this.btnUpgradePro.Content = "升级永久会员";
            tbReadVip.Visibility = Visibility.Collapsed;
            if (level==UserLevel.Free)
            {
                this.btnUpgradePro.Content="升级专业版";
                expireStr = "当前为试用版";
                popBackgound.Source = DefaultBgFree;
                popUserIcon.Source = DefaultUserFree;
            }
            else if (level==UserLevel.VIP_1)
            {
                popBackgound.Source = DefaultBgVip1;
                popUserIcon.Source = DefaultUserVip1;
            }
            else
            {
                // Every level other than Free and VIP_1 lands here and is shown as lifelong, with
                // white account and expiry text.
                tbReadVip.Visibility = Visibility.Visible;
                IsLifeLong = true;
                expireStr = "当前为永久会员";
                popBackgound.Source = DefaultBgVip2;
                popUserIcon.Source = DefaultUserVip2;
                tbUserAccount.Foreground=Brushes.White;
                tbUserExpire.Foreground=Brushes.White;
            }
            ExpireTimeText = expireStr;
        }

        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            // A failed server logout is only logged; the finally block still clears the token and
            // saved login info, publishes the logout and opens the login window.
            try
            {
                ServerSessionUtil.UserLogOut();
                this.Close();
            }
            catch (Exception exp)
            {
                Logger.LogException("退出登录时出错！", exp);
            }
            finally
            {
                //token置空
                User.Instance.token = null;
                //清空用户上次登录信息
                ConfigHelper.UpdateUserLog();
                // Publishes false on LoginNotify so subscribers see the logged-out state before
                // the modal login dialog blocks this handler.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
                UserLoginWindow uwin = new UserLoginWindow();
                uwin.ShowDialog();
            }
        }

        private void ModifyPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            UserLoginWindow uwin = new UserLoginWindow();
            this.Close();
            uwin.ShowModifyPwdPanel();
        }
        Window notice;
        private void BtnUpgradePro_Click(object sender, RoutedEventArgs e)
        {
            // Runs on a worker thread so the goods-info request does not block the UI; notice and
            // VIP window calls go through Dispatcher.Invoke.
            Task.Run(() =>
            {
                // A notice left from an earlier click is reused instead of creating a second one;
                // the field is cleared once the VIP window is shown.
                if (notice == null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (window != null)
                        {
                            notice = window.MainContentView.centerPanel.mindMap.CreateNoticeInfo("", "正在获取商品信息，请稍候...");
                        }
                    });
                }
                // Blocking server call on the worker thread; its result is passed unchanged to the
                // VIP window.
                var goodsInfos = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
                
                this.Dispatcher.Invoke(() =>
                {
                    if (notice != null)
                    {
                        notice.Close();
                    }
                    VipWindow.ShowVipWindow(goodsInfos, VIPFunctionIDs.LogInfo);
                    notice = null;
                });
            });
        }

        private void TbReadVip_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the payment instructions modally; the link that triggers this is visible only
            // for the lifelong tier.
            PayInstructionWindow pwin = new PayInstructionWindow();
            pwin.ShowDialog();
        }
    }
}
