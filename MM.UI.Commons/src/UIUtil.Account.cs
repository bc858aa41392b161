using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using GoogleAnalysis.Shared;

namespace MM.UI.Commons
{
    public static partial class UIUtil
    {
        /// <summary>
        /// Logs in again with the cached token, which also brings the membership state; without a
        /// token nothing happens. ServerSessionUtil reports a server error in its state and
        /// rethrows the rest.
        /// </summary>
        public static void UserLog(DataServicesPlatform platform = DataServicesPlatform.Default)
        {
            if (string.IsNullOrEmpty(User.Instance.token))
                return;
            string state = "";
            ServerSessionUtil.UserTokenLogin(ref state);
        }

        /// <summary>
        /// Logs in again with the cached email and password.
        /// </summary>
        public static void LoginUserByInfo()
        {
            if (string.IsNullOrEmpty(User.Instance.Email))
                return;
            string state = "";
            ServerSessionUtil.UserLogIn(ref state);
        }

        /// <summary>
        /// Reloads the membership of user from the server, through a token login.
        /// </summary>
        public static void LoadVIPInfoForUser(User user)
        {
            if (user == User.Instance)
                UserLog();
        }
    }
}
