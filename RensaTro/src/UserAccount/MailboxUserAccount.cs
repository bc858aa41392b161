/*
 * Implements the mailbox account. Login goes through the app's own login window, and auto-login
 * only reloads VIP data for the current user.
 */
using RensaTro.UserAccount;
using RensaTro.View.UserModule;
using ELLEDEX.Constant;
using MM.UI.Commons;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace RensaTro.UserAccount
{
    class MailboxUserAccount : UserAccountBase
    {

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="dataServicesPlatform"></param>
        public MailboxUserAccount(GoogleAnalysis.Shared.DataServicesPlatform dataServicesPlatform) : base(dataServicesPlatform)
        {

        }

        /// <summary>
        /// 根据邮箱自动登录
        /// </summary>
        public override void AutoLogin()
        {

            UIUtil.LoadVIPInfoForUser(User.Instance);
        }

        /// <summary>
        /// 显示登录框
        /// </summary>
        /// <param name="source">请求登录的来源, 用于监控是否登陆成功的时候判断是否跳转</param>
        /// <param name="isPush">是否以弹窗的形式跳出 (true: 弹窗 false:跳出UI)</param>
        /// <returns>是否处于登录状态</returns>
        public override Task<bool> ShowLoginView(string source, bool isPush, Action action = null)
        {
            // The window is queued onto the UI thread with InvokeAsync and not awaited. The
            // returned value is therefore the IsLogin state at queue time, before the user acts in
            // the window.
            return Task.Run(() =>
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    UserLoginWindow loginWindow = new UserLoginWindow(source);

                    // In push mode the panel receives the action to run itself. Otherwise the
                    // action runs after the modal dialog closes, whether or not login succeeded.
                    if (isPush)
                    {
                        loginWindow.ShowLoginPanel(action);
                        return;
                    }
                    loginWindow.ShowDialog();
                    action?.Invoke();
                });

                return UserAccountHelper.IsLogin;
            });
        }

        public override void LoginUserByInfo()
        {
            UIUtil.LoginUserByInfo();
        }
    }
}
