/*
 * A selectable price-package tile that holds one GoodsInfo and repaints itself from its selection
 * state. IsSelected and the two brushes are dependency properties that the XAML can bind to, and
 * the IsSelected setter calls UpdateBrush to swap ForeBrush, BackBrush and BorderBrush between two
 * palettes. UpdateGoodsInfo binds the package as DataContext and shows the discount badge only
 * when discount is below 1.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PricePackageControl.xaml 的交互逻辑
    /// </summary>
    public partial class PricePackageControl : UserControl
    {
        /// <summary>
        /// Defaults to false, so the constructor's UpdateBrush call paints the unselected look.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PricePackageControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ForeBrushProperty =
            DependencyProperty.Register("ForeBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty BackBrushProperty =
            DependencyProperty.Register("BackBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Brushes refresh only when the value is set through this CLR setter. A binding, or
        /// SetValue on IsSelectedProperty, changes the value without repainting because no
        /// property-changed callback is registered.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
                UpdateBrush();//执行Brush 变化
            }
        }
        public SolidColorBrush ForeBrush
        {
            get { return (SolidColorBrush)GetValue(ForeBrushProperty); }
            set { SetValue(ForeBrushProperty, value); }
        }
        public SolidColorBrush BackBrush
        {
            get { return (SolidColorBrush)GetValue(BackBrushProperty); }
            set { SetValue(BackBrushProperty, value); }
        }

        public PricePackageControl()
        {
            InitializeComponent();
            UpdateBrush();
        }

        public GoodsInfo GoodsInfo { get; set; }

        /// <summary>
        /// In the selected state ForeBrush and BorderBrush share one color and BackBrush gets
        /// another. In the unselected state the border and text get two other colors and the
        /// background is transparent.
        /// </summary>
        private void UpdateBrush()
        {
            if (this.IsSelected)
            {
                this.ForeBrush = Utils.BrushFromRgbStr("#0168FF");
                this.BackBrush = Utils.BrushFromRgbStr("#D8E8FF");
                this.BorderBrush = Utils.BrushFromRgbStr("#0168FF");
            }
            else
            {
                this.BorderBrush = Utils.BrushFromRgbStr("#CCCCCC");
                this.ForeBrush = Utils.BrushFromRgbStr("#555555");
                this.BackBrush = Brushes.Transparent;
            }
        }


        /// <summary>
        /// 更新对应的GoodsInfo信息，刷新UI-Data
        /// </summary>
        /// <param name="goodsInfo"></param>
        public void UpdateGoodsInfo(GoodsInfo goodsInfo)
        {
            // A null package is ignored, leaving the previous GoodsInfo and binding in place.
            if (goodsInfo != null)
            {
                GoodsInfo = goodsInfo;
                this.DataContext = goodsInfo;

                // A discount of 1 or more hides the badge: 0.8 shows it, while 1.0 and 1.2 hide
                // it.
                if (goodsInfo.discount >= 1)
                {
                    DiscountBD.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DiscountBD.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reads and writes the text block directly rather than going through a dependency
        /// property, so it cannot be a binding target.
        /// </summary>
        public string PricePackText
        {
            get
            {
                return this.tbPricePackText.Text;
            }
            set
            {
                this.tbPricePackText.Text = value;
            }
        }
    }
}
