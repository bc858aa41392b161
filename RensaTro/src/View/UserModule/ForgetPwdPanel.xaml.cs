/*
 * Password-recovery panel: the user enters an email, requests a verification code, and then
 * submits the code to get a temporary token. Both text boxes re-check on every change whether the
 * buttons may be enabled, while canGetVerifyCode and a one-second DispatcherTimer enforce a
 * cooldown between code requests. Success and navigation go to the host through the two public
 * delegates, and every status is shown in one tip text block whose colour comes from ShowMessage.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// 忘记密码面板
    /// </summary>
    public partial class ForgetPwdPanel : UserControl
    {
        public delegate void PanelHandler();

        public delegate void PanelwithStringHandler(string str);

        /// <summary>
        /// 验证通过后进入设置密码
        /// </summary>
        public PanelHandler OnSetPwdHandler;

        /// <summary>
        /// 返回登录
        /// </summary>
        public PanelwithStringHandler OnReturnLogHandler;

        /// <summary>
        /// Shared by EmailBox_TextChanged and the cooldown timer; while false, typing in the email
        /// box cannot re-enable the request button.
        /// </summary>
        private bool canGetVerifyCode = true;

        /// <summary>
        /// 构造
        /// </summary>
        public ForgetPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        private void InitConfiguration()
        {
            // Both buttons start disabled until the text handlers find the needed input.
            getVerifyCodeBtn.IsEnabled = false;
            nextStepBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            verifyBox.TextChanged += VerifyBox_TextChanged;
        }

        /// <summary>
        /// 填入当前用户的邮箱
        /// </summary>
        public void UpdateUserInfo()
        {
            User user = User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                emailBox.Text = user.Email;
            }
        }

        private void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit resets the tip to the neutral grey prompt, clearing any earlier error.
            ShowMessage(LanguageHelper.GetValue("VerifyEmail"), 2);
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            bool canGoNext = !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode);
            nextStepBtn.IsEnabled = canGoNext;
            // The enabled button has no border and the disabled one a 1-pixel border.
            nextStepBtn.BorderThickness = new Thickness(canGoNext ? 0 : 1);
        }

        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowMessage(LanguageHelper.GetValue("VerifyEmail"), 2);
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            bool canGoNext = !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode);
            nextStepBtn.IsEnabled = canGoNext;
            nextStepBtn.BorderThickness = new Thickness(canGoNext ? 0 : 1);

            // Unlike the verify box handler, this one also gates the code request button on a
            // non-empty email and on the cooldown.
            getVerifyCodeBtn.IsEnabled = !string.IsNullOrEmpty(email) && canGetVerifyCode;
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        private void GetVerifyCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            string email = emailBox.Text;
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                return;
            }

            // Server reply: "200" starts the cooldown, "202" shows the already-registered message,
            // and an empty or any other value shows the failure message.
            string result = new ServerHelp().GetVerifyCode(email, 2);
            if (string.IsNullOrEmpty(result))
            {
                ShowMessage(LanguageHelper.GetValue("FailedGetVerificationCode"), 0);
                return;
            }

            switch (result)
            {
                case "200":
                    ShowMessage(LanguageHelper.GetValue("VerificationCodeSuccess"), 1);
                    StartTimer();
                    break;
                case "202":
                    ShowMessage(LanguageHelper.GetValue("MailboxHasBeenRegistered"), 0);
                    break;
                default:
                    ShowMessage(LanguageHelper.GetValue("FailedGetVerificationCode"), 0);
                    break;
            }
        }

        /// <summary>
        /// 60秒后才能再次获取验证码
        /// </summary>
        private void StartTimer()
        {
            getVerifyCodeBtn.IsEnabled = false;
            canGetVerifyCode = false;
            // Cooldown trace: ticks 1 to 60 show "59s" down to "0s", and on tick 61 the count
            // reaches -1, so the timer stops and the button label comes back, about 61 seconds in
            // all.
            double timeCount = 60;
            DispatcherTimer timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            timer.Tick += (sender, e) =>
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    timeCount--;
                    if (timeCount >= 0)
                    {
                        getVerifyCodeBtn.Content = $"{timeCount}s";
                        return;
                    }

                    timer.Stop();
                    getVerifyCodeBtn.Content = LanguageHelper.GetValue("GetVerificationCode");
                    canGetVerifyCode = true;
                    // Re-enables the button only if an email is still entered.
                    getVerifyCodeBtn.IsEnabled = !string.IsNullOrEmpty(emailBox.Text);
                });
            };
            timer.Start();
        }

        /// <summary>
        /// 校验验证码并进入下一步
        /// </summary>
        private void NextStepBtn_Click(object sender, RoutedEventArgs e)
        {
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                return;
            }

            // Cleared first so that any failed check leaves no earlier token behind.
            User.Instance.tempToken = "";
            ServerHelp serverHelp = new ServerHelp();
            string code = string.Empty;
            // The returned token is only stored when the reply code set through ref is "200"; an
            // empty code is treated as a system error.
            string token = serverHelp.CheckVerifyCode(email, verifyCode, ref code);
            if (string.IsNullOrEmpty(code))
            {
                ShowMessage(LanguageHelper.GetValue("SystemError"), 0);
                return;
            }

            switch (code)
            {
                case "200":
                    User.Instance.Email = email;
                    User.Instance.tempToken = token;
                    // Stores the email and token on the shared User before the host moves on to
                    // setting the password.
                    OnSetPwdHandler?.Invoke();
                    break;
                case "201":
                    ShowMessage(LanguageHelper.GetValue("EmailInvalid"), 0);
                    break;
                case "202":
                    ShowMessage(LanguageHelper.GetValue("VerificationCodeNotExist"), 0);
                    break;
                case "203":
                    ShowMessage(LanguageHelper.GetValue("VerificationCodeExpired"), 0);
                    break;
                case "205":
                    ShowMessage(LanguageHelper.GetValue("IncorrectVerificationCode"), 0);
                    break;
                default:
                    ShowMessage(LanguageHelper.GetValue("SystemError"), 0);
                    break;
            }
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="messageType">0 错误, 1 成功, 其他为普通提示</param>
        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Text = message;
            // 0 is red, 1 is green, and any other value, e.g. the 2 used by the text handlers, is
            // grey.
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else if (messageType == 1)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
            else
            {
                tipsTextBlock.Foreground = Utils.BrushFromRgbStr("#8E8E8E");
            }
        }

        private void ReturnLog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the email box's current text, which may be empty, back to the host.
            OnReturnLogHandler?.Invoke(emailBox.Text);
        }
    }
}
