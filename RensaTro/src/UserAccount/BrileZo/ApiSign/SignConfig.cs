/*
 * Holds an app key and app secret as process-wide static strings; both start empty and stay so
 * until a caller sets them through the properties.
 */
namespace RensaTro.UserAccount.BrileZo.ApiSign
{
    public class SignConfig
    {
        // 应用appkey
        private static string appkey = "";

        // 应用appsecret
        private static string appsecret = "";

        public static string AppKey
        {
            get { return appkey; }
            set { appkey = value; }
        }

        // 应用appsecret
        public static string AppSecret
        {
            get { return appsecret; }
            set { appsecret = value; }
        }
    }
}
