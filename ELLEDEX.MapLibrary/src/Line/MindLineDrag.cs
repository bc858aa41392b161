/*
 * Handles dragging one end of a selected mind-map line onto one of the four side points (left,
 * top, right, bottom) of its attached node. DragStart builds the candidate side points through the
 * base UpdatePointInNode, which calls the GetPointInNode override here once per side. Each
 * DragMove then stores the candidate nearest the pointer in Nearest, moves the selected end to the
 * pointer and re-renders the line. _DrawCapPoint reads Nearest to place the selected end's marker,
 * so it relies on a DragMove having set Nearest first.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Layout.Utils;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Line
{
    public class MindLineDrag : MindLineDragBase
    {
        public MindLineDrag(MindLine line) : base(line)
        {
        }

        /// <summary>
        /// Squared distances are compared, so no square root is needed. The strict &lt; keeps the
        /// earlier side on ties, in Left, Top, Right, Bottom order. Entry i is labeled with
        /// ListTypeInNode[i]. Example: with pt (10,0), Left at (0,0) scores 100 and Top at (5,-5)
        /// scores 50, so Top wins. An empty list returns point (0,0) with type 0.
        /// </summary>
        public override NearestPointInNode GetNearestPointInNode(Point pt)
        {
            Point ptInNode;
            NearestPointInNode nearest = new NearestPointInNode();
            double dist = Double.MaxValue;
            double value = 0;
            for (int i = 0; i < ListPointInNode.Count; i++)
            {
                // A side equal to ExcludeTypeInNode is never a candidate; UpdatePointInNode resets
                // that field to 0.
                if (ListTypeInNode[i] == ExcludeTypeInNode)
                {
                    continue;
                }

                ptInNode = ListPointInNode[i].ptInNode;
                value = (ptInNode - pt).LengthSquared;
                if (value < dist)
                {
                    dist = value;
                    nearest.ptInNode = ptInNode;
                    nearest.typeInNode = ListTypeInNode[i];
                }
            }
            return nearest;
        }

        public override void DragStart(Point pt, string strFrom = null)
        {
            // Rebuilds the candidate side points from the line's current endpoints and selected
            // end, because DragMove and the marker drawing both read them.
            UpdatePointInNode();
            // Only a call without a source string marks the drag as active; passing strFrom
            // refreshes the candidates without setting IsDarging.
            if (String.IsNullOrEmpty(strFrom))
            {
                IsDarging = true;
            }
        }

        /// <summary>
        /// mouse drag move
        /// </summary>
        /// <param name="pt"></param>
        public override bool DragMove(Point pt, string strFrom = null)
        {
            // Stops without moving or rendering when the base rejects the move.
            if (!base.DragMove(pt, strFrom))
            {
                return false;
            }

            // Nearest is set before Render because _DrawCapPoint draws the selected end's solid
            // marker at that side's cap point.
            Nearest = GetNearestPointInNode(pt);
            // Only the dragged end follows the pointer; with no end selected, both points stay
            // where they are but the line is still re-rendered.
            if (Line.SelectedType == LineSelectType.Start)
            {
                StartPoint = pt;
            }
            else if (Line.SelectedType == LineSelectType.End)
            {
                EndPoint = pt;
            }

            Line.Render(new LineRenderData(RenderMode.Selected, true, true));
            return true;
        }


        /// <summary>
        /// Does the same work as the base two-argument GetPointInNode, driven by Line.SelectedType.
        /// ptInNode is where the line meets the given side of the attached node. ptCapInNode
        /// becomes the layout helper's end point when the root node's cap at that end is an arrow;
        /// otherwise it equals ptInNode. Returns null when no end is selected, and
        /// UpdatePointInNode then skips that side.
        /// </summary>
        protected override PointInNode GetPointInNode(PointInNodeType type)
        {
            MindBaseNode node = Line.AttachedNode;
            Point ptStart = Line.StartPoint;
            Point ptEnd = Line.EndPoint;
            PointInNode pointInNode = null;

            if (Line.SelectedType == LineSelectType.Start)
            {
                pointInNode = new PointInNode();
                ptStart = LinePointUtils.GetDrawingLineStartPoint(node, type);
                if (Line.DebugLog)
                {
                    string msg = LinePointUtils.GetLinePosString("GetPointInNode", type, node.NodeModel.EndLinePos);
                    LinePointUtils.LogNodeLine(node, ptStart, ptEnd, "LinePointUtils", msg);
                }
                pointInNode.ptInNode = ptStart;
                //↓採用案
                if (node.Map.RootNode.NodeModel.FrontLineCap == LineCapType.Arrow)
                {
                    LineDrawData lineData = Line.AttachedNode.Map.LayoutHelper.LineData(Line, ptStart, ptEnd);
                    if (lineData != null)
                    {
                        ptStart = lineData.startPoint;
                    }
                }
                pointInNode.ptCapInNode = ptStart;
            }
            else if (Line.SelectedType == LineSelectType.End)
            {
                pointInNode = new PointInNode();
                //↓採用案
                ptEnd = LinePointUtils.GetDrawingLineEndPoint(node, type);
                if (Line.DebugLog)
                {
                    string msg = LinePointUtils.GetLinePosString("GetPointInNode", node.NodeModel.FrontLinePos, type);
                    LinePointUtils.LogNodeLine(node, ptStart, ptEnd, "LinePointUtils", msg);
                }
                pointInNode.ptInNode = ptEnd;
                if (node.Map.RootNode.NodeModel.EndLineCap == LineCapType.Arrow)
                {
                    LineDrawData lineData = Line.AttachedNode.Map.LayoutHelper.LineData(Line, ptStart, ptEnd);
                if (lineData != null)
                    {
                        ptEnd = lineData.endPoint;
                    }
                }
                pointInNode.ptCapInNode = ptEnd;
            }
            return pointInNode;
        }

        public override void Draw(DrawingContext dc, List<PathFigure> pathFigures, Point startPoint, Point endPoint, LineRenderData renderData, BaseLineInfo LayInfo, double capSize)
        {
            UpdateLayer();
            // The dc argument is not drawn into; RenderOpen replaces this visual's own content.
            using (DrawingContext dcNew = RenderOpen())
            {
                double backThickNess = Line.AttachedNode.Map.GetLineThicknessIndexValue(Line.AttachedNode, Line);
                double thickness = backThickNess + 1;

                // _Draw takes its pen width from its third argument, so the dashed line is one
                // unit thicker than the map's thickness: for example, 3 gives a 4-wide pen.
                _Draw(dcNew, pathFigures, thickness, backThickNess);
                // The call order sets the stacking: dashed line first, then the node frame with
                // side markers, then the endpoint markers on top.
                _DrawCapRectAtPointInNode(dcNew, LayInfo, capSize, this.Line.SelectColor, Brushes.White);
                _DrawCapPoint(dcNew, startPoint, endPoint, capSize, renderData, LayInfo);
            }
        }

        /// <summary>
        /// Same as the path-figure overload, except the line is drawn as a polyline through ptList.
        /// </summary>
        public override void Draw(DrawingContext dc, List<Point> ptList, Point startPoint, Point endPoint, LineRenderData renderData, BaseLineInfo LayInfo, double capSize)
        {
            UpdateLayer();
            using (DrawingContext dcNew = RenderOpen())
            {
                double backThickNess = Line.AttachedNode.Map.GetLineThicknessIndexValue(Line.AttachedNode, Line);
                double thickness = backThickNess + 1;

                _Draw(dcNew, ptList, thickness, backThickNess);
                _DrawCapRectAtPointInNode(dcNew, LayInfo, capSize, this.Line.SelectColor, Brushes.White);
                _DrawCapPoint(dcNew, startPoint, endPoint, capSize, renderData, LayInfo);
            }
        }

        /// <summary>
        /// Draws nothing for centered line types or outside free layout. The selected end gets a
        /// solid select-color marker at the nearest side's cap point, indexed by the side's enum
        /// value minus one. The other end gets a hollow marker at its given point.
        /// </summary>
        protected override void _DrawCapPoint(DrawingContext dc, Point startPoint, Point endPoint, double capSize, LineRenderData renderData, BaseLineInfo LayInfo)
        {
            if (LayInfo.isCenter)
            {
                return;
            }

            if (((MMMapBase)Line.AttachedNode.Map.MapModel).isFreelayout == false)
            {
                return;
            }

            Brush brushFg = Line.SelectColor;
            // cap - start
            if (Line.SelectedType == LineSelectType.Start)
            {
                this._DrawCapRectAtPoint(dc, this.ListPointInNode[(int)Nearest.typeInNode - 1].ptCapInNode, capSize, brushFg, brushFg, "_DrawCapPoint");
            }
            else
            {
                this._DrawCapRectAtPoint(dc, startPoint, capSize, brushFg, Brushes.White, "_DrawCapPoint");
            }

            // cap - end
            if (Line.SelectedType == LineSelectType.End)
            {
                this._DrawCapRectAtPoint(dc, this.ListPointInNode[(int)Nearest.typeInNode - 1].ptCapInNode, capSize, brushFg, brushFg, "_DrawCapPoint");
            }
            else
            {
                this._DrawCapRectAtPoint(dc, endPoint, capSize, brushFg, Brushes.White, "_DrawCapPoint");
            }
        }
    }

    /// <summary>
    /// Candidate attachment point for one node side; (-1,-1) remains only if GetPointInNode does
    /// not fill it.
    /// </summary>
    public class PointInNode
    {
        public Point ptInNode = new Point(-1, -1);
        public Point ptCapInNode = new Point(-1, -1);
    }

    public class NearestPointInNode
    {
        public Point ptInNode;
        public PointInNodeType typeInNode;

        /// <summary>
        /// Resets only the side; ptInNode keeps its last value.
        /// </summary>
        public void Clear()
        {
            typeInNode = 0;
        }

        public override string ToString()
        {
            // Coordinates are truncated to whole numbers in the text.
            return string.Format("ptInNode:[{0},{1}],typeInNode:{2}",
             (int) ptInNode.X, (int) ptInNode.Y, typeInNode);
        }
    }
}
