/*
 * Draws and edits a relation connector between two mind-map nodes as one cubic Bezier curve held
 * as four points: start, first control, second control and end. The model stores the two control
 * points as offsets from the centers of the attached node and the end node. GetPointsWithLineModel
 * turns those offsets back into absolute points, clips the ends to the node shapes and caches the
 * result in Points and MidPoint. A drag runs DragStart (hit test), then DragMove (preview through
 * RenderOnDrag, measured against the cached drag-start points), then DragEnd, which turns the
 * result back into offsets and stores it with undo.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Line
{
    public class MindConnectLine : MindLine
    {
        /// <summary>
        /// Shared gray 12-point Arial label, drawn at the curve midpoint in selected mode only
        /// while the line's own text box has no parent.
        /// </summary>
        static FormattedText FormattedText = new FormattedText("关联", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 12, System.Windows.Media.Brushes.Gray);
        /// <summary>
        /// 连线数据Model
        /// </summary>
        public ConnectLineModel LineData { get; set; }

        /// <summary>
        /// 中点坐标
        /// </summary>
        internal Point MidPoint { get; set; }
        /// <summary>
        /// CtrlP1 and CtrlP2 read indexes 1 and 2 of the cached Points, so they need Points to be
        /// set; they are absolute positions, not the model's ctrlP1/ctrlP2 offsets.
        /// </summary>
        internal Point CtrlP1 => Points[1];
        internal Point CtrlP2 => Points[2];

        /// <summary>
        /// 绘图坐标
        /// </summary>
        internal Point[] Points { get; set; }

        /// <summary>
        /// 线条宽度
        /// </summary>
        public double Thickness { get; set; } = 1d;

        /// <summary>
        /// 起点线帽
        /// </summary>
        public ELLEDEX.Constant.Enums.LineCapType BeginCap { get; set; } = ELLEDEX.Constant.Enums.LineCapType.NoCap;
        /// <summary>
        /// 终点线帽
        /// </summary>
        public ELLEDEX.Constant.Enums.LineCapType EndCap { get; set; } = ELLEDEX.Constant.Enums.LineCapType.Arrow;

        //拖拽开始点
        private Point DragStartPoint = new Point(-1, -1);

        //当前拖拽增量
        private Vector CurentDragOffset = new Vector();


        /// <summary>
        /// Copies color, thickness and caps from the model, takes the line type from it, creates
        /// the text box and then computes the initial points.
        /// </summary>
        public MindConnectLine(MindBaseNode attachedNode, ConnectLineModel lineData) : base(attachedNode, lineData.getID())
        {
            LineData = lineData;
            RefreshLineAttribute(lineData);
            LineType = (MMLineType)lineData.type;
            // A connector attached to an image node is forced to ConnectorLine, and the forced
            // type is written back into the model so later reads agree.
            if (attachedNode.NodeModel.NodeType == MMNodeType.MMImageNode)
            {
                LineType = MMLineType.ConnectorLine;
                lineData.type = (int)MMLineType.ConnectorLine;
            }
            attachedNode.NodeModel.InitLineData();
            LineText = new LineTextBox(this);
            // If the model has no four stored points, this builds them from the offsets and caches
            // Points and MidPoint, which hit testing and dragging depend on.
            GetPointsWithLineModel(lineData, true);
        }
        /// <summary>
        /// Color precedence is the model's RGBA string, then the skin's connector color, then
        /// black.
        /// </summary>
        private void RefreshLineColor(LineBaseModel lineData)
        {
            if (lineData != null && !string.IsNullOrEmpty(lineData.color))
            {
                LineColor = Utils.BrushFromRgbaStr(lineData.color);
                return;
            }

            if (AttachedNode.Skin != null)
            {
                LineColor = new SolidColorBrush(AttachedNode.Skin.connectorLineColor);
                return;
            }

            LineColor = System.Windows.Media.Brushes.Black;
        }
        /// <summary>
        /// A thickness of zero or below in the model falls back to 1.
        /// </summary>
        private void RefreshLineThickness(LineBaseModel lineData)
        {
            if (lineData != null && lineData.thickness > 0)
            {
                Thickness = lineData.thickness;
                return;
            }
            Thickness = 1d;
        }
        /// <summary>
        /// A negative cap code in the model means "use the default": no cap at the start, an arrow
        /// at the end; a null model gets the same defaults.
        /// </summary>
        private void RefreshLineCap(LineBaseModel lineData)
        {
            if (lineData != null)
            {
                if (lineData.fCap >= 0)
                {
                    BeginCap = (LineCapType)lineData.fCap;
                }
                else
                {
                    BeginCap = LineCapType.NoCap;
                }
                if (lineData.eCap >= 0)
                {
                    EndCap = (LineCapType)lineData.eCap;
                }
                else
                {
                    EndCap = LineCapType.Arrow;
                }
            }
            else
            {
                BeginCap = LineCapType.NoCap;
                EndCap = LineCapType.Arrow;
            }
        }
        private void RefreshLineAttribute(LineBaseModel lineData)
        {
            RefreshLineColor(lineData);
            RefreshLineThickness(lineData);
            RefreshLineCap(lineData);
        }

        /// <summary>
        /// Builds an S-shaped curve from the node toward a free point. For example, source (0,0)
        /// and end (100,0) give distance 50 and angle 0, so control 1 = (43,25) at +30° from the
        /// source and control 2 = (56,-25) at 180°+30° from the end. Returns null when the node
        /// boundary point equals the end point.
        /// </summary>
        private static Point[] GetBezierPointWithUnknownDirection(MindBaseNode node, Point endPoint)
        {
            // The end point is truncated to whole numbers before the boundary point is computed
            // and compared.
            endPoint = new Point((int)endPoint.X, (int)endPoint.Y);
            Point sourcePoint = NodeShapeManager.GetCenterEndPoint(node, endPoint);
            if (sourcePoint == endPoint)
            {
                return null;
            }
            // Each control point lies half the straight-line length away from its own end.
            double distance = Math.Sqrt(Math.Pow(sourcePoint.X - endPoint.X, 2) + Math.Pow(sourcePoint.Y - endPoint.Y, 2)) / 2;
            double atan = 0;
            double signal = 1;
            if (endPoint.X == sourcePoint.X)
            {
                if (endPoint.Y > sourcePoint.Y)
                {
                    atan = Math.PI * 1.5d;
                    signal = -1;
                }
                else if (endPoint.Y < sourcePoint.Y)
                {
                    atan = -Math.PI * 0.5d;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Math.Atan gives only -π/2..π/2, so signal keeps the sign of dx for the
                // correction below.
                double k = (endPoint.Y - sourcePoint.Y) / (endPoint.X - sourcePoint.X);
                signal = endPoint.X - sourcePoint.X;
                atan = Math.Atan(k);
            }
            // Both control directions are turned 30° the same way, and this bends the curve into
            // an S.
            double interval = Math.PI / 6;
            double radianA = atan + interval;
            double radianB = atan - Math.PI + interval;
            // When the end is left of the source (or directly below it, where signal is -1),
            // adding π points both controls along the true direction.
            if (signal < 0)
            {
                radianA += Math.PI;
                radianB += Math.PI;
            }
            Point ctrlPoint1 = GetPointWithAngleAndDistance(sourcePoint, radianA, distance);
            Point ctrlPoint2 = GetPointWithAngleAndDistance(endPoint, radianB, distance);
            return new Point[] { sourcePoint, ctrlPoint1, ctrlPoint2, endPoint };
        }

        /// <summary>
        /// Draws a rubber-band preview from a node to the cursor and draws nothing when no curve
        /// can be formed.
        /// </summary>
        public static void RenderPreviewConnector(MindBaseNode node, Point endPoint, DrawingContext dc, Brush lineColor)
        {
            Point[] points = GetBezierPointWithUnknownDirection(node, endPoint);
            if (points == null)
            {
                return;
            }
            DrawPreviewLine(points, dc, lineColor);
        }
        /// <summary>
        /// Coordinates are cast to int, which truncates toward zero.
        /// </summary>
        private static Point GetPointWithAngleAndDistance(Point sourcePoint, double radian, double distance)
        {
            double x = sourcePoint.X + distance * Math.Cos(radian);
            double y = sourcePoint.Y + distance * Math.Sin(radian);
            return new Point((int)x, (int)y);
        }

        /// <summary>
        /// Gives the two control points as offsets: element 0 is relative to the attached node's
        /// center and element 1 to the end node's center. Without key points it picks a
        /// layout-aware curve or the generic S-curve. When key points do not have exactly four
        /// entries, both offsets stay zero vectors.
        /// </summary>
        public static Vector[] GetInitControlOffsetPoints(MindBaseNode attachedNode, MindBaseNode endNode, Point[] keyPoints = null)
        {
            Point p1 = attachedNode.ContentRect.Center();
            Point p2 = endNode.ContentRect.Center();
            if (keyPoints == null)
            {
                var upHelper = BaseLayoutHelper.GetLayoutHelper(attachedNode.NodeModel.MapModel);
                var sourceDirection = upHelper.GetRelativeDirection(new List<MindBaseNode> { attachedNode });
                var targetDirection = upHelper.GetRelativeDirection(new List<MindBaseNode> { endNode });
                // The side-parallel curve is used only when both nodes sit on the same side of the
                // layout and are more than 10 units apart across that side (Y for Left/Right, X
                // for Top/Bottom). Otherwise the two ends would nearly coincide.
                if (sourceDirection == targetDirection &&
                    ((sourceDirection == Direction.Left || sourceDirection == Direction.Right) && Math.Abs(p1.Y - p2.Y) > 10d ||
                    (sourceDirection == Direction.Top || sourceDirection == Direction.Bottom) && Math.Abs(p1.X - p2.X) > 10d))
                {
                    keyPoints = CalculateBezierPoint(attachedNode, endNode, sourceDirection);
                }
            }
            if (keyPoints == null)
            {
                // The fallback aims from the attached node at the end node's center.
                keyPoints = GetBezierPointWithUnknownDirection(attachedNode, p2);
            }
            Vector[] res = new Vector[2];
            if (keyPoints.Count() == 4)
            {
                res[0] = keyPoints[1] - p1;
                res[1] = keyPoints[2] - p2;
            }
            return res;
        }
        /// <summary>
        /// Converts the model's absolute points into center-relative offsets. When the model has no
        /// points, they are built first from its current offsets.
        /// </summary>
        private Vector[] GetControlOffsetPoints(ConnectLineModel lineModel)
        {
            MindBaseNode endNode = AttachedNode.GetConnectLineEndNode(lineModel.getID());
            if (lineModel.Points == null)
            {
                lineModel.Points = GetPointsWithLineModel(lineModel);
            }
            return GetInitControlOffsetPoints(AttachedNode, endNode, lineModel.Points);
        }

        /// <summary>
        /// 拖动时渲染
        /// </summary>
        /// <param name="tempOffset"></param>
        public void RenderOnDrag(Vector tempOffset)
        {
            // A zero offset means nothing has moved, so no preview is drawn.
            if (tempOffset.X == 0 && tempOffset.Y == 0)
            {
                return;
            }
            LineRenderData renderData = new LineRenderData(RenderMode.Selected, true, true);
            ConnectLineModel lineModel = GetConnectLineModel();
            // The offset is applied to the cached drag-start points, so they must exist. If the
            // end node cannot be found they stay null and the preview is skipped.
            if (this.Points == null)
            {
                GetPointsWithLineModel(lineModel);
                if (this.Points == null)
                    return;
            }
            // A copy is edited, so the cached Points keep their drag-start values. Each call can
            // then apply the whole drag offset again instead of adding it up.
            lineModel.Points = Points.ToArray();
            lineModel.IsMidMove = false;
            switch (SelectedType)
            {
                case LineSelectType.Middle:
                    {
                        // The new midpoint is the cached one plus the whole drag offset, and both
                        // control points are solved so the curve passes through it.
                        lineModel.MidPoint = MidPoint + tempOffset;
                        lineModel.IsMidMove = true;
                        UpdateControlPointWithNewMidPoint(lineModel.Points, lineModel.MidPoint);
                    }
                    break;
                case LineSelectType.CtrlP1:
                    {
                        UpdateCtrlPointTemp(lineModel, tempOffset, true);
                        // After the offset changes, the points are cleared and rebuilt from the
                        // offsets with updatePoints false. The ends are re-clipped to the node
                        // shapes, but the cached Points and MidPoint are left alone.
                        lineModel.Points = null;
                        lineModel.Points = GetPointsWithLineModel(lineModel, false);//编辑模式下的看到的连线渲染，采用默认规则
                    }
                    break;
                case LineSelectType.CtrlP2:
                    {
                        UpdateCtrlPointTemp(lineModel, tempOffset, false);
                        lineModel.Points = null;
                        lineModel.Points = GetPointsWithLineModel(lineModel, false);//编辑模式下的看到的连线渲染，采用默认规则
                    }
                    break;

            }
            renderData.connectorData = lineModel;
            Render(renderData);
        }
        /// <summary>
        /// Moves control point 1 or 2 (array index 1 or 2) by the offset, converts the whole point
        /// set back to center-relative offsets and stores only the matching offset on the model.
        /// </summary>
        private void UpdateCtrlPointTemp(ConnectLineModel lineModel, Vector tempOffset, bool isP1 = true)
        {
            int index = isP1 ? 1 : 2;
            lineModel.Points[index] += tempOffset;
            Vector[] ctrlOffset = GetControlOffsetPoints(lineModel);
            if (isP1)
            {
                lineModel.ctrlP1 = ctrlOffset[index - 1];
            }
            else
            {
                lineModel.ctrlP2 = ctrlOffset[index - 1];
            }
        }
        /// <summary>
        /// 是否能被删除
        /// </summary>
        /// <returns></returns>
        public override bool canDelete()
        {
            return true;
        }

        /// <summary>
        /// The base removal runs only when the base allows it. Unselection always happens, and the
        /// attached node drops the line and its data with undo only when bDeleteData is true.
        /// </summary>
        public override void Delete(bool bDeleteData = true)
        {
            if (base.canDelete())
            {
                base.Delete(bDeleteData);
            }
            Map.UnselectLine(this);
            if (bDeleteData)
            {
                AttachedNode.RemoveAttachLine(this);
                AttachedNode.RemoveConnectLineDataWithUndo(LineID, true, true, true);
            }
        }

        /// <summary>
        /// Dragging needs an attached node, because every point is computed from it.
        /// </summary>
        protected override bool canDrug()
        {
            if (AttachedNode == null)
                return false;
            return true;
        }

        //单独连线选中后点击拖拽，修改控制点调整连线形态
        public override bool DragStart(Point pt, ref Vector DragOffset, string strFrom = null)
        {
            if (!canDrug())
            {
                return false;
            }
            // The cumulative offset is reset so a new drag never reuses the last one.
            CurentDragOffset = new Vector();
            // Which handle was hit decides everything the later DragMove and DragEnd calls do;
            // only a hit makes DragStart return true.
            SelectedType = isInDragRect(pt, "DragStart");
            DragStartPoint = pt;
            this.DragLine.DragStart(pt, strFrom);
            if (SelectedType != LineSelectType.None)
            {
                return true;
            }
            return false;
        }
        public override bool DragMove(Point pt, string strFrom = null)
        {
            if (SelectedType != LineSelectType.None)
            {
                ConflictClearEnable = true;
            }
            if (DragLine == null)
            {
                return false;
            }
            // The offset is always measured from the drag start point, not from the last move.
            CurentDragOffset = pt - DragStartPoint;
            // Only the two control handles and the midpoint show a reshaped preview; Start and End
            // handles only enable conflict clearing.
            if (SelectedType == LineSelectType.CtrlP1 || SelectedType == LineSelectType.CtrlP2 | SelectedType == LineSelectType.Middle)
            {
                RenderOnDrag(CurentDragOffset);
            }
            else if (SelectedType != LineSelectType.None)
            {
                ConflictClearEnable = true;
            }
            return DragLine.DragMove(pt, strFrom);
        }
        /// <summary>
        /// Ends the drag, commits any handle change and resets the selection to None.
        /// </summary>
        public override void DragEnd(Point pt)
        {
            IsDargging = false;
            ConflictClearEnable = false;
            if (DragLine == null)
            {
                DragNewLine = false;
                return;
            }
            DragLine.DragEnd(pt);
            DragNewLine = false;
            if (SelectedType == LineSelectType.CtrlP1 || SelectedType == LineSelectType.CtrlP2 | SelectedType == LineSelectType.Middle)
            {
                // After a successful commit the method returns at once. A zero offset, no handle
                // or a failure falls through to re-render from stored data, which discards the
                // preview.
                if (UpdatePointsWithOffset(CurentDragOffset))
                {
                    SelectedType = LineSelectType.None;
                    return;
                }
            }
            SelectedType = LineSelectType.None;
            Render(null);
        }

        /// <summary>
        /// Previews a midpoint move by forcing the Middle selection for one call and then restoring
        /// the earlier selection.
        /// </summary>
        public void MoveMid(Vector vector)
        {
            LineSelectType curSelect = SelectedType;
            SelectedType = LineSelectType.Middle;
            RenderOnDrag(vector);
            SelectedType = curSelect;
        }

        /// <summary>
        /// Commits a midpoint move the same way and re-renders afterwards.
        /// </summary>
        public void UpdateMid(Vector vector)
        {
            LineSelectType curSelect = SelectedType;
            SelectedType = LineSelectType.Middle;
            UpdatePointsWithOffset(vector);
            SelectedType = curSelect;
            Render(null);
        }

        /// <summary>
        /// Writes the edited shape into the model as control offsets and stores it with undo.
        /// Returns false for a zero offset, or when an exception is logged (for example a null
        /// cached Points).
        /// </summary>
        private bool UpdatePointsWithOffset(Vector tempOffset)
        {
            if (tempOffset.X == 0 && tempOffset.Y == 0)
            {
                return false;
            }
            try
            {
                ConnectLineModel lineModel = GetConnectLineModel();
                // Editing a copy keeps the cached Points unchanged if the commit throws.
                lineModel.Points = Points.ToArray();
                lineModel.IsMidMove = false;
                switch (SelectedType)
                {
                    case LineSelectType.Middle:
                        {
                            lineModel.MidPoint = MidPoint + tempOffset;
                            lineModel.IsMidMove = true;
                            UpdateControlPointWithNewMidPoint(lineModel.Points, lineModel.MidPoint);
                            // The model keeps offsets, not absolute points, so the solved control
                            // points are converted back before saving.
                            Vector[] ctrlOffset = GetControlOffsetPoints(lineModel);
                            lineModel.ctrlP1 = ctrlOffset[0];
                            lineModel.ctrlP2 = ctrlOffset[1];
                        }
                        break;
                    case LineSelectType.CtrlP1:
                        {
                            UpdateCtrlPointTemp(lineModel, tempOffset, true);
                        }
                        break;
                    case LineSelectType.CtrlP2:
                        {
                            UpdateCtrlPointTemp(lineModel, tempOffset, false);
                        }
                        break;
                }
                // Both cached point sets are cleared, so the next render rebuilds them from the
                // saved offsets.
                this.Points = null;
                lineModel.Points = null;
                AttachedNode.SetLineDataWithUndo(lineModel, true, true);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("更新关系线参数出错！", e);
                return false;
            }
        }

        /// <summary>
        /// Hit test with a 10×10 box centered on each point. For example, a control point at
        /// (100,100) covers (95,95)-(105,105), so a click at (104,97) selects it. Points are tried
        /// in order start, control 1, control 2, end, and the first hit wins.
        /// </summary>
        public override LineSelectType isInDragRect(Point pt, string strFrom)
        {
            if (Points == null)
            {
                return LineSelectType.None;
            }
            int targetId = -1;
            Point[] arrPoint = Points.ToArray();
            for (int i = 0; i < arrPoint.Length; i++)
            {
                Point p = arrPoint[i];
                p.Offset(-5, -5);
                Rect r = new Rect(p, new Size(10, 10));
                if (r.Contains(pt))
                {
                    targetId = i;
                    break;
                }
            }
            // The midpoint handle is checked only when no curve point was hit, so an overlapping
            // point takes priority.
            if (targetId == -1)
            {
                Point p = MidPoint;
                p.Offset(-5, -5);
                Rect r = new Rect(p, new Size(10, 10));
                if (r.Contains(pt))
                {
                    // 5 is only a local marker for the midpoint; indexes 0-3 are the four curve
                    // points.
                    targetId = 5;
                }
            }

            if (targetId == 0)
            {
                return LineSelectType.Start;
            }
            if (targetId == 1)
            {
                return LineSelectType.CtrlP1;
            }

            if (targetId == 2)
            {
                return LineSelectType.CtrlP2;
            }

            if (targetId == 3)
            {
                return LineSelectType.End;
            }

            if (targetId == 5)
            {
                return LineSelectType.Middle;
            }

            return LineSelectType.None;
        }

        /// <summary>
        /// Centers the text box on the given point and adds its custom offset. Nothing moves while
        /// the text is being edited.
        /// </summary>
        public override void RefreshTextLocation(Point location = default, bool locationCheck = true)
        {
            if (LineText.OnEditing) return;
            Size s = LineText.Size;
            location.Offset(-s.Width / 2, -s.Height / 2);
            location.Offset(LineText.CustomOffset.X, LineText.CustomOffset.Y);
            if (locationCheck)
            {
                // Negative coordinates are clamped to 0 only when locationCheck is set; printing
                // passes false.
                location = new Point(Math.Max(location.X, 0), Math.Max(location.Y, 0)); ;
            }
            LineText.Location = location;
            LineText.Render();
        }
        /// <summary>
        /// 渲染闭合线到指定的dc上，输出到CanvasMap时，会使用到此方法
        /// </summary>
        /// <param name="dc"></param>
        public override void RenderInContext(DrawingContext dc, LineRenderData renderData = null, bool inPrint = false)
        {
            // Without render data, the current model is drawn, in selected mode if the line is
            // selected.
            if (renderData == null)
            {
                renderData = new LineRenderData(Selected ? RenderMode.Selected : 0, true, true);
                renderData.RenderWhilePrint = inPrint;
                ConnectLineModel LineData = GetConnectLineModel();
                renderData.connectorData = LineData;
            }
            if (renderData.connectorData != null)
            {
                ConnectLineModel lineModel = renderData.connectorData;
                RefreshLineAttribute(lineModel);
                // With updatePoints at its default of true, this refreshes the cached Points and
                // MidPoint whenever the model carries no stored points.
                var ps = GetPointsWithLineModel(lineModel);//编辑模式下的看到的连线渲染，采用默认规则
                if (ps != null)
                {
                    DrawBezier(ps, dc, renderData);
                }
            }
        }
        /// <summary>
        /// Returns the model's four stored points unchanged when it has them. Otherwise it adds the
        /// offsets to the two node centers and clips the ends to the node shapes. It returns null
        /// when the end node is not found and the model has no usable points.
        /// </summary>
        private Point[] GetPointsWithLineModel(ConnectLineModel lineModel, bool updatePoints = true)
        {
            Point[] ctrlPoints = lineModel.Points;
            if (ctrlPoints == null || ctrlPoints.Count() != 4)
            {
                Point sourcePoint = AttachedNode.ContentRect.Center();
                var endNode = AttachedNode.GetConnectLineEndNode(lineModel.getID());
                if (endNode != null)
                {
                    Point endPoint = endNode.ContentRect.Center();
                    Point ctrPoint1 = sourcePoint + lineModel.ctrlP1;
                    Point ctrPoint2 = endPoint + lineModel.ctrlP2;

                    // Each end is clipped toward its own control point, so the curve leaves the
                    // node in the direction it bends.
                    var start = NodeShapeManager.GetCenterEndPoint(AttachedNode, ctrPoint1);
                    var end = NodeShapeManager.GetCenterEndPoint(endNode, ctrPoint2);
                    ctrlPoints = new Point[] { start, ctrPoint1, ctrPoint2, end };
                    // Only with updatePoints true does the build replace the cached Points and
                    // MidPoint used for hit testing.
                    if (updatePoints)
                    {
                        Points = ctrlPoints;
                        MidPoint = GetMidPoint(ctrlPoints);
                    }

                }
            }
            return ctrlPoints;
        }
        /// <summary>
        /// Moves both control points so the curve at t=0.5 passes through midPoint, keeping the
        /// vector between them (D,E). For example, P0=(0,0), P1=(20,40), P2=(60,40) and P3=(80,0)
        /// have midpoint (40,30); moving it to (40,46) gives P1=(20,61.33) and P2=(60,61.33).
        /// </summary>
        protected void UpdateControlPointWithNewMidPoint(Point[] ps, Point midPoint)
        {
            if (ps == null || ps.Count() != 4)
            {
                return;
            }
            double D = ps[1].X - ps[2].X;
            double E = ps[1].Y - ps[2].Y;
            // The Bezier midpoint is (P0+3P1+3P2+P3)/8. Dividing by 0.125 gives 8M, so P1+P2 =
            // (8M-P0-P3)/3, and P2 is half of that sum minus D.
            double X = ((midPoint.X / 0.125d - ps[0].X - ps[3].X) / 3.0d - D) / 2.0d;
            double Y = ((midPoint.Y / 0.125d - ps[0].Y - ps[3].Y) / 3.0d - E) / 2.0d;
            ps[1] = new Point(X + D, Y + E);
            ps[2] = new Point(X, Y);
        }
        /// <summary>
        /// 把连线的四个坐标转换为贝塞尔曲线，并绘制到DC上
        /// </summary>
        /// <param name="pts">连接线上的四个坐标</param>
        /// <param name="dc">需要绘制到的DC</param>
        protected void DrawBezier(Point[] pts, DrawingContext dc, LineRenderData renderData)
        {
            Point midPoint = GetMidPoint(pts);
            RefreshTextLocation(midPoint, !renderData.RenderWhilePrint);
            // The geometry holds the curve from pts[0] and an empty closed figure at pts[3]; both
            // strokes and hit testing use it.
            StreamGeometry lineGeometry = new StreamGeometry();
            using (StreamGeometryContext ctx = lineGeometry.Open())
            {
                ctx.BeginFigure(pts[0], true /* is filled */, false /* is closed */ );
                ctx.BezierTo(pts[1], pts[2], pts[3], true /* is stroked */, true /* is smooth join */ );
                ctx.BeginFigure(pts[3], true /* is filled */, true /* is closed */ );
                ctx.Close();
            }
            double width = this.Thickness + 2;
            // Selected mode draws the tangent lines, round handles at all four points, the
            // fallback label and a highlight 2 units wider than the line, all under the real
            // stroke.
            if (renderData.Mode != 0)
            {
                Pen drawingPen = new Pen(this.SelectColor, 2);
                dc.DrawLine(drawingPen, pts[0], pts[1]);
                dc.DrawLine(drawingPen, pts[2], pts[3]);
                double ellipseRect = 2;
                const double selectRect = 5;

                foreach (Point pt in pts)
                {
                    dc.DrawEllipse(SelectColor, null, pt, selectRect, selectRect);
                    dc.DrawEllipse(Brushes.White, null, pt, ellipseRect, ellipseRect);
                }
                if (FormattedText != null)
                {
                    // The fixed label is drawn only when the line's own text box has no parent.
                    if (LineText == null || LineText.Parent == null)
                    {
                        Point p = new Point((int)(midPoint.X - (FormattedText.Width / 2)), (int)(midPoint.Y - (FormattedText.Height / 2)));
                        dc.DrawText(FormattedText, p);
                    }
                }
                Pen pen = new Pen(SelectColor, width);
                dc.DrawGeometry(null, pen, lineGeometry);
            }
            // A transparent 8-wide stroke draws nothing visible but still counts for WPF hit
            // testing, so the thin line is easier to click.
            Pen pen1 = new Pen(Brushes.Transparent, 8);
            dc.DrawGeometry(null, pen1, lineGeometry);
            if (LineColor == null)
            {
                LineColor = Brushes.Black;
            }
            Pen pen2 = new Pen(LineColor, Thickness);
            // Both dashed styles are drawn with the same 4-on, 4-off pattern; every other value
            // stays solid.
            switch ((MMLineDashType)renderData.connectorData.dashType)
            {
                case MMLineDashType.Dashed1:
                case MMLineDashType.Dashed2:
                    DashStyle dashStyle = new DashStyle(new double[] { 4, 4 }, 0);
                    pen2.DashStyle = dashStyle;
                    break;
                default:
                    break;
            }
            dc.DrawGeometry(null, pen2, lineGeometry);
            // Each arrow points along the tangent, from its control point to its end point.
            if (BeginCap == LineCapType.Arrow)
            {
                var p0 = new Point(pts[0].X, pts[0].Y);
                var p1 = new Point(pts[1].X, pts[1].Y);
                NodeShapeManager.DrawSolidLineArrow(Thickness, p1, ref p0, LineColor, dc, 1);
            }
            if (EndCap == LineCapType.Arrow)
            {
                var p0 = new Point(pts[3].X, pts[3].Y);
                var p1 = new Point(pts[2].X, pts[2].Y);
                NodeShapeManager.DrawSolidLineArrow(Thickness, p1, ref p0, LineColor, dc, 1);
            }
        }
        protected static void DrawPreviewLine(Point[] pts, DrawingContext dc, Brush lineColor)
        {
            Point midPoint = GetMidPoint(pts);
            StreamGeometry lineGeometry = new StreamGeometry();
            using (StreamGeometryContext ctx = lineGeometry.Open())
            {
                ctx.BeginFigure(pts[0], true /* is filled */, false /* is closed */ );
                ctx.BezierTo(pts[1], pts[2], pts[3], true /* is stroked */, true /* is smooth join */ );
                ctx.BeginFigure(pts[3], true /* is filled */, true /* is closed */ );
                ctx.Close();
            }
            double width = 1;
            {
                Pen pen = new Pen(lineColor, 1);
                DashStyle dashStyle = new DashStyle(new double[] { 4, 4 }, 0);
                pen.DashStyle = dashStyle;
                dc.DrawGeometry(null, pen, lineGeometry);
            }
            Point pa = new Point(pts[3].X, pts[3].Y);
            Point pb = new Point(pts[2].X, pts[2].Y);
            NodeShapeManager.DrawSolidLineArrow(width, pb, ref pa, lineColor, dc, 1);
        }


        /// <summary>
        /// Evaluates the cubic Bezier at t=0.5. For example, (0,0), (20,40), (60,40) and (80,0)
        /// give (40,30).
        /// </summary>
        protected static Point GetMidPoint(Point[] ps)
        {
            Point midPoint = new Point();
            double t = 0.5d;
            double b = 1.0d - t;
            midPoint.X = ps[0].X * b * b * b + 3.0d * ps[1].X * t * b * b + 3.0d * ps[2].X * t * t * b + ps[3].X * t * t * t;
            midPoint.Y = ps[0].Y * b * b * b + 3.0d * ps[1].Y * t * b * b + 3.0d * ps[2].Y * t * t * b + ps[3].Y * t * t * t;
            return midPoint;
        }


        /// <summary>
        /// 绘制指定线型连接线
        /// </summary>
        /// <param name="node1"></param> 起始节点
        /// <param name="node2"></param> 结束节点
        /// <param name="dir"></param> 方向
        protected static Point[] CalculateBezierPoint(MindBaseNode node1, MindBaseNode node2, Direction direction)
        {
            Point p1 = node1.ContentRect.Center();
            Point p2 = node2.ContentRect.Center();
            Point p3;
            Point p4;
            Point cp1;
            Point cp2;
            // Control points sit 80 units beyond the matching edge. For example, with Right, a
            // node whose right edge is 200 and center Y is 50 starts at (200,50) with control
            // (280,50).
            const double rCtl = 80d;
            switch (direction)
            {
                case Direction.Left:
                    p3 = new Point(node1.ContentRect.Left, p1.Y);
                    cp1 = new Point(node1.ContentRect.Left - rCtl, p1.Y);

                    p4 = new Point(node2.ContentRect.Left, p2.Y);
                    cp2 = new Point(node2.ContentRect.Left - rCtl, p2.Y);
                    break;
                case Direction.Right:
                    p3 = new Point(node1.ContentRect.Right, p1.Y);
                    cp1 = new Point(node1.ContentRect.Right + rCtl, p1.Y);

                    p4 = new Point(node2.ContentRect.Right, p2.Y);
                    cp2 = new Point(node2.ContentRect.Right + rCtl, p2.Y);
                    break;
                case Direction.Top:
                    p3 = new Point(p1.X, node1.ContentRect.Top);
                    cp1 = new Point(p1.X, node1.ContentRect.Top - rCtl);

                    p4 = new Point(p2.X, node2.ContentRect.Top);
                    cp2 = new Point(p2.X, node2.ContentRect.Top - rCtl);
                    break;
                case Direction.Bottom:
                    p3 = new Point(p1.X, node1.ContentRect.Bottom);
                    cp1 = new Point(p1.X, node1.ContentRect.Bottom + rCtl);

                    p4 = new Point(p2.X, node2.ContentRect.Bottom);
                    cp2 = new Point(p2.X, node2.ContentRect.Bottom + rCtl);
                    break;
                default:
                    // Any other direction gives four zero points, which then turn into offsets
                    // measured from the two node centers.
                    p3 = cp1 = cp2 = p4 = new Point();
                    break;
            }
            return new Point[] { p3, cp1, cp2, p4 };
        }

        public void DebugPoints(string hand = "", Point[] ps = null)
        {
            if (ps == null)
            {
                ps = Points;
            }
        }
    }
}
