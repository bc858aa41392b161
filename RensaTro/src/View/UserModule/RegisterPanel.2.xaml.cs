/*
 * Drives the email-verification step of registration: edits to the email and code boxes enable or
 * disable the get-code and next-step buttons, the get-code click asks the server to send a code
 * and starts a one-second countdown, and the next-step click checks the code with the server.
 * Server status strings are turned into messages in one tips text block. When the code is
 * accepted, the email and the returned temporary token go into the shared User instance and the
 * set-password handler is raised. Going back to login raises the login event with the typed email.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for RegisterPanel.xaml>
    /// </summary>
    public partial class RegisterPanel : UserControl
    {
        /// <summary>
        /// Raised with the current email box text when the user goes back to login.
        /// </summary>
        public event LoginHandler OnLoginEvent;
        /// <summary>
        /// Invoked only after the server accepts the code, once User.Instance holds the email and
        /// temporary token.
        /// </summary>
        public SetPwdHandler OnSetPwdHandler;
        /// <summary>
        /// False while the countdown runs, so editing the email cannot turn the get-code button
        /// back on early; the timer sets it to true again when the countdown ends.
        /// </summary>
        private bool canGetVerifyCode = true;
        public RegisterPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }
        private void InitConfiguration()
        {
            // Both buttons start disabled because both boxes start empty; from here on the text
            // handlers decide.
            getVerifyCodeBtn.IsEnabled = false;
            nextStepBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            verifyBox.TextChanged += VerifyBox_TextChanged;
        } private void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit replaces an earlier error or success message with the grey hint.
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);
            string email = this.emailBox.Text;
            string verify = this.verifyBox.Text;
            // Next step needs both fields non-empty; a border thickness of zero marks the enabled
            // state and a one-unit border the disabled one.
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verify))
            {
                this.nextStepBtn.IsEnabled = true;
                this.nextStepBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.nextStepBtn.IsEnabled = false;
                this.nextStepBtn.BorderThickness = new Thickness(1);
            }
        }

        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);
            string email = this.emailBox.Text;
            string verify = this.verifyBox.Text;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verify))
            {
                this.nextStepBtn.IsEnabled = true;
                this.nextStepBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.nextStepBtn.IsEnabled = false;
                this.nextStepBtn.BorderThickness = new Thickness(1);
            }
            // The get-code button needs only an email, but stays off during a countdown even when
            // an email is typed.
            if (!string.IsNullOrEmpty(email) && this.canGetVerifyCode)
            {
                this.getVerifyCodeBtn.IsEnabled = true;
            }
            else
            {
                this.getVerifyCodeBtn.IsEnabled = false;
            }
        }

        private void GetVerifyCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            ServerHelp serverHelp = new ServerHelp();
            string addr = this.emailBox.Text;
            // The format is checked locally first, so a malformed address never reaches the
            // server.
            if (!Utils.IsMailFormat(addr))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }  string ret = serverHelp.GetVerifyCode(addr, 1);
            // Status 200 means the code was sent and 202 means the email is already registered; an
            // empty result, 201 or any other value shows the retry message.
            if (string.IsNullOrEmpty(ret))
            {
                ShowMessage("验证码获取失败，请重试!", 0);
                return;
            }
            switch (ret)
            {
                case "200":
                    ShowMessage("验证码已发送至您的邮箱!", 1);
                    this.StartTimer();
                    break;
                case "201":
                    ShowMessage("验证码获取失败，请重试!", 0);
                    break;
                case "202":
                    ShowMessage("该邮箱已注册!", 0);
                    break;
                default:
                    ShowMessage("验证码获取失败，请重试!", 0);
                    break;
            }
        } private void StartTimer()
        {
            // timeCount is captured by the tick lambda, so every tick updates the same variable:
            // the first tick shows 59s and the sixtieth shows 0s. The next tick takes it to -1,
            // stops the timer and restores the label, so the wait is about 61 seconds.
            this.getVerifyCodeBtn.IsEnabled = false;
            this.canGetVerifyCode = false;
            double timeCount = 60;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += (object sender, EventArgs e) =>
            {
                Action action = (() =>
                {
                    timeCount--;
                    if (timeCount < 0)
                    {
                        timer.Stop();
                        this.getVerifyCodeBtn.Content = "获取验证码";
                        // After the countdown the button is enabled only if an email is present,
                        // which matches the email handler's rule; canGetVerifyCode is reset in
                        // both branches.
                        if (!string.IsNullOrEmpty(this.emailBox.Text))
                        {
                            this.canGetVerifyCode = true;
                            this.getVerifyCodeBtn.IsEnabled = true;
                        }
                        else
                        {
                            this.canGetVerifyCode = true;
                            this.getVerifyCodeBtn.IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.getVerifyCodeBtn.Content = string.Format("{0}s", timeCount);
                    }
                });
                Application.Current.Dispatcher.Invoke(action);
            };
            timer.Start();
        }

        private void NextStepBtn_Click(object sender, RoutedEventArgs e)
        {
            string addr = this.emailBox.Text;
            string verify = this.verifyBox.Text;
            if (!Utils.IsMailFormat(addr))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }
            // Cleared before the server check, so any result other than 200 leaves no earlier
            // temporary token behind.
            User.Instance.tempToken = "";
            ServerHelp serverHelp = new ServerHelp();
            string ret = string.Empty;
            string token = serverHelp.CheckVerifyCode(addr, verify, ref ret);
            // An empty status and any unlisted code both show the generic error message.
            if (string.IsNullOrEmpty(ret))
            {
                ShowMessage("系统出错 ，请稍后重试!", 0);
                return;
            }
            switch (ret)
            {
                // Email and token are stored before the handler runs, so the next panel finds them
                // in User.Instance.
                case "200":
                    User.Instance.Email = addr;
                    User.Instance.tempToken = token;
                    this.OnSetPwdHandler?.Invoke();
                    break;
                case "201":
                    ShowMessage("邮箱不合法! 请重新输入!", 0);
                    break;
                case "202":
                    ShowMessage("验证码不存在!", 0);
                    break;
                case "203":
                    ShowMessage("验证码已过期,请重新获取!", 0);
                    break;
                case "205":
                    ShowMessage("验证码错误，请重新输入!", 0);
                    break;
                default:
                    ShowMessage("系统出错 ，请稍后重试!", 0);
                    break;
            }
        }

        /// <summary>
        /// Type 0 shows red for errors, 1 shows green for success, and any other value uses the
        /// grey hint colour.
        /// </summary>
        private void ShowMessage(string message, int messageType)
        {
            this.tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else if (messageType == 1)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            else
            {
                this.tipsTextBlock.Foreground = Utils.BrushFromRgbStr("#8E8E8E");
            }
        }

        private void ReturnLog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnLoginEvent?.Invoke(this.emailBox.Text);
        }

        private void BorderClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        public delegate void LoginHandler(string email);
        public delegate void SetPwdHandler();
    }
}
