namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// VIP访问
    /// </summary>
    public class VIPAccessOperation
    {
        /// <summary>
        /// 是VIP
        /// </summary>
        public bool IsVip { get; set; }
        /// <summary>
        /// VIP时长/天
        /// </summary>
        public int Days { get; set; }
        /// <summary>
        /// 自动保存次数
        /// </summary>
        public int Counts { get; set; }
        /// <summary>
        /// 是否购买
        /// </summary>
        public bool Purchased { get; set; }
    }
}
