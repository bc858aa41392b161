namespace ELLEDEX.Tracker.Model
{
    /// <summary>
    /// Starts at 1, so default(AdEventType), which is 0, matches no named member.
    /// </summary>
    public enum AdEventType
    {
        /// <summary>
        /// 广告请求
        /// </summary>
        Request = 1,
        /// <summary>
        /// 广告曝光
        /// </summary>
        Show,
        /// <summary>
        /// 广告点击
        /// </summary>
        Click,
        /// <summary>
        /// 广告关闭
        /// </summary>
        Close
    }
}
