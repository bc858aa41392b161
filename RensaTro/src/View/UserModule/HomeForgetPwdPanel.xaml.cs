/*
 * Forgot-password panel. The user enters an email and requests a verification code, then sends
 * email and code to get a temporary token before going on to set a password. Text-change handlers
 * decide when the two buttons are enabled. A 60-second countdown blocks repeat requests through
 * the canGetVerifyCode flag, and ShowMessage colours the tip line by outcome. Success is handed to
 * the host through OnSetPwdEvent, and the back button raises OnLoginEvent.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// HomeForgetPwdPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeForgetPwdPanel : UserControl
    {
        /// <summary>
        /// Cleared while the resend countdown runs, so EmailBox_TextChanged cannot re-enable the
        /// request button before the countdown ends.
        /// </summary>
        private bool canGetVerifyCode = true;//是否可以发送验证码



        public event SetPwdEvent OnSetPwdEvent;
        public delegate void SetPwdEvent();

        public event LoginEvent OnLoginEvent;
        public delegate void LoginEvent();

        public HomeForgetPwdPanel()
        {
            InitializeComponent();
            this.InitConfiguration();
        }

        private void InitConfiguration()
        {
            // Both buttons start disabled. Only the text-change handlers and the end of the
            // countdown enable them later.
            this.getVerifyCodeBtn.IsEnabled = false;
            this.nextStepBtn.IsEnabled = false;

            this.emailBox.TextChanged += EmailBox_TextChanged;
            this.verifyBox.TextChanged += VerifyBox_TextChanged;
        }

        public void UpdateUserInfo()
        {
            var user = global::ELLEDEX.Constant.User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                this.emailBox.Text = user.Email;
            }
        }

        private void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit resets the tip line to the grey VerifyEmail hint (type 2), hiding an
            // earlier error or success message.
            ShowMessage(LanguageHelper.GetValue("VerifyEmail"), 2);
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            // Next is enabled only when both fields hold text; the email format is checked later,
            // on click.
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode))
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
            ShowMessage(LanguageHelper.GetValue("VerifyEmail"), 2);
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(verifyCode))
            {
                this.nextStepBtn.IsEnabled = true;
                this.nextStepBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                this.nextStepBtn.IsEnabled = false;
                this.nextStepBtn.BorderThickness = new Thickness(1);
            }

            // The code button depends only on the email field, and only while no countdown is
            // running.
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
            string email = this.emailBox.Text;
            // An email that fails Utils.IsMailFormat stops here, before any server call.
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                return;
            }

            ServerHelp http = new ServerHelp();
            // Returns a status string; null or empty is reported the same way as a failure code.
            string resultCode = http.GetVerifyCode(email, 2);
            if (string.IsNullOrEmpty(resultCode))
            {
                ShowMessage(LanguageHelper.GetValue("FailedGetVerificationCode"), 0);
                return;
            }
            switch (resultCode)
            {
                // Only status 200 starts the countdown; every other result leaves the button
                // usable for another try.
                case "200":
                    ShowMessage(LanguageHelper.GetValue("VerificationCodeSuccess"), 1);
                    StartTimer();
                    break;
                case "201":
                    ShowMessage(LanguageHelper.GetValue("FailedGetVerificationCode"), 0);
                    break;
                case "202":
                    ShowMessage(LanguageHelper.GetValue("MailboxHasBeenRegistered"), 0);
                    break;
                default:
                    ShowMessage(LanguageHelper.GetValue("FailedGetVerificationCode"), 0);
                    break;
            }
        }

        private void StartTimer()
        {
            this.getVerifyCodeBtn.IsEnabled = false;
            this.canGetVerifyCode = false;//禁止发送验证码
            // Counts down from 60. Tick 1 shows "59s" and tick 60 shows "0s"; tick 61 stops the
            // timer and restores the label, so the button stays locked for about 61 seconds.
            double timeCount = 60;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += (object sender, EventArgs e) =>
            {
                // The lambda captures timeCount and timer, so each countdown has its own counter.
                // A DispatcherTimer already ticks on the UI thread, and Invoke runs the update
                // there as well.
                Action action = () =>
                {
                    timeCount--;
                    if (timeCount >= 0)
                    {
                        this.getVerifyCodeBtn.Content = string.Format("{0}s", timeCount);
                    }
                    else
                    {
                        timer.Stop();
                        this.getVerifyCodeBtn.Content = LanguageHelper.GetValue("GetVerificationCode");
                        // canGetVerifyCode is reset in both branches. The button comes back only
                        // if the email box still has text; otherwise the next email edit enables
                        // it.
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
                };
                Application.Current?.Dispatcher.Invoke(action);
            };
            timer.Start();
        }

        private void NextStepBtn_Click(object sender, RoutedEventArgs e)
        {
            string email = this.emailBox.Text;
            string verifyCode = this.verifyBox.Text;
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                return;
            }

            // The temporary token is emptied first, so a failed check never leaves a token from an
            // earlier attempt.
            User.Instance.tempToken = "";
            ServerHelp http = new ServerHelp();
            string errCode = string.Empty;
            // The server status comes back through errCode. An empty errCode means no answer,
            // which falls through to SystemError below.
            string token = http.CheckVerifyCode(email, verifyCode, ref errCode);
            if (!string.IsNullOrEmpty(errCode))
            {
                switch (errCode)
                {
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
                    // Success is one case of errCode. The email and returned token are stored on
                    // the shared user before the host is told to show the set-password step.
                    case "200":
                        User.Instance.Email = email;
                        User.Instance.tempToken = token;
                        //指引到设置密码
                        OnSetPwdEvent?.Invoke();
                        break;
                    default:
                        ShowMessage(LanguageHelper.GetValue("SystemError"), 0);
                        break;
                }
            }
            else
            {
                ShowMessage(LanguageHelper.GetValue("SystemError"), 0);
            }
        }

        private void ShowMessage(string message, int messageType)
        {
            this.tipsTextBlock.Text = message;
            // Type 0 is red for errors, 1 is green for success, and any other value uses the grey
            // hint colour.
            if (messageType == 0)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else if (messageType == 1)
            {
                this.tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
            else
            {
                this.tipsTextBlock.Foreground = Utils.BrushFromRgbStr("#8E8E8E");
            }
        }
        private void RtnBtn_Click(object sender, RoutedEventArgs e)
        {
            OnLoginEvent?.Invoke();
        }
    }
}
