using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using System;
using System.Threading.Tasks;

namespace RensaTro.UserAccount
{
    /// <summary>
    /// 用户账户的基类
    /// </summary>
    public abstract class UserAccountBase
    {
        public event Action<LoginStatus> CurrentLoginStatusChanged;

        public event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

        /// <summary>
        /// 当前账户登录状态
        /// </summary>
        public LoginStatus CurrentLoginStatus { get; set; }

        /// <summary>
        /// 当前账户特权状态
        /// </summary>
        public PrivilegeStatus CurrentLPrivilegeStatus { get; set; }

        /// <summary>
        /// 当前平台
        /// </summary>
        public PlatformType CurrentPlatform { get; protected set; }

        /// <summary>
        /// 登录类型
        /// </summary>
        public LoginType LoginType { get; protected set; }

        /// <summary>
        /// This shares the process-wide User.Instance; there is no per-account copy.
        /// </summary>
        public User UserInfo => User.Instance;

        public DataServicesPlatform Platform1 { get; private set; }

        /// <summary>
        /// 用户退出的处理方式
        /// </summary>
        /// <param name="source">请求退出的来源, 用于监控是否退出成功的时候判断是否跳转</param>
        public virtual void UserLogOut(string source)
        {
            // LYUserAccount calls this before its SDK logout, so an override should keep the call
            // to clear the server session.
            ServerSessionUtil.UserLogOut();
        }

        /// <summary>
        /// 登录到服务器, 先上传用户统计信息
        /// </summary>
        /// <param name="dataServicesPlatform"></param>
        public UserAccountBase(DataServicesPlatform dataServicesPlatform)
        {
            // This runs for every account type during construction, before the platform fields
            // below are set.
            UIUtil.GetUserInfo(dataServicesPlatform);

            Platform1 = dataServicesPlatform;
            // Public gives PlatformType.None and leaves LoginType at its default. LenovoID gives
            // LoginType.LenovoID with PlatformType.Public. Any other platform gives
            // LoginType.MailBox with PlatformType.Public.
            CurrentPlatform = PlatformType.Public;
            switch (dataServicesPlatform)
            {
                case DataServicesPlatform.Public:
                    CurrentPlatform = PlatformType.None;
                    break;

                case DataServicesPlatform.LenovoID:
                    LoginType = LoginType.LenovoID;
                    break;

                default:
                    LoginType = LoginType.MailBox;
                    break;
            }
        }

        /// <summary>
        /// 自动登录(主要是乐言账户的自动登录, 会有回调, 为了简单期间, 乐言账户希望是在客户端打开时, 就调用, 实现自动登录)
        /// 
        /// 邮箱账户, 此方法[没有任何作用], 登录是直接读取的缓存
        /// </summary>
        public abstract void AutoLogin();

        /// <summary>
        /// 显示登录框
        /// </summary>
        /// <param name="source">请求登录的来源, 用于监控是否登陆成功的时候判断是否跳转</param>
        /// <param name="isPush">是否以弹窗的形式跳出 (true: 弹窗 false:跳出UI)</param>
        /// <param name="action">成功后的其他操作</param>
        /// <returns>是否处于登录状态</returns>
        public abstract Task<bool> ShowLoginView(string source, bool isPush = false, Action action = null);

        /// <summary>
        /// 在其他地方修改登录信息后, 刷新登录
        /// </summary>
        public abstract void LoginUserByInfo();
    }
}
