namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// succ and statusCode are strings, so JSON booleans and numbers bind here as text.
    /// </summary>
    public class HttpPurchaseMessageModel
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public string succ { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        public string statusCode { get; set; }

        /// <summary>
        /// 响应数据
        /// </summary>
        public OrderInfoModel data { get; set; }

        /// <summary>
        /// 时间戳(单位为毫秒)
        /// </summary>
        public string time { get; set; }

    }
}
