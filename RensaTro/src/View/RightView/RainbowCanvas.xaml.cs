/*
 * Draws a horizontal band of equal-width solid rectangles across mCanvas, one per brush, each as
 * tall as the canvas. Render runs on Loaded and on every SizeChanged, so the band is rebuilt for
 * the current size. It takes brushes from its argument if one is given, otherwise from the
 * RainbowBrushes dependency property, otherwise from six built-in colors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// RainbowCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class RainbowCanvas : UserControl
    {
        /// <summary>
        /// Defaults to null, in which case Render falls back to the built-in colors unless a model
        /// is passed to it directly.
        /// </summary>
        public static readonly DependencyProperty RainbowBrushesProperty = DependencyProperty.Register("RainbowBrushes", typeof(RainbowModel), typeof(RainbowCanvas), new PropertyMetadata(null));

        public RainbowModel RainbowBrushes
        {
            get { return (RainbowModel)GetValue(RainbowBrushesProperty); }
            set { SetValue(RainbowBrushesProperty, value); }
        }

        public RainbowCanvas()
        {
            InitializeComponent();

            Loaded += RainbowCanvas_Loaded;
            SizeChanged += RainbowCanvas_SizeChanged;
        }

        private void RainbowCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Render();
        }

        private void RainbowCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Render();
        }

        public void Render(RainbowModel rainbowModel = null)
        {
            //绘制彩虹，有时用不到彩虹模型，用默认的6个颜色绘制
            var brushes = new List<Brush>()
            {
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#fd6d5a")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#feb40b")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#6dc354")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#518cd8")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#443295")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#994487"))
            };

            if (RainbowBrushes != null)
            {
                brushes = RainbowBrushes.Brushes;
            }

            // Checked after the property, so a model passed as the argument wins over
            // RainbowBrushes.
            if (rainbowModel != null)
            {
                brushes = rainbowModel.Brushes;
            }


            // 获取容器宽度
            var width = mCanvas.ActualWidth;
            var height = mCanvas.ActualHeight;

            // 计算每个块宽度
            var averageWidth = Math.Round((width / brushes.Count), 2);
            var left = 0.0;

            // Cleared first so repeated renders on resize replace the strips instead of stacking
            // them.
            mCanvas.Children.Clear();

            foreach (var item in brushes)
            {
                Rectangle rectangle = new Rectangle();
                rectangle.Fill = item;

                Canvas.SetLeft(rectangle, left);
                Canvas.SetTop(rectangle, 0);
                rectangle.Width = averageWidth;
                rectangle.Height = height;

                left += averageWidth;

                mCanvas.Children.Add(rectangle);
            }
        }
    }
}
