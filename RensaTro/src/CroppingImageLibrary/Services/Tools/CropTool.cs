/*
 * Owns the single rectangle shape on the crop canvas and keeps its last drawn bounds as numbers,
 * which CropService reads back. Redraw stores the given rect first and then positions and sizes
 * the shape from it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CroppingImageLibrary.Services.Tools
{
    /// <summary>
    /// The dashed selection rectangle on the crop layer.
    /// </summary>
    public class CropTool
    {
        /// <summary>
        /// The rectangle ignores hit tests, so a press inside an old selection reaches the canvas
        /// and starts a new drag. The fill alpha of 0x40 (64 of 255) keeps the image visible
        /// beneath it.
        /// </summary>
        private readonly Rectangle _rectangle = new Rectangle
        {
            Stroke = Brushes.White, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 2 },
            Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF)), IsHitTestVisible = false
        };

        public double TopLeftX { get; private set; }
        public double TopLeftY { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        /// <summary>
        /// Derived values: TopLeftX 10 with Width 40 gives 50.
        /// </summary>
        public double BottomRightX => TopLeftX + Width;
        public double BottomRightY => TopLeftY + Height;

        public CropTool(Canvas canvas)
        {
            canvas.Children.Add(_rectangle);
        }

        /// <summary>
        /// A zero-size rect, as ResetCropLayer passes, leaves nothing visible and sets all stored
        /// bounds to 0.
        /// </summary>
        public void Redraw(Rect rect)
        {
            TopLeftX = rect.X;
            TopLeftY = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
            Canvas.SetLeft(_rectangle, TopLeftX);
            Canvas.SetTop(_rectangle, TopLeftY);
            _rectangle.Width = Width;
            _rectangle.Height = Height;
        }
    }
}
