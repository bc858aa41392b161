/*
 * Shows the logged-in user's email in a header and gives a right-click menu for changing the
 * password and logging out. The constructor subscribes to LoginNotify, and its handler fills or
 * clears the title label from the User singleton. Logging out ends the server session, resets the
 * local user state and publishes LoginNotify(false). That event reaches this control's own handler
 * and blanks the label.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using MM.UI.Commons.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// Interaction logic for UserInfoHeader.xaml
    /// </summary>
    public partial class UserInfoHeader : UserControl
    {
        public UserInfoHeader()
        {
            InitializeComponent();
            // The context menu is rebuilt on each right-button release rather than once.
            this.MouseRightButtonUp += CloudUserLoginView_MouseRightButtonUp;
            ELLEDEX.Infrastructure.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }
        private void CloudUserLoginView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu = createMenu();
        }
        /// <summary>
        /// The email is shown only when the notification is true and the user has a non-empty
        /// token; every other case, including an exception, leaves the label empty.
        /// </summary>
        private void GetUserInformation(bool state)
        {
            try
            {
                if (state)
                {
                    if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
                    {
                        this.titleLabel.Content = User.Instance.Email;
                    }
                    else
                    {
                        this.titleLabel.Content = "";
                    }
                }
                else
                {
                    this.titleLabel.Content = "";
                }
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("获取用户信息时出错！", ex);
                this.titleLabel.Content = "";
            }
        }
        /// <summary>
        /// Builds a fresh two-item menu with its height capped at 600; each item is wired to its
        /// click handler here.
        /// </summary>
        private ContextMenu createMenu()
        {
            ContextMenu menus = new ContextMenu()
            {
                MaxHeight = 600
            };

            MenuItem item_ModifyPwd = WPFUtil.CreateMenuItem("修改密码", item_ModifyPwd_Click);
            menus.Items.Add(item_ModifyPwd);

            MenuItem item_Logout = WPFUtil.CreateMenuItem("退出登录", item_Logout_Click);
            menus.Items.Add(item_Logout);

            return menus;
        }
        /// <summary>
        /// Only writes a log entry; no password dialog is opened from this handler.
        /// </summary>
        private void item_ModifyPwd_Click(object sender, EventArgs e)
        {
            ELLEDEX.Infrastructure.Log.Logger.LogInfo("用户事件-右侧列表-修改密码", null);
        }

        /// <summary>
        /// Any error from the server logout is logged, and the finally block still clears the
        /// token, marks the user offline, saves the user log and broadcasts the logged-out
        /// notification.
        /// </summary>
        private void item_Logout_Click(object sender, EventArgs e)
        {
            ELLEDEX.Infrastructure.Log.Logger.LogInfo("用户事件-右侧列表-修改密码", null);
            try
            {
                ServerSessionUtil.UserLogOut();
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("退出登录时出错!", ex);
            }
            finally
            {
                User.Instance.token = null;
                User.Instance.isOnline = false;
                ELLEDEX.Infrastructure.ConfigHelper.UpdateUserLog();
                // Publishing false makes every LoginNotify subscriber, this header included, show
                // the logged-out state.
                ELLEDEX.Infrastructure.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }
    }
}
