/*
 * Wraps a FlowDocument's own paginator for printing and passes each page through with its content
 * squeezed to 98% height and a page number drawn near the bottom. The page count and page size are
 * read once in the constructor. PageCount and IsPageCountValid then report those cached values
 * without repaginating.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    class FlowDocumentPaginator : DocumentPaginator
    {
        private int _pageCount;
        private Size _pageSize;
        private DocumentPaginator m_paginator;
        public FlowDocumentPaginator(FlowDocument flowDocument)
        {
            m_paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
            // ComputePageCount runs pagination before the count is read, so the cached PageCount
            // is final.
            m_paginator.ComputePageCount();
            this._pageCount = m_paginator.PageCount;
            // The page size comes from the document's page dimensions; setting PageSize later only
            // changes this stored value and the page-number position, not the inner paginator's
            // layout.
            this._pageSize = new Size(flowDocument.PageWidth, flowDocument.PageHeight);

        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = null;
            try
            {
                // Gets the document page from the original paginator
                page = m_paginator.GetPage(pageNumber);

                // Creates a ::ContainerVisual to store the visual and transformation to scale to 98%
                ContainerVisual visContainer = new ContainerVisual();

                // Creates a ::DrawingVisual for the page numbering
                DrawingVisual visPageNumber = new DrawingVisual();
                using (DrawingContext dc = visPageNumber.RenderOpen())
                {
                    // Shown page numbers are one-based, so index 0 prints "- 1 -".
                    FormattedText ftPageNumber = new FormattedText(
                        "- " + (pageNumber + 1) + " -",
                        System.Globalization.CultureInfo.CurrentCulture,
                        System.Windows.FlowDirection.RightToLeft,
                        new Typeface("Courier New"),
                        14, Brushes.Black);

                    // X centres the text within the content box and then shifts it 45 units right;
                    // Y sits 60 units above the bottom of PageSize.
                    Point dpPageNumber = new Point(
                        page.ContentBox.Left + System.Math.Round((page.ContentBox.Width - ftPageNumber.Width) / 2) + 45,
                        _pageSize.Height - 60);

                    dc.DrawText(ftPageNumber, dpPageNumber);
                }

                // Apply transformation to page visual
                var visual = page.Visual;
                ContainerVisual newVisual = new ContainerVisual();
                newVisual.Children.Add(visual);
                // The matrix scales Y by 0.98 with no translation, so content shrinks toward the
                // top edge and frees a strip at the bottom for the number.
                newVisual.Transform = new MatrixTransform(1, 0, 0, 0.98, 0, 0);

                visContainer.Children.Add(newVisual);
                visContainer.Children.Add(visPageNumber);

                // The returned page keeps the original size, bleed box and content box, so the
                // print layout is unchanged.
                return new DocumentPage(visContainer, page.Size, page.BleedBox, page.ContentBox);
            }
            catch (System.Exception)
            {
                // Any exception while building the page gives the caller a null page instead.
                return null;
            }

        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get { return _pageCount; }
        }

        public override Size PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            // No source document is exposed through this paginator.
            get { return null; }
        }
    }
}
