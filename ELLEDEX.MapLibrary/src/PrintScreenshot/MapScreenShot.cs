/*
 * Renders mind-map branches into WPF DrawingVisuals and bitmaps for printing and export. In logic
 * layouts, GetPrintImages and GetPrintVisual unfold the tree and ask the layout helper for
 * branches that each fit one page. They number those pages by node level and render each branch at
 * an A4 aspect ratio with a page badge. Free layouts render the root once. Every render goes
 * through RenderNodeToDrawingVisual, which lays the branch out temporarily and draws it over a
 * padded background. The helper's print flags and the nodes' NeedCut marks are shared state that
 * each path sets and later resets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Render;
using MM.UI.Commons;
using MM.UI.Commons.Tip;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    public class MapScreenShot
    {
        public const int A4_Width = 827;//A4纸长边的宽(2479) 小一些 适合PDF,XPS
        public const int A4_Height = 1169;//A4纸短边的宽(3508)
        /// <summary>
        /// Fills the padded background rectangle behind every rendered branch.
        /// </summary>
        protected SolidColorBrush backBrush;
        /// <summary>
        /// Only its scroll offsets are read, so the view position can be restored after printing
        /// changes the layout.
        /// </summary>
        protected ScrollViewer ScrollView;
        /// <summary>
        /// Chooses between paged logic-layout printing and single-image free-layout printing, and
        /// whether temporary layout moves nodes by an offset or relays them out.
        /// </summary>
        protected bool m_isFreeLayout;

        protected MindBaseNode RootNode;

        protected BaseLayoutHelper _layoutHelper;

        protected MindMap mindMap;

        private bool _isFlowChart = false;//流程图模式特殊函数或逻辑，如线的连接，自由转逻辑图

        private bool _waterMarkNeeded;//是否添加水印

        /// <summary>
        /// The root node and layout helper are captured once, so a later change of root or helper
        /// on the map is not seen by this instance.
        /// </summary>
        public MapScreenShot(MindMap _mindMap, SolidColorBrush backBrush, ScrollViewer ScrollView, bool isFreeLayout,
            BaseLayoutHelper LayoutHelper, bool waterMarkNeeded = false)
        {
            mindMap = _mindMap;
            this.backBrush = backBrush;
            this.ScrollView = ScrollView;
            m_isFreeLayout = isFreeLayout;
            RootNode = _mindMap.RootNode;
            _layoutHelper = LayoutHelper;
            // Flow-chart mode is inferred from the helper's runtime type and passed on to every
            // free-layout branch move.
            _isFlowChart = _layoutHelper is FlowChartLayoutHelper;
            _waterMarkNeeded = waterMarkNeeded;
        }

        public List<BitmapSource> GetPrintImages()
        {
            List<BitmapSource> ListBitmap = new List<BitmapSource>();
            // The scroll position is saved first because the temporary print layouts move nodes,
            // and the final render puts the view back at this point.
            Point initPoint = new Point(ScrollView.HorizontalOffset, ScrollView.VerticalOffset);
            if (!m_isFreeLayout)
            {
                //先检查整棵分支是否能放在一页上
                RootNode.UnFoldState();

                // Each returned node is left with NeedCut set to true; those marks must stay in
                // place while pages render and are cleared in the loop after it.
                List<MindBaseNode> nodesNeedPrint = GetAllCutNode();
                sortPrintNodes(ref nodesNeedPrint);
                // The page-counting print mode has to be active while pages render, and is reset
                // to Default right after.
                _layoutHelper.PrintMode = m_isFreeLayout ? PrintMode.FreeCountPage : PrintMode.LogicCountPage;
                foreach (var node in nodesNeedPrint)
                {
                    // Passing false for needRefreshMap skips the map re-render after each page; a
                    // single restore happens at the end instead.
                    var img = GetImageFromNode(node, false, true, true);
                    if (img != null)
                        ListBitmap.Add(img);
                }

                _layoutHelper.PrintMode = PrintMode.Default;
                foreach (var node in nodesNeedPrint)
                {
                    node.NeedCut = false;
                }

                RootNode.ReloadFoldState();
            }
            else
            {
                // Free layouts are not split into pages: the whole map is rendered as one image,
                // scaled to A4 and without a page badge.
                var img = GetImageFromNode(RootNode, true, true);
                if (img != null)
                    ListBitmap.Add(img);
            }

            mindMap.RenderWithInitPoint(initPoint);
            return ListBitmap;
        }


        #region 按层级排序;

        /// <summary>
        /// Orders pages by node level and assigns 1-based page numbers in that order, so a branch
        /// at a lower level gets a smaller number than its descendants' pages. List.Sort is not
        /// stable, so nodes on the same level may not keep the order in which they were found.
        /// </summary>
        private void sortPrintNodes(ref List<MindBaseNode> nodes)
        {
            nodes.Sort(
                (a, b) => { return a.GetNodeLevel().CompareTo(b.GetNodeLevel()); }
            );

            int i = 1;
            foreach (var node in nodes)
            {
                node.PrintPageIndex = i;
                ++i;
            }
        }

        #endregion

        /// <summary>
        /// 临时算出布局位置 用来生成截图;A4纸的布局
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Rect tempLayoutNode(MindBaseNode node, bool A4PageScale, ref double pageScale,
            out Point nodeMoveOffset)
        {
            var size = new Size();
            Rect nodeRect = new Rect();
            // The branch's layout size is used only to center the branch on the page. The page
            // itself is sized from the whole map's Width and Height.
            size = _layoutHelper.GetLayoutRectForBranch(node, m_isFreeLayout);

            // Node images are loaded before any drawing, so the render pass that follows can use
            // them.
            node.LoadAllNodeImage();

            double width = node.Map.Width;
            double height = node.Map.Height;

            if (A4PageScale)
            {
                // Without A4PageScale, pageScale stays at the caller's value (1 from
                // RenderNodeToDrawingVisual), and the page is the map size unscaled.
                if (width > height)//长摆放;
                {
                    if (height / A4_Width * A4_Height < width)//高度不足;
                    {
                        height = (width / A4_Height) * A4_Width + 1;
                    }
                    else
                    {
                        width = (height / A4_Width) * A4_Height + 1;
                    }

                    pageScale = width / A4_Height;
                }
                else
                {
                    if (width / A4_Width * A4_Height < height)
                    {
                        width = height / A4_Height * A4_Width + 1;
                    }
                    else
                    {
                        height = width / A4_Width * A4_Height + 1;
                    }

                    pageScale = width / A4_Width;
                }
            }

            double mapCenterX = 0;
            double mapCenterY = 0;
            // Half of the spare space on each axis, which centers the branch on the page.
            mapCenterX = (width - size.Width) / 2;
            mapCenterY = (height - size.Height) / 2;
            nodeMoveOffset = new Point();
            if (m_isFreeLayout)
            {
                nodeMoveOffset = new Point((int)(mapCenterX - nodeRect.Location.X),
                    (int)(mapCenterY - nodeRect.Location.Y));
                // Free-layout nodes are shifted in place. RenderNodeToDrawingVisual later applies
                // the negated offset to undo this move.
                FreeLayoutHelper.MoveNodeBranchWithOffset(node, nodeMoveOffset, 1, _isFlowChart);
            }
            else
            {
                // Both branches relay the node and its subnodes with the node's left-top offset
                // added to the centering point.
                if (node.ParentNode == null)
                {
                    _layoutHelper.LayoutNodeAndSubnodes(node,
                        new Point(mapCenterX + node.LayoutPosiUtil.LeftTopOffset.X,
                            mapCenterY + node.LayoutPosiUtil.LeftTopOffset.Y),
                        false);
                }
                else
                {
                    _layoutHelper.LayoutNodeAndSubnodes(node,
                        new Point(mapCenterX + node.LayoutPosiUtil.LeftTopOffset.X,
                            mapCenterY + node.LayoutPosiUtil.LeftTopOffset.Y), false);
                }
            }

            Console.WriteLine("=========    " + nodeRect.ToString() + "============");
            nodeRect = new Rect(new Point(), new Size(width, height));

            return nodeRect;
        }

        /// <summary>
        /// Renders a branch without the A4 scaling or the page badge, and returns the visual
        /// without converting it to a bitmap. The map is re-rendered around the root on every call,
        /// because needRefreshMap is forced true or left at its default.
        /// </summary>
        public DrawingVisual GetDrawingVisualFromNode(MindBaseNode node, Action<DrawingVisual> Render = null,
            bool needRefreshMap = true)
        {
            _layoutHelper.IsPrintMode = true;
            DrawingVisual drawingVisual = new DrawingVisual();
            if (RenderNodeToDrawingVisual(node, drawingVisual))
            {
                needRefreshMap = true;
            }

            if (needRefreshMap)//完成layout后刷新deplayVisual;
                mindMap.RenderWithFocusNode(RootNode);

            return drawingVisual;
        }

        /// <summary>
        /// 根据节点生成截图;
        /// </summary>
        /// <param name="node"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="A4PageScale"></param>
        /// <param name="needPageCount"></param>
        /// <param name="quality"></param>
        /// <param name="Specifyback"></param>
        /// <returns></returns>
        public RenderTargetBitmap GetImageFromNode(MindBaseNode node, bool needRefreshMap = true,
            bool A4PageScale = false, bool needPageCount = false,
            ImageExportQuality quality = ImageExportQuality.High, Brush Specifyback = null)
        {
            _layoutHelper.IsPrintMode = true;

            var oldNeedCut = node.NeedCut;
            // The node's NeedCut mark is saved and cleared so the branch is rendered as a whole,
            // then restored after the bitmap is made.
            node.NeedCut = false; //截图都是真实想要截的;;

            RenderTargetBitmap bitmap = null;
            DrawingVisual drawingVisual = new DrawingVisual();
            try
            {
                if (RenderNodeToDrawingVisual(node, drawingVisual, A4PageScale, needPageCount))
                {
                    // A true result means free-layout nodes were moved back, so the map must be
                    // re-rendered even if the caller asked not to refresh.
                    needRefreshMap = true;
                }

                _layoutHelper.IsPrintMode = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("GetImageFromNode异常", ex);
                return bitmap;
            }

            try
            {
                bitmap = DrawingVisualUtils.DrawingVisualToBitmap(drawingVisual, quality);
            }
            catch (Exception ex)
            {
                try
                {
                    if (!string.IsNullOrEmpty(ex.Message) &&
                        ex.Message.Contains(LanguageHelper.GetValue("Memory")) &&
                        quality != ImageExportQuality.Origin)
                    {
                        // Origin quality is the fallback when a higher quality ran out of memory;
                        // it is attempted only if the failed attempt was not already at Origin.
                        bitmap = DrawingVisualUtils.DrawingVisualToBitmap(drawingVisual, ImageExportQuality.Origin);
                    }
                }
                catch (Exception retryEx)
                {
                    if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains(LanguageHelper.GetValue("Memory")))
                    {
                        MindMessageBox.ShowError(LanguageHelper.GetValue("ExportFiledOutOfMemory"), null);
                    }

                    Logger.LogException("GetImageFromNode异常", retryEx);
                }
            }

            // Runs after both try blocks, so the NeedCut mark is restored whether or not the
            // conversion succeeded.
            node.NeedCut = oldNeedCut;
            if (needRefreshMap)//完成layout后刷新deplayVisual;
                mindMap.RenderWithFocusNode(RootNode);
            return bitmap;
        }

        /// <summary>
        /// 参考GetPrintVisual;
        /// </summary>
        /// <returns></returns>
        public List<DrawingVisual> GetPrintVisual()
        {
            List<DrawingVisual> ListVisual = new List<DrawingVisual>();
            Point initPoint = new Point(ScrollView.HorizontalOffset, ScrollView.VerticalOffset);
            if (!m_isFreeLayout)
            {
                //先检查整棵分支是否能放在一页上
                RootNode.UnFoldState();

                List<MindBaseNode> nodesNeedPrint = GetAllCutNode();
                sortPrintNodes(ref nodesNeedPrint);
                //暂时这样修改
                _layoutHelper.PrintMode = m_isFreeLayout ? PrintMode.FreeCountPage : PrintMode.LogicCountPage;
                foreach (var node in nodesNeedPrint)
                {
                    var drawingImg = GetImageFromNode2(node, false, true, true);
                    if (drawingImg != null)
                        ListVisual.Add(drawingImg);
                }

                _layoutHelper.PrintMode = PrintMode.Default;
                foreach (var node in nodesNeedPrint)
                {
                    node.NeedCut = false;
                }

                RootNode.ReloadFoldState();
            }
            else
            {
                var drawingImg = GetImageFromNode2(RootNode, true, true);
                if (drawingImg != null)
                    ListVisual.Add(drawingImg);
            }

            mindMap.RenderWithInitPoint(initPoint);
            return ListVisual;
        }

        /// <summary>
        /// 直接用mindMap.Evanviszene.
        /// </summary>
        /// <param name="needRefreshMap"></param>
        /// <returns></returns>
        public DrawingVisual GetImageFromNode2(MindBaseNode node, bool needRefreshMap = true,
            bool A4PageScale = false, bool needPageCount = false)
        {
            _layoutHelper.IsPrintMode = true;

            var oldNeedCut = node.NeedCut;
            node.NeedCut = false; //截图都是真实想要截的;;

            Point nodeMoveOffset = new Point();
            DrawingVisual drawingVisual = new DrawingVisual();
            if (RenderNodeToDrawingVisual(node, drawingVisual, A4PageScale, needPageCount))
            {
                needRefreshMap = true;
            }

            if (m_isFreeLayout)
            {
                if (nodeMoveOffset.X != 0 || nodeMoveOffset.Y != 0)
                {
                    FreeLayoutHelper.MoveNodeBranchWithOffset(node, new Point(-nodeMoveOffset.X, -nodeMoveOffset.Y),
                        2, _isFlowChart);
                    needRefreshMap = true;
                }
            }

            node.NeedCut = oldNeedCut;
            if (needRefreshMap)//完成layout后刷新deplayVisual;
                mindMap.RenderWithFocusNode(RootNode);
            return drawingVisual;
        }

        /// <summary>
        /// Draws one branch into drawingVisual. A child visual holds the scaled map content, while
        /// the parent holds a background that extends 30 units beyond that content on each side,
        /// plus an optional watermark. Exceptions are logged and swallowed, leaving drawingVisual
        /// partly or wholly empty. Returns true only when a free-layout shift was undone, telling
        /// callers the map needs re-rendering.
        /// </summary>
        private bool RenderNodeToDrawingVisual(MindBaseNode node, DrawingVisual drawingVisual,
            bool A4PageScale = false, bool needPageCount = false)
        {
            Point nodeMoveOffset = new Point();
            try
            {
                //处理分支数据 临时Layout
                double pageScale = 1;
                Rect nodeRect = tempLayoutNode(node, A4PageScale, ref pageScale, out nodeMoveOffset);

                // The combined scale below is dpiScale/pageScale. With A4PageScale, the page's
                // long side is always drawn at 1.5x its A4 constant: 1.5x1169 ≈ 1753.5 in
                // landscape, or 1.5x827 ≈ 1240.5 in portrait width.
                double dpiScale = 1.5;
                double bitmapWith = nodeRect.Size.Width;
                DrawingVisual targetVisual = new DrawingVisual();
                using (var dc = targetVisual.RenderOpen())
                {
                    RenderOptions.SetBitmapScalingMode(targetVisual, BitmapScalingMode.NearestNeighbor);
                    RenderOptions.SetEdgeMode(targetVisual, EdgeMode.Aliased);


                    // This combined scale turns layout units into output units and shrinks or
                    // grows the branch to the fixed A4 output size.
                    dc.PushTransform(new ScaleTransform(dpiScale / pageScale, dpiScale / pageScale));

                    //节点树里边的布局属性只是对最终截图的节点树布局而言,在节点树上并无实际效果
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.White, 0), nodeRect);

                    // Guidelines snap strokes at the 100.5 coordinate to device pixels, which
                    // helps keep lines crisp under the aliased edge mode set above.
                    GuidelineSet guidelines = new GuidelineSet(new double[] { 100.5 }, new double[] { 100.5 });
                    dc.PushGuidelineSet(guidelines);

                    bool needDrawRoot = false;
                    // Connection paths are drawn before the nodes, so nodes paint on top of their
                    // lines. For a flow-chart root the helper draws from the root itself;
                    // otherwise it draws from each child and each bracket node.
                    if (!node.Folded)
                    {
                        if (node.IsRootNode() && node.Map.IsFlowChart())
                        {
                            _layoutHelper.DrawConnetPath(node, null, dc, 0, 0);
                            needDrawRoot = true;
                        }
                        else
                        {
                            if (node.IsRootNode())
                                needDrawRoot = true;
                            foreach (var child in node.ChildNodes)
                            {
                                _layoutHelper.DrawConnetPath(child, null, dc, 0, 0);
                            }

                            if (node.Brackets != null && node.Brackets.Any())
                            {
                                foreach (var bracket in node.Brackets)
                                {
                                    var bracketNode = bracket?.BracketNode;
                                    if (bracketNode != null)
                                    {
                                        _layoutHelper.DrawConnetPath(bracketNode, null, dc, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    // needDrawRoot is true only when the rendered node is the root, and it tells
                    // the line and connector renderers to include the root.
                    node.RenderLineInContext(dc, needDrawRoot);
                    if (!node.Folded)
                    {
                        if (node.IsRootNode() && node.Map.IsFlowChart())
                        {
                        }
                        else
                        {
                            // DrawOnMap runs only for a root that is not a flow chart, after the
                            // lines and before the node bodies.
                            if (node.IsRootNode())
                                _layoutHelper.DrawOnMap(dc, node);
                        }
                    }

                    //主节点
                    node.RenderInContext(dc, false, false);

                    //节点连线
                    
                    List<MindBaseNode> nodeList = node.GetAllNodes(false);

                    //选中节点的关切线
                    node.RenderConnectorInContext(nodeList, dc, needDrawRoot);
                    if (needPageCount)
                    {
                        // Multiplying by pageScale cancels the page scaling, so the badge text is
                        // always drawn at 1.5x its 14-point size whatever the map's size.
                        dc.PushTransform(new ScaleTransform(pageScale, pageScale));
                        var typeface = NodeRender.GetInstance().DefaultDrawer.Typeface;
                        var countText = new FormattedText($"{LanguageHelper.GetValue("PageNumber")}" + node.PrintPageIndex,
                            CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 14d, Brushes.White);
                        // The badge is the text size rounded up, plus 8 units of extra width and
                        // 4/3 units of padding on each side.
                        int pageNumHeight = (int)countText.Height + 1;
                        int pageNumWidth = (int)countText.Width + 1;

                        pageNumWidth += 8;
                        int pageNumBraBorderW = 4;
                        int pageNumBraBorderH = 3;

                        int pageBraRectHeight = pageNumHeight + pageNumBraBorderH * 2;
                        int pageBraRectWidth = pageNumWidth + pageNumBraBorderW * 2;

                        int offesetW = 20;
                        int offsetH = 20;
                        // In landscape A4 mode, bitmapWith/pageScale equals 1169, so the badge
                        // sits 20 units from the right edge and 20 units below the top of the A4
                        // page.
                        var pageCountRect = new Rect((int)(Math.Round(bitmapWith / pageScale) - pageBraRectWidth - offesetW),
                            offsetH,
                            pageBraRectWidth, pageBraRectHeight);

                        dc.PushGuidelineSet(mindMap.GenerateGuidelines(pageCountRect.Location, pageCountRect.Size));
                        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(200, 51, 51, 51)), null, pageCountRect);
                        var textOnPageStartPoint = new Point(pageCountRect.X + pageNumBraBorderW,
                            pageCountRect.Y + pageNumBraBorderH);
                        dc.DrawText(countText, textOnPageStartPoint);
                        dc.PushTransform(new ScaleTransform(dpiScale, dpiScale));
                    }

                    dc.Close();
                }

                // The final bounds come from the drawn content, not from nodeRect, so anything
                // drawn outside the page rectangle is still included. The bounds are then padded
                // by 30 units on each side.
                Rect sizeBTm = targetVisual.ContentBounds;
                sizeBTm.Inflate(new Size(30, 30));
                // The negative offset moves the padded bounds' top-left corner to the parent's
                // origin.
                drawingVisual.Offset = new Point(0, 0) - sizeBTm.Location;
                using (DrawingContext dcc = drawingVisual.RenderOpen())
                {
                    dcc.DrawRectangle(backBrush, new Pen(Brushes.White, 0),
                        new Rect((int)sizeBTm.X - 1, (int)sizeBTm.Y - 1, sizeBTm.Width + 1, sizeBTm.Height + 1));
                }

                if (_waterMarkNeeded)
                {
                    // The watermark is added as a child before the map content, so the map draws
                    // over it.
                    addWaterMark(drawingVisual, sizeBTm);
                }

                drawingVisual.Children.Add(targetVisual);
                _layoutHelper.IsPrintMode = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("GetImageFromNode2异常", ex);
            }

            // Runs even after an exception. This undoes the free-layout shift that tempLayoutNode
            // made, so the nodes return to their original places.
            if (m_isFreeLayout)
            {
                if (nodeMoveOffset.X != 0 || nodeMoveOffset.Y != 0)
                {
                    FreeLayoutHelper.MoveNodeBranchWithOffset(node, new Point(-nodeMoveOffset.X, -nodeMoveOffset.Y),
                        2, _isFlowChart);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 添加中文水印
        /// </summary>
        /// <param name="parentDrawingVisual"></param>
        /// <param name="contentRect"></param>
        private void addWaterMark(DrawingVisual parentDrawingVisual, Rect contentRect)
        {
            Rect bounds = new Rect(new Point(0, 0), contentRect.Size);
            double waterInterval = 300;
            double waterHInterval = 300;
            double left = 0;
            double top = 0;

            double XStart = left;
            double YStart = top;

            CultureInfo CurrentCulture = CultureInfo.CurrentCulture;
            Typeface fontFamily = new Typeface("微软雅黑");
            Brush brush = new SolidColorBrush(Colors.LightGray);
            FormattedText formattedText = new FormattedText(LanguageHelper.GetValue("Title"),
                CurrentCulture, FlowDirection.LeftToRight, fontFamily, 60, brush);
            var watermarkWidth = formattedText.Width;
            var watermarkHeight = formattedText.Height;

            DrawingVisual v_watermark = new DrawingVisual();
            using (DrawingContext dc = v_watermark.RenderOpen())
            {
                while (YStart - top < bounds.Height - watermarkHeight / 2)
                {
                    dc.PushTransform(new RotateTransform(-45, XStart, YStart));
                    dc.DrawText(formattedText, new Point(XStart, YStart));
                    XStart += (waterInterval + watermarkWidth);
                    if (XStart - left >= bounds.Width - watermarkWidth / 2)
                    {
                        XStart = left;
                        YStart += (waterHInterval + watermarkHeight);
                    }

                    // Pops only the rotation pushed in this iteration, so rotations do not build
                    // up from one copy to the next.
                    dc.Pop();
                }
            }

            parentDrawingVisual.Children.Add(v_watermark);
        }

        /// <summary>
        /// Collects the print pages. The layout helper is asked repeatedly for the next branch that
        /// fits a page, searching from the root. Each branch found is marked NeedCut before the
        /// next query, and the loop ends only when the helper returns null. The root is added last
        /// as its own page unless the helper already returned it.
        /// </summary>
        private List<MindBaseNode> GetAllCutNode()
        {
            var nodes = new List<MindBaseNode>();
            MindBaseNode curNode;
           _layoutHelper.GetFitNodeForSize(RootNode, out curNode);
            while (curNode != null)
            {
                nodes.Add(curNode);
                curNode.NeedCut = true;
                _layoutHelper.GetFitNodeForSize(RootNode, out curNode);
            }

            if (!RootNode.NeedCut)
            {
                nodes.Add(RootNode);
            }

            return nodes;
        }
    }
}
