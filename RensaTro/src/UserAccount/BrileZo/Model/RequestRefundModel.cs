namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// refundAmount is an integer count of fen held as text, so "500" refunds 5.00.
    /// </summary>
    public class RequestRefundModel : BaseModel
    {
        /// <summary>
        /// 支付平台生成的支付码
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>
        /// 退款金额, int 单位为“分”
        /// </summary>
        public string refundAmount { get; set; }

        /// <summary>
        /// 商家退款结果通知地址, Url 异步回调给应用方的ReFund结果
        /// </summary>
        public string refundNotify { get; set; }

    }
}
