/*
 * Routes line drawing to layout-specific routines. LineDrawList keeps one LineDraw per
 * PageLayoutType, each holding three delegates. Its DrawConnetPath, DrawLine and LineData methods
 * pick the entry by the node's or line's LayoutType and invoke the matching delegate.
 * LineDrawParas carries the drawing context, line id, layout and line kind into those delegates,
 * along with the line's catalogue entry from the BaseLineHelper singleton. LineDrawData holds the
 * geometry that a LineData delegate returns, and CorrectPTList can snap its point list to
 * horizontal and vertical segments.
 */
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    public class LineDrawParas
    {
        public readonly DrawingContext drawer;
        public readonly int lineID = -1;
        public readonly BaseLineInfo LayInfo;
        public readonly LayoutType LayType = LayoutType.Vertical; // 线条所在的节点的布局模式
        public readonly MMLineType lineType = MMLineType.NULL;
        public MindBaseNode startNode; // 开始节点
        /// <summary>
        /// Neither constructor sets this or startNode, so both stay null until a caller assigns
        /// them after construction.
        /// </summary>
        public FlowChartLineModel lineData { get; set; }

        /// <summary>
        /// LayInfo is looked up in the BaseLineHelper catalogue here and is null when getItem finds
        /// no entry for the given kind.
        /// </summary>
        public LineDrawParas(int _lineID, DrawingContext _drawer, LayoutType _LayType, MMLineType _lineType)
        {
            lineID = _lineID;
            drawer = _drawer;
            LayType = _LayType;
            lineType = _lineType;
            LayInfo = BaseLineHelper.ShareInstance().getItem(_lineType);
        }

        /// <summary>
        /// Forwards the line's own id and line kind, so the result matches the four-argument form
        /// called with those values.
        /// </summary>
        public LineDrawParas(MindLine line, DrawingContext _drawer, LayoutType _LayType) : this(line.LineID, _drawer, _LayType, line.LineType)
        {

        }
    }

    // 每种类型的图的连线的绘制方法都不一样
    public class LineDraw
    {
        /// <summary>
        /// Delegates for one layout. Draw takes a node, parameters, a brush and an x/y offset;
        /// Render draws a line from LineRenderData; LineData computes a LineDrawData from two
        /// points and a brush.
        /// </summary>
        public readonly PageLayoutType layoutType;
        public readonly Action<MindBaseNode, LineDrawParas, Brush, double, double> Draw;
        public readonly Action<MindLine, LineDrawParas, LineRenderData> Render;
        public readonly Func<MindLine, LineDrawParas, Point, Point, Brush, LineDrawData> LineData;

        public LineDraw(PageLayoutType layoutType, Action<MindBaseNode, LineDrawParas, Brush, double, double> Draw, Action<MindLine, LineDrawParas, LineRenderData> render, Func<MindLine, LineDrawParas, Point, Point, Brush, LineDrawData> lineData)
        {
            this.layoutType = layoutType;
            this.Draw = Draw;
            Render = render;
            LineData = lineData;
        }
    }
    // 绘制线条函数
    public class LineDrawList
    {
        private static LineDrawList uniqueInstance;
        /// <summary>
        /// Entries are searched in order and GetDraw returns the first match, so a second entry for
        /// a layout already listed would never be used.
        /// </summary>
        protected List<LineDraw> DrawList = new List<LineDraw>();
        private LineDrawList()
        {
            // Classical, FishBone and CommonMap share BaseLayoutHelper's connect-path routine, and
            // CommonMap also reuses the FishBone line and data routines, so those two layouts get
            // the same three delegates.
            DrawList.Add(new LineDraw(
                PageLayoutType.Vertical,
                VerticalLayoutHelper._DrawConnetPath,
                VerticalLayoutHelper._DrawLine,
                VerticalLayoutHelper._DrawLineDataPoint));
            DrawList.Add(new LineDraw(
                PageLayoutType.Classical,
                BaseLayoutHelper._DrawConnetPath,
                ClassicalLayoutHelper._DrawLine,
                ClassicalLayoutHelper._DrawLineDataPoint));
            DrawList.Add(new LineDraw(
                PageLayoutType.Table,
                HorizentalLayoutHelper._DrawConnetPath,
                HorizentalLayoutHelper._DrawLine,
                BaseLayoutHelper._DrawLineDataPoint));
            DrawList.Add(new LineDraw(
                PageLayoutType.FlowChart,
                FlowChartLayoutHelper._DrawConnetPath,
                FlowChartLayoutHelper._DrawLine,
                FlowChartLayoutHelper._DrawLineDataPoint));
            DrawList.Add(new LineDraw(
                PageLayoutType.FishBone,
                BaseLayoutHelper._DrawConnetPath,
                FishBoneLayoutHelper._DrawLine,
                FishBoneLayoutHelper._DrawLineDataPoint));
            DrawList.Add(new LineDraw(
                PageLayoutType.CommonMap,
                BaseLayoutHelper._DrawConnetPath,
                FishBoneLayoutHelper._DrawLine,
                FishBoneLayoutHelper._DrawLineDataPoint));
        }

        /// <summary>
        /// Linear search. A null result means no routine is registered for that PageLayoutType, and
        /// the public methods turn it into false or null.
        /// </summary>
        protected LineDraw GetDraw(PageLayoutType layoutType)
        {
            foreach (LineDraw d in DrawList)
            {
                if (d.layoutType == layoutType)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Same double-checked locking as in BaseLineHelper. The locker field is declared at the
        /// end of the class, but as a static field initializer it is set before the first static
        /// member access, so it is ready here.
        /// </summary>
        public static LineDrawList ShareInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new LineDrawList();
                    }
                }
            }
            return uniqueInstance;
        }
        /// <summary>
        /// Chooses the routine by the node's layout, while DrawLine and LineData use the line's
        /// layout. The boolean only reports whether a routine was found.
        /// </summary>
        public bool DrawConnetPath(MindBaseNode node, LineDrawParas paras, Brush lineColor, double offsetX = 0, double offsetY = 0)
        {
            LineDraw d = GetDraw(node.LayoutType);
            if (d == null) { return false; }
            d.Draw(node, paras, lineColor, offsetX, offsetY);
            return true;
        }
        public bool DrawLine(MindLine line, LineDrawParas paras, LineRenderData renderData)
        {
            LineDraw d = GetDraw(line.LayoutType);
            if (d == null) { return false; }
            d.Render(line, paras, renderData);
            return true;
        }
        // 返回连线数据
        public LineDrawData LineData(MindLine line, LineDrawParas paras, Point startPoint, Point endPoint)
        {
            LineDraw d = GetDraw(line.LayoutType);
            if (d == null) { return null; }
            // Passes null for the brush, so on this path the registered LineData routine receives
            // no colour.
            return d.LineData(line, paras, startPoint, endPoint, null);
        }
        private static readonly object locker = new object();
    }
    public class LineDrawData
    {
        // 强制将一条线的每一段调整在水平 or 垂直的直线
        public void CorrectPTList()
        {
            // Compares each point with the previous, already corrected point and moves it along
            // one axis, so the segment between them becomes axis-aligned; the first point never
            // moves. Example: prev (0,0) and next (3,10) give v = (-3,-10); since 3 < 10, X
            // becomes 0 and the point becomes (0,10). When both sides are equal the segment counts
            // as horizontal, so Y is snapped. With no list or fewer than two points, nothing is
            // changed.
            List<Point> ptList = this.ptList;
            if (ptList != null && ptList.Count >= 2)
            {
                Point prev = ptList[0];
                int pointCount = ptList.Count;
                for (int i = 1; i < pointCount; i++)
                {
                    Point temp = ptList[i];
                    Vector v = prev - temp;
                    if (Math.Abs(v.X) < Math.Abs(v.Y)) // 垂直
                    {
                        if (v.X != 0)
                        {
                            temp.X += v.X;
                            // Point is a value type, so the adjusted copy must be written back
                            // into the list for the change to take effect.
                            ptList[i] = temp;
                        }
                    }
                    else
                    {
                        if (v.Y != 0)
                        {
                            temp.Y += v.Y;
                            ptList[i] = temp;
                        }
                    }
                    // Using the corrected point as the next reference lets each snap build on the
                    // one before, which keeps consecutive segments joined.
                    prev = temp;
                }
            }
            else { ptList = null; }
        }

        public void dumpPtList(string strTitle)
        {
            // Logs each point's position in the list and its X and Y at debug level; nothing is
            // logged when ptList is null.
            if (ptList != null)
            {
                for (int i = 0; i < ptList.Count; i++)
                {
                    Logger.LogDebug(" .. .. .." + i + " " + ptList[i].X + " " + ptList[i].Y);
                }
            }
        }
        public Point startPoint;
        public PointInNodeType startPos;
        public Point endPoint;
        public PointInNodeType endPos;
        public Point startPointNoCap;
        public Point endPointNoCap;
        public List<PathFigure> pathFigures;
        public List<Point> ptList;
        /// <summary>
        /// Formats as the runtime type name, both points and both positions; GetType keeps a
        /// derived class's name in the output.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}([{1}]-->[{2}],{3}-->{4})", GetType().Name, startPoint, endPoint, startPos, endPos);
        }
    }
}
