/*
 * Keeps the process-wide account state. Initialize records the platform and first launch time and
 * creates the matching account object, and IsLogin decides from User.Instance according to that
 * platform. DefaultAccount is null until Initialize runs, so Initialize must be called before the
 * account is used.
 */
using GoogleAnalysis.Shared;
using RensaTro.UserAccount;
using ELLEDEX.Constant;

namespace RensaTro.UserAccount
{
    /// <summary>
    /// 用户账户有关服务
    /// </summary>
    public class UserAccountHelper
    {
        /// <summary>
        /// 当前账户平台
        /// </summary>
        public static DataServicesPlatform CurrentPlatform { get; private set; }

        /// <summary>
        /// 第一次启动时间
        /// </summary>
        public static string FirstLaunchTime { get; private set; }

        /// <summary>
        /// 角色默认的方法
        /// </summary>
        public static UserAccountBase DefaultAccount { get; private set; }

        /// <summary>
        /// 是否登录
        /// </summary>
        public static bool IsLogin
        {
            get
            {
                var login = false;
                if (User.Instance != null)
                {
                    // On the SDK account platform, a stored account ID means logged in. On any
                    // other platform a non-empty token does, so a mailbox user with a token but no
                    // account ID counts as logged in.
                    if (CurrentPlatform == DataServicesPlatform.LenovoID && !string.IsNullOrEmpty(User.Instance.LenovoID))
                        login = true;
                    else if (CurrentPlatform != DataServicesPlatform.LenovoID && !string.IsNullOrEmpty(User.Instance.token))
                        login = true;
                }
                return login;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="firstLaunchTime">首次运行时间</param>
        /// <param name="platform">平台号</param>
        public static void Initialize(string firstLaunchTime, DataServicesPlatform platform)
        {
            CurrentPlatform = platform;
            FirstLaunchTime = firstLaunchTime;
            switch (CurrentPlatform)
            {
                // Only this platform gets the SDK-based account. Every other value, including
                // Public, gets the mailbox account.
                case DataServicesPlatform.LenovoID:
                    DefaultAccount = new LYUserAccount(platform);
                    break;
                default:
                    DefaultAccount = new MailboxUserAccount(platform);
                    break;
            }
        }
    }
}
