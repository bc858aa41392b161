/*
 * Keeps each mind-map node at a stored position instead of computing a tree layout, and adds
 * snapping aids for dragging a node. Before a layout pass, InitData gives positions to nodes that
 * lack them, either from a fixed point or from a throwaway VerticalLayoutHelper pass. LayoutNodes
 * then walks the tree from those stored positions. During a drag, updateMindMap must first set
 * DraggingNode and mindMapView. The output of FindFreeLayoutNode (neighbours in four directions)
 * feeds GetLayoutGuideLines and LocateNodebyGuidlines, which snap edges or centres, and
 * AnalyzebyGuidelines and LocateNodebyNodeGaps, which snap to equal spacing. Every drawn mark is
 * kept in visuallines until RemoveVisuallines takes it off the map.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Layout helper for the free layout. It reuses the base class for sizing and connector
    /// drawing, and adds position seeding plus drag-time alignment and spacing snaps. The snap
    /// methods share DraggingNode, mindMapView and visuallines, so one instance holds the state of
    /// one drag.
    /// </summary>
    public class FreeLayoutHelper: BaseLayoutHelper
    {
        /// <summary>
        /// First entry of the map's DraggingNodes, set by updateMindMap, or null when nothing is
        /// dragged. FindFreeLayoutNode returns an empty list while it is null. The guide-line,
        /// arrow and snap methods read its Location and ContentRect directly, so it must be set
        /// before they run.
        /// </summary>
        public ELLEDEX.MapLibrary.Node.MindBaseNode DraggingNode;
        public static Point OffSet = new Point(0, 0);
        /// <summary>
        /// Map captured by updateMindMap. It supplies the view rectangle, the node hit test and the
        /// top visual layer for marks, so it must be set before any drag method is used.
        /// </summary>
        private ELLEDEX.MapLibrary.Map.MindMap mindMapView;
        /// <summary>
        /// Colour string parsed by ColorConverter each time a guide line or arrow is drawn.
        /// </summary>
        private const string MarkColor = "#f47920";
        public static bool FreeLayoutEnable { get; set; } = false;
        /// <summary>
        /// Every VisualMark created by DrawGuideLine or DrawArrow is appended here, so
        /// RemoveVisuallines can later take each one off the map's top layer.
        /// </summary>
        public List<VisualMark> visuallines = new List<VisualMark>();
        /// <summary>
        /// Distance used twice: an edge pair only becomes a guide line if its coordinates differ by
        /// less than this, and LocateNodebyGuidlines only snaps within it. The test is strict, so a
        /// gap of exactly 15 does not qualify.
        /// </summary>
        public readonly double LineTolerance = 15;
        /// <summary>
        /// Added to the coordinate from GetArrowX and GetArrowY, so spacing arrows sit this far
        /// beyond the nodes' far edge instead of on it.
        /// </summary>
        public double ArrowOffSet { get; set; } = 15;
        /// <summary>
        /// LocateNodebyNodeGaps skips a spacing target whose ideal coordinate is this far or
        /// farther from the dragged location.
        /// </summary>
        public readonly double ArrowTolerance = 15;

        public FreeLayoutHelper()
        {
            // LayType is passed into LineDrawParas by DrawLayoutConnetPath, so connectors in the
            // free layout are drawn with the vertical layout's line style.
            LayType = LayoutType.Vertical;
        }

        /// <summary>
        /// Captures drag state from the map: only the first dragging node is tracked, and the map
        /// reference is kept for hit tests and drawing marks.
        /// </summary>
        public void updateMindMap(ELLEDEX.MapLibrary.Map.MindMap mindMap)
        {
            DraggingNode = mindMap.DraggingNodes.Count > 0 ? mindMap.DraggingNodes[0] : null;
            mindMapView = mindMap;
        }

        /// <summary>
        /// Rebuilds every node's LayoutPosiUtil and fills in missing positions before the base
        /// class measures the tree, so the base sizing sees the seeded positions.
        /// </summary>
        public override Size GetTotalNeedsSizeForNode(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            CalculateRelativePosition(node);
            return base.GetTotalNeedsSizeForNode(node);
        }

        /// <summary>
        /// Entry point for seeding positions over the whole subtree of node. Any exception from
        /// InitData reaches the caller unchanged.
        /// </summary>
        private void CalculateRelativePosition(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            try
            {
                InitData(node);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gives node a fresh LayoutPosiUtil with new left and right borders and a zero default
        /// position. If node has no stored position, a default is seeded from its parent, or from
        /// itself when it is a root. The same is then done for every child when ShouldConsiderChild
        /// allows it. A null node ends the recursion.
        /// </summary>
        protected override void InitData(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node == null)
            {
                return;
            }

            // A new object every pass means no offset or border from an earlier pass survives into
            // this one.
            node.LayoutPosiUtil = new LayoutPostionUtil();
            node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
            node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
            node.LayoutPosiUtil.DefaultPosition = new System.Windows.Point();
            // Only unplaced nodes are seeded. A child uses its parent as the layout root, so its
            // default comes from the parent's position plus the offset found by the vertical pass.
            if (!node.RelativePostion.HasValue)
            {
                ELLEDEX.MapLibrary.Node.MindBaseNode refNode = node;

                if (node.ParentNode != null)
                {
                    refNode = node.ParentNode;
                }

                defaultRelativePosition(refNode, node);
            }

            // Seeds positions for curNode's subtree. A root with neither parent nor children is
            // pinned at a fixed point in both the node and its model. In every other case a
            // vertical layout is sized over topNode, then ConfigDefaultRelativePosition turns
            // offsets into positions from curNode downward.
            void defaultRelativePosition(ELLEDEX.MapLibrary.Node.MindBaseNode topNode, ELLEDEX.MapLibrary.Node.MindBaseNode curNode)
            {
                // A brand-new map holding a single root lands here and gets the point (1000, 800).
                if (topNode.ParentNode == null && topNode.ChildNodes.Count == 0)
                {
                    var defaultX = 1000.0;
                    var defaultY = 800.0;
                    topNode.RelativePostion = new Point(defaultX, defaultY);
                    topNode.NodeModel.RelativeLocation = new Point(defaultX, defaultY);
                    topNode.SaveAllChildrenRelativePosition(true);
                    return;
                }

                // This helper is discarded after the call. Only its sizing pass over topNode's
                // tree matters, and it runs before ConfigDefaultRelativePosition reads each node's
                // offsetWithParent.
                var auto = new VerticalLayoutHelper();
                auto.GetTotalNeedsSizeForNode(topNode);
                ConfigDefaultRelativePosition(curNode);
                curNode.SaveAllChildrenRelativePosition(true);
            }

            // If no child has a stored position yet, the whole subtree is seeded in one pass from
            // this node. If even one child is placed, the others are seeded one by one when the
            // recursion below reaches them.
            if (ShouldConsiderChild(node))
            {
                // The loop stops at the first child that already has a position.
                bool allChildrenNotSet = true;
                foreach (var item in node.ChildNodes)
                {
                    if (item.RelativePostion.HasValue)
                    {
                        allChildrenNotSet = false;
                        break;
                    }
                }

                if (allChildrenNotSet)
                {
                    defaultRelativePosition(node, node);
                }

                // Recursion makes sure every visible descendant gets a fresh LayoutPosiUtil and,
                // if needed, a default position.
                foreach (var item in node.ChildNodes)
                {
                    InitData(item);
                }
            }
        }


        /// <summary>
        /// Top-down pass that gives each unplaced node its parent's position plus its
        /// offsetWithParent. For example, a parent at (200, 100) with an offset of (150, 40) gives
        /// (350, 140). The result is written to the node and to LayoutPosiUtil.RelativePosition.
        /// Placed nodes keep their value, but their children are still visited.
        /// </summary>
        private void ConfigDefaultRelativePosition(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (!node.RelativePostion.HasValue)
            {
                // A root without a position starts at (0, 0).
                if (node.ParentNode == null)
                {
                    node.RelativePostion = new Point();
                }
                else if (node.ParentNode.RelativePostion.HasValue)
                {
                    var parentPosi = node.ParentNode.RelativePostion.Value;
                    node.RelativePostion = new Point(parentPosi.X + node.LayoutPosiUtil.offsetWithParent.X, parentPosi.Y + node.LayoutPosiUtil.offsetWithParent.Y);
                    node.LayoutPosiUtil.RelativePosition = new Point(parentPosi.X + node.LayoutPosiUtil.offsetWithParent.X, parentPosi.Y + node.LayoutPosiUtil.offsetWithParent.Y);
                }
            }


            // Recursion follows ShouldConsiderChild, so children excluded by it are not given
            // positions here.
            if (ShouldConsiderChild(node))
            {
                foreach (var item in node.ChildNodes)
                {
                    this.ConfigDefaultRelativePosition(item);
                }
            }

        }

        /// <summary>
        /// Clears the root's offset and hands off to LayoutNodes. The result comes from stored
        /// positions, not from a computed arrangement.
        /// </summary>
        public override void LayoutNodeAndSubnodes(ELLEDEX.MapLibrary.Node.MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
            {
                return;
            }
            node.LayoutPosiUtil.offsetWithParent = new Point();
            LayoutNodes(node, origin);
        }

        /// <summary>
        /// Walks the tree from stored positions. A root laid out at origin (0, 0) gets a centring
        /// point from the map size and the base class's totalSize. For example, a 2000×1500 map and
        /// an 800×600 total give (600, 450). If the root's model has no RelativeLocation, the root
        /// is put there and its child branches are moved with it.
        /// </summary>
        private void LayoutNodes(ELLEDEX.MapLibrary.Node.MindBaseNode node, Point origin, bool needSettingLocation = false)
        {
            var mindMap = node.Map;
            if (mindMap == null)
            {
                return;
            }

            var startDragPoint = new Point(0, 0);
            if (node.ParentNode == null && origin.X == 0 && origin.Y == 0)
            {
                double startDragPointX = 0;
                double startDragPointY = 0;

                startDragPointX = (mindMap.Width - totalSize.Width) / 2;
                startDragPointY = (mindMap.Height - totalSize.Height) / 2;

                startDragPoint = new Point(startDragPointX, startDragPointY);
                // needSettingLocation turns true only in this branch, and the recursive call below
                // does not pass it on. The branch shift therefore happens once, for the root's
                // direct children, and reaches deeper nodes only through MoveNodeBranchWithOffset.
                if (!node.NodeModel.RelativeLocation.HasValue)
                {
                    needSettingLocation = true;
                    node.RelativePostion = startDragPoint;
                }

            }
            // Reading Value requires a stored position. Nullable.Value throws
            // InvalidOperationException otherwise, which is why InitData seeds positions before
            // layout.
            origin = node.RelativePostion.Value;
            node.DefaultPosition = new Point();

            // A root's children are always visited, even when ShouldConsiderChild would exclude
            // them.
            if (ShouldConsiderChild(node) || node.ParentNode == null)
            {
                foreach (var item in node.ChildNodes)
                {
                    if (item != null)
                    {
                        // Every visited child gets its fold button at the bottom.
                        item.FoldBtnPosition = ELLEDEX.MapLibrary.Node.FoldBtnPosition.Bottom;
                        if (needSettingLocation)
                        {
                            if (item.RelativePostion.HasValue)
                            {
                                // Positions are absolute, so the whole branch moves with the root.
                                MoveNodeBranchWithOffset(item, origin, 0);
                            }
                        }
                        // The origin passed here is replaced at the top of the call by the child's
                        // own stored position. needSettingLocation defaults to false, so children
                        // are not shifted again.
                        this.LayoutNodes(item, origin);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a node's connector through the shared base routine, using the normal line id and
        /// this helper's LayType.
        /// </summary>
        protected override void DrawLayoutConnetPath(ELLEDEX.MapLibrary.Node.MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            LineDrawParas paras = new LineDrawParas(ELLEDEX.MapLibrary.Line.MindLine.NormalID, drawer, LayType, lineType);
            BaseLayoutHelper._DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        /// <summary>
        /// Applies the same offset to node and, recursively through ShouldConsiderChild, to its
        /// descendants. With moveLine set, each node's line data is also shifted by the same
        /// vector. nFrom is passed down unchanged.
        /// </summary>
        public static void MoveNodeBranchWithOffset(ELLEDEX.MapLibrary.Node.MindBaseNode node, Point offset, int nFrom, bool moveLine = false)
        {
            node.UpdateRelativePositionWithOffset(offset, false, 10);

            if (moveLine)
            {
                node.NodeModel.UpdateLineDataOffset(new Vector(offset.X, offset.Y));
            }

            if (ShouldConsiderChild(node))
            {
                foreach (ELLEDEX.MapLibrary.Node.MindBaseNode child in node.ChildNodes)
                {
                    MoveNodeBranchWithOffset(child, offset, nFrom, moveLine);
                }
            }
        }

        /// <summary>
        /// Always returns null, so callers get no insert index from a mouse position in this
        /// layout.
        /// </summary>
        public override Business.Model.Node.NodeIndex GetNodeInsertIndexWithMousePosition(ELLEDEX.MapLibrary.Node.MindBaseNode node, Point mousePosition, Point nodeOrPos)
        {
            return null;
        }

        /// <summary>
        /// Builds up to four strip rectangles between the dragged node, placed at currPos, and the
        /// edges of the view rectangle. It asks GetNodesInOrient what lies in each strip. The
        /// result has at most one entry per direction, in the order up, down, left, right, and only
        /// for strips that contain nodes.
        /// </summary>
        public List<NodesDirectionInfo> FindFreeLayoutNode(Point currPos)
        {
            List<NodesDirectionInfo> layoutNodesInfo = new List<NodesDirectionInfo>();
            if (DraggingNode != null)
            {
                // Edges of the visible area, used as the far side of every strip.
                Rect rect = mindMapView.GetViewRect();
                double leftX = rect.X;
                double topY = rect.Y;
                double rightX = rect.X + rect.Width;
                double bottomY = rect.Y + rect.Height;

                // Rectangle the dragged node would cover at currPos, sized by its content.
                double dragLeftX = currPos.X;
                double dragRightX = currPos.X + DraggingNode.ContentRect.Width;
                double dragTopY = currPos.Y;
                double dragBottomY = currPos.Y + DraggingNode.ContentRect.Height;

                double lineWidth = 0;
                double lineHeight = 0;

                // A negative drag coordinate yields no neighbours at all.
                if (dragLeftX < 0 || dragTopY < 0)
                {
                    return layoutNodesInfo;
                }

                #region 上分析

                // Up strip: from the view's top edge down to the dragged node's top, as wide as
                // the node. For example, a view at (0, 0, 1000, 800) and a 120-wide node at (100,
                // 300) give a strip at (100, 0) of 120×300.
                if (dragTopY > topY)
                {
                    Point checkPoint = new Point();
                    checkPoint.X = dragLeftX;
                    checkPoint.Y = rect.Y;

                    lineWidth = DraggingNode.Width;
                    lineHeight = dragTopY - topY;

                    // A node hanging past the view's left edge has its strip start at that edge
                    // and cover only the visible part.
                    if (dragLeftX < leftX)
                    {
                        checkPoint.X = leftX;
                        lineWidth = dragRightX - leftX;
                    }
                    if (rightX < dragRightX)
                    {
                        lineWidth = dragLeftX - rightX;
                    }

                    // Negative sizes are clamped because WPF's Size constructor throws
                    // ArgumentException for negative width or height.
                    if (lineWidth < 0)
                    {
                        lineWidth = 0;
                    }

                    if (lineHeight < 0)
                    {
                        lineHeight = 0;
                    }
                    Rect checkRect = new Rect(checkPoint, new Size(lineWidth, lineHeight));

                    NodesDirectionInfo upNodesInfo = GetNodesInOrient(checkRect, LayoutDirection.Up);
                    if (upNodesInfo != null)
                    {
                        layoutNodesInfo.Add(upNodesInfo);
                    }
                }
                #endregion
    

                #region 下分析
                // Down strip: from the dragged node's bottom to the view's bottom edge, with the
                // same width handling as the up strip.
                if (dragBottomY < bottomY)
                {
                    Point checkPoint = new Point();
                    checkPoint.X = dragLeftX;
                    checkPoint.Y = dragBottomY;

                    lineWidth = DraggingNode.Width;
                    lineHeight = bottomY - dragBottomY;

                    if (dragLeftX < leftX)
                    {
                        checkPoint.X = leftX;
                        lineWidth = dragRightX - leftX;
                    }
                    if (rightX < dragRightX)
                    {
                        lineWidth = dragLeftX - rightX;
                    }

                    if (lineWidth < 0)
                    {
                        lineWidth = 0;
                    }

                    if (lineHeight < 0)
                    {
                        lineHeight = 0;
                    }
                    Rect checkRect = new Rect(checkPoint, new Size(lineWidth, lineHeight));

                    NodesDirectionInfo dowmNodesInfo = GetNodesInOrient(checkRect, LayoutDirection.Down);
                    if (dowmNodesInfo != null)
                    {
                        layoutNodesInfo.Add(dowmNodesInfo);
                    }
                }
                #endregion
                #region 左分析
                // Left strip: from the view's left edge to the dragged node's left, as tall as the
                // node, with the top clipped to the view.
                if (dragLeftX > leftX)
                {
                    Point checkPoint = new Point();
                    checkPoint.X = leftX;
                    checkPoint.Y = dragTopY;

                    lineWidth = dragLeftX - leftX;
                    lineHeight = DraggingNode.Height;

                    if (topY > dragTopY)
                    {
                        checkPoint.Y = topY;
                        lineHeight = dragBottomY - topY;
                    }
                    if (dragBottomY > bottomY)
                    {
                        lineHeight = dragTopY - bottomY;
                    }

                    // The width actually used for the left strip comes from the node's current
                    // Location.X, not from currPos.
                    lineWidth = DraggingNode.Location.X - rect.X;
                    if (lineWidth < 0)
                    {
                        lineWidth = 0;
                    }

                    if (lineHeight < 0)
                    {
                        lineHeight = 0;
                    }
                    Rect checkRect = new Rect(checkPoint, new Size(lineWidth, lineHeight));
                    NodesDirectionInfo leftNodesInfo = GetNodesInOrient(checkRect, LayoutDirection.Left);
                    if (leftNodesInfo != null)
                    {
                        layoutNodesInfo.Add(leftNodesInfo);
                    }
                }
                #endregion
                #region 右分析
                // Right strip: from the dragged node's right edge to the view's right edge, with
                // the same height handling as the left strip.
                if (dragRightX < rightX)
                {
                    Point checkPoint = new Point();
                    checkPoint.X = dragRightX;
                    checkPoint.Y = dragTopY;

                    lineWidth = rightX - dragRightX;
                    lineHeight = DraggingNode.Height;

                    if (topY > dragTopY)
                    {
                        checkPoint.Y = topY;
                        lineHeight = dragBottomY - topY;
                    }
                    if (dragBottomY > bottomY)
                    {
                        lineHeight = dragTopY - bottomY;
                    }


                    if (lineWidth < 0)
                    {
                        lineWidth = 0;
                    }

                    if (lineHeight < 0)
                    {
                        lineHeight = 0;
                    }
                    Rect checkRect = new Rect(checkPoint, new Size(lineWidth, lineHeight));
                    NodesDirectionInfo rightNodesInfo = GetNodesInOrient(checkRect, LayoutDirection.Right);
                    if (rightNodesInfo != null)
                    {
                        layoutNodesInfo.Add(rightNodesInfo);
                    }
                }
                #endregion
            }
            return layoutNodesInfo;
        }

        /// <summary>
        /// Returns null when the strip holds no node other than the dragged one. Otherwise nodes
        /// are sorted outward from the dragged node, and each one that overlaps the last kept node
        /// along that axis is dropped, which leaves a chain of separate nodes. FrontNodes,
        /// BackNodes, StandGap and StandNodes are then taken from that chain.
        /// </summary>
        public NodesDirectionInfo GetNodesInOrient(Rect rect, LayoutDirection orient)
        {
            NodesDirectionInfo nodesInfo = null;
            List<ELLEDEX.MapLibrary.Node.MindBaseNode> nodes = GetAllNodesbyRect(rect);
            // The dragged node can lie inside its own strips, so it is removed before any ranking.
            if (nodes.Contains(DraggingNode))
            {
                nodes.Remove(DraggingNode);
            }
            List<ELLEDEX.MapLibrary.Node.MindBaseNode> backNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
            if (nodes != null && nodes.Count != 0)
            {
                nodesInfo = new NodesDirectionInfo();
                switch (orient)
                {
                    // Left strip: the node with the largest ContentRight is nearest. For example,
                    // if the kept node has Left 300, a next node ending at 320 is dropped and one
                    // ending at 250 is kept and becomes the new reference.
                    case LayoutDirection.Left:
                        //先对左右节点进行排序后，区分前后
                        nodes = nodes.OrderByDescending(node => node.ContentRight).ToList();
                        // Looping over an array copy lets the loop remove entries from nodes
                        // without invalidating the enumerator.
                        ELLEDEX.MapLibrary.Node.MindBaseNode[] arrayNodesL = nodes.ToArray();
                        ELLEDEX.MapLibrary.Node.MindBaseNode lastNodeL = null;
                        foreach (var item in arrayNodesL)
                        {
                            if (lastNodeL == null)
                            {
                                lastNodeL = item;
                            }
                            else
                            {
                                if (lastNodeL.Left <= item.ContentRight)
                                {
                                    nodes.Remove(item);
                                }
                                else
                                {
                                    lastNodeL = item;
                                }
                            }
                        }

                        nodesInfo.FrontNodes = FindFrontNodes(nodes, orient);
                        // The chain is passed through Distinct keyed on ContentRight. With two or
                        // more results, the gap between the first two becomes the reference
                        // spacing.
                        backNodes = nodes.Distinct(node => node.ContentRight).ToList();
                        if (backNodes != null && backNodes.Count > 1)
                        {
                            nodesInfo.BackNodes = backNodes;
                            // For example, nodes spanning 300–400 and 150–250 give a gap of 50. A
                            // third node spanning 0–100 also leaves 50 and joins StandNodes. The
                            // comparison needs exact equality, so a gap of 49.9 ends the run.
                            var gap = Math.Abs(backNodes[0].Left - backNodes[1].ContentRight);
                            nodesInfo.StandGap = gap;
                            List<ELLEDEX.MapLibrary.Node.MindBaseNode> standNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
                            standNodes.Add(backNodes[0]);
                            standNodes.Add(backNodes[1]);
                            for (int i = 2, count = backNodes.Count; i < count; i++)
                            {
                                if (Math.Abs(backNodes[i - 1].Left - backNodes[i].ContentRight) != gap)
                                {
                                    break;
                                }
                                else
                                {
                                    standNodes.Add(backNodes[i]);
                                }
                            }
                            nodesInfo.StandNodes = standNodes;
                        }
                        break;
                    // Right strip: nearest means smallest Left, and a node is dropped when the
                    // last kept node's right edge reaches its left edge.
                    case LayoutDirection.Right:
                        //先对左右节点进行排序后，区分前后
                        nodes = nodes.OrderBy(node => node.Left).ToList();
                        ELLEDEX.MapLibrary.Node.MindBaseNode[] arrayNodesR = nodes.ToArray();
                        ELLEDEX.MapLibrary.Node.MindBaseNode lastNodeR = null;
                        foreach (var item in arrayNodesR)
                        {
                            if (lastNodeR == null)
                            {
                                lastNodeR = item;
                            }
                            else
                            {
                                if (lastNodeR.ContentRight >= item.Left)
                                {
                                    nodes.Remove(item);
                                }
                                else
                                {
                                    lastNodeR = item;
                                }
                            }
                        }

                        nodesInfo.FrontNodes = FindFrontNodes(nodes, orient);
                        backNodes = nodes.Distinct(node => node.Left).ToList();
                        if (backNodes != null && backNodes.Count > 1)
                        {
                            nodesInfo.BackNodes = backNodes;
                            // Reference spacing is the gap from the first node's right edge to the
                            // second node's left edge, and StandNodes is the leading run that
                            // repeats it exactly.
                            var gap = Math.Abs(backNodes[0].ContentRight - backNodes[1].Left);
                            nodesInfo.StandGap = gap;
                            List<ELLEDEX.MapLibrary.Node.MindBaseNode> standNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
                            standNodes.Add(backNodes[0]);
                            standNodes.Add(backNodes[1]);
                            for (int i = 2, count = backNodes.Count; i < count; i++)
                            {
                                if (Math.Abs(backNodes[i - 1].ContentRight - backNodes[i].Left) != gap)
                                {
                                    break;
                                }
                                else
                                {
                                    standNodes.Add(backNodes[i]);
                                }
                            }
                            nodesInfo.StandNodes = standNodes;
                        }
                        break;
                    // Up strip: nearest means largest ContentBottom, and overlap is tested on the
                    // vertical axis.
                    case LayoutDirection.Up:
                        //先对上下节点进行排序后，区分前后
                        nodes = nodes.OrderByDescending(node => node.ContentBottom).ToList();
                        ELLEDEX.MapLibrary.Node.MindBaseNode[] arrayNodesU = nodes.ToArray();
                        ELLEDEX.MapLibrary.Node.MindBaseNode lastNodeU = null;
                        foreach (var item in arrayNodesU)
                        {
                            if (lastNodeU == null)
                            {
                                lastNodeU = item;
                            }
                            else
                            {
                                if (lastNodeU.Top <= item.ContentBottom)
                                {
                                    nodes.Remove(item);
                                }
                                else
                                {
                                    lastNodeU = item;
                                }
                            }
                        }

                        nodesInfo.FrontNodes = FindFrontNodes(nodes, orient);
                        backNodes = nodes.Distinct(node => node.ContentBottom).ToList();
                        if (backNodes != null && backNodes.Count > 1)
                        {
                            nodesInfo.BackNodes = backNodes;
                            var gap = Math.Abs(backNodes[0].Top - backNodes[1].ContentBottom);
                            nodesInfo.StandGap = gap;
                            List<ELLEDEX.MapLibrary.Node.MindBaseNode> standNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
                            standNodes.Add(backNodes[0]);
                            standNodes.Add(backNodes[1]);
                            for (int i = 2, count = backNodes.Count; i < count; i++)
                            {
                                if (Math.Abs(backNodes[i - 1].Top - backNodes[i].ContentBottom) != gap)
                                {
                                    break;
                                }
                                else
                                {
                                    standNodes.Add(backNodes[i]);
                                }
                            }
                            nodesInfo.StandNodes = standNodes;
                        }
                        break;
                    // Down strip: nearest means smallest Top, and a node is dropped when the last
                    // kept node's bottom reaches its top.
                    case LayoutDirection.Down:
                        //先对上下节点进行排序后，区分前后
                        nodes = nodes.OrderBy(node => node.Top).ToList();
                        ELLEDEX.MapLibrary.Node.MindBaseNode[] arrayNodesD = nodes.ToArray();
                        ELLEDEX.MapLibrary.Node.MindBaseNode lastNodeD = null;
                        foreach (var item in arrayNodesD)
                        {
                            if (lastNodeD == null)
                            {
                                lastNodeD = item;
                            }
                            else
                            {
                                if (lastNodeD.ContentBottom >= item.Top)
                                {
                                    nodes.Remove(item);
                                }
                                else
                                {
                                    lastNodeD = item;
                                }
                            }
                        }

                        nodesInfo.FrontNodes = FindFrontNodes(nodes, orient);
                        backNodes = nodes.Distinct(node => node.Top).ToList();
                        if (backNodes != null && backNodes.Count > 1)
                        {
                            nodesInfo.BackNodes = backNodes;
                            var gap = Math.Abs(backNodes[0].ContentBottom - backNodes[1].Top);
                            nodesInfo.StandGap = gap;
                            List<ELLEDEX.MapLibrary.Node.MindBaseNode> standNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
                            standNodes.Add(backNodes[0]);
                            standNodes.Add(backNodes[1]);
                            for (int i = 2, count = backNodes.Count; i < count; i++)
                            {
                                if (Math.Abs(backNodes[i - 1].ContentBottom - backNodes[i].Top) != gap)
                                {
                                    break;
                                }
                                else
                                {
                                    standNodes.Add(backNodes[i]);
                                }
                            }
                            nodesInfo.StandNodes = standNodes;
                        }
                        break;
                    default: break;
                }
                // The direction is only recorded when at least one node was found, because
                // otherwise the method returns null.
                nodesInfo.Direction = orient;
            }
            return nodesInfo;
        }

        /// <summary>
        /// Keeps the nearest node plus every other node that does not overlap it on the cross axis,
        /// using NodeInsect. The caller always passes a non-empty list, because nodes[0] would
        /// throw on an empty one.
        /// </summary>
        private List<ELLEDEX.MapLibrary.Node.MindBaseNode> FindFrontNodes(List<ELLEDEX.MapLibrary.Node.MindBaseNode> nodes, LayoutDirection direction)
        {
            List<ELLEDEX.MapLibrary.Node.MindBaseNode> frontNodes = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>(nodes);
            ELLEDEX.MapLibrary.Node.MindBaseNode baseNode = nodes[0];
            for (int i = 1; i < nodes.Count; i++)
            {
                ELLEDEX.MapLibrary.Node.MindBaseNode node = nodes[i];
                if (NodeInsect(node, baseNode, direction))
                {
                    frontNodes.Remove(node);
                }
            }
            return frontNodes;
        }

        /// <summary>
        /// For left and right strips, checks whether node1's top or bottom falls inside node2's
        /// vertical span, ends included. For up and down strips, it checks the left or right edge
        /// against the horizontal span. A node1 reaching past both ends of node2 gives false, since
        /// neither of its edges lies inside.
        /// </summary>
        private bool NodeInsect(ELLEDEX.MapLibrary.Node.MindBaseNode node1, ELLEDEX.MapLibrary.Node.MindBaseNode node2, LayoutDirection direction)
        {
            switch (direction)
            {
                case LayoutDirection.Left:
                case LayoutDirection.Right:
                    double n1Top = node1.ContentRect.Y;
                    double n1Bottom = node1.ContentRect.Y + node1.ContentRect.Height;
                    double n2Top = node2.ContentRect.Y;
                    double n2Bottom = node2.ContentRect.Y + node2.ContentRect.Height;
                    if ((n1Top >= n2Top && n1Top <= n2Bottom) || (n1Bottom >= n2Top && n1Bottom <= n2Bottom))
                    {
                        return true;
                    }
                    break;
                case LayoutDirection.Up:
                case LayoutDirection.Down:
                    double n1Left = node1.ContentRect.X;
                    double n1Right = node1.ContentRect.X + node1.ContentRect.Width;
                    double n2Left = node2.ContentRect.X;
                    double n2Right = node2.ContentRect.X + node2.ContentRect.Width;
                    if ((n1Left >= n2Left && n1Left <= n2Right) || (n1Right >= n2Left && n1Right <= n2Right))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Compares the two arrays index by index and keeps each index whose values differ by less
        /// than LineTolerance. Callers pass start edge, centre and end edge in that order. For
        /// example, {100, 130, 160} against {108, 150, 192} keeps only index 0. Empty or mismatched
        /// arrays give an empty list.
        /// </summary>
        public List<LayoutValuePair> GetLayoutValuePairs(double[] starts, double[] ends)
        {
            List<LayoutValuePair> pairs = new List<LayoutValuePair>();
            int count = starts.Length;
            if (count != 0 && count == ends.Length)
            {
                for (int i = 0; i < count; i++)
                {
                    if (Math.Abs(starts[i] - ends[i]) < LineTolerance)
                    {
                        LayoutValuePair pair = new LayoutValuePair();
                        pair.Index = i;
                        pair.Start = starts[i];
                        pair.End = ends[i];
                        pairs.Add(pair);
                    }
                }
            }
            return pairs;
        }

        /// <summary>
        /// Hit-tests the map with a rectangle geometry. A rectangle equal to new Rect(), meaning
        /// zero size at (0, 0), is widened to the whole map area.
        /// </summary>
        public List<ELLEDEX.MapLibrary.Node.MindBaseNode> GetAllNodesbyRect(Rect rect = new Rect())
        {
            if (rect == new Rect())
            {
                rect = new Rect(0, 0, mindMapView.Width, mindMapView.Height);
            }
            RectangleGeometry visibleBlock = new RectangleGeometry(rect);
            List<ELLEDEX.MapLibrary.Node.MindBaseNode> nodeList = new List<ELLEDEX.MapLibrary.Node.MindBaseNode>();
            nodeList = mindMapView.getNodes(visibleBlock);
            return nodeList;
        }

        /// <summary>
        /// For each front node, compares its start edge, centre and end edge on the cross axis with
        /// the dragged node's at newlocation. Each close pair becomes a guide line. Per axis, only
        /// the lines needing the least movement are kept, and lines that start on the same
        /// coordinate are merged. Lines for left and right neighbours collect in xGuideLines, and
        /// lines for up and down neighbours in yGuideLines.
        /// </summary>
        public List<LayoutGuidelineInfo> GetLayoutGuideLines(List<NodesDirectionInfo> layoutNodes, Point newlocation)
        {
            List<LayoutGuidelineInfo> targetLine = new List<LayoutGuidelineInfo>();
            List<LayoutGuidelineInfo> xGuideLines = new List<LayoutGuidelineInfo>();
            List<LayoutGuidelineInfo> yGuideLines = new List<LayoutGuidelineInfo>();
            if (layoutNodes.Count != 0)
            {
                foreach (var item in layoutNodes)
                {
                    foreach (var frontNode in item.FrontNodes)
                    {
                        
                        //节点位置
                        double x1 = frontNode.Location.X;
                        double y1 = frontNode.Location.Y;
                        //节点大小
                        double w1 = frontNode.ContentRect.Width;
                        double h1 = frontNode.ContentRect.Height;
                        //节点关键点
                        double centerX_frontNode = x1 + w1 / 2;
                        double rightX_frontNode = x1 + w1;
                        double centerY_frontNode = y1 + h1 / 2;
                        double bottomY_frontNode = y1 + h1;
                        //选中节点位置
                        double newX = 0, newY = 0;
                        if (newlocation == new Point())
                        {
                            newX = newlocation.X;
                            newY = newlocation.Y;
                        }
                        else
                        {
                            newX = newlocation.X;
                            newY = newlocation.Y;
                        }

                        //选中节点大小
                        double w2 = DraggingNode.ContentRect.Width;
                        double h2 = DraggingNode.ContentRect.Height;
                        //选中节点关键点
                        double centerX_dragNode = newX + w2 / 2;
                        double rightX_dragNode = newX + w2;
                        double centerY_dragNode = newY + h2 / 2;
                        double bottomY_dragNode = newY + h2;

                        switch (item.Direction)
                        {
                            case LayoutDirection.Left:
                            case LayoutDirection.Right:
                                // Left and right neighbours are aligned on Y: top, vertical centre
                                // and bottom of each node.
                                double[] olds = { y1, centerY_frontNode, bottomY_frontNode };
                                double[] news = { newY, centerY_dragNode, bottomY_dragNode };
                                List<LayoutValuePair> pairs = GetLayoutValuePairs(olds, news);
                                Point sPoint = new Point();
                                Point ePoint = new Point();
                                foreach (var pair in pairs)
                                {
                                    if (item.Direction == LayoutDirection.Left)
                                    {
                                        // A left neighbour's line runs from its left edge to the
                                        // dragged node's right edge, so it spans both nodes.
                                        sPoint = new Point(x1, pair.Start);
                                        ePoint = new Point(rightX_dragNode, pair.End);
                                    }
                                    else
                                    {
                                        // A right neighbour's line runs from its right edge to the
                                        // dragged node's left edge.
                                        sPoint = new Point(rightX_frontNode, pair.Start);
                                        ePoint = new Point(newX, pair.End);
                                    }
                                    LayoutGuidelineInfo guidLine = new LayoutGuidelineInfo();
                                    guidLine.StartPoint = sPoint;
                                    guidLine.DragPoint = ePoint;
                                    guidLine.GuidePosIndex = pair.Index;
                                    guidLine.TargetNode = frontNode;
                                    // Distance the dragged node must move across the axis for this
                                    // alignment to be exact. The filters below use it to rank
                                    // lines.
                                    guidLine.NeedMoveValue = Math.Abs(sPoint.Y - ePoint.Y);
                                    guidLine.Direction = item.Direction;
                                    xGuideLines.Add(guidLine);
                                }
                                break;
                            case LayoutDirection.Up:
                            case LayoutDirection.Down:
                                // Up and down neighbours are aligned on X: left edge, horizontal
                                // centre and right edge.
                                double[] xOlds = { x1, centerX_frontNode, rightX_frontNode };
                                double[] xNews = { newX, centerX_dragNode, rightX_dragNode };
                                List<LayoutValuePair> xPairs = GetLayoutValuePairs(xOlds, xNews);
                                Point xSPoint = new Point();
                                Point xEPoint = new Point();
                                foreach (var pair in xPairs)
                                {
                                    if (item.Direction == LayoutDirection.Up)
                                    {
                                        xSPoint = new Point(pair.Start, y1);
                                        xEPoint = new Point(pair.End, bottomY_dragNode);
                                    }
                                    else
                                    {
                                        xSPoint = new Point(pair.Start, bottomY_frontNode);
                                        xEPoint = new Point(pair.End, newY);
                                    }
                                    LayoutGuidelineInfo guidLine = new LayoutGuidelineInfo();
                                    guidLine.StartPoint = xSPoint;
                                    guidLine.DragPoint = xEPoint;
                                    guidLine.TargetNode = frontNode;
                                    guidLine.GuidePosIndex = pair.Index;
                                    guidLine.NeedMoveValue = Math.Abs(xSPoint.X - xEPoint.X);
                                    guidLine.Direction = item.Direction;
                                    yGuideLines.Add(guidLine);
                                }

                                break;
                            default: break;
                        }

                    }
                }
            }

            // Sorts by movement. If the smallest move is above zero, there are exactly three lines
            // and the middle one needs less than 5, only that middle line is kept. Otherwise all
            // lines tied at the smallest move stay. For example, moves {2, 3, 9} keep only the 3
            // line, while {0, 4, 9} keep the 0 line.
            if (yGuideLines.Count > 0)
            {
                bool hasSuit = false;
                yGuideLines = yGuideLines.OrderBy(p => p.NeedMoveValue).ToList();
                double min = yGuideLines[0].NeedMoveValue;
                if (min > 0 && yGuideLines.Count == 3)
                {
                    LayoutGuidelineInfo info = yGuideLines[1];
                    if (info.NeedMoveValue < 5)
                    {
                        yGuideLines.Clear();
                        yGuideLines.Add(info);
                        hasSuit = true;
                    }
                }

                if (!hasSuit)
                {
                    yGuideLines.RemoveAll(p => p.NeedMoveValue > min);
                }

            }
            // Same rule for lines against left and right neighbours.
            if (xGuideLines.Count > 0)
            {
                bool hasSuit = false;
                xGuideLines = xGuideLines.OrderBy(p => p.NeedMoveValue).ToList();
                double min = xGuideLines[0].NeedMoveValue;
                if (min > 0 && xGuideLines.Count == 3)
                {
                    LayoutGuidelineInfo info = xGuideLines[1];
                    if (info.NeedMoveValue < 5)
                    {
                        xGuideLines.Clear();
                        xGuideLines.Add(info);
                        hasSuit = true;
                    }

                }
                if (!hasSuit)
                {
                    xGuideLines.RemoveAll(p => p.NeedMoveValue > min);
                }
            }

            // Lines against up or down neighbours that share a start X are merged into the first
            // such line. Its start is pulled up, or its drag point pushed down, by whichever point
            // of the new line lies beyond it. Only the first matching case is applied, and the
            // kept object itself is changed.
            List<LayoutGuidelineInfo> mergerYguidLines = new List<LayoutGuidelineInfo>();
            foreach (var item in yGuideLines)
            {
                if (mergerYguidLines.Count == 0)
                {
                    mergerYguidLines.Add(item);
                    continue;
                }
                LayoutGuidelineInfo tmpLine = mergerYguidLines.Find(p => p.StartPoint.X == item.StartPoint.X);
                if (tmpLine != null)
                {
                    if (item.StartPoint.Y < tmpLine.StartPoint.Y)
                    {
                        tmpLine.StartPoint = item.StartPoint;
                    }
                    else if (item.DragPoint.Y < tmpLine.StartPoint.Y)
                    {
                        tmpLine.StartPoint = item.DragPoint;
                    }
                    else if (item.StartPoint.Y > tmpLine.DragPoint.Y)
                    {
                        tmpLine.DragPoint = item.StartPoint;
                    }
                    else if (item.DragPoint.Y > tmpLine.DragPoint.Y)
                    {
                        tmpLine.DragPoint = item.DragPoint;
                    }
                }
                else
                {
                    mergerYguidLines.Add(item);
                }
            }
            // Same merge for lines against left and right neighbours, grouped by start Y and
            // extended to the left or right.
            List<LayoutGuidelineInfo> mergerUguidLines = new List<LayoutGuidelineInfo>();
            foreach (var item in xGuideLines)
            {
                if (mergerUguidLines.Count == 0)
                {
                    mergerUguidLines.Add(item);
                    continue;
                }
                LayoutGuidelineInfo tmpLine = mergerUguidLines.Find(p => p.StartPoint.Y == item.StartPoint.Y);
                if (tmpLine != null)
                {
                    if (item.StartPoint.X < tmpLine.StartPoint.X)
                    {
                        tmpLine.StartPoint = item.StartPoint;
                    }
                    else if (item.DragPoint.X < tmpLine.StartPoint.X)
                    {
                        tmpLine.StartPoint = item.DragPoint;
                    }
                    else if (item.StartPoint.X > tmpLine.DragPoint.X)
                    {
                        tmpLine.DragPoint = item.StartPoint;
                    }
                    else if (item.DragPoint.X > tmpLine.DragPoint.X)
                    {
                        tmpLine.DragPoint = item.DragPoint;
                    }
                }
                else
                {
                    mergerUguidLines.Add(item);
                }
            }
            // The returned list holds lines against up and down neighbours first, then lines
            // against left and right neighbours.
            targetLine.AddRange(mergerYguidLines);
            targetLine.AddRange(mergerUguidLines);
            return targetLine;
        }

        /// <summary>
        /// Takes every recorded mark, guide lines and arrows alike, off the map's top layer and
        /// empties the list.
        /// </summary>
        public void RemoveVisuallines()
        {
            if(visuallines == null)
            {
                return;
            }
            if (visuallines.Count != 0)
            {
                foreach (var item in visuallines)
                {
                    mindMapView.RemoveTopVisual(item);
                }
            }
            visuallines.Clear();
        }

        /// <summary>
        /// For each guide line, works out the coordinate the dragged node would need for start, end
        /// or centre alignment. It stores that as IdealPosition and moves the line's drag point
        /// onto the aligned edge. When newLocation is within LineTolerance, the coordinate is
        /// snapped through the ref parameter and the line is drawn. An empty list only clears the
        /// marks, and a non-empty one does not clear them here.
        /// </summary>
        public void LocateNodebyGuidlines(List<LayoutGuidelineInfo> guideLines, ref Point newLocation)
        {
            if (guideLines.Count != 0)
            {
                var drawLines = guideLines.ToArray();
                List<LayoutGuidelineInfo> showLines = new List<LayoutGuidelineInfo>();
                foreach (var line in drawLines)
                {
                    ELLEDEX.MapLibrary.Node.MindBaseNode node = line.TargetNode;
                    Rect nodeRect = node.ContentRect;
                    Rect dragRect = DraggingNode.ContentRect;
                    //垂直方向布局，对齐重点处理
                    if (line.Direction == LayoutDirection.Up || line.Direction == LayoutDirection.Down)
                    {
                        // Index 0 aligns left edges: the ideal X is the target node's X.
                        if (line.GuidePosIndex == 0)
                        {
                            //首部对齐
                            Point idealpoints = new Point(node.Location.X, DraggingNode.Location.Y);
                            line.IdealPosition = idealpoints.X;
                            line.DragPoint = new Point(idealpoints.X, line.DragPoint.Y);
                            if (Math.Abs(newLocation.X - idealpoints.X) < LineTolerance)
                            {
                                if (newLocation.X != idealpoints.X)
                                {
                                    newLocation.X = idealpoints.X;
                                    // Once the coordinate actually changes, lines already kept on
                                    // this axis were measured against the old value, so they are
                                    // dropped.
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Up || p.Direction == LayoutDirection.Down);
                                }
                                showLines.Add(line);
                            }
                        }
                        else if (line.GuidePosIndex == 2)
                        {
                            //尾部对齐
                            Point idealpoints = new Point(node.Location.X + nodeRect.Width - dragRect.Width, DraggingNode.Location.Y);
                            line.IdealPosition = idealpoints.X;
                            line.DragPoint = new Point(node.Location.X + nodeRect.Width, line.DragPoint.Y);
                            if (Math.Abs(newLocation.X - idealpoints.X) < LineTolerance)
                            {
                                if (newLocation.X != idealpoints.X)
                                {
                                    newLocation.X = idealpoints.X;
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Up || p.Direction == LayoutDirection.Down);
                                }
                                showLines.Add(line);
                            }
                        }
                        else
                        {
                            //居中对齐
                            Point idealpoints = new Point(node.Location.X + nodeRect.Width / 2 - dragRect.Width / 2, DraggingNode.Location.Y);
                            line.IdealPosition = idealpoints.X;
                            line.DragPoint = new Point(node.Location.X + nodeRect.Width / 2, line.DragPoint.Y);
                            if (Math.Abs(newLocation.X - idealpoints.X) < LineTolerance)
                            {
                                if (newLocation.X != idealpoints.X)
                                {
                                    newLocation.X = idealpoints.X;
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Up || p.Direction == LayoutDirection.Down);
                                }
                                showLines.Add(line);
                            }
                        }
                    }
                    else
                    {//水平方向布局，对齐重点处理
                        // Lines against left or right neighbours snap Y instead, using tops,
                        // bottoms or centres in the same way.
                        if (line.GuidePosIndex == 0)
                        {
                            //首部对齐
                            Point idealpoints = new Point(DraggingNode.Location.X, node.Location.Y);
                            line.IdealPosition = idealpoints.Y;
                            line.DragPoint = new Point(line.DragPoint.X, idealpoints.Y);
                            if (Math.Abs(newLocation.Y - idealpoints.Y) < LineTolerance)
                            {
                                if (newLocation.Y != idealpoints.Y)
                                {
                                    newLocation.Y = idealpoints.Y;
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Left || p.Direction == LayoutDirection.Right);
                                }
                                showLines.Add(line);
                            }
                        }
                        else if (line.GuidePosIndex == 2)
                        {
                            //尾部对齐
                            Point idealpoints = new Point(DraggingNode.Location.X, node.Location.Y + nodeRect.Height - dragRect.Height);
                            line.IdealPosition = idealpoints.Y;
                            line.DragPoint = new Point(line.DragPoint.X, node.Location.Y + nodeRect.Height);
                            if (Math.Abs(newLocation.Y - idealpoints.Y) < LineTolerance)
                            {
                                if (newLocation.Y != idealpoints.Y)
                                {
                                    newLocation.Y = idealpoints.Y;
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Left || p.Direction == LayoutDirection.Right);
                                }
                                showLines.Add(line);
                            }
                        }
                        else
                        {
                            //居中对齐
                            Point idealpoints = new Point(DraggingNode.Location.X, node.Location.Y + nodeRect.Height / 2 - dragRect.Height / 2);
                            line.IdealPosition = idealpoints.Y;
                            line.DragPoint = new Point(line.DragPoint.X, node.Location.Y + nodeRect.Height / 2);
                            if (Math.Abs(newLocation.Y - idealpoints.Y) < LineTolerance)
                            {
                                if (newLocation.Y != idealpoints.Y)
                                {
                                    newLocation.Y = idealpoints.Y;
                                    showLines.RemoveAll(p => p.Direction == LayoutDirection.Left || p.Direction == LayoutDirection.Right);
                                }
                                showLines.Add(line);
                            }
                        }
                    }
                }

                // Only lines whose alignment took effect, or already held, are drawn.
                foreach (var item in showLines)
                {
                    DrawGuideLine(item);
                }
            }
            else
            {
                RemoveVisuallines();
            }

        }

        /// <summary>
        /// Collects spacing targets for both axes. An axis's targets are marked Fixed when a guide
        /// line moves that same coordinate. Lines against left or right neighbours snap Y, so they
        /// fix the vertical targets; lines against up or down neighbours snap X, so they fix the
        /// horizontal ones. A Fixed target then cannot pull the node off an aligned position.
        /// </summary>
        public List<LayoutArrowsInfo> AnalyzebyGuidelines(List<LayoutGuidelineInfo> guideLines, List<NodesDirectionInfo> orientInfoList)
        {
            List<LayoutArrowsInfo> arrowInfo = new List<LayoutArrowsInfo>();
            bool layoutByAlign = true;
            bool liskV = true;
            if (guideLines != null && guideLines.Count != 0)
            {
                foreach (LayoutGuidelineInfo line in guideLines)
                {
                    if (line.Direction == LayoutDirection.Down || line.Direction == LayoutDirection.Up)
                    {
                        layoutByAlign = false;
                    }
                    else
                    {
                        liskV = false;
                    }
                }
            }
            List<LayoutArrowsInfo> listgap = GetVerticalArrowInfo(orientInfoList);
            arrowInfo.AddRange(listgap);
            if (!liskV)
            {
                foreach (var item in listgap)
                {
                    item.Fixed = true;
                }
            }
            List<LayoutArrowsInfo> hgap = GetHorizonArrowInfo(orientInfoList);
            arrowInfo.AddRange(hgap);
            if (!layoutByAlign)
            {
                foreach (var item in hgap)
                {
                    item.Fixed = true;
                }
            }
            return arrowInfo;
        }

        /// <summary>
        /// Goes through the spacing targets. Horizontal targets move X and vertical targets move Y,
        /// each through the ref parameter. A target is skipped when it is Fixed and not already met
        /// exactly, or when it is ArrowTolerance or farther away. A met target is snapped to and
        /// its arrows are drawn.
        /// </summary>
        public void LocateNodebyNodeGaps(List<LayoutArrowsInfo> arrowsInfos, ref Point newLocation)
        {
            if (arrowsInfos.Count != 0)
            {
                foreach (var line in arrowsInfos)
                {
                    if (line != null)
                    {
                        //水平方向观察
                        if (line.Orient == Orientation.Horizontal)
                        {
                            if (line.Fixed && newLocation.X != line.IdealPosition)
                            {
                                continue;
                            }
                            if (Math.Abs(newLocation.X - line.IdealPosition) >= ArrowTolerance)
                            {
                                continue;
                            }
                            newLocation.X = line.IdealPosition;
                            var relateNodes = line.RelateNodes;
                            // The snap has already happened; arrows are drawn only when at least
                            // two related nodes exist.
                            if (relateNodes != null && relateNodes.Count >= 2)
                            {
                                // After sorting by X, the first entry is the leftmost related
                                // node.
                                relateNodes = relateNodes.OrderBy(node => node.Location.X).ToList();
                                // A centre target returns straight away after drawing, so later
                                // targets in the list are neither snapped nor drawn.
                                if (line.Type == ArrowType.Center)
                                {
                                    double arrowY = GetArrowY(relateNodes[0], relateNodes[1]);

                                    List<Point> pCollects = new List<Point>();
                                    // The four points are the left neighbour's right edge, the
                                    // dragged node's left and right edges, and the right
                                    // neighbour's left edge. DrawArrowbyPointsX pairs them into
                                    // the two gaps around the dragged node.
                                    pCollects.Add(new Point(relateNodes[0].ContentRight, arrowY));
                                    pCollects.Add(new Point(line.IdealPosition, arrowY));
                                    pCollects.Add(new Point(line.IdealPosition + DraggingNode.ContentRect.Width, arrowY));
                                    pCollects.Add(new Point(relateNodes[1].Left, arrowY));
                                    DrawArrowbyPointsX(pCollects);
                                    return;
                                }
                                else
                                {
                                    // Only the first target of a one-sided group carries
                                    // NeedAddArrow, so the arrow from the dragged node to its
                                    // neighbours is drawn once.
                                    if (line.NeedAddArrow)
                                    {
                                        // If the stand nodes lie left of the ideal spot, the arrow
                                        // runs from the rightmost one to the dragged node's left
                                        // edge. Otherwise it runs from the leftmost one's left
                                        // edge to the dragged node's right edge.
                                        if (relateNodes[0].Location.X < line.IdealPosition)
                                        {
                                            ELLEDEX.MapLibrary.Node.MindBaseNode lastNode = relateNodes.Last();
                                            double arrowY = GetArrowY(lastNode, DraggingNode);
                                            DrawArrow(new Point(lastNode.ContentRight, arrowY),
                                                new Point(line.IdealPosition, arrowY));
                                        }
                                        else
                                        {
                                            ELLEDEX.MapLibrary.Node.MindBaseNode firstNode = relateNodes[0];
                                            double arrowY = GetArrowY(firstNode, DraggingNode);
                                            DrawArrow(new Point(firstNode.Left, arrowY), new Point(line.IdealPosition + DraggingNode.ContentRect.Width, arrowY));
                                        }
                                    }
                                    // One arrow per neighbouring pair of stand nodes shows the
                                    // repeated spacing that the dragged node now matches.
                                    for (int i = 1; i < relateNodes.Count; i++)
                                    {
                                        double arrowY = GetArrowY(relateNodes[i - 1], relateNodes[i]);
                                        Point pb = new Point(relateNodes[i - 1].ContentRight, arrowY);
                                        Point pe = new Point(relateNodes[i].Left, arrowY);
                                        DrawArrow(pb,  pe);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Vertical targets follow the same rules on Y, with arrows placed at
                            // an X from GetArrowX.
                            if (line.Fixed && newLocation.Y != line.IdealPosition)
                            {
                                continue;
                            }
                            if (Math.Abs(newLocation.Y - line.IdealPosition) >= ArrowTolerance)
                            {
                                continue;
                            }
                            newLocation.Y = line.IdealPosition;
                            var relateNodes = line.RelateNodes;
                            if (relateNodes != null && relateNodes.Count >= 2)
                            {
                                relateNodes = relateNodes.OrderBy(node => node.Location.Y).ToList();
                                if (line.Type == ArrowType.Center)
                                {
                                    double arrowX = GetArrowX(relateNodes[0], relateNodes[1]);

                                    List<Point> pCollects = new List<Point>();
                                    pCollects.Add(new Point(arrowX, relateNodes[0].ContentBottom));
                                    pCollects.Add(new Point(arrowX, line.IdealPosition));
                                    pCollects.Add(new Point(arrowX, line.IdealPosition + DraggingNode.ContentRect.Height));
                                    pCollects.Add(new Point(arrowX, relateNodes[1].Top));
                                    DrawArrowbyPointsY(pCollects);
                                    return;
                                }
                                else
                                {
                                    if (line.NeedAddArrow)
                                    {
                                        if (relateNodes[0].Location.Y < line.IdealPosition)
                                        {
                                            ELLEDEX.MapLibrary.Node.MindBaseNode lastNode = relateNodes.Last();
                                            double arrowY = GetArrowX(lastNode, DraggingNode);
                                            DrawArrow(new Point(arrowY, lastNode.ContentBottom), new Point(arrowY, line.IdealPosition));
                                        }
                                        else
                                        {
                                            ELLEDEX.MapLibrary.Node.MindBaseNode firstNode = relateNodes[0];
                                            double arrowY = GetArrowX(firstNode, DraggingNode);
                                            DrawArrow(new Point(arrowY, firstNode.Top), new Point(arrowY, line.IdealPosition + DraggingNode.ContentRect.Height));
                                        }
                                    }
                                    for (int i = 1; i < relateNodes.Count; i++)
                                    {
                                        double arrowY = GetArrowX(relateNodes[i - 1], relateNodes[i]);
                                        Point pb = new Point(arrowY, relateNodes[i - 1].ContentBottom);
                                        Point pe = new Point(arrowY, relateNodes[i].Top);
                                        DrawArrow(pb, pe);
                                    }
                                }

                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// X for a vertical spacing arrow. If the two right edges differ by more than 10 the
        /// midpoint is used, otherwise the larger edge, and ArrowOffSet is then added. For example,
        /// 300 and 340 give 335, while 300 and 305 give 320.
        /// </summary>
        public double GetArrowX(ELLEDEX.MapLibrary.Node.MindBaseNode node1, ELLEDEX.MapLibrary.Node.MindBaseNode node2)
        {
            double result = 0;
            double x1 = node1.ContentRight;
            double x2 = node2.ContentRight;
            if (Math.Abs(x1 - x2) > 10)
            {
                result = (x1 + x2) / 2;
            }
            else
            {
                result = Math.Max(x1, x2);
            }

            result += ArrowOffSet;

            return result;
        }

        /// <summary>
        /// Y for a horizontal spacing arrow, built from the two bottoms in the same way. For
        /// example, 400 and 460 give 445.
        /// </summary>
        public double GetArrowY(ELLEDEX.MapLibrary.Node.MindBaseNode node1, ELLEDEX.MapLibrary.Node.MindBaseNode node2)
        {
            double result = 0;
            double y1 = node1.ContentBottom;
            double y2 = node2.ContentBottom;
            if (Math.Abs(y1 - y2) > 10)
            {
                result = (y1 + y2) / 2;
            }
            else
            {
                result = Math.Max(y1, y2);
            }

            result += ArrowOffSet;

            return result;
        }

        /// <summary>
        /// Sorts the points by X and draws an arrow for each pair in turn: the first and second
        /// points, then the third and fourth, and so on. An empty or odd-sized list draws nothing.
        /// </summary>
        public void DrawArrowbyPointsX(List<Point> points)
        {
            points = points.OrderBy(p => p.X).ToList();
            int c = points.Count;
            if (c > 0 && c % 2 == 0)
            {
                for (int i = 0; i < c; i +=2)
                {
                    DrawArrow(points[i], points[i+1]);
                }
            }
        }

        /// <summary>
        /// Same pairing as DrawArrowbyPointsX, ordered by Y.
        /// </summary>
        public void DrawArrowbyPointsY(List<Point> points)
        {
            points = points.OrderBy(p => p.Y).ToList();
            int c = points.Count;
            if (c > 0 && c % 2 == 0)
            {
                for (int i = 0; i < c; i += 2)
                {
                    DrawArrow(points[i], points[i + 1]);
                }
            }
        }

        /// <summary>
        /// Renders a line from StartPoint to DragPoint in the mark colour and attaches the guide
        /// info. The mark is recorded in visuallines before it is added to the map's top layer, so
        /// RemoveVisuallines can find it.
        /// </summary>
        public void DrawGuideLine(LayoutGuidelineInfo guidLine)
        {
            VisualMark guidLineView = new VisualMark();
            Color deftcolor = (Color)ColorConverter.ConvertFromString(MarkColor);
            guidLineView.RenderGuidline(new SolidColorBrush(deftcolor), guidLine.StartPoint, guidLine.DragPoint);
            guidLineView.LayoutGuidelineInfo = guidLine;
            visuallines.Add(guidLineView);
            mindMapView.AddTopVisual(guidLineView);
        }

        /// <summary>
        /// Same as DrawGuideLine, but the mark is typed as an arrow and rendered from start to end.
        /// </summary>
        public void DrawArrow(Point start, Point end)
        {
            VisualMark guidLineView = new VisualMark();
            guidLineView.Type = MarkType.Arrow;
            Color deftcolor = (Color)ColorConverter.ConvertFromString(MarkColor);
            guidLineView.RenderArrow(new SolidColorBrush(deftcolor), start, end);
            visuallines.Add(guidLineView);
            mindMapView.AddTopVisual(guidLineView);
        }

        /// <summary>
        /// Builds vertical spacing targets from the up and down neighbour entries. Each entry gives
        /// a one-sided target that leaves the dragged node StandGap away from its nearest node.
        /// When both sides are present, a centre target is added as well. Only the targets tied for
        /// the smallest move are returned. StandGap is only assigned in GetNodesInOrient when at
        /// least two distinct back nodes exist.
        /// </summary>
        public List<LayoutArrowsInfo> GetVerticalArrowInfo(List<NodesDirectionInfo> orientInfoList)
        {
            List<LayoutArrowsInfo> arrowInfo = new List<LayoutArrowsInfo>();
            List<NodesDirectionInfo> vDDinfo = orientInfoList.FindAll(info => info.Direction == LayoutDirection.Down || info.Direction == LayoutDirection.Up);
            if (vDDinfo == null)
            {
                return arrowInfo;
            }
            LayoutArrowsInfo centerAlign = new LayoutArrowsInfo();
            centerAlign.Type = ArrowType.Center;
            centerAlign.Orient = Orientation.Vertical;
            foreach (var item in vDDinfo)
            {
                if (item != null)
                {
                    if (item.FrontNodes?.Count > 0)
                    {
                        ELLEDEX.MapLibrary.Node.MindBaseNode node = item.FrontNodes[0];
                        LayoutArrowsInfo oneSideArrow = new LayoutArrowsInfo();
                        oneSideArrow.RelateNodes = item.StandNodes;
                        oneSideArrow.Orient = Orientation.Vertical;
                        oneSideArrow.Type = ArrowType.OneSide;
                        //计算前后间距
                        if (item.Direction == LayoutDirection.Down)
                        {
                            double idlyb = node.Top - item.StandGap;
                            oneSideArrow.IdealPosition = idlyb - DraggingNode.ContentRect.Height;
                            oneSideArrow.NeedMoveValue = Math.Abs(DraggingNode.ContentBottom - idlyb);
                            centerAlign.RelateNodes.Add(node);
                        }
                        else
                        {
                            // Neighbour above: the dragged top should start StandGap below the
                            // nearest node's bottom.
                            double idlyb = node.ContentBottom + item.StandGap;
                            oneSideArrow.IdealPosition = idlyb;
                            oneSideArrow.NeedMoveValue = Math.Abs(DraggingNode.Top - idlyb);
                            centerAlign.RelateNodes.Add(node);
                        }
                        arrowInfo.Add(oneSideArrow);
                    }
                }
            }
            // Two related nodes means one above and one below, since each direction contributes at
            // most one entry. For example, a bottom at 200 and a top at 400 give a midpoint of
            // 300, so a node 60 tall gets an ideal top of 270.
            if (centerAlign.RelateNodes.Count == 2)
            {
                var list = centerAlign.RelateNodes.OrderBy(node => node.Top).ToList();
                //求取两个节点的中心
                double idly = (list[0].ContentBottom + list[1].Top) / 2;
                //计算与拖拽节点中心位置的距离
                centerAlign.IdealPosition = idly - DraggingNode.ContentRect.Height / 2;
                centerAlign.NeedMoveValue = Math.Abs((DraggingNode.Top + DraggingNode.ContentBottom) / 2 - idly);
                centerAlign.Type = ArrowType.Center;
                arrowInfo.Add(centerAlign);
            }
            if (arrowInfo.Count > 0)
            {
                arrowInfo = arrowInfo.OrderBy(info => info.NeedMoveValue).ToList();
                // Only targets tied for the smallest move survive. If none of them is a centre
                // target, the first is flagged so a single arrow links the dragged node to its
                // neighbours.
                arrowInfo = arrowInfo.FindAll(info => info.NeedMoveValue == arrowInfo[0].NeedMoveValue);
                if (arrowInfo.Find(info => info.Type == ArrowType.Center) == null)
                {
                    arrowInfo[0].NeedAddArrow = true;
                }
            }
            return arrowInfo;
        }

        /// <summary>
        /// Horizontal counterpart of GetVerticalArrowInfo, built from the left and right neighbour
        /// entries and moving X.
        /// </summary>
        public List<LayoutArrowsInfo> GetHorizonArrowInfo(List<NodesDirectionInfo> orientInfoList)
        {
            List<LayoutArrowsInfo> arrowInfo = new List<LayoutArrowsInfo>();
            List<NodesDirectionInfo> vDRLinfo = orientInfoList.FindAll(info => info.Direction == LayoutDirection.Right || info.Direction == LayoutDirection.Left);
            if (vDRLinfo == null)
            {
                return arrowInfo;
            }
            LayoutArrowsInfo centerAlign = new LayoutArrowsInfo();
            centerAlign.Type = ArrowType.Center;
            centerAlign.Orient = Orientation.Horizontal;
            foreach (var item in vDRLinfo)
            {
                if (item != null)
                {
                    if (item.FrontNodes?.Count > 0)
                    {
                        ELLEDEX.MapLibrary.Node.MindBaseNode node = item.FrontNodes[0];
                        LayoutArrowsInfo oneSideArrow = new LayoutArrowsInfo();
                        oneSideArrow.RelateNodes = item.StandNodes;
                        oneSideArrow.Orient = Orientation.Horizontal;
                        oneSideArrow.Type = ArrowType.OneSide;
                        //计算前后间距
                        if (item.Direction == LayoutDirection.Right)
                        {
                            double idlxb = node.Left - item.StandGap;
                            oneSideArrow.IdealPosition = idlxb - DraggingNode.ContentRect.Width;
                            oneSideArrow.NeedMoveValue = Math.Abs(DraggingNode.ContentRight - idlxb);
                            centerAlign.RelateNodes.Add(node);
                        }
                        else
                        {
                            // Neighbour on the left: the dragged left edge should start StandGap
                            // after that node's right edge.
                            double idlxb = node.ContentRight + item.StandGap;
                            oneSideArrow.IdealPosition = idlxb;
                            oneSideArrow.NeedMoveValue = Math.Abs(DraggingNode.Left - idlxb);
                            centerAlign.RelateNodes.Add(node);
                        }
                        arrowInfo.Add(oneSideArrow);
                    }
                }
            }
            // With a neighbour on each side, the target centres the dragged node in the gap
            // between them. For example, a right edge at 300 and a left edge at 500 with a node 80
            // wide give 400 − 40 = 360.
            if (centerAlign.RelateNodes.Count == 2)
            {
                var list = centerAlign.RelateNodes.OrderBy(node => node.Left).ToList();
                //求取两个节点的中心
                double idlx = (list[0].ContentRight + list[1].Left) / 2;
                //计算与拖拽节点中心位置的距离
                centerAlign.IdealPosition = idlx - DraggingNode.ContentRect.Width / 2;
                centerAlign.NeedMoveValue = Math.Abs((DraggingNode.Left + DraggingNode.ContentRight) / 2 - idlx);
                centerAlign.Type = ArrowType.Center;
                arrowInfo.Add(centerAlign);
            }
            if (arrowInfo.Count > 0)
            {
                // Same tie filter as the vertical case. A centre target among the survivors
                // suppresses the extra one-sided arrow.
                arrowInfo = arrowInfo.OrderBy(info => info.NeedMoveValue).ToList();
                arrowInfo = arrowInfo.FindAll(info => info.NeedMoveValue == arrowInfo[0].NeedMoveValue);
                if(arrowInfo.Find(info => info.Type == ArrowType.Center) == null)
                {
                    arrowInfo[0].NeedAddArrow = true;
                }
            }
            return arrowInfo;
        }

    }
}
