/*
 * Runs the sign-in form: the login button is enabled only while both the email and password fields
 * are non-empty, and a click checks the email format, logs out the current user, puts the new
 * credentials on User.Instance and runs ServerSessionUtil.UserLogIn on a pool thread. The returned
 * status code picks the outcome. On "200" with a token, the user's session fields are filled and
 * cloud sync timing is reset. AccountSwitchedNotify is then published if the account changed,
 * followed by OnLoginComplete and LoginNotify. Each stage (start, success, fail, error) is
 * reported with the static Source tag. Host screens hook OnLoginComplete, OnForgetPwdHandler and
 * OnRegisterEvent to move between panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using RensaTro.Data;
using ELLEDEX.IncidentReporting;
using ELLEDEX.IncidentReporting.Operation;
using NetPowAnalysisUnite;
using GoogleAnalysis.Shared;

namespace RensaTro.View.UserModule
{
    public partial class LoginPanel : UserControl
    {
        /// <summary>
        /// Callback type with no arguments, used for OnLoginComplete after a successful login.
        /// </summary>
        public delegate void LoginHandler();

        public delegate void ForgetPwdHandler(string email);

        /// <summary>
        /// Receives the current email box text so the host can prefill its own form.
        /// </summary>
        public delegate void RegisterEvent(string email);

        public event RegisterEvent OnRegisterEvent;

        /// <summary>
        /// Public field, not an event. On success it is invoked after any AccountSwitchedNotify and
        /// before LoginNotify is published.
        /// </summary>
        public LoginHandler OnLoginComplete;

        /// <summary>
        /// Shared by every instance and passed as the last argument of every login report. It stays
        /// empty until UpdateUserInfo sets it.
        /// </summary>
        public static string Source = "";

        /// <summary>
        /// Static and overwritten each time a LoginPanel is constructed. The agreement and privacy
        /// handlers read it.
        /// </summary>
        public static GoogleAnalysis.Shared.DataServicesPlatform CurrentPlatform{get;set;}

        public LoginPanel()
        {
            InitializeComponent();
            // The setting must exist and its text must name a DataServicesPlatform member exactly,
            // otherwise ToString or Enum.Parse throws and construction fails.
            string pacakgeChannel = System.Configuration.ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
            CurrentPlatform = (GoogleAnalysis.Shared.DataServicesPlatform)Enum.Parse(typeof(GoogleAnalysis.Shared.DataServicesPlatform), pacakgeChannel);
            InitConfiguration();
            // This test reads MainWindow.CurrentPlatform, not the value parsed just above.
            if (MainWindow.CurrentPlatform == DataServicesPlatform.XiongMaiYun)
            {
                TB_AppName.Text = LanguageHelper.GetValue("SichuangBrainMap");
            }
        }

        /// <summary>
        /// Prefills the email before the change handlers are attached, so setting emailBox.Text
        /// here does not run EmailBox_TextChanged.
        /// </summary>
        private void InitConfiguration()
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;

            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email))
            {
                emailBox.Text = email;
            }
            // Starts disabled even when an email was prefilled, because the password box is always
            // empty at this point.
            loginBtn.IsEnabled = false;
            emailBox.TextChanged += EmailBox_TextChanged;
            pwdBox.PasswordChanged += PwdBox_PasswordChanged;
        }

        /// <summary>
        /// Called by the host before showing the panel. A non-empty user email replaces the box
        /// text and fires EmailBox_TextChanged. An empty one leaves whatever was typed.
        /// </summary>
        public void UpdateUserInfo(string source)
        {
            Source = source;
            var user = User.Instance;
            if (!string.IsNullOrEmpty(user.Email))
            {
                emailBox.Text = user.Email;
            }
        }

        /// <summary>
        /// Any edit hides the last tip. The button is enabled only when both fields are non-empty,
        /// and whitespace counts as non-empty. Border thickness is 0 when enabled and 1 when
        /// disabled. EmailBox_TextChanged repeats this logic, so change both together.
        /// </summary>
        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string email = emailBox.Text;
            string password = pwdBox.Password;

            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                loginBtn.IsEnabled = true;
                loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                loginBtn.IsEnabled = false;
                loginBtn.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// Same rule as PwdBox_PasswordChanged, run when the email text changes.
        /// </summary>
        private void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string email = emailBox.Text;
            string password = pwdBox.Password;

            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                loginBtn.IsEnabled = true;
                loginBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                loginBtn.IsEnabled = false;
                loginBtn.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// async void handler. The outer catch keeps an exception from any step, including the
        /// awaited account login, from leaving the handler. In that case the error is reported,
        /// logged and shown.
        /// </summary>
        private async void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string email = emailBox.Text;
                string password = pwdBox.Password;
                // Format is checked only here, not while typing. On failure a red tip appears, and
                // nothing is reported or logged out.
                if (!Utils.IsMailFormat(email))
                {
                    ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                    return;
                }
                else
                {
                    ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                        LoginOrRegistrationOperation.State.Start, "无", Source);
                    // Captured before LogOut so it can be compared with the new email to decide
                    // whether to publish AccountSwitchedNotify.
                    string oldAccount = ORMDataManager.GetInstance().UserAccount;

                    // The logout happens before the server answers. On any failure below, the
                    // previous session is not restored.
                    User.Instance.LogOut();

                    User.Instance.Email = email;
                    User.Instance.Password = password;

                    // The status cannot come back through a ref parameter of an async method, so
                    // GetLoginStateAsync returns it as the first list item instead.
                    string state = "";
                    var strList = new List<string>();
                    try
                    {
                        // On an exception the inner catch reports Error and returns before
                        // reaching the re-enable at the end. GetLoginStateAsync's finally has
                        // already re-enabled the button.
                        strList = await GetLoginStateAsync(state);
                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogException("用户登录时出错！", ex);
                        MessageBox.Show(ex.Message);
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Error, ex.Message, Source);
                        return;
                    }

                    // The list is [status, result]. For example, ["200", "abc"] gives state "200"
                    // and a token value of "abc".
                    state = strList.FirstOrDefault();
                    var UserId = strList.LastOrDefault();

                    // 200 means success, 201 an unknown user and 202 a wrong password; these last
                    // two show an inline red tip. 500 and any other code show a modal box instead.
                    if (state.Equals("200"))
                    {
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Success, "无", Source);
                        AnalysisServices.SendDataBuriedPoint("登录");
                        NetPowAnalysisManager.ReportPageLoad("登录");
                        TrackManager.Instance.RecordLogin(this.GetType().Name);

                        // Success has already been reported at this point, but an empty token
                        // still ends with a server-data message and no session is set.
                        if (string.IsNullOrEmpty(UserId))
                        {
                            MessageBox.Show(LanguageHelper.GetValue("ServerDataException"));
                        }
                        else
                        {
                            User.Instance.token = UserId;
                            User.Instance.isOnline = true;

                            string[] arr1 = Regex.Split(User.Instance.Email, "@");
                            User.Instance.Name = arr1.Length > 0 ? arr1[0] : User.Instance.Email;
                            //分享账户退出不显示密码
                            if (User.Instance.Email.Equals(User.ShareEmail))
                            {
                                User.Instance.LastEmail = null;
                                User.Instance.LastPassword = null;
                            }
                            ConfigHelper.UpdateUserLog();

                            var cloudData = CloudData.ShareInstance();
                            cloudData.CloudSyncTimeInitial();
                            var CloudTimeInterval = cloudData.CloudTimeInterval;
                            MMMessageBox.Show(LanguageHelper.GetValue("LoginSuccess"), 1500);
                            AnalysisServices.SendDataBuriedPoint("登录成功");
                            NetPowAnalysisManager.ReportPageLoad("登录成功");
                            // This extra sign-in happens only on the XiaoDingYunSuo platform, for
                            // non-VIP users with both UserID and token set. It is awaited, so if
                            // it throws, the outer catch runs and OnLoginComplete is skipped.
                            if (MainWindow.CurrentPlatform == DataServicesPlatform.XiaoDingYunSuo && !User.Instance.IsVIP && 
                                !string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.UserID) && !string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.token))
                            {
                                await MicrosoftUserAccount.Instance.UserLoginAsync();
                            }
                            if (string.IsNullOrEmpty(oldAccount) || oldAccount == "guest")
                            {
                                if (oldAccount != User.Instance.Email)
                                {
                                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Publish(true);
                                }
                            }
                            else
                            {
                                if (oldAccount != User.Instance.Email)
                                {
                                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Publish(false);
                                }
                            }
                            OnLoginComplete?.Invoke();
                            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(true);
                        }
                    }
                    else if (state.Equals("201"))
                    {
                        ShowMessage(LanguageHelper.GetValue("UserNotExist"), 0);
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Fail, LanguageHelper.GetValue("UserNotExist"), Source);
                    }
                    else if (state.Equals("202"))
                    {
                        ShowMessage(LanguageHelper.GetValue("PasswordError"), 0);
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Fail, LanguageHelper.GetValue("PasswordError"), Source);
                    }
                    else if (state.Equals("500"))
                    {
                        MessageBox.Show(LanguageHelper.GetValue("NetworkError"));
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Fail, LanguageHelper.GetValue("NetworkError"), Source);
                    }
                    else
                    {
                        MessageBox.Show(LanguageHelper.GetValue("ServerDataException"));
                        ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                            LoginOrRegistrationOperation.State.Fail, LanguageHelper.GetValue("ServerDataException"), Source);
                    }
                }
                // Reached after every outcome that does not throw, including failures, so the user
                // can retry.
                loginBtn.IsEnabled = true;
            }
            catch (System.Exception ex)
            {
                ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(LoginOrRegistrationOperation.ActionType.Login,
                    LoginOrRegistrationOperation.State.Error, ex.ToString(), Source);
                Logger.LogException("用户登录时出错！", ex);
                MessageBox.Show(ex.Message);
            }
        }

        public void ReloadData()
        {
        }

        /// <summary>
        /// Disables the button while the request runs, so repeated clicks cannot start a second
        /// login. The blocking UserLogIn runs on a pool thread to keep the UI responsive. The
        /// finally block re-enables the button on both success and failure. Exceptions are logged
        /// and then rethrown to LoginBtn_Click.
        /// </summary>
        private async Task<List<string>> GetLoginStateAsync(string state)
        {
            try
            {
                loginBtn.IsEnabled = false;
                // The lambda captures the state parameter, so the value UserLogIn writes through
                // ref is the one read after the await.
                var task = Task.Run(() => { return ServerSessionUtil.UserLogIn(ref state, false); });
                var result = await task;
                return new List<string>() { state, result };
            }
            catch (Exception ex)
            {
                Logger.LogException(this.GetType().FullName, ex);
                throw ex;
            }
            finally
            {
                loginBtn.IsEnabled = true;
            }
        }
        /// <summary>
        /// Passes the current email text so the password-reset screen can prefill it.
        /// </summary>
        private void ForgetPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            OnForgetPwdHandler?.Invoke(emailBox.Text);
        }

        public ForgetPwdHandler OnForgetPwdHandler;

        /// <summary>
        /// Type 0 shows red and any other value shows green. Every call in this class passes 0.
        /// </summary>
        private void ShowMessage(string message, int messageType)
        {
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
        private void registerTB_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnRegisterEvent?.Invoke(emailBox.Text);
        }

        private void BorderClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The English page opens only on the XiaoDingYunSuo platform when the language is not
        /// "zh"; every other case opens the Chinese page. After opening, the click is reported as a
        /// help event.
        /// </summary>
        private void TbUserAgreement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LoginPanel.CurrentPlatform == DataServicesPlatform.XiaoDingYunSuo  && LanguageHelper.GetCurrentLanguageType() != "zh")
            {
                System.Diagnostics.Process.Start("https://www.mindmap-vendor.example/protocol/audioEditor/protocol_en.html");
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.mindmap-vendor.example/protocol/audioEditor/protocol_cn.html");
            }
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.HelpDataUpload("用户协议", $"登录界面");
        }

        /// <summary>
        /// Uses the same platform and language rule as the user agreement, then reports the click.
        /// </summary>
        private void TbPrivacyPolicy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LoginPanel.CurrentPlatform == DataServicesPlatform.XiaoDingYunSuo  && LanguageHelper.GetCurrentLanguageType() != "zh")
            {
                System.Diagnostics.Process.Start("https://www.mindmap-vendor.example/moreapps/privacy_policy/mindmap/policy_mind_en.html");
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.mindmap-vendor.example/moreapps/privacy_policy/mindmap/policy_mind_cn.html");
            }
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.HelpDataUpload("隐私政策", $"登录界面");
        }
    }
}
