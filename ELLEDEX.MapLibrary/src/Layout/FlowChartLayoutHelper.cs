/*
 * Lays out and draws a flowchart-style mind map. Position setup comes in two routes. InitData
 * fills in missing node positions from a vertical measure of the tree. InitNodesPosition packs
 * unplaced nodes into wrapped rows and centres them, together with already placed nodes, on a
 * given point. LayoutNodes then walks the tree from the root, centring an unplaced root on the map
 * and shifting its children's branches by the root's position. The drawing methods turn each
 * attached line's flowchart line model into a connector point list, add spear caps where
 * configured, and hand the result to LineDrawList or MindLine.Draw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure;
using Log = ELLEDEX.Infrastructure.Log;


namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// 流程图的布局
    /// </summary>
    public class FlowChartLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Static and shared by every instance: HGap is added between wrapped rows and WGap after
        /// each packed node in InitNodesPosition.
        /// </summary>
        static double HGap = 70;
        static double WGap = 70;
        /// <summary>
        /// LayType Vertical is passed into every LineDrawParas built by the drawing methods below.
        /// </summary>
        public FlowChartLayoutHelper() : base()
        {
            this.LayType = LayoutType.Vertical;
        }

        /// <summary>
        /// Positions are assigned through InitData before the base class measures, so the size
        /// reflects positions just filled in.
        /// </summary>
        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            CalculateRelativePosition(node);
            return base.GetTotalNeedsSizeForNode(node);
        }

        private void CalculateRelativePosition(MindBaseNode node)
        {
            // The catch rethrows the same exception, so any failure in InitData reaches the caller
            // unchanged.
            try
            {
                //给节点指定位置
                InitData(node);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// 根据NodeModel.RelativeLocation来初始化位置
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="centerPoint"></param>
        public static void InitNodesPosition(List<MindBaseNode> nodes, Point centerPoint)
        {
            // A null list returns without touching any node; an empty list runs both loops with
            // nothing to move.
            if (nodes == null)
            {
                return;
            }

            // Row packing state for nodes without a RelativeLocation: containWidth is the current
            // row's width including a trailing WGap, containHeight its tallest node,
            // containTotalHeight the top of the current row and containTotalWidth the widest
            // finished row.
            var containWidth = 0.0;
            var containHeight = 0.0;
            var containTotalHeight = 0.0;
            var containTotalWidth = 0.0;

            //最左的子节点的X
            var leftestNodeX = double.MaxValue;
            // Bounding box of nodes that already have a RelativeLocation; left and top start at
            // double.MaxValue so the first such node replaces them.
            var rightestNodeX = 0.0;
            var topestNodeY = double.MaxValue;
            var bottomestNodeY = 0.0;


            // These flags decide which of the two centring offsets is computed after the first
            // pass.
            var hasNewPosition = false;
            var hasRelivePostion = false;
            foreach (var node in nodes)
            {
                node.LayoutPosiUtil = new LayoutPostionUtil();
                node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
                node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
                node.LayoutPosiUtil.DefaultPosition = new Point(0, 0);

                if (!node.NodeModel.RelativeLocation.HasValue)
                {
                    hasNewPosition = true;

                    // A positive containWidth means the row already holds a node. The wrap test
                    // adds the new width without its WGap. Example with 900-wide, 100-high nodes:
                    // the first ends the row at 970, the second passes (1870 ≤ 2000) and ends it
                    // at 1940, and the third gives 2840 and starts a row at y = 100 + 70 = 170.
                    if (containWidth > 0) // 多行
                    {
                        var totalw = containWidth + node.Width;
                        if (totalw > 2000)
                        {
                            containTotalWidth = Math.Max(containTotalWidth, containWidth);

                            containTotalHeight += containHeight;
                            containWidth = node.Width;
                            containHeight = node.Height;

                            containTotalHeight += HGap;
                        }
                        else
                        {
                            containWidth += node.Width + WGap;
                            containHeight = Math.Max(containHeight, node.Height);
                        }

                    }
                    else // 新行
                    {
                        containWidth += node.Width + WGap;
                        containHeight = Math.Max(containHeight, node.Height);
                    }


                    // Because containWidth already includes the node and its WGap, the left edge
                    // is containWidth minus the width. In the example above the nodes land at x
                    // 70, 1040 and then 0 on the wrapped row.
                    node.DefaultPosition = new Point(containWidth - node.Width, containTotalHeight);

                }
                else
                {
                    hasRelivePostion = true;

                    // Placed nodes only widen the bounding box here; they are moved in the second
                    // pass.
                    var location = node.NodeModel.RelativeLocation.Value;
                    leftestNodeX = Math.Min(location.X, leftestNodeX);
                    rightestNodeX = Math.Max(location.X + node.Width, rightestNodeX);

                    topestNodeY = Math.Min(location.Y, topestNodeY);
                    bottomestNodeY = Math.Max(location.Y + node.Height, bottomestNodeY);
                }

            }

            // Closes the last row, which the wrap branch never adds to the totals.
            containTotalWidth = Math.Max(containTotalWidth, containWidth);
            containTotalHeight += containHeight;

            var dndNodesRect = new Rect();
            var dndNodesContainer = new Rect();

            var offsetNew = new Vector();
            var offsetRelative = new Vector();

            // Moves the packed block's centre onto centerPoint. For example, a 1940×100 block has
            // centre (970,50), so with centerPoint (1000,800) the offset is (30,750).
            if (hasNewPosition)
            {
                dndNodesRect = new Rect(new Point(), new Size(containTotalWidth, containTotalHeight));
                offsetNew = centerPoint - MathUtils.Center(dndNodesRect);

            }

            // Placed nodes are centred on the same point independently, so both groups share one
            // centre rather than being placed side by side.
            if (hasRelivePostion)
            {
                dndNodesContainer = new Rect(new Point(leftestNodeX, topestNodeY), new Point(rightestNodeX, bottomestNodeY));
                offsetRelative = centerPoint - MathUtils.Center(dndNodesContainer);
            }

            // The first pass never set RelativeLocation, so this test splits the nodes exactly as
            // before. Packed nodes get DefaultPosition plus offsetNew. Placed nodes are shifted
            // together with their line data, and RelativePostion is then copied from the model.
            foreach (var node in nodes)
            {
                node.LayoutPosiUtil = new LayoutPostionUtil();
                node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
                node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
                node.LayoutPosiUtil.DefaultPosition = new Point(0, 0);

                if (!node.NodeModel.RelativeLocation.HasValue)
                {
                    node.NodeModel.RelativeLocation = node.DefaultPosition + offsetNew;
                }
                else
                {
                    node.NodeModel.RelativeLocation = node.NodeModel.RelativeLocation.Value + offsetRelative;
                    node.NodeModel.UpdateLineDataOffset(offsetRelative);

                }
                node.RelativePostion = node.NodeModel.RelativeLocation;
            }
        }

        /// <summary>
        /// 确保改节点和它的子节点的相对位置都是合法的
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="centerPoint"></param>
        public static void InitAllNodesPosition(MindBaseNode rootNode, Point centerPoint)
        {
            // Requires a non-null rootNode. Only direct children without a RelativeLocation are
            // passed on, so only the row packing and its offset apply, and deeper descendants are
            // not touched.
            if (rootNode.ChildNodes != null)
            {
                var childNodes = rootNode.ChildNodes.FindAll(
                    s => !s.NodeModel.RelativeLocation.HasValue
                );

                if (childNodes != null && childNodes.Count > 0)
                {
                    InitNodesPosition(childNodes , centerPoint);
                }
            }
        }


        /// <summary>
        /// 初始化位置信息
        /// </summary>
        /// <param name="node">BaseNode.这里是map.RootNode,也就是中心主题</param>
        protected override void InitData(MindBaseNode node)
        {
            // A lone root with no parent and no children is pinned at (1000,800) in both the node
            // and its model. Otherwise topNode is first measured with a fresh
            // VerticalLayoutHelper, and then the positions of curNode's subtree are derived from
            // parent position plus offsetWithParent and saved.
            void defaultRelativePosition(MindBaseNode topNode, MindBaseNode curNode)
            {
                if (topNode.ParentNode == null && topNode.ChildNodes.Count == 0)
                {
                    var x = 1000;
                    var y = 800;

                    topNode.RelativePostion = new Point(x, y);
                    topNode.NodeModel.RelativeLocation = new Point(x, y);
                    topNode.SaveAllChildrenRelativePosition(true);
                    return;
                }

                new VerticalLayoutHelper().GetTotalNeedsSizeForNode(topNode);
                this.ConfigDefaultRelativePosition(curNode);
                curNode.SaveAllChildrenRelativePosition(true);
            }

            // Null returns at once, which also ends the recursion over children.
            if (node == null)
            {
                return;
            }
            // The layout helper state is reset before any position is read or derived for this
            // node.
            node.LayoutPosiUtil = new LayoutPostionUtil();
            node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
            node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);
            node.LayoutPosiUtil.DefaultPosition = new Point(0, 0);

            // Only nodes without a position get defaults. The parent, when present, is measured,
            // so the vertical layout covers this node and its siblings.
            if (!node.RelativePostion.HasValue)
            {
                MindBaseNode topNode = node;
                if (node.ParentNode != null)
                {
                    topNode = node.ParentNode;
                }
                defaultRelativePosition(topNode, node);
            }

            if (ShouldConsiderChild(node))
            {
                // Despite its name, hasAnyPosition stays true only when no child has a
                // RelativePostion; then the whole subtree gets defaults from this node before each
                // child is visited.
                bool hasAnyPosition = true;
                foreach (MindBaseNode child in node.ChildNodes)
                {
                    if (child.RelativePostion != null)
                    {
                        hasAnyPosition = false;
                        break;
                    }
                }

                if (hasAnyPosition)
                {
                    defaultRelativePosition(node, node);
                }

                foreach (MindBaseNode child in node.ChildNodes)
                {
                    InitData(child);
                }
            }
        }

        /// <summary>
        /// Pre-order recursion, so a parent positioned earlier in this walk supplies its children.
        /// A parentless node gets (0,0), and a child is set from its parent's position combined
        /// with offsetWithParent via Add, stored in both RelativePostion and LayoutPosiUtil. If the
        /// parent has no position, the child is left unset.
        /// </summary>
        private void ConfigDefaultRelativePosition(MindBaseNode node)
        {
            if (!node.RelativePostion.HasValue)
            {
                if (node.ParentNode == null)
                {
                    node.RelativePostion = new Point(0, 0);
                }
                else
                {
                    if (node.ParentNode.RelativePostion.HasValue)
                    {
                        Point parentPos = node.ParentNode.RelativePostion.Value;
                        node.RelativePostion = parentPos.Add(node.LayoutPosiUtil.offsetWithParent);
                        node.LayoutPosiUtil.RelativePosition = parentPos.Add(node.LayoutPosiUtil.offsetWithParent);
                    }
                }
            }

            if (ShouldConsiderChild(node))
            {
                foreach (MindBaseNode child in node.ChildNodes)
                {
                    this.ConfigDefaultRelativePosition(child);
                }
            }
        }
        /// <summary>
        /// Needs node.LayoutPosiUtil to be non-null, since offsetWithParent is written to it before
        /// LayoutNodes runs.
        /// </summary>
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated = false)
        {
            if (node == null)
            {
                return;
            }

            //确保这一步在开始的时候先做，因为到时候LayoutNode会基于DefaultPostion做偏差
            node.LayoutPosiUtil.offsetWithParent = new Point(0, 0);

            LayoutNodes(node, origin);
        }
        /// <summary>
        /// needSettingLocation is passed explicitly only from the root step below; recursive calls
        /// use the default false, so only the root's direct children are shifted.
        /// </summary>
        private void LayoutNodes(MindBaseNode node, Point origin, bool needSettingLocation = false)
        {
            MindMap map = node.Map;
            if (map == null)
            {
                return;
            }
            Point center = new Point(0, 0);
            // The root at origin (0,0) is centred using the base class totalSize. For example, a
            // 4000×3000 map with totalSize 1000×600 gives (1500,1200). This centre is applied only
            // when the model has no stored location.
            if (node.ParentNode == null && origin.X == 0 && origin.Y == 0)
            {
                double x = 0;
                double y = 0;
                x = (map.Width - totalSize.Width) / 2;
                y = (map.Height - totalSize.Height) / 2;
                center = new Point(x, y);

                if (!node.NodeModel.RelativeLocation.HasValue)
                {
                    needSettingLocation = true;
                    node.RelativePostion = center;
                }
            }

            // From here on, the node's own RelativePostion is the origin for its children; .Value
            // throws if no earlier step set a position.
            origin = node.RelativePostion.Value;
            node.DefaultPosition = new Point(0, 0);

            // The root's children are always walked, even when ShouldConsiderChild rejects the
            // root, and null children are skipped.
            if (ShouldConsiderChild(node) || node.ParentNode == null)
            {
                foreach (MindBaseNode child in node.ChildNodes)
                {
                    if (child == null)
                    {
                        continue;
                    }
                    child.FoldBtnPosition = FoldBtnPosition.Bottom;

                    // Children that already have a position are shifted by the root's position,
                    // passed as a Point offset, so their branch follows the centred root.
                    if (needSettingLocation)
                    {
                        if (child.RelativePostion.HasValue)
                        {
                            MoveNodeBranchWithOffset(child, origin);
                        }
                    }

                    LayoutNodes(child, origin);
                }
            }
        }

        /// <summary>
        /// Delegates to _DrawConnetPath with the normal line ID and the node's own LineType.
        /// </summary>
        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, this.LayType, node.LineType);
            _DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
        }

        /// <summary>
        /// Applies the same offset to the node and then recursively to every descendant that
        /// ShouldConsiderChild admits.
        /// </summary>
        public static void MoveNodeBranchWithOffset(MindBaseNode node, Point offset)
        {
            node.UpdateRelativePositionWithOffset(offset, false, 10);

            if (ShouldConsiderChild(node))
            {
                foreach (MindBaseNode child in node.ChildNodes)
                {
                    MoveNodeBranchWithOffset(child, offset);
                }
            }
        }


        /// <summary>
        /// This layout gives no insert index from a mouse position, so callers receive null.
        /// </summary>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point mousePosition, Point nodeOrPos)
        {
            return null;
        }

        /// <summary>
        /// First draws every attached line of each child that is not ignored, then the node's own
        /// attached lines, all through the shared LineDrawList. The nested catches rethrow
        /// unchanged.
        /// </summary>
        public override void DrawConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, double offsetX = 0, double offsetY = 0)
        {
            try
            {
                //绘制的结点也没有指出那一条分支的结点连线。但目前样式而言也没有什么影响。之后要修改的话再改
                foreach (MindBaseNode child in node.ChildNodes)
                {
                    if (!IgnoreChildLineLayout(child))
                    {
                        bool ignoreLine = IsDraggingNode(child);

                        foreach (MindLine AttachLine in child.AttachLines)
                        {
                            // The dragging state is stored on the line and later passed to
                            // MindLineLayout.GetNodeConnector in GenerateLineDrawData.
                            AttachLine.ConflictClearEnable = ignoreLine;
                            LineDrawParas paras = new LineDrawParas(AttachLine, drawer, this.LayType);
                            try
                            {
                                LineDrawList.ShareInstance().DrawConnetPath(child, paras, lineColor, offsetX, offsetY);
                            }
                            catch (Exception)
                            {

                                throw;
                            }
                        }
                    }
                }

                foreach (MindLine AttachLine in node.AttachLines)
                {
                    LineDrawParas paras = new LineDrawParas(AttachLine, drawer, this.LayType);
                    try
                    {
                        LineDrawList.ShareInstance().DrawConnetPath(node, paras, lineColor, offsetX, offsetY);
                    }
                    catch (Exception)
                    {

                        throw;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        public static void _DrawConnetPath(MindBaseNode node, LineDrawParas paras, Brush lineColor, double offsetX = 0, double offsetY = 0)
        {
            try
            {
                // Nothing is drawn for a null node or one that is currently moving.
                if (node == null)
                {
                    return;
                }

                if (node.Moving)
                {
                    return;
                }

                if (!IgnoreChildLineLayout(node))
                {
                    Point startPoint = new Point(-1, -1);
                    Point endPoint = new Point(-1, -1);
                    //注意目前对offsetX和Y是置了负数，所以统一使用偶下来绘制；影响helper
                    startPoint.Offset(-offsetX, -offsetX);
                    endPoint.Offset(-offsetX, -offsetX);

                    // The adjusted points are handed to ConfigNodeLine; any exception is logged
                    // here rather than rethrown, unlike in DrawConnetPath.
                    AccuratePathPoints(ref startPoint, ref endPoint, true);

                    ConfigNodeLine(node, startPoint, endPoint, lineColor, paras);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.LogException($"绘制节点连线时出错-1！", ex);
            }
        }

        protected static LineDrawData _DrawLineData(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            Brush dragLineColor = null;

            Point _startPoint = AttachLine.StartPoint;
            Point _endPoint = AttachLine.EndPoint;

            // Every mode except DropLine takes the endpoints from DragLine, and Selected
            // additionally uses the line's SelectColor.
            if (renderData.Mode != RenderMode.DropLine)
            {
                _startPoint = AttachLine.DragLine.StartPoint;
                _endPoint = AttachLine.DragLine.EndPoint;

                if (renderData.Mode == RenderMode.Selected)
                {
                    dragLineColor = AttachLine.SelectColor;
                }
            }


            // Copying flowLineData and StartNode into paras makes _DrawLineDataPoint use this
            // model rather than looking one up, and makes GetConnectorNode prefer this start node.
            if (renderData != null)
            {
                paras.lineData = renderData.flowLineData;
                paras.startNode = renderData.StartNode;
            }

            return _DrawLineDataPoint(AttachLine, paras, _startPoint, _endPoint, dragLineColor);
        }

        public static void _DrawLine(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            LineDrawData data = _DrawLineData(AttachLine, paras, renderData);
            // Nothing is drawn when no line model was found, because _DrawLineDataPoint then
            // returns null.
            if (data != null && data.ptList != null)
            {
                AttachLine.Draw(paras, data, renderData);
            }
        }

        public static LineDrawData _DrawLineDataPoint(MindLine AttachLine, LineDrawParas paras, Point _startPoint, Point _endPoint, Brush lineColor = null)
        {
            MindBaseNode node = AttachLine.AttachedNode;
            // A missing colour falls back to the line's own LineColor.
            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }

            FlowChartLineModel lineModel = null;
            if (paras.lineData != null)
            {
                lineModel = paras.lineData;
            }
            else
            {
                lineModel = node.GetFlowChartLineData(paras.lineID);

                // Only a model fetched from the node has its free-position endpoints (fPos or ePos
                // equal to Position) shifted by FreeLayoutHelper.OffSet; a model supplied through
                // paras is used as given.
                if (lineModel != null)
                {
                    if (lineModel.fPos == (int)PointInNodeType.Position)
                    {
                        lineModel.fPoint = new Point(lineModel.fPoint.X + FreeLayoutHelper.OffSet.X, lineModel.fPoint.Y + FreeLayoutHelper.OffSet.Y);
                    }
                    if (lineModel.ePos == (int)PointInNodeType.Position)
                    {
                        lineModel.ePoint = new Point(lineModel.ePoint.X + FreeLayoutHelper.OffSet.X, lineModel.ePoint.Y + FreeLayoutHelper.OffSet.Y);
                    }
                }
            }

            if (lineModel == null)
            {
                return null;
            }

            return GenerateLineDrawData(AttachLine, paras, lineModel, lineColor);
        }

        /// <summary>
        /// Picks the node the connector is built from. For a root-attached line, this is the
        /// supplied start node or else the node whose identifier matches eID. For any other line, a
        /// root start node is replaced by the eID node, any other start node is used as given, and
        /// with no start node the attached node is used.
        /// </summary>
        private static MindBaseNode GetConnectorNode(MindLine AttachLine, LineDrawParas paras, FlowChartLineModel lineModel)
        {
            if (AttachLine.AttachedNode.IsRootNode())
            {
                if (paras.startNode != null)
                {
                    return paras.startNode;
                }
                return AttachLine.AttachedNode.GetRootNode().GetNodeByModelIdentifier(lineModel.eID);
            }
            else
            {
                if (paras.startNode != null)
                {
                    if (paras.startNode.IsRootNode())
                    {
                        return AttachLine.AttachedNode.GetRootNode().GetNodeByModelIdentifier(lineModel.eID);
                    }
                    return paras.startNode;
                }
                return AttachLine.AttachedNode;
            }
        }

        private static LineDrawData GenerateLineDrawData(MindLine AttachLine, LineDrawParas paras, FlowChartLineModel lineModel, Brush lineColor = null)
        {
            MindBaseNode node = AttachLine.AttachedNode;
            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }
            var rootNode = node.GetRootNode();
            var childNode = rootNode.GetNodeByModelIdentifier(lineModel.eID);
            List<int> offset = lineModel.offSet;
            // ptList below holds the connector's own Points list, so writing its ends also changes
            // the connector's points.
            NodeConnector connetor = MindLineLayout.GetNodeConnector(GetConnectorNode(AttachLine, paras, lineModel), lineModel, AttachLine.ConflictClearEnable);

            var start = connetor.Points[0];
            var end = connetor.Points[connetor.Points.Count - 1];

            var data = new LineDrawData();
            data.startPointNoCap = start;
            data.startPos = connetor.StartPoint.Type;
            data.endPointNoCap = end;
            data.endPos = connetor.EndPoint.Type;
            data.ptList = connetor.Points;
            // Stored offsets are cleared when the connector came back without constraints.
            if (offset != null && offset.Count > 0)
            {
                if (connetor.Constraint == null || connetor.Constraint.Count == 0)
                {
                    AttachLine.ClearOffset(true);
                }
            }

            // Caps are drawn only with a drawer and a map that has a root node. Each cap branch
            // needs at least two points to take a segment angle.
            if (node.Map != null && node.Map.RootNode != null)
            {
                if (paras.drawer != null)
                {
                    var thickness = node.Map.GetLineThicknessIndexValue(node, AttachLine);
                    var capType = node.Map.GetLineCaps(node, AttachLine);

                    // capType[1] is the end cap: its angle comes from the last segment, and
                    // drawing it may move end through ref.
                    if (capType[1] == LineCapType.Spear)
                    {
                        var index = data.ptList.Count - 1;
                        int angle = (int)MathUtils.Angle(Point.Subtract(data.ptList[index], data.ptList[index - 1]));

                        //修正 StartEndPoint
                        NodeShapeManager.DrawFlowChartLineCap(thickness, lineColor, paras.drawer, start, ref end, angle);
                    }
                    // capType[0] is the start cap: its angle comes from the first segment
                    // reversed, so it points out of the start, and start may be moved.
                    if (capType[0] == LineCapType.Spear)
                    {
                        int angle = (int)MathUtils.Angle(Point.Subtract(data.ptList[0], data.ptList[1]));
                        NodeShapeManager.DrawFlowChartLineCap(thickness, lineColor, paras.drawer, end, ref start, angle);
                    }
                }
            }
            // The possibly moved cap points are written back before CorrectPTList runs, and they
            // also become the final startPoint and endPoint.
            data.ptList[0] = start;
            data.ptList[data.ptList.Count - 1] = end;

            //Correct
            data.CorrectPTList();
            data.startPoint = start;
            data.endPoint = end;

            return data;
        }

        /// <summary>
        /// This layout reports no fixed direction for any set of children.
        /// </summary>
        public override Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            return Direction.AUTO;
        }
    }
}
