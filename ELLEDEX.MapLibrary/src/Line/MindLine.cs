/*
 * Models one drawable line hung off a node (AttachedNode) and identified there by LineID; the
 * value NormalID marks an ordinary line. InitData sets its end points, colour and type. Render
 * passes drawing to the map's layout helper, and the Draw overloads stroke the line and record cap
 * rectangles around both ends for hit testing. Select creates a drag helper that matches the line
 * kind. The DragStart, DragMove and DragEnd or DragCancel calls go through that helper, and the
 * new end positions are saved on the node with undo. The class also places the line's text box on
 * the map's text layer and manages the colour, thickness and cap overrides in its flowchart data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.MapLibrary.Layout.Utils;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.MapLibrary.Line {
	/// <summary>
	/// 
	/// </summary>
	public class MindLine : MindVisual {
		/// <summary>
		/// LineID value for an ordinary line; Select gives such a line a MindLineDrag instead of a
		/// connector or flowchart drag helper.
		/// </summary>
		public static int NormalID = -1;
		/// <summary>
		/// Half the side of a square end handle: PointCapSize turns (50,50) into a 12 by 12 rect
		/// starting at (44,44).
		/// </summary>
		static readonly public double CapSize = 6;
		#region 属性
		/// <summary>
		/// Passed to SetLineDataWithUndo when a connector end drag is committed.
		/// </summary>
		public bool DragNewLine = false;
		protected bool Hovered = false;
		public LineTextBox LineText;
		#region 线数据

		public Point StartPoint { get; protected set; }
		public Point EndPoint { get; protected set; }
		public Point EndPointNoCap { get; protected set; }         //箭头终点
		public Brush LineColor { get; protected set; }
		public MMLineType LineType { get; protected set; }
		public PageLayoutType LayoutType { get; protected set; }
		#endregion

		public readonly MindMap Map;
		public MindBaseNode AttachedNode { get; set; }
		/// <summary>
		/// Handle hit areas, refreshed by _DrawCapPoint on each draw that is not in Selected mode;
		/// they stay Rect.Empty until the first such draw, so no handle can be hit before then.
		/// </summary>
		public Rect StartPointRect { get; protected set; } = Rect.Empty;
		public Rect EndPointRect { get; protected set; } = Rect.Empty;
		public Brush SelectColor { get; protected set; } = Brushes.DeepSkyBlue;
		public static Rect PointCapSize(Point startPoint) {
			return new Rect(startPoint.X - CapSize, startPoint.Y - CapSize, CapSize * 2, CapSize * 2);
		}
		#region 连接线选择状态
		public bool ConflictClearEnable { get; set; } = false;						//标识 下给冲突点是否清除
		public LineSelectType SelectedType { get; protected set; } = LineSelectType.None;	//拖动的端点
		public bool DebugLog { get; protected set; } = false;							//是否打印调试log
		public bool Selected { get; protected set; } = false;						//是否选择
		public bool IsDargging { get; protected set; } = false;						//是否在拖动
		#endregion

		#region 与数据关联 内建连线 MM30 21年9月对齐
		public int LineID { get; protected set; } = NormalID;
		#endregion
		#endregion
		public MindLine(MindBaseNode attachedNode, int lineID) {
			// Replaces the DeepSkyBlue default for every line.
			SelectColor = DrawUtils.ToBrush("#8ABFF9");
			AttachedNode = attachedNode;
			LineID = lineID;
			// Map is taken once from the first node and is readonly, so it stays fixed even if
			// AttachedNode is later changed.
			Map = attachedNode.Map;
		}
		public void InitData(
			Point startPoint,
			Point endPoint,
			MMLineType lineType,
			PageLayoutType layoutType
			) {
			StartPoint = startPoint;
			EndPoint = endPoint;
			// The map supplies the colour for this node and line as an RGBA hex string.
			string lineColor = AttachedNode.Map.GetLineColor(AttachedNode, this);
			LineColor = new SolidColorBrush(ColorUtil.RGBAHexToColor(lineColor));

			this.LineType = lineType;
			// Flowchart lines always use the NURBS type, whatever lineType is passed in.
			if (this is FlowChartLine) {
				this.LineType = MMLineType.MMLineTypeNURBS;
			}

			this.LayoutType = layoutType;
		}
		/// <summary>
		/// Returns the attached node's parent for a grabbed start, the attached node itself for a
		/// grabbed end, and null when no end is grabbed.
		/// </summary>
		public MindBaseNode GetCapNode() {
			if (SelectedType == LineSelectType.Start) {
				return AttachedNode.ParentNode;
			} else if (SelectedType == LineSelectType.End) {
				return AttachedNode;
			}
			return null;
		}
		/// <summary>
		/// Dash lengths scale by 1/thickness with floors of 0.6, 1.2 and an offset of 0.4. For
		/// example, thickness 2 gives dashes [1.5, 3] with offset 1, and thickness 10 hits the
		/// floors [0.6, 1.2] with offset 0.4. Zero or negative thickness falls back to [3, 6] with
		/// offset 2.
		/// </summary>
		public static DashStyle GetDashStyle(double thickness) {
			if (thickness > 0)
				return new DashStyle(new List<double>() { Math.Max(0.6, 3 / thickness) , Math.Max(1.2, 6 / thickness)}, Math.Max(0.4, 2 / thickness));
			else
				return new DashStyle(new List<double>() {3, 6}, 2);
		}
		public void Select(Point pt) {
			Selected = true;
			Rect OldStart = StartPointRect, OldEnd = EndPointRect;
			// The drag helper is built once per selection: NormalID gets MindLineDrag, any other
			// MindConnectLine gets MindConnectLineDrag, and anything else gets FlowChartLineDrag.
			if (DragLine == null) {
				if (LineID == NormalID) {
					DragLine = new MindLineDrag(this);
				} else if (this is MindConnectLine) {
					DragLine = new MindConnectLineDrag(this);
				} else {
					DragLine = new FlowChartLineDrag(this);
				}
			}

			Vector DragOffset = new Vector(0, 0);
			// A click on a handle starts a drag at once, and the cap rectangles are then put back
			// to the values saved before it; a click elsewhere only redraws.
			if (DragStart(pt, ref DragOffset)) {
				DragMove(pt);
				StartPointRect = OldStart;
				EndPointRect = OldEnd;
			} else {
				Render();
			}
		}
		/// <summary>
		/// Drops the drag helper so the next Select builds a new one, and clears IsDargging without
		/// calling DragEnd, so nothing from a running drag is saved.
		/// </summary>
		public void UnSelect() {
			Selected = false;
			IsDargging = false;
			if (DragLine != null) {
				DragLine.UnSelect();
				DragLine = null;
			}
			SelectedType = LineSelectType.None;
			Render();
		}
		/// <summary>
		/// Hovered becomes true even when the point misses the handles; the move cursor appears
		/// only over a handle, which isInDragRect reports only while dragging is allowed.
		/// </summary>
		public bool Hover(Point pt) {
			Hovered = true;
			var selectType = isInDragRect(pt, "Hover");
			if (selectType != LineSelectType.None) {
				Map.Cursor = Cursors.SizeAll;
				Map.NeedResetCursor = true;
				return true;
			} else {
				Map.Cursor = Cursors.Arrow;
				return false;
			}
		}
		public void UnHover(Point pt) {
			// Ignored while the helper reports a drag in progress, so Hovered stays true for the
			// whole drag.
			if (DragLine != null && DragLine.IsDarging) {
				return;
			}
			Hovered = false;
		}

        /// <summary>
        /// Returns flowchart data for a FlowChartLine, connector data for a MindConnectLine, and
        /// null for any other line.
        /// </summary>
        public LineBaseModel GetLineData() {
            LineBaseModel lineData = null;
            if (this is FlowChartLine) {
                lineData = GetFlowChartLineModel();
            } else if (this is MindConnectLine) {
                lineData = GetConnectLineModel();
            }
            return lineData;
        }
        #region 有关于绘制
        /// <summary>
        /// A detached line (AttachedNode null, as after its connector start moved to another node)
        /// draws nothing. In Selected mode, the same line data is first drawn in mode 0 with stroke
        /// and caps off, and then the selected pass is drawn on top in the same context.
        /// </summary>
        virtual public void Render(LineRenderData renderData = null) {
			if (AttachedNode == null) {
				return;
			}
            using (var dc = RenderOpen()) {
				if (renderData?.Mode == RenderMode.Selected) {
					LineRenderData tmpData = new LineRenderData(0, false, false);
					tmpData.flowLineData = renderData.flowLineData;
					tmpData.connectorData = renderData.connectorData;
					tmpData.StartNode = renderData.StartNode;
					RenderInContext(dc, tmpData);
				}
				RenderInContext(dc, renderData);
			}
		}
		virtual public void RenderInContext(DrawingContext dc, LineRenderData renderData = null, bool inPrint = false) {
			if (renderData == null) {
				// With no options given, the line is drawn in DropLine mode with both stroke and
				// caps.
				renderData = new LineRenderData(RenderMode.DropLine, true, true);
			}
			Map.LayoutHelper.DrawLine(this, dc, renderData);
		}
		/// <summary>
		/// Only lines thinner than 8 get an extra transparent stroke 8 wide around their geometry;
		/// taper lines and lines on symbol nodes also fill that geometry with brush.
		/// </summary>
		protected void _Draw(DrawingContext dc, List<PathFigure> pathFigures, double backThickNess, double thickness, Brush brush) {
			if (thickness < 8) {

					if (LineType == MMLineType.MMLineTypeTaper || AttachedNode.NodeModel.NodeType == MMNodeType.NODE_SYMBOLS) {
						Pen selectedPen = new Pen(Brushes.Transparent, 8);
						dc.DrawGeometry(brush, selectedPen, new PathGeometry(pathFigures));
					} else {
						var pen = new Pen(Brushes.Transparent, 8);
						dc.DrawGeometry(null, pen, new PathGeometry(pathFigures));
					}
			}
		}
		/// <summary>
		/// Polyline form of the same transparent stroke 8 wide; a thickness of 8 or more adds
		/// nothing.
		/// </summary>
		protected void _Draw(DrawingContext dc, List<Point> ptList, double backThickNess, double thickness) {
			if (thickness < 8) {
						var pen = new Pen(Brushes.Transparent, 8);
						DrawUtils.DrawPolyLine(dc, pen, ptList);
			}
		}
		/// <summary>
		/// Only records the handle rectangles, each 2 × capSize wide and centred on its end;
		/// Selected-mode passes leave them unchanged, so a preview does not shift the hit areas.
		/// </summary>
		protected void _DrawCapPoint(DrawingContext dc, Point startPoint, Point endPoint, double capSize, LineRenderData renderData, Layout.BaseLineInfo LayInfo) {
			Rect startRect = new Rect(startPoint.X - capSize, startPoint.Y - capSize, capSize * 2, capSize * 2);
			Rect endRect = new Rect(endPoint.X - capSize, endPoint.Y - capSize, capSize * 2, capSize * 2);
			//需要拖拽手柄
				if (renderData.Mode != RenderMode.Selected) {
					StartPointRect = startRect;
					EndPointRect = endRect;
				}
		}
		/// <summary>
		/// On symbol nodes LineColor is replaced by the node's back colour, or #fff7e2 when none is
		/// set. The visible stroke is skipped in Selected mode. The caps are then placed at
		/// StartPoint and EndPoint, overriding the points passed in, before the drag helper draws
		/// its layer.
		/// </summary>
		protected void Draw(DrawingContext dc, List<PathFigure> pathFigures, Point startPoint, Point endPoint, LineRenderData renderData, Layout.BaseLineInfo LayInfo) {
            double thickness = Map.GetLineThicknessIndexValue(AttachedNode, this);
            double capSize = CapSize;
			// Computed from thickness and passed on to _Draw.
			double backThickNess = thickness + 1;		//后面粗厚度
			if (AttachedNode.NodeModel.NodeType == MMNodeType.NODE_SYMBOLS) {
				LineColor = string.IsNullOrEmpty(AttachedNode.NodeModel.BackColor) ? Utils.BrushFromRgbaStr("#fff7e2"): Utils.BrushFromRgbaStr(AttachedNode.NodeModel.BackColor);
			}

			if (renderData.Mode != RenderMode.Selected) {
				var pen = new Pen(LineColor, thickness);
				pen.StartLineCap = PenLineCap.Round;
				pen.EndLineCap = PenLineCap.Round;
				if (pen.CanFreeze) pen.Freeze();
				dc.DrawGeometry(null, pen, new PathGeometry(pathFigures));
			}

			if (renderData.RenderDraw) {

				_Draw(dc, pathFigures, backThickNess, thickness, LineColor);
			}

			startPoint = StartPoint;
			endPoint = EndPoint;
			_DrawCapPoint(dc, startPoint, endPoint, capSize, renderData, LayInfo);
			if (DragLine != null) {
				DragLine.Draw(dc, pathFigures, startPoint, endPoint, renderData, LayInfo, capSize);
			}
		}
		/// <summary>
		/// A dashed pen is used when the node is a symbol, when the node's border is dashed, or
		/// when the end node found by LineID has a dashed border.
		/// </summary>
		protected void Draw(DrawingContext dc, List<Point> ptList, Point startPoint, Point endPoint, LineRenderData renderData, Layout.BaseLineInfo LayInfo) {
            double thickness = Map.GetLineThicknessIndexValue(AttachedNode, this);
            double capSize = CapSize;
			double backThickNess = thickness + 1;       	//后面粗厚度
				if (renderData.Mode != RenderMode.Selected) {
					var pen = new Pen(LineColor, thickness);
					pen.StartLineCap = PenLineCap.Round;
					pen.EndLineCap = PenLineCap.Round;
					if (AttachedNode.NodeModel.NodeType == MMNodeType.NODE_SYMBOLS) {
						pen.DashStyle = GetDashStyle(thickness);
					} else {
						if (AttachedNode.NodeModel.BorderType == MMBorderType.Dashed) {
							pen.DashStyle = GetDashStyle(thickness);
						} else {
							MindBaseNode node = AttachedNode.GetFlowChartLineEndNode(LineID);
							if (node != null && node.NodeModel.BorderType == MMBorderType.Dashed) {
								pen.DashStyle = GetDashStyle(thickness);
							}
						}
					}
					
					if (pen.CanFreeze) pen.Freeze();
					DrawUtils.DrawPolyLine(dc, pen, ptList);
				}
			if (renderData.RenderDraw) {
				_Draw(dc, ptList, backThickNess, thickness);
			}
			startPoint = StartPoint;
			endPoint = EndPoint;
			_DrawCapPoint(dc, startPoint, endPoint, capSize, renderData, LayInfo);
			if (DragLine != null) {
				DragLine.Draw(dc, ptList, startPoint, endPoint, renderData, LayInfo, capSize);
			}

		}

		/// <summary>
		/// The path-figure overload is used when lineData has figures, and the point-list overload
		/// otherwise.
		/// </summary>
		virtual public void Draw(LineDrawParas paras, LineDrawData lineData, LineRenderData renderData) {
			if (lineData.pathFigures != null) {
				Draw(paras.drawer, lineData.pathFigures, lineData.startPoint, lineData.endPoint, renderData, paras.LayInfo);
			} else {
				Draw(paras.drawer, lineData.ptList, lineData.startPoint, lineData.endPoint, renderData, paras.LayInfo);
			}
		}
		#endregion ~有关于绘制
		/// <summary>
		/// Ends can be dragged only on an attached line, in a freelayout map, and for a line type
		/// whose BaseLineHelper item is not marked isCenter.
		/// </summary>
		protected virtual bool canDrug() {
			if (AttachedNode == null) {
				return false;
			}
			if (!Map.MapModel.isFreelayout) {
				return false;
			}
			if (BaseLineHelper.ShareInstance().getItem(LineType).isCenter) {
				return false;
			}
			return true;
		}
		public void Remove() {
			DragLine?.RemoveLayer();
		}
		/// <summary>
		/// By default a line reports that it cannot be deleted, and Delete does nothing.
		/// </summary>
		public virtual bool canDelete() {
			return false;
		}
		virtual public void Delete(bool bDeleteData = true) {
		}
		public virtual FlowChartLineModel GetFlowChartLineModel() {
			return AttachedNode.GetFlowChartLineData(LineID);
		}
		public virtual ConnectLineModel GetConnectLineModel() {
			return AttachedNode.GetConnectLineData(LineID);
		}
		/// <summary>
		/// Produces TypeName("node",LineID,[start],[end]).
		/// </summary>
		public override string ToString() {
			return string.Format("{0}(\"{1}\",{2},[{3}],[{4}])", GetType().Name, AttachedNode, LineID, StartPoint, EndPoint);
		}
		#region Drag拖动
		/// <summary>
		/// Null unless the line is selected; Select creates it and UnSelect drops it.
		/// </summary>
		public MindLineDragBase DragLine { get; protected set; } = null;
		/// <summary>
		/// 获取点和拖拽点的碰撞检测结果
		/// </summary>
		/// <param name="pt">MousePoint</param>
		/// <returns></returns>
		virtual public LineSelectType isInDragRect(Point pt, string strFrom) {
			// When both handle rectangles contain the point, Start wins.
			if (canDrug()) {
				if (StartPointRect.Contains(pt)) {
					return LineSelectType.Start;
				} else if (EndPointRect.Contains(pt)) {
					return LineSelectType.End;
				}
			}
			return LineSelectType.None;
		}
		/// <summary>
		/// 开始拖动
		/// </summary>
		/// <param name="pt">鼠标点</param>
		/// <returns></returns>
		virtual public bool DragStart(Point pt, ref Vector DragOffset, string strFrom = null) {
			//必须得是没有连接线的节点才允许拖动
			if (!canDrug()) {
				return false;
			}
			// SelectedType must be set before DragLine.DragStart, which reads it to pick the end.
			// DragOffset is the pointer's offset from that end; e.g. a click at (105,52) on a
			// start at (100,50) gives (5,2). DragLine must already exist, which Select ensures.
			SelectedType = LineSelectType.None;
			if (StartPointRect.Contains(pt)) {
				SelectedType = LineSelectType.Start;
				DragLine.DragStart(pt, strFrom);
				DragOffset = pt - StartPoint;
				IsDargging = true;
				return true;
			} else if (EndPointRect.Contains(pt)) {
				SelectedType = LineSelectType.End;
				DragLine.DragStart(pt, strFrom);
				DragOffset = pt - EndPoint;
				IsDargging = true;
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// 拖动过程中计算位置
		/// </summary>
		/// <param name="pt">拖动点，已经扣除了touch区域大小</param>
		/// <returns></returns>
		virtual public bool DragMove(Point pt, string strFrom = null) {
			// Returns false when no end is grabbed; otherwise the helper's answer is returned.
			if (SelectedType == LineSelectType.None) {
				return false;
			}
            return DragLine.DragMove(pt, strFrom);
        }
        virtual public void DragEnd(Point pt) {
			if (SelectedType == LineSelectType.None) {
				return;
			}
			// The grabbed end snaps to the nearest candidate point found by the helper, and that
			// position type is saved on the node with undo.
			NearestPointInNode nearDrag = DragLine.GetNearestPointInNode(pt);
			if (SelectedType == LineSelectType.Start) {
				StartPoint = nearDrag.ptInNode;
				AttachedNode.SetFrontLinePosWithUndo(this, nearDrag.typeInNode);
			} else if (SelectedType == LineSelectType.End) {
				EndPoint = nearDrag.ptInNode;
				AttachedNode.SetEndLinePosWithUndo(this, nearDrag.typeInNode);
			}
			// Runs after the position update. For a connector whose start moved to another node it
			// clears AttachedNode, so the Render below does nothing.
			DragLine.DragEnd(pt);
			SelectedType = LineSelectType.None;
			IsDargging = false;
			Render();
		}
		public void DragCancel() {
			if (SelectedType == LineSelectType.None) {
				return;
			}
			// Cancellation is passed to the helper, and the drag state is then reset and the line
			// redrawn without storing new end positions.
			DragLine.DragCancel();
			SelectedType = LineSelectType.None;
			IsDargging = false;
			Render();
		}
		public void ClearOffset(bool bUndo = true) {
			// A null offSet returns early without saving anything.
			var lineData = GetFlowChartLineModel();
			if (lineData.offSet == null) {
				return;
			}
			// Lists shorter than 3, or a call with no end grabbed, drop the whole offset.
			// Otherwise only the grabbed end's entry is zeroed: index 2 for Start, the last index
			// for End; e.g. [a,b,c,d,e] with End grabbed becomes [a,b,c,d,0].
			if (lineData.offSet.Count < 3) {
				lineData.offSet = null;
			} else if (SelectedType == LineSelectType.Start) {
				lineData.offSet[2] = 0;
			} else if (SelectedType == LineSelectType.End) {
				var nCount = lineData.offSet.Count;
				lineData.offSet[nCount - 1] = 0;
			} else {
				lineData.offSet = null;
			}
			if (AttachedNode != null) {
				// bUndo chooses between an undoable save and a plain one.
				if (bUndo) {
					AttachedNode.SetLineDataWithUndo(lineData, false, false);
				} else {
					AttachedNode.SetLineData(lineData, false, false);
				}
			}
		}
		#endregion ~拖动

		#region LineText   
		/// <summary>
		/// 初始化连线标题
		/// </summary>
		public void InitLineText() {
			// A non-empty title is put on the text layer; an empty one has its text box selected
			// instead.
			if (!string.IsNullOrEmpty(LineText.Text)) {
				AddLineText();
			} else {
				LineText.Select();
			}
		}
		/// <summary>
		/// 添加标题
		/// </summary>
		public void AddLineText() {
			DrawingVisual layer = Map.TextLayer;
            // The check keeps the same visual from being added to the layer twice.
            if (!layer.Children.Contains(LineText)) {
                layer.Children.Add(LineText);
            }
        }
		/// <summary>
		/// 删除连线标题
		/// </summary>
		public void RemoveLineText() {
			DrawingVisual layer = Map.TextLayer;
            layer.Children.Remove(LineText);
        }
        /// <summary>
        /// 刷新连线标题位置
        /// </summary>
        /// <param name="location">指定位置</param>
        /// <param name="locationCheck">是否需要对指定位置校验，用于打开文件时，已经有位置数据的情景</param>
        public virtual void RefreshTextLocation(Point location = default(Point), bool locationCheck = true) { 
        } 
		#endregion
		/// <summary>
		/// A line counts as customised when color is non-empty or when thickness, fCap or eCap is
		/// not -1, the value ClearCustomSkinInfo writes back.
		/// </summary>
		public virtual bool HasCustomSkinInfo() {
			var lineData = GetFlowChartLineModel();
			if (lineData == null) return false;
			if (!string.IsNullOrEmpty(lineData.color)) {
				return true;
			}
			if (lineData.thickness != -1) {
				return true;
			}
			if (lineData.fCap != -1) {
				return true;
			}
			if (lineData.eCap != -1) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Resets every overridden field and saves with undo only if at least one field changed, so
		/// clearing an unchanged line adds no undo step.
		/// </summary>
		public virtual void ClearCustomSkinInfo() {
			bool hasChange = false;
			var lineData = GetFlowChartLineModel();
			if (lineData == null) return;
			if (!string.IsNullOrEmpty(lineData.color)) {
				hasChange = true;
				lineData.color = "";
			}
			if (lineData.thickness != -1) {
				hasChange = true;
				lineData.thickness = -1;
			}
			if (lineData.fCap != -1) {
				hasChange = true;
				lineData.fCap = -1;
			}
			if (lineData.eCap != -1) {
				hasChange = true;
				lineData.eCap = -1;
			}
			if (hasChange) {
				AttachedNode.SetLineDataWithUndo(lineData, false, false);
			}
		}
	}
}
