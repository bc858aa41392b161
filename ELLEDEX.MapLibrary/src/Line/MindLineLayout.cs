/*
 * Works out the route of a flow-chart line between two nodes, or to free points where a node is
 * missing. GetNodeConnector resolves the start and end nodes from the line model, and
 * GetConnectorsOrderListByDistance pairs the side anchors of both ends into candidates sorted by
 * straight distance. GetFitConnector rescores the candidates with penalties and takes the
 * cheapest, and CalculateNodeConnector hands the winner to FindLineHelper for its route.
 * NodeConnector carries a candidate through these steps, and ConnectPoint is one anchor with the
 * side it leaves from.
 */
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Line
{
    public class MindLineLayout
    {
        //适配距离
        static double FitStraightDis = 50;//目标点方向，第一距离
        /// <summary>
        /// When the anchors differ by less than this on an axis they count as aligned on it, and
        /// GetFitConnector penalises an end side that faces across that alignment.
        /// </summary>
        static double LimitStraightDis = 15;//目标点方向，第二距离
        /// <summary>
        /// Added once per axis where the anchors sit closer than the width or height of their
        /// padded bounding box, so routes that have to double back cost more.
        /// </summary>
        static double FitPunishDis = 15;//不适配惩罚距离
        /// <summary>
        /// At 10000 this outweighs any ordinary distance, so an aligned candidate with a crossing
        /// end side loses to almost any other candidate.
        /// </summary>
        static double LimitPunishDis = 10000;//不适配出界惩罚距离

        /// <summary>
        /// Looks up the line model stored on the node under lineID and routes it with the node as
        /// its anchor node.
        /// </summary>
        public static NodeConnector GetNodeConnector(MindBaseNode startNode, int lineID, bool shouldFindBestWay = false)
        {
            var lineModel = startNode.GetFlowChartLineData(lineID);
            return GetNodeConnector(startNode, lineModel, shouldFindBestWay);
        }

        /// <summary>
        /// Routes a line between two nodes using a fresh default line model, so no stored sides or
        /// offsets take part. The chosen candidate is rebuilt as a new NodeConnector, which
        /// recomputes the straight distance and carries no source or target node. Returns an empty
        /// list when startNode is null, when no candidate exists or when an exception is caught.
        /// </summary>
        public static List<Point> TestGetLineKeyPoints(MindBaseNode startNode, MindBaseNode endNode)
        {
            List<Point> points = new List<Point>();
            try
            {
                if (startNode != null)
                {
                    FlowChartLineModel lineModel = new FlowChartLineModel();
                    var hasStartPos = lineModel.StartPosType != PointInNodeType.NULL && lineModel.EndPosType != PointInNodeType.NULL;
                    var hasOffset = lineModel.offSet != null && lineModel.offSet.Count > 0;
                    var listConn = GetConnectorsOrderListByDistance(startNode, endNode, lineModel);

                    if (listConn.Count > 0)
                    {
                        NodeConnector conn = listConn[0];
                        if (listConn.Count > 1)
                        {
                            conn = GetFitConnector(listConn);//计算更适合的连接方式
                        }
                        conn = new NodeConnector(conn.StartPoint, conn.EndPoint);
                        CalculateNodeConnector(conn);//计算路径点
                        // On a conflict the route is computed once more with Points and Constraint
                        // cleared, and that result is returned whatever its conflict state.
                        if (conn.IsConflict)
                        {
                            conn.Constraint = null;
                            conn.Points = null;
                            CalculateNodeConnector(conn);//重计算路线点
                        }
                        return conn.Points;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("获取线条路径失败", ex);
            }
            return points;
        }

        /// <summary>
        /// Builds the route for a stored line anchored at node. Returns null when no candidate pair
        /// exists or when an exception is caught and logged.
        /// </summary>
        public static NodeConnector GetNodeConnector(MindBaseNode node, FlowChartLineModel line, bool shouldFindBestWay = false)
        {
            try
            {
                NodeConnector conn = null;
                MindBaseNode startNode = null;
                MindBaseNode endNode = null;
                if (node != null)
                {
                    // A start side other than Default marks node as the start. The end node is
                    // looked up from the root by eID only when the end side is also not Default
                    // and eID is set. Otherwise node is the end and the start falls back to the
                    // stored fPoint.
                    if (line.StartPosType != PointInNodeType.Default)
                    {
                        startNode = node;
                        if (line.EndPosType != PointInNodeType.Default && !string.IsNullOrEmpty(line.eID))
                        {
                            endNode = node.GetRootNode().GetNodeByModelIdentifier(line.eID);
                        }
                    }
                    else
                    {
                        endNode = node;
                    }

                    // True only when both sides are concrete, neither NULL nor Default.
                    var hasStartPos = line.StartPosType != PointInNodeType.NULL && line.EndPosType != PointInNodeType.NULL && line.StartPosType != PointInNodeType.Default && line.EndPosType != PointInNodeType.Default;
                    var hasOffset = line.offSet != null && line.offSet.Count > 0;
                    var hasJumpHops = false;
                    // Offsets count as jump hops unless there are at least three entries and the
                    // first two equal the current start and end side values; a null offSet leaves
                    // the flag false.
                    if (line.offSet != null)
                    {
                        if (line.offSet.Count >= 3 && line.offSet[0] == (int)line.StartPosType && line.offSet[1] == (int)line.EndPosType)
                        {
                            hasJumpHops = false;
                        }
                        else
                        {
                            hasJumpHops = true;
                        }
                    }
                    var listConn = GetConnectorsOrderListByDistance(startNode, endNode, line);

                    if (listConn.Count > 0)
                    {
                        conn = listConn[0];
                        if (listConn.Count > 1)
                        {
                            conn = GetFitConnector(listConn);//计算更适合的连接方式
                        }
                        if (hasOffset)
                        {
                            // The stored offsets become the routing constraint of the chosen
                            // candidate before its route is computed.
                            conn.Constraint = line.LineOffset.offset;
                        }
                        // Conflict is read from conn.IsConflict right after this call.
                        CalculateNodeConnector(conn);//计算路径点
                        if (!conn.IsConflict)
                        {
                            return conn;
                        }
                        else
                        {
                            // && binds tighter than ||, so jump hops alone trigger the retry,
                            // while offsets without concrete sides also need shouldFindBestWay.
                            if(hasJumpHops || (hasOffset && !hasStartPos) && shouldFindBestWay)
                            {
                                // The retry runs with offSet null and shouldFindBestWay false, so
                                // hasJumpHops and hasOffset are both false there and it cannot
                                // recurse again.
                                line.offSet = null;
                                return GetNodeConnector(node, line);
                            }
                            else
                            {
                                return conn;
                            }
                        }
                        
                    }
                }
                else
                {
                    // With no node the line runs between the stored free points fPoint and ePoint,
                    // both with side NULL.
                    conn = new NodeConnector(new ConnectPoint(line.fPoint.X, line.fPoint.Y, PointInNodeType.NULL), new ConnectPoint(line.ePoint.X, line.ePoint.Y, PointInNodeType.NULL));
                    // Unlike the node branch, a non-null offSet sets the constraint even when it
                    // is empty.
                    if (line.offSet != null)
                    {
                        conn.Constraint = line.LineOffset.offset;
                    }

                    CalculateNodeConnector(conn);
                    return conn;

                }
            }
            catch (Exception ex)
            {
                Logger.LogException("获取线条路径失败", ex);
            }
            return null;
        }

        /// <summary>
        /// 计算NodeConnector
        /// </summary>
        /// <param name="conn"></param>
        private static void CalculateNodeConnector(NodeConnector conn)
        {
            // Callers read conn.Points and conn.IsConflict right after this call returns.
            FindLineHelper.GetRouteKeyPoint(conn);
        }
        /// <summary>
        /// 获取最佳连线
        /// </summary>
        /// <param name="connectors"></param>
        /// <returns></returns>
        private static NodeConnector GetFitConnector(List<NodeConnector> connectors)
        {
            // Each candidate's Distance is overwritten with its score, so the caller's connectors
            // keep the changed values although only a sorted copy is used here.
            foreach (var conn in connectors)
            {

                // 计算适配惩罚值
                double left = double.MaxValue, right = 0, top = double.MaxValue, bottom = 0;
                ConnectPoint startPoint = conn.StartPoint;
                ConnectPoint endPoint = conn.EndPoint;
                // The box around both anchors, each pushed outward on its own side, gives the
                // width and height the route needs. Example: start Right at (100,0) and end Left
                // at (200,0) give left 100, right 200, width 100 and height 0.
                GetEdgeByConnectPoint(startPoint, ref left, ref right, ref top, ref bottom);//获取起始点边界值
                GetEdgeByConnectPoint(endPoint, ref left, ref right, ref top, ref bottom);//获取结束点边界值
                var width = right - left;//入口点边界距离-宽
                var height = bottom - top;//出口点边界距离-高
                var disX = Math.Abs(startPoint.X - endPoint.X);//横向距离
                var disY = Math.Abs(startPoint.Y - endPoint.Y);//纵向距离
                var punishDis = conn.Distance;//惩罚值
                // Example: start Bottom at (100,0) and end Left at (105,200) have disX 5, so the
                // score is about 200 + 10000 and the smaller penalties are skipped.
                if (disX < LimitStraightDis)
                {//如果目标点在相邻左侧或右侧，则起始点方向不宜有拐点
                    if (endPoint.Type == PointInNodeType.Left || endPoint.Type == PointInNodeType.Right)
                    {
                        punishDis += LimitPunishDis;
                        conn.SetDistance(punishDis);
                        continue;
                    }
                }
                if (disY < LimitStraightDis)
                {
                    //如果目标点在相邻上方或下方，则起始点方向不宜有拐点
                    if (endPoint.Type == PointInNodeType.Top || endPoint.Type == PointInNodeType.Bottom)
                    {
                        punishDis += LimitPunishDis;
                        conn.SetDistance(punishDis);
                        continue;
                    }
                }

                // For the box example, disX 100 is not below width 100 and disY 0 is not below
                // height 0, so the score stays 100. With start Left at (100,0) and end Right at
                // (200,0) the box spans 50 to 250, so disX 100 is below width 200 and adds 15,
                // giving 115.
                if (disX < width)
                {//起始点和目标点之间的距离小于起始点边界，表示会绕远路
                    punishDis += FitPunishDis;
                }
                if (disY < height)
                {
                    punishDis += FitPunishDis;
                }
                conn.SetDistance(punishDis);
            }
            // OrderBy is stable, so equal scores keep the incoming order, which the caller has
            // already sorted by straight distance.
            connectors = connectors.OrderBy(s => s.Distance).ToList();
            return connectors[0];


        }
        /// <summary>
        /// 获取连接点到边界的距离
        /// </summary>
        /// <param name="point"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        private static void GetEdgeByConnectPoint(ConnectPoint point, ref double left, ref double right, ref double top, ref double bottom)
        {
            // Grows the box to take in the anchor, then stretches it FitStraightDis (50) past the
            // anchor on its outward side; a NULL side adds no stretch.
            left = Math.Min(point.X, left);
            right = Math.Max(point.X, right);
            top = Math.Min(point.Y, top);
            bottom = Math.Max(point.Y, bottom);

            switch (point.Type)
            {
                case PointInNodeType.Left:
                    left = Math.Min(point.X - FitStraightDis, left);
                    break;
                case PointInNodeType.Top:
                    top = Math.Min(point.Y - FitStraightDis, top);
                    break;
                case PointInNodeType.Right:
                    right = Math.Max(point.X + FitStraightDis, right);
                    break;
                case PointInNodeType.Bottom:
                    bottom = Math.Max(point.Y + FitStraightDis, bottom);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 获取node的连接成列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static List<ConnectPoint> GetConnectPointForNode(MindBaseNode node, PointInNodeType type)
        {
            List<ConnectPoint> connList = new List<ConnectPoint>();
            if (node != null)
            {
                //使用ContentRect,否则文字在节点外面时，连接线位置与节点产生偏移
                var r = node.ContentRect;
                // Anchors sit at the midpoints of the four sides of ContentRect.
                ConnectPoint left = new ConnectPoint(r.X, r.Y + r.Height / 2, PointInNodeType.Left);
                ConnectPoint top = new ConnectPoint(r.X + r.Width / 2, r.Y, PointInNodeType.Top);
                ConnectPoint right = new ConnectPoint(r.Right, r.Y + r.Height / 2, PointInNodeType.Right);
                ConnectPoint bottom = new ConnectPoint(r.X + r.Width / 2, r.Bottom, PointInNodeType.Bottom);
                // NULL offers all four sides in the order left, top, right, bottom, and a concrete
                // side offers only itself. Any other type, such as Default, leaves the list empty,
                // as does a null node, and so yields no candidates for that end.
                switch (type)
                {
                    case PointInNodeType.NULL:
                        connList = new List<ConnectPoint>() { left, top, right, bottom };
                        break;
                    case PointInNodeType.Left:
                        connList = new List<ConnectPoint>() { left };
                        break;
                    case PointInNodeType.Top:
                        connList = new List<ConnectPoint>() { top };
                        break;
                    case PointInNodeType.Right:
                        connList = new List<ConnectPoint>() { right };
                        break;
                    case PointInNodeType.Bottom:
                        connList = new List<ConnectPoint>() { bottom };
                        break;
                    default:
                        break;
                }

            }
            return connList;
        }
        /// <summary>
        /// 根据距离计算最短路径
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="endNode"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private static List<NodeConnector> GetConnectorsOrderListByDistance(MindBaseNode startNode, MindBaseNode endNode, FlowChartLineModel line)
        {
            List<ConnectPoint> lstStartPoint = new List<ConnectPoint>();
            List<ConnectPoint> lstEndPoint = new List<ConnectPoint>();
            List<NodeConnector> lstConn = new List<NodeConnector>();
            // With neither node present no candidates are built and the result is empty.
            if (startNode != null || endNode != null)
            {
                var startPosType = line.StartPosType;
                var endPosType = line.EndPosType;
                // With three or more saved offsets, a side still set to NULL takes its value from
                // the offsets' fPos or ePos.
                if (line.offSet != null && line.offSet.Count >= 3)
                {
                    if (startPosType == PointInNodeType.NULL)
                    {
                        startPosType = line.LineOffset.fPos;
                    }
                    if (endPosType == PointInNodeType.NULL)
                    {
                        endPosType = line.LineOffset.ePos;
                    }
                }
                if (startNode != null)
                {
                    lstStartPoint = GetConnectPointForNode(startNode, startPosType);//获取起始节点连接点列表
                }
                else
                {
                    // A missing start node contributes one free point from fPoint with side NULL;
                    // a missing end node does the same with ePoint.
                    lstStartPoint.Add(new ConnectPoint(line.fPoint.X, line.fPoint.Y, PointInNodeType.NULL));
                }
                if (endNode != null)
                {
                    lstEndPoint = GetConnectPointForNode(endNode, endPosType);//获取结束节点连接点列表
                }
                else
                {
                    lstEndPoint.Add(new ConnectPoint(line.ePoint.X, line.ePoint.Y, PointInNodeType.NULL));
                }

                // Every start anchor is paired with every end anchor, so two NULL sides give 4 × 4
                // = 16 candidates, each carrying both nodes.
                foreach (var start in lstStartPoint)
                {
                    foreach (var end in lstEndPoint)
                    {
                        var conn = new NodeConnector(start, end);
                        conn.SourceNode = startNode;
                        conn.TargetNode = endNode;
                        lstConn.Add(conn);
                    }
                }
                if (lstConn.Count > 1)
                {
                    // Shortest straight distance comes first.
                    lstConn = lstConn.OrderBy(s => s.Distance).ToList();//按距离得出最短路径
                }


            }
            return lstConn;
        }

    }
    /// <summary>
    /// One candidate route: two anchors, the nodes they belong to, and the route points once they
    /// are computed.
    /// </summary>
    public class NodeConnector
    {
        public ConnectPoint StartPoint { get; set; }
        public ConnectPoint EndPoint { get; set; }
        public List<Point> Points { get; set; }
        public MindBaseNode SourceNode { get; set; }
        public MindBaseNode TargetNode { get; set; }
        public PointInNodeType StartPointType => StartPoint.Type;//startnode 的 结束类型
        public PointInNodeType EndPointType => EndPoint.Type;//endnode 的 结束类型
        public bool IsCustom { get; set; }//是否自定义拐点
        /// <summary>
        /// Starts as the straight distance between the anchors; GetFitConnector replaces it with a
        /// penalty score through SetDistance.
        /// </summary>
        public double Distance { get; private set; }//距离
        public bool IsConflict { get; set; }//是否有碰撞
        public NodeConnector(ConnectPoint startPoint, ConnectPoint endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            // Example: anchors at (0,0) and (30,40) give 50.
            Distance = Math.Sqrt(Math.Pow((startPoint.X - endPoint.X), 2) + Math.Pow((startPoint.Y - endPoint.Y), 2));
        }

        public void SetDistance(double distance)
        {
            Distance = distance;
        }

        /// <summary>
        /// Lists only the ends that are nodes, so a free-point end is left out.
        /// </summary>
        public List<MindBaseNode> GetAllNodes()
        {
            var list = new List<MindBaseNode>();
            
            if (SourceNode != null)
            {
                list.Add(SourceNode);
            }
            if(TargetNode != null)
            {
                list.Add(TargetNode);
            }
            return list;
        }
        /// <summary>
        /// Falls back to the straight segment between the two anchors until route points exist.
        /// </summary>
        public List<Point> GetPoints()
        {
            if(Points != null)
            {
                return Points;
            }
            return new List<Point>() { StartPoint.ToPoint(), EndPoint.ToPoint() };
        }
        /// <summary>
        /// Unlike GetPoints, returns Points as it is, null included.
        /// </summary>
        public List<Point> GetBreakPoint()
        {
            return Points;
        }

        /// <summary>
        /// Offsets from the line model used as the routing constraint; GetNodeConnector sets it
        /// only when offsets are present.
        /// </summary>
        public List<int> Constraint { get; set; } = null;
    }

    /// <summary>
    /// 节点上的连接点
    /// </summary>
    public struct ConnectPoint
    {
        /// <summary>
        /// ConnectPoint is a value type, so each anchor copied into a connector is independent of
        /// the list it came from.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public PointInNodeType Type { get; set; }
        public ConnectPoint(double x, double y, PointInNodeType type)
        {
            X = x;
            Y = y;
            Type = type;
        }
        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// 出节点方向
        /// </summary>
        /// <returns></returns>
        public Vector GetDirectionVector()
        {
            // Unrecognised types keep (1,0); each listed side returns the vector pointing away from its side.
            Vector p = new Vector(1, 0);
            switch (Type)
            {
                case PointInNodeType.Left:
                    p = new Vector(-1, 0);
                    break;
                case PointInNodeType.Top:
                    p = new Vector(0, -1);

                    break;
                case PointInNodeType.Right:
                    p = new Vector(1, 0);
                    break;
                case PointInNodeType.Bottom:
                    p = new Vector(0, 1);
                    break;
                default:
                    break;
            }
            return p;

        }



    }

}
