/*
 * Draws basic shapes, images, progress indicators and labels into a WPF DrawingContext that the
 * caller supplies. Most shape methods turn a bounding Rect straight into DrawingContext calls. The
 * diamond and document shapes first compute polygon vertices, then pass them to
 * DrawGeometrybyPoints, which draws them as one closed PathGeometry. Progress drawing converts
 * angles into points on a circle with GetPointOnCir, and drawingArc joins an outer and an inner
 * arc into one closed band or wedge. The only stored state is _DocSizeBase, which DrawDocument
 * recomputes at the start of every call.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Drawer
{
    public class MaterialDrawer
    {
        /// <summary>
        /// Uses the same radius on both axes, so the corners are circular, not elliptical.
        /// </summary>
        public void DrawRoundedRectangle(Rect rect, double radius, Brush brush, Pen pen, DrawingContext dc)
        {
            dc.DrawRoundedRectangle(brush, pen, rect, radius, radius);
        }

        public void DrawOval(Rect rect, Brush brush, Pen pen, DrawingContext dc)
        {
            // The ellipse is centred in the rect, with radii equal to half its width and half its
            // height, so it touches all four sides.
            dc.DrawEllipse(brush, pen, new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2), rect.Width/2, rect.Height/2);
        }

        public void DrawCircle(Rect rect, Brush brush, Pen pen, DrawingContext dc)
        {
            // The corner radius is half the width, so a square rect gives a full circle.
            dc.DrawRoundedRectangle(brush, pen, rect, rect.Width / 2, rect.Width / 2);
        }

        public void DrawCircleRect(Rect rect, Brush brush, Pen pen, DrawingContext dc)
        {
            // The corner radius is half the height, so a wide rect gets fully rounded ends, for
            // example a 100x20 rect with 10-unit end caps.
            dc.DrawRoundedRectangle(brush, pen, rect, rect.Height / 2, rect.Height / 2);
        }

        public void DrawDiamend(Rect rect, Brush brush, Pen pen, DrawingContext dc)
        {
            // A zero-width or zero-height rect returns before any geometry is built.
            if (rect.Size.Width == 0 || rect.Size.Height == 0)
                return;
            var center = GetRectCenter(rect);

            Point[] points = new Point[4];

            // Each coordinate is snapped to an odd value by dropping the remainder mod 2 and
            // adding 1. For non-negative values, 10 and 10.5 both become 11, and 11 stays 11.
            var left = rect.Left - rect.Left % 2 + 1;
            var right = rect.Right - rect.Right % 2 + 1;
            var top = rect.Top - rect.Top % 2 + 1;
            var bottom = rect.Bottom - rect.Bottom % 2 + 1;
            var centerX = center.X - center.X % 2 + 1;
            var centerY = center.Y - center.Y % 2 + 1;
            // The vertices are left-middle, top-middle, right-middle and bottom-middle, in
            // clockwise order.
            points[0] = new Point(left, centerY);
            points[1] = new Point(centerX, top);
            points[2] = new Point(right, centerY);
            points[3] = new Point(centerX, bottom);
            DrawGeometrybyPoints(points, brush, pen, dc);
        }

        /// <summary>
        /// 根据点绘制多边形
        /// </summary>
        /// <param name="points">顶点数据</param>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        private void DrawGeometrybyPoints(Point[] points, Brush brush, Pen pen, DrawingContext dc)
        {
            // Needs at least two points. The first point starts the figure and each later point
            // adds a stroked line segment.
            if (points.Length < 2)
                return;

            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = points[0];
            // Closing the figure adds the edge from the last point back to the first, so the
            // caller does not repeat the start point.
            pathFigure.IsClosed = true;
            for (int i = 1; i < points.Length; i++)
            {
                pathFigure.Segments.Add(new LineSegment(points[i], true));
            }
            pathGeometry.Figures.Add(pathFigure);
            dc.DrawGeometry(brush, pen, pathGeometry);
        }


        /// <summary>
        /// Caps the reference size that all document-shape proportions scale from. Rects wider than
        /// 120 still use 120.
        /// </summary>
        private double DefaultDocSizeBase = 120;
        /// <summary>
        /// Written by DrawDocument at the start of each call and read only within that call.
        /// </summary>
        private double _DocSizeBase;

        public void DrawDocument(Rect rect, Brush brush, Pen pen, DrawingContext dc)
        {
            // All offsets below are fractions of this base. For a 200-wide rect the base is 120,
            // so total is 16.68, topLineWidth 32.4, leftSightWidth 3.6 and rsightHeight 6.24.
            _DocSizeBase = Math.Min(rect.Width, DefaultDocSizeBase);
            //绘制图形中最高点到最底点的高度
            double total = 0.139 * _DocSizeBase;
            //绘制图形右上侧边缘的高度
            double rsightHeight = 0.052 * _DocSizeBase;
            //绘制出的图形左上点到右上点的距离
            double topLineWidth = 0.27 * _DocSizeBase;
            //绘制出的图形左上点到最上角的距离
            double leftSightWidth = 0.03 * _DocSizeBase;
            //纵向偏移量，使图形可适配且完整绘制
            double calculateY = _DocSizeBase * 0.139;
            Point[] points = new Point[6];
            // total and calculateY are equal, so the top edge lies at rect.Y. With a base of 120,
            // points[2] drops to Y+16.68 and points[3] to Y+10.44, which cuts the top-right corner
            // before the right side runs down to the bottom.
            points[0] = new Point(rect.X, rect.Y - total + calculateY);
            points[1] = new Point(rect.X + rect.Width - topLineWidth, rect.Y - total + calculateY);
            points[2] = new Point(rect.X + rect.Width - leftSightWidth, rect.Y + +calculateY);
            points[3] = new Point(rect.Right, rect.Y - rsightHeight + calculateY);
            points[4] = new Point(rect.Right, rect.Bottom);
            points[5] = new Point(rect.X, rect.Bottom);
            DrawGeometrybyPoints(points, brush, pen, dc);
            //绘制图形顶部折痕的偏移量
            double creaseWidth = 0.014 * _DocSizeBase;
            double creaseHeight = 0.072 * _DocSizeBase;
            Point[] points2 = new Point[3];
            // The fill colour is read back from the brush's string form. Each channel is then
            // moved by 10 for the crease fill: darker when above 10, otherwise lighter, so the
            // value stays within 0-255.
            var Color = (Color)ColorConverter.ConvertFromString(brush.ToString());
            if (Color.R > 10)
                Color.R -= 10;
            else
                Color.R += 10;
            if (Color.G > 10)
                Color.G -= 10;
            else
                Color.G += 10;
            if (Color.B > 10)
                Color.B -= 10;
            else
                Color.B += 10;
            brush = new SolidColorBrush(Color);
            double curOffset = 0.25 * _DocSizeBase;
            double curOffsetHeight = 0.033 * _DocSizeBase;
            // Crease triangle on the cut corner. With a base of 120 its points are (Right-30, Y),
            // (Right-3.96, Y+15) and (Right, Y+8.04). It is drawn over the body with the same pen.
            points2[0] = new Point(rect.X + rect.Width - curOffset, rect.Y - total + calculateY);
            points2[1] = new Point(rect.X + rect.Width - curOffsetHeight, rect.Y - creaseWidth + calculateY);
            points2[2] = new Point(rect.Right, rect.Y - creaseHeight + calculateY);
            DrawGeometrybyPoints(points2, brush, pen, dc);
        }

        public Point GetRectCenter(Rect rect)
        {
            var X = rect.X + rect.Width / 2;
            var Y = rect.Y + rect.Height / 2;
            return new Point(X, Y);
        }

        public void DrawLine(Point p1, Point p2, Pen pen, DrawingContext dc)
        {
            dc.DrawLine(pen, p1, p2);
        }

        public void DrawImage(ImageSource image, Rect rect, DrawingContext dc)
        {
            dc.DrawImage(image, rect);
        }

        public void DrawProgress(Rect rect, double progress, Brush brush, DrawingContext dc)
        {
            // The thin outline ring is drawn only while progress is below 1. The filled wedge is
            // drawn in every case.
            if(progress < 1)
                dc.DrawGeometry(brush, null, GetCricleGeometry(rect));
            // The wedge is inset 3 units on each side, which leaves a gap between it and the
            // outline ring.
            Rect new_rect = new Rect(rect.X + 3, rect.Y + 3, rect.Width - 6, rect.Size.Height - 6);
            dc.DrawGeometry(brush, null, GetProgressGeometry(progress, new_rect));
            
        }
        public void DrawProgressText(Rect rect,FormattedText formattedText,DrawingContext dc)
        {
            Size textSize = new Size(formattedText.Width, formattedText.Height);
            // Centres the text horizontally on the rect and places its top 10 units below the
            // rect's bottom edge.
            var startX = (rect.Width - textSize.Width) / 2;//获取绘制文本的起始位置和宽度
            Point textTitleStartCoord = new Point(rect.X + startX, rect.Y + rect.Height+10);//绘制文本的坐标
            dc.DrawText(formattedText, textTitleStartCoord);
        }

        //根据角度获取圆上的点
        private Point GetPointOnCir(Point CenterPoint, double r, double angel) 
    {
        Point pt = new Point();
        // The angle is in degrees, measured clockwise from 12 o'clock. Centre (50,50), r 10 and
        // angle 90 give (60,50).
        pt.X = r * Math.Sin(angel * Math.PI / 180) + CenterPoint.X;
        pt.Y = CenterPoint.Y - r * Math.Cos(angel * Math.PI / 180); //y轴坐标方向是向下的，所以要用中心点y坐标减去另外一条直角边样子的长度
        return pt;
    }

    //绘制圆弧
    private Geometry drawingArc(
    Point bigCirclefirstPoint, 
    Point bigCirclesecondPoint, 
    Point smallCirclefirstPoint, 
    Point smallCirclesecondPoint, 
    double bigCircleRadius, 
    double smallCircleRadius, 
    bool isLargeArc)
    {
        // Path order: outer arc clockwise from the first to the second outer point, a line in to
        // the inner end point, then the inner arc counterclockwise back to the inner start point.
        // Closing the figure joins that point to the outer start.
        PathFigure pf = new PathFigure(){ IsClosed = true};//闭合图形

            pf.StartPoint = bigCirclefirstPoint;
        //外层大圆
        pf.Segments.Add(new ArcSegment() 
        { 
        Point = bigCirclesecondPoint,//大圆终点
            IsLargeArc = isLargeArc, //大弧度扫过 true
            Size = new Size(bigCircleRadius, bigCircleRadius),
            SweepDirection = SweepDirection.Clockwise
        });
        //连接大圆终点与内层小圆终点
        pf.Segments.Add(new LineSegment() 
        { 
        Point = smallCirclesecondPoint//内层小圆终点
        });
        //内层小圆
        pf.Segments.Add(new ArcSegment() 
        { 
        Point = smallCirclefirstPoint,//闭合
            IsLargeArc = isLargeArc, //大弧度扫过 true
            Size = new Size(smallCircleRadius, smallCircleRadius),
            SweepDirection = SweepDirection.Counterclockwise
        });
        return  new PathGeometry()
        {
            Figures = { pf }
        };
    }

    private Geometry GetProgressGeometry(double percent, Rect rect)
    {
        //是否大弧度扫过
        bool isLargeArc = false;
        // Progress is capped at 0.9999 (about 359.96°) so the arc's end point never matches its
        // start, because an arc whose end points coincide is not rendered. Progress 0.25 gives
        // 90°, so the wedge runs from 12 o'clock to 3 o'clock.
        double angle = Math.Min(percent, 0.9999) * 360;
        if (angle > 180)
        {
            isLargeArc = true;
        }
        //半径
        double bigR = rect.Width / 2;//大圆半径
        // With an inner radius of 0, both inner points fall on the centre, so the band becomes a
        // pie wedge.
        double smallR = 0;//小圆半径
        //圆心点
        Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        //根据角度算出外层圆弧起始点
        Point p0 = GetPointOnCir(center, bigR, 0);
        //根据角度算出外层圆弧终点
        Point p1 = GetPointOnCir(center, bigR, angle);
        //根据角度算出内层圆弧起始点
        Point p2 = GetPointOnCir(center, smallR, 0);
        //根据角度算出内层圆弧终点
        Point p3 = GetPointOnCir(center, smallR, angle);
        return drawingArc(p0, p1, p2, p3, bigR, smallR, isLargeArc);
    }
    private Geometry GetCricleGeometry(Rect rect)
    {
        //是否大弧度扫过
        bool isLargeArc = false;
        double angle = 0.9999 * 360;
        if (angle > 180)
            isLargeArc = true;
        //半径
        double bigR = rect.Width / 2;//大圆半径
        // The inner radius is one unit less than the outer, so this draws a 1-unit-wide, almost
        // complete ring.
        double smallR = bigR - 1;//小圆半径
        //圆心点
        Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        //根据角度算出外层圆弧起始点
        Point p0 = GetPointOnCir(center, bigR, 0);
        //根据角度算出外层圆弧终点
        Point p1 = GetPointOnCir(center, bigR, angle);
        //根据角度算出内层圆弧起始点
        Point p2 = GetPointOnCir(center, smallR, 0);
        //根据角度算出内层圆弧终点
        Point p3 = GetPointOnCir(center, smallR, angle);
        return drawingArc(p0, p1, p2, p3, bigR, smallR, isLargeArc);
    }

    public void DrawText(Rect rect, DrawingContext dc)
    {
        // Draws nothing unless both sides exceed 30.
        if (rect.Width > 30 && rect.Height > 30)
        {
            Point textTitleStartCoord;
            textTitleStartCoord = new Point();
            // Scales the 14-point font down for rects with a shorter side under 80. A 40x60 rect
            // gives factor 0.5 and a 7-point font; larger rects keep 14.
            var factor = Math.Min(Math.Min(rect.Height, rect.Width) / 80, 1);
            FormattedText formattedText = new FormattedText("重新加载", System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                    new Typeface("Microsoft YaHei"),
                        14.0 * factor, Brushes.Gray);
            var width = formattedText.WidthIncludingTrailingWhitespace;
            textTitleStartCoord.X = rect.X + (rect.Width) / 2 - width / 2;
            // The text is centred horizontally, with its top at three quarters of the rect's
            // height.
            textTitleStartCoord.Y = rect.Y + (rect.Height) / 2 + (rect.Height) / 4;
            formattedText.SetTextDecorations(TextDecorations.Underline);
            dc.DrawText(formattedText, textTitleStartCoord);
        }
    }
    }
}
