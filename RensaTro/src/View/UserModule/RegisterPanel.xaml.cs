/*
 * Code-behind for a WPF registration panel where the user enters an email, requests a verification
 * code, types the code and an optional inviter email, then moves to the next step. The two
 * TextChanged handlers decide when the buttons are enabled. A successful code request starts a
 * 60-tick countdown that clears canGetVerifyCode, which keeps the request button disabled until it
 * runs out. The next-step click re-validates the input, checks the code with the server, reports
 * start and outcome to the analytics upload, and on success stores the email, token and invite in
 * the shared User instance before invoking OnSetPwdHandler. All tips shown to the user go through
 * ShowMessage.
 */
using ELLEDEX.IncidentReporting;
using ELLEDEX.IncidentReporting.Operation;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// RegistPanel.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterPanel
    {
        /// <summary>
        /// OnSetPwdHandler is a public delegate field, not an event, so any holder can replace or
        /// invoke it; this class invokes it only after the server answers "200" to the code check.
        /// </summary>
        public delegate void SetPwdHandler();
        public SetPwdHandler OnSetPwdHandler;
        /// <summary>
        /// Passed unchanged as the last argument of every analytics upload in NextStepBtn_Click; it
        /// is an empty string unless a caller sets it.
        /// </summary>
        public string Source = "";
        public delegate void LoginHandler(string email);
        /// <summary>
        /// Raised from ReturnLog_MouseDown with the email text as currently typed, which may be
        /// empty.
        /// </summary>
        public event LoginHandler OnLoginEvent;
        public RegisterPanel()
        {
            InitializeComponent();
            // InitConfiguration must run after InitializeComponent, because it reads and wires the
            // named controls that InitializeComponent creates.
            InitConfiguration();
        }

        // 初始化配置
        
        private void InitConfiguration()
        {
            // Both buttons start disabled; only the TextChanged handlers below enable them once
            // the required boxes hold text.
            getVerifyCodeBtn.IsEnabled = false;
            nextStepBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            verifyBox.TextChanged += VerifyBox_TextChanged;
            //A/B test，外部ui不同，相同代码。 
           
            if (!ConfigHelper.GetABTestInviteShow())
            {
                // When the A/B flag is false, the invite box and its label are collapsed, but
                // NextStepBtn_Click still reads inviteTextBox.Text.
                inviteTextBox.Visibility = invitTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }    
               

        }
        //三个文本框逻辑
        private void VerifyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit resets the tip to the neutral gray style (type 2), clearing an earlier red
            // error or green success.
            ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("VerifyEmail"), 2);
            var emailTest = emailBox.Text;
            var verifyTest = verifyBox.Text;
            
            // Only non-emptiness is checked here; the email format is checked on click. An enabled
            // button gets border thickness 0 and a disabled one gets 1.
            if (!string.IsNullOrEmpty(emailTest) && !string.IsNullOrEmpty(verifyTest))
            {
                nextStepBtn.IsEnabled = true;
                nextStepBtn.BorderThickness = new System.Windows.Thickness(0);

            }
            else
            {
                nextStepBtn.IsEnabled = false;
                nextStepBtn.BorderThickness = new System.Windows.Thickness(1);
            }

        }

        /// <summary>
        /// Same enabling rule as VerifyBox_TextChanged, plus control of the get-code button.
        /// </summary>
        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("VerifyEmail"), 2);
            var emailTest = emailBox.Text;
            var verifyTest = verifyBox.Text;
            

            if (!string.IsNullOrEmpty(emailTest) && !string.IsNullOrEmpty(verifyTest))
            {
                nextStepBtn.IsEnabled = true;
                nextStepBtn.BorderThickness = new System.Windows.Thickness(0);
            }
            else
            {
                nextStepBtn.IsEnabled = false;
                nextStepBtn.BorderThickness= new System.Windows.Thickness(1);
            }
            
            // During a countdown canGetVerifyCode is false, so typing in the email box cannot
            // re-enable the get-code button early.
            if (!string.IsNullOrEmpty(emailTest)&&canGetVerifyCode)
            {
                getVerifyCodeBtn.IsEnabled = true;

            }
            else
            {
                getVerifyCodeBtn.IsEnabled = false;
            }
           
        }
        //发送验证码
        private void GetVerifyCodeBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var emailTest = emailBox.Text;
            // A malformed email is rejected here, so it never reaches the server.
            if (!Utils.IsMailFormat(emailTest))
            {
                ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("PleaseReEnterEmail"),0);
                return;
            }

           
           // The server call runs synchronously inside the click handler, so the UI waits until it
           // returns.
           var result = new ELLEDEX.Business.Model.Adapter.Server.ServerHelp().GetVerifyCode(emailTest, 1);

            // A null or empty reply is shown as the same failure message as "201" and unknown
            // codes.
            if (string.IsNullOrEmpty(result ))
            {
                ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("FailedGetVerificationCode"),0);
                return;
            }

            // Only "200" starts the countdown; "202" gets its own already-registered message.
            switch (result)
            {
                case "200":
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("VerificationCodeSent"),1);
                    StartTimer();
                    break;
                case "201":
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("FailedGetVerificationCode"),0);
                    break;
                case "202":
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("MailboxHasBeenRegistered"),0);
                    break;
                default:
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("FailedGetVerificationCode"),0);
                    break;
            }
        }

        /// <summary>
        /// Shared by StartTimer and EmailBox_TextChanged; it is false only while a countdown is
        /// running.
        /// </summary>
        bool canGetVerifyCode = true;
        private void StartTimer()
        {
            getVerifyCodeBtn.IsEnabled = false;
            canGetVerifyCode = false;
            // Example: timeCount starts at 60, and the first tick pre-decrements it to 59 and
            // shows "59s". The 60th tick shows "0s", and the 61st takes it to -1, which stops the
            // timer and restores the label. Until the first tick the button keeps its previous
            // text.
            double timeCount = 60;
            var timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            timer.Tick += (sender, e) =>
            {
                Action action = () =>
                {
                    if (--timeCount >= 0)
                    {
                        getVerifyCodeBtn.Content = $"{timeCount}s";
                    }
                    else
                    {
                        timer.Stop();
                        getVerifyCodeBtn.Content = MM.UI.Commons.LanguageHelper.GetValue("GetVerificationCode");
                        // After the countdown canGetVerifyCode is always restored; the button is
                        // enabled only if the email box has text, otherwise EmailBox_TextChanged
                        // enables it later.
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
                };
                // If Application.Current is null, the ?. skips the action, so that tick neither
                // decrements nor updates anything.
                System.Windows.Application.Current?.Dispatcher.Invoke(action);
            };
            timer.Start();
        }

        private void NextStepBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var emailTest = emailBox.Text;
            var verifyTest = verifyBox.Text;
            var inviteTest = inviteTextBox.Text;
            // The email format is checked again because the button was enabled on non-emptiness
            // alone.
            if (!Utils.IsMailFormat(emailTest))
            {
                ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("PleaseReEnterEmail"),0);
                return;
            }
            // The invite is optional; if given, it must differ from the email (exact,
            // case-sensitive Equals) and must itself be in email format.
            if (!string.IsNullOrEmpty(inviteTest) )
            {
                if (inviteTest.Equals(emailTest)) {
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("Invite_trip_c"), 0);
                    return;
                }
                if ( !Utils.IsMailFormat(inviteTest))
                {
                    ShowMessage(MM.UI.Commons.LanguageHelper.GetValue("Invite_error"),0);
                    return;
                }




            }

             

                // A Start event is uploaded before the server check, with the literal "无" as its
                // detail.
                SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                    LoginOrRegistrationOperation.State.Start,
                    "无",
                    Source);


                // tempToken is cleared first, so a failed check leaves no token from an earlier
                // successful attempt.
                ELLEDEX.Constant.User.Instance.tempToken = "";
                var serverHelp = new ELLEDEX.Business.Model.Adapter.Server.ServerHelp();
                string resultCode = string.Empty;

                // The token comes back as the return value and the status through the ref
                // resultCode; the token is stored only when the status is "200".
                var token = serverHelp.CheckVerifyCode(emailTest, verifyTest, ref resultCode);
                string errMsg = string.Empty;
                // An empty resultCode is uploaded as Error with a fixed diagnostic text, while a
                // non-empty unknown code goes to the default branch and is uploaded as Fail.
                if (!string.IsNullOrEmpty(resultCode))
                {
                    switch (resultCode)
                    {
                        // Each failure code maps to its own localized message, which is uploaded
                        // with Fail state and then shown in red.
                        case "201":
                            errMsg = MM.UI.Commons.LanguageHelper.GetValue("EmailInvalid");
                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Fail,
                                errMsg,
                                Source);
                            ShowMessage(errMsg,0);
                            break;
                        case "202":
                            errMsg = MM.UI.Commons.LanguageHelper.GetValue("VerificationCodeNotExist");
                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Fail,
                                errMsg,
                                Source);
                            ShowMessage(errMsg,0);
                            break;
                        case "203":
                            errMsg = MM.UI.Commons.LanguageHelper.GetValue("VerificationCodeExpired");
                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Fail,
                                errMsg,
                                Source);
                            ShowMessage(errMsg,0);
                            break;
                        case "205":
                            errMsg = MM.UI.Commons.LanguageHelper.GetValue("IncorrectVerificationCode");
                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Fail,
                                errMsg,
                                Source);
                            ShowMessage(errMsg, 0);
                            break;
                        case "200":

                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Success,
                                "无",
                                Source); 
                            // The shared User singleton is filled before OnSetPwdHandler runs, so
                            // the next step can read the email, the token and the invite text,
                            // which may be empty.
                            ELLEDEX.Constant.User.Instance.Email = emailTest;
                            ELLEDEX.Constant.User.Instance.tempToken = token;
                            ELLEDEX.Constant.User.Instance.inviteCode = inviteTest;//邀请码邮箱
                            OnSetPwdHandler?.Invoke();
                         
                            break;
                       
                        default:
                            errMsg = MM.UI.Commons.LanguageHelper.GetValue("SystemError");
                            SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                                LoginOrRegistrationOperation.State.Fail,
                                errMsg,
                                Source);
                            ShowMessage(errMsg,0);
                            break;
                    }
                  
                }
                else
                {

                    errMsg = MM.UI.Commons.LanguageHelper.GetValue("SystemError");
                    SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                        LoginOrRegistrationOperation.State.Error,
                        "核验验证码时返回为null或者空字符串",
                        Source);
                    ShowMessage(errMsg,0);
                }
        }

        //展示UI信息
        private void ShowMessage(string message, int messageType)
        {
            // Type 0 shows red for errors, 1 shows green for success, and any other value shows
            // the gray #8E8E8E used for neutral hints.
            tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else if (messageType == 1)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            else
            {
                tipsTextBlock.Foreground = Utils.BrushFromRgbStr("#8E8E8E");
            }
        }

        private void ReturnLog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hands the typed email to the login subscriber, if any, so it can be reused there.
            OnLoginEvent?.Invoke(emailBox.Text);
        }

        private void BorderClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
