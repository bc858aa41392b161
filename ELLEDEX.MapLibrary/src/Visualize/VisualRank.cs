/*
 * Draws a node's importance badge into a WPF DrawingVisual. The badge shapes are loaded once per
 * type from a resource dictionary, and Location, Size and Frame are kept in step so every drawing
 * routine can place shapes relative to the frame's top-left corner. Render replaces the visual's
 * content with an optional dashed border and the rank glyph picked by RenderStar4 from Rank.
 * RenderGuidline also replaces the content, with a dashed line, and stores its brush in
 * BorderBrush, which the next Render then uses for the border. The other star and background
 * routines are alternative layouts that draw through the same DrawGeometryInBounds helper.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Visualize
{
    /// <summary>
    /// 用于显示节点分支重要度的DrawingVisual
    /// </summary>
    public class VisualRank : DrawingVisual
    {
        static VisualRank()
        {
            // The dictionary is read once for the type. A key that is missing, or that holds
            // something other than a Geometry, leaves the matching field null.
            ResourceDictionary Geometries = new ResourceDictionary() { Source = new Uri("/ELLEDEX.MapLibrary;component/Resource/Geometries.xaml", UriKind.Relative) };
            if (Geometries.Contains("markIcon_background")) defaultGeometry_1 = Geometries["markIcon_background"] as Geometry;
            if (Geometries.Contains("markIcon_background2")) defaultGeometry_2 = Geometries["markIcon_background2"] as Geometry;
            if (Geometries.Contains("markIcon_star1")) starGeometry = Geometries["markIcon_star1"] as Geometry;
            if (Geometries.Contains("rank_star1")) rankGeometry_1 = Geometries["rank_star1"] as Geometry;
            if (Geometries.Contains("rank_star2")) rankGeometry_2 = Geometries["rank_star2"] as Geometry;
            if (Geometries.Contains("rank_star3")) rankGeometry_3 = Geometries["rank_star3"] as Geometry;
        }

        private static readonly Geometry defaultGeometry_1;
        private static readonly Geometry defaultGeometry_2;
        private static readonly Geometry starGeometry;

        private static readonly Geometry rankGeometry_1;
        private static readonly Geometry rankGeometry_2;
        private static readonly Geometry rankGeometry_3;

        public Point Position;
        public MindBaseNode Node;
        public Layout.LayoutGuidelineInfo LayoutGuidelineInfo;
        public Brush BorderBrush { get; set; }
        public double LineExtendGap { get; set; } = 3;
        public double Rank{ get; set; } = 5;
        public Brush Background { get; set; } = System.Windows.Media.Brushes.Transparent;
        private Point _location;
        private Size _size;
        private Rect _frame;
        private Brush _renderColor;

        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                // Rebuilding _frame from the stored size keeps the invariant that _frame always
                // equals Rect(_location, _size), whichever of the three properties was set last.
                _location = value;
                _frame = new Rect(_location, _size);
            }
        }

        public Size Size
        {
            get { return _size; }
            set
            {
                _size = value;
                _frame = new Rect(_location, _size);
            }
        }

        public Rect Frame
        {
            get
            {
                return _frame;
            }
            set
            {
                // Splitting the frame back into location and size keeps the other two properties
                // consistent with it.
                _frame = value;
                _location = _frame.Location;
                _size = _frame.Size;
            }
        }

        /// <summary>
        /// 渲染颜色，其实节点的重要度对应节点的颜色 
        /// </summary>
        public Brush RenderColor
        {
            set
            {
                this._renderColor = value;
            }
            get
            {
                return this._renderColor;
            }
        }

        public VisualRank(MindBaseNode node, Rect frame, Brush renderColor)
        {
            Node = node;
            // Going through the Frame setter also fills _location and _size, which the drawing
            // routines read. Nothing is drawn until Render or RenderGuidline is called.
            Frame = frame;
            this._renderColor = renderColor;
        }

        /// <summary>
        /// 渲染引导线
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void RenderGuidline(Brush brush, Point start, Point end)
        {
            // RenderOpen discards whatever this visual drew before, so a guideline and the rank
            // badge cannot both be shown on the same instance.
            using (DrawingContext dc = RenderOpen())
            {
                // Storing the brush means a later Render draws the frame border with this same
                // brush.
                BorderBrush = brush;
                Pen penToUse = null;
                if (BorderBrush != null)
                {
                    penToUse = new Pen(BorderBrush, 0.5);
                    // WPF dash lengths are multiples of the pen thickness, so at 0.5 thickness
                    // this gives 5-unit dashes and 5-unit gaps.
                    List<double> ds = new List<double>() { 10, 10 };
                    penToUse.DashStyle = new DashStyle(ds, 0);
                }
                // With a null brush the pen is null, and DrawLine then draws nothing.
                dc.DrawLine(penToUse, start, end);
            }
        }
        
        public void Render()
        {
            using (DrawingContext dc = RenderOpen())
            {
                RenderInContext(dc);
            }
        }

        /// <summary>
        /// Internal so a caller can draw this badge into a context it already has open, instead of
        /// replacing this visual's own content.
        /// </summary>
        internal void RenderInContext(DrawingContext dc)
        {
            Pen penToUse = null;
            if (BorderBrush != null)
            {
                penToUse = new Pen(BorderBrush, 1);
                List<double> ds = new List<double>() { 10, 10 };
                penToUse.DashStyle = new DashStyle(ds, 0);
            }

            // The guideline set is not popped here, so it stays on the context's stack for
            // anything drawn after it into the same context.
            dc.PushGuidelineSet(GenerateClearGuidelines(_frame.Location, _frame.Size));

            // The transparent fill, unlike a null brush, makes the whole frame hit-testable. The
            // dashed outline appears only when BorderBrush is set.
            dc.DrawRectangle(Brushes.Transparent, penToUse, _frame);
            RenderStar4(dc);
        }


        /// <summary>
        /// 不推荐
        /// 
        /// 缺点：1.重要度星级太小，而且只可设定1||2||3||4||5
        /// </summary>
        /// <param name="dc"></param>
        private void RenderBackground(DrawingContext dc)
        {
            Brush background = new SolidColorBrush(Color.FromRgb(255, 205, 0));
            Brush background2 = new SolidColorBrush(Color.FromRgb(255, 178, 0));

            // Rank is a double, so only the exact values 1 to 5 match. Any other value, including
            // rank 1, keeps the two starting colours.
            switch (Rank)
            {
                case 1:
                    break;
                case 2:
                    background = new SolidColorBrush(Color.FromRgb(255, 178, 0));
                    background2 = new SolidColorBrush(Color.FromRgb(255, 145, 45));
                    break;
                case 3:
                    background = new SolidColorBrush(Color.FromRgb(255, 145, 45));
                    background2 = new SolidColorBrush(Color.FromRgb(255, 109, 71));
                    break;
                case 4:
                    background = new SolidColorBrush(Color.FromRgb(255, 109, 71));
                    background2 = new SolidColorBrush(Color.FromRgb(255, 83, 71));
                    break;
                case 5:
                    background = new SolidColorBrush(Color.FromRgb(255, 83, 71));
                    background2 = new SolidColorBrush(Color.FromRgb(254, 53, 39));
                    break;
                default:
                    break;
            }

            // The first shape is scaled uniformly so that its width equals the frame width. For
            // example, a frame 36 wide and a shape 18 wide give a scale of 2.
            double scaleSize = _size.Width / defaultGeometry_1.Bounds.Width;

            TranslateTransform translateTransform1 = new TranslateTransform(Location.X, Location.Y);
            ScaleTransform scaleTransform1 = new ScaleTransform(scaleSize, scaleSize);
            dc.PushTransform(translateTransform1);
            dc.PushTransform(scaleTransform1);
            dc.DrawGeometry(background, new Pen(background, 1), defaultGeometry_1);
            // Only the scale is popped, so the next translation is still relative to Location and
            // is not scaled. The second shape therefore starts at the frame's right edge.
            dc.Pop();

            // The smaller mark is drawn at one eighth of the main shape's scale.
            double scaleSize2 = scaleSize / 8;
            scaleTransform1 = new ScaleTransform(scaleSize2, scaleSize2);
            translateTransform1 = new TranslateTransform(_size.Width, 0);
            dc.PushTransform(translateTransform1);
            dc.PushTransform(scaleTransform1);
            dc.DrawGeometry(background2, new Pen(background2, 1), defaultGeometry_2);
            dc.Pop();

            // These two pops undo the second and first translations, so every push in this method
            // is matched.
            dc.Pop();
            dc.Pop();
        }

        private void RenderStar(DrawingContext dc)
        {
            Brush myBrush = System.Windows.Media.Brushes.White;

            // The star boxes use fixed unit coordinates from the frame origin, within x 1 to 17
            // and y 1 to 13, and do not scale with Size.
            switch (Rank)
            {
                case 1:
                    DrawGeometryInBounds(dc, starGeometry, new Rect(6, 4, 6, 6), myBrush);
                    break;
                case 2:
                    DrawGeometryInBounds(dc, starGeometry, new Rect(2, 4, 6, 6), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(10, 4, 6, 6), myBrush);
                    break;
                case 3:
                    DrawGeometryInBounds(dc, starGeometry, new Rect(3, 2, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(11, 2, 4, 4), myBrush);

                    DrawGeometryInBounds(dc, starGeometry, new Rect(6, 6, 6, 6), myBrush);
                    break;
                case 4:
                    DrawGeometryInBounds(dc, starGeometry, new Rect(1, 2, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(7, 1, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(13, 2, 4, 4), myBrush);

                    DrawGeometryInBounds(dc, starGeometry, new Rect(6, 6, 6, 6), myBrush);
                    break;
                case 5:
                    DrawGeometryInBounds(dc, starGeometry, new Rect(1, 1, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(1, 9, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(6, 4, 6, 6), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(13, 1, 4, 4), myBrush);
                    DrawGeometryInBounds(dc, starGeometry, new Rect(13, 9, 4, 4), myBrush);

                    break;
                default:
                    break;
            }
        }


        private void RenderStar2(DrawingContext dc)
        {
            Brush Brush = System.Windows.Media.Brushes.Red;
            double gap = 2;
            double x = gap;
            double y = gap;

            // Red stars are placed 10 units apart starting at x = 2, then grey stars fill the row.
            // With an integer Rank from 0 to 5 there are five stars in total: for Rank 3, red at x
            // 2, 12 and 22 and grey at 32 and 42.
            for (int i = 0; i < Rank; i++)
            {
                DrawGeometryInBounds(dc, starGeometry, new Rect(x, y, 8, 8), Brush);
                x += 10; 
            }

            Brush = System.Windows.Media.Brushes.LightGray;

            for (int i = (int)Rank; i < 5; i++)
            {
                DrawGeometryInBounds(dc, starGeometry, new Rect(x, y, 8, 8), Brush);
                x += 10;
            }
        }

        private void RenderStar3(DrawingContext dc)
        {
            Brush Brush = System.Windows.Media.Brushes.Red;
            double width = (Rank * 10)+2;
            // The row is centred on the frame width, and the cast truncates the offset. For
            // example, Width 60 and Rank 3 give width 32 and x = 2 + 14 = 16, so the stars span 16
            // to 44 around the centre at 30.
            double x = 2+(int)((_size.Width - width) / 2);
            double y = 2;

            for (int i = 0; i < Rank; i++)
            {
                DrawGeometryInBounds(dc, starGeometry, new Rect(x, y, 8, 8), Brush);
                x += 10;
            }
        }

        private void RenderStar4(DrawingContext dc)
        {
            Brush Brush = System.Windows.Media.Brushes.White;
            // The bounds start at (0,0) because DrawGeometryInBounds adds Location itself.
            Rect bounds = new Rect(new Point(), Size);

            // Lower ranks map to higher-numbered shapes: rank 1 uses rankGeometry_3 and rank 3
            // uses rankGeometry_1. Any other value, including the default Rank of 5, draws no
            // glyph.
            switch (Rank)
            {
                case 1:
                    Brush = new SolidColorBrush(Color.FromRgb(255, 188, 30));
                    DrawGeometryInBounds(dc, rankGeometry_3, bounds, Brush);
                    break;
                case 2:
                    Brush = new SolidColorBrush(Color.FromRgb(255, 133, 9));
                    DrawGeometryInBounds(dc, rankGeometry_2, bounds, Brush);
                    break;
                case 3:
                    Brush = new SolidColorBrush(Color.FromRgb(255, 83, 71));
                    DrawGeometryInBounds(dc, rankGeometry_1, bounds, Brush);
                    break;
                default:
                    break;
            }
        }

        private void DrawGeometryInBounds(DrawingContext dc, Geometry geometry, Rect bounds, Brush brush)
        {
            // Only the width ratio is used, so the shape keeps its aspect ratio and bounds.Height
            // is not enforced. For example, a shape 20 wide drawn into a 6-wide box is scaled by
            // 0.3.
            double scaleSize = bounds.Width / geometry.Bounds.Width;
            TranslateTransform translateTransform1 = new TranslateTransform(this.Location.X + bounds.X, this.Location.Y + bounds.Y);
            ScaleTransform scaleTransform1 = new ScaleTransform(scaleSize, scaleSize);
            // The transform pushed last is applied to the geometry first, so a point p ends up at
            // Location + bounds.TopLeft + p × scale. Any offset of the geometry's own bounds is
            // scaled but not removed.
            dc.PushTransform(translateTransform1);
            dc.PushTransform(scaleTransform1);
            dc.DrawGeometry(brush, null, geometry);
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// 像素偏移
        /// </summary>
        /// <returns></returns>
        protected GuidelineSet GenerateClearGuidelines(Point location, Size size)
        {
            // Half-unit guidelines just outside each edge snap the rectangle to device pixels, so
            // the 1-unit border stays sharp. For example, location (10,20) with size 30×15 gives X
            // guidelines at 9.5 and 40.5 and Y guidelines at 19.5 and 35.5.
            return new GuidelineSet()
            {
                GuidelinesX =
                      {
                       location.X - 0.5,
                       location.X + size.Width + 0.5
                      },
                GuidelinesY =
                      {
                        location.Y - 0.5,
                        location.Y + size.Height + 0.5
                      }
            };
        }
    }
}
