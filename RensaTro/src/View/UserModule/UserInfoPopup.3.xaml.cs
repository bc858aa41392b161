/*
 * Shows one shared popup of the current user's details near a given point, and handles logging out
 * and starting a password change. ShowInPosition closes any open instance, builds a new one bound
 * to the user object, anchors it and opens it. Close only clears IsOpen. Logout clears local login
 * state and shows the login dialog, even when the server call fails.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserInfoPopup.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoPopup : Popup
    {
        /// <summary>
        /// Holds the most recently opened popup, so the next ShowInPosition call can close it
        /// first.
        /// </summary>
        private static UserInfoPopup popIstance;

        MainWindow window;
        public UserInfoPopup()
        {
            InitializeComponent();
            this.DataContext = ELLEDEX.Constant.User.Instance;
            this.Closed += UserInfoPop_Closed;
        }

        private void UserInfoPop_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        public void Close()
        {
            this.IsOpen = false;
        }

        public static void ShowInPosition(MainWindow mainWindow, Point position)
        {
            if (popIstance != null && popIstance.IsOpen)
                popIstance.Close();

            popIstance = new UserInfoPopup();
            popIstance.DataContext = ELLEDEX.Constant.User.Instance;
            // Shifts the anchor 220 units left, so a click at (500, 40) anchors the popup at (280,
            // 40).
            position = new Point(position.X - 220, position.Y);
            popIstance.PlacementRectangle = new Rect(position, new Size());
            popIstance.window = mainWindow;
            popIstance.IsOpen = true;

          // Set after opening; with StaysOpen false, a click outside the popup closes it.
          popIstance.StaysOpen = false;
        }

        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ServerSessionUtil.UserLogOut();
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("退出登录时出错！", ex);
            }
            finally
            {
                // Runs even if UserLogOut or Close threw, so the token is always cleared and
                // listeners get the logged-out notification.
                User.Instance.token = null;

                ConfigHelper.UpdateUserLog();
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
                var window = new UserLoginWindow();

                // ShowDialog blocks this handler until the login window closes.
                window.ShowDialog();
            }
        }

        private void ModifyPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            var window=new UserLoginWindow();
            // The popup is closed before the password panel is shown.
            this.Close();
            window.ShowModifyPwdPanel();
        }
    }
}
