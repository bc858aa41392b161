/*
 * Drives the dragging of one endpoint of a connector line. DragStart creates a hover hit tester
 * for whichever end Line.SelectedType names. DragMove and DragRender then copy the line's points,
 * move the dragged end and its neighbouring point to the pointer, and render a Selected-mode
 * preview. UpdatePointInNode asks the hit tester what lies under the pointer, rejects a node that
 * would join the line to itself, and collects candidate attachment points. DragEnd commits the
 * result: a dragged start moves the line data to the dropped node with undo, and a dragged end
 * stores a new eID with undo. Any other outcome just re-renders the line. DragStart must run
 * first, because DragOver is created there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.Line {
    class MindConnectLineDrag : MindLineDragBase {
        /// <summary>
        /// Hit tester for the grabbed end, set by DragStart; until then it is null and every later
        /// call through it would fail.
        /// </summary>
        protected LineDargOver DragOver;
        /// <summary>
        /// Latest hover result from DragOver, refreshed by each UpdatePointInNode and read
        /// afterwards by DragRender and DragEnd.
        /// </summary>
        protected Drag.DargOverData OverData;

        public MindConnectLineDrag(MindLine line) : base(line) {
        }

        /// <summary>
        /// 计算拖动时点pt最靠近哪个角的坐标和下标
        /// </summary>
        /// <returns></returns>
        protected bool UpdatePointInNode(Point pt, ELLEDEX.Business.Model.Line.ConnectLineModel lineData,string strFrom = null) {
            // ListPointInNode is emptied first, so over empty space or a rejected node no
            // candidate points remain.
            ListPointInNode.Clear();
            OverData = DragOver.DragMove(pt);
            // With nothing hovered the method still returns true with no candidates, so callers
            // treat empty space as a valid, unattached drop.
            if (OverData.type != ELLEDEX.Constant.Enums.DargOverType.DargOver_NO) {
                if (lineData != null) {
                    // A dragged start may not land on the node the line already ends at, and a
                    // dragged end may not land on the line's own attached node; both cases return
                    // false before any candidates are collected.
                    if (Line.SelectedType == LineSelectType.Start) {
                        //不能 连线到自己
                        //不能 连线到 "前趋结点"，不允许自相交
                        MindBaseNode EndNode = Line.AttachedNode.GetFlowChartLineEndNode(Line.LineID);
                        if (EndNode != null && OverData.node == EndNode) {
                            return false;
                        }
                    } else if (Line.SelectedType == LineSelectType.End) {
                        if (OverData.node == Line.AttachedNode) {
                            return false;
                        }
                        // Retargets the end to the hovered node; DragRender blanks eID beforehand,
                        // so a preview over empty space stays unattached.
                        lineData.eID = OverData.node.NodeModel.identifier;
                    }
                }
                ListPointInNode = OverData.GetPointInNode();
            }
            return true;
        }
        /// <summary>
        /// Each call starts again from the MindConnectLine's own Points rather than from the
        /// previous preview, so pointer offsets never pile up across moves.
        /// </summary>
        public void DragRender(Point pt, string strFrom = null, bool bClearOffet = false) {
            if (Line.SelectedType == LineSelectType.Start) {
                var lineData = Line.GetConnectLineModel();
                if (lineData == null) {
                    return;
                }
                lineData.Points = ((MindConnectLine)Line).Points.ToArray();
                // The pointer is truncated to whole units, e.g. (120.7, 45.2) becomes (120, 45).
                Point adjPt = new Point((int)pt.X, (int)pt.Y);
                // The second point moves by the same vector as the start, so the first segment
                // keeps its direction and length; e.g. with Points[0] at (100,40) and the pointer
                // at (120,45), Points[1] shifts by (20,5).
                Vector offSetPt = adjPt - lineData.Points[0];
                lineData.Points[0] = adjPt;
                lineData.Points[1] += offSetPt;
                // The return value is ignored here, so a preview is drawn even while a rejected
                // node is hovered.
                UpdatePointInNode(pt, lineData, strFrom);
                LineRenderData renderData = new LineRenderData(RenderMode.Selected, true, true);
                // A hovered node other than the attached one is handed on as StartNode; when
                // nothing is hovered, OverData.node can also differ from AttachedNode.
                if (OverData.node != Line.AttachedNode) {
                    renderData.StartNode = OverData.node;
                }
                renderData.connectorData = lineData;
                Line.Render(renderData);
            } else if (Line.SelectedType == LineSelectType.End) {
                var lineData = Line.GetConnectLineModel();
                if (lineData == null) {
                    return;
                }
                lineData.Points = ((MindConnectLine)Line).Points.ToArray();
                // Cleared before hit-testing, so the preview end is unattached unless
                // UpdatePointInNode accepts the hovered node.
                lineData.eID = "";
                Point adjPt = new Point((int)pt.X, (int)pt.Y);
                // Mirrors the start case: the last point follows the pointer and Points[2] shifts
                // by the same offset.
                Vector offSetPt = adjPt - lineData.Points[3];
                lineData.Points[3] = adjPt;
                lineData.Points[2] += offSetPt;

                UpdatePointInNode(pt, lineData, strFrom);
                var renderData = new LineRenderData(RenderMode.Selected, true, true);
                renderData.connectorData = lineData;
                Line.Render(renderData);
            }
        }
        /// <summary>
        /// The hit tester is built from the grabbed end's current cap rectangle; with no end
        /// selected, DragOver keeps whatever value it had.
        /// </summary>
        public override void DragStart(Point pt, string strFrom = null) {
            if (Line.SelectedType == LineSelectType.Start) {
                DragOver = new Drag.ConnectLineDargStartOver(Line, Line.AttachedNode.Map, Line.StartPointRect);
            } else if (Line.SelectedType == LineSelectType.End) {
                DragOver = new Drag.ConnectLineDargEndOver(Line, Line.AttachedNode.Map, Line.EndPointRect);
            }
            DragRender(pt, strFrom, true);
        }
        public override bool DragMove(Point pt, string strFrom = null) {
            // If the base DragMove refuses the move, no preview is drawn and false is passed back.
            if (!base.DragMove(pt, strFrom)) {
                return false;
            }
            DragRender(pt, strFrom);
            return true;
        }
        public override void DragEnd(Point pt) {
            base.DragEnd(pt);
            if (Line.SelectedType == LineSelectType.Start) {
                var lineData = Line.GetConnectLineModel();
                if (lineData == null) {
                    return;
                }
                lineData.Points = ((MindConnectLine)Line).Points.ToArray();
                // Only the start point is replaced here; unlike the preview, Points[1] is not
                // shifted.
                lineData.Points[0] = new Point((int)pt.X, (int)pt.Y);
                if (UpdatePointInNode(pt, lineData)) {
                    // Once the drop is accepted, Points is set to null, so the coordinates written
                    // above are not passed on to MoveLineDataWithUndo.
                    lineData.Points = null;
                    var dropNode = OverData.node;
                    // Releasing over empty space falls back to the attached node, which only
                    // re-renders the line where it is.
                    if (dropNode == null) {
                        dropNode = this.Line.AttachedNode;
                    }
                    if (this.Line.AttachedNode != dropNode) {
                        // The line now belongs to the dropped node, so its new visual is looked up
                        // there by the same LineID and selected. This instance is then detached by
                        // nulling AttachedNode, which turns its later Render calls into no-ops.
                        this.Line.AttachedNode.MoveLineDataWithUndo(lineData, dropNode, true, true, true);
                        // OverData.node is non-null here because dropNode differs from AttachedNode
                        // only when a topic was hovered.
                        var resultLine = OverData.node.GetAttachLine(this.Line.LineID);
                        //选中连线
                        this.Line.Map.SelectLine(resultLine, pt);

                        this.Line.AttachedNode = null;
                    } else {
                        this.Line.Render();
                    }
                } else {
                    this.Line.Render();
                }
            } else if (Line.SelectedType == LineSelectType.End) {
                var lineData = Line.GetConnectLineModel();
                if (lineData == null) {
                    return;
                }
                // Kept so that a drop back onto the same end node is not saved again.
                var oldEid = lineData.eID;
                if (UpdatePointInNode(pt, lineData)) {
                    // Saved only when the end names a new node that is not the line's own attached
                    // node; every other outcome just redraws the stored line.
                    if (!string.IsNullOrEmpty(lineData.eID) && !lineData.eID.Equals(oldEid)) {
                        if (OverData.node != null && OverData.node != Line.AttachedNode) {
                            Line.AttachedNode.SetLineDataWithUndo(lineData, true, true, Line.DragNewLine);
                        } else {
                            Line.Render();
                        }
                    } else {
                        Line.Render();
                    }
                } else {
                    Line.Render();
                }
            }
        }
        /// <summary>
        /// The grabbed end is drawn at the candidate point chosen by Nearest, with the select
        /// colour in both brush arguments; the other end keeps its own position with White as the
        /// second brush. typeInNode is a 1-based index into ListPointInNode, so typeInNode 1 picks
        /// the first candidate.
        /// </summary>
        protected override void _DrawCapPoint(DrawingContext dc, Point startPoint, Point endPoint, double capSize, LineRenderData renderData, Layout.BaseLineInfo LayInfo) {
            var capColor = Line.SelectColor;
            if (Line.SelectedType == LineSelectType.Start && this.Nearest != null) {
                _DrawCapRectAtPoint(dc, this.ListPointInNode[(int)this.Nearest.typeInNode - 1].ptCapInNode, capSize, capColor, capColor, "_DrawCapPoint");
            } else {
                _DrawCapRectAtPoint(dc, startPoint, capSize, capColor, Brushes.White, "_DrawCapPoint");
            }
            if (Line.SelectedType == LineSelectType.End && this.Nearest != null) {
                _DrawCapRectAtPoint(dc, this.ListPointInNode[(int)this.Nearest.typeInNode - 1].ptCapInNode, capSize, capColor, capColor, "_DrawCapPoint");
            } else {
                _DrawCapRectAtPoint(dc, endPoint, capSize, capColor, Brushes.White, "_DrawCapPoint");
            }
        }
        /// <summary>
        /// Redraws this drag layer into its own context from RenderOpen, in this order: the
        /// transparent hit stroke from _Draw, the candidate attachment squares, and then the two
        /// end caps.
        /// </summary>
        public override void Draw(DrawingContext dc, List<Point> ptList, Point startPoint, Point endPoint, LineRenderData renderData, Layout.BaseLineInfo LayInfo, double capSize) {
            UpdateLayer();
            using (var drawingContext = RenderOpen()) {
                double backThickNess = Line.AttachedNode.Map.GetLineThicknessIndexValue(Line.AttachedNode, Line);
                double thickness = backThickNess + 1;
                _Draw(drawingContext, ptList, thickness, backThickNess);
                _DrawCapRectAtPointInNode(drawingContext, LayInfo, capSize, Line.SelectColor, Brushes.White);
                _DrawCapPoint(drawingContext, startPoint, endPoint, capSize, renderData, LayInfo);
            }
        }
	}
}
