// Stand-in for HandyControl's LoadingCircle: a ring of dots that turns while the control is shown.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HandyControl.Controls
{
    public class LoadingCircle : Control
    {
        /// <summary>
        /// Fixed here; HandyControl's LoadingCircle makes the dot count a settable property.
        /// </summary>
        private const int DotCount = 8;
        private readonly RotateTransform _rotate = new RotateTransform();

        public LoadingCircle()
        {
            Width = Height = 30;
            Foreground = Brushes.SteelBlue;
            RenderTransform = _rotate;
            RenderTransformOrigin = new Point(0.5, 0.5);
            IsVisibleChanged += (s, e) => _rotate.BeginAnimation(RotateTransform.AngleProperty, IsVisible
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            double dot = radius / 5;
            for (int i = 0; i < DotCount; i++)
            {
                double angle = 2 * Math.PI * i / DotCount;
                var center = new Point(ActualWidth / 2 + (radius - dot) * Math.Cos(angle), ActualHeight / 2 + (radius - dot) * Math.Sin(angle));
                dc.PushOpacity((i + 1.0) / DotCount);
                dc.DrawEllipse(Foreground, null, center, dot, dot);
                dc.Pop();
            }
        }
    }
}
