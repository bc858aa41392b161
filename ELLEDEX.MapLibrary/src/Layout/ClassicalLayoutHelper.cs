using ELLEDEX.Business.Model.Basic;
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

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// classical layout helper for map node and position
    /// </summary>
    public class ClassicalLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Horizontal gap of 50, set in the constructor, used instead of the node's own X gap
        /// between the root and its direct children, both when measuring in the loose path and when
        /// packing in the compact path.
        /// </summary>
        private int NodeBigGap { set; get; }

        /// <summary>
        /// Sets the classical style's label and image insets, border and button sizes, font sizes
        /// and node spacing on the inherited properties. BracketXGap (30) is used below as the
        /// distance between a bracket's enclosed nodes and its bracket node.
        /// </summary>
        public ClassicalLayoutHelper()
        {
            RootLabelTopGap = 8;
            RootLabelLeftGap = 5;
            MainLabelTopGap = 7;
            MainLabelLeftGap = 4;
            NormalLabelTopGap = 6;
            NormalLabelLeftGap = 4;

            NormalImageTopGap = 4;
            NormalImageLeftGap = 4;

            OutBorderWidth = 4;
            AddBtnSize = 15;
            BackBtnSize = 13;

            RootFontSize = 30;
            MainFontSize = 18;
            NormalFontSize = 14;

            NodeBigGap = 50;
            NodeXGap = 10;
            NodeYGap = 10;
            MainNodeXGap = 40;
            MainNodeYGap = 10;
            MainNodeMinYGap = 20;
            RootNodeXGap = 50;
            RootNodeYGap = 50;
            BracketXGap = 30;
        }

        /// <summary>
        /// Recursion calculation, calculate the relative position of the entire mind map node 
        /// </summary>
        /// <param name="node"></param>
        private void CalculateRelativePosition(MindBaseNode node)
        {
            // Resets the extent trackers and lays out the whole subtree from the given node in
            // coordinates relative to that node; any exception is rethrown unchanged.
            try
            {
                //init node parameters
                InitData(node);

                // The extents start at opposite infinities, so any real coordinate compared
                // against them replaces them; LayoutNodes later subtracts minPosition when
                // centring the tree in the map.
                minPosition = new Point(double.PositiveInfinity, double.PositiveInfinity);
                maxPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);

                //position the node 
                PositionNode(node, new Point(), false, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// position node with origin point and node children nodes
        /// </summary>
        /// <param name="node">map node</param>
        /// <param name="origin">start position</param>
        /// <param name="isLeft">position left</param>
        private void PositionNode(MindBaseNode node, Point origin = new Point(), bool isLeft = false, bool forceInit = false)
        {
            // Builds the node's subtree in coordinates relative to itself. Children are packed
            // first, the node is then placed beside them, its top and bottom edges are added to
            // its outlines, and brackets are placed last because they need the children's final
            // rectangle. A null node, or one without LayoutPosiUtil, is skipped.
            if (node == null || node.LayoutPosiUtil == null)
            {
                return;
            }

            try
            {
                //Default X, Y
                Point defaultPosition = new Point();

                //Position child node
                if (BaseLayoutHelper.ShouldConsiderChild(node))
                {
                    // Only a non-bracket root splits its children into a left and a right column;
                    // every other node, bracket nodes included, packs ChildNodes on the side given
                    // by isLeft.
                    if (node.ParentNode == null && !node.NodeModel.isBracketNode)
                    {
                        //The root node layout left and right child nodes
                        Point leftDefaultPosition = new Point();
                        bool isDouble = false;
                        // The left column goes first, with isLeft true, so its children are
                        // right-aligned and the root ends up to their right.
                        if (node.LeftChildren.Count > 0)
                        {
                            PositionSubNodes(node, node.LeftChildren, ref leftDefaultPosition, true);
                            isDouble = true;
                        }

                        Point rightDefaultPosition = new Point();
                        if (node.RightChildren.Count > 0)
                        {
                            // Before the right column is packed, the root's outlines are replaced
                            // with new ones, so right-hand children are spaced against each other
                            // only and not against outlines collected from the left column.
                            node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
                            node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
                            // A root with right children gets its fold button at the bottom.
                            node.FoldBtnPosition = FoldBtnPosition.Bottom;
                            node.LayoutPosiUtil.DefaultPosition = new Point(0, 0);
                            PositionSubNodes(node, node.RightChildren, ref rightDefaultPosition, false);

                            // With both columns present, each column yields its own candidate root
                            // position. Each right child is shifted by the difference so both
                            // agree on the left column's position. Example: left gives (300, 40)
                            // and right gives (-60, 10), so every right child moves by (360, 30).
                            if (isDouble)
                            {
                                Vector vector = leftDefaultPosition - rightDefaultPosition;
                                foreach (var rightChild in node.RightChildren)
                                {
                                    moveOffset(rightChild, vector);
                                }
                            }
                            else
                            {
                                // With only right children, the right column's result becomes the
                                // root's position.
                                leftDefaultPosition = rightDefaultPosition;
                                moveOffset(node, new Vector(0, 0));
                            }
                        }

                        defaultPosition = leftDefaultPosition;
                    }
                    else
                    {
                        //Process child nodes
                        if (node.NodeModel.isBracketNode)
                        {
                            // A bracket node puts its fold button on the side it extends toward.
                            if (isLeft)
                                node.FoldBtnPosition = FoldBtnPosition.Left;
                            else
                                node.FoldBtnPosition = FoldBtnPosition.Right;
                        }
                        // defaultPosition receives the node's position relative to its packed
                        // children; it stays (0, 0) when there are none or when
                        // ShouldConsiderChild is false.
                        PositionSubNodes(node, node.ChildNodes, ref defaultPosition, isLeft);
                    }
                }

                //Set
                node.LayoutPosiUtil.DefaultPosition = defaultPosition;

                //Calculate the left and right boundaries
                node.LayoutPosiUtil.LeftBorder.AddBorderLine(
                    LayoutLine.NewLine(
                        new Point(
                            node.LayoutPosiUtil.DefaultPosition.Y,
                            node.LayoutPosiUtil.DefaultPosition.X - 2
                        ),
                        new Point(
                            node.LayoutPosiUtil.DefaultPosition.Y,
                            node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2
                        ))
                    );
                // Outlines are stored transposed, vertical coordinate first. LeftBorder has just
                // received the node's top edge and RightBorder now gets its bottom edge, each
                // widened by 2 on both ends. PositionSubNodes compares a new sibling's LeftBorder
                // with the parent's accumulated RightBorder to keep vertical spacing.
                node.LayoutPosiUtil.RightBorder.AddBorderLine(
                    LayoutLine.NewLine(
                        new Point(
                            node.LayoutPosiUtil.DefaultPosition.Y + node.Height,
                            node.LayoutPosiUtil.DefaultPosition.X - 2
                        ),
                        new Point(
                            node.LayoutPosiUtil.DefaultPosition.Y + node.Height,
                            node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2
                        ))
                    );

                //Draw
                if (BaseLayoutHelper.ShouldConsiderChild(node))
                {
                    // Brackets come after the node's own position and outlines are set, because
                    // their rectangles are read from the already placed children.
                    PositionBrackets(node);
                }

                // Non-root and bracket nodes get a zero-vector moveOffset here; the root gets one
                // above only when it has right children and no left ones.
                if (node.ParentNode != null || node.NodeModel.isBracketNode)
                {
                    moveOffset(node, new Vector(0, 0));
                }

                // forceInit is true only for the top-level call from CalculateRelativePosition;
                // recursive calls pass the default false.
                InitBracketsParentOffset(node, forceInit);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// For each bracket, finds the enclosed children, records their bounding rectangle and
        /// side, lays out the bracket node's subtree, moves it beside the rectangle, and merges its
        /// outlines into this node's so later siblings keep clear of it.
        /// </summary>
        protected override void PositionBrackets(MindBaseNode node)
        {
            if (node.Brackets == null)
            {
                return;
            }

            foreach (var bracket in node.Brackets)
            {
                bool isLeft = false;
                List<MindBaseNode> nodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                // The side is set only when every enclosed node lies on the same side of its
                // parent. A mixed or unusable range leaves bracket.Direction as it was, and isLeft
                // stays false, so the bracket is placed on the right.
                Direction direction = GetRelativeDirection(nodes);
                if (direction != Direction.Null)
                {
                    bracket.Direction = direction;
                    if (bracket.Direction == Direction.Left)
                        isLeft = true;
                }

                //child nodes
                Rect rect = GetRectForNodes(nodes);
                bracket.BasicRect = rect;

                if (bracket.BracketNode != null && bracket.BracketNode.LayoutPosiUtil != null)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    // The bracket node's own subtree is first built around its own origin, with
                    // children on the bracket's side.
                    PositionNode(bracketNode, new Point(), isLeft);
                    Point nodeDefaultPosition = bracketNode.LayoutPosiUtil.DefaultPosition;
                    Point origin = new Point();

                    if (isLeft)
                    {
                        // Left-hand: the bracket node's right edge stops BracketXGap before the
                        // rectangle's left edge, and it is centred vertically on the rectangle.
                        // The casts truncate both coordinates to whole numbers.
                        origin = new Point((int)(rect.Left - BracketXGap - bracketNode.Width), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                    }
                    else
                    {
                        // Right-hand example: rectangle Right 200, Top 100, Height 60 and bracket
                        // height 20 give origin (230, 100 + 30 - 10 = 120).
                        origin = new Point((int)(rect.Right + BracketXGap), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                    }

                    // Moves the bracket subtree from where PositionNode left it to the target
                    // origin.
                    Vector vector = origin - nodeDefaultPosition;
                    moveOffset(bracketNode, vector);


                    // This node's outlines take in the bracket's, so any sibling packed after this
                    // node also clears the bracket.
                    node.LayoutPosiUtil.LeftBorder.AddBorder(bracketNode.LayoutPosiUtil.LeftBorder);
                    node.LayoutPosiUtil.RightBorder.AddBorder(bracketNode.LayoutPosiUtil.RightBorder);
                }
            }
        }

        /// <summary>
        /// recursion the sub nodes
        /// </summary>
        /// <param name="subNodes">sub nodes</param>
        /// <param name="point">position point</param>
        /// <param name="isLeft">is the left or right children</param>
        private void PositionSubNodes(MindBaseNode node, List<MindBaseNode> subNodes, ref Point point, bool isLeft)
        {
            // Stacks subNodes in a column, each first laid out by PositionNode in its own frame,
            // then works out where node sits beside them. On return, point and node's
            // DefaultPosition both hold node's position in the column's frame, and each child's
            // offsetWithParent is relative to it. An empty list leaves point and the position
            // unchanged.
            double subX = point.X;
            double subY = point.Y;
            Point parentOffset = new Point(0, 0);

            for (int i = 0; i < subNodes.Count; i++)
            {
                MindBaseNode sn = subNodes[i];
                // The child's fold button faces away from the parent, on the column's side.
                if (isLeft)
                {
                    sn.FoldBtnPosition = FoldBtnPosition.Left;
                }
                else
                {
                    sn.FoldBtnPosition = FoldBtnPosition.Right;
                }

                // Each child is laid out at its own origin first; the steps below move it into
                // place under the previous sibling.
                PositionNode(sn, new Point(), isLeft);

                if (i > 0)
                {
                    MindBaseNode preNode = subNodes[i - 1];
                    double gap = GetNodeYGap(preNode);
                    // Moves the child so its top sits gap below the previous sibling's bottom.
                    // Example: previous at Y 0 with height 30, child at Y 5, gap 10: verticalGap =
                    // 0 + 30 - 5 + 10 = 35, so the child's top lands at 40.
                    double verticalGap = preNode.LayoutPosiUtil.DefaultPosition.Y + preNode.Height - sn.LayoutPosiUtil.DefaultPosition.Y + gap;

                    double horizontalGap = 0;
                    // Left-hand children share a right edge with the previous sibling; right-hand
                    // children share a left edge.
                    if (isLeft)
                        horizontalGap = preNode.LayoutPosiUtil.DefaultPosition.X + preNode.Width - sn.LayoutPosiUtil.DefaultPosition.X - sn.Width;
                    else
                        horizontalGap = preNode.LayoutPosiUtil.DefaultPosition.X - sn.LayoutPosiUtil.DefaultPosition.X;

                    Point vector = new Point(horizontalGap, verticalGap);
                    translation(sn, vector);

                    // The move above only clears the previous sibling's box. This compares the
                    // child's top outline with the bottom outline gathered from all earlier
                    // siblings and their subtrees, and pushes the child down by any shortfall.
                    // Example: gap 10 and distance 4 move it down a further 6.
                    double distance = LayoutBorder.GetMinDistance(sn.LayoutPosiUtil.LeftBorder, node.LayoutPosiUtil.RightBorder, gap);
                    if (distance < gap)
                    {
                        Point translationPoint = new Point(0, gap - distance);
                        translation(sn, translationPoint);
                    }
                }
                else
                {
                    // The first child's top becomes the column's top, and the parent's X is taken
                    // from it. On the left, the parent starts xgap right of the child's right
                    // edge; on the right, the parent's right edge ends xgap before the child's
                    // left edge.
                    subY = sn.LayoutPosiUtil.DefaultPosition.Y;
                    double xgap = GetNodeXGap(sn);
                    if (node.ParentNode == null)
                    {
                        // Children of the root use the wider NodeBigGap.
                        xgap = NodeBigGap;
                    }
                    if (isLeft)
                        subX = sn.LayoutPosiUtil.DefaultPosition.X + sn.Width + xgap;
                    else
                        subX = sn.LayoutPosiUtil.DefaultPosition.X - node.Width - xgap;
                }

                if (i == subNodes.Count - 1)
                {
                    // After the last child, the parent is centred vertically on the span from the
                    // first child's top to the last child's bottom. Example: top 0, bottom 100,
                    // parent height 20 give 50 + 0 - 10 = 40. With a single child, the first-child
                    // and last-child steps both run on it.
                    subY = (sn.LayoutPosiUtil.DefaultPosition.Y + sn.Height - subY) / 2 + subY - node.Height / 2;
                }

                // The parent's outlines collect every child's outlines; the distance check for the
                // next child depends on this.
                node.LayoutPosiUtil.LeftBorder.AddBorder(sn.LayoutPosiUtil.LeftBorder);
                node.LayoutPosiUtil.RightBorder.AddBorder(sn.LayoutPosiUtil.RightBorder);
            }

            node.LayoutPosiUtil.DefaultPosition = new Point(subX, subY);

            foreach (var sn in subNodes)
            {
                // Each child stores its position minus the parent's final relative position;
                // LayoutNodes later adds this offset to the parent's map origin.
                parentOffset = new Point(sn.LayoutPosiUtil.DefaultPosition.X - node.LayoutPosiUtil.DefaultPosition.X, sn.LayoutPosiUtil.DefaultPosition.Y - node.LayoutPosiUtil.DefaultPosition.Y);
                sn.LayoutPosiUtil.offsetWithParent = parentOffset;
            }

            point = new Point(subX, subY);
        }

        private void translation(MindBaseNode targetNode, Point offset)
        {
            // Moves a laid-out child by offset and shifts its outlines by the same amount. X and Y
            // are swapped for the outlines because they are stored vertical coordinate first.
            Vector vector = new Vector(offset.X, offset.Y);
            moveOffset(targetNode, vector);
            targetNode.LayoutPosiUtil.LeftBorder.translationByOffset(new Point(offset.Y, offset.X));
            targetNode.LayoutPosiUtil.RightBorder.translationByOffset(new Point(offset.Y, offset.X));
        }

        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            // Measures in the loose model only. A map in another style is switched to LOOSE and
            // the call repeats, so the size comes from GetTotalSizeForNodeInLooseLayout once the
            // map model reports LOOSE.
            if (node.Map.MapModel.type == Constant.Enums.StyleType.LOOSE)
            {
                return GetTotalSizeForNodeInLooseLayout(node);
            }
            else
            {
                node.Map.SetCurrentStyle(Constant.Enums.StyleType.LOOSE);
                return GetTotalNeedsSizeForNode(node);
            }
        }

        private Size GetTotalSizeForNodeInCompactLayout(MindBaseNode node)
        {
            // Measures by running the compact relative placement on the subtree and then asking
            // the base class for the total; a null node gives Size.Empty.
            if (node == null)
            {
                return Size.Empty;
            }

            //Relative position
            CalculateRelativePosition(node);

            return base.GetTotalNeedsSizeForNode(node);
        }

        /// <summary>
        /// Calculate the size of the current node and in mindMap.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Size GetTotalSizeForNodeInLooseLayout(MindBaseNode node)
        {
            // Recursively works out the block each node reserves in the loose layout and stores it
            // for LayoutNodeAndSubnodesInLooseLayout: TotalNeedsSize for the whole subtree,
            // needHeight for the node alone with its gaps, SubNeedsSize for a child column, and
            // LeftNeedsSize and RightNeedsSize for a root's two columns. A null node gives
            // Size.Empty.
            if (node == null)
            {
                return Size.Empty;
            }

            double nodeWidth = node.Size.Width;
            double nodeHeight = node.Size.Height;

            InitData(node);

            List<MindBaseNode> children = node.ChildNodes;

            //The width of the current node together with its child nodes
            double subWidth = 0;
            //The height of the current node together with its child nodes
            double subHeight = 0;

            double needsWidth = 0;
            double needsHeight = 0;

            double rightWidth = 0;
            double rightHeight = 0;
            double leftWidth = 0;
            double leftHeight = 0;

            double gapWidth = 0;
            // A non-root node reserves one Y gap above and one below itself; the root reserves
            // only its own size and no gaps.
            double gapHeight = GetNodeYGap(node) * 2;
            if (node.ParentNode == null)
            {
                needsHeight = nodeHeight;
                needsWidth = nodeWidth;
            }
            else
            {
                // Children of the root are spaced NodeBigGap from it; deeper nodes use their own X
                // gap.
                if (node.ParentNode.ParentNode == null)
                {
                    gapWidth = NodeBigGap;
                }
                else
                {
                    gapWidth = GetNodeXGap(node);
                }

                needsWidth = nodeWidth + gapWidth;
                needsHeight = nodeHeight + gapHeight;
            }

            double totalGapWidth = gapWidth;

            bool nodeFolded = false;
            // While this node is the first one being dragged, the model's fold flag is read
            // instead of the node's current Folded state.
            if (node.Map.DraggingNodes != null && node.Map.DraggingNodes.Any() && node.Map.DraggingNodes[0] == node)
            {
                nodeFolded = node.NodeModel.IsFolded;
            }
            else
            {
                nodeFolded = node.Folded;
            }

            //Whether there are child nodes that need to be layouted
            bool haveChildNeedLayout = false;
            if (node.ChildNodes.Count > 0)
            {
                // Because && binds tighter than ||, the root always measures its children, and
                // other nodes only when neither folded nor cut.
                if (!nodeFolded
                    && !node.NeedCut
                    || node.ParentNode == null)
                {
                    double hightSubW = 0;
                    haveChildNeedLayout = true;
                    // A non-bracket root measures each column on its own: the column height is the
                    // sum of the children's heights and the column width is the widest child.
                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        foreach (var sn in node.RightChildren)
                        {
                            if (sn != null)
                            {
                                Size subSize = GetTotalNeedsSizeForNode(sn);
                                // Floating themes and labels are measured, which fills their own
                                // data, but add no height because they are not stacked in the
                                // column.
                                if (!sn.NodeModel.IsFloatingTheme && sn.NodeModel != null && sn.NodeModel.NodeType != MMNodeType.Label)
                                {
                                    rightHeight += subSize.Height;
                                }
                                rightWidth = Math.Max(rightWidth, subSize.Width);
                            }
                        }
                        foreach (var sn in node.LeftChildren)
                        {
                            if (sn != null)
                            {
                                Size subSize = GetTotalNeedsSizeForNode(sn);
                                if (!sn.NodeModel.IsFloatingTheme && sn.NodeModel != null && sn.NodeModel.NodeType != MMNodeType.Label)
                                {
                                    leftHeight += subSize.Height;
                                }
                                leftWidth = Math.Max(leftWidth, subSize.Width);
                            }
                        }

                        node.LayoutPosiUtil.RightNeedsSize = new Size(rightWidth, rightHeight);
                        node.LayoutPosiUtil.LeftNeedsSize = new Size(leftWidth, leftHeight);
                    }
                    else
                    {
                        foreach (var sn in children)
                        {
                            if (sn != null)
                            {
                                Size subSize = GetTotalNeedsSizeForNode(sn);
                                if (sn.NodeModel != null && sn.NodeModel.NodeType != MMNodeType.Label && !sn.NodeModel.IsFloatingTheme)
                                {
                                    subHeight += subSize.Height;
                                }
                                hightSubW = Math.Max(hightSubW, subSize.Width);
                            }
                        }

                        node.LayoutPosiUtil.SubNeedsSize = new Size(hightSubW, subHeight);
                    }

                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        // For the root totalGapWidth is 0, so each side is the root's width plus
                        // its column's width. The width is then made symmetric around the root by
                        // doubling the wider side. Example: root 100, left column 150, right
                        // column 300: sides 250 and 400, so the total is 400 * 2 - 100 = 700.
                        rightWidth = children.Count > 0 ? node.Width + totalGapWidth * 2 + rightWidth : node.Width + rightWidth;
                        leftWidth = children.Count > 0 ? node.Width + totalGapWidth * 2 + leftWidth : node.Width + leftWidth;
                        // Each side is at least as tall as the root itself.
                        leftHeight = Math.Max(leftHeight, needsHeight);
                        rightHeight = Math.Max(rightHeight, needsHeight);

                        subWidth = Math.Max(leftWidth, rightWidth) * 2 - node.Width;
                        subHeight = Math.Max(rightHeight, leftHeight);
                    }
                    else
                    {
                        // Non-root width is the node's width, its gap and the widest child.
                        // Example: width 80, gap 10, widest child 120 give 210. Height is the
                        // child column or the node's own padded height, whichever is larger.
                        subWidth = children.Count > 0 ? node.Width + totalGapWidth + hightSubW : node.Width + hightSubW;
                        subHeight = Math.Max(needsHeight, subHeight);
                    }
                }
            }

            #region Calculate the size of the brackets

            // Each bracket node is measured, which fills its own layout data, and the result is
            // stored as its SubNeedsSize. This node's totals do not grow because of brackets, but
            // having any counts as having content to lay out.
            if (node.Brackets != null && node.Brackets.Any() && !node.Folded)
            {
                haveChildNeedLayout = true;
                double maxRange = 0;
                foreach (var bracket in node.Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    if (bracketNode != null)
                    {
                        Size bracketNeedSize = GetTotalNeedsSizeForNode(bracketNode);
                        Range range = bracket.Range;
                        List<MindBaseNode> nodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                        Rect rc = GetRectForNodes(nodes);

                        if (subWidth > maxRange)
                        {
                            maxRange = subWidth;
                        }

                        bracketNode.LayoutPosiUtil.SubNeedsSize = bracketNeedSize;
                    }
                }
            }

            #endregion

            // Leaf, folded or cut nodes reserve only their own padded size and reset the column
            // sizes to zero, so later placement reads zeros.
            if (!haveChildNeedLayout)
            {
                subWidth = needsWidth;
                subHeight = needsHeight;
                node.LayoutPosiUtil.SubNeedsSize = new Size(0, 0);
                node.LayoutPosiUtil.LeftNeedsSize = new Size(0, 0);
                node.LayoutPosiUtil.RightNeedsSize = new Size(0, 0);
            }

            // needHeight keeps the node's own padded height apart from the subtree total; the
            // loose placement uses it to turn a block origin into the node's top.
            node.LayoutPosiUtil.TotalNeedsSize = new Size(subWidth, subHeight);
            node.LayoutPosiUtil.needHeight = needsHeight;

            return new Size(subWidth, subHeight);
        }

        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
            // Places a node and its descendants in map coordinates by the method that matches the
            // map's current style.
            if (node.Map.MapModel.type == Constant.Enums.StyleType.LOOSE)
            {
                LayoutNodeAndSubnodesInLooseLayout(node, origin, animated);
                return;
            }

            LayoutNodeAndSubnodesInCompactLayout(node, origin, animated);
        }

        private void LayoutNodeAndSubnodesInCompactLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
            {
                return;
            }

            // Depends on offsetWithParent already filled by the compact relative pass. The
            // starting node's own offset is cleared so its position comes from origin alone, or
            // from centring when it is a root with a zero origin.
            node.LayoutPosiUtil.offsetWithParent = new Point();
            LayoutNodes(node, origin);
        }

        private void LayoutNodeAndSubnodesInLooseLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
            {
                return;
            }

            // Sets the node's map position from origin or from stored offsets, lays its children
            // into the blocks reserved by GetTotalSizeForNodeInLooseLayout, then places bracket
            // nodes beside the ranges they enclose. The sizes must be measured before this runs.
            MindMap map = node.Map;
            Point defaultPosition = new Point(0, 0);

            if (node.ParentNode == null)
            {
                // A root with a zero origin is centred in the map; the bracket-node branch works
                // out the same centred position.
                if (origin.X == 0 && origin.Y == 0)
                {
                    if (node is MindBracketNode)
                    {
                        Size mapSize = new Size(map.Width, map.Height);
                        defaultPosition = new Point((mapSize.Width - node.Width) / 2, (mapSize.Height - node.Height) / 2);
                    }
                    else
                    {
                        defaultPosition = new Point((map.Width - node.Width) / 2, (map.Height - node.Height) / 2);
                    }
                }
                else
                {
                    defaultPosition = origin;
                }
            }
            else if (node.NodeModel.NodeType == MMNodeType.Label && !string.IsNullOrWhiteSpace(node.NodeModel.LabelNodePosition))
            {
                // A label with a stored "x,y" position sits at those offsets from its parent's
                // Location. int.Parse throws a FormatException when either part is not an integer.
                var labeloffsets = node.NodeModel.LabelNodePosition.Split(',');
                defaultPosition = new Point(node.ParentNode.Location.X + int.Parse(labeloffsets[0]), node.ParentNode.Location.Y + int.Parse(labeloffsets[1]));
            }
            else if (node.NodeModel.IsFloatingTheme && !string.IsNullOrWhiteSpace(node.NodeModel.FloatingThemePosition))
            {
                // A floating theme with a stored "x,y" position sits at those offsets, parsed as
                // doubles, from the root's DefaultPosition.
                var labeloffsets = node.NodeModel.FloatingThemePosition.Split(',');
                defaultPosition = new Point(map.RootNode.DefaultPosition.X + double.Parse(labeloffsets[0]), map.RootNode.DefaultPosition.Y + double.Parse(labeloffsets[1]));
            }
            else
            {
                // In other cases origin marks where the caller centred this node in its block. The
                // node's top is moved by half of height minus needHeight, and then by one Y gap. A
                // non-root needHeight is its measured height plus two Y gaps, so when node.Height
                // equals that measured height the terms cancel and the top lands on origin.Y.
                defaultPosition = new Point(origin.X, origin.Y - ((node.Height - node.LayoutPosiUtil.needHeight) / 2) - GetNodeYGap(node));
            }

            node.DefaultPosition = defaultPosition;
            node.LayoutPosiUtil.DefaultPosition = defaultPosition;

            if (node.ParentNode != null && node.ChildNodes.Count > 0)
            {
                // Only non-root nodes with children get a side here; in print mode the button
                // always goes right.
                if (node.Location.X > node.ParentNode.Location.X || this.IsPrintMode)
                {
                    node.FoldBtnPosition = FoldBtnPosition.Right;
                }
                else
                {
                    node.FoldBtnPosition = FoldBtnPosition.Left;
                }
            }


            #region layout child node

            //set the child node position
            if (node.ChildNodes.Count > 0)
            {
                if (!node.Folded
                    && !node.NeedCut
                    || node.ParentNode == null)
                {
                    // Child columns are centred on the vertical centre of the node's content
                    // rectangle, using the heights stored by the measuring pass.
                    Point origin2 = centerOfRect(node.ContentRect);
                    double subX = 0;
                    double subY = 0;

                    if (node.ParentNode == null && !(node is MindBracketNode))
                    {
                        // The root lays out both columns: the right one starts a gap right of its
                        // right edge, and the left one ends a gap before its left edge.
                        double gapWidth = GetNodeXGap(node);
                        subX = node.Location.X + node.Width + gapWidth;
                        subY = origin2.Y - node.LayoutPosiUtil.RightNeedsSize.Height / 2;
                        LayoutRightSubnodes(node, node.RightChildren, new Point(subX, subY), animated);

                        subX = node.Location.X - gapWidth;
                        subY = origin2.Y - node.LayoutPosiUtil.LeftNeedsSize.Height / 2;
                        LayoutLeftSubnodes(node, node.LeftChildren, new Point(subX, subY), animated);
                    }
                    else
                    {
                        double gapWidth = GetNodeXGap(node);
                        // A non-root node sends its children away from the root: rightward if it
                        // lies right of the root's Location, leftward otherwise.
                        if (node.Location.X > map.RootNode.Location.X)
                        {
                            subX = node.Location.X + node.Width + gapWidth;
                            subY = origin2.Y - node.LayoutPosiUtil.SubNeedsSize.Height / 2;
                            LayoutRightSubnodes(node, node.ChildNodes, new Point(subX, subY), animated);
                        }
                        else
                        {
                            subX = node.Location.X - gapWidth;
                            subY = origin2.Y - node.LayoutPosiUtil.SubNeedsSize.Height / 2;
                            LayoutLeftSubnodes(node, node.ChildNodes, new Point(subX, subY), animated);
                        }
                    }
                }
            }

            #endregion

            #region layout brackets

            List<MindBracket> brackets = node.Brackets;
            if (brackets != null && brackets.Any() && !node.Folded)
            {
                // Unlike PositionBrackets, the side comes from comparing the first enclosed node
                // with the root. The bracket node is then laid out through LayoutNodeAndSubnodes
                // at the computed origin, with the same BracketXGap spacing and vertical centring.
                foreach (var bracket in brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;

                    List<MindBaseNode> nodes = node.GetChildNodeByRange(bracket.Range, BaseLayoutHelper.RangeBracketNode);
                    if (nodes.Count > 0)
                    {
                        Rect rect = GetRectForNodes(nodes);
                        bracket.BasicRect = rect;
                        if (bracketNode != null)
                        {
                            if (nodes[0].Location.X > map.RootNode.Location.X)
                            {
                                bracket.Direction = Direction.Right;
                                bracketNode.FoldBtnPosition = FoldBtnPosition.Right;
                                Point bracketOrigin = new Point((int)(rect.Right + BracketXGap), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                                LayoutNodeAndSubnodes(bracketNode, bracketOrigin, animated);
                            }
                            else
                            {
                                bracket.Direction = Direction.Left;
                                bracketNode.FoldBtnPosition = FoldBtnPosition.Left;
                                Point bracketOrigin = new Point((int)(rect.Left - BracketXGap - bracketNode.Width), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2));
                                LayoutNodeAndSubnodes(bracketNode, bracketOrigin, animated);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Set child node Right.
        /// </summary>
        /// <param name="mapNode"></param>
        /// <param name="nodes"></param>
        /// <param name="origin"></param>
        public void LayoutRightSubnodes(MindBaseNode mapNode, List<MindBaseNode> nodes, Point origin, bool animate)
        {
            // Places a right-hand column starting at origin, with each child's left edge at
            // origin.X. A folded non-root parent places nothing.
            if (mapNode.Folded && mapNode.ParentNode != null)
            {
                return;
            }

            double subX = origin.X;
            double subY = origin.Y;

            //If the subnode is not set LeftChildren and RightChildren, 
            //then determine whether to align the root node: if there is only one child, align the eldest generation node or current node.
            if (nodes.Count == 1)
            {
                // A single child is centred on the parent's content centre rather than on the
                // reserved block.
                Point mapNodeOrigin = BaseLayoutHelper.centerOfRect(mapNode.ContentRect);
                MindBaseNode sn = nodes[0];
                if (sn != null)
                {
                    subY = mapNodeOrigin.Y - sn.Height / 2;
                    LayoutNodeAndSubnodes(sn, new Point(subX, subY), animate);
                }
            }
            else
            {
                foreach (var sn in nodes)
                {
                    if (sn != null)
                    {
                        // Each child is centred vertically in its TotalNeedsSize block, then subY
                        // moves down by the block's height. Example: subY 100, block 80, child
                        // height 20: the child's origin Y is 130 and the next block starts at 180.
                        // Floating themes and labels are placed but take no block.
                        LayoutNodeAndSubnodes(sn, new Point(subX, subY + (sn.LayoutPosiUtil.TotalNeedsSize.Height - sn.Height) / 2), animate);

                        if (!sn.NodeModel.IsFloatingTheme && sn.NodeModel != null && sn.NodeModel.NodeType != MMNodeType.Label)
                        {
                            subY = subY + sn.LayoutPosiUtil.TotalNeedsSize.Height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set child node Left.
        /// </summary>
        /// <param name="mapNode"></param>
        /// <param name="nodes"></param>
        /// <param name="origin"></param>
        public void LayoutLeftSubnodes(MindBaseNode mapNode, List<MindBaseNode> nodes, Point origin, bool animate)
        {
            // Mirror of LayoutRightSubnodes: origin.X is the column's right edge, so each child's
            // origin is moved left by the child's own width.
            if (mapNode.Folded && mapNode.ParentNode != null)
            {
                return;
            }

            double subX = origin.X;
            double subY = origin.Y;

            //If the subnode is not set LeftChildren and RightChildren, 
            //then determine whether to align the root node: if there is only one child, align the eldest generation node.
            if (nodes.Count == 1)
            {
                Point mapNodeOrigin = BaseLayoutHelper.centerOfRect(mapNode.ContentRect);
                MindBaseNode sn = nodes[0];
                if (sn != null)
                {
                    subY = mapNodeOrigin.Y - sn.Height / 2;
                    LayoutNodeAndSubnodes(sn, new Point(subX - sn.Width, subY), animate);
                }
            }
            else
            {
                foreach (var sn in nodes)
                {
                    // Same block stacking as the right column: each child is centred in its
                    // TotalNeedsSize block, and only stacked children move subY down.
                    LayoutNodeAndSubnodes(sn, new Point(subX - sn.Width, subY + (sn.LayoutPosiUtil.TotalNeedsSize.Height - sn.Height) / 2), animate);
                    if (!sn.NodeModel.IsFloatingTheme && sn.NodeModel != null && sn.NodeModel.NodeType != MMNodeType.Label)
                    {
                        subY = subY + sn.LayoutPosiUtil.TotalNeedsSize.Height;
                    }
                }
            }
        }

        protected override void LayoutNodes(MindBaseNode node, Point origin)
        {
            // Turns offsetWithParent from the compact relative pass into a map position: origin
            // plus offset, except that a root with a zero origin is centred in the map. The base
            // class then goes on with the rest of the layout.
            MindMap map = node.Map;

            if (map == null)
            {
                return;
            }

            if (node.LayoutPosiUtil == null)
            {
                // A node without layout data gets a fresh LayoutPostionUtil, so its offsets start
                // at zero.
                node.LayoutPosiUtil = new LayoutPostionUtil();
            }

            Point nodeOffset = new Point(node.LayoutPosiUtil.offsetWithParent.X + origin.X, node.LayoutPosiUtil.offsetWithParent.Y + origin.Y);

            //calculate the root node
            if (node.ParentNode == null)
            {
                if (origin.X == 0 && origin.Y == 0)
                {
                    double rootY = 0;
                    double rootX = 0;

                    double mapHeight = map.Height;
                    double mapWidth = map.Width;

                    // Centres the total size in the map and subtracts minPosition, the smallest
                    // relative coordinate, so the tree's extent rather than the root lands at the
                    // centred corner. Example: map width 1000, total width 600, minPosition.X -250
                    // give rootX 200 + 250 = 450, and the root's relative X is then added.
                    rootY = (mapHeight - totalSize.Height) / 2 - minPosition.Y;
                    rootX = (mapWidth - totalSize.Width) / 2 - minPosition.X;

                    nodeOffset = new Point(rootX + node.LayoutPosiUtil.DefaultPosition.X, rootY + node.LayoutPosiUtil.DefaultPosition.Y);
                }
            }

            node.DefaultPosition = nodeOffset;

            base.LayoutNodes(node, origin);
        }

        private void setOffsetDefaultPosition(MindBaseNode targetNode, Point offsetOrigin)
        {
            // Uses the same vertical adjustment as the loose fallback placement, stores the result
            // on LayoutPosiUtil, and recomputes offsetWithParent against the parent's layout
            // position.
            Point offsetDefaultPosition = new Point(offsetOrigin.X, (offsetOrigin.Y - ((targetNode.Height - targetNode.LayoutPosiUtil.needHeight) / 2) - GetNodeYGap(targetNode)));
            targetNode.LayoutPosiUtil.DefaultPosition = offsetDefaultPosition;
            if (targetNode.ParentNode != null)
            {
                targetNode.LayoutPosiUtil.offsetWithParent = new Point(offsetDefaultPosition.X - targetNode.ParentNode.LayoutPosiUtil.DefaultPosition.X, offsetDefaultPosition.Y - targetNode.ParentNode.LayoutPosiUtil.DefaultPosition.Y);
            }
        }

        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            // Draws the connecting path using the normal line ID and this helper's layout type,
            // passing the offsets through to _DrawConnetPath.
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, LayType, lineType);
            _DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        /// <summary>
        /// Get the NodesInsertIndex object of the NodeInsert method.
        /// </summary>
        /// <param name="node">the mouse rest node</param>
        /// <param name="currentPosition">the mouse position, relative to map</param>
        /// <param name="sourcePosition">the dragging node's position, relative to map</param>
        /// <returns></returns>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point currentPosition, Point sourcePosition)
        {
            // Starts from the dragged node's current indices in its parent's left, right and full
            // child lists, with -1 where it is absent, and moves the relevant index to where the
            // pointer is. For a root node every index stays -1.
            int leftIndex = -1;
            int totalIndex = -1;
            int rightIndex = -1;

            // The NodeIndex constructor takes the total index, then the right index, then the left
            // index.
            NodeIndex nodesInsertIndex = new NodeIndex(totalIndex, rightIndex, leftIndex);

            if (node.ParentNode != null)
            {
                //child nodes
                MindBaseNode parentNode = node.ParentNode;
                if (parentNode.LeftChildren.Contains(node))
                {
                    nodesInsertIndex.LeftIndex = parentNode.LeftChildren.IndexOf(node);
                }

                if (parentNode.RightChildren.Contains(node))
                {
                    nodesInsertIndex.RightIndex = parentNode.RightChildren.IndexOf(node);
                }

                if (parentNode.ChildNodes.Contains(node))
                {
                    nodesInsertIndex.TotalIndex = parentNode.ChildNodes.IndexOf(node);
                }

                double deltaY = 0;
                bool changed = false;
                bool isRootRight = false;//Whether the current node is the child of the root node and whether it is to the right of the root node

                List<MindBaseNode> siblingNodes = new List<MindBaseNode>();
                int currentNodeIndex = 0;

                #region get index via coordinate

                //Compute horizontal insertion index even if the node's position is same to parent node.
                if (parentNode.ParentNode == null)
                {
                    // Under the root, the source X tells which column the node came from and the
                    // current X tells which column the pointer is over.
                    if (sourcePosition.X > parentNode.Location.X)//Move to the right
                    {
                        currentNodeIndex = parentNode.RightChildren.IndexOf(node);
                        if (currentPosition.X >= parentNode.Location.X)
                        {
                            // Staying in the right column: the up-or-down search below runs over
                            // the right children.
                            siblingNodes.AddRange(parentNode.RightChildren);
                            deltaY = sourcePosition.Y - currentPosition.Y;
                            isRootRight = true;
                        }
                        else //move to left
                        {
                            //Clear the stale insert index.
                            nodesInsertIndex.RightIndex = -1;

                            // compute left index
                            siblingNodes.AddRange(parentNode.LeftChildren);
                            // Crossing to the other column: the insert index is the first sibling
                            // whose top lies below the pointer, or the end of the column if none
                            // does. The method returns at once without running the up-or-down
                            // logic below.
                            for (int i = 0; i < siblingNodes.Count; i++)
                            {
                                MindBaseNode sibling = siblingNodes[i];
                                if ((sibling.Location.Y - currentPosition.Y) > 0)
                                {
                                    changed = true;
                                    nodesInsertIndex.LeftIndex = siblingNodes.IndexOf(sibling);
                                    break;
                                }
                            }

                            if (!changed)
                            {
                                nodesInsertIndex.LeftIndex = siblingNodes.Count;
                            }

                            return nodesInsertIndex;
                        }
                    }
                    else//move to left
                    {
                        currentNodeIndex = parentNode.LeftChildren.IndexOf(node);
                        if (currentPosition.X < parentNode.Location.X)
                        {
                            siblingNodes.AddRange(parentNode.LeftChildren);
                            // Staying in the left column: isRootRight stays false, so the search
                            // below writes LeftIndex.
                            deltaY = sourcePosition.Y - currentPosition.Y;
                        }
                        else //move to right
                        {
                            //Clear the stale insert index.
                            nodesInsertIndex.LeftIndex = -1;

                            // Compute right index.
                            siblingNodes.AddRange(parentNode.RightChildren);
                            // Crossing to the right column: the right index is found the same way,
                            // first sibling below the pointer or the end of the column.
                            isRootRight = true;
                            for (int i = 0; i < siblingNodes.Count; i++)
                            {
                                MindBaseNode sibling = siblingNodes[i];
                                if ((sibling.Location.Y - currentPosition.Y) > 0)
                                {
                                    changed = true;
                                    nodesInsertIndex.RightIndex = siblingNodes.IndexOf(sibling);
                                    break;
                                }
                            }

                            if (!changed)
                            {
                                nodesInsertIndex.RightIndex = siblingNodes.Count;
                            }

                            return nodesInsertIndex;
                        }
                    }
                }
                else
                {
                    // Deeper nodes search the parent's whole ChildNodes list and report
                    // TotalIndex.
                    deltaY = sourcePosition.Y - currentPosition.Y;
                    siblingNodes.AddRange(parentNode.ChildNodes);
                    currentNodeIndex = siblingNodes.IndexOf(node);
                }

                // A node missing from the chosen list is treated as if it were first.
                if (currentNodeIndex < 0)
                {
                    currentNodeIndex = 0;
                }

                // A positive deltaY means the pointer is above where the drag began. Siblings
                // above the node are scanned from the top, and the first whose top is below the
                // pointer gives the new index. Example: siblings at Y 0, 50, 100, 150, node at
                // index 3, pointer at 60: index 2.
                if (deltaY > 0)
                {
                    try
                    {
                        // A node already first in its column cannot move up, so its current
                        // indices are returned.
                        if (currentNodeIndex == 0)
                        {
                            return nodesInsertIndex;
                        }
                        else
                        {
                            for (int i = 0; i < currentNodeIndex; i++)
                            {
                                MindBaseNode sibling = siblingNodes[i];
                                if (-(currentPosition.Y - sibling.Location.Y) > 0)
                                {
                                    changed = true;
                                    if (i == currentNodeIndex)
                                    {
                                        break;
                                    }
                                    // Under the root only the active column's index is set and the
                                    // other is cleared; deeper nodes set TotalIndex.
                                    if (parentNode.ParentNode == null)
                                    {
                                        if (isRootRight)
                                        {
                                            nodesInsertIndex.LeftIndex = -1;
                                            nodesInsertIndex.RightIndex = i;
                                        }
                                        else
                                        {
                                            nodesInsertIndex.RightIndex = -1;
                                            nodesInsertIndex.LeftIndex = i;
                                        }
                                    }
                                    else
                                    {
                                        nodesInsertIndex.TotalIndex = i;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception is logged, and the indices worked out so far are still
                        // returned.
                        Logger.LogException(this.GetType().FullName, ex);
                    }
                }
                else
                {
                    try
                    {
                        // Moving down or staying level: a node already last returns unchanged.
                        // Otherwise siblings are scanned from the bottom up to the node itself;
                        // the first whose bottom is above the pointer gives the index, and
                        // reaching the node ends the scan with no change. Example: height 30 at Y
                        // 0, 50, 100, 150, node 0, pointer 140: sibling 3's bottom 180 is below,
                        // sibling 2's bottom 130 is above, so the index is 2.
                        if (currentNodeIndex == siblingNodes.Count - 1)
                        {
                            return nodesInsertIndex;
                        }
                        else
                        {
                            for (int i = siblingNodes.Count - 1; i >= currentNodeIndex; i--)
                            {
                                MindBaseNode sibling = siblingNodes[i];
                                if ((sibling.Location.Y + sibling.Height - currentPosition.Y) < 0)
                                {
                                    int index = siblingNodes.IndexOf(sibling);
                                    if (index == currentNodeIndex)
                                    {
                                        break;
                                    }
                                    if (parentNode.ParentNode == null)
                                    {
                                        if (isRootRight)
                                        {
                                            nodesInsertIndex.RightIndex = index;
                                            nodesInsertIndex.LeftIndex = -1;
                                        }
                                        else
                                        {
                                            nodesInsertIndex.LeftIndex = index;
                                            nodesInsertIndex.RightIndex = -1;
                                        }
                                    }
                                    else
                                    {
                                        nodesInsertIndex.TotalIndex = index;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(this.GetType().FullName, ex);
                    }
                }

                #endregion
            }

            return nodesInsertIndex;
        }

        public override MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            // Arrow-key navigation. Up and Down move between siblings in ChildNodes order and fall
            // back to FindNearestNode over the whole tree at either end. Left and Right go to the
            // parent when it lies that way, otherwise search the node's own subtree. The result is
            // null when nothing is found, for the root on Up or Down, and for Direction.Null.
            if (targetNode != null)
            {
                if (targetNode.Map?.RootNode != null)
                {
                    MindBaseNode rootNode = targetNode.Map.RootNode;

                    // minDistance is passed by reference so FindNearestNode can narrow it as it
                    // compares candidates.
                    double minDistance = double.MaxValue;
                    switch (direction)
                    {
                        case Direction.Null:
                            break;
                        case Direction.Up:
                            {
                                if (targetNode.ParentNode != null)
                                {
                                    int selectIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                    if (selectIndex > 0)
                                    {
                                        return targetNode.ParentNode.ChildNodes[selectIndex - 1];
                                    }
                                    else
                                    {
                                        return FindNearestNode(targetNode, rootNode, direction, ref minDistance);
                                    }
                                }
                            }
                            break;
                        case Direction.Down:
                            {
                                if (targetNode.ParentNode != null)
                                {
                                    int selectIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                    if (selectIndex < (targetNode.ParentNode.ChildNodes.Count - 1))
                                    {
                                        return targetNode.ParentNode.ChildNodes[selectIndex + 1];
                                    }
                                    else
                                    {
                                        return FindNearestNode(targetNode, rootNode, direction, ref minDistance);
                                    }
                                }
                            }
                            break;
                        case Direction.Left:
                            {
                                if (targetNode.ParentNode == null)
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref minDistance);
                                }
                                else
                                {
                                    // A node right of its parent sits in a right-hand column, so
                                    // Left returns to the parent; otherwise the search starts at
                                    // the node itself to reach its children.
                                    if (targetNode.ParentNode != null && targetNode.Left > targetNode.ParentNode.Left)
                                    {
                                        return targetNode.ParentNode;
                                    }
                                    else if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                                    {
                                        return FindNearestNode(targetNode, targetNode, direction, ref minDistance);
                                    }
                                }
                            }
                            break;
                        case Direction.Right:
                            {
                                if (targetNode.ParentNode == null)
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref minDistance);

                                }
                                else
                                {
                                    // A node left of its parent sits in a left-hand column, so
                                    // Right returns to the parent; otherwise the search looks
                                    // through its own children.
                                    if (targetNode.ParentNode != null && targetNode.Left < targetNode.ParentNode.Left)
                                    {
                                        return targetNode.ParentNode;
                                    }
                                    else if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                                    {
                                        return FindNearestNode(targetNode, targetNode, direction, ref minDistance);
                                    }

                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return null;
        }

        public static LineDrawData _DrawLineDataPoint(
                MindLine AttachLine,
                LineDrawParas paras,
                Point _startPoint,
                Point _endPoint,
                Brush lineColor = null)
        {
            // Builds the geometry for a connector: the color defaults to the line's color,
            // optional arrow caps are drawn at either end, and path figures are made between the
            // final points. Labels, and lines with no map, root or drawer, get no caps.
            MindBaseNode node = AttachLine.AttachedNode;
            MMLineType lineType = AttachLine.LineType;
            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }
            Point startPoint = _startPoint;
            Point endPoint = _endPoint;

            if (node.Map != null && node.Map.RootNode != null && paras.drawer != null && node.NodeModel.NodeType != MMNodeType.Label)
            {
                // Thickness and cap types come from the map for this node.
                double lineThicknessValue = node.Map.GetLineThicknessIndexValue(node,null);
                LineCapType[] lineCaps = node.Map.GetLineCaps(node,null);

                // The first cap belongs to the start and the second to the end. Each end point is
                // passed by ref, so the path below uses whatever point DrawLineCap leaves in it.
                if (lineCaps[0] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(lineThicknessValue, node.ParentNode, node, lineColor, paras.drawer, lineType, endPoint, ref startPoint, true);
                }
                if (lineCaps[1] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(lineThicknessValue, node.ParentNode, node, lineColor, paras.drawer, lineType, startPoint, ref endPoint, false);
                }
            }

            // The figures are built from the points as they stand after the caps, not from the
            // points passed in.
            List<PathFigure> pathFigures = LineLayoutHelper.GetPathFigureForLine(AttachLine, startPoint, endPoint);
            return new LineDrawData()
            {
                startPoint = startPoint,
                endPoint = endPoint,
                pathFigures = pathFigures
            };
        }

        protected static LineDrawData _DrawLineData(
                    MindLine AttachLine,
                    LineDrawParas paras,
                    LineRenderData renderData)
        {
            // Chooses the endpoints to draw: the line's own StartPoint and EndPoint in DropLine
            // mode, and the drag line's points in every other mode. Selected mode also switches to
            // SelectColor; otherwise the color stays null and falls back to LineColor.
            Brush lineColor = null;
            Point _startPoint = AttachLine.StartPoint;
            Point _endPoint = AttachLine.EndPoint;
            if (renderData.Mode != RenderMode.DropLine)
            {
                _startPoint = AttachLine.DragLine.StartPoint;
                _endPoint = AttachLine.DragLine.EndPoint;
                if (renderData.Mode == RenderMode.Selected)
                {
                    lineColor = AttachLine.SelectColor;
                }
            }
            return _DrawLineDataPoint(AttachLine, paras, _startPoint, _endPoint, lineColor);
        }

        public static void _DrawLine(
            MindLine AttachLine,
            LineDrawParas paras,
            LineRenderData renderData)
        {
            // Works out points, color and caps, then lets the line draw itself with that data and
            // the render mode.
            LineDrawData lineData = _DrawLineData(AttachLine, paras, renderData);
            AttachLine.Draw(paras, lineData, renderData);
        }

        public override Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            // Tells which side of their parent a group of nodes lies on: Left if every node's X is
            // less than its parent's, Right if none is, and Null for mixed sides or for null or
            // empty input. A node with no parent or layout data ends the scan early and returns
            // whatever side the earlier nodes agreed on, which is Null when it is the first.
            Direction direction = Direction.Null;
            if(childs != null && childs.Count > 0)
            {
                for (int i = 0; i < childs.Count; i++)
                {
                    MindBaseNode node = childs[i];

                    //has null node
                    if (node.ParentNode == null || node.LayoutPosiUtil == null)
                    {
                        return direction;
                    }

                    //set l or r
                    if (node.LayoutPosiUtil.DefaultPosition.X < node.ParentNode.LayoutPosiUtil.DefaultPosition.X)
                    {
                        if (i == 0)
                        {
                            direction = Direction.Left;
                        }
                        else if (direction != Direction.Left)
                        {
                            return Direction.Null;
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            direction = Direction.Right;
                        }
                        else if (direction != Direction.Right)
                        {
                            return Direction.Null;
                        }
                    }
                }
            }
            return direction;
        }
    }
}
