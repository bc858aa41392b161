/*
 * Shows the current account, a progress bar and a status line, and offers password change, retry
 * and logout. Its three public update methods wrap their work in
 * Application.Current.Dispatcher.Invoke, so they can be called from any thread, blocking the
 * caller until the UI thread has applied the change. The modify-password and retry buttons only
 * raise events. Switch account and logout run the same sequence: server logout, then, even if that
 * throws, clearing the token, marking the user offline, saving, and publishing LoginNotify(false).
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeUserInfoPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeUserInfoPanel : UserControl
    {
        public delegate void ModifyPwdEvent();
        public delegate void RetryDownloadEvent();
        public event ModifyPwdEvent OnModifyPwdEvent;
        public event RetryDownloadEvent OnRetryDownloadEvent;

        public HomeUserInfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Logged-in status is judged by a non-empty token, not by isOnline; a logged-out user sees
        /// the "not logged in" text with the progress bar and description hidden.
        /// </summary>
        public void UpdateUserInfo()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(User.Instance.token))
                {
                    userNameTb.Text = User.Instance.Email;
                    progressBar.Visibility = Visibility.Visible;
                    descriptionTb.Visibility = Visibility.Visible;
                }
                else
                {
                    userNameTb.Text = "未登录";
                    progressBar.Visibility = Visibility.Collapsed;
                    descriptionTb.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// A new brush is created from the given color on each call.
        /// </summary>
        public void UpdateDescription(string desc, System.Windows.Media.Color descColor)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                descriptionTb.Text = desc;
                descriptionTb.Foreground = new System.Windows.Media.SolidColorBrush(descColor);
            });
        }

        /// <summary>
        /// Rounds to two decimals, for example 33.3333 to 33.33. With showProgress false the value
        /// is still set but the bar is collapsed. Whichever of this and UpdateUserInfo runs last
        /// decides the bar's visibility.
        /// </summary>
        public void UpdateProgress(double progress, bool showProgress)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                progress = Math.Round(progress, 2);
                progressBar.Value = progress;
                progressBar.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void ModifyPassBtn_Click(object sender, RoutedEventArgs e)
        {
            OnModifyPwdEvent?.Invoke();
        }

        /// <summary>
        /// Same steps as LogoutBtn_Click.
        /// </summary>
        private void SwitchAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-引导页-退出登录", null);
            try
            {
                // Exceptions are logged and swallowed, so a failed server logout never stops the
                // local logout below.
                ServerSessionUtil.UserLogOut();
            }
            catch (Exception ex)
            {
                Logger.LogException("退出登录时出错！", ex);
            }
            finally
            {
                // The finally block always clears local state, whether or not the server call
                // succeeded. With the token null, a later UpdateUserInfo shows the logged-out
                // view.
                User.Instance.token = null;
                User.Instance.isOnline = false;
                ConfigHelper.UpdateUserLog();
                // LoginNotify(false) is the logout counterpart of the true published after a
                // successful password set.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }

        //重新下载概念图文件
        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only signals; the retry itself is left to the subscriber.
            OnRetryDownloadEvent?.Invoke();  
        }

        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same logout sequence as SwitchAccountBtn_Click: the local session is cleared and
            // LoginNotify(false) is published even if the server call throws.
            Logger.LogInfo("用户事件-引导页-退出登录", null);
            try
            {
                ServerSessionUtil.UserLogOut();
            }
            catch (Exception ex)
            {
                Logger.LogException("退出登录时出错！", ex);
            }
            finally
            {
                User.Instance.token = null;
                User.Instance.isOnline = false;
                ConfigHelper.UpdateUserLog();
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }
    }
}
