/*
 * Lays out a mind map top-down: each node sits above its children, which run left to right in a
 * row beneath it, and brackets hang below the children they span. LayoutNodeAndSubnodes picks one
 * of two placement modes from the map's style type. The loose mode first measures every subtree
 * recursively, then walks down from the root and gives each child a horizontal slot as wide as its
 * measured subtree. The compact mode positions each subtree in its own local frame, packs siblings
 * using merged left/right border outlines, records each child's offset from its parent, and then
 * LayoutNodes turns those offsets into absolute positions. The static drawing helpers at the end
 * compute connector end points and arrow caps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// 垂直布局
    /// </summary>
    public class VerticalLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Horizontal margin used when placing the root. The constructor overwrites this initial 36
        /// with the configured value.
        /// </summary>
        private double DefLeftMargin = 36;

        /// <summary>
        /// Sets the spacing, button and font constants that the inherited layout code reads. In
        /// this vertical layout the X gaps separate siblings in a row and the Y gaps separate a
        /// parent from its children.
        /// </summary>
        public VerticalLayoutHelper()
        {
            this.RootLabelTopGap = 8;

            this.RootLabelLeftGap = 5;

            this.MainLabelTopGap = 7;
            this.MainLabelLeftGap = 4;

            this.NormalLabelTopGap = 6;
            this.NormalLabelLeftGap = 4;
            this.NormalImageTopGap = 4;
            this.NormalImageLeftGap = 4;

            this.OutBorderWidth = 4;

            this.AddBtnSize = 15;
            this.BackBtnSize = 13;

            this.RootFontSize = 30;
            this.MainFontSize = 18;
            this.NormalFontSize = 14;

            this.NodeXGap = 30;
            this.NodeYGap = 30;
            this.BracketXGap = 30;
            this.BracketYGap = 30;

            this.MainNodeXGap = 40;
            this.MainNodeYGap = 40;

            this.RootNodeXGap = 50;
            this.RootNodeYGap = 50;

            string value = ConfigHelper.GetDefLeftMargin();
            DefLeftMargin = Convert.ToDouble(value);

            this.LayType = LayoutType.Vertical;
        }
        #region Init Data

        /// <summary>
        /// Fold buttons are placed at the bottom because children hang below their parent. The base
        /// initialisation runs after that.
        /// </summary>
        protected override void InitData(MindBaseNode node)
        {
            if (node == null)
            {
                return;
            }
            node.FoldBtnPosition = FoldBtnPosition.Bottom;

            base.InitData(node);
            
        }
        #endregion


        /// <summary>
        /// Entry point of the compact pass. It resets min/max tracking and then positions the whole
        /// subtree rooted at node in a local frame that starts at (0,0).
        /// </summary>
        private void CalculateRelativePosition(MindBaseNode node)
        {
            try
            {
                InitData(node);

                // Starting at opposite infinities means the first recorded point sets both bounds;
                // LayoutNodes later subtracts minPosition.X when it centres the root.
                minPosition = new Point(double.PositiveInfinity, double.PositiveInfinity);
                maxPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);

                PositionNode(node, new Point(0, 0), true);
            }
            catch(Exception ex)
            {
                throw;
            }
        }
        #region 紧凑中的坐标计算
        
        /// <summary>
        /// Post-order recursion: every child subtree is positioned in its own frame first, then
        /// shifted into a row, and the parent is centred above that row. Leaf nodes keep x = y = 0,
        /// so each subtree's frame starts with its top node's local position. The node's LeftBorder
        /// and RightBorder end up as the outline of the whole subtree, including brackets, which is
        /// what sibling packing one level up relies on.
        /// </summary>
        private void PositionNode(MindBaseNode node, Point origin = default(Point), bool needInitParent = false)
        {
            // Moves a whole subtree and shifts its border outlines by the same amount. Without the
            // border shift, later distance checks against this child would use an outline left at
            // its old place.
            void translation(MindBaseNode targetNode, Point offset)
            {
                Vector moveBy = new Vector(offset.X, offset.Y);
                moveOffset(targetNode, moveBy);
                targetNode.LayoutPosiUtil.LeftBorder.translationByOffset(offset);
                targetNode.LayoutPosiUtil.RightBorder.translationByOffset(offset);
            }

            if (node == null)
                return;
            try
            {
                double x = 0.0d;
                double y = 0.0d;

                // Children are placed only when ShouldConsiderChild allows it. Otherwise the node
                // is treated as a leaf at (0,0) with just its own box as its border.
                if (ShouldConsiderChild(node))
                {
                    Point parentToChildOffset = new Point(0, 0);

                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        MindBaseNode childNode = node.ChildNodes[i];

                        // The child is laid out relative to (0,0); its final place in the row is
                        // applied below by translating it.
                        PositionNode(childNode, new Point());

                        if (i > 0)
                        {
                            MindBaseNode preNode = node.ChildNodes[i-1];

                            // The gap after the previous sibling depends on that sibling's type:
                            // Root uses RootNodeXGap (50), Sub uses MainNodeXGap (40), and any
                            // other type keeps GetNodeXGap.
                            double nodeXGap = GetNodeXGap(preNode);
                            if (preNode.NodeModel != null)
                            {
                                if (preNode.NodeModel.NodeType == MMNodeType.Root)
                                {
                                    nodeXGap = RootNodeXGap;
                                }
                                else if(preNode.NodeModel.NodeType == MMNodeType.Sub)
                                {
                                    nodeXGap = MainNodeXGap;
                                }
                            }

                            // Places the child's left edge nodeXGap to the right of the previous
                            // sibling's right edge. Example: previous sibling at X=0 with width
                            // 100, child at local X=0, gap 40 gives offsetX = 0 + 100 - 0 + 40 =
                            // 140. The Y offset puts the child's top at the same height as the
                            // previous sibling's top.
                            double offsetX = preNode.LayoutPosiUtil.DefaultPosition.X + preNode.Width - childNode.LayoutPosiUtil.DefaultPosition.X + nodeXGap;
                            double offsetY = preNode.LayoutPosiUtil.DefaultPosition.Y - childNode.LayoutPosiUtil.DefaultPosition.Y;

                            Point translationOffset = new Point(offsetX, offsetY);
                            translation(childNode, translationOffset);

                            //检查当前节点左边界和父节点右边界的距离，为了确保第一个节点和父节点的距离等于XGap，需要保证当前左节点的左边界到父节点的右边界距离至少为XGap
                            //即  (当前节点左边界 - 父节点右边界) >= 0
                            double minDis = LayoutBorder.GetMinDistance(childNode.LayoutPosiUtil.LeftBorder, node.LayoutPosiUtil.RightBorder, nodeXGap);
                            // The parent's RightBorder holds the right outlines merged from all
                            // earlier children. If any part of this subtree comes closer than the
                            // gap, for example a wide grandchild, the child is pushed right by the
                            // shortfall.
                            if (minDis < nodeXGap)
                            {
                                Point addOffset = new Point(nodeXGap - minDis, 0);
                                translation(childNode, addOffset);
                            }
                        }
                        else
                        {
                            // The first child fixes the parent's vertical place: the parent's top
                            // sits its own height plus the Y gap above the first child's top.
                            // Example: child Y=0, parent height 40, gap 30 gives y = -70.
                            y = childNode.LayoutPosiUtil.DefaultPosition.Y - node.Height - GetNodeYGap(node);
                            // For now x records the left edge of the first child; the last
                            // iteration replaces it.
                            x = childNode.LayoutPosiUtil.DefaultPosition.X;
                        }

                        if (i == node.ChildNodes.Count - 1)
                        {
                            // Centres the parent over the span from the first child's left edge to
                            // the last child's right edge. Example: first child at 0, last child
                            // at 260 with width 100 gives span 0..360 and centre 180; a parent 80
                            // wide gets x = 140. With a single child both branches run on the same
                            // iteration, and the parent is centred on that child.
                            x = (childNode.LayoutPosiUtil.DefaultPosition.X + childNode.Width - x) / 2 + x - node.Width / 2;
                        }

                        // Each child's outline is merged only after it has been placed, so the
                        // next sibling is checked only against children to its left.
                        node.LayoutPosiUtil.LeftBorder.AddBorder(childNode.LayoutPosiUtil.LeftBorder);

                        node.LayoutPosiUtil.RightBorder.AddBorder(childNode.LayoutPosiUtil.RightBorder);
                    }
                    node.LayoutPosiUtil.DefaultPosition = new Point(x, y);

                    //每个节点的child和parent的位置设置
                    foreach (MindBaseNode childNode in node.ChildNodes)
                    {
                        // Offsets are taken only after the parent's position is final. LayoutNodes
                        // later adds them to the parent's absolute origin.
                        parentToChildOffset = new Point(childNode.LayoutPosiUtil.DefaultPosition.X - node.LayoutPosiUtil.DefaultPosition.X, childNode.LayoutPosiUtil.DefaultPosition.Y - node.LayoutPosiUtil.DefaultPosition.Y);

                        childNode.LayoutPosiUtil.offsetWithParent = parentToChildOffset;
                    }

                    moveOffset(node, new Vector(0, 0));
                }

                // Leaves arrive here with x = y = 0, so their own box is the origin of their
                // frame.
                node.LayoutPosiUtil.DefaultPosition = new Point(x, y);

                // The node's own box is added to both outlines as vertical segments at its left
                // and right edges. Each segment reaches 2 units above and below the box.
                node.LayoutPosiUtil.LeftBorder.AddBorderLine(LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.X, node.LayoutPosiUtil.DefaultPosition.Y - 2), new Point(node.LayoutPosiUtil.DefaultPosition.X, node.LayoutPosiUtil.DefaultPosition.Y + node.Height + 2)));
                node.LayoutPosiUtil.RightBorder.AddBorderLine(LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.X + node.Width, node.LayoutPosiUtil.DefaultPosition.Y - 2), new Point(node.LayoutPosiUtil.DefaultPosition.X + node.Width, node.LayoutPosiUtil.DefaultPosition.Y + node.Height + 2)));


                if (ShouldConsiderChild(node))
                {
                    // Brackets are placed after the children because their position comes from the
                    // children's bounding rectangle.
                    PositionBrackets(node);
                }

                //初始化brackets和父节点的offset
                InitBracketsParentOffset(node, needInitParent);
            }
            catch (Exception ex) 
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// 计算括号相对整体布局的坐标
        /// </summary>
        /// <param name="node"></param>
        protected override void PositionBrackets(MindBaseNode node)
        {
            // Hangs each bracket's node below the children in the bracket's range and widens the
            // parent's outlines to cover it.
            if (node.Brackets == null)
            {
                return;
            }
            foreach (MindBracket bracket in node.Brackets)
            {
                bracket.Direction = Direction.Down;
                List<MindBaseNode> list = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);
                Rect rectForNodes = GetRectForNodes(list);
                bracket.BasicRect = rectForNodes;
                if (bracket.BracketNode != null)
                {
                    MindBaseNode bracketNode = bracket.BracketNode;
                    // The bracket node's own subtree is first laid out in its own frame, then
                    // moved as a whole.
                    PositionNode(bracketNode);
                    Point currentPosition = bracketNode.LayoutPosiUtil.DefaultPosition;
                    // Centres the bracket node horizontally under the covered children,
                    // BracketYGap below their bottom edge, truncated to whole units. Example: rect
                    // Left 0, Width 300, Bottom 100, bracket node width 60, gap 30 gives (120,
                    // 130).
                    Point expectPosition = new Point((int)(rectForNodes.Left + rectForNodes.Width / 2 - bracketNode.Width / 2), (int)(rectForNodes.Bottom + BracketYGap));
                    
                    Vector delta = expectPosition - currentPosition;
                    moveOffset(bracketNode, delta);
                    // Merging the bracket's outlines means that sibling packing one level up keeps
                    // clear of the bracket as well.
                    node.LayoutPosiUtil.LeftBorder.AddBorder(bracketNode.LayoutPosiUtil.LeftBorder);
                    node.LayoutPosiUtil.RightBorder.AddBorder(bracketNode.LayoutPosiUtil.RightBorder);
                }
            }
        }

        /// <summary>
        /// Picks a new sibling index for a node being dragged along its row; only TotalIndex of the
        /// node's current index is changed. A node without a parent, or a drag that passes no
        /// sibling, gets its current index back. Exceptions inside the scans are logged, and the
        /// index is returned as it stood.
        /// </summary>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point mousePosition, Point nodeOrPos)
        {
            if (node == null)
            {
                return null;
            }
            NodeIndex nodeIndex = node.GetNodeIndex();
            if (node.ParentNode != null)
            {
                List<MindBaseNode> childNodes = new List<MindBaseNode>();
                childNodes.AddRange(node.ParentNode.ChildNodes);
                int index = childNodes.IndexOf(node);
                // A mouse left of nodeOrPos means a move to the left. An equal X falls to the
                // rightward branch.
                if (nodeOrPos.X - mousePosition.X > 0)
                {
                    try
                    {
                        if (index == 0)
                        {
                            return nodeIndex;
                        }
                        // Scans from the first sibling towards the dragged one and takes the first
                        // whose left edge lies right of the mouse. Example: siblings at X = 0,
                        // 150, 300, dragging index 2 with mouse X = 120: index 1 is the first with
                        // 150 - 120 > 0, so TotalIndex becomes 1.
                        for (int i = 0; i < index; i++)
                        {
                            MindBaseNode item = childNodes[i];
                            if (item.Location.X - mousePosition.X > 0)
                            {
                                int toIndex = childNodes.IndexOf(item);
                                if (toIndex == index)
                                {
                                    break;
                                }
                                nodeIndex.TotalIndex = toIndex;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(GetType().FullName, ex);
                    }
                }
                else
                {
                    try
                    {
                        if (index == childNodes.Count - 1)
                        {
                            return nodeIndex;
                        }
                        // Mirror of the leftward case: it scans from the last sibling back to the
                        // dragged one and takes the first whose right edge lies left of the mouse.
                        // Reaching the dragged node itself stops the scan with no change.
                        for (int i = childNodes.Count - 1; i >= index; i--)
                        {
                            MindBaseNode item = childNodes[i];
                            if (item.Location.X + item.Width - mousePosition.X < 0)
                            {
                                int toIndex = childNodes.IndexOf(item);
                                if (toIndex == index)
                                {
                                    break;
                                }
                                nodeIndex.TotalIndex = toIndex;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(GetType().FullName, ex);
                    }
                }
            }
            return nodeIndex;
        }
        /// <summary>
        /// Keyboard navigation matching the layout. Up goes to the parent. Down searches from the
        /// node itself. Left and Right step to the adjacent sibling, and at the end of the row fall
        /// back to a search from the root. A root node gets null for Up, Left and Right, and a node
        /// without children gets null for Down.
        /// </summary>
        public override MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            if (targetNode == null)
                return null;

            MindMap map = targetNode.Map;
            if (map?.RootNode == null)
                return null;
            MindBaseNode rootNode = map.RootNode;

            // Passed by ref to FindNearestNode as the starting best distance.
            double maxDistance = double.MaxValue;

            switch (direction)
            {
                case Direction.Up:
                    {
                        if (targetNode.ParentNode != null)
                        {
                            return targetNode.ParentNode;
                        }
                    }
                    break;

                case Direction.Down:
                    {
                        if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                        {
                            return FindNearestNode(targetNode, targetNode, direction, ref maxDistance);
                        }
                    }
                    break;

                case Direction.Left:
                    {
                        if (targetNode.ParentNode != null)
                        {
                            int currentIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                            if (currentIndex > 0)
                            {
                                return targetNode.ParentNode.ChildNodes[currentIndex - 1];
                            }
                            return FindNearestNode(targetNode, rootNode, direction, ref maxDistance);
                        }
                    }
                    break;

                case Direction.Right:
                    {
                        if (targetNode.ParentNode != null)
                        {
                            int currentIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                            if (currentIndex < targetNode.ParentNode.ChildNodes.Count - 1)
                            {
                                return targetNode.ParentNode.ChildNodes[currentIndex + 1];
                            }
                            return FindNearestNode(targetNode, rootNode, direction, ref maxDistance);
                        }
                    }
                    break;

                default:
                    break;
            }

            return null;
        }

        #region 动态获取需要的size

        /// <summary>
        /// Sizing always ends in the loose measurement. If the style is not loose, the map is
        /// switched to LooseStyle and the method calls itself again; that recursion stops only once
        /// MapModel.type reads LooseStyle.
        /// </summary>
        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            if (node.Map.MapModel.type == StyleType.LooseStyle)
            {
                //turn on loose layout , use loose size evaluation
                return GetTotalSizeForNodeInLooseLayout(node);
            }
            else
            {
                node.Map.SetCurrentStyle(StyleType.LooseStyle);
                return GetTotalNeedsSizeForNode(node);
            }
        }
        /// <summary>
        /// Measures a subtree for the loose layout and stores the result in LayoutPosiUtil.
        /// Children sit side by side, so their total widths add up, and the height is the node plus
        /// the gap plus the tallest child column. Several local names swap width and height:
        /// needsWidth sums child widths, while subsWidth ends up holding the total height.
        /// </summary>
        public Size GetTotalSizeForNodeInLooseLayout(MindBaseNode node)
        {
            if (node == null)
            {
                return Size.Empty;
            }

            InitData(node);

            LayoutPostionUtil posiUtil = node.LayoutPosiUtil;

            double needsWidth = 0;
            double needsHeight = 0;
            double subsHeight = 0;
            double subsWidth = 0;

            Size needsSize = new Size(0, 0);
            double selfNeedsWidth = node.Width;
            double selfNeedsHeight = node.Height;
            // Non-root nodes reserve one X gap on each side of their own box.
            double selfNeedsXGap = 2 * GetNodeXGap(node);
            double sCtoPGap = GetNodeYGap(node);
            // The Y gap is truncated to whole units before it is used and stored as Gap.
            int gap = (int)sCtoPGap;
            if (node.ParentNode != null)
            {
                selfNeedsWidth = node.Width + selfNeedsXGap;
                selfNeedsHeight = node.Height;
            }

            bool hasSubNode = false;

            double maxBreacketSize = 0;

            List<Size> sizes = new List<Size>();

            if (node.ChildNodes.Any())
            {
                // The root's children are always measured, even when it is folded; other folded
                // nodes measure as if they had no children.
                if (!node.Folded || node.ParentNode == null)
                {
                    hasSubNode = true;
                    foreach (MindBaseNode childNode in node.ChildNodes)
                    {
                        if (childNode != null)
                        {
                            Size size = GetTotalNeedsSizeForNode(childNode);
                            // Floating themes and label children are measured but take no width in
                            // the row; their height still counts towards the tallest column.
                            if (!childNode.NodeModel.IsFloatingTheme && childNode.NodeModel != null && childNode.NodeModel.NodeType != MMNodeType.Label)
                            {
                                sizes.Add(size);
                                needsWidth += size.Width;
                            }
                            maxBreacketSize = Math.Max(maxBreacketSize, size.Height);
                        }
                    }
                }
            }

            if (node.Brackets != null && node.Brackets.Any() && !node.Folded)
            {
                hasSubNode = true;
                double maxWidth = 0;
                foreach (MindBracket mindBracket in node.Brackets)
                {
                    MindBracketNode bracketNode = mindBracket.BracketNode;
                    mindBracket.Direction = Direction.Down;

                    if (bracketNode != null)
                    {

                        Size bNeedsWidth = GetTotalNeedsSizeForNode(bracketNode);
                        List<MindBaseNode> list = node.GetChildNodeByRange(mindBracket.Range, RangeBracketNode);
                        // A bracket column is as tall as the rectangle of the children it spans
                        // plus the bracket node's total height. The tallest such column competes
                        // with the tallest child.
                        subsWidth = GetRectForNodes(list).Height + bNeedsWidth.Height;
                        if (subsWidth > maxWidth)
                        {
                            maxWidth = subsWidth;
                            double bNeedsHeight = bNeedsWidth.Height;
                        }
                    }
                }
                if (maxBreacketSize < maxWidth)
                {
                    maxBreacketSize = maxWidth;
                }

            }


            // Total height: node height, then the gap, then the tallest column below.
            subsWidth = node.Height + gap + maxBreacketSize;

            subsHeight = maxBreacketSize;

            // SubNeedsSize.Width gets the summed widths of the children that take part in the row.
            needsHeight = needsWidth;

            // A node with no measured children keeps only its own box. For a non-root leaf the Max
            // below still picks the gap-padded width. Example: width 100 with X gap 30 gives 160
            // wide and its own height tall.
            if (!hasSubNode)
            {
                needsWidth = node.Width;
                subsWidth = node.Height;
            }
            // Example: a non-root node 100×40, gaps 30, children measuring 150×80 and 200×120.
            // Width is max(350, 160) = 350 and height is 40 + 30 + 120 = 190, with SubNeedsSize
            // (350, 120).
            needsSize.Width = (int)Math.Max(needsWidth, selfNeedsWidth);
            needsSize.Height = (int)subsWidth;

            posiUtil.TotalNeedsSize = needsSize;//总大小
            posiUtil.SubNeedsSize = new Size(needsHeight, subsHeight); ;//子节点大小
            posiUtil.Gap = gap;

            return needsSize;
        }
        #endregion

        /// <summary>
        /// Compact measurement: relative positions are computed first so that the base sizing can
        /// read the resulting layout data.
        /// </summary>
        public Size GetTotalSizeForNodeInCompactLayout(MindBaseNode node)
        {
            if (node == null)
            { return Size.Empty; }
            CalculateRelativePosition(node);
            return base.GetTotalNeedsSizeForNode(node);
        }

        #region 根据相对位置布局节点处理函数

        /// <summary>
        /// Turns the compact pass's stored parent offsets into absolute positions. Passing the
        /// parent's absolute origin down the tree places every node.
        /// </summary>
        protected override void LayoutNodes(MindBaseNode node, Point origin)
        {
            try
            {
                MindMap map = node.Map;
                if (map == null)
                    return;
                Point absOffset = new Point(node.LayoutPosiUtil.offsetWithParent.X + origin.X, node.LayoutPosiUtil.offsetWithParent.Y + origin.Y);
                // Only a parentless node laid out from (0,0) is anchored. Its subtree extent of
                // totalSize width is centred in the map width, the local minimum X is moved to
                // zero, and the configured margin is added. Its top is fixed at 50.
                if (node.ParentNode == null && origin.X == 0 && origin.Y == 0)
                {
                    double oriX = 0;

                    oriX = (map.Width - totalSize.Width) / 2 - minPosition.X + DefLeftMargin;

                    absOffset = new Point(oriX + node.LayoutPosiUtil.DefaultPosition.X, 50);
                }
                node.DefaultPosition = absOffset;

                //节点层布局
                base.LayoutNodes(node, origin);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Placement mode follows the map's style type: loose style walks the measured sizes, and
        /// any other style uses the compact offsets.
        /// </summary>
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
            if (node.Map.MapModel.type == StyleType.LooseStyle)
            {
                LayoutNodeAndSubnodesInLooseLayout(node, origin, animated);
            }
            else
            {
                LayoutNodeAndSubnodesInCompactLayout(node, origin, animated);
            }
        }
        /// <summary>
        /// Places a node and then its children from the sizes stored by the loose measurement, so
        /// that measurement must have run on this subtree first. Children get a row starting at the
        /// left edge of the subtree's width, centred under the parent.
        /// </summary>
        public void LayoutNodeAndSubnodesInLooseLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
            {
                return;
            }
            MindMap map = node.Map;
            Point best = new Point(0, 0);
            int temp = 1;
            best = node.Location;//原先的节点位置
            if (temp != 0)
            {
                // The root is centred in the map width minus the margin and then shifted right by
                // the margin; a canvas narrower than the node puts it at 0. Example: map width
                // 1036 and margin 36 give canvas 1000; a node 200 wide gets x = 400 + 36 = 436. A
                // top of 0 is replaced by 50.
                if (node.ParentNode == null && !(node is MindBracketNode))
                {
                    //设置默认节点为距离屏幕左边margin值(可配置)
                    double x = 0;
                    double canvasWidth = map.Width - DefLeftMargin;
                    if (canvasWidth < node.Width)
                    {
                        x = 0;
                    }
                    else
                    {
                        x = (canvasWidth - node.Width) / 2 + DefLeftMargin;
                    }
                    if (origin.Y == 0)
                    {
                        origin.Y = 50;
                    }
                    best = new Point(x, origin.Y);
                }
                else
                {
                    best = new Point(origin.X, origin.Y);
                }

            }

            #region 备注和标记的特殊处理

            // Labels with a stored "x,y" pair are placed at that integer offset from the parent's
            // Location. Floating themes with a stored pair are placed at that offset from the
            // root's DefaultPosition. Either overrides the position chosen above.
            if (node.NodeModel.NodeType == MMNodeType.Label && !string.IsNullOrWhiteSpace(node.NodeModel.LabelNodePosition))
            {
                string[] pos = node.NodeModel.LabelNodePosition.Split(',');
                best = new Point(node.ParentNode.Location.X + int.Parse(pos[0]), node.ParentNode.Location.Y + int.Parse(pos[1]));
            }
            else if (node.NodeModel.IsFloatingTheme && !string.IsNullOrWhiteSpace(node.NodeModel.FloatingThemePosition))
            {
                string[] pos = node.NodeModel.FloatingThemePosition.Split(',');
                best = new Point(map.RootNode.DefaultPosition.X + Convert.ToDouble(pos[0]), map.RootNode.DefaultPosition.Y + Convert.ToDouble(pos[1]));
            }
            #endregion

            // Both the layout record and the node itself receive the position.
            node.LayoutPosiUtil.DefaultPosition = best;
            node.DefaultPosition = best;//刷新节点位置

            // An empty but non-null Brackets list does not return here, but the loops below then
            // do nothing.
            if (!node.ChildNodes.Any() && node.Brackets == null)
            {
                return;
            }

            Point CenterPoint = centerOfRect(new Rect(new Point(node.Location.X, node.Location.Y), new Size(node.Width, node.Height)));

            // This simplifies to centre minus SubNeedsSize.Width / 2, the left edge of the
            // children row. Example: centre 500 with a children width of 350 gives 325.
            double childX = CenterPoint.X - node.LayoutPosiUtil.TotalNeedsSize.Width / 2 + (node.LayoutPosiUtil.TotalNeedsSize.Width - node.LayoutPosiUtil.SubNeedsSize.Width) / 2;
            double childY = node.Location.Y + node.Height + node.LayoutPosiUtil.Gap;

            if (node.ChildNodes.Count != 0 && (!node.Folded || node.ParentNode == null))  //子节点折叠只针对非根节点
            {
                foreach (MindBaseNode childNode in node.ChildNodes)
                {
                    if (childNode != null)
                    {
                        // Each child is centred inside a slot as wide as its measured subtree.
                        // Example: slot 200 and node width 120 put the child 40 into its slot.
                        LayoutNodeAndSubnodes(childNode, new Point(childX + (childNode.LayoutPosiUtil.TotalNeedsSize.Width - childNode.Width) / 2, childY), animated);

                        // The slot advances only for children that were given width in the
                        // measurement pass, so floating themes and labels do not shift their
                        // siblings.
                        if (!childNode.NodeModel.IsFloatingTheme && childNode.NodeModel.NodeType != MMNodeType.Label)
                        {
                            childX += childNode.LayoutPosiUtil.TotalNeedsSize.Width;
                        }
                    }
                }
            }
            // Bracket nodes are placed after the children so that the rectangle of their range
            // reflects the new child positions. Each bracket node is centred BracketYGap below
            // that rectangle, as in the compact pass.
            if (node.Brackets != null && node.Brackets.Count != 0 && !node.Folded)
            {
                childX = CenterPoint.X - node.LayoutPosiUtil.TotalNeedsSize.Width / 2 + (node.LayoutPosiUtil.TotalNeedsSize.Width - node.LayoutPosiUtil.SubNeedsSize.Width) / 2;
                foreach (MindBracket bracket in node.Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    List<MindBaseNode> list = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);
                    Rect rectForNodes = GetRectForNodes(list);
                    bracket.BasicRect = rectForNodes;
                    if (bracketNode != null)
                    {
                        MindBaseNode clickNode = bracket.BracketNode;
                        Point origin2 = clickNode.LayoutPosiUtil.DefaultPosition;
                        Point expectPosition = new Point((int)(rectForNodes.Left + rectForNodes.Width / 2 - clickNode.Width / 2), (int)(rectForNodes.Bottom + BracketYGap));
                        LayoutNodeAndSubnodes(bracketNode, expectPosition, animated);
                    }
                }
            }
        }

        /// <summary>
        /// The given node becomes the anchor: its offset from its parent is cleared, so LayoutNodes
        /// places it at origin (or at the centred root position when origin is (0,0)).
        /// </summary>
        public void LayoutNodeAndSubnodesInCompactLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
                return;

            //设置自己相对父节点的布局位置
            node.LayoutPosiUtil.offsetWithParent = new Point();

            LayoutNodes(node, origin);
        }

        #region 绘制相关边

        /// <summary>
        /// Builds drawing parameters tagged with the normal line id and this layout type, then uses
        /// the shared connector drawing.
        /// </summary>
        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, LayType, lineType);

            _DrawConnetPath(node, paras, lineColor, offsetX, offsetY);

        }

        public static void _DrawConnetPath(MindBaseNode node, LineDrawParas paras, Brush lineColor, double offsetX = 0, double offsetY = 0)
        {
            BaseLayoutHelper._DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        /// <summary>
        /// Computes the final end points and path figures for one connector line. A null colour
        /// falls back to the line's own colour. Arrow caps are drawn only for non-label nodes when
        /// the map, its root and a drawing context are present. DrawLineCap receives the point to
        /// be moved by ref, so a cap can pull the line's end back, and the path is built from the
        /// adjusted points.
        /// </summary>
        public static LineDrawData _DrawLineDataPoint(MindLine AttachLine, LineDrawParas paras, Point _startPoint, Point _endPoint, Brush lineColor = null)
        {
            MindBaseNode startNode = AttachLine.AttachedNode;
            MMLineType lineType = AttachLine.LineType;

            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }

            Point startPoint = _startPoint;
            Point endPoint = _endPoint;

            if (startNode.Map != null && startNode.Map.RootNode != null && paras.drawer != null
                && (startNode.NodeModel.NodeType != MMNodeType.Label))
            {
                // DrawLineCap
                double lineThickness = startNode.Map.GetLineThicknessIndexValue(startNode);
                LineCapType[] lineCaps = startNode.Map.GetLineCaps(startNode);
                // Index 0 of the caps belongs to the start point and index 1 to the end point;
                // each end is adjusted relative to the other.
                if (lineCaps[0] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(lineThickness, startNode.ParentNode,
                            startNode, lineColor, paras.drawer, lineType, endPoint, ref startPoint, true);
                }
                if (lineCaps[1] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(lineThickness, startNode.ParentNode,
                            startNode, lineColor, paras.drawer, lineType, startPoint, ref endPoint, false);
                }
            }

            return new LineDrawData() { startPoint = startPoint, endPoint = endPoint, pathFigures = Layout.LineLayout.LineLayoutHelper.GetPathFigureForLine(AttachLine, startPoint, endPoint) };
        }
        /// <summary>
        /// Chooses which end points to draw: in DropLine mode the line's own Start/EndPoint, in
        /// every other mode the drag line's. Selected mode also draws in SelectColor; otherwise the
        /// colour stays null so the line's own colour is used.
        /// </summary>
        protected static LineDrawData _DrawLineData(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            Brush lineColor = null;
            Point startPoint = AttachLine.StartPoint;
            Point endPoint = AttachLine.EndPoint;

            if (renderData.Mode != RenderMode.DropLine)
            {
                startPoint = AttachLine.DragLine.StartPoint;
                endPoint = AttachLine.DragLine.EndPoint;
                if (renderData.Mode == RenderMode.Selected)
                {
                    lineColor = AttachLine.SelectColor;
                }
            }

            return _DrawLineDataPoint(AttachLine, paras, startPoint, endPoint, lineColor);
        }

        /// <summary>
        /// Computes the line data for the current render mode, then hands the drawing to the line
        /// itself.
        /// </summary>
        public static void _DrawLine(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            LineDrawData lineData = _DrawLineData(AttachLine, paras, renderData);

            AttachLine.Draw(paras, lineData, renderData);
        }
        #endregion


        /// <summary>
        /// Children always hang below in this layout. Null or empty input yields None.
        /// </summary>
        public override Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            if (childs == null || !childs.Any())
            {
                return Direction.None;
            }
            return Direction.Down;
        }

    }

}
