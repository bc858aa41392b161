/*
 * Computes the start and end points of the connector drawn from a node's parent to the node, using
 * the two nodes' ContentRect values. GetDrawLinePoint is the entry point: it first gets automatic
 * points from GetDrawLinePointAuto. In fixed layouts those points follow the layout direction; in
 * free layout they follow the node's side relative to its parent. In free layout the node model's
 * FrontLinePos and EndLinePos can then pin either end to a chosen edge midpoint. The side found by
 * GetDirectionInParent is stored on node.LayoutPosiUtil along the way, and flow-chart lines take
 * their ends from GetFlowLinePosPoint by the same edge-midpoint rule.
 */
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Constant.Enums; using ELLEDEX.Business.Model.Map; using ELLEDEX.Business.Model.Node; using ELLEDEX.Business.Model.Line;
using System;
using System.Windows;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// 线用到的工具类
    /// </summary>
    internal class LinePointUtils
    {
        /// <summary>
        /// 返回矩形中的中心点
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static Point Center(Rect rc) => MindBaseNode.MakePoint(rc.X + rc.Width / 2, rc.Y + rc.Height / 2);



        /// <summary>
        /// 返回节点的方向
        /// </summary>
        /// <param name="node"></param>
        /// <param name="firstLeftRight"></param>
        /// <returns></returns>
        internal static DirectionInParent GetDirectionInParent(MindBaseNode node, bool firstLeftRight = false)
        {
            // Callers must pass a node with a non-null ParentNode, because every branch below
            // reads nodeParent.ContentRect.
            MindBaseNode nodeParent = node.ParentNode;//父节点
            // Both branches test the same four separations in a different order, which only
            // matters when the node is clear of the parent on both axes. Example: parent at
            // (100,100) size 50x20 and node at (0,0) size 40x20: node right 40 < parent left 100
            // and node bottom 20 < parent top 100, so firstLeftRight gives Left and the default
            // gives Top.
            if (firstLeftRight)
            {
                if (node.ContentRect.Right < nodeParent.ContentRect.Left)//认为是左边
                    return DirectionInParent.Left;
                else if (node.ContentRect.Left > nodeParent.ContentRect.Right)
                    return DirectionInParent.Right;
                else if (node.ContentRect.Bottom < nodeParent.ContentRect.Top)
                    return DirectionInParent.Top;
                else if (node.ContentRect.Top > nodeParent.ContentRect.Bottom)
                    return DirectionInParent.Bottom;
            }
            else
            {
                if (node.ContentRect.Bottom < nodeParent.ContentRect.Top)//认为是上边
                    return DirectionInParent.Top;
                else if (node.ContentRect.Top > nodeParent.ContentRect.Bottom)
                    return DirectionInParent.Bottom;
                else if (node.ContentRect.Right < nodeParent.ContentRect.Left)
                    return DirectionInParent.Left;
                else if (node.ContentRect.Left > nodeParent.ContentRect.Right)
                    return DirectionInParent.Right;
            }
            // Reached when the rectangles overlap or touch on both axes, since every test uses a
            // strict < or >.
            return DirectionInParent.None;
        }

        #region 私有函数
        /// <summary>
        /// 返回节点的中心点作为节线的起始点和终点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <returns></returns>
        protected static bool GetDrawLinePointCenter(MindBaseNode node, ref Point Start, ref Point End)
        {
            // The line runs from the parent's center to the node's center, and the method always
            // returns true.
            MindBaseNode nodeParent = node.ParentNode;//父节点
            //节线的起始点是 父节点的中心点
            Start = Center(nodeParent.ContentRect);
            //节线的终点是节点的中心点
            End = Center(node.ContentRect);
            return true;
        }

        public static void LogNodeLine(MindBaseNode node, Point Start, Point End, string clsName = null, string funName = null)
        {
            // Blank names become "-" so the formatted text keeps its Class.Method() shape.
            if (string.IsNullOrEmpty(clsName))
                clsName = "-";
            if (string.IsNullOrEmpty(funName))
                funName = "-";
            string text = "";
            // This is an exact type check, so subclasses of MindNormalNode are not matched and
            // keep empty text.
            if (node.GetType() == typeof(MindNormalNode))
            {
                text = (node as MindNormalNode).Text;
                // Line breaks in the node text become spaces so the record stays on one line.
                text = text.Replace(Environment.NewLine, " ");
            }
            // Coordinates are cast to int, truncating toward zero, so 12.9 becomes 12.
            var info = string.Format("{0}.{1}(),node(\"{2}\"),StartPoint=[{3},{4}],EndPoint=[{5},{6}]",
                clsName, funName,
                text,
                (int)Start.X, (int)Start.Y,
                (int)End.X, (int)End.Y);
        }

        /// <summary>
        /// Appends both anchor positions in brackets: "GetDrawLinePoint" with Left and Bottom
        /// becomes "GetDrawLinePoint[Left,Bottom]".
        /// </summary>
        public static string GetLinePosString(string funName, PointInNodeType FrontLinePos, PointInNodeType EndLinePos)
        {
            funName += "[";
            funName += FrontLinePos.ToString();
            funName += ",";
            funName += EndLinePos.ToString();
            funName += "]";
            return funName;
        }

        /// <summary>
        /// 获取绘制线(节线)的起始点和终点
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="LayType">布局方式</param>
        /// <param name="LayInfo">布局信息</param>
        /// <param name="Start">节线的起始点</param>
        /// <param name="End">节线的结束点</param>
        /// <returns></returns>
        internal static bool GetDrawLinePoint(MindBaseNode node, LayoutType LayType, BaseLineInfo LayInfo, ref Point Start, ref Point End)
        {
            bool bLog = false;
            // Both points start at the origin and are filled by ref in the automatic calculation
            // before anything reads them.
            Point StartPoint = new Point(0, 0), EndPoint = new Point(0, 0);
            // This always runs first, so the automatic result stands for any end whose anchor is
            // None, and DirInParent on node.LayoutPosiUtil is refreshed.
            GetDrawLinePointAuto(node, LayType, LayInfo, ref StartPoint, ref EndPoint);//从新定位
            // Only free layout honours per-node anchors; fixed layouts keep the automatic points.
            if (node.Map.MapModel.isFreelayout)
            {
                // A pinned anchor is skipped when the line is center-to-center, so isCenter takes
                // precedence over FrontLinePos and EndLinePos.
                if (node.NodeModel.FrontLinePos != Constant.Enums.PointInNodeType.None && !LayInfo.isCenter)
                    StartPoint = GetDrawingLineStartPoint(node, node.NodeModel.FrontLinePos);
                if (node.NodeModel.EndLinePos != Constant.Enums.PointInNodeType.None && !LayInfo.isCenter)
                    EndPoint = GetDrawingLineEndPoint(node, node.NodeModel.EndLinePos);
                if (bLog)
                {
                    var funname = GetLinePosString("GetDrawLinePoint", node.NodeModel.FrontLinePos, node.NodeModel.EndLinePos);
                    LogNodeLine(node, StartPoint, EndPoint, "LinePointUtils", funname);
                }
            }
            // The results are copied to the ref parameters only at the end, and the method returns
            // true in every case.
            Start = StartPoint;
            End = EndPoint;
            return true;
        }
        /// <summary>
        /// 根据节点的方向(节点的左边,右边,上边,下边),返回节线的起始点和终点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="LayType"></param>
        /// <param name="LayInfo"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <returns></returns>
        protected static bool GetDrawLinePointAuto(MindBaseNode node, LayoutType LayType, BaseLineInfo LayInfo, ref Point Start, ref Point End)
        {
            bool bLog = false;
            // LayoutPosiUtil is created lazily because DirInParent is written to it below.
            if (node.LayoutPosiUtil == null)
                node.LayoutPosiUtil = new LayoutPostionUtil();
            // Fixed layouts clear DirInParent and take their points from the layout direction
            // rather than from the relative position of the rectangles.
            if (!node.Map.MapModel.isFreelayout)//如果不是自由布局模式
            {
                node.LayoutPosiUtil.DirInParent = DirectionInParent.None;
                //这个函数会得到起始点坐标和结束点坐标
                GetDrawingLineStartPointAndEndPoint(node, LayType, LayInfo, ref Start, ref End);
                if (bLog)
                    LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                return true;
            }
            // The Free line type tests left/right before top/bottom; all other line types test
            // top/bottom first.
            DirectionInParent dirInParent = GetDirectionInParent(node, LayInfo.lineType == MMLineType.Free);
            node.LayoutPosiUtil.DirInParent = dirInParent;
            // Center-to-center lines skip side selection entirely but still store dirInParent.
            if (LayInfo.isCenter)
            {
                bool b = GetDrawLinePointCenter(node, ref Start, ref End);//默认返回中心点
                if (bLog)
                    LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                return b;
            }
            MindBaseNode nodeParent = node.ParentNode;//父节点
            Point pParentCenter = Center(nodeParent.ContentRect);//父节点中心点
            Point pNodeCenter = Center(node.ContentRect);//节点的中心点
            // Each case joins the parent edge that faces the node to the node edge that faces the
            // parent, both at their midpoints. Example for Right: parent (0,0,100,40) and node
            // (200,10,60,20) give Start (100,20) and End (200,20).
            switch (dirInParent)
            {
                //节点的线以当前和父节点的位置为基础 判断起始和终点
                case DirectionInParent.Left://Start为父节点的左边缘中点
                    Start = MindBaseNode.MakePoint(nodeParent.ContentRect.Left, pParentCenter.Y);
                    End = MindBaseNode.MakePoint(node.ContentRect.Right, pNodeCenter.Y);
                    if (bLog)
                        LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                    return true;
                case DirectionInParent.Top:
                    Start = MindBaseNode.MakePoint(pParentCenter.X, nodeParent.ContentRect.Top);
                    End = MindBaseNode.MakePoint(pNodeCenter.X, node.ContentRect.Bottom);
                    if (bLog)
                        LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                    return true;
                case DirectionInParent.Right:
                    Start = MindBaseNode.MakePoint(nodeParent.ContentRect.Right, pParentCenter.Y);
                    End = MindBaseNode.MakePoint(node.ContentRect.Left, pNodeCenter.Y);
                    if (bLog)
                        LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                    return true;
                case DirectionInParent.Bottom:
                    Start = MindBaseNode.MakePoint(pParentCenter.X, nodeParent.ContentRect.Bottom);
                    End = MindBaseNode.MakePoint(pNodeCenter.X, node.ContentRect.Top);
                    if (bLog)
                        LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                    return true;
                // None, meaning the rectangles overlap, falls back to center-to-center.
                default:
                    bool b = GetDrawLinePointCenter(node, ref Start, ref End);//默认返回中心点
                    if (bLog)
                        LogNodeLine(node, Start, End, "LinePointUtils", "GetDrawLinePointAuto");
                    return b;
            }
        }

        /// <summary>
        /// The side is chosen by comparing only the rectangles' X origins (horizontal layout) or Y
        /// origins (otherwise). A node with the same origin as its parent therefore takes the else
        /// branch.
        /// </summary>
        protected static void GetDrawingLineStartPointAndEndPoint(MindBaseNode node, LayoutType LayType, BaseLineInfo LayInfo, ref Point startPoint, ref Point endPoint)
        {
            MindBaseNode nodeParent = node.ParentNode;//父节点
            // In horizontal layout a node further right is joined from the parent's right edge to
            // its own left edge; otherwise from the parent's left edge to its own right edge.
            // isCenter replaces both ends with rectangle centers.
            if (LayType == LayoutType.Horizental)
            {
                if (node.ContentRect.X > nodeParent.ContentRect.X)//在右边
                {
                    startPoint.X = (LayInfo.isCenter ? (nodeParent.ContentRect.Width / 2) : nodeParent.ContentRect.Width) + nodeParent.ContentRect.X;
                    startPoint.Y = nodeParent.ContentRect.Y + (nodeParent.ContentRect.Height / 2);
                    endPoint.X = node.ContentRect.X + (LayInfo.isCenter ? (node.ContentRect.Width / 2) : 0);
                    endPoint.Y = node.ContentRect.Y + node.ContentRect.Height / 2;
                }
                else
                {
                    startPoint.X = LayInfo.isCenter ? nodeParent.ContentRect.X + nodeParent.ContentRect.Width / 2 : nodeParent.ContentRect.X;
                    startPoint.Y = nodeParent.ContentRect.Y + nodeParent.ContentRect.Height / 2;
                    endPoint.X = node.ContentRect.X + (LayInfo.isCenter ? (node.ContentRect.Width / 2) : node.ContentRect.Width);
                    endPoint.Y = node.ContentRect.Y + (node.ContentRect.Height / 2);
                }
            }
            else
            {
                // In the other layouts a node below is joined from the parent's bottom to its own
                // top; otherwise from the parent's top to its own bottom, always at horizontal
                // midpoints.
                if (node.ContentRect.Y > nodeParent.ContentRect.Y)//在下边
                {
                    startPoint.Y = (LayInfo.isCenter ? (nodeParent.ContentRect.Height / 2) : nodeParent.ContentRect.Height) + nodeParent.ContentRect.Y;
                    startPoint.X = nodeParent.ContentRect.X + nodeParent.ContentRect.Width / 2;
                    endPoint.Y = node.ContentRect.Y + (LayInfo.isCenter ? (node.ContentRect.Height / 2) : 0);
                    endPoint.X = node.ContentRect.X + node.ContentRect.Width / 2;
                }
                else
                {
                    startPoint.Y = (LayInfo.isCenter ? nodeParent.ContentRect.Height / 2 : 0) + nodeParent.ContentRect.Y;
                    startPoint.X = nodeParent.ContentRect.X + nodeParent.ContentRect.Width / 2;
                    endPoint.Y = node.ContentRect.Y + (LayInfo.isCenter ? (node.ContentRect.Height / 2) : (node.ContentRect.Height));
                    endPoint.X = node.ContentRect.X + (node.ContentRect.Width / 2);
                }
            }
            //必须要取整，取一样的点画线
            startPoint = new Point(Math.Floor(startPoint.X), Math.Floor(startPoint.Y));
            // Example: parent (10,10,100,40.5) in horizontal layout with the node to its right
            // gives start (110,30.25), which is floored to (110,30).
            endPoint = new Point(Math.Floor(endPoint.X), Math.Floor(endPoint.Y));
        }

        /// <summary>
        /// 通过 FrontLinePos 方向枚举,返回父节点的某个方向的中点坐标值
        /// 
        /// 流程图功能中,返回相对节点的绝对坐标点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="FrontLinePos"></param>
        /// <returns></returns>
        public static Point GetDrawingLineStartPoint(MindBaseNode node, PointInNodeType FrontLinePos)
        {
            // A non-null ParentNode is required, since the point lies on the parent, not on the
            // node.
            MindBaseNode nodeParent = node.ParentNode;//父节点
            Point ParentCenter = LinePointUtils.Center(nodeParent.ContentRect);
            // (-1,-1) is returned when FrontLinePos is None or any value other than the four
            // sides.
            Point startPoint = new Point(-1, -1);
            if (FrontLinePos == PointInNodeType.Left)//指定在 左边
                startPoint = MindBaseNode.MakePoint(nodeParent.ContentRect.Left, ParentCenter.Y);
            else if (FrontLinePos == PointInNodeType.Top)//指定在 上边
                startPoint = MindBaseNode.MakePoint(ParentCenter.X, nodeParent.ContentRect.Top);
            else if (FrontLinePos == PointInNodeType.Right)//指定在右边
                startPoint = MindBaseNode.MakePoint(nodeParent.ContentRect.Right, ParentCenter.Y);
            else if (FrontLinePos == PointInNodeType.Bottom)
                startPoint = MindBaseNode.MakePoint(ParentCenter.X, nodeParent.ContentRect.Bottom);
            return startPoint;
        }

        /// <summary>
        /// 通过 EndLinePos 方向枚举,返回节点的某个方向的中点坐标值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="EndLinePos"></param>
        /// <returns></returns>
        public static Point GetDrawingLineEndPoint(MindBaseNode node, PointInNodeType EndLinePos)
        {
            Point nodeCenter = LinePointUtils.Center(node.ContentRect);
            // Uses the same edge-midpoint rule as GetFlowLinePosPoint, applied to the node itself;
            // unmatched values leave (-1,-1).
            Point endPoint = new Point(-1, -1);
            if (EndLinePos == PointInNodeType.Left)//指定在 左边
                endPoint = MindBaseNode.MakePoint(node.ContentRect.Left, nodeCenter.Y);
            else if (EndLinePos == PointInNodeType.Top)//指定在 上边
                endPoint = MindBaseNode.MakePoint(nodeCenter.X, node.ContentRect.Top);
            else if (EndLinePos == PointInNodeType.Right)//指定在右边
                endPoint = MindBaseNode.MakePoint(node.ContentRect.Right, nodeCenter.Y);
            else if (EndLinePos == PointInNodeType.Bottom)
                endPoint = MindBaseNode.MakePoint(nodeCenter.X, node.ContentRect.Bottom);
            return endPoint;
        }

        public static Point GetFlowLineStartPoint(MindLine line, PointInNodeType FrontLinePos)
        {
            // A flow line starts on the node it is attached to.
            return GetFlowLinePosPoint(line.AttachedNode, FrontLinePos);
        }
        public static Point GetFlowLineEndPoint(MindLine line, PointInNodeType EndLinePos)
        {
            // The end node is looked up through the attached node by the line's LineID, and its
            // anchor point is then taken.
            return GetFlowLinePosPoint(line.AttachedNode.GetFlowChartLineEndNode(line.LineID), EndLinePos);
        }

        /// <summary>
        /// 获取节点指定位置的绝对坐标
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static Point GetFlowLinePosPoint(MindBaseNode node, PointInNodeType nPos)
        {
            Point nodeCenter = LinePointUtils.Center(node.ContentRect);
            // Left, Top, Right and Bottom map to the midpoints of those edges; any other value
            // leaves the (-1,-1) default. Example: node (0,0,80,40) with Bottom gives (40,40).
            Point posPoint = new Point(-1, -1);
            if (nPos == PointInNodeType.Left)//指定在 左边
                posPoint = MindBaseNode.MakePoint(node.ContentRect.Left, nodeCenter.Y);
            else if (nPos == PointInNodeType.Top)//指定在 上边
                posPoint = MindBaseNode.MakePoint(nodeCenter.X, node.ContentRect.Top);
            else if (nPos == PointInNodeType.Right)//指定在右边
                posPoint = MindBaseNode.MakePoint(node.ContentRect.Right, nodeCenter.Y);
            else if (nPos == PointInNodeType.Bottom)
                posPoint = MindBaseNode.MakePoint(nodeCenter.X, node.ContentRect.Bottom);
            return posPoint;
        }
        #endregion
    }
}
