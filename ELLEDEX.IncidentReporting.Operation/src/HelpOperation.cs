namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// Constants for the help event: Option holds the help item the user picked and Source holds
    /// where the help menu was opened. They are const, so their values are compiled into every
    /// calling assembly, and changing a value here needs those callers rebuilt before the new label
    /// is sent. The Source summary lists toolbar, shortcut key and login window, while the help
    /// upload method's own Source comment gives no range, so these three are the only fixed values
    /// offered.
    /// </summary>
    public static class HelpOperation
    {

        /// <summary>
        /// 选择类型。取值：快捷键指南、公式指南、入门指南、日志文件、数据文件、意见反馈、产品官网、用户协议、隐私政策
        /// </summary>
        public static class Option
        {
            /// <summary>
            /// 快捷键指南
            /// </summary>
            public const string ShortcutKeyGuide = "快捷键指南";

            /// <summary>
            /// 公式指南
            /// </summary>
            public const string FormulaGuide = "公式指南";

            /// <summary>
            /// 入门指南
            /// </summary>
            public const string GettingStartedGuide = "入门指南";

            /// <summary>
            /// 日志文件
            /// </summary>
            public const string LogFile = "日志文件";

            /// <summary>
            /// 数据文件
            /// </summary>
            public const string DataFile = "数据文件";

            /// <summary>
            /// 意见反馈
            /// </summary>
            public const string Feedback = "意见反馈";

            /// <summary>
            /// 产品官网
            /// </summary>
            public const string ProductOfficialWebsite = "产品官网";

            /// <summary>
            /// 用户协议
            /// </summary>
            public const string UserAgreement = "用户协议";

            /// <summary>
            /// 隐私政策
            /// </summary>
            public const string PrivacyPolicy = "隐私政策";
        }


        /// <summary>
        /// 来源。取值：工具栏、快捷键、登录界面
        /// </summary>
        public static class Source
        {
            /// <summary>
            /// 工具栏
            /// </summary>
            public const string Toolbar = "工具栏";

            /// <summary>
            /// 快捷键
            /// </summary>
            public const string ShortcutKey = "快捷键";

            /// <summary>
            /// 登录界面
            /// </summary>
            public const string LoginWindow = "登录界面";
        }
    }
}
