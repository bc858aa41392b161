/*
 * Shows the signed-in user's email, a sync progress bar and a coloured status line, and turns its
 * buttons into actions. Modify-password and retry clicks are only forwarded through events for a
 * host control to handle. Both sign-out buttons end the session themselves and announce it with a
 * LoginNotify false message. Every update method runs its control changes through the application
 * dispatcher, so callers on any thread can use them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;

namespace RensaTro.View.UserModule
{
    /// <summary>
    ///     HomeUserInfoPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeUserInfoPanel : UserControl
    {
        public delegate void ModifyPwdEvent();

        public delegate void RetryDownloadEvent();

        public HomeUserInfoPanel()
        {
            InitializeComponent();
        }


        public event ModifyPwdEvent OnModifyPwdEvent; //修改密码的事件


        public event RetryDownloadEvent OnRetryDownloadEvent; //重试的事件


        /// <summary>
        ///     用户信息更新
        /// </summary>
        public void UpdateUserInfo()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A non-empty token counts as signed in. An empty or null token shows the
                // not-logged-in label and hides the progress bar and status line; because Hidden
                // is used, they keep their layout space.
                if (!string.IsNullOrEmpty(User.Instance.token))
                {
                    userNameTb.Text = User.Instance.Email;
                    progressBar.Visibility = Visibility.Visible;
                    descriptionTb.Visibility = Visibility.Visible;
                }
                else
                {
                    userNameTb.Text = "未登录";
                    progressBar.Visibility = Visibility.Hidden;
                    descriptionTb.Visibility = Visibility.Hidden;
                }
            });
        }

        public void UpdateDescription(string desc, System.Windows.Media.Color descColor)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                descriptionTb.Text = desc;
                descriptionTb.Foreground = new System.Windows.Media.SolidColorBrush(descColor);
            });
        }


        public void UpdateProgress(double progress, bool showProgress)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Rounds to two decimals before display, so 33.3333 becomes 33.33. When
                // showProgress is false the bar is Collapsed, so unlike in UpdateUserInfo it gives
                // up its layout space.
                progress = Math.Round(progress, 2);
                progressBar.Value = progress;
                progressBar.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
            });
        }


        private void ModifyPassBtn_Click(object sender, RoutedEventArgs e)
        {
            OnModifyPwdEvent?.Invoke(); //响应事件-修改密码
        }


        private void SwitchAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-引导页-退出登录");

            try
            {
                // Failures of the server call are only logged, so the finally block clears the
                // local session whether or not the server sign-out succeeded.
                ServerSessionUtil.UserLogOut();
            }
            catch (Exception exception)
            {
                Logger.LogException("退出登录时出错！", exception);
            }
            finally
            {
                User.Instance.token = null;
                User.Instance.isOnline = false;
                ConfigHelper.UpdateUserLog(); //更新本地配置文件
                // HomeUserPanel.GetUserInformation receives this message; with token null and
                // isOnline false it takes its signed-out branch and re-enables cloud sync.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }

        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            OnRetryDownloadEvent?.Invoke();
        }

        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-引导页-退出登录");

            try
            {
                ServerSessionUtil.UserLogOut();
            }
            catch (Exception exception)
            {
                Logger.LogException("退出登录时出错！", exception);
            }
            finally
            {
                User.Instance.token = null;
                User.Instance.isOnline = false;
                ConfigHelper.UpdateUserLog(); //更新本地配置文件
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
            }
        }
    }
}
