/*
 * Rasterizes a DrawingVisual into bitmaps for screenshot and print export. DrawingVisualToBitmap
 * picks a resolution from the requested quality and the content size. Moderate content goes
 * straight through GetTargetBitmap at a fixed DPI, while larger content is shrunk and rebuilt tile
 * by tile through CropDrawVisual before one final render. SaveDrawingVisualPNG writes that result
 * as a PNG file. GetElementPixelSize stands apart and converts the content size into device pixels
 * for the current display.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    public class DrawingVisualUtils
    {
        /// <summary>
        /// 96dpi为图片的尺寸与物理尺寸相同
        /// </summary>
        public const double dpiConst = 96;

        /// <summary>
        /// 将DrawingVisual绘制成为bitmap
        /// </summary>
        /// <param name="drawingVisual"></param>
        /// <param name="exportQuality"></param>
        /// <returns></returns>
        public static RenderTargetBitmap DrawingVisualToBitmap(DrawingVisual drawingVisual, ImageExportQuality exportQuality = ImageExportQuality.SuperHigh)
        {
            // A null visual yields null rather than an exception, so callers must check the
            // result.
            if (drawingVisual == null)
            {
                return null;
            }
            // The quality thresholds below are tried in order, so each later branch only sees
            // content that failed the earlier ones; for example, 20000x10000 at SuperHigh skips
            // 299 DPI and is rendered at 199.
            Size contentsize = drawingVisual.ContentBounds.Size;
            #region create bitmap

            //导出超高清
            if (exportQuality == ImageExportQuality.SuperHigh && contentsize.Width <= 15000 && contentsize.Height <= 15000)
            {
                return GetTargetBitmap(drawingVisual, 299);
            }
            //超高清和高清
            if ((exportQuality == ImageExportQuality.HighQulity || exportQuality == ImageExportQuality.SuperHigh)
                && (contentsize.Width <= 25000 && contentsize.Height <= 25000))
            {
                // SuperHigh content that is too large for 299 DPI drops to 199 here, as long as
                // both sides are at most 25000.
                return GetTargetBitmap(drawingVisual, 199);
            }
            //清晰
            if (contentsize.Width <= 60000 && contentsize.Height <= 60000)
            {
                // Any quality ends here when both sides are at most 60000; content that fails this
                // check, such as a 70000-wide scene, goes on to the tiled path below.
                return GetTargetBitmap(drawingVisual, 99);
            }

            //为了兼容不同型号电脑，对宽高做分辨率分段设置
            //按照规则，当画布的尺寸在该范围内时：
            //- (0,  5000]: 192分辨率
            //- (5000, 60000]: 96分辨率
            //- (60000, +∞): 等比例缩小，使包围盒宽高在设置的极限范围以内
            double RTDpi = 192;
            double smoothMaxSize = 5000;
            Size size = drawingVisual.ContentBounds.Size;
            // For content above 60000 this test holds, so RTDpi becomes 96 before the resize
            // below.
            if (size.Width > smoothMaxSize || size.Height > smoothMaxSize)
            {
                RTDpi = dpiConst;
            }

            double scale = RTDpi / dpiConst;
            double rtMaxSize = 60000;
            double resizeScale = 1;
            if (size.Width > rtMaxSize || size.Height > rtMaxSize)
            {
                // The longer side is shrunk to exactly 60000 units; 120000x30000 gives resizeScale
                // 0.5, RTDpi 48 and scale 0.5, so the final bitmap is 60000x15000 pixels.
                resizeScale = rtMaxSize / Math.Max(size.Width, size.Height);
                RTDpi = dpiConst * resizeScale;
                scale = RTDpi / dpiConst;
            }

            try
            {
                DrawingVisual bigDV = new DrawingVisual();
                using (DrawingContext dc = bigDV.RenderOpen())
                {
                    int stepBase = 10000;
                    // Tiles are 10000 units square, and the inclusive loops add one more row and
                    // column to cover the remainder; 120000x30000 gives x from 0 to 12 and y from
                    // 0 to 3, with edge tiles clamped by Math.Min.
                    int rowStep = (int)size.Width / stepBase;
                    int colStep = (int)size.Height / stepBase;

                    Rect src = new Rect();
                    for (int y = 0; y <= colStep; y++)
                    {
                        src.Y = y * stepBase;
                        src.Height = Math.Min(size.Height - src.Y, stepBase);
                        for (int x = 0; x <= rowStep; x++)
                        {
                            src.X = x * stepBase;
                            src.Width = Math.Min(size.Width - src.X, stepBase);

                            // Each tile is rasterized at the reduced DPI and drawn back at its own
                            // unit rectangle, so bigDV holds the whole scene as images in the
                            // original coordinates.
                            BitmapSource img = CropDrawVisual(drawingVisual, src, RTDpi);
                            dc.DrawImage(img, src);
                        }
                    }
                }

                // The pixel size is the content size times scale, and the bitmap DPI is RTDpi, so
                // each unit of bigDV lands on scale pixels.
                RenderTargetBitmap bigRT = new RenderTargetBitmap((int)Math.Round(size.Width * scale),
                    (int)Math.Round(size.Height * scale), RTDpi, RTDpi, PixelFormats.Pbgra32);
                bigRT.Render(bigDV);
                return bigRT;
            }
            catch (Exception e)
            {
                // Failures during tiling or the final render are logged, and the method then falls
                // through to return null.
                Logger.LogException("DrawingVisualToBitmap异常", e);
            }

            return null;
            #endregion
        }

        /// <summary>
        /// 获取DrawingVisual的尺寸
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Size GetElementPixelSize(DrawingVisual element)
        {
            // The device transform comes from the visual's presentation source when it has one;
            // otherwise a temporary HwndSource supplies the display's transform and is disposed
            // right after.
            Matrix transformToDevice;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
                transformToDevice = source.CompositionTarget.TransformToDevice;
            else
                using (var source2 = new HwndSource(new HwndSourceParameters()))
                    transformToDevice = source2.CompositionTarget.TransformToDevice;
            // Only the size is transformed, so on a display with a 1.5 device scale, 200x100
            // content becomes 300x150.
            return (Size)transformToDevice.Transform((Vector)element.ContentBounds.Size);
        }

        public static RenderTargetBitmap GetTargetBitmap(DrawingVisual drawingVisual, double dpi)
        {
            Size contentsize = drawingVisual.ContentBounds.Size;
            // One unit is taken off each side before scaling, and Convert.ToInt32 rounds to
            // nearest; at 299 DPI a 1000x800 visual gives 999*299/96 by 799*299/96, about
            // 3111x2489 pixels.
            double width = contentsize.Width - 1;
            double height = contentsize.Height - 1;
            RenderTargetBitmap bitmapSource;
            double scale = dpi / dpiConst;
            double dixX = dpi;
            double dixY = dpi;
            // Giving the bitmap the same DPI makes WPF scale the drawing by dpi/96 while
            // rendering, so the content fills the enlarged pixel grid.
            bitmapSource = new RenderTargetBitmap(Convert.ToInt32(width * scale), Convert.ToInt32(height * scale), dixX, dixY, PixelFormats.Pbgra32);
            bitmapSource.Render(drawingVisual);
            return bitmapSource;
        }

        /// <summary>
        /// 导出指定的某一块区域
        /// </summary>
        /// <param name="drawingVisual"></param>
        /// <param name="src"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static BitmapSource CropDrawVisual(DrawingVisual drawingVisual, Rect src, double dpi = dpiConst)
        {
            // The target bitmap is sized for the whole content at the given DPI, so tile pixel
            // offsets equal content coordinates times scale.
            Size contentsize = drawingVisual.ContentBounds.Size;
            double scale = dpi / dpiConst;
            RenderTargetBitmap bitmapSource = new RenderTargetBitmap((int)Math.Round(contentsize.Width * scale),
                (int)Math.Round(contentsize.Height * scale), dpi, dpi, PixelFormats.Pbgra32);

            // The caller's Clip is restored after rendering; the full content size is
            // still allocated for every tile.
            Geometry oldClip = drawingVisual.Clip;
            // Clipping to src limits what Render draws to the tile, and the finally block puts the
            // previous clip back even if Render throws.
            drawingVisual.Clip = new RectangleGeometry(src);
            try
            {
                bitmapSource.Render(drawingVisual);
            }
            finally
            {
                drawingVisual.Clip = oldClip;
            }

            // The pixel rectangle is src times scale, truncated; src (10000,0,10000,5000) at scale
            // 0.5 gives (5000,0,5000,2500).
            return new CroppedBitmap(bitmapSource, new Int32Rect(
                (int)(src.X * scale),
                (int)(src.Y * scale),
                (int)(src.Width * scale),
                (int)(src.Height * scale)));
        }

        /// <summary>
        /// 将DrawingVisual保存为PNG
        /// </summary>
        /// <param name="drawingVisual">要保存的DrawingVisual</param>
        /// <param name="pngName">保存到指定路径</param>
        /// <returns>是否保存成功</returns>
        public static bool SaveDrawingVisualPNG(DrawingVisual drawingVisual, String pngName)
        {
            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
            // SuperHigh is always requested, so the file follows the same DPI choice as
            // DrawingVisualToBitmap.
            RenderTargetBitmap renderTargetBitmap = DrawingVisualToBitmap(drawingVisual, ImageExportQuality.SuperHigh);

            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // FileMode.Create overwrites any existing file at that path.
            System.IO.FileStream fileStream = System.IO.File.Open(pngName, System.IO.FileMode.Create);

            pngBitmapEncoder.Save(fileStream);
            fileStream.Close();
            // Returns true once Save and Close complete; exceptions from opening or encoding reach
            // the caller rather than becoming a false result.
            return true;
        }
    }
}
