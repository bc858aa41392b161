/*
 * Static WPF drawing helpers: rectangles, lines, polylines and vector geometries stretched into a
 * target box, geometry lookup by key in a XAML resource dictionary, colour-string to brush
 * conversion, and PNG saving for GDI+ bitmaps and WPF bitmap sources. The name-based
 * DrawGeometryInBounds loads its shape through ReadGeometry and returns false when the key is
 * missing; the other draw methods return true once drawing is done.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;

namespace ELLEDEX.MapLibrary.Layout.Utils
{
    public class DrawUtils
    {
        /// <summary>
        /// 绘制几何图形，按照一定的位置绘制在Bounds确定的区域上
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="geometry"></param>
        /// <param name="Location"></param>
        /// <param name="bounds"></param>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <param name="bHorizontalMirroring"></param>
        /// <returns></returns>
        public static bool DrawGeometryInBounds(DrawingContext dc, Geometry geometry, Point Location, Rect bounds, Brush brush, Pen pen, bool bHorizontalMirroring = false)
        {
            // Scale factors stretch the geometry's own bounds to the target size; any offset in
            // those bounds is scaled along, not removed.
            double curWidth = bounds.Width / geometry.Bounds.Width;
            double curHeight = bounds.Height / geometry.Bounds.Height;

            // The final position is Location plus the bounds' own offset, the same rule
            // DrawInBounds uses.
            TranslateTransform translateTransform = new TranslateTransform(Location.X + bounds.X, Location.Y + bounds.Y);
            if (bHorizontalMirroring)
            {
                // Mirroring flips X and shifts right by the width so the flipped shape still fills
                // the same box; e.g. a 40-wide box over a 20-wide geometry gives scale -2 and 40
                // extra offset.
                curWidth = 0 - curWidth;
                translateTransform.X += bounds.Width;
            }
            ScaleTransform scaleTransform = new ScaleTransform(curWidth, curHeight);

            // The scale, pushed last, applies to the geometry first and the translation after it;
            // the two Pop calls undo both pushes.
            dc.PushTransform(translateTransform);
            dc.PushTransform(scaleTransform);
            dc.DrawGeometry(brush, pen, geometry);
            dc.Pop();
            dc.Pop();
            return true;
        }
        /// <summary>
        /// 绘制几何图形，按照一定的位置绘制在Bounds确定的区域上
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="geometry"></param>
        /// <param name="Location"></param>
        /// <param name="bounds"></param>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <param name="bHorizontalMirroring"></param>
        /// <returns></returns>
        public static bool DrawGeometryInBounds(DrawingContext dc, string geometryName, Point Location, Rect bounds, Brush brush, Pen pen, bool bHorizontalMirroring = false)
        {
            // Looks the name up in the default Geometries.xaml; a missing key draws nothing and
            // returns false.
            Geometry geometry = ReadGeometry(null, geometryName);
            if(geometry == null)
            {
                return false;
            }
            return DrawGeometryInBounds(dc, geometry, Location, bounds, brush, pen, bHorizontalMirroring);
        }

        /// <summary>
        /// 按照指定位置绘制默认为矩形的几何图形
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="Location"></param>
        /// <param name="bounds"></param>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <returns></returns>
        public static bool DrawInBounds(DrawingContext dc, Point Location, Rect bounds, Brush brush, Pen pen)
        {
            Rect rectInfo = new Rect(Location.X + bounds.X, Location.Y + bounds.Y, bounds.Width, bounds.Height);
            dc.DrawRectangle(brush, pen, rectInfo);

            return true;
        }

        /// <summary>
        /// 绘制一根线条
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="ptStart"></param>
        /// <param name="ptEnd"></param>
        /// <param name="brush"></param>
        /// <param name="penSize"></param>
        /// <returns></returns>
        public static bool DrawLine(DrawingContext dc, Point ptStart, Point ptEnd, Brush brush, double penSize)
        {
            dc.DrawLine(new Pen(brush, penSize), ptStart, ptEnd);
            return true;
        }

        /// <summary>
        /// 按照指定的区域矩形框展示
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="rectangle"></param>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <returns></returns>
        public static bool DrawRect(DrawingContext dc, Rect rectangle, Brush brush, Pen pen)
        {
            dc.DrawRectangle(brush, pen, rectangle);
            return true;
        }

        /// <summary>
        /// 从文件中读取几何Geometry类型的数据
        /// </summary>
        /// <param name="uriString"></param>
        /// <param name="geometryName"></param>
        /// <returns></returns>
        public static Geometry ReadGeometry(string uriString, string geometryName)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                // A null or empty uri falls back to the library's own Geometries.xaml resource.
                uriString = "/ELLEDEX.MapLibrary;component/Resource/Geometries.xaml";
            }
            // A new dictionary is loaded from the XAML on every call; nothing is cached between
            // calls.
            ResourceDictionary resourceDict = new ResourceDictionary()
            {
                Source = new Uri(uriString, UriKind.Relative),
            };
            if (!resourceDict.Contains(geometryName))
            {
                return null;
            }
            // Null is also returned when the key exists but holds something other than a Geometry.
            return resourceDict[geometryName] as Geometry;
        }

        //按照指定的线条，执行绘图
        public static void DrawPolyLine(DrawingContext dc, Pen pen, List<Point> ptList)
        {
            // Fewer than two points draw nothing; N points draw N - 1 separate segments rather
            // than one joined path.
            if (ptList.Count < 2)
            {
                return;
            }
            for (var i = 1; i < ptList.Count; i++)
            {
                dc.DrawLine(pen, ptList[i - 1], ptList[i]);
            }
        }

        public static Brush ToBrush(string str)
        {
            // Accepts strings WPF's ColorConverter parses, e.g. "#FF0000" or "Red".
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(str));
        }

        /// <summary>
        /// 保存Bitmap到指定的图片中
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="bitmap"></param>
        public static void SaveBitmapToFile(string filePath, System.Drawing.Bitmap bitmap)
        {
            // MakeTransparent with no colour makes the bitmap's default transparent colour, read
            // from a corner pixel, transparent in the caller's own bitmap before it is saved as
            // PNG.
            bitmap.MakeTransparent();
            bitmap.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
        }


        public static void SaveSourceToFile(String filePath, BitmapSource image)
        {
            // FileMode.Create overwrites an existing file; the image is written as a single PNG
            // frame, and using closes the stream.
            using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                BitmapEncoder encoder2 = new PngBitmapEncoder();
                encoder2.Frames.Add(BitmapFrame.Create(image));
                encoder2.Save(fileStream);
            }
        }
    }
}
