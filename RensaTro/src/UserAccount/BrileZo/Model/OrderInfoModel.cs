namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// This is the payload carried in HttpPurchaseMessageModel.data.
    /// </summary>
    public class OrderInfoModel
    {
        /// <summary>
        /// 交易号
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>
        /// 生成的支付码的URL
        /// </summary>
        public string tradeUrl { get; set; }
    }
}
