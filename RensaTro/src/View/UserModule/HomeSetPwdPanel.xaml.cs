/*
 * Final step shared by registration and password reset. Two password boxes gate the confirm
 * button. UpdateUserInfo picks the mode before use, and the field's default of 0 means
 * registration. On confirm, the two entries must match. The password is then stored on
 * User.Instance, and either ServerHelp.UserRegister or ServerHelp.ResetPassword is called,
 * returning a token plus a status code through a ref string. On "200" the user is marked online
 * with the new token, the temporary token is cleared, the state is saved through
 * ConfigHelper.UpdateUserLog, OnSetPwdComplete fires and LoginNotify(true) is published.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeSetPwdPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeSetPwdPanel : UserControl
    {
        //0：注册 1：忘记密码
        int PasswordSetType;

        public delegate void LoginEvent();
        public delegate void SetPwdComplete();
        /// <summary>
        /// Raised by RtnBtn_Click; this control only signals.
        /// </summary>
        public event LoginEvent OnLoginEvent;
        /// <summary>
        /// Raised only on "200", just before LoginNotify(true) is published.
        /// </summary>
        public event SetPwdComplete OnSetPwdComplete;

        public HomeSetPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        private void InitConfiguration()
        {
            // Starting state: tip hidden and confirm disabled until both boxes have text.
            tipsTextBlock.Visibility = Visibility.Collapsed;
            confirmBtn.IsEnabled = false;
            pwdBox1.PasswordChanged += new RoutedEventHandler(PwdBox1_PasswordChanged);
            pwdBox2.PasswordChanged += new RoutedEventHandler(PwdBox2_PasswordChanged);
        }

        /// <summary>
        /// Only records the mode. Without this call the field stays 0 and confirm registers; any
        /// value other than 0 takes the reset path.
        /// </summary>
        public void UpdateUserInfo(int passwordSetType)
        {
            //passwordSetType 0：注册 1：忘记密码
            this.PasswordSetType = passwordSetType;
        }

        /// <summary>
        /// Both handlers apply the same rule from both boxes, so it does not matter which box
        /// changes last. Edits also hide the previous tip.
        /// </summary>
        private void PwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            //控制是否可点击确定按钮
            string firstPwd = pwdBox1.Password;
            string secondPwd = pwdBox2.Password;
            if (!string.IsNullOrEmpty(firstPwd) && !string.IsNullOrEmpty(secondPwd))
            {
                confirmBtn.IsEnabled = true;
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void PwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Same hide-and-enable rule, run when the repeat box changes.
            tipsTextBlock.Visibility = Visibility.Collapsed;
            //控制是否可点击确定按钮
            string firstPwd = pwdBox1.Password;
            string secondPwd = pwdBox2.Password;
            if (!string.IsNullOrEmpty(firstPwd) && !string.IsNullOrEmpty(secondPwd))
            {
                confirmBtn.IsEnabled = true;
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            string firstPwd = pwdBox1.Password;
            string secondPwd = pwdBox2.Password;

            //验证两次密码不一致
            if (!firstPwd.Equals(secondPwd))
            {
                ShowMessage("两次密码不一致，请重新输入!", 0);
                return;
            }

            //将用户密码保存到内存
            User.Instance.Password = firstPwd;
            // The password stored above stays on User.Instance even when the server rejects the
            // request.
            string messageCode = string.Empty;//POST请求后，token错误的情况
            ServerHelp serverHelp = new ServerHelp();
            string token = string.Empty;
            // 0 registers; every other value resets the password.
            if (PasswordSetType == 0)
            {
                token = serverHelp.UserRegister(ref messageCode);
            }
            else
            {
                token = serverHelp.ResetPassword(ref messageCode);
            }

            // With no code, the returned token is discarded and nothing on User.Instance except
            // Password changes.
            if (string.IsNullOrEmpty(messageCode))
            {
                ShowMessage("系统出错，请稍后重试!", 0);
                return;
            }

            switch (messageCode)
            {
                case "201"://邮箱不合法
                    ShowMessage("邮箱不合法，请重新输入!", 0);
                    break;
                case "204":
                    ShowMessage("该邮箱已注册!", 0);
                    break;
                case "301":
                    ShowMessage("验证码已失效，请重新获取!", 0);
                    break;
                case "302":
                    ShowMessage("验证码错误!", 0);
                    break;
                // "302" and "303" show the same message.
                case "303":
                    ShowMessage("验证码错误!", 0);
                    break;
                case "200":
                    if (PasswordSetType == 0)
                    {
                        MM.UI.Commons.MMMessageBox.Show("注册成功!");
                        // Only registrations are recorded by TrackManager; resets are not.
                        ELLEDEX.Tracker.Manager.TrackManager.Instance.RecordRegister();
                    }
                    else
                    {
                        MM.UI.Commons.MMMessageBox.Show("密码重置成功!");
                    }
                    // User state is updated and saved before the events fire, so subscribers
                    // already see the logged-in state.
                    User.Instance.isOnline = true;
                    User.Instance.token = token;
                    User.Instance.tempToken = "";
                    ConfigHelper.UpdateUserLog();

                    OnSetPwdComplete?.Invoke();
                    // Broadcast through the shared event aggregator, so listeners beyond this
                    // control's subscribers also learn of the login.
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(true);
                    break;
                default:
                    ShowMessage("系统出错，请稍后重试!", 0);
                    break;
            }
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageType">0：错误提示 1：正确提示</param>
        private void ShowMessage(string message, int messageType)
        {
            // Type 0 is red and anything else is green; this file only passes 0.
            tipsTextBlock.Visibility = Visibility.Visible;
            tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
        }

        private void RtnBtn_Click(object sender, RoutedEventArgs e)
        {
            // Performs no cleanup of the boxes or of User.Instance before signalling.
            OnLoginEvent?.Invoke();
        }
    }
}
