namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// Inheriting BaseModel means a notice also carries mchId, appId, nonce, timestamp, version,
    /// sign and signType. payFee is in fen, so 1990 means 19.90.
    /// </summary>
    public class PaymentNoticeModel :BaseModel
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
        /// 支付金额，单位为“分”（Double类型）
        /// </summary>
        public double payFee { get; set; }

        /// <summary>
        /// 支付状态，枚举类型（支付取消：-1；待支付：0；支付失败：5；支付成功：6；支付处理中：7）
        /// </summary>
        public string payStatus { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }


        public string attach { get; set; }

    }
}
