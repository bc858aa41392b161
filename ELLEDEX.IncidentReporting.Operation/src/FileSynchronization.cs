namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 文件同步
    /// </summary>
    public static class FileSynchronization
    {
       
        /// <summary>
        /// 错误原因
        /// </summary>
        public static class ErrorInfo
        {
            /// <summary>
            /// 无
            /// </summary>
            public const string Nothing = "无";

        }
        /// <summary>
        /// 同步状态。取值：开始、成功、失败
        /// </summary>
        public static class State
        {
            /// <summary>
            /// 开始
            /// </summary>
            public const string start = "开始";
            /// <summary>
            /// 成功
            /// </summary>
            public const string success = "成功";
            /// <summary>
            /// 失败
            /// </summary>
            public const string fail = "失败";
        }
    }
}
