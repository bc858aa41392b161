// Stand-in for PdfSharp.Xps (XpsConverter, XpsModel.XpsDocument): each page of the XPS document is
// drawn by WPF into a bitmap, and PDFsharp writes the bitmaps as the pages of the PDF.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        internal Package Package { get; private set; }

        /// <summary>
        /// Opens an XPS package held in stream, read from its start.
        /// </summary>
        public static XpsDocument Open(Stream stream)
        {
            stream.Position = 0;
            return new XpsDocument { Package = Package.Open(stream, FileMode.Open, FileAccess.Read) };
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>Pages are drawn at up to twice screen resolution, and at most this many pixels.</summary>
        private const double MaxPixels = 40e6;

        /// <summary>
        /// Writes the pages of the docIndex-th fixed document of xpsDocument to a PDF at pdfFilename,
        /// each PDF page the size of its XPS page.
        /// </summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            var uri = new Uri("pack://xpsconverter" + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(uri, xpsDocument.Package);
            try
            {
                using (var xps = new System.Windows.Xps.Packaging.XpsDocument(xpsDocument.Package, CompressionOption.NotCompressed, uri.AbsoluteUri))
                using (var pdf = new PdfDocument())
                {
                    var paginator = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false).DocumentPaginator;
                    for (int i = 0; i < paginator.PageCount; i++)
                        AddPage(pdf, paginator.GetPage(i));
                    pdf.Save(pdfFilename);
                }
            }
            finally
            {
                PackageStore.RemovePackage(uri);
                xpsDocument.Package.Close();
            }
        }

        private static void AddPage(PdfDocument pdf, DocumentPage page)
        {
            Size size = page.Size;
            double scale = Math.Min(2, Math.Sqrt(MaxPixels / Math.Max(1, size.Width * size.Height)));
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(size.Width * scale)), Math.Max(1, (int)Math.Ceiling(size.Height * scale)),
                96 * scale, 96 * scale, PixelFormats.Pbgra32);
            var background = new DrawingVisual();
            using (var dc = background.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new Rect(size));
            bitmap.Render(background);
            bitmap.Render(page.Visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var png = new MemoryStream())
            {
                encoder.Save(png);
                png.Position = 0;
                PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(size.Width * 72 / 96);
                pdfPage.Height = XUnit.FromPoint(size.Height * 72 / 96);
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                using (var image = XImage.FromStream(png))
                    gfx.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
            }
        }
    }
}
