/*
 * Supplies the shared machinery that every mind-map layout strategy builds on. A factory picks the
 * concrete helper from the map's layout type, and recursive walks measure a branch, shift it, and
 * place its child and bracket nodes. Other members provide spacing and font defaults, navigation
 * to the nearest node in a direction, and drawing of parent-to-child connector lines. The
 * measuring methods share the minPosition and maxPosition fields as running accumulators, so each
 * public measurement resets them before walking the tree and reads them afterwards. Most walks
 * descend into children and bracket nodes only when ShouldConsiderChild allows it, which ties
 * folding, cut nodes and the LogicCountPage print mode to every traversal. Line drawing first
 * offers each line to the shared LineDrawList and falls back to the subclass hook
 * DrawLayoutConnetPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Documents;

using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Constant;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Abstract base for layout strategies: subclasses supply LayoutNodeAndSubnodes and the
    /// insertion-index lookup, and may override the virtual hooks for directions, brackets, gaps
    /// and line drawing.
    /// </summary>
    public abstract class BaseLayoutHelper
    {
        protected static float xFactorH = 0.6f;
        protected static float yFactorH = -0.02f;
        /// <summary>
        /// Weight of the Bezier control points in _DrawLineDataPoint; 0.5 puts each control point
        /// halfway between start and end along one axis.
        /// </summary>
        protected static float factor = 0.5f;
        /// <summary>
        /// Largest width-to-height ratio that needBiggerHeight accepts before GetFitNodeForSize
        /// widens the vertical gap under a node; it is also the divisor used to compute that wider
        /// gap.
        /// </summary>
        protected static double MaxDegress = 10;
        /// <summary>
        /// Holds the last size computed by GetTotalNeedsSizeForNode, GetRectForNodes or
        /// GetLayoutRectForBranch.
        /// </summary>
        protected Size totalSize;
        public NodeShapeManager ShapeManager;

        /// <summary>
        /// Passed into every LineDrawParas built here, so the line drawers know which layout they
        /// are drawing for.
        /// </summary>
        protected LayoutType LayType;
        protected MMLineType DefaultLineType;

        //缩放时候使用的屏幕尺寸
        private const double A4_Width = 827;
        private const double A4_Height = 1169;

        protected static bool RangeBracketNode = true;

        public static double CutRatio_Min = 0.9;
        /// <summary>
        /// Page ratio above which GetFitNodeForSize first looks for a large child to cut before
        /// choosing the node itself.
        /// </summary>
        public static double CurRatio_Max = 1.5;

        /// <summary>
        /// Page ratio at or above which GetFitNodeForSize starts choosing a node to cut.
        /// </summary>
        private const double CutRatio_Optimal = 1.3;

        /// <summary>
        /// Gap defaults grow with node rank: root 50, main 40 and normal 30 in both directions,
        /// with brackets at 30 horizontally. MainNodeMinYGap and BracketYGap are not assigned here,
        /// so they stay 0 until a caller sets them.
        /// </summary>
        public BaseLayoutHelper()
        {
            this.RootLabelTopGap = 10;
            this.RootLabelLeftGap = 10;

            this.MainLabelTopGap = 8;
            this.MainLabelLeftGap = 8;

            this.NormalLabelTopGap = 6;
            this.NormalLabelLeftGap = 6;

            this.NormalImageTopGap = 4;
            this.NormalImageLeftGap = 4;

            this.OutBorderWidth = 4;

            this.AddBtnSize = 15;
            this.BackBtnSize = 13;

            this.RootFontSize = 30;
            this.MainFontSize = 18;
            this.NormalFontSize = 14;
            this.BracketFontSize = 16;

            this.NodeXGap = 30;
            this.NodeYGap = 30;

            this.MainNodeXGap = 40;
            this.MainNodeYGap = 40;


            this.RootNodeXGap = 50;
            this.RootNodeYGap = 50;

            this.BracketXGap = 30;
        }

        public bool IsPrintMode
        {
            get;
            set;
        }

        /// <summary>
        /// Compared against PrintMode.LogicCountPage by ShouldConsiderChild and
        /// ShouldDrawConnetPath; in that mode folding no longer hides children.
        /// </summary>
        public int PrintMode
        {
            get;
            set;
        }

        public double RootLabelTopGap
        {
            get;
            set;
        }

        public double RootLabelLeftGap
        {
            get;
            set;
        }

        public double MainLabelTopGap
        {
            get;
            set;
        }

        public double MainLabelLeftGap
        {
            get;
            set;
        }
        public double NormalLabelTopGap
        {
            get;
            set;
        }
        public double NormalLabelLeftGap
        {
            get;
            set;
        }

        public double NormalImageTopGap
        {
            get;
            set;
        }
        public double NormalImageLeftGap
        {
            get;
            set;
        }
        public double OutBorderWidth
        {
            get;
            set;
        }
        public double AddBtnSize
        {
            get;
            set;
        }
        public double BackBtnSize
        {
            get;
            set;
        }
        public double RootFontSize
        {
            get;
            set;
        }
        public double BracketFontSize
        {
            get;
            set;
        }
        public double MainFontSize
        {
            get;
            set;
        }

        public double NormalFontSize
        {
            get;
            set;
        }
        public double NodeXGap
        {
            get;
            set;
        }
        public double NodeYGap
        {
            get;
            set;
        }
        public double RootNodeXGap
        {
            get;
            set;
        }
        public double RootNodeYGap
        {
            get;
            set;
        }
        public double MainNodeXGap
        {
            get;
            set;
        }
        public double MainNodeYGap
        {
            get;
            set;
        }
        /// <summary>
        /// Compact vertical gap that GetNodeYGap gives main nodes in Classical and Horizental
        /// layouts once there are three or more non-floating main nodes to space.
        /// </summary>
        public double MainNodeMinYGap
        {
            get;
            set;
        }
        public double BracketXGap
        {
            get;
            set;
        }
        public double BracketYGap
        {
            get;
            set;
        }

        /// <summary>
        /// Per-layout entry points: each subclass positions a branch from an origin and maps a
        /// mouse position to an insertion index.
        /// </summary>
        public abstract void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated);

        public abstract NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point currentPosition, Point sourcePosition);

        /// <summary>
        /// Running bounding-box accumulators filled by GetLayoutBorder. They start inverted (min at
        /// +infinity, max at -infinity) so the first node visited sets both, and every measuring
        /// method resets them to this state before walking.
        /// </summary>
        protected Point minPosition = new Point(Double.PositiveInfinity, Double.PositiveInfinity);
        protected Point maxPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);

        #region factory method
        /// <summary>
        /// Maps the model's layout type to a fresh helper. The two fishbone variants share one
        /// class and differ only by the -1 or 1 passed for left and right; any unlisted type falls
        /// back to the vertical helper.
        /// </summary>
        public static BaseLayoutHelper GetLayoutHelper(MapModel mapModel)
        {
            switch (mapModel.LayoutType)
            {
                case PageLayoutType.Vertical:
                    return new VerticalLayoutHelper();
                case PageLayoutType.Horizental:
                    return new HorizentalLayoutHelper();
                case PageLayoutType.Classical:
                    return new ClassicalLayoutHelper();
                case PageLayoutType.FishBone_left:
                    return new FishBoneLayoutHelper(-1);
                case PageLayoutType.FishBone_right:
                    return new FishBoneLayoutHelper(1);
                case PageLayoutType.Tree:
                    return new LayoutHelper.TreeLayoutHelper();
                default:
                    return new VerticalLayoutHelper();
            }
        }

        #endregion

        #region util method
        /// <summary>
        /// Null-safe check: a missing node, map or map model yields false instead of throwing.
        /// </summary>
        public static bool isFishBone(MindBaseNode node)
        {
            if (node == null)
                return false;

            if (node.Map == null)
                return false;

            if (node.Map.MapModel == null)
                return false;

            return isFishBone(node.Map.MapModel);
        }

        public static bool isFishBone(MapModel mapModel)
        {
            return isFishBone(mapModel.LayoutType);
        }

        public static bool isFishBone(PageLayoutType LayoutType)
        {
            if (LayoutType == PageLayoutType.FishBone_left)
                return true;
            if (LayoutType == PageLayoutType.FishBone_right)
                return true;
            return false;
        }

        /// <summary>
        /// Suggests where a new child should go relative to its parent. With a last-dragged child,
        /// the new one sits 10 units to its right on the same Y; otherwise it is centred under the
        /// parent, 45 units below its bottom edge. Example: a parent at (200,100), width 120,
        /// height 40, and a child width 80 give (200 + 20, 100 + 40 + 45) = (220,185). Returns null
        /// when the reference node has no stored relative position.
        /// </summary>
        public static Point? GetDefaultChildrenRelativePositionForNode(MindBaseNode node, MindBaseNode childNode)
        {
            Point locationPoint = new Point();

            MindBaseNode prevNode = null;

            // Runs first so LastDragChild is current before it is read.
            node.SetDefaultLastDragNode();

            if (node.LastDragChild != null)
            {
                prevNode = node.LastDragChild;
                if (prevNode.RelativePostion.HasValue)
                {
                    Point pt = prevNode.NodeModel.RelativeLocation.Value;

                    locationPoint = new Point(pt.X + prevNode.Width + 10,
                        pt.Y);
                }
                else
                {
                    return null;
                }

            }
            else
            {
                if (node.NodeModel.RelativeLocation.HasValue)
                {
                    Point pt = node.NodeModel.RelativeLocation.Value;

                    locationPoint = new Point(pt.X + (node.Width - childNode.Width) / 2,
                        pt.Y + node.Height + 45);
                }
                else
                {
                    return null;
                }
            }

            return locationPoint;
        }

        /// <summary>
        /// Decides whether a walk descends below this node. Cut nodes never expand. In the
        /// LogicCountPage print mode every other node expands even when folded; otherwise a node
        /// expands only if it has children and its model is not folded.
        /// </summary>
        protected static bool ShouldConsiderChild(MindBaseNode node)
        {
            if (node.NeedCut)
            {
                return false;
            }

            if (node.Map.LayoutHelper.PrintMode == Constant.Enums.PrintMode.LogicCountPage)
            {
                return true;
            }

            return (node.ChildNodes != null && node.ChildNodes.Count > 0 && !(node.NodeModel.IsFolded));
        }

        protected static Point centerOfRect(Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// 微调连线的位置，去掉细的斜线
        /// </summary>
        protected static void AccuratePathPoints(ref Point startPoint, ref Point endPoint, bool isVertical)
        {
            // Snaps a nearly straight connector to exactly straight. For a vertical line, an X
            // difference of at most 1 copies the start X into the end: start (100,20) and end
            // (100.6,80) give an end of (100,80). Horizontal lines get the same treatment on Y,
            // and only endPoint ever moves.
            if (isVertical)
            {
                if (Math.Abs(startPoint.X - endPoint.X) <= 1)
                {
                    endPoint = new Point(startPoint.X, endPoint.Y);
                }
            }
            else
            {
                if (Math.Abs(startPoint.Y - endPoint.Y) <= 1)
                {
                    endPoint = new Point(endPoint.X, startPoint.Y);
                }
            }
        }

        #endregion

        #region layout utils

        /// <summary>
        /// Resets the per-pass scratch data for a visible branch: fresh left and right borders, a
        /// refreshed line type and a DefaultPosition of (0,0). Children and bracket nodes are reset
        /// only where ShouldConsiderChild allows, so hidden subtrees keep their old data.
        /// </summary>
        protected virtual void InitData(MindBaseNode node)
        {
            if (node == null)
                return;

            // Created lazily so the later writes never meet null.
            if (node.LayoutPosiUtil == null)
                node.LayoutPosiUtil = new LayoutPostionUtil();

            node.LayoutPosiUtil.LeftBorder = LayoutBorder.NewBorder(false);
            node.LayoutPosiUtil.RightBorder = LayoutBorder.NewBorder(true);

            node.UpdateLineType();
            node.LayoutPosiUtil.DefaultPosition = new Point();
            if (ShouldConsiderChild(node))
            {
                foreach (var childNode in node.ChildNodes)
                {
                    InitData(childNode);
                }
                if (node.Brackets != null)
                {
                    foreach (var bracket in node.Brackets)
                    {
                        if (bracket.BracketNode != null)
                        {
                            InitData(bracket.BracketNode);
                        }
                    }
                }
            }
        }
        //get the total size for the specified branch
        public virtual Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            // The accumulators must be reset here because GetLayoutBorder only ever widens them.
            minPosition = new Point(Double.PositiveInfinity, Double.PositiveInfinity);
            maxPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);
            GetLayoutBorder(node);

            // Free and flowchart layouts keep positive leading space by counting a positive
            // minimum twice: min.X 20 and max.X 220 give 200 + 40 = 240, a 20-unit margin on both
            // sides. Other layouts measure tightly and record where the node sits inside the box:
            // DefaultPosition (0,0) with min (-150,-40) gives LeftTopOffset (150,40).
            if (this is FreeLayoutHelper || this is FlowChartLayoutHelper)
            {
                totalSize = new Size(maxPosition.X - minPosition.X + Math.Max(0, minPosition.X * 2), maxPosition.Y - minPosition.Y + Math.Max(0, minPosition.Y * 2));
            }
            else
            {
                totalSize = new Size(maxPosition.X - minPosition.X, maxPosition.Y - minPosition.Y);
                node.LayoutPosiUtil.LeftTopOffset = new Point(node.LayoutPosiUtil.DefaultPosition.X - minPosition.X, node.LayoutPosiUtil.DefaultPosition.Y - minPosition.Y);

            }

            return totalSize;
        }

        //get the total size of the multiple child nodes.
        protected Rect GetRectForNodes(List<MindBaseNode> nodes)
        {
            // Measures several sibling branches together as one rectangle in layout coordinates.
            minPosition = new Point(Double.PositiveInfinity, Double.PositiveInfinity);
            maxPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);

            foreach (var childNode in nodes)
            {
                GetLayoutBorder(childNode);
            }

            double width = maxPosition.X - minPosition.X;
            double height = maxPosition.Y - minPosition.Y;
            // With an empty list the accumulators keep their infinite start values and the width
            // is negative, so an empty Rect is returned and totalSize is left unchanged.
            if (width < 0 || height < 0)
            {
                return new Rect();
            }

            totalSize = new Size(width, height);
            return new Rect(minPosition.X, minPosition.Y, width, height);
        }

        /// <summary>
        /// Widens minPosition and maxPosition by this node's box, then recursively by those of its
        /// visible children and bracket nodes. With useRealLocation it uses the on-screen Location
        /// plus the end points of attached lines. Otherwise it uses the layout's DefaultPosition,
        /// or for a flowchart node its stored relative position.
        /// </summary>
        private void GetLayoutBorder(MindBaseNode node, bool useRealLocation = false)
        {
            Point pt = new Point();
            if (!useRealLocation && node.LayoutPosiUtil == null)
            {
                node.LayoutPosiUtil = new LayoutPostionUtil();
            }
            double currentMaxX = 0;
            double currentMinX = 0;
            double currentMaxY = 0;
            double currentMinY = 0;
            //需要将节点连线的触点计算在总大小之内
            if (useRealLocation)
            {
                // A flowchart root contributes no box of its own: min starts at MaxValue and max
                // at 0, so only its attached lines and that 0 can widen the bounds.
                if (node is FlowChartNode && node.ParentNode == null)
                {
                    currentMinX = double.MaxValue;
                    currentMinY = double.MaxValue;
                    currentMaxX = 0;
                    currentMaxY = 0;
                }
                else
                {
                    currentMinX = node.Location.X;
                    currentMaxX = node.Location.X + node.Width;
                    currentMinY = node.Location.Y;
                    currentMaxY = node.Location.Y + node.Height;
                }

                if (node.AttachLines != null)
                {
                    // Line end points are counted so connector tips fall inside the measured area;
                    // the +1 on the maxima gives each point at least one unit of extent.
                    foreach (var attachLine in node.AttachLines)
                    {
                        currentMinX = Math.Min(attachLine.StartPoint.X, currentMinX);
                        currentMinX = Math.Min(attachLine.EndPoint.X, currentMinX);
                        currentMaxX = Math.Max(attachLine.StartPoint.X + 1, currentMaxX);
                        currentMaxX = Math.Max(attachLine.EndPoint.X + 1, currentMaxX);
                        currentMinY = Math.Min(attachLine.StartPoint.Y, currentMinY);
                        currentMinY = Math.Min(attachLine.EndPoint.Y, currentMinY);
                        currentMaxY = Math.Max(attachLine.StartPoint.Y + 1, currentMaxY);
                        currentMaxY = Math.Max(attachLine.EndPoint.Y + 1, currentMaxY);

                    }
                }
            }
            else
            {
                if ((node.RelativePostion != null) && (node is FlowChartNode))
                {
                    // Measuring has a side effect here: RealPosition is overwritten from the
                    // relative position.
                    node.LayoutPosiUtil.RealPosition = node.RelativePostion.Value;
                    currentMinX = node.LayoutPosiUtil.RealPosition.X;
                    currentMaxX = node.LayoutPosiUtil.RealPosition.X + node.Width;
                    currentMinY = node.LayoutPosiUtil.RealPosition.Y;
                    currentMaxY = node.LayoutPosiUtil.RealPosition.Y + node.Height;
                }
                else
                {
                    pt = node.LayoutPosiUtil.DefaultPosition;
                    currentMinX = pt.X;
                    currentMaxX = pt.X + node.Width;
                    currentMinY = pt.Y;
                    currentMaxY = pt.Y + node.Height;
                }
            }

            if (currentMaxX > maxPosition.X)
                maxPosition.X = currentMaxX;


            if (currentMinX < minPosition.X)
                minPosition.X = currentMinX;

            if (currentMaxY > maxPosition.Y)
                maxPosition.Y = currentMaxY;


            if (currentMinY < minPosition.Y)
                minPosition.Y = currentMinY;

            // Visibility follows ShouldConsiderChild, so folded or cut subtrees stay outside the
            // measured box.
            if (ShouldConsiderChild(node))
            {
                foreach (MindBaseNode childNode in node.ChildNodes)
                {
                    GetLayoutBorder(childNode, useRealLocation);
                }
                if (node.Brackets != null)
                {
                    foreach (var bracket in node.Brackets)
                    {
                        if (bracket.BracketNode != null)
                        {
                            GetLayoutBorder(bracket.BracketNode, useRealLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the whole tree from the map root for the node closest to targetNode that lies
        /// in the given direction. Returns null when there is no target, no map root, or no node
        /// qualifies.
        /// </summary>
        public virtual MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            if (targetNode != null)
            {
                if (targetNode.Map?.RootNode is MindBaseNode sourceNode)
                {
                    var distance = double.MaxValue;
                    var result = FindNearestNode(targetNode, sourceNode, direction, ref distance);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search that shares one best distance through ref. Children are checked
        /// before the node itself, and a candidate wins only with a strictly smaller distance, so
        /// on a tie the first node found keeps the result. A subtree returns null when nothing in
        /// it beats the running best.
        /// </summary>
        protected MindBaseNode FindNearestNode(MindBaseNode targetNode, MindBaseNode sourceNode, Direction direction, ref double distance)
        {
            double selfDistance = DirectionDistanceBetweenNodes(targetNode, sourceNode, direction);
            MindBaseNode result = null;
            if (sourceNode.ChildNodes != null)
            {
                foreach (var child in sourceNode.ChildNodes)
                {
                    var tempNode = this.FindNearestNode(targetNode, child, direction, ref distance);
                    if (tempNode != null)
                        result = tempNode;
                }
            }
            if (selfDistance < distance)
            {
                result = sourceNode;
                distance = selfDistance;
            }
            return result;
        }

        /// <summary>
        /// Distance from the target's content centre to the nearest point of the source's content
        /// rectangle, or 0 when the centre lies inside it. Example: a rectangle spanning X 100..200
        /// and Y 0..50 with a centre at (250,80) gives dx 50, dy 30 and a distance of about 58.3.
        /// Each directional case first requires both of the source's edges on that axis to lie
        /// beyond the target's. Otherwise, and for the target itself, the result stays MaxValue, so
        /// that node can never be chosen.
        /// </summary>
        private double DirectionDistanceBetweenNodes(MindBaseNode targetNode, MindBaseNode sourceNode, Direction direction)
        {
            double result = double.MaxValue;
            if (targetNode == sourceNode)
            {
                return result;
            }
            var sourceRect = sourceNode.ContentRect;
            var targetPosition = MathUtils.Center(targetNode.ContentRect);
            switch (direction)
            {
                case Direction.Up:
                    if (sourceNode.ContentRect.Bottom < targetNode.ContentRect.Bottom && sourceNode.ContentRect.Top < targetNode.ContentRect.Top)
                    {
                        double dx = Math.Max(Math.Max(sourceRect.X - targetPosition.X, 0), targetPosition.X - sourceRect.Right);
                        double dy = Math.Max(Math.Max(sourceRect.Y - targetPosition.Y, 0), targetPosition.Y - sourceRect.Bottom);
                        result = Math.Sqrt(dx * dx + dy * dy);
                    }
                    break;
                case Direction.Down:
                    if (sourceNode.ContentRect.Top > targetNode.ContentRect.Top && sourceNode.ContentRect.Bottom > targetNode.ContentRect.Bottom)
                    {
                        double dx = Math.Max(Math.Max(sourceRect.X - targetPosition.X, 0), targetPosition.X - sourceRect.Right);
                        double dy = Math.Max(Math.Max(sourceRect.Y - targetPosition.Y, 0), targetPosition.Y - sourceRect.Bottom);
                        result = Math.Sqrt(dx * dx + dy * dy);
                    }
                    break;
                case Direction.Right:
                    if (sourceNode.ContentRect.Left > targetNode.ContentRect.Left && sourceNode.ContentRect.Right > targetNode.ContentRect.Right)
                    {
                        double dx = Math.Max(Math.Max(sourceRect.X - targetPosition.X, 0), targetPosition.X - sourceRect.Right);
                        double dy = Math.Max(Math.Max(sourceRect.Y - targetPosition.Y, 0), targetPosition.Y - sourceRect.Bottom);
                        result = Math.Sqrt(dx * dx + dy * dy);
                    }
                    break;
                case Direction.Left:
                    if (sourceNode.ContentRect.Right < targetNode.ContentRect.Right && sourceNode.ContentRect.Left < targetNode.ContentRect.Left)
                    {
                        double dx = Math.Max(Math.Max(sourceRect.X - targetPosition.X, 0), targetPosition.X - sourceRect.Right);
                        double dy = Math.Max(Math.Max(sourceRect.Y - targetPosition.Y, 0), targetPosition.Y - sourceRect.Bottom);
                        result = Math.Sqrt(dx * dx + dy * dy);
                    }
                    break;
                // AloadBranch and any unlisted direction apply no side filter.
                case Direction.AloadBranch:
                default:
                    {
                        double dx = Math.Max(Math.Max(sourceRect.X - targetPosition.X, 0), targetPosition.X - sourceRect.Right);
                        double dy = Math.Max(Math.Max(sourceRect.Y - targetPosition.Y, 0), targetPosition.Y - sourceRect.Bottom);
                        result = Math.Sqrt(dx * dx + dy * dy);
                    }
                    break;
            }
            return result;
        }

        //获取一个Branch的轮廓
        public Size GetLayoutRectForBranch(MindBaseNode node, bool useRealLocation = false)
        {
            // Same measurement as GetTotalNeedsSizeForNode, but useRealLocation can switch to
            // on-screen locations and attached lines. LeftTopOffset is still derived from
            // DefaultPosition in either mode.
            minPosition = new Point(Double.PositiveInfinity, Double.PositiveInfinity);
            maxPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);

            GetLayoutBorder(node, useRealLocation);

            if (this is FreeLayoutHelper || this is FlowChartLayoutHelper)
            {
                totalSize = new Size(maxPosition.X - minPosition.X + Math.Max(0, minPosition.X * 2), maxPosition.Y - minPosition.Y + Math.Max(0, minPosition.Y * 2));
            }
            else
            {
                totalSize = new Size(maxPosition.X - minPosition.X, maxPosition.Y - minPosition.Y);
                node.LayoutPosiUtil.LeftTopOffset = new Point(node.LayoutPosiUtil.DefaultPosition.X - minPosition.X, node.LayoutPosiUtil.DefaultPosition.Y - minPosition.Y);
            }

            return totalSize;
        }
        /* Use for print...
		 * */
        private static MindBaseNode CompareBiggerArea(MindBaseNode node1, MindBaseNode node2)
        {
            // Compares TotalNeedsSize areas; on a tie node2 wins.
            var area1 = node1.LayoutPosiUtil.TotalNeedsSize.Width * node1.LayoutPosiUtil.TotalNeedsSize.Height;
            var area2 = node2.LayoutPosiUtil.TotalNeedsSize.Width * node2.LayoutPosiUtil.TotalNeedsSize.Height;

            return area1 > area2 ? node1 : node2;
        }

        /// <summary>
        /// Reports whether the run from first to second is flatter than MaxDegress to 1. A zero
        /// height with a positive width divides to infinity and also counts as flatter.
        /// </summary>
        private static bool needBiggerHeight(Point first, Point second)
        {
            double width, height;
            width = second.X - first.X;
            height = second.Y - first.Y;
            if ((width / height) > MaxDegress)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Converts a size into A4 pages of 827 x 1169, taking the larger axis: 1654 x 500 gives
        /// max(2.0, 0.43) = 2.0.
        /// </summary>
        private static double getPageRatio(Size size)
        {
            return Math.Max(size.Width / A4_Width, size.Height / A4_Height);
        }

        /// <summary>
        /// Bottom-up measurement for print paging. It fills TotalNeedsSize, SubNeedsSize and Gap
        /// for each visible node, and through mostBigNode reports a node whose branch is too large
        /// for a page. Once any child reports one, the recursion stops and returns an empty Size
        /// with mostBigNode carried up unchanged, so callers check mostBigNode before trusting the
        /// size.
        /// </summary>
        public virtual Size GetFitNodeForSize(MindBaseNode node, out MindBaseNode mostBigNode)
        {
            mostBigNode = null;

            if (node == null)
            {
                return new Size();
            }

            double SW = node.Size.Width;
            double SH = node.Size.Height;

            if (node.LayoutPosiUtil == null)
                node.LayoutPosiUtil = new LayoutPostionUtil();

            var LP = node.LayoutPosiUtil;
            //默认为自己本身的大小...
            double width = 0;
            double height = 0;
            Size Size = new Size(0, 0);
            double areaWidth = SW;
            // Non-root nodes reserve their own width plus twice the horizontal gap: a normal node
            // 100 wide needs 100 + 2 x 30 = 160.
            double gap = GetNodeXGap(node) * 2;
            double heightGap = GetNodeYGap(node);
            double minHeightGap = heightGap;

            if (node.ParentNode != null)
                areaWidth = SW + gap;

            bool isFold = false;

            // While this node is being dragged outside free layout, the model's fold flag is used
            // instead of the node's current folded state.
            if (IgnoreChildLineLayout(node)) isFold = node.NodeModel.IsFolded; else isFold = node.Folded;

            // Children are measured unless the node is cut, or folded and not the root; the root
            // is measured even when folded.
            if ((node.ChildNodes.Count > 0) && !(isFold && node.ParentNode != null) && !node.NeedCut)
            {
                double currentMaxWidth = 0;
                //如果有子节点...
                foreach (var child in node.ChildNodes)
                {
                    if (child != null)
                    {
                        // mostBigNode is shared with the recursive call, so a non-null result
                        // there aborts this level too.
                        var layoutSize = GetFitNodeForSize(child, out mostBigNode);
                        if (mostBigNode != null)
                        {
                            return new Size();
                        }
                        width += layoutSize.Width;
                        // currentMaxWidth holds the tallest child height, because children sit
                        // side by side: their widths add up while their heights take the maximum.
                        currentMaxWidth = Math.Max(currentMaxWidth, layoutSize.Height);
                    }
                }
                if (node.ChildNodes.Count != 1)
                {
                    if (node.NodeModel.MapModel.LineType != MMLineType.fishbone_left)
                    {
                        // Example: areaWidth 100, children width 1000 and heightGap 30 compare
                        // (1000 - 100) / 2 = 450 against 30. Since 450 / 30 = 15 exceeds 10, the
                        // gap becomes 1000 / 2.5 / 10 = 40, steepening the connectors. This
                        // applies only with more than one child and when the map line type is not
                        // fishbone_left.
                        if (needBiggerHeight(new Point(areaWidth / 2, 0), new Point(width / 2, heightGap)))
                        {
                            heightGap = width / 2.5 / MaxDegress;
                        }
                    }
                }
                // Total height is the node's own height, then the gap, then the tallest child row.
                height = SH + (heightGap) + currentMaxWidth;
                LP.SubNeedsSize = new Size(width, currentMaxWidth);
            }
            else
            {
                width = SW;
                height = SH;
                LP.SubNeedsSize = new Size(0, 0);
            }

            Size.Width = Math.Max(width, areaWidth);
            Size.Height = height;
            LP.TotalNeedsSize = Size;
            LP.Gap = heightGap;


            // At 1.3 pages or more, a node already marked NeedCut hands the choice to its nearest
            // ancestor that is not cut, which can be null. Above 1.5 pages, the largest non-cut
            // child is chosen if it still fills more than 0.9 of a page, otherwise the node
            // itself. A leaf picks its parent and returns that parent's stored TotalNeedsSize, and
            // a root leaf picks nothing. Between 1.3 and 1.5 the node itself is chosen.
            double rate = getPageRatio(Size);
            if (rate >= BaseLayoutHelper.CutRatio_Optimal)
            {
                MindBaseNode temp = node;

                if (temp.NeedCut == true)
                {
                    while (temp != null && temp.NeedCut == true)
                    {
                        temp = temp.ParentNode;
                        mostBigNode = temp;
                    }
                    return Size;
                }
                else if (rate > BaseLayoutHelper.CurRatio_Max)
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        // The comparison starts from the first child even when that child is cut;
                        // later cut children are skipped.
                        MindBaseNode minnode = node.ChildNodes[0];
                        foreach (var child in node.ChildNodes)
                        {
                            if (!child.NeedCut)
                                minnode = CompareBiggerArea(minnode, child);
                        }
                        if (!minnode.NeedCut && getPageRatio(minnode.LayoutPosiUtil.TotalNeedsSize) > 0.9)
                        {
                            mostBigNode = minnode;
                            return Size;
                        }
                        else
                        {
                            mostBigNode = node;
                            return Size;
                        }
                    }
                    else if (node.ParentNode != null)
                    {
                        mostBigNode = node.ParentNode;
                        Size = mostBigNode.LayoutPosiUtil.TotalNeedsSize;
                        return Size;
                    }
                    else
                    {
                        mostBigNode = null;
                        return Size;
                    }
                }
                else
                {
                    mostBigNode = node;
                    return Size;
                }
            }
            else
                return Size;
        }
        #endregion

        #region layout method
        //set the real position of the child nodes.
        protected virtual void LayoutNodes(MindBaseNode node, Point origin)
        {
            // Places nodes top-down: each child is laid out against this node's current Location,
            // then the brackets are moved into place. The root always runs, so its children and
            // brackets are handled even when ShouldConsiderChild says no.
            if (ShouldConsiderChild(node) || node.ParentNode == null)
            {
                Point pos = new Point(node.Location.X, node.Location.Y);
                foreach (var child in node.ChildNodes)
                {
                    if (child != null)
                    {
                        LayoutNodes(child, pos);
                    }
                }
                LayoutBrackets(node, pos);
            }
        }

        //被子类覆盖
        public virtual Direction GetRelativeDirection(List<MindBaseNode> childs)
        {
            // The base layout reports no specific side; subclasses override the list form.
            return Direction.AloadBranch;
        }

        public virtual Direction GetRelativeDirection(MindBaseNode node)
        {
            // Wraps the node in a one-item list so only the list overload needs overriding.
            return GetRelativeDirection(new List<MindBaseNode> { node });
        }

        //被子类覆盖
        public virtual bool SupportBrackets()
        {
            // Brackets are allowed unless a subclass says otherwise.
            return true;
        }
        #endregion

        #region util methods
        //set the relative information...
        private void SetOffsetWithParent(MindBaseNode targetNode, MindBaseNode parentNode)
        {
            // Records the child's offset from its parent in layout coordinates: a child at
            // (130,80) under a parent at (100,50) stores (30,30).
            Point targetPoint = targetNode.LayoutPosiUtil.DefaultPosition;
            Point parentPoint = parentNode.LayoutPosiUtil.DefaultPosition;
            Point offsetPoint = new Point(targetPoint.X - parentPoint.X, targetPoint.Y - parentPoint.Y);

            targetNode.LayoutPosiUtil.offsetWithParent = offsetPoint;
        }

        protected void InitBracketsParentOffset(MindBaseNode node, bool forceInit = false)
        {
            // && binds tighter than ||, so this runs for a root that is not a bracket node, or for
            // any node when forceInit is set.
            if (node.ParentNode == null && !(node is MindBracketNode) || forceInit)
            {
                if (node.Brackets == null)
                {
                    return;
                }
                foreach (var bracket in node.Brackets)
                {
                    if (bracket.BracketNode != null)
                    {
                        MindBracketNode temp = bracket.BracketNode;
                        SetOffsetWithParent(temp, node);
                    }
                }
            }
        }
        /// <summary>
        /// Empty hook for subclasses that position brackets.
        /// </summary>
        protected virtual void PositionBrackets(MindBaseNode node)
        {

        }

        /// <summary>
        /// Moves each bracket rectangle from layout coordinates to the placed position by the
        /// difference between location and DefaultPosition. For example, location (500,300) with
        /// DefaultPosition (0,0) shifts every bracket by (500,300). Each bracket node is then laid
        /// out against the same location.
        /// </summary>
        protected void LayoutBrackets(MindBaseNode node, Point location)
        {
            if (node.Brackets != null && node.Brackets.Any())
            {
                Point offsetPoint = new Point(location.X - node.LayoutPosiUtil.DefaultPosition.X, location.Y - node.LayoutPosiUtil.DefaultPosition.Y);
                foreach (MindBracket bracket in node.Brackets)
                {
                    bracket.BasicRect = new Rect(bracket.BasicRect.X + offsetPoint.X, bracket.BasicRect.Y + offsetPoint.Y, bracket.BasicRect.Width, bracket.BasicRect.Height);
                    if (bracket.BracketNode != null)
                    {
                        LayoutNodes(bracket.BracketNode, location);
                    }
                }
            }
        }
        /// <summary>
        /// Bracket nodes are checked before the node type, and a node without a model gets the
        /// normal gap.
        /// </summary>
        public double GetNodeXGap(MindBaseNode mindBaseNode)
        {
            if (mindBaseNode is MindBracketNode)
                return BracketXGap;
            if (mindBaseNode.NodeModel != null)
            {
                if (mindBaseNode.NodeModel.NodeType == MMNodeType.Root)
                    return RootNodeXGap;
                else if (mindBaseNode.NodeModel.NodeType == MMNodeType.Main)
                    return MainNodeXGap;
                else
                    return NodeXGap;
            }
            else
                return NodeXGap;
        }

        /// <summary>
        /// Main nodes in Classical layout use MainNodeMinYGap once their own side of the root holds
        /// three or more non-floating main nodes, and the root gap otherwise. Horizental layout
        /// counts all non-floating root children instead. Other layouts give main nodes
        /// MainNodeYGap.
        /// </summary>
        public virtual double GetNodeYGap(MindBaseNode mindBaseNode)
        {
            if (mindBaseNode is MindBracketNode)
                return BracketYGap;
            if (mindBaseNode.NodeModel != null)
            {
                if (mindBaseNode.NodeModel.NodeType == MMNodeType.Root)
                    return RootNodeYGap;
                else if (mindBaseNode.NodeModel.NodeType == MMNodeType.Main)
                {
                    if (mindBaseNode.LayoutType == PageLayoutType.Classical)
                    {
                        MindBaseNode rootNode = mindBaseNode.GetRootNode();
                        if (rootNode.LeftChildren.Contains(mindBaseNode))
                        {
                            if (rootNode.LeftChildren.Where(x => x.NodeModel.isFloatingTheme == false).ToList().Count >= 3)
                            {
                                return MainNodeMinYGap;
                            }
                            else
                                return RootNodeYGap;
                        }
                        else
                        {
                            if (rootNode.RightChildren.Where(x => x.NodeModel.isFloatingTheme == false).ToList().Count >= 3)
                            {
                                return MainNodeMinYGap;
                            }
                            else
                                return RootNodeYGap;
                        }
                    }
                    else if (mindBaseNode.LayoutType == PageLayoutType.Horizental)
                    {
                        if (mindBaseNode.GetRootNode().ChildNodes.Where(x => x.NodeModel.isFloatingTheme == false).ToList().Count >= 3)
                        {
                            return MainNodeMinYGap;
                        }
                        else
                            return RootNodeYGap;
                    }
                    return MainNodeYGap;
                }
                else
                    return NodeYGap;
            }
            else
                return NodeYGap;
        }
        #endregion

        #region draw Line
        /// <summary>
        /// Offers the line to the shared LineDrawList first. Only when that returns false does
        /// DrawLayoutConnetPath run, and that method is empty in this base class.
        /// </summary>
        public virtual void DrawConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, double offsetX = 0, double offsetY = 0)
        {
            // 绘制逻辑被外置出去了
            LineDrawParas paras = new LineDrawParas(MindLine.NormalID, drawer, LayType, node.LineType);
            bool isCostom = LineDrawList.ShareInstance().DrawConnetPath(node, paras, lineColor, offsetX, offsetY);

            if (!isCostom)
            {
                DrawLayoutConnetPath(node, lineColor, drawer, node.LineType, offsetX, offsetY);
            }
        }
        protected virtual void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType, double offsetX = 0, double offsetY = 0)
        {

        }

        /// <summary>
        /// A node counts as dragging only when it has a map and appears in that map's
        /// DraggingNodes.
        /// </summary>
        protected static bool IsDraggingNode(MindBaseNode node)
        {
            if (node.Map == null || !node.Map.DraggingNodes.Contains(node))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only for a dragged node while free layout is disabled; the drawing code then skips
        /// that node's connector and the lines below it.
        /// </summary>
        public static bool IgnoreChildLineLayout(MindBaseNode node)
        {
            if (!IsDraggingNode(node) || FreeLayoutHelper.FreeLayoutEnable)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 内置一个绘制委托，根据不同的连线进行绘制
        /// </summary>
        /// <param name="line"></param>
        /// <param name="dc"></param>
        /// <param name="renderData"></param>
        public void DrawLine(MindLine line, DrawingContext dc, LineRenderData renderData)
        {
            // Lines attached to a node being dragged are left undrawn for the duration of the
            // drag.
            if (IgnoreChildLineLayout(line.AttachedNode))
            {
                return;
            }
            LineDrawParas paras = new LineDrawParas(line, dc, LayType);
            LineDrawList.ShareInstance().DrawLine(line, paras, renderData);
        }

        public LineDrawData LineData(MindLine line, Point startPoint, Point endPoint)
        {
            // Computes line geometry without drawing, since these parameters carry no
            // DrawingContext.
            LineDrawParas paras = new LineDrawParas(line, null, LayType);
            return LineDrawList.ShareInstance().LineData(line, paras, startPoint, endPoint);
        }



        /// <summary>
        /// 绘制一条连线
        /// </summary>
        /// <param name="node"></param>
        /// <param name="paras"></param>
        /// <param name="lineColor"></param>
        public static void _DrawConnetPath(MindBaseNode node, LineDrawParas paras, Brush lineColor, double offsetX = 0, double offsetY = 0)
        {
            // Static recursive drawer for every connector below node. Each recursive call has its
            // own try, so an exception in one child's subtree is logged and its siblings are still
            // drawn.
            try
            {
                if (node == null)
                {
                    return;
                }

                // A moving node returns before the recursion, so neither its own line nor any line
                // in its subtree is drawn.
                if (node.Moving)
                {
                    return;
                }

                //根节点不做连线
                if (node.ParentNode != null && !IgnoreChildLineLayout(node))
                {
                    Point startPoint = new Point(-1, -1), endPoint = new Point(-1, -1);

                    LinePointUtils.GetDrawLinePoint(node, paras.LayType, paras.LayInfo, ref startPoint, ref endPoint);
                    // Shifting by the negative offsets moves the drawing origin to (offsetX,
                    // offsetY).
                    startPoint.Offset(-offsetX, -offsetY);
                    endPoint.Offset(-offsetX, -offsetY);

                    // Always snapped as a vertical line here, whatever the layout.
                    AccuratePathPoints(ref startPoint, ref endPoint, true);

                    ConfigNodeLine(node, startPoint, endPoint, lineColor, paras);
                }

                #region  递归

                // The root's children are always visited; other nodes follow ShouldConsiderChild.
                if (ShouldConsiderChild(node) || node.ParentNode == null)
                {
                    if (!IgnoreChildLineLayout(node))
                    {
                        //递归画连线
                        foreach (var child in node.ChildNodes)
                        {
                            _DrawConnetPath(child, paras, lineColor, offsetX, offsetY);
                        }
                        //递归画括号连线

                        var brackets = node.Brackets;
                        if (brackets != null && brackets.Any())
                        {
                            foreach (var bracket in brackets)
                            {
                                _DrawConnetPath(bracket.BracketNode, paras, lineColor, offsetX, offsetY);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                Logger.LogException("绘制节点连线时出错-1！", e);
            }
        }

        /// <summary>
        /// Builds the path for one attached line: optional arrow caps first, then a single cubic
        /// Bezier from start to end.
        /// </summary>
        public static LineDrawData _DrawLineDataPoint(MindLine AttachLine, LineDrawParas paras,
            Point _startPoint, Point _endPoint, Brush lineColor = null)
        {
            MindBaseNode node = AttachLine.AttachedNode;
            MMLineType lineType = AttachLine.LineType;
            if (lineColor == null)
            {
                lineColor = AttachLine.LineColor;
            }

            //根节点不做连线
            Point startPoint = _startPoint, endPoint = _endPoint;

            // Arrow caps are drawn only when a drawer exists, the map has a root, and the node
            // type is not Branch. caps[0] belongs to the start point and caps[1] to the end.
            // DrawLineCap receives that point by ref, and the path is built from whatever value it
            // leaves there.
            if (node.Map != null && node.Map.RootNode != null && paras.drawer != null &&
                node.NodeModel.NodeType != MMNodeType.Branch)
            {
                double thickness = node.Map.GetLineThicknessIndexValue(node);
                LineCapType[] caps = node.Map.GetLineCaps(node);
                if (caps[0] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(thickness, node.ParentNode, node, lineColor, paras.drawer, lineType, endPoint, ref startPoint, true);
                }
                if (caps[1] == LineCapType.Arrow)
                {
                    NodeShapeManager.DrawLineCap(thickness, node.ParentNode, node, lineColor, paras.drawer, lineType, startPoint, ref endPoint, false);
                }
            }
            List<PathFigure> pathFigures = new List<PathFigure>();

            Point nextPoint = new Point(0, 0);
            Point priorPoint = new Point(0, 0);
            // Horizental layout puts the first control point halfway in X on the start's Y, and
            // the second on the end's X halfway in Y: start (0,0) and end (100,60) give (50,0) and
            // (100,30). Other layouts put the first on the start's X halfway in Y, and the second
            // halfway in X on the end's Y, giving (0,30) and (50,60).
            if (paras.LayType == LayoutType.Horizental)
            {
                nextPoint.X = startPoint.X - (startPoint.X - endPoint.X) * factor;
                nextPoint.Y = startPoint.Y;
                priorPoint.X = endPoint.X;
                priorPoint.Y = endPoint.Y + (startPoint.Y - endPoint.Y) * factor;
            }
            else
            {
                nextPoint.X = startPoint.X;
                nextPoint.Y = endPoint.Y + (startPoint.Y - endPoint.Y) * factor;
                priorPoint.X = endPoint.X - (endPoint.X - startPoint.X) * factor;
                priorPoint.Y = endPoint.Y;
            }

            BezierSegment bezierSegment = new BezierSegment(nextPoint, priorPoint, endPoint, true);

            List<BezierSegment> bezierSegments = new List<BezierSegment>();
            bezierSegments.Add(bezierSegment);
            // isFilled is false, so the figure is an open stroke.
            PathFigure pathFigure = new PathFigure(startPoint, bezierSegments, false);
            pathFigures.Add(pathFigure);

            return new LineDrawData()
            {
                startPoint = startPoint,
                endPoint = endPoint,
                pathFigures = pathFigures
            };
        }

        /// <summary>
        /// Whether a parent shows connectors to its children: never for null or cut nodes, and only
        /// if it has children. In print mode with LogicCountPage folding is ignored; otherwise the
        /// node must not be folded.
        /// </summary>
        private static bool ShouldDrawConnetPath(MindBaseNode node)
        {
            if (node == null)
            {
                return false;
            }
            if (node.NeedCut)
            {
                return false;
            }
            if (node.ChildNodes != null && node.ChildNodes.Count > 0)
            {
                if (node.Map.LayoutHelper.IsPrintMode && node.Map.LayoutHelper.PrintMode == Constant.Enums.PrintMode.LogicCountPage)
                {
                    return true;
                }

                if (!node.Folded)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the node's attached lines on first need, then updates the one matching
        /// paras.lineID with the new end points and renders it.
        /// </summary>
        protected static void ConfigNodeLine(MindBaseNode node, Point startPoint, Point endPoint,
            Brush lineColor, LineDrawParas paras)
        {
            // PrintConnectLine runs only while the parent is showing children and the node has no
            // lines yet, so repeated draws reuse the existing lines.
            if (ShouldDrawConnetPath(node.ParentNode) && node.AttachLines == null)
            {
                node.PrintConnectLine();
            }

            var attachLine = node.GetAttachLine(paras.lineID);
            if (attachLine != null)
            {
                var lineType = node.LineType;
                // A default line type is taken from the skin: Classical maps use
                // classicRootLineType and all others use rootNodelineType.
                if (node.LineType == MMLineType.MMDefaultLineType)
                {
                    if (node.Map.MapModel?.LayoutType == PageLayoutType.Classical)
                    {
                        lineType = (MMLineType)node.Map.Skin.classicRootLineType;
                    }
                    else
                    {
                        lineType = (MMLineType)node.Map.Skin.rootNodelineType;
                    }
                }
                attachLine.InitData(startPoint, endPoint, lineType, node.LayoutType);

                attachLine.Render();
            }
        }

        #endregion

        /// <summary>
        /// Shifts a visible branch's layout positions by offset, together with its bracket
        /// rectangles and bracket nodes. The parent moves before its children, so each
        /// SetOffsetWithParent sees both already shifted. Recursion stops at a folded or cut node,
        /// though that node's own position still moves.
        /// </summary>
        protected void moveOffset(MindBaseNode node, Vector offset)
        {
            node.LayoutPosiUtil.DefaultPosition = node.LayoutPosiUtil.DefaultPosition + offset;
            if (!ShouldConsiderChild(node))
                return;

            foreach (var child in node.ChildNodes)
            {
                moveOffset(child, offset);
                SetOffsetWithParent(child, node);
            }
            if (node.Brackets != null)
            {
                foreach (var bracket in node.Brackets)
                {
                    bracket.BasicRect = new Rect(bracket.BasicRect.Location + offset, bracket.BasicRect.Size);
                    if (bracket.BracketNode != null)
                    {
                        MindBracketNode bracketNode = bracket.BracketNode;
                        moveOffset(bracketNode, offset);
                        SetOffsetWithParent(bracketNode, node);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook for layouts that paint extra decoration onto the map.
        /// </summary>
        public virtual void DrawOnMap(DrawingContext dc, MindBaseNode rootNode)
        {

        }
    }
}
