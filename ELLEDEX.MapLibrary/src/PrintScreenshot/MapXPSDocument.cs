/*
 * Writes prepared DrawingVisuals and bitmaps to XPS, PDF and PNG files. Visuals whose content is
 * no larger than 60000 units on either side are written through a single-page paginator sized to
 * the content. Larger visuals make the writer serialize the MindMap element itself. PDF output is
 * produced by building the XPS package in memory and converting it with PdfSharp.Xps. VisualHost
 * and MapXpsCanvas let a DrawingVisual take part in element-based layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using PdfSharp.Xps;
using PdfSharp.Xps.XpsModel;
using XpsDocument = System.Windows.Xps.Packaging.XpsDocument;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    public class MapXPSDocument
    {
        private MindMap _map;
        public MapXPSDocument(MindMap map)
        {
            _map = map;
        }


        /// <summary>
        /// 根据DrawingVisual大小，返回XPS导出方式；1， VisualsToXPS  2，MapToXPS
        /// </summary>
        /// <param name="drawingVisual"></param>
        /// <returns></returns>
        protected int GetExportIndex(DrawingVisual drawingVisual)
        {
            double maxSize = 60000;
            Size size = drawingVisual.ContentBounds.Size;
            if (size.Width > maxSize || size.Height > maxSize)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// 导出XPS;
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="drawingVisual"></param>
        /// <param name="bOpenFinish"></param>
        /// <returns></returns>
        public bool ExportXPS(string fileName, DrawingVisual drawingVisual, bool bOpenFinish = true)
        {
            if (_map == null)
                return false;
            if (drawingVisual == null)
                return false;

            try
            {
                XpsDocument doc = new XpsDocument(fileName, FileAccess.Write);
                XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);
                if (drawingVisual != null)
                {
                    if (GetExportIndex(drawingVisual) == 1)
                    {
                        MapXpsDocumentPaginator pg = new MapXpsDocumentPaginator(drawingVisual, _map);
                        dw.Write(pg);
                    }
                    else
                    {
                        // Selection is cleared before the live map element is serialized, so
                        // selection state is not rendered into the file.
                        _map.UnselectAll();
                        dw.Write(_map);
                    }
                }
                else
                {
                    dw.Write(_map);
                }

                // The document must be closed before the file is opened; otherwise the XPS package
                // may not be finished on disk.
                doc.Close();
                if (bOpenFinish)
                    Utils.OpenFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportXPS异常", ex);
            }

            return false;
        }

        /// <summary>
        /// 导出pdf;
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="drawingVisual"></param>
        /// <param name="bOpenFinish"></param>
        /// <returns></returns>
        public bool ExportPDF(string fileName, DrawingVisual drawingVisual, bool bOpenFinish = true)
        {
            if (_map == null)
                return false;
            if (drawingVisual == null)
                return false;

            try
            {
                MemoryStream ms = new MemoryStream();
                Package package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
                Uri uri = new Uri("pack://InMemoryDocument.xps");
                // PackageStore.AddPackage throws if the URI is already registered, so any package
                // left under this fixed URI by an earlier export is removed first.
                PackageStore.RemovePackage(uri);
                PackageStore.AddPackage(uri, package);
                System.Windows.Xps.Packaging.XpsDocument doc = new System.Windows.Xps.Packaging.XpsDocument(package,
                    CompressionOption.Fast, uri.AbsoluteUri);
                XpsDocumentWriter dw = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(doc);
                if (drawingVisual != null)
                {
                    if (GetExportIndex(drawingVisual) == 1)
                    {
                        MapXpsDocumentPaginator pg = new MapXpsDocumentPaginator(drawingVisual, _map);
                        dw.Write(pg);
                    }
                    else
                    {
                        _map.UnselectAll();
                        dw.Write(_map);
                    }
                }
                else
                {
                    dw.Write(_map);
                }

                // The XPS document and package are closed before conversion, so the whole package
                // has been written to the stream that PdfSharp reads.
                doc.Close();
                package.Close();

                XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(ms), fileName, 0);

                if (bOpenFinish)
                    Utils.OpenFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportPDF异常", ex);
            }

            return false;
        }


        /// <summary>
        /// 导出图像;
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="drawingVisual"></param>
        /// <param name="bOpenFinish"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public string ExportImage(string fileName,
            DrawingVisual drawingVisual, bool bOpenFinish = true,
            ImageExportQuality quality = ImageExportQuality.High)
        {
            try
            {
                if (drawingVisual == null)
                {
                    return "截图内容为空";
                }

                RenderTargetBitmap bitmapImg = DrawingVisualUtils.DrawingVisualToBitmap(drawingVisual, quality);
                if (bitmapImg == null)
                {
                    return "截图内容为空";
                }

                if (!SaveBitmap(bitmapImg, fileName))
                {
                    return "保存截图失败";
                }

                if (bOpenFinish)
                    Utils.OpenFile(fileName);
            }
            catch (Exception ex)
            {
                Logger.LogException("截图保存失败！", ex);
                if (ex.Message.Contains("内存"))
                {
                    if (quality != ImageExportQuality.Origin)
                    {
                        return ExportImage(fileName, drawingVisual, bOpenFinish = true, ImageExportQuality.Origin);
                    }
                    else
                    {
                        return "画布元素过多，内存不足";
                    }
                }
                else
                {
                    return "截图出现错误";
                }
            }


            return "";
        }

        /// <summary>
        /// Inserts a prefix and a page number before the extension, in the same directory. Example:
        /// "map.png" with prefix "p" and index 3 becomes "map_p3.png".
        /// </summary>
        public static string AddFileNameIndex(string fileName, string strPre, int index)
        {
            string name_sNOExt = System.IO.Path.GetFileNameWithoutExtension(fileName); //不带扩展名的文件名
            string ext = System.IO.Path.GetExtension(fileName); //文件名部件
            string dirStr = System.IO.Path.GetDirectoryName(fileName); //路径
            string fileNameNew = string.Format("{0}_{1}{2}{3}", name_sNOExt, strPre, index, ext);
            return System.IO.Path.Combine(dirStr, fileNameNew);
        }

        /// <summary>
        /// 导出图像;
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="listBitmap"></param>
        /// <param name="bOpenFinish"></param>
        public bool ExportImageList(string fileName, List<BitmapSource> listBitmap, bool bOpenFinish = true)
        {
            if (_map == null)
                return false;

            try
            {
                List<string> listFileName = new List<string>();
                int page = 1;
                string filename = "";
                foreach (var img in listBitmap)
                {
                    filename = AddFileNameIndex(fileName, "页码", page);
                    if (SaveBitmap(img, filename))
                    {
                        listFileName.Add(filename);
                        page++;
                    }
                }

                if (bOpenFinish && listFileName.Count > 0)
                    Utils.OpenFile(listFileName[0]);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportPNG异常", ex);
            }

            return false;
        }

        #region private method;

        private bool SaveXpsDocumentToImage(XpsDocument xpsDocument, string fileName)
        {
            DocumentPaginator paginator = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;
            // A zero Size passes the IsEmpty check, but both requested dimensions are 0, so dpi
            // stays at 192 (twice 96).
            RenderTargetBitmap pageBitmap = GetPageBitmap(paginator, 0, 192f, new Size());
            return SaveBitmap(pageBitmap, fileName);
        }

        public bool SaveBitmap(BitmapSource bitmap, string fileName)
        {
            if (bitmap == null)
                return false;

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream msImage = new MemoryStream();
            encoder.Save(msImage);

            System.IO.FileStream fStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
            // Only Length bytes are written, because GetBuffer can return a buffer longer than the
            // encoded data. FileMode.Create overwrites an existing file.
            fStream.Write(msImage.GetBuffer(), 0, (int) msImage.Length);
            fStream.Close();
            return true;
        }

        /// <summary>
        /// Rasterizes one paginator page. dpi is replaced when a positive target size is given. The
        /// portrait height, or the landscape width, decides the dpi unless only the other dimension
        /// was given. Example: a 1123-unit-tall portrait page with a requested height of 2246 gets
        /// dpi 2246/1123*96 = 192. Returns null on a XamlParseException; other exceptions
        /// propagate.
        /// </summary>
        private RenderTargetBitmap GetPageBitmap(DocumentPaginator documentPaginator, int pageNumber, double dpi,
            Size size)
        {
            //Returns true if particular requiredSize looks affirmative
            Func<int, bool> isSizeDefined = (requiredSize) => { return requiredSize > 0; };

            //Assigns to dpi a value corresponding to required pageSize
            Action<int, double> adjustDpi = (requiredSize, pageSize) =>
            {
                if (isSizeDefined(requiredSize))
                {
                    //(requiredSize / pageSize = newDpi / 96d)
                    //where newDpi / 96 is targetBitmap_scale_factor
                    dpi = (requiredSize / pageSize) * 96d;
                }
            };

            try
            {
                using (DocumentPage page = documentPaginator.GetPage(pageNumber))
                {
                    //process scaling
                    if (!size.IsEmpty)
                    {
                        bool heightIsMajor = page.Size.Height >= page.Size.Width; //landscape vs album

                        if (heightIsMajor || !isSizeDefined((int) size.Width))
                        {
                            adjustDpi((int) size.Height, page.Size.Height);
                        }

                        if (!heightIsMajor || !isSizeDefined((int) size.Height))
                        {
                            adjustDpi((int) size.Width, page.Size.Width);
                        }
                    }

                    double scaleFactor = dpi / 96d;
                    // The bitmap's pixel size is the page size in 96-dpi units times dpi/96.
                    RenderTargetBitmap targetBitmap = new RenderTargetBitmap(
                        (int) Math.Round(page.Size.Width * scaleFactor),
                        (int) Math.Round(page.Size.Height * scaleFactor),
                        dpi,
                        dpi,
                        PixelFormats.Pbgra32);

                    targetBitmap.Render(page.Visual);

                    (page.Visual as FixedPage).UpdateLayout();



                    return targetBitmap;
                }
            }
            catch (XamlParseException)
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Hosts one Visual inside a UIElement by registering it as a visual child, so it renders
    /// within element layout. Setting a new visual removes the old child first.
    /// </summary>
    public class VisualHost : UIElement
    {
        private Visual _visual;

        public Visual Visual
        {
            get { return _visual; }
            set
            {
                if (_visual != null)
                    RemoveVisualChild(_visual);
                _visual = value;
                if (_visual != null)
                    AddVisualChild(_visual);
            }
        }

        protected override int VisualChildrenCount => (Visual != null) ? 1 : 0;

        protected override Visual GetVisualChild(int index)
        {
            // There is at most one child, so the index is ignored.
            return Visual;
        }
    }


    /// <summary>
    /// A Canvas that contains the given DrawingVisual and is sized to the visual's content bounds.
    /// </summary>
    public class MapXpsCanvas : Canvas
    {
        public MapXpsCanvas(DrawingVisual drawingVisual)
        {
            var h = new VisualHost()
            {
                Visual = drawingVisual
            };

            this.Children.Add(h);

            this.Width = drawingVisual.ContentBounds.Size.Width;
            this.Height = drawingVisual.ContentBounds.Size.Height;
        }
    }

    /// <summary>
    /// Presents one DrawingVisual as a one-page document. The page size comes from the visual's
    /// ContentBounds, which covers the visual's own drawing but not its children.
    /// RenderNodeToDrawingVisual draws its padded background on the parent visual, so the page
    /// spans the whole picture.
    /// </summary>
    public class MapXpsDocumentPaginator : DocumentPaginator
    {
        private MindMap _map;
        private Size _pageSize;
        private DrawingVisual _drawingVisual = null;


        public MapXpsDocumentPaginator(DrawingVisual drawingVisual, MindMap map)
        {
            _map = map;
            _drawingVisual = drawingVisual;
            //处理Root节点拖出很远的情况;
            _pageSize = drawingVisual.ContentBounds.Size;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            Rect rect = new Rect(0, 0, _pageSize.Width, _pageSize.Height);
            // The page's bleed box and content box are both the full page rectangle, starting at
            // the origin.
            return new DocumentPage(_drawingVisual, _pageSize, rect, rect);
        }

        public override bool IsPageCountValid => true;

        public override int PageCount => 1;

        public override Size PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                _pageSize = value;
            }
        }

        /// <summary>
        /// No source document exists behind this paginator, so null is returned.
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get
            {
                return null;
            }
        }
    }
}
