/*
 * A DocumentPaginator that prints one DrawingVisual per page on a page sized from the default
 * printer's ISO A4 media. A visual wider than it is tall is redrawn rotated by 90° into portrait.
 * Every page visual is then scaled uniformly to fit the page and centred. The page count is fixed
 * when the object is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RensaTro.View.Print
{
    public class MindDocumentPaginator : DocumentPaginator
    {
        //思维导图的页数
        private int _pageCount;

        /// <summary>
        /// Replaced by the caller's list when one is given; a null argument leaves this empty list,
        /// giving zero pages.
        /// </summary>
        private readonly List<DrawingVisual> _images = new List<DrawingVisual>();
        //设计图纸的大小
        private Size _pageSize;

        public MindDocumentPaginator(List<DrawingVisual> visuals)
        {
            if (visuals != null)
            {
                _images = visuals;
            }
            _pageCount = _images.Count;
            // If the default queue reports no A4 size, _pageSize keeps its default zero size
            // unless the PageSize setter is used.
            var size = LocalPrintServer.GetDefaultPrintQueue().GetPrintCapabilities().PageMediaSizeCapability
                .FirstOrDefault(x => x.PageMediaSizeName == PageMediaSizeName.ISOA4);
            if (size != null)
            {
                _pageSize = new Size(size.Width.Value, size.Height.Value);
            }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Requests past the last visual return null instead of a page.
            if (pageNumber >= _images.Count)
            {
                return null;
            }
            var visual = _images[pageNumber];
            var contentBounds = visual.ContentBounds.Size;
            var imageWidth = contentBounds.Width;
            var imageHeight = contentBounds.Height;
            var transformGroup = new TransformGroup();

            //作了横向纸张和纵向纸张兼容
            if (contentBounds.Width > contentBounds.Height)
            {
                //旋转
                var newVisual = new DrawingVisual();
                using (var context = newVisual.RenderOpen())
                {                                         
                    // Rotating 90° about (h/2, h/2) maps (x, y) to (h − y, x), keeping the result
                    // in positive coordinates. Example: content 300 wide and 200 tall, centred at
                    // (100, 100), sends corner (300, 0) to (200, 300), giving a 200×300 portrait
                    // drawing. Only direct DrawingVisual children are copied.
                    var rotateTransform = new RotateTransform(90, contentBounds.Height / 2, contentBounds.Height / 2);
                    context.PushTransform(rotateTransform);
                    context.DrawDrawing(visual.Drawing);
                    foreach (var childVisual in visual.Children)                   
                    {
                        if (childVisual is DrawingVisual drawingVisual)
                        {
                            context.DrawDrawing(drawingVisual.Drawing);
                        }
                    }
                    context.Close();
                }
                visual = newVisual;
                contentBounds = visual.ContentBounds.Size;
                imageWidth = contentBounds.Width;
                imageHeight = contentBounds.Height;
            }

            //计算缩放比例
            var ratio = System.Math.Min(_pageSize.Width / imageWidth, _pageSize.Height / imageHeight);
            transformGroup.Children.Add(new ScaleTransform(ratio, ratio));
            //计算平移位置
            var x = (_pageSize.Width - imageWidth * ratio) / 2;
            var y = (_pageSize.Height - imageHeight * ratio) / 2;
            transformGroup.Children.Add(new TranslateTransform(x, y));
            visual.Transform = transformGroup;
            return new DocumentPage(visual, _pageSize, new Rect(_pageSize), new Rect(_pageSize));
        }

        /// <summary>
        /// Reported as valid at once, since every page exists when construction finishes.
        /// </summary>
        public override bool IsPageCountValid => true;


        public override int PageCount => _pageCount;

        public override Size PageSize
        {
            get => _pageSize;
            set => _pageSize = value;
        }

        /// <summary>
        /// No source document backs this paginator.
        /// </summary>
        public override IDocumentPaginatorSource Source => null;
    }
}
