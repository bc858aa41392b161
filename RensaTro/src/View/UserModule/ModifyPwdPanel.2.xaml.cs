/*
 * Lets a user change their password. Three password boxes control whether the confirm button is
 * enabled. On confirm, the two new entries must match, then the old and new passwords are stored
 * on the shared User.Instance, the server helper is called, and its result code becomes either a
 * red tips line or a success dialog. Any edit to a box hides the tips line again. The host reacts
 * through two callbacks: one after a successful change and one when the return-to-login element is
 * pressed.
 */
using MM.UI.Commons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageBox = MM.UI.Commons.MMMessageBox;
using Server = ELLEDEX.Business.Model.Adapter.Server;


namespace RensaTro.View.UserModule
{
    /// <summary>
    /// ModifyPwdPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyPwdPanel : UserControl
    {
        /// <summary>
        /// Raised only after the server returns "200", right after the user is flagged online; a
        /// null handler is skipped.
        /// </summary>
        public ModifyPwdHandler OnModifyPwdHandler;
        /// <summary>
        /// Raised when the return-to-login element is pressed; the panel does nothing else on that
        /// press.
        /// </summary>
        public ModifyPwdHandler OnReturnLogHandler;

        public ModifyPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        /// <summary>
        /// Starts with the tip hidden and confirm disabled, so only the PasswordChanged handlers
        /// wired here can enable the button.
        /// </summary>
        private void InitConfiguration()
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            confirmBtn.IsEnabled = false;
            oldPwdBox.PasswordChanged += OldPwdBox_PasswordChanged;
            newPwdBox1.PasswordChanged += NewPwdBox1_PasswordChanged;
            newPwdBox2.PasswordChanged += NewPwdBox2_PasswordChanged;
        }

        /// <summary>
        /// Each of the three handlers runs the same check: confirm is enabled only when all three
        /// boxes are non-empty. For example, old and first new filled but second empty keeps it
        /// disabled. Whitespace counts as content.
        /// </summary>
        private void OldPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;

            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
            {
                confirmBtn.IsEnabled = true;
                // Border thickness follows the enabled state: 0 when enabled, 1 when disabled.
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void NewPwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;

            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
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

        private void NewPwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;

            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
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
            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            // The match is ordinal and case-sensitive; on a mismatch nothing reaches the server
            // and the stored passwords stay unchanged.
            if (!newPwd1.Equals(newPwd2))
            {
                ShowMessage("两次密码输入不一致，请重新输入!", 0);
                return;
            }

            // ChangePassword is given no passwords, only the result string by ref, so both values
            // are placed on the shared User.Instance before the call.
            ELLEDEX.Constant.User.Instance.oldPassword = oldPwd;
            ELLEDEX.Constant.User.Instance.Password = newPwd1;

            Server.ServerHelp serverHelp = new Server.ServerHelp();
            string result = string.Empty;
            serverHelp.ChangePassword(ref result);
            // An empty result and any code other than the four listed both end in the same generic
            // failure message.
            if (!string.IsNullOrEmpty(result))
            {
                switch (result)
                {
                    // Success uses a dialog instead of the tips line, then marks the user online
                    // before handing control to the host.
                    case "200":
                        MessageBox.Show("密码修改成功!");
                        ELLEDEX.Constant.User.Instance.isOnline = true;
                        OnModifyPwdHandler?.Invoke();
                        break;
                    case "201":
                        ShowMessage("邮箱格式不正确，请重新输入!", 0);
                        break;
                    case "202":
                        ShowMessage("旧密码输入错误!", 0);
                        break;
                    case "203":
                        ShowMessage("该邮箱未注册!", 0);
                        break;
                    default:
                        ShowMessage("密码修改失败，请稍后重试!", 0);
                        break;
                }
            }
            else
            {
                ShowMessage("密码修改失败，请稍后重试!", 0);
            }
        }

        /// <summary>
        /// A messageType of 0 paints the text red; any other value paints it green.
        /// </summary>
        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Visibility = Visibility.Visible;
            tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }

        private void ReturnLog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnReturnLogHandler?.Invoke();
        }

        public delegate void ModifyPwdHandler();
    }
}
