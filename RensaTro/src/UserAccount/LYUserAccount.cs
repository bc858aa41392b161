/*
 * Logs the user in through the native SDK and two server calls. LYAutoLoginAsync initialises the
 * SDK on each run. It then either reuses a cached account ID, or reads the SDK login status, can
 * open the login UI, and exchanges the token for an account ID. GetUserInfo finally loads the
 * profile into User.Instance. ShowLoginView and AutoLogin both run that flow and publish the
 * boolean outcome as a LoginNotify event, while LoginCallBack updates the stored token whenever
 * the SDK reports a login.
 */
using RensaTro.UserAccount.BrileZo;
using RensaTro.UserAccount.BrileZo.ApiSign;
using RensaTro.UserAccount.BrileZo.Model;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;


namespace RensaTro.UserAccount
{
    /// <summary>
    /// 乐言账户有关服务
    /// </summary>
    class LYUserAccount : UserAccountBase
    {
        /// <summary>
        /// The delegates are held in fields so the garbage collector cannot collect them while the
        /// native SDK still holds the function pointers passed to BRILEZO_LidInit. A delegate created
        /// inline at the call could be collected once the call returns.
        /// </summary>
        public LyHelper.BRILEZO_LOGIN_CALLBACK LOGIN_CALLBACK;

        /// <summary>
        /// Kept for the lifetime of this object for the same reason as the login delegate, since
        /// the SDK holds its pointer.
        /// </summary>
        public LyHelper.BRILEZO_LOGOUT_CALLBACK LOGOUT_CALLBACK;

        /// <summary>
        /// 请求登录的URl
        /// </summary>
        public static readonly string Longin_Url = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"] + "rensaTro/user/userLogin";

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="dataServicesPlatform"></param>
        public LYUserAccount(GoogleAnalysis.Shared.DataServicesPlatform dataServicesPlatform)
            : base(dataServicesPlatform)
        {
            // These are bound once here, so every BRILEZO_LidInit call passes the same delegate
            // instances.
            LOGIN_CALLBACK = LoginCallBack; // 绑定回调
            LOGOUT_CALLBACK = LogoutCallBack;
        }

        /// <summary>
        /// 显示登录框
        /// </summary>
        /// <param name="source">请求登录的来源, 用于监控是否登陆成功的时候判断是否跳转</param>
        /// <param name="isPush">是否以弹窗的形式跳出 (true: 弹窗 false:跳出UI)</param>
        /// <param name="action">成功后的其他操作</param>
        /// <returns>是否处于登录状态</returns>
        public override async Task<bool> ShowLoginView(string source, bool isPush = false, Action action = null)
        {
            // Passes isAutoLogin false. A logged-out SDK state then opens the login window, and an
            // init result of 7005 shows the message box.
            bool isLogined = await LYAutoLoginAsync(false);

            // Subscribers receive the outcome whether or not login succeeded.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(isLogined);


            return isLogined;
        }

        /// <summary>
        /// 用过lenovo的token来获取lenovoID
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private Task<string> GetLenovoID(string token)
        {
            // The HTTP call runs on a thread-pool thread, so the awaiting caller does not block
            // the UI thread.
            return Task.Run(() =>
            {
                var client = new RestClient();
                // The timeout is in milliseconds, so 30 seconds.
                client.Timeout = 30000;
                var request = new RestRequest(LyHelper.GetLenovoIDUrl, Method.POST);
                request.AddHeader("token", token);
                request.AddHeader("realm", LyHelper.LenovoRealm);

                // The new BaseModel already holds the IDs, nonce and timestamp. Serializing it to
                // JSON and back turns its fields into sorted key/value pairs for signing; sign is
                // still null at that point.
                var content = new BaseModel();
                SortedDictionary<string, string> sPara = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(content));//将空数据添加到sPara中  
                                                                                                                                                            //签名过程为 字符数组转json 然后字符串剔除 sign sigtype参数  GET类型加 除file外所有参数，POST则是body内所有参数 然后转为字典按ASCLL码从小到大发送
                                                                                                                                                            //用到的 签名库为 BouncyCastle.Crypto 版本为1.9  .Net版本为.NETFramework 版本不能太低
                content.sign = SignGenereate.CreateRequestMySign(sPara);
                request.AddJsonBody(content);   //传入的底层是object 所以直接传入字符串也是可行 比如转成字符串 json传入sdk返回的 Connetion招的形式为 string key,object value

                var response = client.Post<HttpMessageModel>(request);
                // A failed exchange returns null. The caller treats null as no account ID and ends
                // with false.
                if (response.IsSuccessful)
                {
                    return response.Data.data;
                }
                else
                {
                    return null;
                }
            });
        }


        private Task<bool> GetUserInfo(string lenovoID)
        {
            return Task.Run(() =>
            {
                var client = new RestClient();
                client.Timeout = 30000;
                var request = new RestRequest(Longin_Url, Method.POST);

                var d = new Dictionary<string, string>()
                {
                    { "userId",  lenovoID }
                };
                string json = JsonConvert.SerializeObject(d);

                request.AddJsonBody(json);   //传入的底层是object 所以直接传入字符串也是可行 比如转成字符串 json传入sdk返回的 data

                var response = client.Post<UserInfoJsonModel>(request);

                // On success, the profile fields go into the shared User.Instance, the user is
                // marked online, and a null expiry is stored as an empty string. On failure, the
                // user is logged out instead. Both branches save the user log.
                if (response.IsSuccessful)
                {
                    User.Instance.Name = response.Data.name;
                    User.Instance.UserID = response.Data.userId;
                    User.Instance.Email = response.Data.email;
                    User.Instance.Platform = GoogleAnalysis.Shared.DataServicesPlatform.LenovoID;
                    User.Instance.token = response.Data.token;
                    User.Instance.IsVIP = response.Data.isVip;
                    User.Instance.isOnline = true;
                    User.Instance.VIPExpireTime = response.Data.timeExpire == null ? string.Empty : response.Data.timeExpire;
                    ConfigHelper.UpdateUserLog();
                    return true;
                }
                else
                {
                    User.Instance.LogOut();
                    ConfigHelper.UpdateUserLog();
                    return false;
                }
            });

        }
        /// <summary>
        /// Because this is async void, callers cannot await it or see whether the refresh worked.
        /// </summary>
        public override async void LoginUserByInfo()
        {
            await GetUserInfo(User.Instance.LenovoID);
        }

        public override async void AutoLogin()
        {
            // Uses a stored account ID when there is one and never opens the login window, because
            // isAutoLogin is true.
            var isLogin = await LYAutoLoginAsync(true, true);

            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(isLogin);
        }

        public override void UserLogOut(string source)
        {
            // The base logout runs first, then the SDK logout.
            base.UserLogOut(source);

            LyHelper.BRILEZO_LidLogout();
        }

        /// <summary>
        /// 用乐言账户登录
        /// </summary>
        /// <param name="isAutoLogin"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        private async Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            try
            {
                // Serialized as the appInfo JSON, holding LyHelper's merchant ID, app ID and key.
                var login_params = new LoginParamJsonModel();

                // Init runs on every call, before the cache check. Its result matters only when
                // the cached-ID branch is not taken.
                int result = LyHelper.BRILEZO_LidInit(JsonConvert.SerializeObject(login_params),
                                 LOGIN_CALLBACK, LOGOUT_CALLBACK);

                // With useCache true and a stored ID, the profile is fetched directly, even if
                // init returned an error code.
                if (useCache && User.Instance != null && !string.IsNullOrWhiteSpace(User.Instance.LenovoID))
                {
                    return await GetUserInfo(User.Instance.LenovoID);
                }
                else if (result == 0)
                {
                    // A 1024-character buffer receives the status JSON, and the same 1024 is
                    // passed as bufLen.
                    var stringBuilder = new StringBuilder(1024);

                    LyHelper.BRILEZO_LidGetLoginStatus(stringBuilder, 1024);

                    var loginContentInfo = JsonConvert.DeserializeObject<LoginContentJsonModel>(stringBuilder.ToString());

                    // The token is stored before the status check, so it is saved even when
                    // LoginStatus is false.
                    User.Instance.LenovoToken = loginContentInfo.LoginInfo.Token;
                    if (loginContentInfo.LoginInfo.LoginStatus == false)
                    {
                        // In manual mode, a logged-out state opens the SDK login window owned by
                        // the main window. The flow then goes on with the token already read
                        // above.
                        if (!isAutoLogin)
                            LyHelper.BRILEZO_LidLogin(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                    }
                    // Both an empty token and the literal text "null" count as having no token.
                    if (!string.IsNullOrEmpty(User.Instance.LenovoToken) && User.Instance.LenovoToken != "null")
                    {
                        User.Instance.LenovoID = await GetLenovoID(User.Instance.LenovoToken);
                        if (!string.IsNullOrWhiteSpace(User.Instance.LenovoID))
                        {
                            return await GetUserInfo(User.Instance.LenovoID);
                        }
                    }
                }
                else if (!isAutoLogin && result == 7005)
                {
                    MessageBox.Show("后台认证失败\r\n请检查以下情况后重启软件再次尝试: \r\n\r\n1.检查系统日期是否准确，如不正确请同步时间。\r\n2.检查电脑是否开启VPN，如果有使用请先断开VPN加速器。\r\n\r\n如尝试以上方法后都未解决，请点击上方扫码联系公众号客服");
                }

                // Every path that does not reach GetUserInfo ends here with false, including a
                // failed token exchange.
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing DLL or status JSON without LoginInfo, is logged
                // and becomes false.
                Logger.LogError(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 登录回调
        /// </summary>
        /// <param name="stringBuilder"> loginInfo 登录信息json
        /// type 0:登录；1：退出；2：Token无效;
        /// status 0:登录成功，返回loginInfo；1:退出成功（其他信息无） </param>
        void LoginCallBack(StringBuilder stringBuilder)
        {
            // Runs when the SDK reports a login. The null checks leave the stored token unchanged
            // when the message has no LoginInfo.
            Console.WriteLine(stringBuilder.ToString());
            //获取token
            var loginContentInfo = JsonConvert.DeserializeObject<LoginContentJsonModel>(stringBuilder.ToString());

            if (loginContentInfo?.LoginInfo != null)
                User.Instance.LenovoToken = loginContentInfo.LoginInfo.Token;
        }

        /// <summary>
        /// 退出回调
        /// </summary>
        /// <param name="errorCode"> 错误码 
        /// 0:正常;
        /// 10:用户取消;
        /// 101:未登录;
        /// 102:已登录;
        /// 401:认证失败;
        /// 500:未知异常;
        /// 501:请在主线程中调用接口;
        /// 502:服务初始化异常</param>
        void LogoutCallBack(int errorCode)
        {

        }


    }
}
