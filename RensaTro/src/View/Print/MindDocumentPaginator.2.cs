/*
 * Prints a list of drawing visuals, one visual per page. The constructor stores the list, fixes
 * the page count to its length and reads the A4 size from the default print queue. GetPage then
 * takes the visual for a page and turns wider-than-tall content upright. It scales the visual to
 * fit the page without distorting it and centres it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using PageMediaSize = System.Printing.PageMediaSize;
namespace RensaTro.View.Print
{
    /// <summary>
    /// 将导图图像按页分页打印的分页器
    /// </summary>
    public class MindDocumentPaginator : DocumentPaginator
    {
        /// <summary>
        /// 支持被打印的总页数
        /// </summary>
        private int _pageCount;

        /// <summary>
        /// 每页大小
        /// </summary>
        private Size _pageSize;

        /// <summary>
        /// 待打印数据
        /// </summary>
        private List<DrawingVisual> _images = new List<DrawingVisual>();

        /// <summary>
        /// 初始化信息
        /// </summary>
        /// <param name="visuals"></param>
        public MindDocumentPaginator(List<DrawingVisual> visuals)
        {
            // A null list keeps the empty list from the field initializer, giving zero pages.
            // Otherwise the caller's list reference is kept, so later additions reach GetPage but
            // not PageCount.
            if (visuals != null)
            {
                this._images = visuals;
            }
            _pageCount = _images.Count;
            // Takes the first ISO A4 entry the default queue supports. If there is none, _pageSize
            // keeps its default empty size until the PageSize setter assigns one.
            var result = System.Printing.LocalPrintServer.GetDefaultPrintQueue().GetPrintCapabilities().PageMediaSizeCapability.FirstOrDefault(x => x.PageMediaSizeName == System.Printing.PageMediaSizeName.ISOA4);
            if (result != null)
            {

                this._pageSize = new Size((double)result.Width, (double)result.Height);

            }
        }

        /// <summary>
        /// 获取指定页的打印数据
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public override DocumentPage GetPage(int pageNumber)
        {

            //判断是否是超出范围  
            if (pageNumber >= this._images.Count)
            {
                // A negative number is not caught here; the list indexer throws
                // ArgumentOutOfRangeException for it.
                return null;
            }

            var visual = this._images[pageNumber];
            //给visual添加转换,将visual转换为适合打印页面的大小
            //1.计算导图节点的尺寸
            Size visualSize = visual.ContentBounds.Size;
            double visualWidth = visualSize.Width;
            double visualHeight = visualSize.Height;

            //2.生成2个顺序转换的操作，将visual先缩小为页面的大小，然后平移到中央位置
            TransformGroup transForm = new TransformGroup();

            //将visual导图的尺寸转换为对应打印的页面大小
            if (visualSize.Width > visualSize.Height)
            {
                // Rotating 90 degrees about (h/2, h/2) keeps the result in the positive quadrant.
                // For 400 by 200 content at the origin, (0,0) moves to (200,0) and (400,200) moves
                // to (0,400), giving 200 by 400 bounds. Child drawings go into the same context,
                // so they rotate too.
                DrawingVisual reverse = new DrawingVisual();
                using (var dc = reverse.RenderOpen())

                {
                    //将导图进行旋转
                    RotateTransform rt = new RotateTransform(90, visualSize.Height / 2, visualSize.Height / 2);
                    dc.PushTransform(rt);
                    dc.DrawDrawing(visual.Drawing);
                    foreach (var child in visual.Children)
                    {
                        DrawingVisual childVis;
                        if ((childVis = child as DrawingVisual) != null)
                        {
                            dc.DrawDrawing(childVis.Drawing);
                        }
                    }

                    dc.Close();
                }
                // The transform below then lands on this copy rather than on the list entry. The
                // bounds are re-read because width and height have swapped.
                visual = reverse;
                visualSize = visual.ContentBounds.Size;
                visualWidth = visualSize.Width;
                visualHeight = visualSize.Height;
            }

            // A uniform scale that fits both sides: for 200 by 400 content on an 800 by 1100 page,
            // min(4, 2.75) gives 2.75.
            double scale = Math.Min(this._pageSize.Width / visualWidth, this._pageSize.Height / visualHeight);
            //纠正
            transForm.Children.Add(new ScaleTransform(scale, scale));

            //纠正后将位置放在导图的中心
            double trX = (this._pageSize.Width - visualWidth * scale) / 2;
            // The leftover space is split evenly, so 550 by 1100 content shifts 125 right and 0
            // down. The translate comes after the scale, so these offsets are in page units.
            double trY = (this._pageSize.Height - visualHeight * scale) / 2;

            transForm.Children.Add(new TranslateTransform(trX, trY));

            //将转换应用到visual中
            visual.Transform = transForm;
            // Assigning Transform replaces whatever an earlier call for this page set.
            return new DocumentPage(visual, this._pageSize, new Rect(this._pageSize), new Rect(this._pageSize));

        }

        /// <summary>
        /// 验证页面设置是否合法
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return true; }
        }

        /// <summary>
        /// 获取总的页数
        /// </summary>
        public override int PageCount
        {
            get { return this._pageCount; }
        }

        /// <summary>
        /// 获取每页的大小
        /// </summary>
        public override Size PageSize
        {
            get { return this._pageSize; }
            set { this._pageSize = value; }
        }

        /// <summary>
        /// 获取文档源
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }
}
