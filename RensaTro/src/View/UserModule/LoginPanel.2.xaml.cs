/*
 * Lets a user sign in with email and password and, on success, sets up the shared User session and
 * tells the rest of the app. The login button is enabled only while both fields are non-empty. On
 * click the email format is checked, the current user is logged out and the credentials are sent
 * on a background task. The returned status picks the outcome: "200" with a token stores the
 * session, records the login, initializes cloud sync timing and publishes account-switch and
 * LoginNotify events, while "201", "202", "500" and other codes show inline tips or message boxes.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Message;
using RensaTro.Business.Logic;
using RensaTro.Business.Util;
using RensaTro.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// LoginPanel.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPanel : UserControl
    {
        public delegate void LoginHandler();
        /// <summary>
        /// OnLoginComplete and OnForgetPwdHandler are public delegate fields, not events, so
        /// assigning one with = replaces any earlier handler.
        /// </summary>
        public LoginHandler OnLoginComplete;

        public delegate void ForgetPwdHandler(string email);
        public ForgetPwdHandler OnForgetPwdHandler;

        public delegate void RegisterEvent(string email);
        public event RegisterEvent OnRegisterEvent;

        public LoginPanel()
        {
            InitializeComponent();


            InitConfiguration();
        }

        private void InitConfiguration()
        {
            // The inline tip starts hidden; ShowMessage reveals it and every edit to either field
            // hides it again.
            tipsTextBlock.Visibility = Visibility.Collapsed;

            // 暂时不保存账号密码
            string email = User.Instance.Email;
            // Prefills the email from the current User when one is known.
            if(!string.IsNullOrEmpty(email))
            {
                this.emailBox.Text = email;
            }

            // Disabled at start even with a prefilled email, because the password box begins
            // empty.
            this.loginBtn.IsEnabled = false;
            this.emailBox.TextChanged += new TextChangedEventHandler(EmailBox_TextChanged);
            this.pwdBox.PasswordChanged += new RoutedEventHandler(PwdBox_PasswordChanged);
        }

        public void UpdateUserInfo()
        {
            User user = User.Instance;

            if(!string.IsNullOrEmpty(user.Email))
            {
                this.emailBox.Text = user.Email;
            }
        }

        /// <summary>
        /// Same rule as EmailBox_TextChanged: the button is enabled with a borderless look only
        /// when both fields are non-empty, otherwise disabled with a 1-pixel border.
        /// </summary>
        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;

            string email = this.emailBox.Text;
            string pwd = this.pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(pwd))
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
            tipsTextBlock.Visibility = Visibility.Collapsed;

            string email = this.emailBox.Text;
            string pwd = this.pwdBox.Password;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(pwd))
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
                string email = this.emailBox.Text;
                string pwd = this.pwdBox.Password;
                // The format check runs before the current user is logged out, so a malformed
                // email leaves the existing session as it was.
                if (!Utils.IsMailFormat(email))
                {
                    ShowMessage("邮箱格式错误，请重新输入!", 0);
                    return;
                }

                // The account is captured before LogOut and compared below with the new email to
                // decide which switch event, if any, to publish.
                string oldAccount = ORMDataManager.GetInstance().UserAccount;

                User.Instance.LogOut();
                User.Instance.Email = email;
                User.Instance.Password = pwd;

                string state = "";
                List<string> state_token = new List<string>();
                try
                {
                    // On any exception the handler logs, shows the message and stops;
                    // GetLoginStateAsync's finally block has already re-enabled the button.
                    state_token = await GetLoginStateAsync(state);
                }
                catch (Exception exc)
                {
                    Logger.LogException("用户登录时出错！", exc);
                    MessageBox.Show(exc.Message);
                    return;
                }

                // The list is [state, token], so the first item is the status and the last is the
                // token.
                state = state_token.FirstOrDefault();
                string token = state_token.LastOrDefault();

                if (state.Equals("200"))
                {
                    // 保存登录账户
                    TrackManager.Instance.RecordLogin();
                    if (string.IsNullOrEmpty(token))
                    {
                        MessageBox.Show("服务器数据异常");
                    }
                    else
                    {
                        User.Instance.token = token;
                        User.Instance.isOnline = true;
                        // 暂时不保存账号密码
                        string[] split = Regex.Split(User.Instance.Email, "@");
                        User.Instance.Name = split.Length > 0 ? split[0] : User.Instance.Email;
                        if (User.Instance.Email == User.ShareEmail)
                        {
                            User.Instance.LastEmail = null;
                            User.Instance.LastPassword = null;
                        }
                        ConfigHelper.UpdateUserLog();
                        CloudData mgr = CloudData.ShareInstance();
                        // 初始化云同步时间
                        mgr.CloudSyncTimeInitial();
                        // 云同步时间间隔初始化
                        float cloudInterval = mgr.CloudTimeInterval;

                        MMMessageBox.Show("登录成功！");

                        if (string.IsNullOrEmpty(oldAccount) || oldAccount == "guest")
                        {
                            if (oldAccount != User.Instance.Email)
                            {
                                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Publish(true);
                            }
                        }
                        else if (oldAccount != User.Instance.Email)
                        {
                            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Publish(false);
                        }

                        // Direct listeners run first, then LoginNotify reaches subscribers such as
                        // HomeUserPanel, which starts the cloud download.
                        OnLoginComplete?.Invoke();
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(true);
                    }
                }
                else if (state.Equals("201")) // 用户不存在
                {
                    ShowMessage("用户不存在!", 0);
                }
                else if (state.Equals("202")) // 登录密码错误
                {
                    ShowMessage("密码错误!", 0);
                }
                else if (state.Equals("500")) // 访问接口异常
                {
                    MessageBox.Show("网络异常，请检查网络");
                }
                else
                {
                    MessageBox.Show("服务器数据异常");
                }
                // Re-enabled after every handled status, including those that showed an error.
                this.loginBtn.IsEnabled = true;
            }
            catch (Exception exc)
            {
                Logger.LogException("用户登录时出错！", exc);
                MessageBox.Show(exc.Message);
            }
        }
        public void ReloadData()
        {
        }

        /// <summary>
        /// The lambda captures the state argument and passes it by ref, so the status that
        /// UserLogIn writes comes back as the list's first item. The button is disabled for the
        /// call and re-enabled in finally, even when the exception is rethrown to LoginBtn_Click.
        /// </summary>
        private async Task<List<string>> GetLoginStateAsync(string state)
        {
            try
            {
                loginBtn.IsEnabled = false;

                // Task.Run keeps the blocking call off the UI thread, and the await resumes on the
                // WPF context, so the finally block can touch loginBtn.
                string token = await Task.Run(()=>ServerSessionUtil.UserLogIn(ref state, false));
                
                return new List<string> { state, token };
            }
            catch (Exception exc)
            {
                Logger.LogException(this.GetType().FullName, exc);
                throw exc;
            }
            finally
            {
                loginBtn.IsEnabled = true;
            }
        }

        private void ForgetPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            // Passes whatever is in the email box, which may be empty or malformed.
            OnForgetPwdHandler?.Invoke(this.emailBox.Text);
        }

        /// <summary>
        /// 展示消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="messageType">消息类型</param>
        private void ShowMessage(string message, int messageType)
        {
            this.tipsTextBlock.Visibility = Visibility.Visible;
            this.tipsTextBlock.Text = message;

            // 红色错误
            if (messageType == 0)
            {
                this.tipsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                // Any messageType other than 0 shows green.
                this.tipsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }

        private void registerTB_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hands the current email box text, unchecked, to the registration handler.
            OnRegisterEvent?.Invoke(this.emailBox.Text);
        }

        private void BorderClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
