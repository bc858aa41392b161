/*
 * Holds one membership product as sent to and read from the server, plus the order numbers that
 * the pay QR-code calls write back into it; CloudSpaceModel carries three space figures.
 */
using System;
using System.ComponentModel;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 会员商品：price 为原价，RealPrice 为折后价
    /// </summary>
    public class GoodsInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through OnPropertyChanged; the property setters here do not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string functionId { get; set; }

        public string subject { get; set; }

        public double price { get; set; }

        public double discount { get; set; } = 1;

        public int buyCount { get; set; }

        public string Unit { get; set; }

        public bool IsRecommand { get; set; }

        public bool Recommended => IsRecommand;

        public string FormattedPrice { get; set; }

        /// <summary>
        /// Rounded to two places with Math.Round's default to-even rule: price 99.9 with discount
        /// 0.8 gives 79.92, and with the default discount of 1 it is just price rounded.
        /// </summary>
        public double RealPrice => Math.Round(price * discount, 2);

        public double RetainWindowPrice { get; set; }

        public double CutDownPrice { get; set; }

        public string PayLink { get; set; }

        public string UserID { get; set; }

        public string UserEmail { get; set; }

        public string WeChatOrderNumber { get; set; }

        public string AliPayOrderNumber { get; set; }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 云端空间（KB）
    /// </summary>
    public class CloudSpaceModel
    {
        public long usedDataSpace { get; set; }

        public long usedImgSpace { get; set; }

        public long ratedSpace { get; set; }
    }
}
