/*
 * Handles dragging either end of a flow-chart line between nodes. DragStart creates a hover
 * tracker for the selected end, so it must run before DragMove or DragEnd. Each pointer update
 * goes through UpdatePointInNode, which queries that tracker, writes the hovered node and anchor
 * into a FlowChartLineModel and fills ListPointInNode with candidate anchors. While dragging,
 * DragRender only re-renders the line with the edited model. DragEnd commits the change through
 * the node's undo-aware setters, and moves the line to another node when its start is dropped
 * there.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.FlowChart {
    public class FlowChartLineDrag : MindLineDragBase {
        /// <summary>
        /// Hover tracker for the end being dragged; DragStart creates it and every later pointer
        /// update queries it.
        /// </summary>
        protected LineDargOver DragOver;
        /// <summary>
        /// Result of the latest hover query; UpdatePointInNode refreshes it, then DragRender and
        /// DragEnd read it.
        /// </summary>
        protected Line.Drag.DargOverData OverData;

        public FlowChartLineDrag(MindLine line) : base(line) {
        }
        /// <summary>
        /// Returns the anchor for the selected end on the given side of its node, with the point
        /// and its cap at the same position. Returns null when neither end is selected, and also
        /// for the end when the line has no end node yet.
        /// </summary>
        protected override PointInNode GetPointInNode(PointInNodeType type) {
            var node = Line.AttachedNode;
            var sPt = Line.StartPoint;
            var ePt = Line.EndPoint;
            PointInNode pin = null;
            if (Line.SelectedType == LineSelectType.Start) {
                pin = new PointInNode();
                sPt = LinePointUtils.GetFlowLineStartPoint(Line, type);
                if (Line.DebugLog) {
                    string info = LinePointUtils.GetLinePosString("GetPointInNode", type, node.NodeModel.EndLinePos);
                    LinePointUtils.LogNodeLine(node, sPt, ePt, "LinePointUtils", info);
                }
                pin.ptInNode = sPt;
                pin.ptCapInNode = sPt;
            }
            else if (Line.SelectedType == LineSelectType.End) {
                if (node.GetFlowChartLineEndNode(Line.LineID) == null) return null;

                pin = new PointInNode();
                ePt = LinePointUtils.GetFlowLineEndPoint(Line, type);
                if (Line.DebugLog) {
                    string info = LinePointUtils.GetLinePosString("GetPointInNode", node.NodeModel.FrontLinePos, type);
                    LinePointUtils.LogNodeLine(node, sPt, ePt, "LinePointUtils", info);
                }
                pin.ptInNode = ePt;
                pin.ptCapInNode = ePt;
            }
            return pin;
        }

        /// <summary>
        /// Refreshes OverData and ListPointInNode for pt and, when a node is hovered, writes that
        /// node's anchor into lineData. Returns false for a drop that would join the line to
        /// itself: the start over the line's own end node, or the end over the node the line is
        /// attached to. In those cases lineData keeps the free point the caller set. Returns true
        /// otherwise, including when nothing is hovered.
        /// </summary>
        protected bool UpdatePointInNode(Point pt, FlowChartLineModel lineData, string strFrom = null) {
            // Cleared first so that stale anchors are not drawn once the pointer leaves a node.
            ListPointInNode.Clear();
            OverData = DragOver.DragMove(pt, null);
            if (OverData.type != DargOverType.NONE) {
                if (lineData != null) {
                    MindBaseNode overNode = null;
                    if (Line.SelectedType == LineSelectType.Start) {
                        overNode = Line.AttachedNode.GetFlowChartLineEndNode(Line.LineID);
                        if (overNode != null && OverData.node == overNode) {
                            return false;
                        }
                        lineData.fPos = (int)OverData.nodePos;
                    }
                    else if (Line.SelectedType == LineSelectType.End) {
                        if (OverData.node == Line.AttachedNode) {
                            return false;
                        }
                        lineData.eID = OverData.node.NodeModel.identifier;
                        lineData.ePos = (int)OverData.nodePos;
                    }
                }
                ListPointInNode = OverData.GetPointInNode();
            }
            return true;
        }

        /// <summary>
        /// Re-renders the line for the pointer at pt without saving anything. The dragged end first
        /// becomes a free point at pt, truncated to whole pixels by the int cast (12.7 becomes 12).
        /// A hovered node's anchor then replaces that point.
        /// </summary>
        public void DragRender(Point pt, string strFrom = null, bool bClearOffet = false) {
            if (Line.SelectedType == LineSelectType.Start) {
                if (bClearOffet) {
                    Line.ClearOffset(false);
                }
                FlowChartLineModel lineData = Line.GetFlowChartLineModel();
                lineData.fPos = (int)PointInNodeType.Position;
                lineData.fPoint = new Point((int)pt.X, (int)pt.Y);
                UpdatePointInNode(pt, lineData, strFrom);
                var renderData = new LineRenderData(RenderMode.Selected, true, true);
                // The hovered node is passed as the start node only when it differs from the
                // current one, so the preview shows the line leaving its new node.
                if (OverData.node != Line.AttachedNode) {
                    renderData.StartNode = OverData.node;
                }
                renderData.flowLineData = lineData;
                Line.Render(renderData);
            }
            else if (Line.SelectedType == LineSelectType.End) {
                if (bClearOffet) {
                    Line.ClearOffset(false);
                }
                FlowChartLineModel lineData = Line.GetFlowChartLineModel();
                // An empty end ID leaves the end unattached unless UpdatePointInNode finds a node
                // under the pointer.
                lineData.eID = "";
                lineData.ePoint = new Point((int)pt.X, (int)pt.Y);
                UpdatePointInNode(pt, lineData, strFrom);
                var renderData = new LineRenderData(RenderMode.Selected, true, true);
                renderData.flowLineData = lineData;
                Line.Render(renderData);
            }
        }

        /// <summary>
        /// Picks the tracker for the dragged end and renders once, clearing any offset the line
        /// had.
        /// </summary>
        public override void DragStart(Point pt, string strFrom = null) {
            if (Line.SelectedType == LineSelectType.Start) {
                DragOver = new FlowChartLineDargStartOver(Line, Line.AttachedNode.Map, Line.StartPointRect);
            }
            else if (Line.SelectedType == LineSelectType.End) {
                DragOver = new FlowChartLineDargEndOver(Line, Line.AttachedNode.Map, Line.EndPointRect);
            }
            DragRender(pt, strFrom, true);
        }

        public override bool DragMove(Point pt, string strFrom = null) {
            // When the base class declines the move, nothing is redrawn and false is passed on.
            if (!base.DragMove(pt, strFrom)) {
                return false;
            }
            DragRender(pt, strFrom, false);
            return true;
        }

        /// <summary>
        /// Commits the drop at pt. Nothing is saved when the line has no model or UpdatePointInNode
        /// rejects the target.
        /// </summary>
        public override void DragEnd(Point pt) {
            base.DragEnd(pt);

            if (Line.SelectedType == LineSelectType.Start) {
                FlowChartLineModel lineData = Line.GetFlowChartLineModel();
                if (lineData == null) return;
                lineData.fPos = (int)PointInNodeType.Position;
                lineData.fPoint = new Point((int)pt.X, (int)pt.Y);
                if (UpdatePointInNode(pt, lineData)) {
                    var renderData = new LineRenderData(RenderMode.Selected, true, true);
                    var node = OverData.node;
                    // With no node under the pointer, the start falls back to the map's root node.
                    if (node == null) {
                        node = Line.AttachedNode.GetRootNode();
                    }
                    // Dropping the start on another node moves the line data there, selects the
                    // line object that node now holds, and detaches this line from its old node.
                    if (Line.AttachedNode != node) {
                        Line.AttachedNode.MoveLineDataWithUndo(lineData, node, true, true, true);
                        var line = node.GetAttachLine(Line.LineID);
                        Line.Map.SelectLine(line, pt);
                        Line.AttachedNode = null;
                    }
                    else {
                        var model = Line.GetFlowChartLineModel();
                        Line.AttachedNode.SetLineDataWithUndo(lineData, true, true, false);
                    }
                }
            }
            else if (Line.SelectedType == LineSelectType.End) {
                FlowChartLineModel lineData = Line.GetFlowChartLineModel();
                if (lineData == null) return;
                lineData.eID = "";
                lineData.ePoint = new Point((int)pt.X, (int)pt.Y);
                if (UpdatePointInNode(pt, lineData)) {
                    // Unlike the start case, the last argument here follows Line.DragNewLine.
                    Line.AttachedNode.SetLineDataWithUndo(lineData, true, true, Line.DragNewLine);
                }
            }
        }
        /// <summary>
        /// Draws both end caps. The dragged end gets a filled square at its nearest anchor when one
        /// is known, and every other end gets a white-filled square at its own point. typeInNode is
        /// treated as one-based, so subtracting 1 indexes ListPointInNode.
        /// </summary>
        protected override void _DrawCapPoint(DrawingContext dc, Point startPoint, Point endPoint, double capSize, LineRenderData renderData, BaseLineInfo LayInfo) {
            Brush borderDrawBrush = Line.SelectColor;
            if (Line.SelectedType == LineSelectType.Start && Nearest != null) {
                _DrawCapRectAtPoint(dc, ListPointInNode[(int)Nearest.typeInNode - 1].ptCapInNode, capSize, borderDrawBrush, borderDrawBrush, "_DrawCapPoint");
            }
            else {
                _DrawCapRectAtPoint(dc, startPoint, capSize, borderDrawBrush, Brushes.White, "_DrawCapPoint");
            }

            if (Line.SelectedType == LineSelectType.End && Nearest != null) {
                _DrawCapRectAtPoint(dc, ListPointInNode[(int)Nearest.typeInNode - 1].ptCapInNode, capSize, borderDrawBrush, borderDrawBrush, "_DrawCapPoint");
            }
            else {
                _DrawCapRectAtPoint(dc, endPoint, capSize, borderDrawBrush, Brushes.White, "_DrawCapPoint");
            }
        }
    

        /// <summary>
        /// Redraws the selection visual in layers: first the track, one unit thicker than the line
        /// (a thickness of 2 gives 3), then the candidate anchor caps, then the two end caps on
        /// top.
        /// </summary>
        public override void Draw(DrawingContext dc, List<Point> ptList, Point startPoint, Point endPoint, LineRenderData renderData, BaseLineInfo LayInfo, double capSize) {
            UpdateLayer();

            using (DrawingContext drawerHelper = RenderOpen()) {
                double lineThickness = Line.AttachedNode.Map.GetLineThicknessIndexValue(Line.AttachedNode, Line);
                double trackThickness = lineThickness + 1;
                _Draw(drawerHelper, ptList, trackThickness, lineThickness);
                _DrawCapRectAtPointInNode(drawerHelper, LayInfo, capSize, Line.SelectColor, Brushes.White);
                _DrawCapPoint(drawerHelper, startPoint, endPoint, capSize, renderData,LayInfo);
            }
        }
    }
}
