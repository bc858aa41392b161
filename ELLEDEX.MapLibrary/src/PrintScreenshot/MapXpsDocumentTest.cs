/*
 * Builds WPF visuals or documents and writes them to XPS files, or through an in-memory XPS
 * package to PDF using PdfSharp's XPS converter. Each public entry method asks for a path with a
 * save dialog and, only when the user confirms, passes it to a protected overload that does the
 * writing; most then hand the path to Utils.OpenFile. The fixed-document overloads share one
 * pattern: size a single FixedPage, wrap it in PageContent, add it to a FixedDocument and write
 * that document's paginator through an XpsDocumentWriter. The overloads that take no visual draw
 * fixed shapes or text of their own.
 */
using ELLEDEX.Infrastructure;
using PdfSharp.Xps;
using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    public class MapXpsDocumentTest
    {
        public static void SaveDrawingVisualToXPS()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The proposed name is built from the current time down to the second, so exports made
            // in different seconds get different default names.
            saveFileDialog.FileName = string.Format("MyFile{0:ddMMyyyyHHmmss}", DateTime.Now);
            saveFileDialog.DefaultExt = ".xps";
            saveFileDialog.Filter = "XPS Documents (.xps)|*.xps";

            // ShowDialog returns a nullable bool; comparing with true treats both a cancel (false)
            // and null as "do nothing".
            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                SaveDrawingVisualToXPS(fileName);

                Utils.OpenFile(fileName);
            }
        }

        protected static void SaveDrawingVisualToXPS(string fileName)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();
            {
                Pen pen = new Pen(Brushes.Blue, 1);
                dc.DrawRectangle(Brushes.Yellow, pen, new Rect(10, 10, 800, 1000));

                Brush fb = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0x00, 0xFF));
                Pen p = new Pen(Brushes.Black, 1);
                dc.DrawEllipse(fb, p, new Point(400.0, 500.0), 300, 200);
            }
            // The context must be closed before the visual is written, because the drawing
            // instructions are only committed to the visual on Close and the page would otherwise
            // come out empty.
            dc.Close();

            // Disposing the XpsDocument closes its package, which is what completes the file on
            // disk.
            using (XpsDocument doc = new XpsDocument(fileName, FileAccess.Write))
            {
                XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);

                dw.Write(visual);
            }
        }

        private void SaveFlowDocument(string fileName)
        {
            FlowDocument fDoc = new FlowDocument
            {
                Background = Brushes.AliceBlue
            };

            Paragraph par = new Paragraph(new Run("aiueo"));
            fDoc.Blocks.Add(par);

            // A FlowDocument has no fixed pages of its own; its paginator lays the flow content
            // out into pages of PageSize, and the writer pulls pages from it.
            DocumentPaginator paginator = (fDoc as IDocumentPaginatorSource).DocumentPaginator;
            // At 96 units per inch, 210 / 25.4 × 96 ≈ 793.7 and 297 / 25.4 × 96 ≈ 1122.5, which
            // round to 794 and 1123.
            paginator.PageSize = new Size(794 /*実際のA4サイズ210mm*/, 1123 /*実際のA4サイズ297mm*/);

            using (XpsDocument doc = new XpsDocument(fileName, FileAccess.Write))
            {
                XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);

                dw.Write(paginator);
            }
        }

        public static void SaveMapToXPS(ELLEDEX.MapLibrary.Map.MindMap map)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = map.MapModel.ExportFileName("");
            saveFileDialog.DefaultExt = ".xps";
            saveFileDialog.Filter = "XPS Documents (.xps)|*.xps";

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                {
                    // MapXPSDocument performs the export; unlike the other entry methods, this one
                    // does not open the written file afterwards.
                    MapXPSDocument doc = new MapXPSDocument(map);
                    doc.ExportXPS(fileName, null, true);
                }
            }
        }


        public static void SaveDrawingVisualFixedDocumentPDF(DrawingVisual drawingVisual)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = string.Format("MyFile{0:ddMMyyyyHHmmss}", DateTime.Now);
            saveFileDialog.DefaultExt = ".pdf";
            saveFileDialog.Filter = "PDF Documents (.pdf)|*.pdf";

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                SaveDrawingVisualFixedDocumentPDF(fileName, drawingVisual);

                Utils.OpenFile(fileName);
            }
        }

        protected static void SaveDrawingVisualFixedDocumentPDF(string fileName, DrawingVisual drawingVisual)
        {
            // The PNG goes beside the PDF under the full PDF name plus ".png", so "map.pdf" also
            // produces "map.pdf.png".
            string outpngpath = fileName + ".png";
            DrawingVisualUtils.SaveDrawingVisualPNG(drawingVisual, outpngpath);

            // Only the size of ContentBounds is used, not its position. The cast to int truncates,
            // so content 812.6 wide gives an 812-unit page.
            Rect drawingVisualBound = drawingVisual.ContentBounds;
            Size drawingVisualSize = drawingVisualBound.Size;
            var pageWidth = (int)drawingVisualSize.Width;
            var pageHeight = (int)drawingVisualSize.Height;

            var fixedDocument = new FixedDocument();
            fixedDocument.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);

            var pageContent = new PageContent();

            FixedPage page = new FixedPage { Width = pageWidth, Height = pageHeight };
            var mapXps = new MapXpsCanvas(drawingVisual);
            page.Children.Add(mapXps);
            ((IAddChild)pageContent).AddChild(page);
            fixedDocument.Pages.Add(pageContent);

            // The XPS package exists only in this MemoryStream, which becomes the input of the PDF
            // conversion below.
            var stream = new MemoryStream();
            Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
            Uri packageUri = new Uri("pack://InMemoryDocument.xps");
            // PackageStore refuses to add a package under a URI that is already registered, so any
            // package left under this fixed URI by an earlier call is removed first.
            PackageStore.RemovePackage(packageUri);
            PackageStore.AddPackage(packageUri, package);
            // The same URI that was registered in PackageStore is passed here, so that parts of
            // this document resolve against the in-memory package.
            XpsDocument doc = new XpsDocument(package, CompressionOption.Fast, packageUri.AbsoluteUri);
            XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);

            dw.Write(fixedDocument.DocumentPaginator);

            // Closing the document and package flushes every XPS part into the stream, and the
            // converter reads the stream only after that.
            doc.Close();
            package.Close();
            XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(stream), fileName, 0);
            doc.Close();
            package.Close();
        }

        public static void SaveDrawingVisualFixedDocument(DrawingVisual drawingVisual)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = string.Format("MyFile{0:ddMMyyyyHHmmss}", DateTime.Now);
            saveFileDialog.DefaultExt = ".xps";
            saveFileDialog.Filter = "XPS Documents (.xps)|*.xps";

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                SaveDrawingVisualFixedDocument(fileName, drawingVisual);

                Utils.OpenFile(fileName);
            }
        }

        protected static void SaveDrawingVisualFixedDocument(string fileName, DrawingVisual drawingVisual)
        {
            Rect drawingVisualBound = drawingVisual.ContentBounds;
            Size drawingVisualSize = drawingVisualBound.Size;
            var pageWidth = (int)drawingVisualSize.Width;
            var pageHeight = (int)drawingVisualSize.Height;

			FixedDocument fixedDocument = new FixedDocument();
			fixedDocument.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);

			PageContent pageContent = new PageContent();

			FixedPage page = new FixedPage { Width = pageWidth, Height = pageHeight };
            var mapXps = new MapXpsCanvas(drawingVisual);
            page.Children.Add(mapXps);
            ((IAddChild)pageContent).AddChild(page);

            fixedDocument.Pages.Add(pageContent);

            // FileMode.Create overwrites any existing file at the path. Because there is no using
            // block, the document and package are closed explicitly after writing.
            Package package = Package.Open(fileName, System.IO.FileMode.Create);
            XpsDocument doc = new XpsDocument(package);
            XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);

            dw.Write(fixedDocument.DocumentPaginator);

            doc.Close();
            package.Close();
        }

        public static void SaveFixedDocument()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = string.Format("MyFile{0:ddMMyyyyHHmmss}", DateTime.Now);
            saveFileDialog.DefaultExt = ".xps";
            saveFileDialog.Filter = "XPS Documents (.xps)|*.xps";

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;
                SaveFixedDocument(fileName);

                Utils.OpenFile(fileName);
            }
        }

        protected static void SaveFixedDocument(string fileName)
        {
            //長方形A4サイズのスタイル指定
            FixedDocument fixedDocument = new FixedDocument();
            fixedDocument.DocumentPaginator.PageSize = new Size(794 /*実際のA4サイズ210mm*/, 1123/*実際のA4サイズ297mm*/);

            PageContent pageContent = new PageContent();

            // The page and the canvas are both 794 by 1123, so the beige canvas placed at (0,0)
            // covers the whole AliceBlue page background.
            FixedPage page = new FixedPage() { Background = Brushes.AliceBlue, Width = 794, Height = 1123 };

            Canvas parentCanvas = new Canvas() { Background = Brushes.Beige, Width = 794, Height = 1123 };
            FixedPage.SetLeft(parentCanvas, 0);
            FixedPage.SetTop(parentCanvas, 0);

            TextBlock textBlock1 = new TextBlock()
            {
                FontSize = 16,
                Text = "aiueo"
            };
            // These coordinates are relative to the canvas, which sits at the page origin, so the
            // text lands 20 units in from the page's top-left corner.
            Canvas.SetLeft(textBlock1, 20);
            Canvas.SetTop(textBlock1, 20);
            parentCanvas.Children.Add(textBlock1);

            page.Children.Add(parentCanvas);
            ((IAddChild)pageContent).AddChild(page);

            fixedDocument.Pages.Add(pageContent);

            Package package = Package.Open(fileName, System.IO.FileMode.Create);
            XpsDocument doc = new XpsDocument(package);
            XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);

            dw.Write(fixedDocument.DocumentPaginator);

            doc.Close();
            package.Close();
        }
    }
}
