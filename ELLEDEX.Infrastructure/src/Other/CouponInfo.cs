namespace ELLEDEX.Infrastructure.Other
{
    /// <summary>
    /// Amounts and expiry are kept as strings; callers must parse them.
    /// </summary>
    public class CouponInfo
    {
        /// <summary>
        /// 最低使用金额
        /// </summary>
        public string LowestPrice;
        /// <summary>
        /// 减免金额
        /// </summary>
        public string Reduction;
        /// <summary>
        /// 到期时间
        /// </summary>
        public string ExpireTime;
    }
}
