/*
 * Wraps a native login SDK that ships as 32-bit and 64-bit builds of one DLL, and picks the build
 * at run time from the process pointer size. It also holds the settings the account code uses to
 * reach the server. Each public BRILEZO_ method forwards to the matching import for the current
 * process width and returns the native int unchanged. Callers register login and logout delegates
 * with BRILEZO_LidInit, read status JSON into a caller-sized buffer with
 * BRILEZO_LidGetLoginStatus, and can open the login UI with BRILEZO_LidLogin.
 */
using RensaTro.UserAccount.BrileZo.Model;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using MM.UI;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace RensaTro.UserAccount.BrileZo
{
    /// <summary>
    /// 乐言账户登录封装类
    /// </summary>
    public class LyHelper
    {
        /// <summary>
        /// Uses Cdecl to match the native imports. The SDK hands the login info to this delegate as
        /// a string buffer, which LYUserAccount.LoginCallBack parses as JSON.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BRILEZO_LOGIN_CALLBACK(StringBuilder loginInfo);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BRILEZO_LOGOUT_CALLBACK(int errorCode);

        /// <summary>
        /// Every native function has a 64-bit and a 32-bit import with the same EntryPoint,
        /// differing only in the DLL folder. The string parameter uses the default DllImport
        /// marshalling.
        /// </summary>
        [DllImport("BrileZo\\DLL\\LYRelease64\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidInit_X64(string appInfo, BRILEZO_LOGIN_CALLBACK login_listener, BRILEZO_LOGOUT_CALLBACK logout_listener);

        [DllImport("BrileZo\\DLL\\LYRelease32\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidInit_X86(string appInfo, BRILEZO_LOGIN_CALLBACK login_listener, BRILEZO_LOGOUT_CALLBACK logout_listener);

        /// <summary>
        /// The native side writes the status JSON into loginInfo. bufLen tells it how much it may
        /// write, so it should equal the StringBuilder capacity.
        /// </summary>
        [DllImport("BrileZo\\DLL\\LYRelease64\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidGetLoginStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidGetLoginStatus_X64(StringBuilder loginInfo, int bufLen);

        [DllImport("BrileZo\\DLL\\LYRelease32\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidGetLoginStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidGetLoginStatus_X86(StringBuilder loginInfo, int bufLen);

        /// <summary>
        /// hwndParent defaults to IntPtr.Zero, meaning no owner window.
        /// </summary>
        [DllImport("BrileZo\\DLL\\LYRelease64\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidLogin", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidLogin_X64(IntPtr hwndParent = default);


        [DllImport("BrileZo\\DLL\\LYRelease32\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidLogin", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidLogin_X86(IntPtr hwndParent = default);

        [DllImport("BrileZo\\DLL\\LYRelease64\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidLogout", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidLogout_X64();


        [DllImport("BrileZo\\DLL\\LYRelease32\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidLogout", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidLogout_X86();


        [DllImport("BrileZo\\DLL\\LYRelease64\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidClose_X64();

        [DllImport("BrileZo\\DLL\\LYRelease32\\BRILEZO2.dll", EntryPoint = "BRILEZO_LidClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BRILEZO_LidClose_X86();


        /// <summary>
        /// Read from the app settings once, when the class is initialised, and null if ServerUrl is
        /// absent. Each URL property below concatenates on every get, so the setting must end with
        /// a slash. Reassigning this public field changes every later URL.
        /// </summary>
        public static string DomainUrl = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"];

        /// <summary>
        /// 创建支付订单的URL地址(乐言账户服务器地址)
        /// </summary>
        public static string CreatePaymentUrl
        {
            get
            {
                return DomainUrl + "cloud-intermodal-core/api/v1/pay/trade";
            }
        }

        /// <summary>
        /// 进行退款的URL地址(乐言账户服务器地址)
        /// </summary>
        public static string RequestRefundUrl
        {
            get
            {
                return DomainUrl + "cloud-intermodal-core/api/v1/pay/refund";
            }
        }

        /// <summary>
        /// 获取乐言账户ID的URL地址(乐言账户服务器地址)
        /// </summary>
        public static string GetLenovoIDUrl
        {
            get
            {
                return DomainUrl + "cloud-intermodal-core/api/v1/oauth/token";
            }
        }

        /// <summary>
        /// 乐言账户的realm
        /// </summary>
        public static string LenovoRealm = "pcapp.lenovomm.com";

        /// <summary>
        /// 乐言账户用户中心的商号
        /// </summary>
        public static string MchId = "YOUR_MCH_ID";


        /// <summary>
        /// 乐言账户用户中心的应用Id
        /// </summary>
        public static string AppId = "YOUR_APP_ID";


        /// <summary>
        /// 密钥
        /// </summary>
        public static string Key = "YOUR_PRIVATE_KEY";

        /// <summary>
        /// 64位标志
        /// </summary>
        private static bool is64bit = IntPtr.Size == 8;
        /// <summary>
        /// 调用SDK初始化
        /// </summary>
        /// <param name="appInfo"></param>
        /// <param name="login_listener"></param>
        /// <param name="logout_listener"></param>
        /// <returns></returns>
        public static int BRILEZO_LidInit( string appInfo, BRILEZO_LOGIN_CALLBACK login_listener, BRILEZO_LOGOUT_CALLBACK logout_listener)
        {
            // IntPtr.Size is 8 only in a 64-bit process. A 32-bit process therefore calls the
            // LYRelease32 build and a 64-bit one the LYRelease64 build; loading a DLL of the other
            // width would fail with BadImageFormatException.
            if (!is64bit)
            {
                return BRILEZO_LidInit_X86(appInfo, login_listener, logout_listener);
            }
            else
            {
                return BRILEZO_LidInit_X64( appInfo, login_listener, logout_listener);
            }
        }


        /// <summary>
        /// Returns the native status code. The JSON written into loginInfo is what callers
        /// deserialize.
        /// </summary>
        public static int BRILEZO_LidGetLoginStatus(StringBuilder loginInfo, int bufLen)
        {
            {
                if (!is64bit)
                {
                    return BRILEZO_LidGetLoginStatus_X86(loginInfo, bufLen);
                }
                else
                {
                    return BRILEZO_LidGetLoginStatus_X64(loginInfo, bufLen);
                }
            }
        }


        /// <summary>
        /// Opens the native login UI owned by hwndParent. LYUserAccount passes the main window
        /// handle.
        /// </summary>
        public static int BRILEZO_LidLogin(IntPtr hwndParent = default)
        {
            {
                if (!is64bit)
                {
                    return BRILEZO_LidLogin_X86(hwndParent);
                }
                else
                {
                    return BRILEZO_LidLogin_X64(hwndParent);
                }
            }
        }

        /// <summary>
        /// Ends the SDK session. LYUserAccount.UserLogOut calls this after the base logout.
        /// </summary>
        public static int BRILEZO_LidLogout()
        {
            {
                if (!is64bit)
                {
                    return BRILEZO_LidLogout_X86();
                }
                else
                {
                    return BRILEZO_LidLogout_X64();
                }
            }
        }

        /// <summary>
        /// Forwards to the native close entry point for the current process width.
        /// </summary>
        public static int BRILEZO_LidClose()
        {
            {
                if (!is64bit)
                {
                    return BRILEZO_LidClose_X86();
                }
                else
                {
                    return BRILEZO_LidClose_X64();
                }
            }
        }
    }
}
