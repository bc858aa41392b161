/*
 * Change-password panel. It takes the old password and two copies of the new one, and enables
 * confirm only when all three are non-empty. Confirm checks that the two new entries match, writes
 * both passwords onto User.Instance and calls ServerHelp.ChangePassword. The returned status code
 * picks a tip message, or on 200 reports success. OnModifyPwdEvent tells the host of success, and
 * the back button raises OnLoginEvent.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using MM.UI.Commons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeModifyPwdPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeModifyPwdPanel : UserControl
    {
        public event ModifyPwdEvent OnModifyPwdEvent;
        public delegate void ModifyPwdEvent();

        public event LoginEvent OnLoginEvent;
        public delegate void LoginEvent();

        public HomeModifyPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }
        private void InitConfiguration()
        {
            // The tip is hidden at start and on every password edit; only ShowMessage makes it
            // visible.
            this.tipsTextBlock.Visibility = Visibility.Collapsed;
            this.confirmBtn.IsEnabled = false;

            this.oldPwdBox.PasswordChanged += OldPwdBox_PasswordChanged;
            this.newPwdBox1.PasswordChanged += NewPwdBox1_PasswordChanged;
            this.newPwdBox2.PasswordChanged += NewPwdBox2_PasswordChanged;
        }

        private void OldPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = this.oldPwdBox.Password;
            string newPwd1 = this.newPwdBox1.Password;
            string newPwd2 = this.newPwdBox2.Password;
            // All three handlers apply this same rule, so the button state matches whichever box
            // changed last.
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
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

        private void NewPwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = this.oldPwdBox.Password;
            string newPwd1 = this.newPwdBox1.Password;
            string newPwd2 = this.newPwdBox2.Password;
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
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


        private void NewPwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = this.oldPwdBox.Password;
            string newPwd1 = this.newPwdBox1.Password;
            string newPwd2 = this.newPwdBox2.Password;
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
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
            string oldPwd = this.oldPwdBox.Password;
            string newPwd1 = this.newPwdBox1.Password;
            string newPwd2 = this.newPwdBox2.Password;
            // The comparison is exact and case-sensitive. A mismatch stops here, with no server
            // call and nothing stored.
            if (!newPwd1.Equals(newPwd2))
            {
                ShowMessage("两次密码输入不一致，请重新输入!", 0);
                return;
            }
            // ChangePassword is given only the error code by ref. The old and new passwords are
            // put on the shared user just before the call, and they stay there whatever the
            // result.
            User.Instance.oldPassword = oldPwd;
            User.Instance.Password = newPwd1;
            ServerHelp http = new ServerHelp();
            string errCode = string.Empty;
            http.ChangePassword(ref errCode);
            // An empty errCode means no status came back, and it is shown as a plain failure.
            if (!string.IsNullOrEmpty(errCode))
            {
                switch (errCode)
                {
                    case "200":
                        MMMessageBox.Show(LanguageHelper.GetValue("PasswordResetSuccess"), 1500);
                        // On success the user is marked online before the host is notified.
                        User.Instance.isOnline = true;
                        OnModifyPwdEvent?.Invoke();
                        break;
                    case "201":
                        ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                        break;
                    case "202":
                        ShowMessage(LanguageHelper.GetValue("OldPasswordsWrong"), 0);
                        break;
                    case "203":
                        ShowMessage(LanguageHelper.GetValue("EmailNotRegistered"), 0);
                        break;
                    default:
                        ShowMessage(LanguageHelper.GetValue("PasswordChangeFailed"), 0);
                        break;
                }
            }
            else
            {
                ShowMessage(LanguageHelper.GetValue("PasswordChangeFailed"), 0);
            }
        }

        private void ShowMessage(string message, int messageType)
        {
            this.tipsTextBlock.Visibility = Visibility.Visible;
            this.tipsTextBlock.Text = message;
            // Type 0 shows red; any other value shows green.
            if (messageType == 0)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
        }

        private void RtnBtn_Click(object sender, RoutedEventArgs e)
        {
            OnLoginEvent?.Invoke();
        }
    }
}
