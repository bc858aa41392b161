/*
 * Lets a signed-in user change their password. The confirm button is enabled only while all three
 * password boxes have text. On confirm, the code first checks that the two new entries match. It
 * then stores the old and new passwords on the shared User.Instance and calls
 * ServerHelp.ChangePassword, which returns a status code through a ref string. That code decides
 * whether an inline error appears or OnModifyPwdEvent is raised. The return button only raises
 * OnLoginEvent, leaving navigation to whoever subscribes.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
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
        /// <summary>
        /// Parameterless delegate for OnLoginEvent; this control only signals, and subscribers
        /// decide what happens next.
        /// </summary>
        public delegate void LoginEvent();

        public delegate void ModifyPwdEvent();

        /// <summary>
        /// Raised by RtnBtn_Click; the null-conditional invoke means nothing happens when no one
        /// has subscribed.
        /// </summary>
        public event LoginEvent OnLoginEvent;

        /// <summary>
        /// Raised only after the server answers "200" and User.Instance.isOnline has been set.
        /// </summary>
        public event ModifyPwdEvent OnModifyPwdEvent;

        public HomeModifyPwdPanel()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it uses the named elements that
            // InitializeComponent creates.
            InitConfiguration();
        }

        private void InitConfiguration()
        {
            // Starting state: no tip is shown and confirm stays disabled until all three boxes are
            // filled.
            tipsTextBlock.Visibility = Visibility.Collapsed;
            confirmBtn.IsEnabled = false;

            // All three handlers recompute the same rule from every box, so the button state is
            // right whichever box changes last.
            oldPwdBox.PasswordChanged += new RoutedEventHandler(OldPwdBox_PasswordChanged);
            newPwdBox1.PasswordChanged += new RoutedEventHandler(NewPwdBox1_PasswordChanged);
            newPwdBox2.PasswordChanged += new RoutedEventHandler(NewPwdBox2_PasswordChanged);
        }

        /// <summary>
        /// 输入框输入文字变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OldPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit hides the previous error so it does not linger next to corrected input.
            tipsTextBlock.Visibility = Visibility.Collapsed;
            //控制是否可点击确定按钮
            string oldPwd = oldPwdBox.Password;
            string newPwd = newPwdBox1.Password;
            string newPwdDouble = newPwdBox2.Password;
            // PasswordBox.Password is an empty string when the box is empty; whitespace counts as
            // content, so a single space is enough to enable confirm.
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd) && !string.IsNullOrEmpty(newPwdDouble))
            {
                confirmBtn.IsEnabled = true;
                // Border 0 while enabled and 1 while disabled gives a visual cue alongside
                // IsEnabled.
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// Same enable rule as OldPwdBox_PasswordChanged, run when the first new-password box
        /// changes.
        /// </summary>
        private void NewPwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            //控制是否可点击确定按钮
            string oldPwd = oldPwdBox.Password;
            string newPwd = newPwdBox1.Password;
            string newPwdDouble = newPwdBox2.Password;
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd) && !string.IsNullOrEmpty(newPwdDouble))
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

        /// <summary>
        /// Same enable rule, run when the repeat new-password box changes.
        /// </summary>
        private void NewPwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            //控制是否可点击确定按钮
            string oldPwd = oldPwdBox.Password;
            string newPwd = newPwdBox1.Password;
            string newPwdDouble = newPwdBox2.Password;
            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd) && !string.IsNullOrEmpty(newPwdDouble))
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
            // Confirm can only be clicked when all three values are non-empty, so no null or empty
            // check is needed here.
            string oldPwd = oldPwdBox.Password;
            string newPwd = newPwdBox1.Password;
            string newPwdDouble = newPwdBox2.Password;

            //验证两次密码不一致
            if (!newPwd.Equals(newPwdDouble))
            {
                ShowMessage("两次密码输入不一致，请重新输入!", 0);
                return;
            }

            //将新用户密码保存到内存
            User.Instance.oldPassword = oldPwd;
            // Both passwords stay on User.Instance even if the server rejects the change, because
            // nothing below resets them.
            User.Instance.Password = newPwd;
            ServerHelp serverHelp = new ServerHelp();
            string messageCode = string.Empty;
            // The status comes back through messageCode; if it is still empty after the call, no
            // code was received.
            serverHelp.ChangePassword(ref messageCode);
            if (!string.IsNullOrEmpty(messageCode))
            {
                switch (messageCode)
                {
                    case "200":
                        //密码修改成功
                        MM.UI.Commons.MMMessageBox.Show("密码修改成功!");
                        // Marked online only on success; every other code leaves isOnline
                        // unchanged.
                        User.Instance.isOnline = true;
                        OnModifyPwdEvent?.Invoke();
                        break;
                    case "201"://邮箱格式不正确
                        ShowMessage("邮箱格式不正确，请重新输入!", 0);
                        break;
                    case "202"://原密码输入错误
                        ShowMessage("原密码输入错误!", 0);
                        break;
                    case "203"://该邮箱未注册
                        ShowMessage("该邮箱未注册!", 0);
                        break;
                    default:
                        // Any code not listed gets the same generic retry message as an empty
                        // response.
                        ShowMessage("密码修改失败，请稍后重试!", 0);
                        break;
                }
            }
            else
            {
                // An empty code is handled the same way as an unknown one.
                ShowMessage("密码修改失败，请稍后重试!", 0);
            }
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageType">0：错误提示 1：正确提示</param>
        private void ShowMessage(string message, int messageType)
        {
            // Type 0 shows red and any other value shows green; this file only ever passes 0.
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
            // Performs no validation or cleanup; it only signals the subscriber.
            OnLoginEvent?.Invoke();
        }
    }
}
