/*
 * Runs a password-reset step: the user enters an email, requests a verification code, and submits
 * that code to get a temporary token. Text-change handlers enable the next-step button only while
 * both boxes have text. They enable the get-code button only while the email box has text and no
 * countdown is running. After a successful request, a 60-second countdown blocks repeat requests
 * through canGetVerifyCode. Submitting checks the mail format and asks ServerHelp to verify the
 * code. On the success code, it stores the email and token on the User singleton and then invokes
 * OnSetPwdHandler. OnReturnLogHandler hands the current email text back to the host.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    public partial class ForgetPwdPanel : UserControl
    {
        public delegate void PanelHandler();
        public delegate void PanelwithStringHandler(string str);

        /// <summary>
        /// These are plain public delegate fields, not events, so a host assigns the single handler
        /// directly and can overwrite it.
        /// </summary>
        public ForgetPwdPanel.PanelHandler OnSetPwdHandler;
        public ForgetPwdPanel.PanelwithStringHandler OnReturnLogHandler;

        /// <summary>
        /// False only while the countdown runs. EmailBox_TextChanged checks it, so typing cannot
        /// re-enable the button mid-countdown.
        /// </summary>
        bool canGetVerifyCode = true;

        public ForgetPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        void InitConfiguration()
        {
            // Both buttons start disabled until a text-change handler sees the needed input.
            getVerifyCodeBtn.IsEnabled = false;
            nextStepBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            verifyBox.TextChanged += VerifyBox_TextChanged;
        }

        public void UpdateUserInfo()
        {
            var user = User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                this.emailBox.Text = user.Email;
            }
        }

        void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit resets the tip to the grey prompt, which clears an earlier error or success
            // message.
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);

            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode))
            {
                nextStepBtn.IsEnabled = true;
                // Thickness 0 when enabled and 1 when disabled gives the button a distinct look in
                // each state.
                nextStepBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                nextStepBtn.IsEnabled = false;
                nextStepBtn.BorderThickness = new Thickness(1);
            }
        }
        void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);

            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode))
            {
                nextStepBtn.IsEnabled = true;
                nextStepBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                nextStepBtn.IsEnabled = false;
                nextStepBtn.BorderThickness = new Thickness(1);
            }

            // Both conditions must hold. An empty email, or a countdown in progress, keeps the
            // button disabled.
            if (!string.IsNullOrEmpty(email) && canGetVerifyCode)
            {
                getVerifyCodeBtn.IsEnabled = true;
            }
            else
            {
                getVerifyCodeBtn.IsEnabled = false;
            }
        }

        void GetVerifyCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            string email = emailBox.Text;
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }

            var serverHelp = new ServerHelp();
            // An empty state code falls through to the failure message here. The codes 201 and 202
            // and any unknown code also show errors, and only 200 starts the countdown.
            string stateCode = serverHelp.GetVerifyCode(email, 2);
            if (string.IsNullOrEmpty(stateCode))
            {
                ShowMessage("验证码获取失败，请重试!", 0);
                return;
            }
            switch (stateCode)
            {
                case "200":
                    ShowMessage("验证码获取成功!", 1);
                    StartTimer();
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
        }

        void StartTimer()
        {
            getVerifyCodeBtn.IsEnabled = false;
            canGetVerifyCode = false;
            // The count drops by one per one-second tick. Ticks 1 to 60 show 59s down to 0s. Tick
            // 61 takes the count to -1, stops the timer and restores the label, so the button
            // stays locked for about 61 seconds.
            double timeCount = 60;
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);

            // The lambda captures this call's own timer and timeCount, so stopping affects only
            // this countdown.
            timer.Tick += (object sender, EventArgs e) =>
            {
                Action action = new Action(() =>
                {
                    timeCount--;
                    if (timeCount >= 0)
                    {
                        getVerifyCodeBtn.Content = string.Format("{0}s", timeCount);
                    }
                    else
                    {
                        timer.Stop();
                        getVerifyCodeBtn.Content = "获取验证码";
                        // canGetVerifyCode is reset in both branches. The button is enabled only
                        // if an email is present, which matches EmailBox_TextChanged's rule.
                        if (!string.IsNullOrEmpty(this.emailBox.Text))
                        {
                            this.canGetVerifyCode = true;
                            getVerifyCodeBtn.IsEnabled = true;
                        }
                        else
                        {
                            this.canGetVerifyCode = true;
                            getVerifyCodeBtn.IsEnabled = false;
                        }
                    }
                });
                Application.Current.Dispatcher.Invoke(action);
            };
            timer.Start();
        }

        void NextStepBtn_Click(object sender, RoutedEventArgs e)
        {
            string email = emailBox.Text;
            string verifyCode = this.verifyBox.Text;

            // The code itself is not checked locally. The button can only be clicked once the
            // verify box has text.
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }
            // The token is cleared before the request, so any outcome other than 200 leaves no
            // earlier token behind.
            User.Instance.tempToken = "";

            var serverHelp = new ServerHelp();
            string resultCode = string.Empty;
            var token = serverHelp.CheckVerifyCode(email, verifyCode, ref resultCode);

            // An empty result code gets the generic system-error message, the same as unknown
            // codes.
            if (!string.IsNullOrEmpty(resultCode))
            {
                switch (resultCode)
                {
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
                    case "200":
                        // Email and tempToken are set before the handler runs, so the next step
                        // can read them from User.Instance.
                        User.Instance.Email = email;
                        User.Instance.tempToken = token;
                        OnSetPwdHandler?.Invoke();
                        break;
                    default:
                        ShowMessage("系统出错 ，请稍后重试!", 0);
                        break;
                }
            }
            else
            {
                ShowMessage("系统出错 ，请稍后重试!", 0);
            }
        }

        /// <summary>
        /// messageType 0 shows red, 1 shows green, and any other value shows grey.
        /// </summary>
        void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Text = message;
            if (messageType == 0)
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            else if (messageType == 1)
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            else this.tipsTextBlock.Foreground = Utils.BrushFromRgbStr("#8E8E8E");
        }

        void ReturnLog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the email box text as it stands, which may be empty.
            OnReturnLogHandler?.Invoke(emailBox.Text);
        }
    }
}
