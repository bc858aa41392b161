/*
 * Logs a user in with an email and password. The server call runs on a background thread. On
 * success, it fills the User singleton with the token, the online flag and a display name. It then
 * saves the user configuration, publishes a Prism LoginNotify event and raises
 * OnLoginCompleteEvent. Change handlers on both inputs hide the tip and enable the login button
 * only while both fields have text. GetLoginStateAsync disables the button for the duration of the
 * call and returns the state code and token as a two-item list, which LoginBtn_Click splits again.
 * Other state codes produce inline tips or message boxes, and exceptions are logged and displayed.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    public partial class HomeLoginPanel : UserControl
    {
        public delegate void LoginCompleteEvent();
        public delegate void ForgetPwdEvent();
        public delegate void RegisterEvent();

        public event LoginCompleteEvent OnLoginCompleteEvent;
        public event ForgetPwdEvent OnForgetPwdEvent;
        public event RegisterEvent OnRegisterEvent;

        public HomeLoginPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        void InitConfiguration()
        {
            // Hidden, unlike Collapsed, keeps the tip's layout space reserved, so showing it does
            // not shift the panel.
            loginTips.Visibility = Visibility.Hidden;

            // The email box is prefilled from the stored user, which runs the change handler; the
            // button stays disabled until a password is typed.
            string email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email))
            {
                this.emailBox.Text = email;
            }

            loginBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            pwdBox.PasswordChanged += PwdBox_PasswordChanged;
        }

        public void UpdateUserInfo()
        {
            var user = User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                this.emailBox.Text = user.Email;
            }
        }

        void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            loginTips.Visibility = Visibility.Hidden;
            string email = emailBox.Text;
            string password = pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                loginBtn.IsEnabled = true;
                loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                loginBtn.IsEnabled = false;
                loginBtn.BorderThickness = new Thickness(1);
            }
        }

        void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            loginTips.Visibility = Visibility.Hidden;
            string email = emailBox.Text;
            string password = pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                loginBtn.IsEnabled = true;
                loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                loginBtn.IsEnabled = false;
                loginBtn.BorderThickness = new Thickness(1);
            }
        }

        async void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string email = emailBox.Text;
                string password = pwdBox.Password;

                if (!Utils.IsMailFormat(email))
                {
                    ShowMessage("邮箱格式错误，请重新输入!", 0);
                    return;
                }

                // The session is cleared before the new credentials are written. The login call
                // below receives only the state and a flag, not these values.
                User.Instance.LogOut();
                User.Instance.Email = email;
                User.Instance.Password = password;
                // state is passed by value, so the ref in GetLoginStateAsync updates only that
                // method's copy. The returned list carries the state back instead.
                string state = "";
                List<string> returnResult = new List<string>();


                try
                {
                    returnResult = await GetLoginStateAsync(state);
                }
                catch (Exception ex)
                {
                    Logger.LogException("用户登录时出错！", ex);
                    MessageBox.Show(ex.Message);
                    return;
                }

                // If the call threw, the method has already returned above.
                state = returnResult.FirstOrDefault();
                // The list holds [state, token], so FirstOrDefault gives the state and
                // LastOrDefault the token. A null state makes Equals throw into the outer catch.
                string loginToken = returnResult.LastOrDefault();
                // Only 200 leads to a logged-in session, and it also needs a non-empty token.
                if (state.Equals("200"))
                {
                    TrackManager.Instance.RecordLogin();
                    if (string.IsNullOrEmpty(loginToken))
                    {
                        MessageBox.Show("服务器数据异常");
                    }
                    else
                    {
                        User.Instance.token = loginToken;
                        User.Instance.isOnline = true;

                        // Regex.Split always returns at least one element. With no '@', the name
                        // is the whole email; otherwise it is the text before the first '@'.
                        string[] nameArray = Regex.Split(User.Instance.Email, @"@");
                        User.Instance.Name = nameArray.Length > 0 ? nameArray[0] : User.Instance.Email;
                        // For the shared account, the remembered credentials are cleared before
                        // UpdateUserLog saves the configuration.
                        if (User.Instance.Email == User.ShareEmail)
                        {
                            User.Instance.LastEmail = null;
                            User.Instance.LastPassword = null;
                        }


                        ConfigHelper.UpdateUserLog();

                        MMMessageBox.Show("登录成功！");
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(true);


                        if (OnLoginCompleteEvent != null)
                        {
                            OnLoginCompleteEvent();
                        }

                    }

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
                // The button is re-enabled after every non-exception outcome, including success.
                loginBtn.IsEnabled = true;

            }
            catch (Exception ex)
            {
                Logger.LogException("用户登录时出错！", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private async Task<List<string>> GetLoginStateAsync(string state)
        {
            try
            {
                // The button is disabled before the await, so further clicks cannot start a second
                // login until finally restores it.
                loginBtn.IsEnabled = false;
                // Task.Run keeps the UI thread free during the call. The ref writes into the
                // lambda's captured parameter, which is read back into the list.
                var loginToken = await Task.Run(() => ServerSessionUtil.UserLogIn(ref state, false));
                return new List<string>()
                    {
                        state, loginToken
                    };
            }
            catch (Exception ex)
            {
                Logger.LogException(this.GetType().FullName, ex);
                // Rethrows to LoginBtn_Click's inner catch, which logs the exception again, shows
                // its message and returns.
                throw ex;
            }
            finally
            {
                loginBtn.IsEnabled = true;
            }

        }

        void ForgetPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            OnForgetPwdEvent?.Invoke();
        }

        void RegisterBtn_Click(object sender, RoutedEventArgs e)
        {
            OnRegisterEvent?.Invoke();
        }

        void ShowMessage(string message, int messageType)
        {
            // Unlike the reset panels, there are only two colours: type 0 is red and every other
            // value is green.
            loginTips.Visibility = Visibility.Visible;
            loginTips.Text = message;
            if (messageType == 0)
                this.loginTips.Foreground = new SolidColorBrush(Colors.Red);
            else this.loginTips.Foreground = new SolidColorBrush(Colors.Green);
        }
    }
}
