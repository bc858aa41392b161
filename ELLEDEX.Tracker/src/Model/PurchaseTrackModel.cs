/*
 * Purchase event payload under category purchase. Its public fields are serialized, while the base
 * class routing fields are ignored.
 */
namespace ELLEDEX.Tracker.Model
{
    public class PurchaseTrackModel : TrackModel
    {
        public string purchase_unit = "";//支付货币单位
        /// <summary>
        /// The amount is an integer count of cents, but purchase_discount is a double in yuan, so
        /// convert units before combining them.
        /// </summary>
        public int purchase_amount; //支付金额：单位分
        public string purchase_length = ""; //购买时长
        public string purchase_state = ""; //支付状态
        
        public double purchase_discount; //优惠金额:单位元
        public int purchase_times;//购买次数
        public string purchase_source = "";//购买场景
        public string purchase_mode = ""; //购买转化模式
        
        public long install_time;//安装时间
        public long last_update_time;//最近升级时间
        public string purchase_type = "";//商品类型
        public string purchase_order = "";//支付订单
        public string purchase_origin_order = "";//兑换之前的原订单
        
        public PurchaseTrackModel() : base("purchase")
        {
        }
    }
}
