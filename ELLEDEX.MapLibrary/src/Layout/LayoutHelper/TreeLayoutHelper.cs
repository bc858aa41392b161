/*
 * Lays out a tree-style mind map in one of two modes, chosen by the map's style type, and supplies
 * the drag, keyboard and line-drawing helpers that go with it. Loose mode measures every subtree
 * bottom-up into the sizes held in LayoutPosiUtil, then places nodes top-down by stacking each
 * child in a band of its measured height. Compact mode places subtrees relative to their parents
 * and keeps the sides of already placed nodes as LayoutBorder outlines, so that siblings pack as
 * close as the gaps allow. It stores each child's offsetWithParent, and LayoutNodes later adds
 * these to an origin, centering the root in the map. In both modes the sizing pass must run before
 * the layout pass, because layout reads the sizes, offsets and minPosition that sizing writes.
 * Brackets are laid out after the children they cover, and their borders or sizes are folded into
 * their owner's.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout.LineLayout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout.LayoutHelper
{
    /// <summary>
    /// Tree layout over the shared base helper; the base class supplies the gap lookups, borders,
    /// offset moves and drawing, and this class overrides sizing, positioning, brackets and
    /// navigation.
    /// </summary>
    public class TreeLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Horizontal gap used in both modes between the root and its first-level children, in
        /// place of the per-level gap from GetNodeXGap.
        /// </summary>
        private int NodeBigGap { get; set; }


        /// <summary>
        /// Fixes the label insets, button sizes, font sizes and gaps for this layout; root and main
        /// levels get larger gaps than ordinary nodes, and NodeBigGap (50) is kept apart for
        /// root-to-child spacing.
        /// </summary>
        public TreeLayoutHelper() : base()
        {
            RootLabelTopGap = 8.0;
            RootLabelLeftGap = 5.0;
            MainLabelTopGap = 7.0;
            MainLabelLeftGap = 4.0;
            NormalLabelTopGap = 6.0;
            NormalLabelLeftGap = 4.0;
            NormalImageTopGap = 4.0;
            NormalImageLeftGap = 4.0;
            OutBorderWidth = 4.0;
            AddBtnSize = 15.0;
            BackBtnSize = 13.0;
            RootFontSize = 30.0;
            MainFontSize = 18.0;
            NormalFontSize = 14.0;

            NodeBigGap = 50;
            NodeXGap = 30.0;
            NodeYGap = 30.0;
            MainNodeXGap = 40.0;
            MainNodeYGap = 40.0;
            RootNodeXGap = 50.0;
            RootNodeYGap = 50.0;
        }


        #region 紧凑型方法
        /// <summary>
        /// 计算节点中心点位置（不需要调用计算节点需要大小）
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void CalculateRelativePosition(MindBaseNode node)
        {
            try
            {
                InitData(node);
                // Extents start at positive and negative infinity so that any real coordinate
                // recorded later replaces them; LayoutNodes reads minPosition to center the
                // finished tree.
                minPosition = new Point(double.PositiveInfinity, double.PositiveInfinity);
                maxPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);
                // The root is positioned at the origin with forceInit set, and the recursion gives
                // every descendant a position relative to it.
                PositionNode(node, new Point(0, 0), false, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 计算单个节点中心点位置
        /// </summary>
        /// <param name="node"></param>
        private void PositionNode(MindBaseNode node, Point origin = new Point(), bool isLeft = false, bool forceInit = false)
        {
            // Nodes with no layout state are skipped and keep whatever position they had.
            if (node == null || node.LayoutPosiUtil == null)
            {
                return;
            }
            try
            {
                Point point = new Point();
                if (ShouldConsiderChild(node))
                {
                    //   老的流程图在根节点是一级分支
                    if (node.ParentNode == null && !(node.NodeModel.isBracketNode))
                    {
                        // A parent-less, non-bracket node is the root, whose children split into a
                        // left list and a right list that are each stacked on their own and then
                        // aligned.
                        Point leftPoint = new Point();
                        bool hasLeftNode = false;

                        if (node.LeftChildren.Count > 0)
                        {
                            PositionSubNodes(node, node.LeftChildren, ref leftPoint, true);
                            hasLeftNode = true;
                        }

                        // The right side starts from new borders and a reset DefaultPosition, so
                        // the outlines left by the left-hand children do not push the right-hand
                        // children apart.
                        Point rightPoint = new Point();
                        if (node.RightChildren.Count > 0)
                        {
                            node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
                            node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
                            node.FoldBtnPosition = FoldBtnPosition.Bottom;
                            node.LayoutPosiUtil.DefaultPosition = new Point();
                            PositionSubNodes(node, node.RightChildren, ref rightPoint, false);

                            if (hasLeftNode)
                            {
                                // Moving every right child by leftPoint minus rightPoint makes
                                // both sides agree on one root position, the one computed from the
                                // left side.
                                Vector offsetVector = (leftPoint - rightPoint);
                                foreach (MindBaseNode item in node.RightChildren)
                                {
                                    moveOffset(item, offsetVector);
                                }
                            }
                            else
                            {
                                // With no left children, the root position comes from the right
                                // side alone.
                                leftPoint = rightPoint;

                                moveOffset(node, new Vector(0, 0));
                            }
                        }

                        point = leftPoint;
                    }
                    else
                    {
                        // A bracket node puts its fold button on the side of the bracket it
                        // belongs to, which the caller passes in through isLeft.
                        if (node.NodeModel.isBracketNode)
                        {
                            //设置是左边还是右边。
                            if (isLeft)
                            {
                                node.FoldBtnPosition = FoldBtnPosition.Left;
                            }
                            else
                            {
                                node.FoldBtnPosition = FoldBtnPosition.Right;
                            }
                        }
                        PositionSubNodes(node, node.ChildNodes, ref point, isLeft);
                    }
                }

                // The result is DefaultPosition, measured relative to the frame the children were
                // placed in; it is the origin when the node has no children to consider.
                node.LayoutPosiUtil.DefaultPosition = point;

                LayoutBorder left = node.LayoutPosiUtil.LeftBorder;
                // Border lines store points with X and Y swapped, as translation does; this line
                // spans the node's top edge, widened by 2 at each end, and RightBorder gets the
                // bottom edge.
                LayoutLine leftLayoutLine = LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.Y, node.LayoutPosiUtil.DefaultPosition.X - 2),
                    new Point(node.LayoutPosiUtil.DefaultPosition.Y, node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2));

                left.AddBorderLine(leftLayoutLine);

                LayoutBorder right = node.LayoutPosiUtil.RightBorder;
                LayoutLine rightLayoutLine = LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.Y + node.Height, node.LayoutPosiUtil.DefaultPosition.X - 2),
                    new Point(node.LayoutPosiUtil.DefaultPosition.Y + node.Height, node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2));

                right.AddBorderLine(rightLayoutLine);

                // Brackets are placed only after this node and its children have positions,
                // because a bracket is centered on the box of the children it covers.
                if (ShouldConsiderChild(node))
                {
                    PositionBrackets(node);
                }

                // Every node except the root goes through moveOffset with a zero vector once its
                // own position is final.
                if (node.ParentNode != null || node.NodeModel.isBracketNode)
                {
                    moveOffset(node, new Vector(0, 0));
                }

                InitBracketsParentOffset(node, forceInit);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Places each bracket beside the bounding box of the children its range covers, and merges
        /// the bracket's outline into the owner's borders so that later siblings keep clear of it.
        /// </summary>
        protected override void PositionBrackets(MindBaseNode node)
        {
            if (node.Brackets != null)
            {
                foreach (MindBracket bracket in node.Brackets)
                {
                    bool hasSetIsLeft = false;
                    //因为括号是根据范围来查找子节点，所以这里传入的Model里面的Child，不是表示节点。
                    List<MindBaseNode> relativeNodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                    // The bracket takes a side only when all of its covered children lie on one
                    // side of their parent; otherwise it keeps its current direction, and isLeft
                    // stays false.
                    Direction GroupDirect = GetRelativeDirection(relativeNodes);
                    if (GroupDirect != Direction.None)
                    {
                        bracket.Direction = GroupDirect;
                        if (bracket.Direction == Direction.Left)
                        {
                            hasSetIsLeft = true;
                        }
                    }

                    Rect rect = GetRectForNodes(relativeNodes);
                    bracket.BasicRect = rect;
                    if (bracket.BracketNode != null && bracket.BracketNode.LayoutPosiUtil != null)
                    {
                        MindBaseNode bracketNode = bracket.BracketNode;
                        // The bracket node is first laid out as its own subtree, and the result is
                        // then moved as one piece.
                        PositionNode(bracketNode, new Point(), hasSetIsLeft);
                        Point min = bracketNode.LayoutPosiUtil.DefaultPosition;
                        Point newPosition = new Point();
                        //由于添加括号有，如果在左边，如果节点长度改变长度就是变化了所以要重新计算左边的括号的长度
                        if (hasSetIsLeft)
                        {
                            // On the left, the bracket's right edge sits BracketXGap to the left
                            // of the box; vertically it is centered on the box. For example, with
                            // a box top of 100 and height 60 and a bracket height of 20, y = 100 +
                            // 30 - 10 = 120.
                            newPosition = new Point((int)(rect.Left - BracketXGap - bracketNode.Width), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                        }
                        else
                        {
                            newPosition = new Point((int)(rect.Right + BracketXGap), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                        }

                        // The move is the gap between where the bracket landed and where it must
                        // go, so the bracket's children move with it.
                        Vector offset = newPosition - min;
                        moveOffset(bracketNode, offset);

                        // Without this merge, siblings placed later would only check distance
                        // against the covered children and could overlap the bracket.
                        node.LayoutPosiUtil.LeftBorder.AddBorder(bracketNode.LayoutPosiUtil.LeftBorder);
                        node.LayoutPosiUtil.RightBorder.AddBorder(bracketNode.LayoutPosiUtil.RightBorder);
                    }
                }
            }
        }

        /// <summary>
        /// Stacks subNodes top to bottom, each below the previous one and moved further down where
        /// the border outlines get closer than the gap. It then puts the parent one gap away on the
        /// near side, vertically centered on the stack, and writes each child's offset from the
        /// parent. The parent position is returned through point; with an empty list the parent
        /// stays at the incoming point.
        /// </summary>
        private void PositionSubNodes(MindBaseNode node, List<MindBaseNode> subNodes, ref Point point, bool isLeft)
        {
            // These start from the incoming point and are only replaced when there are children,
            // by the first child's data and then by the centering at the last child.
            double maxSubNodeX = point.X;
            double minSubNodeY = point.Y;
            Point offsetPoint = new Point(0, 0);

            for (int i = 0; i < subNodes.Count; i++)
            {
                MindBaseNode subNode = subNodes[i];

                // Every child on this side gets its fold button on the outer side.
                if (isLeft)
                {
                    subNode.FoldBtnPosition = FoldBtnPosition.Left;
                }
                else
                {
                    subNode.FoldBtnPosition = FoldBtnPosition.Right;
                }

                Point pp = new Point();
                PositionNode(subNode, pp, isLeft);
                if (i > 0)
                {
                    MindBaseNode formerNode = subNodes[i - 1];
                    double gap = GetNodeYGap(formerNode);
                    // Moves the child's top to the previous child's bottom plus the gap. On the
                    // left, the right edges line up, so the stack hugs a parent to its right; on
                    // the right, the left edges line up.
                    double offsetY = formerNode.LayoutPosiUtil.DefaultPosition.Y + formerNode.Height - subNode.LayoutPosiUtil.DefaultPosition.Y + gap;
                    double offsetX = 0;
                    if (isLeft)
                    {
                        offsetX = (((formerNode.LayoutPosiUtil.DefaultPosition.X + formerNode.Width) - (subNode.LayoutPosiUtil.DefaultPosition.X + subNode.Width)));
                    }
                    else
                    {
                        offsetX = (formerNode.LayoutPosiUtil.DefaultPosition.X - subNode.LayoutPosiUtil.DefaultPosition.X);
                    }

                    Point newOffsetPoint = new Point(offsetX, offsetY);
                    translation(subNode, newOffsetPoint);

                    // Measures the clearance between this child's top outline and the bottom
                    // outline of everything already stacked, which catches deep subtrees that
                    // reach below the previous child's own box.
                    double distance = LayoutBorder.GetMinDistance(subNode.LayoutPosiUtil.LeftBorder, node.LayoutPosiUtil.RightBorder, gap);

                    // Only pushes further down and never pulls up, so the gap is a minimum: a
                    // clearance of 12 with a gap of 30 moves the child 18 down.
                    if (distance < gap)
                    {
                        Point offsetPt = new Point(0, gap - distance);
                        translation(subNode, offsetPt);
                    }
                }
                else
                {
                    // The first child sets the top of the stack and decides the parent's X: on the
                    // left side the parent starts one gap past the child's right edge; on the
                    // right side it ends one gap before the child's left edge.
                    minSubNodeY = subNode.LayoutPosiUtil.DefaultPosition.Y;
                    // Children of the root get NodeBigGap instead of the per-level gap.
                    double gap = GetNodeXGap(subNode);
                    if (node.ParentNode == null)
                    {
                        gap = NodeBigGap;
                    }
                    if (isLeft)
                    {
                        maxSubNodeX = subNode.LayoutPosiUtil.DefaultPosition.X + subNode.Width + gap;
                    }
                    else
                    {
                        maxSubNodeX = subNode.LayoutPosiUtil.DefaultPosition.X - node.Width - gap;
                    }
                }

                if (i == subNodes.Count - 1)
                {
                    // When the last child is placed, the parent's top is set so that its center
                    // matches the middle of the stack. For example, with a first child top of 0, a
                    // last child top of 100 and height 20, and a parent height of 30: (120 - 0) /
                    // 2 + 0 - 15 = 45. With one child, the parent is centered on that child.
                    double formerNodeY = (subNode.LayoutPosiUtil.DefaultPosition.Y + subNode.Height - minSubNodeY) / 2 + minSubNodeY - node.Height / 2;
                    minSubNodeY = formerNodeY;
                }

                // The parent collects each child's outlines, and later siblings and ancestors
                // measure against these.
                node.LayoutPosiUtil.LeftBorder.AddBorder(subNode.LayoutPosiUtil.LeftBorder);
                node.LayoutPosiUtil.RightBorder.AddBorder(subNode.LayoutPosiUtil.RightBorder);
            }

            node.LayoutPosiUtil.DefaultPosition = new Point(maxSubNodeX, minSubNodeY);


            foreach (MindBaseNode item in subNodes)
            {
                // Offsets are taken from the final positions, after every push-down, and are
                // relative to the parent's position; LayoutNodes uses them to rebuild absolute
                // positions.
                offsetPoint = new Point(item.LayoutPosiUtil.DefaultPosition.X - node.LayoutPosiUtil.DefaultPosition.X, item.LayoutPosiUtil.DefaultPosition.Y - node.LayoutPosiUtil.DefaultPosition.Y);
                item.LayoutPosiUtil.offsetWithParent = offsetPoint;

            }

            point = new Point(maxSubNodeX, minSubNodeY);


        }
        /// <summary>
        /// Moves a subtree and its outlines together; the border shift passes the offset with X and
        /// Y swapped to match how border lines are stored.
        /// </summary>
        private void translation(MindBaseNode targetNode, Point offset)
        {
            Vector vector = new Vector(offset.X, offset.Y);
            moveOffset(targetNode, vector);
            targetNode.LayoutPosiUtil.LeftBorder.translationByOffset(new Point(offset.Y, offset.X));
            targetNode.LayoutPosiUtil.RightBorder.translationByOffset(new Point(offset.Y, offset.X));
        }

        #endregion
        #region 客户端方法
        /// <summary>
        /// 获取节点及所有子节点的大小(客户端用)
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            // Both modes recurse through this virtual method, so the style check is made again at
            // every node.
            if (node.Map.MapModel.type == StyleType.LOOSE)
            {
                return GetTotalSizeForNodeInLooseLayout(node);
            }
            else
            {
                return GetTotalSizeForNodeInCompactLayout(node);
            }
        }

        /// <summary>
        /// 获取节点和所有子节点组成的盒子的大小
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Size GetTotalSizeForNodeInCompactLayout(MindBaseNode node)
        {
            // Runs the compact positioning first, because the base size calculation works from the
            // positions and extents it leaves behind.
            if (node == null)
            {
                return Size.Empty;
            }

            //先计算各节点的中心位置
            CalculateRelativePosition(node);

            return base.GetTotalNeedsSizeForNode(node);
        }

        /// <summary>
        /// 获取节点和所有子节点组成的盒子的大小
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Size GetTotalSizeForNodeInLooseLayout(MindBaseNode node)
        {
            // Loose sizing works bottom-up: each child's total box is measured recursively,
            // heights are summed and the widest child is kept, and the results are stored in
            // LayoutPosiUtil for the layout pass.
            if (node == null)
            {
                return Size.Empty;
            }

            // This size is used for the node's own box, while node.Width is used when adding
            // widths and child sizes.
            double nodeWidth = node.Size.Width;
            double nodeHeight = node.Size.Height;

            InitData(node);

            List<MindBaseNode> subNodes = node.ChildNodes;
            double totalWidth = 0;
            double totalHeight = 0;

            double childHeight = 0;
            double leftChildHeight = 0, rightChildHeight = 0;
            double leftChildWidth = 0, rightChildWidth = 0;

            double rightHeight = 0, rightWidth = 0;
            double leftWidth = 0;

            // Padding of one vertical gap above and below the node; needHeight stores this padded
            // height, so the layout pass can center the node inside its band.
            double nodeYGap = GetNodeYGap(node) * 2;

            double nodeXGap = 0;
            // The root needs no outer gap. A first-level node uses NodeBigGap and deeper nodes use
            // their level's X gap, so the root's own nodeXGap stays 0.
            if (node.ParentNode == null)
            {
                rightHeight = nodeHeight;
                rightWidth = nodeWidth;
            }
            else
            {
                if (node.ParentNode.ParentNode == null)
                {
                    nodeXGap = NodeBigGap;
                }
                else
                {
                    nodeXGap = GetNodeXGap(node);
                }
                rightWidth = nodeWidth + nodeXGap;
                rightHeight = nodeHeight + nodeYGap;
            }
            double checkMaxNodeXGap = nodeXGap;

            //电子书架判断是否折叠时要用新的标记保存所以下面加了一点判断
            bool currentFold = false;
            // While the node is the first of the nodes being dragged, the fold flag is read from
            // the model instead of the node.
            if (node.Map.DraggingNodes != null && node.Map.DraggingNodes.Any() && node.Map.DraggingNodes[0] == node)
            {
                currentFold = node.NodeModel.IsFolded;
            }
            else
            {
                currentFold = node.Folded;
            }
                    
            bool hasChild = false;

            if (node.ChildNodes.Count != 0)
            {

                // Children are counted when the node is unfolded and not cut, and always for the
                // root, because the && binds before the ||.
                if (!currentFold && !node.NeedCut || node.ParentNode == null)
                {
                    double childWidth = 0;
                    hasChild = true;
                    // The root measures each side on its own, so that each half can be centered on
                    // the root later.
                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        foreach (MindBaseNode subNode in node.RightChildren)
                        {
                            if (subNode != null)
                            {
                                Size subNodeTotalSize = GetTotalNeedsSizeForNode(subNode);

                                rightChildHeight += subNodeTotalSize.Height;
                                rightChildWidth = Math.Max(rightChildWidth, subNodeTotalSize.Width);

                            }
                        }

                        foreach (MindBaseNode subNode in node.LeftChildren)
                        {
                            if (subNode != null)
                            {
                                Size subNodeTotalSize = GetTotalNeedsSizeForNode(subNode);

                                leftChildHeight += subNodeTotalSize.Height;
                                leftChildWidth = Math.Max(leftChildWidth, subNodeTotalSize.Width);

                            }
                        }
                        // Right and left need sizes are read by the loose layout pass to center
                        // each half on the root.
                        node.LayoutPosiUtil.RightNeedsSize = new Size(rightChildWidth, rightChildHeight);
                        node.LayoutPosiUtil.LeftNeedsSize = new Size(leftChildWidth, leftChildHeight);
                    }
                    else
                    {
                        // Any other node, including a bracket node, measures all its children as
                        // one column stored in SubNeedsSize.
                        foreach (MindBaseNode subNode in subNodes)
                        {
                            if (subNode != null)
                            {
                                Size subNodeTotalSize = GetTotalNeedsSizeForNode(subNode);
                                childHeight += subNodeTotalSize.Height;
                                childWidth = Math.Max(subNodeTotalSize.Width, childWidth);
                            }
                        }
                        node.LayoutPosiUtil.SubNeedsSize = new Size(childWidth, childHeight);
                    }
                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        // For the root, checkMaxNodeXGap is 0, so each side is the root width plus
                        // that side's widest child.
                        rightWidth = subNodes.Count > 0 ? (node.Width + checkMaxNodeXGap * 2 + rightChildWidth) : (node.Width + rightChildWidth);
                        leftWidth = subNodes.Count > 0 ? (node.Width + checkMaxNodeXGap * 2 + leftChildWidth) : (node.Width + leftChildWidth);

                        // Each side is at least as tall as the root itself.
                        leftChildHeight = Math.Max(leftChildHeight, rightHeight);
                        rightChildHeight = Math.Max(rightChildHeight, rightHeight);

                        // The box is made symmetric around the root, using the wider side twice.
                        // For example, with a root width of 100, a right side of 400 and a left
                        // side of 300: 400 * 2 - 100 = 700.
                        totalWidth = (Math.Max(leftWidth, rightWidth)) * 2 - node.Width;
                        totalHeight = Math.Max(rightChildHeight, leftChildHeight);
                    }
                    else
                    {
                        // A non-root box is the node, one gap, then its widest child; the height
                        // is the larger of the padded node and the summed children.
                        totalWidth = (subNodes.Count > 0 ? (node.Width + checkMaxNodeXGap + childWidth) : (node.Width + childWidth));
                        totalHeight = Math.Max(rightHeight, childHeight);
                    }

                }
            }
            // Brackets are skipped when the node itself is folded, and this check reads
            // node.Folded even during a drag.
            if (node.Brackets != null && node.Brackets.Any() && !node.Folded)
            {
                hasChild = true;
                double maxBracketWidth = 0;
                foreach (MindBracket bracket in node.Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;

                    if (bracketNode != null)
                    {
                        // Each bracket node is measured as its own subtree, and its size is kept
                        // in its SubNeedsSize.
                        Size bracketNodeTotalSize = GetTotalNeedsSizeForNode(bracketNode);

                        List<MindBaseNode> relativeNodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                        Rect rect = GetRectForNodes(relativeNodes);
                        totalWidth = rect.Width + bracketNodeTotalSize.Width;
                        if (totalWidth > maxBracketWidth)
                        {
                            maxBracketWidth = totalWidth;
                        }
                        bracketNode.LayoutPosiUtil.SubNeedsSize = bracketNodeTotalSize;
                    }

                }
            }
            // A leaf, or a node whose children are hidden, takes its padded own size, and its
            // child need sizes are cleared so that layout adds no space for children.
            if (!hasChild)
            {
                totalWidth = rightWidth;
                totalHeight = rightHeight;
                node.LayoutPosiUtil.SubNeedsSize = new Size(0, 0);
                node.LayoutPosiUtil.LeftNeedsSize = new Size(0, 0);
                node.LayoutPosiUtil.RightNeedsSize = new Size(0, 0);
            }

            node.LayoutPosiUtil.TotalNeedsSize = new Size(totalWidth, totalHeight);
            // needHeight is the padded own height used by the loose layout to turn a band origin
            // into the node's top.
            node.LayoutPosiUtil.needHeight = rightHeight;

            return new Size(totalWidth, totalHeight);
        }

        /// <summary>
        /// 布局节点及所有子节点(客户端用)
        /// </summary>
        /// <param name="node">根节点</param>
        /// <param name="origin">起始位置</param>
        /// <param name="animated">动画</param>
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
            // The mode check here must match the one in GetTotalNeedsSizeForNode, because each
            // layout pass reads what the matching sizing pass stored.
            if (node.Map.MapModel.type == StyleType.LOOSE)
            {
                LayoutNodeAndSubnodesInLooseLayout(node, origin, animated);
            }
            else
            {
                LayoutNodeAndSubnodesInCompactLayout(node, origin, animated);
            }
        }

        /// <summary>
        /// 布局节点及所有子节点
        /// </summary>
        /// <param name="node"></param>
        private void LayoutNodeAndSubnodesInCompactLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
            {
                return;
            }

            // The node being laid out is placed at the origin itself and not at an offset from it;
            // its descendants keep the offsets stored by PositionSubNodes.
            node.LayoutPosiUtil.offsetWithParent = new Point();

            LayoutNodes(node, origin);
        }

        /// <summary>
        /// 布局节点及所有子节点
        /// </summary>
        /// <param name="node"></param>
        private void LayoutNodeAndSubnodesInLooseLayout(MindBaseNode node, Point origin, bool animated)
        {
            // Lays out top-down: the node is placed from the origin its parent computed, then its
            // children are stacked in bands sized by the loose sizing pass, then its brackets are
            // placed beside their children.
            if (node == null)
            {
                return;
            }

            var map = node.Map;

            Point defaultPosition = new Point(0, 0);

            // 设置编辑器中根节点的初始化位置在编辑器的正中央
            if (node.ParentNode == null)
            {
                // An origin of (0, 0) for the root means there is no placement yet, so the root is
                // centered in the map. For example, in a map 1000 wide, a root 200 wide starts at
                // x = 400.
                if (origin.X == 0 && origin.Y == 0)
                {
                    Size mapSize = new Size(map.Width, map.Height);

                    // This covers the root only; other nodes get the band formula below.
                    defaultPosition = new Point((mapSize.Width - node.Width) / 2, (mapSize.Height - node.Height) / 2);
                }
                else
                {
                    // A non-zero origin keeps the root where the caller put it.
                    defaultPosition = origin;
                }
            }
            else
            {
                //父节点的propertyDefaultPosition加上子节点所需的高度，就是子节点的位置
                defaultPosition = new Point(origin.X, origin.Y - (node.Height - node.LayoutPosiUtil.needHeight) / 2 - GetNodeYGap(node));
            }

            // Both positions are set, so the visual node and the layout state agree before the
            // children are computed from the node's location.
            node.DefaultPosition = defaultPosition;
            node.LayoutPosiUtil.DefaultPosition = defaultPosition;

            // A node with children puts its fold button on the outer side, which is always the
            // right in print mode.
            if (node.ParentNode != null && node.ChildNodes.Count > 0)
            {
                if (node.Location.X > node.ParentNode.Location.X || IsPrintMode)
                {
                    node.FoldBtnPosition = FoldBtnPosition.Right;
                }
                else
                {
                    node.FoldBtnPosition = FoldBtnPosition.Left;
                }
            }

            if (node.ChildNodes.Count > 0)
            {
                // The && binds before the ||, so the root's children are always laid out even when
                // the root is folded.
                if (!node.Folded && !node.NeedCut || node.ParentNode == null)
                {
                    Point nodeCenter = centerOfRect(node.ContentRect);


                    double offsetX = 0;
                    double offsetY = 0;

                    // 根节点特殊处理
                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        // Each root side starts NodeBigGap from the root, and its top is raised by
                        // half that side's measured height so the side is centered on the root's
                        // content.
                        double nodeXGap = NodeBigGap;

                        offsetX = node.Location.X + node.Width + nodeXGap;
                        offsetY = nodeCenter.Y - node.LayoutPosiUtil.RightNeedsSize.Height / 2;
                        
                        LayoutRightSubnodes(node, node.RightChildren, new Point(offsetX, offsetY), animated);

                        // On the left side, x is the inner edge; LayoutLeftSubnodes subtracts each
                        // child's width from it.
                        offsetX = node.Location.X - nodeXGap;
                        offsetY = nodeCenter.Y - node.LayoutPosiUtil.LeftNeedsSize.Height / 2;
                        
                        LayoutLeftSubnodes(node, node.LeftChildren, new Point(offsetX, offsetY), animated);

                    }
                    else
                    {
                        double nodeXGap = GetNodeXGap(node);
                        // The side of a deeper node is decided by comparing its X with the root's
                        // X, except in print mode, which always lays out to the right.
                        if (node.Location.X > map.RootNode.Location.X || IsPrintMode)
                        {
                            offsetX = node.Location.X + node.Width + nodeXGap;
                            offsetY = nodeCenter.Y - node.LayoutPosiUtil.SubNeedsSize.Height / 2;
                            
                            LayoutRightSubnodes(node, node.ChildNodes, new Point(offsetX, offsetY), animated);
                        }
                        else
                        {
                            offsetX = node.Location.X - nodeXGap;
                            offsetY = nodeCenter.Y - node.LayoutPosiUtil.SubNeedsSize.Height / 2;
                            
                            LayoutLeftSubnodes(node, node.ChildNodes, new Point(offsetX, offsetY), animated);
                        }
                    }
                }
            }

            //处理括号
            List<MindBracket> brackets = node.Brackets;
            // A bracket's rectangle covers the children in its range, which already have their
            // positions because children are laid out first.
            if (brackets != null && brackets.Any() && !node.Folded)
            {
                foreach (MindBracket bracket in brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;

                    List<MindBaseNode> relativeNodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                    Rect rect = GetRectForNodes(relativeNodes);
                    bracket.BasicRect = rect;

                    if (bracketNode != null)
                    {
                        MindBaseNode bracketBaseNode = bracket.BracketNode;
                        if (node.Location.X > map.RootNode.Location.X || IsPrintMode)
                        {
                            bracket.Direction = Direction.Right;
                            bracketNode.FoldBtnPosition = FoldBtnPosition.Right;
                            // A right bracket starts at the box's right edge plus NodeXGap minus
                            // 10, and is vertically centered on the box.
                            Point origin1 = new Point((int)(rect.Right + NodeXGap - 10), (int)(rect.Top + rect.Height / 2 - bracketBaseNode.Height / 2));

                            LayoutNodeAndSubnodes(bracketNode, origin1, animated);

                        }
                        else
                        {
                            bracket.Direction = Direction.Left;
                            bracketNode.FoldBtnPosition = FoldBtnPosition.Left;
                            // A left bracket is put so its right edge is BracketXGap left of the
                            // box, then moved another BracketXGap plus 10 further left.
                            Point origin1 = new Point((int)(rect.Left - BracketXGap - bracketBaseNode.Width), (int)(rect.Top + rect.Height / 2 - bracketBaseNode.Height / 2));
                            origin1 = new Point(origin1.X - BracketXGap - 10, origin1.Y);
                            LayoutNodeAndSubnodes(bracketNode, origin1, animated);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stacks children to the right of a parent, from a top-left origin, each in a band as tall
        /// as its measured total height. A single child is aligned with the parent instead. Folded
        /// non-root parents lay out nothing.
        /// </summary>
        public void LayoutRightSubnodes(MindBaseNode mapNode, List<MindBaseNode> nodes,
            Point origin, bool animate)
        {
            //被折叠的节点不展开
            if (mapNode.Folded && mapNode.ParentNode != null)
            {
                return;
            }


            // x is the left edge shared by all the children; y moves down one band at a time.
            double x = origin.X;
            double y = origin.Y;
            //如果子节点只有一个子节点时
            //特殊处理一下
            if (nodes.Count == 1)
            {
                Point center = centerOfRect(mapNode.ContentRect);

                // The single child's top is set to the parent's center minus half the child's
                // height, plus half the height difference, which puts it level with the parent's
                // top edge, since the layout pass adds no padding to a non-root band origin.
                MindBaseNode child = nodes[0];
                if (child != null)
                {
                    //y必须等父节点中心y（加高度差的一半(判断父子节点的高度,理论上是子节点的和必须大于父节点的高度)）-自己高度的一半
                    y = center.Y - child.Height / 2 + ((mapNode.Size.Height - child.Height) / 2);

                    LayoutNodeAndSubnodes(child, new Point(x, y), animate);

                    return;
                }
            }



            foreach (MindBaseNode child in nodes)
            {
                if (child != null)
                {
                    // A band's origin is its top plus half the spare space. Because loose layout
                    // places a non-root node's top exactly at its origin, the child ends up
                    // centered in its band. For example, with y = 100, a band 80 high and a child
                    // 20 high, the child sits at 130 and the next band starts at 180.
                    LayoutNodeAndSubnodes(child, new Point(x, y + (child.LayoutPosiUtil.TotalNeedsSize.Height - child.Height) / 2), animate);
                    y += child.LayoutPosiUtil.TotalNeedsSize.Height;
                }
            }

        }

        /// <summary>
        /// Mirrors LayoutRightSubnodes for the left side: origin.X is the right edge that the
        /// children line up against.
        /// </summary>
        public void LayoutLeftSubnodes(MindBaseNode mapNode, List<MindBaseNode> nodes,
            Point origin, bool animate)
        {
            //被折叠的节点不展开
            if (mapNode.Folded && mapNode.ParentNode != null)
            {
                return;
            }


            double x = origin.X;
            double y = origin.Y;
            //如果子节点只有一个子节点时
            //特殊处理一下
            if (nodes.Count == 1)
            {
                Point center = centerOfRect(mapNode.ContentRect);

                MindBaseNode child = nodes[0];
                if (child != null)
                {
                    // A single child is aligned with the parent's top only for straight lines; for
                    // other line types it is centered on the parent's center.
                    if (mapNode.LineType == MMLineType.Straight)
                    {
                        //y必须等父节点中心y（加高度差的一半(判断父子节点的高度,理论上是子节点的和必须大于父节点的高度)）-自己高度的一半
                        y = center.Y - child.Height / 2 + ((mapNode.Size.Height - child.Height) / 2);
                    }
                    else
                    {
                        y = center.Y - child.Height / 2;
                    }

                    // Subtracting the child's width makes the child's right edge touch x.
                    LayoutNodeAndSubnodes(child, new Point(x - child.Width, y), animate);

                    return;
                }
            }

            foreach (MindBaseNode child in nodes)
            {
                if (child != null)
                {
                    // Same band stacking as on the right side, with each child right-aligned to x.
                    LayoutNodeAndSubnodes(child, new Point(x - child.Width, y + (child.LayoutPosiUtil.TotalNeedsSize.Height - child.Height) / 2), animate);
                    y += child.LayoutPosiUtil.TotalNeedsSize.Height;
                }
            }

        }

        /// <summary>
        /// 设置所有子节点位置信息
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="origin">位置</param>
        protected override void LayoutNodes(MindBaseNode node, Point origin)
        {
            // Turns the relative offsets from compact positioning into an absolute DefaultPosition
            // for the node before the base class continues with its children.
            MindMap map = node.Map;

            if (map == null)
            {
                return;
            }

            // 在紧凑型布局的时候，会自己自动调用LayoutNodeAndSubnodesInCompactLayout方法计算各个节点的相对位置，
            //即LayoutPosiUtil.offsetWithParent
            //这里的判断就会成立
            if (node.LayoutPosiUtil == null)
            {
                node.LayoutPosiUtil = new LayoutPostionUtil();
            }

            // The position is normally the stored offset from the parent plus the origin passed
            // in.
            Point defaultPoition = new Point(node.LayoutPosiUtil.offsetWithParent.X + origin.X,
                node.LayoutPosiUtil.offsetWithParent.Y + origin.Y);

            //防止节点偏移
            if (node.ParentNode == null && origin.X == 0 && origin.Y == 0)
            {
                //下面两个property = 主题的实际高度实际的偏移量（负数）
                //整个导图真实高度  
                double totalGapHeight = (map as MindMap).Height - totalSize.Height;
                double totalGapWidth = (map as MindMap).Width - totalSize.Width;

                //真实高度的一半，扣去真正绘制导图的距离，得到导图真实的偏移量（如果 不及偏移量就为正数）
                double y = totalGapHeight / 2 - minPosition.Y;
                // The root at an origin of (0, 0) is centered by adding half the spare map size
                // and taking away the tree's minimum extent. For example, with a map 800 high, a
                // total height of 400, minPosition.Y of -150 and DefaultPosition.Y of 0: 200 + 150
                // + 0 = 350.
                double x = totalGapWidth / 2 - minPosition.X;

                //设置默认的位置
                defaultPoition = new Point(x + node.LayoutPosiUtil.DefaultPosition.X,
                    y + node.LayoutPosiUtil.DefaultPosition.Y);
            }

            node.DefaultPosition = defaultPoition;

            // The base class goes on to the descendants, and the DefaultPosition set here must be
            // in place first.
            base.LayoutNodes(node, origin);
        }

        /// <summary>
        /// Uses the same band formula as the loose layout to set a node's position from an origin,
        /// then records its offset from the parent's layout position.
        /// </summary>
        private void setOffsetDefaultPosition(MindBaseNode targetNode, Point offsetOrigin)
        {
            Point offsetDefaultPosition = new Point(offsetOrigin.X,
                        offsetOrigin.Y - (targetNode.Height - targetNode.LayoutPosiUtil.needHeight) / 2 - GetNodeYGap(targetNode));

            targetNode.LayoutPosiUtil.DefaultPosition = offsetDefaultPosition;

            // The root has no parent, so its offset is left as it is.
            if (targetNode.ParentNode != null)
            {
                targetNode.LayoutPosiUtil.offsetWithParent = new Point(offsetDefaultPosition.X - targetNode.ParentNode.LayoutPosiUtil.DefaultPosition.X,
                    offsetDefaultPosition.Y - targetNode.ParentNode.LayoutPosiUtil.DefaultPosition.Y);
            }
        }
        #endregion

        /// <summary>
        /// 绘制节点的连线
        /// </summary>
        /// <param name="node"></param>
        /// <param name="lineColor"></param>
        /// <param name="drawer"></param>
        /// <param name="lineType"></param>
        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            // 连线的数据还是通过这个判断,需要考虑默认模式时，父节点折叠情况下等连线渲染
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, LayType, lineType);
            // Connection lines are drawn by the shared base routine using the normal line id and
            // this helper's layout type; the offsets are passed through unchanged.
            BaseLayoutHelper._DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        #region 节点移动方法

        /// <summary>
        /// Works out where a dragged node should be re-inserted among its siblings from the mouse
        /// positions at drag start and now. Indices that stay at -1 mean no slot on that list; a
        /// node without a parent gets all -1.
        /// </summary>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point currentPosition, Point sourcePosition)
        {
            // The NodeIndex constructor takes its arguments in the order right, total, left.
            int leftIndex = -1;
            int rightIndex = -1;
            int totalInex = -1;
            NodeIndex insertIndex = new NodeIndex(rightIndex, totalInex, leftIndex);

            if (node.ParentNode != null)
            {
                //兄弟节点
                MindBaseNode parentNode = node.ParentNode;

                // Start from the node's current slot in each list that contains it, so that an
                // unchanged result means the node stays in place.
                if (parentNode.LeftChildren.Contains(node))
                {
                    insertIndex.LeftIndex = parentNode.LeftChildren.IndexOf(node);
                }
                if (parentNode.RightChildren.Contains(node))
                {
                    insertIndex.RightIndex = parentNode.RightChildren.IndexOf(node);
                }
                if (parentNode.ChildNodes.Contains(node))
                {
                    insertIndex.TotalIndex = parentNode.ChildNodes.IndexOf(node);
                }

                double offsetCurrentAndSourcePointY = 0;
                bool hasPlaceInstacePoint = false;
                bool isParentNodeRightSide = false;

                List<MindBaseNode> placeForInstanceNodes = new List<MindBaseNode>();
                int nodeIndexInList = 0;
                // Among root children, the side comes from where the drag started relative to the
                // root, and crossing to the other side is handled at once.
                if (parentNode.ParentNode == null)
                {
                    if (sourcePosition.X > parentNode.Location.X)
                    {
                        nodeIndexInList = parentNode.RightChildren.IndexOf(node);

                        // Staying on the right side keeps the right list for the up or down scan
                        // below.
                        if (currentPosition.X >= parentNode.Location.X)
                        {
                            placeForInstanceNodes.AddRange(parentNode.RightChildren);
                            offsetCurrentAndSourcePointY = sourcePosition.Y - currentPosition.Y;
                            isParentNodeRightSide = true;

                        }
                        else
                        {
                            // Crossing to the left clears the right slot and inserts before the
                            // first left child whose top is below the cursor, or at the end if
                            // there is none.
                            insertIndex.RightIndex = -1;

                            placeForInstanceNodes.AddRange(parentNode.LeftChildren);
                            for (int i = 0; i < placeForInstanceNodes.Count; i++)
                            {
                                MindBaseNode item = placeForInstanceNodes[i];
                                if (item.Location.Y - currentPosition.Y > 0)
                                {
                                    hasPlaceInstacePoint = true;
                                    insertIndex.LeftIndex = placeForInstanceNodes.IndexOf(item);
                                    break;
                                }
                            }
                            if (!hasPlaceInstacePoint)
                            {
                                insertIndex.LeftIndex = placeForInstanceNodes.Count;
                            }
                            // A side change returns here without the up and down comparison used
                            // for moves within one side.
                            return insertIndex;
                        }
                    }
                    else
                    {
                        nodeIndexInList = parentNode.LeftChildren.IndexOf(node);
                        if (currentPosition.X < parentNode.Location.X)
                        {
                            placeForInstanceNodes.AddRange(parentNode.LeftChildren);
                            offsetCurrentAndSourcePointY = sourcePosition.Y - currentPosition.Y;

                        }
                        else
                        {
                            // Crossing from the left to the right works the same way, with the
                            // lists swapped.
                            insertIndex.LeftIndex = -1;

                            placeForInstanceNodes.AddRange(parentNode.RightChildren);
                            isParentNodeRightSide = true;
                            for (int i = 0; i < placeForInstanceNodes.Count; i++)
                            {
                                MindBaseNode item = placeForInstanceNodes[i];
                                if (item.Location.Y - currentPosition.Y > 0)
                                {
                                    hasPlaceInstacePoint = true;
                                    insertIndex.RightIndex = placeForInstanceNodes.IndexOf(item);
                                    break;
                                }
                            }
                            if (!hasPlaceInstacePoint)
                            {
                                insertIndex.RightIndex = placeForInstanceNodes.Count;
                            }
                            return insertIndex;
                        }
                    }
                }
                else
                {
                    // Deeper nodes use the one ChildNodes list and report through TotalIndex.
                    offsetCurrentAndSourcePointY = sourcePosition.Y - currentPosition.Y;
                    placeForInstanceNodes.AddRange(parentNode.ChildNodes);
                    nodeIndexInList = placeForInstanceNodes.IndexOf(node);
                }

                //计算坐标位置备用
                if (nodeIndexInList < 0)
                {
                    // A node not found in the list is treated as the first one.
                    nodeIndexInList = 0;
                }
                //节点移动的位置是上面
                if (offsetCurrentAndSourcePointY > 0)
                {
                    // A positive offset means the cursor moved up from where the drag started.
                    try
                    {
                        // A node that is already first cannot move up, so its current slot is
                        // returned.
                        if (nodeIndexInList == 0)//如果需要插入到第一个，那么就是当前index
                        {
                            return insertIndex;
                        }
                        for (int i = 0; i < nodeIndexInList; i++)
                        {
                            MindBaseNode prenode = placeForInstanceNodes[i];
                            // Scans siblings from the top, and the first one whose top is below
                            // the cursor gives the new slot, so the node goes in before it.
                            if (-(currentPosition.Y - prenode.Location.Y) > 0)
                            {
                                hasPlaceInstacePoint = true;
                                if (i == nodeIndexInList)
                                {
                                    break;
                                }

                                // For root children, the slot is written on the side being dragged
                                // within and the other side is cleared.
                                if (parentNode.ParentNode == null)
                                {
                                    if (isParentNodeRightSide)
                                    {
                                        insertIndex.LeftIndex = -1;
                                        insertIndex.RightIndex = i;
                                        break;
                                    }
                                    else
                                    {
                                        insertIndex.RightIndex = -1;
                                        insertIndex.LeftIndex = i;
                                        break;
                                    }
                                }
                                else
                                {
                                    insertIndex.TotalIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the scan is logged and the indices found so far are
                        // returned.
                        Logger.LogException(GetType().FullName, ex);
                    }

                }
                //节点移动的位置是下面
                else
                {
                    try
                    {
                        // A node that is already last cannot move further down.
                        if (nodeIndexInList == placeForInstanceNodes.Count - 1)
                        {
                            return insertIndex;
                        }

                        for (int i = placeForInstanceNodes.Count - 1; i >= nodeIndexInList; i--)
                        {
                            MindBaseNode nextNode = placeForInstanceNodes[i];
                            // Scans from the bottom, and the first sibling whose bottom edge is
                            // above the cursor gives the slot; reaching the node itself stops the
                            // scan and keeps the current slot.
                            if ((nextNode.Location.Y + nextNode.Height) - currentPosition.Y < 0)
                            {
                                int indexInList = placeForInstanceNodes.IndexOf(nextNode);
                                if (indexInList == nodeIndexInList)
                                {
                                    break;
                                }

                                if (parentNode.ParentNode == null)
                                {
                                    if (isParentNodeRightSide)
                                    {
                                        //注：因为有空的存在，当前循环如果没有break，就终止，说些已经有比当前小的节点检测到
                                        insertIndex.RightIndex = indexInList;
                                        insertIndex.LeftIndex = -1;
                                        break;
                                    }
                                    else
                                    {
                                        //因为有空的存在，当前循环如果没有break，就终止，说些已经有比当前小的节点检测到
                                        insertIndex.LeftIndex = indexInList;
                                        insertIndex.RightIndex = -1;

                                        break;
                                    }
                                }
                                else
                                {
                                    insertIndex.TotalIndex = indexInList;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(GetType().FullName, ex);
                    }
                }
            }

            // Also reached when no sibling passes the test, in which case the starting slots are
            // returned.
            return insertIndex;
        }

        /// <summary>
        /// 检查最近节点（键盘方向键移动节点的快捷键使用）
        /// </summary>
        /// <param name="targetNode">目标节点</param>
        /// <param name="direction">方向</param>
        /// <returns></returns>
        public override MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            // Returns null when there is no node, no map root or no matching neighbour, and for Up
            // or Down on the root.
            if (targetNode != null)
            {
                if (targetNode.Map?.RootNode != null)
                {
                    MindBaseNode rootNode = targetNode.Map.RootNode;
                    double minimumDistance = double.MaxValue;

                    switch (direction)
                    {
                        case Direction.None:
                            break;
                        case Direction.Up:

                            // Up and Down step to the adjacent sibling in ChildNodes; past the
                            // first or last one, FindNearestNode is called with the root as the
                            // starting node.
                            if (targetNode.ParentNode != null)
                            {
                                int index = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                if (index > 0)
                                {
                                    return targetNode.ParentNode.ChildNodes[index - 1];
                                }
                                else
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref minimumDistance);
                                }
                            }

                            break;
                        case Direction.Down:

                            if (targetNode.ParentNode != null)
                            {
                                int index = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                if (index < targetNode.ParentNode.ChildNodes.Count - 1)
                                {
                                    return targetNode.ParentNode.ChildNodes[index + 1];
                                }
                                else
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref minimumDistance);
                                }
                            }

                            break;
                        case Direction.Left:
                            if (targetNode.ParentNode == null)
                            {
                                return FindNearestNode(targetNode, rootNode, direction, ref minimumDistance);

                            }

                            // A node to the right of its parent goes back to the parent with Left;
                            // otherwise Left goes into its own children, and a leaf there returns
                            // null.
                            if (targetNode.ParentNode != null && targetNode.Left > targetNode.ParentNode.Left)
                            {
                                return targetNode.ParentNode;
                            }
                            else if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                            {
                                return FindNearestNode(targetNode, targetNode, direction, ref minimumDistance);
                            }

                            break;
                        case Direction.Right:
                            if (targetNode.ParentNode == null)
                            {
                                return FindNearestNode(targetNode, rootNode, direction, ref minimumDistance);
                            }
                            // Right mirrors Left: a node to the left of its parent returns to it,
                            // otherwise the search starts at the node itself.
                            if (targetNode.ParentNode != null && targetNode.Left < targetNode.ParentNode.Left)
                            {
                                return targetNode.ParentNode;
                            }
                            else if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                            {
                                return FindNearestNode(targetNode, targetNode, direction, ref minimumDistance);
                            }
                            break;
                    }

                }
            }
            return null;
        }

        #endregion
        #region 绘制方法

        /// <summary>
        /// Works out the final end points and path of a connection line, letting circular line caps
        /// move its ends.
        /// </summary>
        public static LineDrawData _DrawLineDataPoint(MindLine AttachLine, LineDrawParas paras
            , Point _startPoint, Point _endPoint, Brush lineColor = null)
        {

            MindBaseNode _node = AttachLine.AttachedNode;
            MMLineType _lineType = AttachLine.LineType;

            // A null color means the line's own color, and selection passes its own color here.
            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }
            //此处设置连接线的起点与终点
            Point startPoint = _startPoint;
            Point endPoint = _endPoint;

            // Caps are handled only when a drawing context exists and the node is not a title
            // node.
            if (_node.Map != null && _node.Map.RootNode != null && paras.drawer != null && _node.NodeModel.NodeType != MMNodeType.TitleNode)
            {
                double lineThiness = _node.Map.GetLineThicknessIndexValue(_node);
                LineCapType[] lineCaps = _node.Map.GetLineCaps(_node);
                // The start cap is drawn against the fixed end point and may move startPoint
                // through ref; the end cap then uses that moved start and may move endPoint.
                if (lineCaps[0] == LineCapType.Circle)
                {
                    NodeShapeManager.DrawLineCap(lineThiness, _node.ParentNode, _node, lineColor, paras.drawer, _lineType, endPoint, ref startPoint, true);

                }
                if (lineCaps[1] == LineCapType.Circle)
                {
                    NodeShapeManager.DrawLineCap(lineThiness, _node.ParentNode, _node, lineColor, paras.drawer, _lineType, startPoint, ref endPoint, false);
                }
            }

            // The path is built from the end points after any cap changes, so the curve meets the
            // caps.
            return new LineDrawData {
                    startPoint = startPoint,
                    endPoint = endPoint,
                    pathFigures = LineLayoutHelper.GetPathFigureForLine(AttachLine, startPoint, endPoint)
                };
        }

        protected static LineDrawData _DrawLineData(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            Brush lineColor = null;
            Point startPoint = AttachLine.StartPoint;
            Point endPoint = AttachLine.EndPoint;
            // Only drop-line rendering uses the line's own end points; every other mode uses the
            // drag line's points.
            if (renderData.Mode != RenderMode.DropLine)
            {
                startPoint = AttachLine.DragLine.StartPoint;
                endPoint = AttachLine.DragLine.EndPoint;
                // Selected lines use the selection color; other modes pass null, so the line's own
                // color is used.
                if (renderData.Mode == RenderMode.Selected)
                {
                    lineColor = AttachLine.SelectColor;
                }
            }
            return _DrawLineDataPoint(AttachLine, paras, startPoint, endPoint, lineColor);
        }

        /// <summary>
        /// 绘制线段
        /// </summary>
        /// <param name="AttachLine"></param>
        /// <param name="paras"></param>
        /// <param name="renderData"></param>
        public static void _DrawLine(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            // Computing the data is kept apart from drawing, so the line receives end points
            // already adjusted by its caps.
            LineDrawData drawData = _DrawLineData(AttachLine, paras, renderData);
            AttachLine.Draw(paras, drawData, renderData);
        }

        #endregion
        #region 其他

        /// <summary>
        /// Gives Left or Right only when every child lies on that side of its parent, with an equal
        /// X counted as right; mixed sides give None, and so does a null or empty list.
        /// </summary>
        public override Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            Direction result = Direction.None;
            if (childs != null && childs.Count > 0)
            {
                for (int i = 0; i < childs.Count; i++)
                {
                    MindBaseNode child = childs[i];
                    // A child without a parent or layout state stops the check and returns the
                    // side found so far, which is None if it is the first child.
                    if (child.ParentNode == null || child.LayoutPosiUtil == null)
                    {
                        return result;
                    }
                    // The side is decided from the layout positions in LayoutPosiUtil, which the
                    // compact pass has just written, and not from the visual location.
                    if (child.LayoutPosiUtil.DefaultPosition.X < child.ParentNode.LayoutPosiUtil.DefaultPosition.X)
                    {
                        if (i == 0)
                        {
                            result = Direction.Left;
                        }
                        if (result != Direction.Left)
                        {
                            return Direction.None;
                        }
                    }
                    else if (i == 0)
                    {
                        result = Direction.Right;
                    }
                    else if (result != Direction.Right)
                    {
                        return Direction.None;
                    }
                }
            }
            // Reached only when every child agreed with the first child's side.
            return result;
        }
        #endregion

    }
}
