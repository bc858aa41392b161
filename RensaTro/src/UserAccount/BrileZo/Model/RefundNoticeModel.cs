namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// This uses the same inherited fields as PaymentNoticeModel. tradeNo is a long here but a
    /// string in RequestRefundModel.
    /// </summary>
    public class RefundNoticeModel : BaseModel
    {
        /// <summary>
        /// 字符集,参数签名前必须先编码
        /// </summary>
        public string charSet { get; set; } = "utf-8";

        public string mchNo { get; set; }

        /// <summary>
        /// 支付宝号，支付平台生成的订单交易号
        /// </summary>
        public long tradeNo { get; set; }

        /// <summary>
        /// 商号流水号,商号后台生成的流水号
        /// </summary>
        public string serialsNo { get; set; }

        /// <summary>
        /// 退款金额，单位为“分”（Double类型）
        /// </summary>
        public double refundFee { get; set; }

        /// <summary>
        /// 退款状态，枚举类型（退款成功：1；退款失败：2）
        /// </summary>
        public string refundStatus { get; set; }

        /// <summary>
        /// 退款时间
        /// </summary>
        public string refundTime { get; set; }

        public string attach { get; set; }
    }
}
