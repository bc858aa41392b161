/*
 * Draws a small icon as a DrawingVisual and picks what to draw by its content. That is a geometry
 * scaled to the icon width over a rounded background, a bitmap stretched to the frame, a bordered
 * text card, or a rounded fill. The Location, Size and Frame setters keep those three values
 * consistent. Only Hovered triggers a redraw, so other changes take effect at the next Render
 * call. RenderInContext draws the same content, without the hover highlight, into a context owned
 * by the caller.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Visualize
{
    public class VisualIcon : DrawingVisual
    {
        private BitmapImage _imageIcon;
        private Brush _backColor;
        private Thickness _margin = new Thickness(1);
        private Geometry _geometryIcon;
        private Brush _renderColor;
        private Point _location;
        private Size _size;
        /// <summary>
        /// Cached from _location and _size; each position setter rewrites the fields it does not
        /// set, so the three never disagree.
        /// </summary>
        private Rect _frame;
        private bool _hovered;
        // 高亮颜色
        private static readonly Brush _hoverBrush = new SolidColorBrush(Color.FromArgb(0x50, 0x00, 0x70, 0xF5));
        private static readonly Brush _hoverPen = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x70, 0xF5));

        // 公共属性
        public Brush BorderBrush;
        public double CornerRadius { get; set; }

        public object Tag { get; set; }
        public string Text { get; set; }
        public FormattedText ContentText { get; set; }
        public FormattedText TipText { get; set; }// 显示提示文字
        public Brush BackColor
        {
            get => _backColor;
            set => _backColor = value;
        }

        public Thickness Margin
        {
            get => _margin;
            set => _margin = value;
        }

        public Geometry GeometryIcon
        {
            get => _geometryIcon;
            set => _geometryIcon = value;
        }

        public BitmapImage ImageIcon
        {
            get => _imageIcon;
            set => _imageIcon = value;
        }

        public Point Location
        {
            get => _location;
            set
            {
                _location = value;
                _frame = new Rect(_location, _size);
            }
        }

        public Size Size
        {
            get => _size;
            set
            {
                _size = value;
                _frame = new Rect(_location, _size);
            }
        }

        public Rect Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                _location = _frame.Location;
                _size = _frame.Size;
            }
        }

        public bool Hovered
        {
            get => _hovered;
            set
            {
                if (_hovered != value)
                {
                    _hovered = value;
                    Render();
                }
            }
        }


        public VisualIcon(Rect frame, Geometry geometryIcon, Brush renderColor)
        {
            // Assigned through the Frame property, so _location and _size are filled from it as
            // well.
            Frame = frame;
            _geometryIcon = geometryIcon;
            _renderColor = renderColor;
            CornerRadius = 0;
            _backColor = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));
        }

        private VisualIcon(Rect frame, BitmapImage imageIcon, Brush renderColor)
        {
            Frame = frame;
            _imageIcon = imageIcon;
            _renderColor = renderColor;
            CornerRadius = 0;
            _backColor = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));
        }

        public void Render()
        {
            using (var dc = RenderOpen())
            {
                if (Hovered)
                {
                    // Drawn first so that the icon content is painted over the highlight.
                    dc.DrawRoundedRectangle(_hoverBrush, new Pen(_hoverPen, 1), Frame, 3, 3);  // 鼠标悬浮高亮显示
                }
                if (_geometryIcon != null)
                {
                    var geometry = _geometryIcon;
                    Pen bp = null;
                    if (BorderBrush != null)
                    {
                        bp = new Pen(BorderBrush, 1);
                    }
                    dc.DrawRoundedRectangle(BackColor, bp,
                    new Rect(new Point(Location.X, Location.Y), new Size(_size.Width, _size.Height)), CornerRadius, CornerRadius);


                    // An icon 20 wide with a geometry 40 wide gives a ratio of 0.5. The scale is
                    // about Location, so geometry drawn from (0,0) starts at the icon's top-left
                    // corner.
                    double ratio = _size.Width / geometry.Bounds.Width;
                    dc.PushTransform(new TranslateTransform(Location.X, Location.Y));
                    dc.PushTransform(new ScaleTransform(ratio, ratio));
                    dc.DrawGeometry(_renderColor, new Pen(_renderColor, 1), geometry);
                }
                else if (_imageIcon != null)
                {
                    var icon = _imageIcon;
                    dc.DrawImage(icon, new Rect(Location, Size));
                }
                else
                {
                    // 显示文本而不是颜色块
                    if (string.IsNullOrEmpty(Text) && ContentText != null)
                    {
                        // The card is drawn only when Text is empty and ContentText is set; a
                        // non-empty Text falls through to the rounded fill below.
                        var pen = new Pen(new SolidColorBrush(Color.FromRgb(0x69, 0x69, 0x69)), 0.4);
                        // Insetting by the 0.4 pen width keeps the stroke, which straddles the
                        // rectangle edge, inside the frame.
                        dc.DrawRoundedRectangle(Brushes.White, pen, new Rect(new Point(Location.X + 0.4, Location.Y + 0.4), new Size(_size.Width - 0.8, _size.Height - 0.8)), 0, 0);
                        dc.DrawText(ContentText, new Point(Location.X + 8, Location.Y + 3));
                        if (TipText != null)
                        {
                            // The tip starts 5 units plus the content height below the top. With a
                            // content height of 16 it sits at 21, which is two units under where
                            // the content text ends at 19.
                            dc.DrawText(TipText, new Point(Location.X + 8, Location.Y + 5 + ContentText.Height));
                        }
                    }
                    else
                    {
                        Rect r = new Rect(Location.X + Margin.Left, Location.Y + Margin.Top, Size.Width - Margin.Left - Margin.Right, Size.Height - Margin.Top - Margin.Bottom);
                        // Radii of half the width and height fully round the ends. With the
                        // default 1-unit margin, a 20 by 20 icon becomes an 18 by 18 circle.
                        dc.DrawRoundedRectangle(BackColor, null, r, r.Width / 2, r.Height / 2);
                    }
                }
            }
        }

        public void RenderInContext(DrawingContext dc)
        {
            if (_geometryIcon != null)
            {
                var geometry = _geometryIcon;
                // Unlike Render, the background here always uses half-size radii instead of
                // CornerRadius, and it has no border pen.
                dc.DrawRoundedRectangle(BackColor, null, new Rect(Location, _size), _size.Width / 2, _size.Height / 2);

                double ratio = _size.Width / geometry.Bounds.Width;
                var trans1 = new TranslateTransform(Location.X, Location.Y);
                var trans2 = new ScaleTransform(ratio, ratio);

                dc.PushTransform(trans1);
                dc.PushTransform(trans2);
                dc.DrawGeometry(_renderColor, new Pen(_renderColor, 1), geometry);

                // The transforms are popped, so they cancel the offset for later drawing and
                // leave the caller's transform stack as it was.
                dc.Pop();
                dc.Pop();
            }
            else if (_imageIcon != null)
            {
                var icon = _imageIcon;
                dc.DrawImage(icon, new Rect(Location, Size));
            }
            else
            {
                dc.DrawRectangle(BackColor, null, new Rect(Location, Size));
            }
        }
    }
}
