namespace ELLEDEX.Tracker.Model
{
    /// <summary>
    /// Sent as the parameter of PayBugEvent. Every field is a string, price included, so the client
    /// applies no number format.
    /// </summary>
    public class PayBugTrackModel
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errorMsg;
        /// <summary>
        /// 本地onlinetag
        /// </summary>
        public string localPayStatus;
        /// <summary>
        /// 订单号
        /// </summary>
        public string outTradeNo;
        /// <summary>
        /// A string rather than a number, so whatever text the caller sets is sent unchanged.
        /// </summary>
        public string price;
        /// <summary>
        /// 会员类型
        /// </summary>
        public string vipType;
        /// <summary>
        /// 来源渠道
        /// </summary>
        public string source;
    }
}
