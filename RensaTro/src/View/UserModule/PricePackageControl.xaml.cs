/*
 * A user control that shows one purchasable package. UpdateGoodsInfo makes the given GoodsInfo the
 * DataContext for bindings, shows or hides the discount elements, and picks a VIP icon from
 * buyCount. Changing IsSelected through its property re-runs UpdateBrush, which sets the border
 * and text brushes from the selection state and the control's Name. The dependency properties
 * expose the icon and brushes to the XAML.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PricePackageControl.xaml 的交互逻辑
    /// </summary>
    public partial class PricePackageControl : UserControl
    {
        /// <summary>
        /// No change callback is registered, so the brushes refresh only through the IsSelected
        /// property setter, not through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PricePackageControl), new PropertyMetadata(false));

        public static readonly DependencyProperty VIPIconProperty =
           DependencyProperty.Register("VIPIcon", typeof(string), typeof(PricePackageControl), new PropertyMetadata(""));

        public static readonly DependencyProperty ForeBrushProperty =
           DependencyProperty.Register("ForeBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty BackBrushProperty =
           DependencyProperty.Register("BackBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        public GoodsInfo GoodsInfo { get; set; }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
                UpdateBrush();
            }
        }

        public string VIPIcon
        {
            get { return (string)GetValue(VIPIconProperty); }
            set { SetValue(VIPIconProperty, value); }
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
            // IsSelected starts false, so a new control gets the unselected gray border.
            UpdateBrush();
        }
        private void UpdateBrush()
        {
            // Selected clears the border and unselected draws a #CCCCCC border; the background
            // stays transparent in both cases.
            if (IsSelected)
            {
                BackBrush = Brushes.Transparent;
                BorderBrush = Brushes.Transparent;
            }
            else
            {
                BorderBrush = Utils.BrushFromRgbStr("#CCCCCC");
                BackBrush = Brushes.Transparent;
            }

            // Only controls named payBtn0 or payBtn1 get gold text; every other control gets
            // black.
            if ("payBtn0" == Name || "payBtn1" == Name)
            {
                ForeBrush = Utils.BrushFromRgbStr("#DEA047");
            }
            else
            {
                ForeBrush = Brushes.Black;
            }
        }

        public void UpdateGoodsInfo(GoodsInfo goodsInfo)
        {
            // Null input leaves the control and its current GoodsInfo unchanged.
            if (goodsInfo != null)
            {
                GoodsInfo = goodsInfo;
                this.DataContext = goodsInfo;
                // A discount of 1 or more collapses the badge and hides the real price while
                // keeping its layout space. For example, 0.8 shows both.
                if (goodsInfo.discount >= 1)
                {
                    DiscountBD.Visibility = Visibility.Collapsed;
                    tbRealPrice.Visibility = Visibility.Hidden;
                }
                else
                {
                    DiscountBD.Visibility = Visibility.Visible;
                    tbRealPrice.Visibility = Visibility.Visible;
                }

                // Values of buyCount other than 13, 12, 3 or 1 leave the previous icon in place.
                if (goodsInfo.buyCount == 13)
                {
                    VIPIcon = "/RensaTro;component/Resource/Img/ic_vip_forever.png";
                    // A later UpdateBrush call, for example from an IsSelected change, can
                    // overwrite this gold brush.
                    ForeBrush = Utils.BrushFromRgbStr("#DEA047");
                }
                else if (goodsInfo.buyCount == 12)
                {
                    VIPIcon = "/RensaTro;component/Resource/Img/ic_vip_year.png";
                }
                else if (goodsInfo.buyCount == 3)
                {  
                    VIPIcon = "/RensaTro;component/Resource/Img/pay_vip_2@2x.png";
                }
                else if (goodsInfo.buyCount == 1)
                {
                    VIPIcon = "/RensaTro;component/Resource/Img/pay_vip_3.png";
                }
            }
        }

        /// <summary>
        /// This property reads and writes the text block directly rather than through a dependency
        /// property, so XAML cannot bind to it.
        /// </summary>
        public string PricePackText
        {
            get { return tbPricePackText.Text; }
            set { tbPricePackText.Text = value; }
        }
    }
}
