namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// Property names are used as they stand. forceUpdate reads false when unset.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 更新日志
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 是否强制更新
        /// </summary>
        public bool forceUpdate { get; set; }
        /// <summary>
        /// 下载地址
        /// </summary>
        public string downloadUrl { get; set; }
    }
}
