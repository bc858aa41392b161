/*
 * Takes a new password twice and, on confirm, either registers the account or resets its password,
 * depending on the type set through UpdateUserInfo (0 registers, any other value resets). The
 * confirm button is enabled only while both boxes hold text, and editing either box hides the tips
 * text. On server status 200 it shows a success box, marks the shared User instance online with
 * the returned token, clears the temporary token, updates the user log, raises the completion
 * handler and publishes the account-switched and login notifications. Any other status shows a red
 * message.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for SetPwdPanel.xaml

    /// </summary>
    public partial class SetPwdPanel : UserControl
    {
        public PanelHandler OnSetPwdComplete;
        public PanelHandler OnReturnLogin;
        /// <summary>
        /// Defaults to 0, meaning register, if UpdateUserInfo is not called before confirm.
        /// </summary>
        private int PasswordSetType;
        public SetPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }
        private void InitConfiguration()
        {
            // Stays hidden until ShowMessage makes it visible; every password edit hides it again.
            this.tipsTextBlock.Visibility = Visibility.Hidden;
            this.confirmBtn.IsEnabled = false;
            pwdBox1.PasswordChanged += PwdBox1_PasswordChanged;
            pwdBox2.PasswordChanged += PwdBox2_PasswordChanged;
        }

        public void UpdateUserInfo(int passwordSetType)
        {
            this.PasswordSetType = passwordSetType;
        }

        private void PwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tipsTextBlock.Visibility = Visibility.Hidden;
            string pwd1 = pwdBox1.Password;
            string pwd2 = pwdBox2.Password;
            // Enabled only when both boxes are non-empty, so confirm never runs with an empty
            // password.
            if (!string.IsNullOrEmpty(pwd1) && !string.IsNullOrEmpty(pwd2))
            {
                this.confirmBtn.IsEnabled = true;
                this.confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.confirmBtn.IsEnabled = false;
                this.confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void PwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tipsTextBlock.Visibility = Visibility.Hidden;
            string pwd1 = pwdBox1.Password;
            string pwd2 = pwdBox2.Password;
            if (!string.IsNullOrEmpty(pwd1) && !string.IsNullOrEmpty(pwd2))
            {
                this.confirmBtn.IsEnabled = true;
                this.confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.confirmBtn.IsEnabled = false;
                this.confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            string pwd1 = pwdBox1.Password;
            string pwd2 = pwdBox2.Password;
            // A mismatch is caught locally with no server call; for example "abc" against "abd"
            // stops here.
            if (!pwd1.Equals(pwd2))
            {
                ShowMessage("两次密码不一致，请重新输入!", 0);
                return;
            }
            // Neither server call receives the password, email or code as an argument. The shared
            // User instance holds the password set here, and the email and temporary token stored
            // during verification.
            User.Instance.Password = pwd1;
            string ret = string.Empty;
            ServerHelp serverHelp = new ServerHelp();
            string token = string.Empty;
            if (this.PasswordSetType == 0)
            {
                token = serverHelp.UserRegister(ref ret);
            }
            else
            {
                token = serverHelp.ResetPassword(ref ret);
            }
            // An empty status and any unlisted code both show the generic error message.
            if (string.IsNullOrEmpty(ret))
            {
                ShowMessage("系统出错，请稍后重试!", 0);
                return;
            }
            switch (ret)
            {
                case "200":
                    {
                        // Only a registration is recorded with the tracker; a reset just shows its
                        // message.
                        if (this.PasswordSetType == 0)
                        {
                            MMMessageBox.Show("注册成功!");
                            TrackManager.Instance.RecordRegister();
                        }
                        else
                        {
                            MMMessageBox.Show("密码重置成功!");
                        }
                        //本地登录成功应该写入configHelper
                        User.Instance.isOnline = true;
                        // The session fields are set first, so the log update, the completion
                        // handler and the published notifications all run after User.Instance
                        // holds the new token and online state.
                        User.Instance.token = token;
                        User.Instance.tempToken = "";
                        ConfigHelper.UpdateUserLog();
                        OnSetPwdComplete?.Invoke();
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Publish(true);
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(true);
                    }
                    break;
                case "201":
                    ShowMessage("邮箱不合法，请重新输入!", 0);
                    break;
                case "204":
                    ShowMessage("该邮箱已注册!", 0);
                    break;
                case "301":
                    ShowMessage("验证码已失效，请重新获取!", 0);
                    break;
                // Codes 302 and 303 show the same code-error message.
                case "302":
                    ShowMessage("验证码错误!", 0);
                    break;
                case "303":
                    ShowMessage("验证码错误!", 0);
                    break;
                default:
                    {
                        ShowMessage("系统出错，请稍后重试!", 0);
                        break;
                    }
            }
        }

        private void ShowMessage(string message, int messageType)
        {
            // Visibility is set here because the text block starts hidden and is hidden again on
            // every password edit.
            this.tipsTextBlock.Visibility = Visibility.Visible;
            this.tipsTextBlock.Text = message;
            // Type 0 shows red; any other value shows green.
            if (messageType == 0)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }

        private void ReturnLog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnReturnLogin?.Invoke();
        }

        public delegate void PanelHandler();
    }
}
