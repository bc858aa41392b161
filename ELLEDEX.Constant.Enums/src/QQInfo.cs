/*
 * Plain data holder with four settable properties and no behaviour.
 */
namespace ELLEDEX.Constant.Enums {
    public class QQInfo {
        public int num { get; set; }
        public string url { get; set; }
        public string qq { get; set; }
        public string edition { get; set; }
    }
}
