/*
 * A WPF control showing one price package, with its selection state and brushes kept as dependency
 * properties. UpdateBrush sets the border and foreground from IsSelected and the control's Name;
 * the constructor and the IsSelected setter both call it. UpdateGoodsInfo stores a GoodsInfo,
 * makes it the DataContext, shows or hides the discount badge and picks the icon by buy count.
 * UpdateBrush and UpdateGoodsInfo both write ForeBrush, so whichever runs last sets the colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PricePackageControl.xaml 的交互逻辑
    /// </summary>
    public partial class PricePackageControl : UserControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(PricePackageControl), new PropertyMetadata(default(bool)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // UpdateBrush runs only when the value is assigned through this CLR wrapper, because
            // bindings and styles call SetValue on the dependency property directly.
            set
            {
                SetValue(IsSelectedProperty, value);
                UpdateBrush();
            }
        }

        public static readonly DependencyProperty VIPIconProperty = DependencyProperty.Register(
            "VIPIcon", typeof(string), typeof(PricePackageControl), new PropertyMetadata("" ));

        public string VIPIcon
        {
            get { return (string)GetValue(VIPIconProperty); }
            set => SetValue(VIPIconProperty, value);
        }

        public static readonly DependencyProperty ForeBrushProperty = DependencyProperty.Register(
            "ForeBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        public SolidColorBrush ForeBrush
        {
            get { return (SolidColorBrush) GetValue(ForeBrushProperty); }
            set => SetValue(ForeBrushProperty, value);
        }

        public static readonly DependencyProperty BackBrushProperty = DependencyProperty.Register(
            "BackBrush", typeof(SolidColorBrush), typeof(PricePackageControl), new PropertyMetadata(Brushes.Transparent));

        public SolidColorBrush BackBrush
        {
            get { return (SolidColorBrush)GetValue(BackBrushProperty); }
            set => SetValue(BackBrushProperty, value);
        }

        public PricePackageControl()
        {
            InitializeComponent();

            UpdateBrush();
        }

        public GoodsInfo GoodsInfo { get; set; }

        /// <summary>
        /// BackBrush ends up Transparent in both branches, so selection changes only the border.
        /// Selected means a transparent border, and unselected means a #CCCCCC border.
        /// </summary>
        void UpdateBrush()
        {
            // 选中了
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

            // The foreground depends on the control's Name and not on the goods: a control named
            // payBtn0 gets #DEA047, and any other control gets black.
            if (Name == "payBtn0")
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
            // A null argument changes nothing, so the previous goods, icon and badge stay as they
            // were.
            if (goodsInfo != null)
            {
                GoodsInfo = goodsInfo;
                // XAML bindings in the control resolve against the goods object from this point.
                DataContext = goodsInfo;

                // 判断是否需要设置折扣效果
                if (goodsInfo.discount >= 1)
                {
                    DiscountBD.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DiscountBD.Visibility = Visibility.Visible;
                }

                // 设置背景色
                if (goodsInfo.buyCount == 13)
                {
                    VIPIcon = $"/RensaTro;component/Resource/Img/pay_vip_0@2x.png";
                    ForeBrush = Utils.BrushFromRgbStr("#DEA047");

                    LinearGradientBrush gb = new LinearGradientBrush();
                    gb.GradientStops.Add(new GradientStop(ColorUtil.ARGBHexToColor("#F1CB96"), 0));
                    gb.GradientStops.Add(new GradientStop(ColorUtil.ARGBHexToColor("#E9B67F"), 1));
                    DiscountBD.Background = gb;
                }
                else
                {
                    // For counts other than 13, 12, 3 or 1, VIPIcon keeps its last value, which
                    // starts as an empty string.
                    if (goodsInfo.buyCount == 12)
                    {
                        VIPIcon = $"/RensaTro;component/Resource/Img/pay_vip_1@2x.png";
                    }
                    else if (goodsInfo.buyCount == 3)
                    {
                        VIPIcon = $"/RensaTro;component/Resource/Img/pay_vip_2@2x.png";
                    }
                    else if (goodsInfo.buyCount == 1)
                    {
                        VIPIcon = $"/RensaTro;component/Resource/Img/pay_vip_3@2x.png";
                    }
                }
            }
        }


        /// <summary>
        /// This reads and writes the text block directly and is not a dependency property, so it
        /// cannot be a binding target.
        /// </summary>
        public string PricePackText
        {
            get { return tbPricePackText.Text; }
            set { tbPricePackText.Text = value; }
        }
    }
}
