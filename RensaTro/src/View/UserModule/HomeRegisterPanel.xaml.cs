/*
 * First registration step: the user enters an email, requests a verification code, types it in,
 * and the next step checks it with the server. The get-code button is governed by both the email
 * text and canGetVerifyCode. StartTimer clears that flag for a countdown and the tick handler sets
 * it again, so typing cannot re-enable the button mid-countdown. The next-step button needs both
 * fields filled. When the server confirms the code with "200", the email and the returned
 * temporary token are stored on User.Instance and OnSetPwdEvent is raised for the next step.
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
    /// HomeRegisterPanel.xaml 的交互逻辑
    /// </summary>
    public partial class HomeRegisterPanel : UserControl
    {
        /// <summary>
        /// Delegate for OnLoginEvent, raised when the login button is clicked.
        /// </summary>
        public delegate void LoginEvent();
        /// <summary>
        /// Delegate for OnSetPwdEvent, raised only after the verification code is accepted.
        /// </summary>
        public delegate void SetPwdEvent();

        public event LoginEvent OnLoginEvent;
        public event SetPwdEvent OnSetPwdEvent;

        /// <summary>
        /// False only while a countdown runs; EmailBox_TextChanged reads it so edits cannot enable
        /// the get-code button early.
        /// </summary>
        private bool canGetVerifyCode = true;

        public HomeRegisterPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        /// <summary>
        /// 初始化按钮的点击状态
        /// </summary>
        private void InitConfiguration()
        {
            // Both buttons start disabled because both boxes start empty.
            getVerifyCodeBtn.IsEnabled = false;
            nextStepBtn.IsEnabled = false;
            emailBox.TextChanged += new TextChangedEventHandler(EmailBox_TextChanged);
            verifyBox.TextChanged += new TextChangedEventHandler(VerifyBox_TextChanged);
        }

        private void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Type 2 restores the grey hint, replacing any earlier red or green result as soon as
            // the user edits.
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);
            //控制是否可点击下一步按钮
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            // Whitespace counts as text, so a single space in each box enables next step.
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
        }

        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same hint reset and next-step rule as VerifyBox_TextChanged; only the email box also
            // controls the get-code button.
            ShowMessage("为了隐私安全，我们需要验证该邮箱是否由你本人使用", 2);
            //控制是否可点击下一步按钮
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
            //控制是否可点击获取验证码按钮
            if (!string.IsNullOrEmpty(email) && canGetVerifyCode)
            {
                getVerifyCodeBtn.IsEnabled = true;
            }
            else
            {
                getVerifyCodeBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetVerifyCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The format is checked locally first, so a malformed address never reaches the
            // server.
            string email = emailBox.Text;
            //验证邮箱格式
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }
            //向服务器发验证码
            ServerHelp serverHelp = new ServerHelp();
            // An empty result is treated as a failed request; any other reply is matched as a
            // status code.
            string message = serverHelp.GetVerifyCode(email, 1);
            if (string.IsNullOrEmpty(message))
            {
                ShowMessage("验证码获取失败，请重试!", 0);
                return;
            }
            switch (message)
            {
                case "200":
                    ShowMessage("验证码获取成功!", 1);
                    //点击获取验证码，需要等待60s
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

        /// <summary>
        /// 获取验证码等待状态
        /// </summary>
        private void StartTimer()
        {
            // Disabling the button here also keeps it from being clicked again, so a second timer
            // is not started during a countdown.
            getVerifyCodeBtn.IsEnabled = false;
            canGetVerifyCode = false;
            // Captured by the tick closure. The first tick after one second shows "59s" and the
            // sixtieth shows "0s". The sixty-first tick drops it to -1, stops the timer and
            // restores the label, so the wait is about 61 seconds.
            double timeCount = 60;
            DispatcherTimer timer = new DispatcherTimer();  //创建定时对象
            // Hours, minutes, seconds: a one-second interval.
            timer.Interval = new TimeSpan(0, 0, 1);  //定义时间单位
            timer.Tick += delegate (object sender, EventArgs e)
            {
                // A DispatcherTimer created on the UI thread raises Tick on that thread, so this
                // Invoke runs the update synchronously.
                Application.Current.Dispatcher.Invoke(() => {
                    timeCount -= 1;
                    if (timeCount >= 0)
                    {
                        getVerifyCodeBtn.Content = string.Format("{0}s", timeCount);
                    }
                    else
                    {
                        // The closure captures timer itself so it can stop itself; without this it
                        // would keep ticking with negative counts.
                        timer.Stop();
                        getVerifyCodeBtn.Content = "获取验证码";
                        // The flag is reset in both branches, but the button is re-enabled only if
                        // an email is present. Otherwise the next email edit enables it.
                        if (!string.IsNullOrEmpty(emailBox.Text))
                        {
                            canGetVerifyCode = true;
                            getVerifyCodeBtn.IsEnabled = true;
                        }
                        else
                        {
                            canGetVerifyCode = true;
                            getVerifyCodeBtn.IsEnabled = false;
                        }
                    }
                });
            };
            timer.Start();  //启动计时器
        }

        private void NextStepBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only when both fields are non-empty, but the email format
            // still has to be checked here.
            string email = emailBox.Text;
            string verifyCode = verifyBox.Text;
            //验证邮箱格式
            if (!Utils.IsMailFormat(email))
            {
                ShowMessage("邮箱格式输入错误，请重新输入!", 0);
                return;
            }
            // Cleared before the check so a failed attempt does not leave an earlier token on
            // User.Instance.
            User.Instance.tempToken = "";

            //向服务器端请求验证码是否存在
            ServerHelp serverHelp = new ServerHelp();
            string messageCode = string.Empty;
            // The returned token is used only when messageCode is "200".
            string tempToken = serverHelp.CheckVerifyCode(email, verifyCode, ref messageCode);
            if (!string.IsNullOrEmpty(messageCode))
            {
                switch (messageCode)
                {
                    case "201"://邮箱不合法
                        ShowMessage("邮箱不合法! 请重新输入!", 0);
                        break;
                    case "202"://验证码不存在
                        ShowMessage("验证码不存在!", 0);
                        break;
                    case "203"://验证码已过期
                        ShowMessage("验证码已过期,请重新获取!", 0);
                        break;
                    case "205"://验证码错误
                        ShowMessage("验证码错误，请重新输入!", 0);
                        break;
                    case "200":
                        // Email and token are stored before OnSetPwdEvent fires, so subscribers
                        // can read them from User.Instance.
                        User.Instance.Email = email;
                        User.Instance.tempToken = tempToken;
                        OnSetPwdEvent?.Invoke();
                        break;
                    default:
                        ShowMessage("系统出错 ，请稍后重试!", 0);
                        break;
                }
            }
            else
            {
                // An empty code is treated the same as an unknown one.
                ShowMessage("系统出错 ，请稍后重试!", 0);
            }
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            OnLoginEvent?.Invoke();
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageType">0：错误提示 1：正确提示</param>
        private void ShowMessage(string message, int messageType)
        {
            // Unlike the other panels' versions, this one never changes Visibility. Type 0 is red,
            // 1 is green, and any other value (2 here) is the grey parsed from "#8E8E8E".
            tipsTextBlock.Text = message;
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
    }
}
