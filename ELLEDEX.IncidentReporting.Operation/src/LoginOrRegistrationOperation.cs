namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 登录注册操作
    /// </summary>
    public class LoginOrRegistrationOperation
    {
        /// <summary>
        /// 行为类型。取值：登录、注册获取验证码、注册
        /// </summary>
        public class ActionType
        {
            /// <summary>
            /// 登录
            /// </summary>
            public static string Login = "登录";

            /// <summary>
            /// 注册获取验证码
            /// </summary>
            public static string RegisterForverificationCode = "注册获取验证码";

            /// <summary>
            /// 注册
            /// </summary>
            public static string Registration = "注册";
        }

        /// <summary>
        /// 状态。取值：开始、成功、失败、错误
        /// </summary>
        public class State
        {
            /// <summary>
            /// 开始
            /// </summary>
            public static string Start = "开始";

            /// <summary>
            /// 成功
            /// </summary>
            public static string Success = "成功";

            /// <summary>
            /// 错误
            /// </summary>
            public static string Error = "错误";

            /// <summary>
            /// 失败
            /// </summary>
            public static string Fail = "失败";
        }

        /// <summary>
        /// 来源
        /// </summary>
        public class Source
        {
            /// <summary>
            /// 下载云端的文件列表文件
            /// </summary>
            public static string DownloadFile = "下载云端文件列表文件";

            /// <summary>
            /// 检查文件同步时发现未登录
            /// </summary>
            public static string CheckFileSynchronization = "检查文件同步";

            /// <summary>
            /// 同步云端文件
            /// </summary>
            public static string SyncCloud = "同步云端";

            /// <summary>
            /// 立刻升级VIP推荐页
            /// </summary>
            public static string UpgradeVIPRecommendationPageNow = "立刻升级VIP推荐页";

            /// <summary>
            /// 会员购买页面
            /// </summary>
            public static string MemberPurchasePage = "会员购买页面";

            /// <summary>
            /// 会员购买挽留页面
            /// </summary>
            public static string MemberPurchaseRetentionPage = "会员购买挽留页面";

            /// <summary>
            /// 退出登录
            /// </summary>
            public static string LogOut = "退出登录";

            /// <summary>
            /// 工具栏登录按钮
            /// </summary>
            public static string Toolbar = "工具栏登录按钮";

            /// <summary>
            /// 升级VIP页面
            /// </summary>
            public static string UpgradeToVIPPage = "升级成为VIP页面";

            /// <summary>
            /// 修改密码
            /// </summary>
            public static string ChangePassword = "修改密码";

        }
    }
}
