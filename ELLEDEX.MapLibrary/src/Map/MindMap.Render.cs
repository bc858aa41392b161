/*
 * Lays out, sizes and paints the mind map, and handles right-button hit tests, tooltips and
 * dead-link feedback for MindMap. Render is the main path: the layout helper measures the root
 * subtree, Width and Height come from that size or from the previous LastRenderRect, floating
 * nodes may grow or shrink them, nodes are laid out and shifted to the middle of the canvas, and
 * dragged floating nodes get their new centers written back. Only then are nodes, background and
 * connecting lines drawn and RenderFinished raised. LastRenderRect carries state from one render
 * to the next and is rewritten by both size steps. The scroll helpers wrap Render to keep a node
 * or the root in view.
 */
using HandyControl.Controls;
using HandyControl.Data;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.MapLibrary.Other.visual;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Visuals;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        #region ToolTipCreate

        /// <summary>
        /// Fills the shared toolTipBtn and draws it at the given location as a box the given width
        /// wide and 40 high. Both lines use ToolTipType at size 12; only the content line is cut
        /// down.
        /// </summary>
        private void CreateToolTip(string contentText, string tipText, int width, Point location)
        {
            // Runs before the text is built, so the button is shown before its content and size
            // are replaced.
            ShowTipBtn();

            Brush ContentBrushColor = new SolidColorBrush(Color.FromRgb(85, 85, 85));
            Brush TipBrushColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            FormattedText formattedText = new FormattedText(contentText,
                                                             System.Globalization.CultureInfo.CurrentCulture,
                                                             FlowDirection.LeftToRight,
                                                             ToolTipType,
                                                             12.0,
                                                             ContentBrushColor);
            // Keeps 10 units of padding, so a width of 200 allows 190 units of content text.
            formattedText.MaxTextWidth = width - 10;
            FormattedText tipFormattedText = new FormattedText(tipText,
                                                                System.Globalization.CultureInfo.CurrentCulture,
                                                                FlowDirection.LeftToRight,
                                                                ToolTipType,
                                                                12.0,
                                                                TipBrushColor);
            // The content is held to one line ending in an ellipsis, while the tip text gets no
            // width limit or trimming.
            formattedText.Trimming = TextTrimming.CharacterEllipsis;
            formattedText.MaxLineCount = 1;
            toolTipBtn.ContentText = formattedText;
            toolTipBtn.TipText = tipFormattedText;
            toolTipBtn.Location = location;
            toolTipBtn.Size = new Size(width, 40);
            toolTipBtn.Render(true);
        }

        #endregion ToolTipCreate

        /// <summary>
        /// Marks the pending link m_tempLinkInfo as dead or alive and, only when that flag changes,
        /// redraws the one text editor that holds the link. Nothing happens when no link is
        /// pending.
        /// </summary>
        public void IsLostCurrentLink(bool lost)
        {
            if (m_tempLinkInfo != null)
            {
                if (m_tempLinkInfo.Lost != lost)
                {
                    m_tempLinkInfo.Lost = lost;
                    // Nodes are tried in a fixed order: the node being edited, then the hovered
                    // normal node, then the selection. Only the first match is redrawn.
                    MindNormalNode node = CurrentEditNode;
                    if (node != null)
                    {
                        VisualTextEditor textEditor = node.TextEditor;
                        if (textEditor.LinkInfos != null && textEditor.LinkInfos.Contains(m_tempLinkInfo))
                        {
                            textEditor.UpdateContentRender("");
                        }
                    }

                    else if (CurrentHoveredNode is MindNormalNode)
                    {
                        VisualTextEditor textEditor = (CurrentHoveredNode as MindNormalNode).TextEditor;
                        if (textEditor.LinkInfos != null && textEditor.LinkInfos.Contains(m_tempLinkInfo))
                        {
                            textEditor.UpdateContentRender("");
                        }
                    }
                    else if (CurrentSelectedNodes != null)
                    {
                        // Only the first MindNormalNode in the selection is checked; the loop
                        // stops after it whether or not it holds the link.
                        foreach (MindBaseNode baseNode in CurrentSelectedNodes)
                        {
                            if (baseNode is MindNormalNode)
                            {
                                VisualTextEditor textEditor = (baseNode as MindNormalNode).TextEditor;
                                if (textEditor.LinkInfos != null && textEditor.LinkInfos.Contains(m_tempLinkInfo))
                                {
                                    textEditor.UpdateContentRender("");
                                }
                                break;
                            }
                        }
                    }
                }

                // The error is raised on every call with lost set to true, even when the flag was
                // already set and nothing was redrawn.
                if (lost)
                {
                    // A non-empty LinkUri is shown in the message; otherwise the LinkPath is
                    // shown.
                    if (!string.IsNullOrEmpty(m_tempLinkInfo.LinkUri))
                    {
                        ErrorInfoShow?.Invoke(LanguageHelper.GetValue("OpenLinkFail"),
                                              LanguageHelper.GetValue("DeadLink") + m_tempLinkInfo.LinkUri);
                    }
                    else
                    {
                        ErrorInfoShow?.Invoke(LanguageHelper.GetValue("OpenLinkFail"),
                                              LanguageHelper.GetValue("DeadLink") + m_tempLinkInfo.LinkPath);
                    }
                }
            }
        }

        /// <summary>
        /// Hit-test callback for right button up that picks the context menu from what lies under
        /// the pointer. Returning Stop means only the topmost visual that passes HitTestFilter is
        /// handled.
        /// </summary>
        private HitTestResultBehavior RightMouseUpCallback(HitTestResult result)
        {
            preFoldNode = null;

            var visualHit = result.VisualHit;
            if (visualHit is MindBaseNode)
            {
                // A right click on any node but the one being edited ends editing first, so the
                // menu acts on saved content.
                if (visualHit != CurrentEditNode)
                {
                    if (CurrentEditNode != null)
                        EndEditNode(true);
                    popContextMenu(visualHit as MindBaseNode);
                }
                else
                {
                    var visualTable = CurrentEditNode.TextEditor.ActiveVisual as VisualTable;
                    if (visualTable != null)
                    {
                        // Inside a table the table menu is set only when a cell is captured;
                        // otherwise ContextMenu keeps its last value.
                        if (visualTable.isCapturedCell())
                        {
                            this.ContextMenu = visualTable.GetContextMenu();
                        }
                    }
                    else
                        this.ContextMenu = CurrentEditNode.TextEditor.GetContextMenu();
                }
            // The hit node becomes the selection in every node case, including the one being
            // edited.
            CurrentSelectedNode = visualHit as MindBaseNode;

            }
            else if (visualHit.Equals(backgroundVisual))
            {
                if (CurrentEditNode != null)
                {
                    EndEditNode(true);
                }

                MapRightMouseDown?.Invoke();

                popContextMenu(null);
            }
            else if (visualHit is VisualComment)
            {
                if (CurrentEditNode != null)
                {
                    EndEditNode(true);
                }

                // The hit comment is kept in visualComment so the menu opened with the comment
                // flag can act on it.
                visualComment = visualHit as VisualComment;

                popContextMenu(null, true);
            }
            else
                this.ContextMenu = null;

            // Every path resets the left-button capture flag, so a right click ends any left-drag
            // state.
            isLeftMouseCap = false;

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Hit-test callback for right button down. It flags a possible right-drag of a node and
        /// captures the mouse so the matching button-up still reaches the map.
        /// </summary>
        private HitTestResultBehavior RightMouseClickCallback(HitTestResult result)
        {
            preFoldNode = null;
            if (result.VisualHit is MindBaseNode)
            {
                _rightMouseDragWithNode = true;
            }

            isLeftMouseCap = false;

            this.CaptureMouse();

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// 注意：使用HitTest功能，获得的Visual正常情况不包含子节点
        /// </summary>
        private void RunHitTest(HitTestResultCallback hitTestResult, Point pt)
        {
            VisualTreeHelper.HitTest(this,
                                     HitTestFilter,
                                     hitTestResult,
                                     new PointHitTestParameters(pt));
        }

        /// <summary>
        /// ContinueSkipSelf leaves out an EditorInnerVisual itself but still tests its children, so
        /// the hit falls through to what the editor draws.
        /// </summary>
        private HitTestFilterBehavior HitTestFilter(System.Windows.DependencyObject o)
        {
            if (o is EditorInnerVisual)
                return HitTestFilterBehavior.ContinueSkipSelf;
            return HitTestFilterBehavior.Continue;
        }

        #region Render

        /// <summary>
        /// 重新布局，保证某节点的位置不变
        /// </summary>
        public void RenderWithFocusNode(MindBaseNode node)
        {
            // Render runs inside KeepNodePositionAction, so the scroll offsets follow the node's
            // shift and it stays at the same place on screen.
            KeepNodePositionAction(() => Render(), node);
        }

        /// <summary>
        /// 重新布局，根节点保证在滚动区域的中心
        /// </summary>
        public void RenderWithRootNodeInCenter()
        {
            Render();

            if (RootNode == null || ScrollView == null)
                return;

            double viewWidth = ScrollView.ViewportWidth;
            double viewHeight = ScrollView.ViewportHeight;

            // Centers the root in the viewport and clamps at 0: root X 1000, width 200, viewport
            // 800 gives 1000 - (800 - 200) / 2 = 700.
            double xOffset = Math.Max(RootNode.Location.X - (viewWidth - RootNode.Width) / 2, 0);
            double yOffset = Math.Max(RootNode.Location.Y - (viewHeight - RootNode.Height) / 2, 0);

            ScrollToPoint(new Point(xOffset, yOffset));
        }

        /// <summary>
        /// 保证action返回之后，指定节点的位置不变
        /// </summary>
        public void KeepNodePositionAction(Action action, MindBaseNode node)
        {
            // Without a node or a scroll viewer there is nothing to keep still, so the action just
            // runs.
            if (node == null || ScrollView == null)
            {
                action();
                return;
            }

            var nodePosition = node.Location;

            var horizontalOffset = ScrollView.HorizontalOffset;
            var verticalOffset = ScrollView.VerticalOffset;
            action();
            var newNodePosition = node.Location;
            // The node's move is added to the saved offsets: from (500,300) to (560,280) with
            // offsets (100,50), the view scrolls to (160,30).
            var distance = newNodePosition - nodePosition;

            if (distance.X != 0 || distance.Y != 0)
            {
                horizontalOffset += distance.X;
                verticalOffset += distance.Y;

                ScrollToPoint(new Point(horizontalOffset, verticalOffset));
            }
        }

        /// <summary>
        /// Renders again only when there is no scroll viewer and the edited node comes within 50
        /// units of the right or bottom edge. The return value tells whether a render ran.
        /// </summary>
        public bool RenderWithEditingNode(MindNormalNode node)
        {
            bool ret = false;
            if (ScrollView == null)
            {
                if (node.Location.X + node.Size.Width > Width - 50 ||
                    node.Location.Y + node.Size.Height > Height - 50)
                {
                    Render();
                    return true;
                }
            }

            return ret;
        }

        public void RenderWithInitPoint(Point point)
        {
            Render();
            // The scroll can be set only after Render, since Render sets the Width and Height the
            // scroll works within.
            initScroll(point);
        }

        public void Render()
        {
            renderCount++;
            #region 根节点更新布局

            if (RootNode != null) //整个布局的结果会传输至底层（即message.OverallMap），在undo/redo的情况下，如果底层已经将message.OverallMap的节点清空则无法再次渲染
            {
                // The canvas is at least as large as the viewport, plus 600 in width and
                // MarginWidth in height. The layout helper's size is used only on the first
                // render; after that the previous LastRenderRect size replaces it.
                Size size = _layoutHelper.GetTotalNeedsSizeForNode(RootNode);

                size = new Size(Math.Max(ScrollView?.ViewportWidth ?? 0, size.Width) + 600,
                                Math.Max(ScrollView?.ViewportHeight ?? 0, size.Height) + MarginWidth); //使画布更宽

                // The size worked out from this layout is kept apart, so the floating-node step
                // can compare the earlier size with it.
                Size OriginalSize = size;
                if (LastRenderRect != Rect.Empty)
                {
                    size = new Size(LastRenderRect.Width, LastRenderRect.Height);
                }

                Width = size.Width;
                Height = size.Height;

                // Width and Height must be set first, because this step adds to, subtracts from or
                // replaces them.
                FloatingThemeLayoutSizeCalculation(size, OriginalSize);

                //布局根节点以及子节点
                _layoutHelper.LayoutNodeAndSubnodes(RootNode, new Point(), false);

                // When any node has layout position data, this replaces Width, Height and
                // LastRenderRect with values from the real node bounds.
                LayoutSizeCalculation();

                // Runs after layout, so each dragged floating node stores the center it ended up
                // with.
                UpdateAllFloatingSubjectCoordinates();
            }

            #endregion 根节点更新布局

            isRendered = true;

            // Without a root, RenderFinished is still raised, so listeners hear about an empty map
            // too.
            if (RootNode == null)
            {
                RenderFinished?.Invoke();
                return;
            }

            #region 刷新线和字，只可进行渲染，禁止重新布局

            // Only draws lines and text from positions already set above; changing layout here
            // would leave the canvas size out of step.
            RootNode?.RenderRecursive();
            #endregion 刷新线和字，只可进行渲染，禁止重新布局
            RenderBackground();

            //编辑或搜索时结束配置布局按钮的状态
            if (CurrentHoveredNode != null && DatabaseType == DatabaseType.Current)
            {
                configNewBtnState();//配置出现的新增节点按钮位置
            }

            RenderFinished?.Invoke();
        }

        /// <summary>
        /// 浮动主题计算布局
        /// </summary>
        private void FloatingThemeLayoutSizeCalculation(Size size, Size OriginalSize)
        {
            // Picks the floating node farthest out on each side and lets one vertical and one
            // horizontal helper change Width and Height. It does nothing when no floating nodes
            // exist.
            List<MindBaseNode> allFloatingSubjectNodes = GetAllFloatingSubject();
            if (allFloatingSubjectNodes.Count > 0)
            {
                // OrderBy and OrderByDescending keep list order on ties, so when every floating
                // node has the same Y, TopNode and BottonNode are the same node; one floating node
                // gives the same result.
                MindBaseNode TopNode = allFloatingSubjectNodes.OrderBy(x => x.NodeModel.CoordinatesAfterDragging.Y)
                                                              .FirstOrDefault();
                MindBaseNode BottonNode = allFloatingSubjectNodes
                                          .OrderByDescending(x => x.NodeModel.CoordinatesAfterDragging.Y)
                                          .FirstOrDefault();
                MindBaseNode RightNode = allFloatingSubjectNodes
                                         .OrderByDescending(x => x.NodeModel.CoordinatesAfterDragging.X)
                                         .FirstOrDefault();
                MindBaseNode LeftNode = allFloatingSubjectNodes.OrderBy(x => x.NodeModel.CoordinatesAfterDragging.X)
                                                               .FirstOrDefault();

                Rect CurrentLastRenderRect = new Rect(0, 0, size.Width, size.Height);//获得初始布局的大小
                // On the first render the current size is the earlier size, so the helpers compare
                // against a known box.
                if (LastRenderRect == Rect.Empty)
                {
                    LastRenderRect = CurrentLastRenderRect;
                }

                // With a single vertical extreme, its side of the midline picks the helper: with
                // height 1000, Y 300 picks the top one.
                if (TopNode == BottonNode)
                {
                    if (TopNode.NodeModel.CoordinatesAfterDragging.Y < LastRenderRect.Height / 2)
                    {
                        TopNodeSizeCalculation(TopNode, OriginalSize, allFloatingSubjectNodes);
                    }
                    else
                    {
                        BottonNodeSizeCalculation(TopNode, OriginalSize, allFloatingSubjectNodes);
                    }
                }
                else
                {
                    // The extreme node farther from the midline wins: with height 1000, top Y 100
                    // (distance 400) beats bottom Y 800 (distance 300).
                    var TopNodeDistance = Math.Abs(TopNode.NodeModel.CoordinatesAfterDragging.Y - LastRenderRect.Height / 2);
                    var BottonNodeDistance = Math.Abs(BottonNode.NodeModel.CoordinatesAfterDragging.Y - LastRenderRect.Height / 2);
                    if (TopNodeDistance > BottonNodeDistance)
                    {
                        TopNodeSizeCalculation(TopNode, OriginalSize, allFloatingSubjectNodes);
                    }
                    else
                    {
                        BottonNodeSizeCalculation(BottonNode, OriginalSize, allFloatingSubjectNodes);
                    }
                }

                if (LeftNode == RightNode)
                {
                    //左边浮动节点计算
                    if (LeftNode.NodeModel.CoordinatesAfterDragging.X < LastRenderRect.Width / 2)
                    {
                        LeftNodeSizeCalculation(LeftNode, OriginalSize, allFloatingSubjectNodes);
                    }
                    else
                    {
                        //右边浮动节点计算
                        RightNodeSizeCalculation(LeftNode, OriginalSize, allFloatingSubjectNodes);
                    }
                }
                else
                {
                    var LeftNodeDistance = Math.Abs(LeftNode.NodeModel.CoordinatesAfterDragging.X - LastRenderRect.Width / 2);
                    var RightNodeDistance = Math.Abs(RightNode.NodeModel.CoordinatesAfterDragging.X - LastRenderRect.Width / 2);
                    if (LeftNodeDistance > RightNodeDistance)
                    {
                        LeftNodeSizeCalculation(LeftNode, OriginalSize, allFloatingSubjectNodes);
                    }
                    else
                    {
                        RightNodeSizeCalculation(RightNode, OriginalSize, allFloatingSubjectNodes);
                    }
                }

                // The size set by the helpers becomes the box the next render compares against.
                LastRenderRect = new Rect(0, 0, Width, Height);
            }
        }

        /// <summary>
        /// 整体布局的计算
        /// </summary>
        private void LayoutSizeCalculation()
        {
            // Finds the bounds of every laid-out node, resizes the canvas to fit them with the
            // viewport minimum and margins, and moves all nodes so the content sits in the middle.
            List<MindBaseNode> allNodes = RootNode.GetAllNodes(true);
            // Nodes without LayoutPosiUtil are dropped here because the shift below reads their
            // default position.
            allNodes.RemoveAll(node => node.LayoutPosiUtil == null);//如果布局位置信息为空也需要排除

            if (allNodes.Count > 0)
            {
                MindBaseNode TopNode = allNodes.OrderBy(x => x.Location.Y).FirstOrDefault();
                MindBaseNode BottonNode = allNodes.OrderByDescending(x => x.Location.Y + x.Height).FirstOrDefault();
                MindBaseNode RightNode = allNodes.OrderByDescending(x => x.Location.X + x.Width).FirstOrDefault();
                MindBaseNode LeftNode = allNodes.OrderBy(x => x.Location.X).FirstOrDefault();

                LastRenderRect = new Rect(0, 0, RightNode.Location.X + RightNode.Width - LeftNode.Location.X,
                                            BottonNode.Location.Y + BottonNode.Height - TopNode.Location.Y);

                var size = new Size(Math.Max(ScrollView?.ViewportWidth ?? 0, LastRenderRect.Size.Width) + 600,
                                       Math.Max(ScrollView?.ViewportHeight ?? 0, LastRenderRect.Size.Height) + MarginWidth);

                Width = size.Width;
                Height = size.Height;
                // Moves the leftmost node's default X to half of the spare width, and likewise for
                // the topmost node and Y. Content 1200 wide in an 800 viewport gives a width of
                // 1800 and a left gap of 300; a default X of -400 gives a shift of 700.
                Vector distance = new Vector(((size.Width - LastRenderRect.Size.Width) / 2) - LeftNode.LayoutPosiUtil.DefaultPosition.X,
                                           ((size.Height - LastRenderRect.Size.Height) / 2) - TopNode.LayoutPosiUtil.DefaultPosition.Y);
                foreach (var node in allNodes)
                {
                    node.DefaultPosition = node.LayoutPosiUtil.DefaultPosition + distance;
                    // The shifted position is written to both the node and its LayoutPosiUtil so
                    // both stay equal.
                    node.LayoutPosiUtil.DefaultPosition = node.DefaultPosition;
                    if (node.Brackets != null && node.Brackets.Count > 0)
                    {
                        foreach (var bracket in node.Brackets)
                        {
                            // Brackets move by the same vector so they stay aligned with the nodes
                            // they enclose.
                            bracket.BasicRect = new Rect(bracket.BasicRect.Location + distance, bracket.BasicRect.Size);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 获得所有浮动节点
        /// </summary>
        private List<MindBaseNode> GetAllFloatingSubject()
        {
            // Returns dragged floating-theme and picture-note nodes, never the root.
            List<MindBaseNode> allFloatingSubjectNodes = RootNode.GetAllNodes(false);

            // A node is kept only when its dragged coordinate is not (0,0) and it is a floating
            // theme or picture note; a node at exactly (0,0) is left out.
            allFloatingSubjectNodes.RemoveAll(Node => { return !(!Node.NodeModel.CoordinatesAfterDragging.Equals(new Point(0, 0))
                                                                && (Node.NodeModel.IsFloatingTheme || Node.NodeModel.NodeType == MMNodeType.PictureNoteNode))
                                                                || Node.IsRootNode(); });


            return allFloatingSubjectNodes;
        }

        /// <summary>
        /// 更新所有浮动节点的坐标
        /// </summary>
        private void UpdateAllFloatingSubjectCoordinates()
        {
            List<MindBaseNode> allFloatingSubjectNodes = GetAllFloatingSubject();
            if (allFloatingSubjectNodes.Count > 0)
            {
                foreach (var node in allFloatingSubjectNodes)
                {
                    // Stores the node's center after layout, so the next render's size checks
                    // compare that center with LastRenderRect.
                    node.NodeModel.CoordinatesAfterDragging = node.Center;
                }
            }

        }

        /// <summary>
        /// 上方浮动节点计算
        /// </summary>
        private void TopNodeSizeCalculation(MindBaseNode TopNode, Size OriginalSize, List<MindBaseNode> allNodes)
        {
            // Changes Height for the floating node highest up; right-hand layouts return at once
            // without any change.
            if (TopNode.LayoutType == PageLayoutType.Right)
            {

                return;
            }

            if (!LastRenderRect.Contains(TopNode.NodeModel.CoordinatesAfterDragging))
            {
                if (TopNode.NodeModel.CoordinatesAfterDragging.Y < LastRenderRect.Top)
                {
                    // A node above the box grows the height by twice its overhang plus
                    // AdditionalSize: Y -150 adds 300 + AdditionalSize.
                    Height += (Math.Abs(TopNode.NodeModel.CoordinatesAfterDragging.Y) * 2) + AdditionalSize;
                    return;
                }
            }

            if (LastRenderRect.Height > OriginalSize.Height)
            {
                // When the last box is taller than the one just measured, the height shrinks
                // toward the node. Example with height 2000, measured height 1400, node height 50
                // and AdditionalSize 100: the spare is (2000 - 1400 - 100 - 100) / 2 = 200, and Y
                // 120 gives Height - 240 + 200.
                if ((LastRenderRect.Height - OriginalSize.Height - TopNode.Height * 2 - AdditionalSize) / 2 >
                    TopNode.NodeModel.CoordinatesAfterDragging.Y)
                {
                    Height -= TopNode.NodeModel.CoordinatesAfterDragging.Y * 2;
                    Height += AdditionalSize + TopNode.Height * 2;
                }
                else
                {
                    // Otherwise the height goes back to the measured height plus room for the node
                    // twice and AdditionalSize.
                    Height = OriginalSize.Height + AdditionalSize + TopNode.Height * 2;
                }
            }
        }

        /// <summary>
        /// 下方浮动节点计算
        /// </summary>
        private void BottonNodeSizeCalculation(MindBaseNode BottonNode, Size OriginalSize, List<MindBaseNode> allNodes)
        {

            // Any dragged center outside the box grows the height by its distance past the box
            // height plus the node height. This is counted once for right-hand layouts and twice
            // for others, plus AdditionalSize.
            if (!LastRenderRect.Contains(BottonNode.NodeModel.CoordinatesAfterDragging))
            {
                if (BottonNode.LayoutType == PageLayoutType.Right)
                {
                    Height += ((Math.Abs(BottonNode.NodeModel.CoordinatesAfterDragging.Y - LastRenderRect.Height) + BottonNode.Height) * 1) + AdditionalSize;
                    return;
                }
                Height += ((Math.Abs(BottonNode.NodeModel.CoordinatesAfterDragging.Y - LastRenderRect.Height) + BottonNode.Height) * 2) + AdditionalSize;
                return;
            }

            if (LastRenderRect.Height > OriginalSize.Height)
            {
                // Inside the box and past the midpoint of the last and measured heights, the
                // height ends just below the node: Y 1800, height 60 gives 1860 + AdditionalSize.
                if (BottonNode.NodeModel.CoordinatesAfterDragging.Y > (LastRenderRect.Height + OriginalSize.Height) / 2)
                {
                    Height = (BottonNode.NodeModel.CoordinatesAfterDragging.Y) + BottonNode.Height + AdditionalSize;
                }
                else
                {
                    Height = OriginalSize.Height + BottonNode.Height * 2 + AdditionalSize;
                }
            }
        }

        /// <summary>
        /// 左方浮动节点计算
        /// </summary>
        private void LeftNodeSizeCalculation(MindBaseNode LeftNode, Size OriginalSize, List<MindBaseNode> allNodes)
        {
            // Horizontal version of TopNodeSizeCalculation for the leftmost floating node;
            // left-hand layouts return at once without any change.
            if (LeftNode.LayoutType == PageLayoutType.Left)
            {
                return;
            }

            if (!LastRenderRect.Contains(LeftNode.NodeModel.CoordinatesAfterDragging))
            {
                if (LeftNode.NodeModel.CoordinatesAfterDragging.X < LastRenderRect.Left)
                {
                    // A node to the left of the box (negative X) grows the width by twice its
                    // overhang plus AdditionalSize.
                    Width += (Math.Abs(LeftNode.NodeModel.CoordinatesAfterDragging.X) * 2) + AdditionalSize;
                    return;
                }
            }

            if (LastRenderRect.Width > OriginalSize.Width)
            {
                // Shrinks the width toward the node when it sits inside half of the spare left by
                // the earlier, wider box; otherwise the width goes back to the measured width plus
                // twice the node width.
                if ((LastRenderRect.Width - OriginalSize.Width - LeftNode.Width * 2 - AdditionalSize) / 2 > LeftNode.NodeModel.CoordinatesAfterDragging.X)
                {
                    Width -= LeftNode.NodeModel.CoordinatesAfterDragging.X * 2;
                    Width += AdditionalSize + LeftNode.Width * 2;
                }
                else
                {
                    Width = OriginalSize.Width + LeftNode.Width * 2 + AdditionalSize;
                }
            }
        }

        /// <summary>
        /// 右方浮动节点计算
        /// </summary>
        private void RightNodeSizeCalculation(MindBaseNode RightNode, Size OriginalSize, List<MindBaseNode> allNodes)
        {
            // Horizontal version of BottonNodeSizeCalculation for the rightmost floating node. The
            // overhang is counted once for left-hand layouts and twice for others.
            if (!LastRenderRect.Contains(RightNode.NodeModel.CoordinatesAfterDragging))
            {
                if (RightNode.LayoutType == PageLayoutType.Left)
                {
                    Width += (Math.Abs(RightNode.NodeModel.CoordinatesAfterDragging.X - LastRenderRect.Width) + RightNode.Width + AdditionalSize);
                    return;
                }
                Width += ((Math.Abs(RightNode.NodeModel.CoordinatesAfterDragging.X - LastRenderRect.Width) + RightNode.Width) * 2 + AdditionalSize);
                return;
            }

            if (LastRenderRect.Width > OriginalSize.Width)
            {
                if (RightNode.NodeModel.CoordinatesAfterDragging.X > (LastRenderRect.Width + OriginalSize.Width) / 2)
                {
                    // Past the midpoint, left-hand layouts add the node width to X; other layouts
                    // use X plus AdditionalSize only.
                    if (RightNode.LayoutType == PageLayoutType.Left)
                    {
                        Width = (RightNode.NodeModel.CoordinatesAfterDragging.X) + RightNode.Width + AdditionalSize;
                    }
                    else
                    {
                        Width = (RightNode.NodeModel.CoordinatesAfterDragging.X) + AdditionalSize;
                    }
                }
                else
                {
                    Width = OriginalSize.Width + RightNode.Width * 2 + AdditionalSize;
                }
            }
        }

        /// <summary>
        /// Draws each parent-to-child line's key points as a red 1-unit polyline, going depth-first
        /// through the whole subtree.
        /// </summary>
        private void TestDraw(DrawingContext dc, MindBaseNode node)
        {
            MindBaseNode parent = node.ParentNode;
            if (parent != null)
            {
                List<Point> points = MindLineLayout.TestGetLineKeyPoints(parent, node);

                Pen testPen = new Pen(Brushes.Red, 1);
                for (int i = 0; i < points.Count; i++)
                {
                    // Stops one point early, since each segment runs from point i to point i + 1.
                    if (i == points.Count - 1)
                        break;
                    Point p1 = points[i];
                    Point p2 = points[i + 1];
                    dc.DrawLine(testPen, p1, p2);
                }
            }

            if (node.ChildNodes != null)
            {
                foreach (var child in node.ChildNodes)
                {
                    TestDraw(dc, child);
                }
            }
        }

        #region Rendering

        /// <summary>
        /// RenderOpen replaces the background visual's old content. The fill covers the whole
        /// canvas before the connecting paths are drawn over it.
        /// </summary>
        private void RenderBackground()
        {
            using (DrawingContext dc = backgroundVisual.RenderOpen())
            {
                double backgroundPenWidth = 100.5;

                dc.DrawRectangle(backBrush,
                                new Pen { Brush = Brushes.White, Thickness = 0, },
                                 new Rect(0, 0, Width, Height));
                //连线描边
                var gs =
                    new GuidelineSet(new double[] { backgroundPenWidth },
                                     new double[] { backgroundPenWidth });
                // Guidelines at 100.5 on both axes let WPF fit the lines drawn after them to the
                // device pixel grid.
                dc.PushGuidelineSet(gs);

                //绘制的时长比较短,保证显示的时候做连接线的绘制
                _layoutHelper.DrawConnetPath(RootNode, null, dc);
            }

            // Node-layer drawing runs after the connecting paths, in its own visual.
            RenderBackgroundEx();
        }

        public void RenderBackgroundEx()
        {
            using (var dc = NodeLayer.RenderOpen())
            {
                // DrawOnMap redraws the whole node layer, since RenderOpen drops what it held
                // before.
                _layoutHelper.DrawOnMap(dc, RootNode);
            }
        }

        /// <summary>
        /// Redraws the background and connecting paths from the current positions without layout
        /// and without the node layer.
        /// </summary>
        public void RedrawConnectPath()
        {
            using (DrawingContext dc = backgroundVisual.RenderOpen())
            {
                double backgroundPenWidth = 100.5;
                dc.DrawRectangle(backBrush,
                                new Pen { Brush = Brushes.White, Thickness = 0, },
                                 new Rect(0, 0, Width, Height));
                //连线描边
                var gs =
                    new GuidelineSet(new double[] { backgroundPenWidth },
                                     new double[] { backgroundPenWidth });
                dc.PushGuidelineSet(gs);
                _layoutHelper.DrawConnetPath(RootNode, null, dc);
            }

            // Unlike Render, the add-node button is set again for any hovered node, whatever the
            // DatabaseType.
            if (CurrentHoveredNode != null)
            {
                configNewBtnState();//配置出现的新增节点按钮位置
            }
        }

        #endregion Rendering

        #endregion Render

        #region other
        /// <summary>
        /// 获取当前导图是否为流程图
        /// </summary>
        public bool IsFlowChart()
        {
            // True only when a map model is loaded and its item type is FlowChart; a null model
            // gives false.
            if (MapModel != null && MapModel.itemType == MMItemType.FlowChart)
            {
                return true;
            }
            return false;
        } 
        #endregion
    }
}
