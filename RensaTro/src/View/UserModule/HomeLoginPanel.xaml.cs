/*
 * Login panel. The email and password boxes enable the login button once both hold text. A click
 * checks the email, resets the shared user and runs the server login off the UI thread. The login
 * yields a status and a token. Status 200 stores the session on User.Instance, saves the user log,
 * publishes LoginNotify and raises OnLoginCompleteEvent; other statuses show a message. The
 * forgot-password and register buttons only raise events for the host.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeLoginPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeLoginPanel : UserControl
    {
        public event LoginCompleteEvent OnLoginCompleteEvent;
        public delegate void LoginCompleteEvent();

        public event ForgetPwdEvent OnForgetPwdEvent;
        public delegate void ForgetPwdEvent(string text);

        public event RegisterEvent OnRegisterEvent;
        public delegate void RegisterEvent();

        public HomeLoginPanel()
        {
            InitializeComponent();
            this.InitConfiguration();
        }

        private void InitConfiguration()
        {
            // The tip line stays hidden until ShowMessage runs, and any edit to either box hides
            // it again.
            loginTips.Visibility = Visibility.Collapsed;

            // Pre-fills the box with the email already held by the shared user, if there is one.
            var email = User.Instance.Email;

            if (!string.IsNullOrEmpty(email))
            {
                emailBox.Text = email;
            }
            this.loginBtn.IsEnabled = false;

            this.emailBox.TextChanged += EmailBox_TextChanged;
            this.pwdBox.PasswordChanged += PwdBox_PasswordChanged;
        }

        public void UpdateUserInfo()
        {
            var user = User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                this.emailBox.Text = user.Email;
            }
        }

        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            loginTips.Visibility = Visibility.Collapsed;
            string email = this.emailBox.Text;
            string password = this.pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                this.loginBtn.IsEnabled = true;
                this.loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.loginBtn.IsEnabled = false;
                this.loginBtn.BorderThickness = new Thickness(1);
            }
        }

        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            loginTips.Visibility = Visibility.Collapsed;
            string email = this.emailBox.Text;
            string password = this.pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                this.loginBtn.IsEnabled = true;
                this.loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.loginBtn.IsEnabled = false;
                this.loginBtn.BorderThickness = new Thickness(1);
            }
        }

        private async void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click is recorded by the tracker, even when the email check below then
                // rejects it.
                TrackManager.Instance.RecordLogin(this.GetType().Name);

                string email = this.emailBox.Text;
                string pwd = this.pwdBox.Password;

                if (!Utils.IsMailFormat(email))
                {
                    ShowMessage("邮箱格式错误，请重新输入!", 0);
                    return;
                }

                // User.Instance.LogOut runs before the typed email and password are stored, and
                // those values stay set whatever status the server returns.
                User.Instance.LogOut();
                User.Instance.Email = email;
                User.Instance.Password = pwd;
                var state = "";

                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

                try
                {
                    // Any exception from the login is logged and shown here, and the click then
                    // ends without reading a status.
                    list = await this.GetLoginStateAsync(state);
                }
                catch (Exception ex)
                {
                    Logger.LogException("用户登录时出错！", ex);
                    MessageBox.Show(ex.Message);
                    return;
                }

                // GetLoginStateAsync returns the list [state, token], so the first item is the
                // status and the last is the token.
                state = list.FirstOrDefault();

                var token = list.LastOrDefault();

                // A 200 that comes with an empty token is still rejected as bad server data.
                if (state.Equals("200"))
                {
                    if (string.IsNullOrEmpty(token))
                    {
                        MessageBox.Show("服务器数据异常");
                        return;
                    }

                    User.Instance.token = token;
                    User.Instance.isOnline = true;
                    var emailParts = System.Text.RegularExpressions.Regex.Split(User.Instance.Email, "@");
                    User.Instance.Name = emailParts.Length > 0 ? emailParts[0] : User.Instance.Email;
                    //分享文件的账号密码不记录
                    if (User.Instance.Email == User.ShareEmail)
                    {
                        // For the shared account, the last-used email and password are cleared
                        // before UpdateUserLog runs.
                        User.Instance.LastEmail = null;
                        User.Instance.LastPassword = null;
                    }
                    ConfigHelper.UpdateUserLog();
                    MMMessageBox.Show(LanguageHelper.GetValue("LoginSuccess"), 1500);
                    //使用通知触发登录状态改变
                    var jobUi = EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>();//构造一个事件
                    // Other parts of the app learn of the login through LoginNotify with true,
                    // before this panel's own completion event fires.
                    jobUi.Publish(true);
                    OnLoginCompleteEvent?.Invoke();
                }
                else if (state.Equals("201"))
                {
                    ShowMessage("用户不存在!", 0);
                }
                else if (state.Equals("202"))
                {
                    ShowMessage("密码错误!", 0);
                }
                else if (state.Equals("500"))
                {
                    MessageBox.Show("网络异常，请检查网络");
                }
                else
                {
                    MessageBox.Show("服务器数据异常");
                }

                // Re-enables the button after a status has been shown; GetLoginStateAsync has
                // already done so in its finally block.
                this.loginBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("用户登录时出错！", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disables the login button for the length of the call and re-enables it in finally,
        /// whether the call succeeds or throws.
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetLoginStateAsync(string state)
        {
            try
            {
                this.loginBtn.IsEnabled = false;
                // UserLogIn runs on a thread-pool thread. The lambda captures the state parameter,
                // so the status written by ref is the one put in the list. After the await,
                // execution resumes on the UI thread, so it can touch the button.
                var token = await System.Threading.Tasks.Task.Run(() =>
                {
                    return ServerSessionUtil.UserLogIn(ref state, false);
                });

                return new System.Collections.Generic.List<string> { state, token };
            }
            catch (Exception ex)
            {
                Logger.LogException(this.GetType().FullName, ex);
                throw ex;
            }
            finally
            {
                this.loginBtn.IsEnabled = true;
            }
        }

        private void ForgetPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            // The current email text, which may be empty, is passed to the handler.
            string text = this.emailBox?.Text;

            OnForgetPwdEvent?.Invoke(text);
        }

        private void RegisterBtn_Click(object sender, RoutedEventArgs e)
        {
            OnRegisterEvent?.Invoke();
        }

        private void ShowMessage(string message, int messageType)
        {
            // Type 0 shows red; any other value shows green.
            this.loginTips.Visibility = Visibility.Visible;
            this.loginTips.Text = message;
            if (messageType == 0)
            {
                this.loginTips.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                this.loginTips.Foreground = new SolidColorBrush(Colors.Green);
            }
        }
    }
}
