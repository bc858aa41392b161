/*
 * Lays out mind-map nodes horizontally, and also handles keyboard navigation, drop-index lookup
 * and connector drawing. The map's style picks one of two layout paths. The loose path first
 * measures each subtree with GetTotalSizeForNodeInLooseLayout, storing SubNeedsSize,
 * TotalNeedsSize and Gap on node.LayoutPosiUtil, and LayoutNodeAndSubnodesInLooseLayout then reads
 * those values, so measuring must run before layout. The compact path builds positions relative to
 * each subtree with PositionNode and PositionSubNodes, keeping top and bottom outlines in
 * swapped-axis LayoutBorder objects and storing offsetWithParent, which LayoutNodes adds to the
 * origin. In loose layout, children and brackets are placed to the right of their parent.
 */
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
    public class HorizentalLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Horizontal gap between a root node and its first child column in the compact path, used
        /// in place of GetNodeXGap.
        /// </summary>
        int NodeBigGap { get; set; } = 60;
        /// <summary>
        /// Sets the pixel metrics inherited from BaseLayoutHelper for this layout: label and image
        /// insets, button sizes, a font size per node level, and x/y gaps for normal, main and root
        /// nodes.
        /// </summary>
        public HorizentalLayoutHelper()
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
            this.NodeYGap = 10;

            this.MainNodeXGap = 40;
            this.MainNodeYGap = 40;
            this.MainNodeMinYGap = 20;

            this.RootNodeXGap = 50;
            this.RootNodeYGap = 50;

            this.BracketXGap = 30;
            this.BracketXGap = 30;
        }
        /// <summary>
        /// Finds where a dragged node would be inserted among its siblings. Above the drag start,
        /// earlier siblings are scanned from the top and the first whose top lies below the mouse
        /// wins; otherwise siblings are scanned from the last one back and the first whose bottom
        /// lies above the mouse wins. Example: tops at 0, 50 and 100, node at index 2, mouse Y 40:
        /// index 0 (40 &lt; 0) fails, index 1 (40 &lt; 50) passes, so TotalIndex becomes 1.
        /// </summary>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point mousePosition, Point sourcePosition)
        {
            if (node == null) return null;

            // All three indices start at -1 and stay -1 when the node is not found in the matching
            // child list.
            int index = -1, index1 = -1, index2 = -1;
            NodeIndex nodeIndex = new NodeIndex(index1, index2, index);
            if (node.ParentNode != null)
            {
                var parentNode = node.ParentNode;
                if (parentNode.LeftChildren.Contains(node))
                {
                    nodeIndex.LeftIndex = parentNode.LeftChildren.IndexOf(node);
                }
                if (parentNode.RightChildren.Contains(node))
                {
                    nodeIndex.RightIndex = parentNode.RightChildren.IndexOf(node);
                }
                if (parentNode.ChildNodes.Contains(node))
                    nodeIndex.TotalIndex = parentNode.ChildNodes.IndexOf(node);

                // The scan runs over a separate list holding the parent's children.
                var nodes = new List<MindBaseNode>();
                nodes.AddRange(node.ParentNode.ChildNodes);
                int i = nodes.IndexOf(node);
                if (mousePosition.Y < sourcePosition.Y)
                {
                    try
                    {
                        // The first sibling cannot move further up, so the node's current indices
                        // are returned unchanged.
                        if (i == 0) return nodeIndex;
                        for (int j = 0; j < i; j++)
                        {
                            var n = nodes[j];
                            if (n == null) continue;
                            if (mousePosition.Y < n.Location.Y)
                            {
                                int t = nodes.IndexOf(n);
                                if (t == i)
                                    break;
                                nodeIndex.TotalIndex = t;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and the indices found so far are still returned.
                        LogUtil.RecordException(GetType(), e);
                    }
                }
                else
                {
                    try
                    {
                        // The last sibling cannot move further down.
                        if (i == nodes.Count - 1) return nodeIndex;
                        // The scan stops at the node itself (j >= i). Example: bottoms at 30, 80
                        // and 130, node at index 0, mouse Y 90: index 2 fails (90 > 130 is false),
                        // index 1 passes (90 > 80), so TotalIndex becomes 1.
                        for (int j = nodes.Count - 1; j >= i; j--)
                        {
                            var n = nodes[j];
                            if (n == null) continue;
                            if (mousePosition.Y > n.Location.Y + n.Height)
                            {
                                int t = nodes.IndexOf(n);
                                if (t == i)
                                    break;
                                nodeIndex.TotalIndex = t;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.RecordException(GetType(), e);
                    }
                }
            }
            return nodeIndex;
        }
        /// <summary>
        /// Gets the next node in a specific direction in regards to the target Node.
        /// </summary>
        /// <param name="targetNode"></param>
        /// <param name="direction"></param>
        /// <returns>It returns the next node</returns>
        public override MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            if (targetNode != null &&
                targetNode.Map?.RootNode != null)
            {
                var rootNode = targetNode.Map.RootNode;
                // Starts at MaxValue and is passed by ref to FindNearestNode.
                double nearest = double.MaxValue;
                switch (direction)
                {
                    case Direction.Undefined:
                        {
                            break;
                        }
                    // Up and Down step to the previous or next entry in the parent's ChildNodes;
                    // at either end the search falls back to FindNearestNode from the root of the
                    // map.
                    case Direction.Up:
                        {
                            if (targetNode.ParentNode != null)
                            {
                                var currentIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                if (currentIndex > 0)
                                {
                                    return (targetNode.ParentNode.ChildNodes[currentIndex - 1]);
                                }
                                else
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref nearest);
                                }
                            }
                            break;
                        }
                    case Direction.Down:
                        {
                            if (targetNode.ParentNode != null)
                            {
                                var currentIndex = targetNode.ParentNode.ChildNodes.IndexOf(targetNode);
                                if (currentIndex < targetNode.ParentNode.ChildNodes.Count-1)
                                {
                                    return (targetNode.ParentNode.ChildNodes[currentIndex + 1]);
                                }
                                else
                                {
                                    return FindNearestNode(targetNode, rootNode, direction, ref nearest);
                                }
                            }
                            break;
                        }
                    // Left means the parent, so the root yields null.
                    case Direction.Left:
                        {
                            if (targetNode.ParentNode != null)
                            {
                                return (targetNode.ParentNode);
                            }
                            break;
                        }
                    // Right searches from the target node itself rather than from the root, and
                    // only when the target has children.
                    case Direction.Right:
                        {
                            if (targetNode.ChildNodes != null && targetNode.ChildNodes.Count > 0)
                            {
                                return FindNearestNode(targetNode, targetNode, direction, ref nearest);
                            }
                            break;
                        }
                }
            }
            return null;
        }
        /// <summary>
        /// Min and max bounds start at +∞ and −∞, the starting values for a running minimum and
        /// maximum, before the subtree is positioned from (0,0) with forceInit set.
        /// </summary>
        private void CalculateRelativePosition(MindBaseNode node)
        {
            try
            {
                InitData(node);
                minPosition = new Point(double.PositiveInfinity, double.PositiveInfinity);
                maxPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);
                PositionNode(node, new Point(0, 0), false, true);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Positions a node within its own subtree for the compact path. Visible children are
        /// positioned first, which fills point; then the node's own top and bottom edges are
        /// stamped into its borders, and the bracket outlines are merged in.
        /// </summary>
        private void PositionNode(MindBaseNode node, Point origin = default, bool isLeft = false, bool forceInit = false)
        {
            if (node == null) return;
            try
            {
                Point point = new Point(0, 0);
                // LayoutPosiUtil is created on first use with empty left and right borders, so
                // later steps can add outlines without null checks.
                if (node.LayoutPosiUtil == null)
                {
                    node.LayoutPosiUtil = new LayoutPostionUtil();
                    node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
                    node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
                    node.LayoutPosiUtil.DefaultPosition = new Point(0, 0);
                }
                // Children only affect the position when ShouldConsiderChild allows it; otherwise
                // point stays (0,0).
                if (ShouldConsiderChild(node))
                {
                    if (node.NodeModel.isBracketNode)
                    {
                        if (isLeft)
                        {
                            node.FoldBtnPosition = FoldBtnPosition.Left;
                        }
                        else
                        {
                            node.FoldBtnPosition = FoldBtnPosition.Right;
                        }
                    }

                    PositionSubNodes(node, node.ChildNodes, ref point, isLeft);//position sub nodes
                    moveOffset(node, new Vector(0, 0));
                }
                node.LayoutPosiUtil.DefaultPosition = point;
                //init border
                node.LayoutPosiUtil.LeftBorder.AddBorderLine(LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.Y, node.LayoutPosiUtil.DefaultPosition.X - 2), new Point(node.LayoutPosiUtil.DefaultPosition.Y, node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2)));
                node.LayoutPosiUtil.RightBorder.AddBorderLine(LayoutLine.NewLine(new Point(node.LayoutPosiUtil.DefaultPosition.Y + node.Height, node.LayoutPosiUtil.DefaultPosition.X - 2), new Point(node.LayoutPosiUtil.DefaultPosition.Y + node.Height, node.LayoutPosiUtil.DefaultPosition.X + node.Width + 2)));

                if (ShouldConsiderChild(node))
                {
                    // Brackets are placed after the node's own edges are recorded, so their
                    // outlines merge into the finished borders.
                    PositionBrackets(node);
                }
                InitBracketsParentOffset(node, forceInit);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// position sub nodes
        /// </summary>
        /// <param name="node"></param>
        /// <param name="subNodes"></param>
        /// <param name="point"></param>
        /// <param name="isLeft"></param>
        private void PositionSubNodes(MindBaseNode node, List<MindBaseNode> subNodes, ref Point point, bool isLeft)
        {
            // x and y build up the parent's position relative to its children; the loop ends with
            // them holding the parent's final spot.
            var x = point.X;
            var y = point.Y;
            Point subNodeOffsetWithTranslation = new Point(0, 0);
            for (int i = 0; i < subNodes.Count; i++)
            {
                var subNode = subNodes[i];

                if (isLeft)
                {
                    subNode.FoldBtnPosition = FoldBtnPosition.Left;
                }
                else
                {
                    subNode.FoldBtnPosition = FoldBtnPosition.Right;
                }

                var tempPoint = subNode;
                // Each child is first laid out in its own frame, then moved into place below the
                // previous sibling.
                PositionNode(tempPoint, new Point(), isLeft);
                if (i > 0)
                {
                    var lastSubNode = subNodes[i - 1];

                    double verticalDistance = GetNodeYGap(lastSubNode);

                    // Shift that puts this child's top at the previous child's bottom. Example:
                    // previous top 0, height 30, this top 0 gives 30, and with a gap of 10 the Y
                    // offset is 40.
                    var height = (lastSubNode.LayoutPosiUtil.DefaultPosition.Y + lastSubNode.Height) - subNode.LayoutPosiUtil.DefaultPosition.Y;
                    double horizentalDistance = 0;
                    if (isLeft)
                    {
                        // On the left side the right edges of siblings are aligned; on the right
                        // side their left edges are aligned.
                        horizentalDistance = lastSubNode.LayoutPosiUtil.DefaultPosition.X + lastSubNode.Width - subNode.LayoutPosiUtil.DefaultPosition.X - subNode.Width;
                    }
                    else
                    {
                        horizentalDistance = lastSubNode.LayoutPosiUtil.DefaultPosition.X - subNode.LayoutPosiUtil.DefaultPosition.X;
                    }
                    var offset = new Point(horizentalDistance, height + verticalDistance);

                    translation(subNode, offset);
                    // Compares this child's top outline with the bottom outline merged from
                    // earlier siblings. If they are closer than the gap, the child is pushed down
                    // by the shortfall; for example, a gap of 10 and a distance of 4 move it down
                    // 6.
                    var distance = LayoutBorder.GetMinDistance(subNode.LayoutPosiUtil.LeftBorder, node.LayoutPosiUtil.RightBorder, verticalDistance);
                    if (distance < verticalDistance)
                    {
                        Point move = new Point(0, verticalDistance - distance);
                        translation(subNode, move);
                    }
                }
                else
                {
                    // The first child anchors the group: its top becomes the provisional y, and x
                    // puts the parent one gap beside it. Example: child X 0, parent width 80, gap
                    // 30 gives x = -110 on the right side.
                    y = subNode.LayoutPosiUtil.DefaultPosition.Y;
                    double tempXGap = GetNodeXGap(subNode);
                    if (node.ParentNode == null)
                    {
                        tempXGap = NodeBigGap;//根节点的大间距为60
                    }
                    if (isLeft)
                    {
                        x = subNode.LayoutPosiUtil.DefaultPosition.X + subNode.Width + tempXGap;
                    }
                    else
                    {
                        x = subNode.LayoutPosiUtil.DefaultPosition.X - node.Width - tempXGap;
                    }
                }
                if (i == subNodes.Count - 1)
                {
                    // After the last child, the parent is centred on the span from the first
                    // child's top to the last child's bottom. Example: top 0, bottom 100, parent
                    // height 20 gives y = 50 + 0 - 10 = 40.
                    y = (subNode.LayoutPosiUtil.DefaultPosition.Y + subNode.Height - y) / 2 + y - node.Height / 2;
                }
                // Merging each child's outlines here lets the next sibling's distance check see
                // all earlier siblings.
                node.LayoutPosiUtil.LeftBorder.AddBorder(subNode.LayoutPosiUtil.LeftBorder);
                node.LayoutPosiUtil.RightBorder.AddBorder(subNode.LayoutPosiUtil.RightBorder);
            }

            node.LayoutPosiUtil.DefaultPosition = new Point(x, y);
            // Stores each child's offset from the parent, which LayoutNodes later adds to the
            // origin. Example: parent (-110,40) and child (0,0) give (110,-40).
            foreach (MindBaseNode n in subNodes)
            {
                subNodeOffsetWithTranslation = new Point(n.LayoutPosiUtil.DefaultPosition.X - node.LayoutPosiUtil.DefaultPosition.X, n.LayoutPosiUtil.DefaultPosition.Y - node.LayoutPosiUtil.DefaultPosition.Y);
                n.LayoutPosiUtil.offsetWithParent = subNodeOffsetWithTranslation;
            }

            // Handed back by ref to PositionNode, which stores it as the node's DefaultPosition.
            point = new Point(x, y);
        }
        /// <summary>
        /// Places each bracket node to the right of the rectangle covering its range of children,
        /// centred on it vertically, then merges the bracket's outlines into the parent's borders.
        /// </summary>
        protected override void PositionBrackets(MindBaseNode node)
        {
            if (node.Brackets == null) return;
            foreach (var bracket in node.Brackets)
            {
                if (bracket == null) continue;

                bracket.Direction = Direction.Right;

                var subNodes = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);

                var draggingNodes = node.Map.DraggingNodes;
                if (subNodes != null && draggingNodes != null && draggingNodes.Any())
                {
                    // Nodes being dragged are dropped from the range, so the bracket spans only
                    // nodes that stay put.
                    subNodes.RemoveAll(p => draggingNodes.Contains(p));
                }

                var rect = GetRectForNodes(subNodes);
                bracket.BasicRect = rect;
                if (bracket.BracketNode != null)
                {
                    var bracketNode = bracket.BracketNode;
                    PositionNode(bracketNode);
                    // Example: rect Right 200, Top 0, Height 100, bracket height 20, BracketXGap
                    // 30 gives target (230,40); the int casts drop fractional pixels, and
                    // subtracting the current position turns the target into a move.
                    var offset = new Point((int)(rect.Right + BracketXGap), (int)(rect.Top + rect.Height / 2 - bracketNode.Height / 2)) - bracketNode.LayoutPosiUtil.DefaultPosition;
                    moveOffset(bracketNode, offset);
                    node.LayoutPosiUtil.LeftBorder.AddBorder(bracketNode.LayoutPosiUtil.LeftBorder);
                    node.LayoutPosiUtil.RightBorder.AddBorder(bracketNode.LayoutPosiUtil.RightBorder);
                }
            }
        }
        /// <summary>
        /// Moves a node and shifts its border outlines by the same amount; the borders use swapped
        /// axes, so they receive (offset.Y, offset.X).
        /// </summary>
        private void translation(MindBaseNode targetNode, Point offset)
        {
            Vector tempVec = new Vector(offset.X, offset.Y);
            moveOffset(targetNode, tempVec);
            targetNode.LayoutPosiUtil.LeftBorder.translationByOffset(new Point(offset.Y, offset.X));
            targetNode.LayoutPosiUtil.RightBorder.translationByOffset(new Point(offset.Y, offset.X));
        }
        /// <summary>
        /// Sizes are always measured the loose way; for any other style, the map's style is set to
        /// Loose before the call is repeated.
        /// </summary>
        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            if (node.Map.MapModel.type == StyleType.Loose)
                return GetTotalSizeForNodeInLooseLayout(node);
            else
            {
                node.Map.SetCurrentStyle(StyleType.Loose);
                return GetTotalNeedsSizeForNode(node);
            }
        }
        /// <summary>
        /// Measures through the compact relative positions, then defers to the base size
        /// computation.
        /// </summary>
        private Size GetTotalSizeForNodeInCompactLayout(MindBaseNode node)
        {
            CalculateRelativePosition(node);
            return base.GetTotalNeedsSizeForNode(node);
        }
        /// <summary>
        /// Measures a node's subtree for loose layout. Height is the sum of the stacked children's
        /// heights, and width is the node width plus the X gap plus the widest child subtree. The
        /// results are stored on LayoutPosiUtil for LayoutNodeAndSubnodesInLooseLayout. Example: a
        /// non-root node 30 high with a Y gap of 10 needs 50, so children 40 and 60 high give a
        /// total height of 100, while a single 20-high child still gives 50.
        /// </summary>
        private Size GetTotalSizeForNodeInLooseLayout(MindBaseNode node)
        {
            if (node == null) return Size.Empty;

            InitData(node);
            var childNodes = node.ChildNodes;
            double containerWidth = 0;
            double containerHeight = 0;
            Size totalSize = new Size(0, 0);
            var nodeWidth = node.Width;
            var nodeHeight = node.Height;
            double heighterGap = GetNodeYGap(node);
            // A non-root node reserves one Y gap above and one below its own box.
            var onesimpleHeight = 2 * GetNodeYGap(node);
            if (node.ParentNode != null)
            {
                nodeWidth = nodeWidth + heighterGap;
                nodeHeight = nodeHeight + onesimpleHeight;
            }
            var widthGap = GetNodeXGap(node);
            var nodeFolded = false;
            // While this node is the first dragged node, its fold state comes from the model
            // rather than from the view's Folded flag.
            if (node.Map.DraggingNodes != null && node.Map.DraggingNodes.Any() && node.Map.DraggingNodes[0] == node)
                nodeFolded = node.NodeModel.IsFolded;
            else
                nodeFolded = node.Folded;
            bool isShowBracket = false;
            if (node.ChildNodes.Count != 0)
            {
                // The root always shows its children, even when folded or cut.
                if ((!nodeFolded && !node.NeedCut) || node.ParentNode == null)
                {
                    double heighterNode = 0;
                    isShowBracket = true;
                    foreach (var item in childNodes)
                    {
                        if (item == null) continue;
                        var preSize = GetTotalNeedsSizeForNode(item);
                        // Floating themes and label nodes are still measured, so their sizes are
                        // stored, but they add no height to the stack.
                        if (!item.NodeModel.IsFloatingTheme && item.NodeModel.NodeType != MMNodeType.LabelNode)
                        {
                            containerHeight = containerHeight + preSize.Height;
                        }
                        heighterNode = Math.Max(heighterNode, preSize.Width);
                    }
                    // Example: node width 100, gap 30, widest child subtree 200 gives 330.
                    containerWidth = (childNodes.Count > 0 ? node.Width + widthGap + heighterNode : node.Width + heighterNode);
                }
            }
            // Bracket nodes are measured so their stored sizes are ready for layout, and each
            // bracket is marked as facing right.
            if (node.Brackets != null && node.Brackets.Any() && !node.Folded)
            {
                isShowBracket = true;
                var maxBracketSizeWidth = 0.0;
                foreach (var bracket in node.Brackets)
                {
                    var bracketNode = bracket.BracketNode;
                    bracket.Direction = Direction.Right;
                    if (bracketNode == null) continue;
                    var bracketSize = GetTotalNeedsSizeForNode(bracketNode);
                    var subChildNode = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);
                    GetRectForNodes(subChildNode);
                    if (containerWidth > maxBracketSizeWidth)
                    {
                        maxBracketSizeWidth = containerWidth;
                    }
                }
            }
            // With no children shown and no brackets, the node takes up only its own box.
            if (!isShowBracket)
            {
                containerWidth = node.Width;
                containerHeight = node.Height;
            }
            node.LayoutPosiUtil.SubNeedsSize = new Size(containerWidth, containerHeight);
            // The total height never falls below the node's own padded height.
            node.LayoutPosiUtil.TotalNeedsSize = new Size(containerWidth, Math.Max(containerHeight, nodeHeight));
            totalSize.Width = containerWidth;
            totalSize.Height = node.LayoutPosiUtil.TotalNeedsSize.Height;
            node.LayoutPosiUtil.Gap = widthGap;
            return totalSize;
        }
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
            // Picks the layout path from the map's style.
            if (node.Map.MapModel.type == StyleType.Loose)
                LayoutNodeAndSubnodesInLooseLayout(node, origin, animated);
            else
                LayoutNodeAndSubnodesInCompactLayout(node, origin, animated);
        }
        private void LayoutNodeAndSubnodesInCompactLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null) return;
            // Clearing the offset lets LayoutNodes place this node directly at the origin, or
            // centre it when it is the root and the origin is (0,0).
            node.LayoutPosiUtil.offsetWithParent = new Point();
            LayoutNodes(node, origin);
        }
        /// <summary>
        /// Places a node at the origin, then lays out its children recursively. The child column
        /// starts at the node's right edge plus Gap, and the children block (SubNeedsSize height)
        /// is centred on the node's centre line. Each child sits in the middle of its own
        /// TotalNeedsSize slot. Example: centre Y 200 and block height 100 give targetY 150; a
        /// 60-high slot with a 20-high child puts the child at 170, and the next slot starts at
        /// 210.
        /// </summary>
        private void LayoutNodeAndSubnodesInLooseLayout(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null) return;
            var map = node.Map;
            Point targetOrigin = new Point(0, 0);
            // A root that is not a bracket node is centred vertically in the map, with a left
            // margin of 50 when origin.X is 0.
            if (node.ParentNode == null && !((node is MindBracketNode)))
            {
                Size mapSize = new Size(map.Width, map.Height);
                if (origin.X == 0)
                {
                    origin.X = 50;
                }
                targetOrigin = new Point(origin.X, (mapSize.Height - node.Height) / 2);
            }
            else
            {
                targetOrigin = new Point(origin.X, origin.Y);
            }

            if (node.NodeModel.NodeType == MMNodeType.LabelNode
                && !string.IsNullOrWhiteSpace(node.NodeModel.LabelNodePosition))
            {
                // The position string holds "dx,dy" as integers relative to the parent's location;
                // "20,-15" puts the label 20 right of and 15 above the parent.
                var value = node.NodeModel.LabelNodePosition.Split(',');
                targetOrigin = new Point(node.ParentNode.Location.X + int.Parse(value[0]), node.ParentNode.Location.Y + int.Parse(value[1]));
            }
            else if (node.NodeModel.IsFloatingTheme && !string.IsNullOrWhiteSpace(node.NodeModel.FloatingThemePosition))
            {
                // Floating themes use the same "dx,dy" form, but relative to the root's
                // DefaultPosition.
                var value = node.NodeModel.FloatingThemePosition.Split(',');
                targetOrigin = new Point(
                    map.RootNode.DefaultPosition.X + int.Parse(value[0]),
                    map.RootNode.DefaultPosition.Y + int.Parse(value[1]));
            }

            node.DefaultPosition = targetOrigin;
            node.LayoutPosiUtil.DefaultPosition = targetOrigin;

            node.FoldBtnPosition = FoldBtnPosition.Right;

            var childNodes = node.ChildNodes;
            // With no children and no bracket list, there is nothing more to place.
            if (!childNodes.Any() && node.Brackets == null) return;
            Point lineBeginPoint = BaseLayoutHelper.centerOfRect(new Rect(node.Location.X, node.Location.Y, node.Width, node.Height));
            var targetX = node.Location.X + node.Width + node.LayoutPosiUtil.Gap;
            var targetY = lineBeginPoint.Y - node.LayoutPosiUtil.SubNeedsSize.Height / 2;
            if (childNodes.Count > 0)
            {

                if ((!node.Folded && !node.NeedCut) || node.ParentNode == null)
                {
                    if (childNodes.Count == 1)//只有一个子节点
                    {
                        var theFirstChild = childNodes[0];
                        if (theFirstChild != null)
                        {
                            // A single child is centred on the parent's centre line using only its
                            // own height, not its subtree height.
                            targetY = lineBeginPoint.Y - theFirstChild.Height / 2;
                            LayoutNodeAndSubnodes(theFirstChild, new Point(targetX, targetY), animated);
                        }
                    }
                    else
                    {
                        foreach (var subNode in childNodes)
                        {
                            if (subNode == null) continue;
                            LayoutNodeAndSubnodes(subNode, new Point(targetX, targetY + (subNode.LayoutPosiUtil.TotalNeedsSize.Height - subNode.Height) / 2), animated);
                            //孩子节点间都会有行距Gap
                            if (!subNode.NodeModel.IsFloatingTheme && subNode.NodeModel.NodeType != MMNodeType.LabelNode)
                            {
                                // Only stacked children advance the column; floating themes and
                                // label nodes keep their own positions.
                                targetY += subNode.LayoutPosiUtil.TotalNeedsSize.Height;
                            }
                        }
                    }
                }
            }
            var brackets = node.Brackets;
            if (brackets != null && brackets.Any() && !node.Folded)
            {
                foreach (var bracket in brackets)
                {
                    var bracketNode = bracket.BracketNode;
                    var subChildNode = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);
                    var rect = GetRectForNodes(subChildNode);
                    bracket.BasicRect = rect;
                    if (bracketNode != null)
                    {
                        var tBracketNode = bracket.BracketNode;
                        // The bracket node starts BracketXGap to the right of its range's
                        // rectangle and is centred on it vertically, truncated to whole pixels.
                        Point bracketNodeOrigin = new Point((int)(rect.Right + BracketXGap), (int)(rect.Top + rect.Height / 2 - tBracketNode.Height / 2));
                        LayoutNodeAndSubnodes(bracketNode, bracketNodeOrigin, animated);
                    }
                }
            }
        }
        protected override void LayoutNodes(MindBaseNode node, Point origin)
        {
            var map = node.Map;
            if (map == null) return;
            // The absolute position is the origin plus the offset computed by the compact pass.
            Point targetOrigin = new Point(node.LayoutPosiUtil.offsetWithParent.X + origin.X, node.LayoutPosiUtil.offsetWithParent.Y + origin.Y);
            if (node.ParentNode == null && origin.X == 0 && origin.Y == 0)
            {
                double height = 0;
                // For the root at a zero origin, the measured total height is centred in the map,
                // shifted by minPosition.Y so the topmost point of the layout lands on the margin.
                // Example: map 600, total 400, minPosition.Y -50 gives 150.
                height = (map.Height - totalSize.Height) / 2 - minPosition.Y;

                targetOrigin = new Point(50, height + node.LayoutPosiUtil.DefaultPosition.Y);
            }
            node.DefaultPosition = targetOrigin;
            base.LayoutNodes(node, origin);
        }
        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            // Builds draw parameters with the normal line ID and passes them to the recursive
            // drawer.
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, LayType, lineType);
            _DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        /// <summary>
        /// 绘制连线
        /// </summary>
        /// <returns></returns>
        public static void _DrawConnetPath(MindBaseNode node, LineDrawParas paras, Brush lineColor, double offsetX = 0, double offsetY = 0)
        {
            try
            {
                if (node == null)
                {
                    return;
                }
                // Draws the line from the parent to this node, then recurses into the children and
                // bracket nodes. Each recursive call has its own try, so a failure in one subtree
                // is logged and drawing goes on with the next sibling.
                if (node.ParentNode != null && !IgnoreChildLineLayout(node))
                {
                    // Starts at (-1,-1); GetDrawLinePoint fills in the real endpoints by ref.
                    Point parentPoint = new Point(-1, -1);
                    Point chlidPoint = new Point(-1, -1);
                    LinePointUtils.GetDrawLinePoint(node, paras.LayType, paras.LayInfo, ref parentPoint, ref chlidPoint);
                    // Both endpoints move by the negated offsets, so the line is drawn in the
                    // caller's shifted frame.
                    parentPoint.Offset(-offsetX, -offsetY);
                    chlidPoint.Offset(-offsetX, -offsetY);
                    AccuratePathPoints(ref parentPoint, ref chlidPoint, true);
                    ConfigNodeLine(node, parentPoint, chlidPoint, lineColor, paras);
                }
                // The root always draws its children's lines, even when ShouldConsiderChild would
                // skip them.
                if (ShouldConsiderChild(node) || node.ParentNode == null)
                {
                    if (!IgnoreChildLineLayout(node))
                    {
                        foreach (var subNode in node.ChildNodes)
                        {
                            _DrawConnetPath(subNode, paras, lineColor, offsetX, offsetY);
                        }

                        var brackets = node.Brackets;
                        if (brackets != null && brackets.Any())
                        {
                            foreach (var bracket in brackets)
                            {
                                // A bracket without a node passes null, which the null check at
                                // the top ignores.
                                _DrawConnetPath(bracket.BracketNode, paras, lineColor, offsetX, offsetY);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("绘制节点连线时出错！", ex);
            }
        }

        /// <summary>
        /// 绘制连线
        /// </summary>
        /// <param name="AttachLine"></param>
        /// <param name="paras"></param>
        public static void _DrawLine(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            // Draws an existing line object. Arrow caps are drawn first and may move the start or
            // end point by ref; the path is then built from the adjusted points.
            var node = AttachLine.AttachedNode;
            var lineType = AttachLine.LineType;
            Brush lineColor = AttachLine.LineColor;
            Point startPoint = AttachLine.StartPoint;
            Point endPoint = AttachLine.EndPoint;
            if (node.Map != null && node.Map.RootNode != null
                && paras.drawer != null && node.NodeModel.NodeType != MMNodeType.LabelNode)
            {
                double thicknessIndexValue = node.Map.GetLineThicknessIndexValue(node);
                // Cap index 0 adjusts the start point and index 1 the end point; lines attached to
                // label nodes get no caps.
                LineCapType[] lineCapTypes = node.Map.GetLineCaps(node);
                //DrawLineCap
                if (lineCapTypes[0] == LineCapType.ArrowHead)
                {
                    NodeShapeManager.DrawLineCap(thicknessIndexValue, node.ParentNode, node, lineColor, paras.drawer, lineType, endPoint, ref startPoint);
                }
                if (lineCapTypes[1] == LineCapType.ArrowHead)
                {
                    NodeShapeManager.DrawLineCap(thicknessIndexValue, node.ParentNode, node, lineColor, paras.drawer, lineType, startPoint, ref endPoint, false);
                }
            }
            var drawData = new LineDrawData();
            drawData.startPoint = startPoint;
            drawData.endPoint = endPoint;
            drawData.pathFigures = LineLayoutHelper.GetPathFigureForLine(AttachLine, startPoint, endPoint);
            AttachLine.Draw(paras, drawData, renderData);
        }

        /// <summary>
        /// Reports Right for any non-empty list and Undefined for a null or empty one.
        /// </summary>
        public override Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            if (childs == null || !childs.Any())
            {
                return Direction.Undefined;
            }
            return Direction.Right;
        }

    }
}
