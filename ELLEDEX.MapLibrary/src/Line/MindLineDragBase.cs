/*
 * Provides the base behavior for the visual shown while one end of a mind-map line is dragged. The
 * visual registers with the map through a MindLineDragLayer chosen by line type: centered types
 * are added as a line, others as a top visual. For the selected end it computes one candidate
 * attachment point per node side, each with an arrow-adjusted cap point, and finds the candidate
 * nearest the pointer. It draws a dashed select-color line, a frame through the four cap points,
 * and square markers. Subclasses fill the empty Draw and DragStart hooks and may replace the
 * candidate computation and endpoint markers.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Layout.Utils;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Line
{
    /// <summary>
    /// Decides where the drag visual is registered in the map; the base Add and Remove do nothing.
    /// </summary>
    public class MindLineDragLayer
    {
        protected readonly MindLineDragBase DragLine;
        /// <summary>
        /// Line type this layer was created for; UpdateLayer compares it with the line's current
        /// type to decide whether to rebuild.
        /// </summary>
        public readonly MMLineType LineType = MMLineType.None;

        public MindLineDragLayer(MindLineDragBase dragLine, MMLineType lineType)
        {
            this.DragLine = dragLine;
            this.LineType = lineType;
        }

        public virtual void Add()
        {

        }

        public virtual void Remove()
        {

        }

        /// <summary>
        /// Types whose BaseLineInfo has isCenter get the line-registered layer. Any other type,
        /// including one with no BaseLineInfo, gets the top-visual layer.
        /// </summary>
        public static MindLineDragLayer CreateLayer(MindLineDragBase dragLine, MMLineType lineType)
        {
            BaseLineInfo lineInfo = BaseLineHelper.ShareInstance().getItem(lineType);
            if (lineInfo != null && lineInfo.isCenter)
            {
                return new MindLineDragLayerLine(dragLine, lineType);
            }

            return new MindLineDragLayerMap(dragLine, lineType);
    }
    }

    /// <summary>
    /// Registers the drag visual as a top visual of the map; connect lines are skipped in both Add
    /// and Remove.
    /// </summary>
    class MindLineDragLayerMap : MindLineDragLayer
    {
        public MindLineDragLayerMap(MindLineDragBase dragLine, MMLineType lineType) : base(dragLine, lineType)
        {
        }

        public override void Add()
        {
            if (DragLine.Line is MindConnectLine)
            {
                return;
            }

            DragLine.Line.AttachedNode.Map.AddTopVisual(DragLine);
        }

        public override void Remove()
        {
            if (DragLine.Line is MindConnectLine)
            {
                return;
            }

            DragLine.Line.AttachedNode.Map.RemoveTopVisual(DragLine);
        }
    }

    /// <summary>
    /// Registers the drag visual through Map.AddLine with false as the second argument; connect
    /// lines are skipped in both Add and Remove.
    /// </summary>
    class MindLineDragLayerLine : MindLineDragLayer
    {
        public MindLineDragLayerLine(MindLineDragBase dragLine, MMLineType lineType) : base(dragLine, lineType)
        {
            
        }

        public override void Add()
        {
            if (DragLine.Line is MindConnectLine)
            {
                return;
            }

            DragLine.Line.AttachedNode.Map.AddLine(DragLine, false);
        }

        public override void Remove()
        {
            if (DragLine.Line is MindConnectLine)
            {
                return;
            }

            DragLine.Line.AttachedNode.Map.RemoveLine(DragLine);
        }
    }

    public class MindLineDragBase : MindVisual
    {
        /// <summary>
        /// Fixed side order. ListPointInNode is filled in this order and read by position, and side
        /// lookups elsewhere use the enum value minus one, so this order and the enum values must
        /// stay aligned.
        /// </summary>
        public static readonly List<PointInNodeType> ListTypeInNode = new List<PointInNodeType>()
        {
            PointInNodeType.Left, PointInNodeType.Top, PointInNodeType.Right, PointInNodeType.Bottom,
        };

        public MindLine Line { get; protected set; }
        public bool IsDarging { get; protected set; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }

        /// <summary>
        /// Current map registration; UpdateLayer replaces it when the line type changes.
        /// </summary>
        private MindLineDragLayer Layer;

        /// <summary>
        /// Width of each marker's border and of the node frame pen.
        /// </summary>
        protected readonly double PenWidth = 2;
        /// <summary>
        /// Nearest side stored by MindLineDrag.DragMove; null until then.
        /// </summary>
        public NearestPointInNode Nearest;

        /// <summary>
        /// One entry per side in ListTypeInNode order, rebuilt by both update methods.
        /// </summary>
        protected List<PointInNode> ListPointInNode = new List<PointInNode>();

        protected PointInNodeType ExcludeTypeInNode;

        public MindLineDragBase(MindLine line)
        {
            Line = line;

            // Registers with the map as soon as the drag visual is created.
            UpdateLayer();
        }

        protected void UpdateLayer()
        {
            MMLineType currentType = Line.LineType;
            if (Layer == null)
            {
                // 直線ではない線としてマップに登録しておく。
                // ズーム時にレンダリングするため
                Layer = MindLineDragLayer.CreateLayer(this, currentType);
                Layer.Add();
                return;
            }

            // An unchanged type keeps the existing registration.
            if (Layer.LineType == currentType)
            {
                return;
            }

            // The old registration is removed before the new one is added, so the visual is not
            // left registered in both places.
            Layer.Remove();
            Layer = MindLineDragLayer.CreateLayer(this, currentType);
            Layer.Add();
        }

        public void RemoveLayer()
        {
            // Unregisters the visual from the map; the Layer field keeps its reference.
            Layer?.Remove();
        }

        public void UnSelect()
        {
            Layer?.Remove();
        }

        /// <summary>
        /// MindLineDrag.DragStart() から 呼ばれ, ノード左,上,右,下の四点を更新する.
        /// </summary>
        ///   - ListPointInNode を更新
        protected void UpdatePointInNode()
        {
            // Captures the line's current endpoints as the drag's starting state before the
            // candidates are rebuilt.
            StartPoint = this.Line.StartPoint;
            EndPoint = this.Line.EndPoint;

            ListPointInNode.Clear();
            // PointInNodeがListにあるもの（Left, Top, Right, Bottom）を足しこんでいく
            foreach (PointInNodeType type in ListTypeInNode)
            {
                // This is a virtual call, so MindLineDrag's override computes each side. A null
                // result (no end selected) is skipped, leaving fewer than four entries.
                var itemType = GetPointInNode(type);
                if (itemType != null)
                {
                    ListPointInNode.Add(itemType);
                }
            }

            ExcludeTypeInNode = 0;

            if (Line.DebugLog)
            {
                DumpPointIntext("DragLine()");
            }
        }

        /// <summary>
        /// Same as UpdatePointInNode, but for an explicitly given end instead of Line.SelectedType.
        /// It calls the two-argument GetPointInNode directly, so a subclass override of the
        /// one-argument form is not used.
        /// </summary>
        public void UpdatePointInNodeWithSelectedType(LineSelectType lineSelectType)
        {
            StartPoint = this.Line.StartPoint;
            EndPoint = this.Line.EndPoint;

            ListPointInNode.Clear();
            // PointInNodeがListにあるもの（Left, Top, Right, Bottom）を足しこんでいく
            foreach (PointInNodeType type in ListTypeInNode)
            {
                var itemType = GetPointInNode(type, lineSelectType);
                if (itemType != null)
                {
                    ListPointInNode.Add(itemType);
                }
            }

            ExcludeTypeInNode = 0;

            if (Line.DebugLog)
            {
                DumpPointIntext("DragLine()");
            }
        }


        /// <summary>
        /// Only replaces a null title with an empty string; it writes nothing.
        /// </summary>
        protected void DumpPointIntext(string strTitle = null)
        {
            if (strTitle == null)
            {
                strTitle = "";
            }
        }

        /// <summary>
        /// 線の始終点ごとに　接続するノードの左、上、右、下の４点を取得する。
        /// </summary>
        /// <param name="type">４点の左、上、右、下</param>
        /// <returns>４点</returns>
        protected virtual PointInNode GetPointInNode(PointInNodeType type)
        {
            LineSelectType selectType = Line.SelectedType;
            return GetPointInNode(type, selectType);
        }

        /// <summary>
        /// For the end named by selectType, ptInNode is where LinePointUtils places the line on the
        /// given side of the attached node. ptCapInNode starts equal to it. When the root node's
        /// cap for that end is an arrow, ptCapInNode is replaced by the layout helper's end point
        /// for the line running to that side, with the other end kept at the line's current point.
        /// Any other selectType returns null.
        /// </summary>
        public PointInNode GetPointInNode(PointInNodeType type, LineSelectType selectType)
        {
            MindBaseNode node = Line.AttachedNode;
            Point ptStart = Line.StartPoint;
            Point ptEnd = Line.EndPoint;

            /* >>> GetPointInNode */
            PointInNode pointInNode = null;

            if (selectType == LineSelectType.Start)
            {
                /* 入力カーソルが線の始点にある場合 */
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
            else if (selectType == LineSelectType.End)
            {
                /* 入力カーソルが線の先にある場合 */
                pointInNode = new PointInNode();
                //↓採用案　getDrawingLinePoint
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

    /// <summary>
    /// Draw for ELLEDEX.layout.TreeLayoutをつかったマップのドラック時の表示に使用
    /// </summary>
    public virtual void Draw(DrawingContext dc, List<PathFigure> pathFigures, Point startPoint, Point endPoint, LineRenderData renderData, BaseLineInfo LayInfo, double capSize)
        {
        }

        /// <summary>
        /// Draw for 中心ノードのことも考えない、フリーに線を描くマップのドラック時の表示に使用
        /// </summary>
        public virtual void Draw(DrawingContext dc, List<Point> ptList, Point startPoint, Point endPoint, LineRenderData renderData, BaseLineInfo LayInfo, double capSize)
        {
        }

        /// <summary>
        /// Empty hook; MindLineDrag rebuilds the candidates and sets IsDarging here.
        /// </summary>
        public virtual void DragStart(Point pt, string strFrom = null)
        {
        }

        /// <summary>
        /// mouse drag move
        /// </summary>
        /// <param name="pt"></param>
        public virtual bool DragMove(Point pt, string strFrom = null)
        {
            // Always allows the move; overrides call this first and abort when it returns false.
            return true;
        }

        /// <summary>
        /// Both the end and cancel paths set IsDarging to false.
        /// </summary>
        public virtual void DragEnd(Point pt)
        {
            IsDarging = false;
        }

        public virtual void DragCancel()
        {
            IsDarging = false;
        }

        /// <summary>
        /// マウス座標に最も近いノードの４点の内の一点を取得する
        /// </summary>
        /// <param name="pt">マウス座標</param>
        /// <returns>一番近いノードの４点の内の一点（座標と種類（上、下、左右））</returns>
        public virtual NearestPointInNode GetNearestPointInNode(Point pt)
        {
            // 点に最も近いノードの4点の内の一点を返す
            Point ptInNode;
            NearestPointInNode nearest = new NearestPointInNode();
            double dist = double.MaxValue;
            double value = 0;
            // Uses the same search as MindLineDrag: squared distances, ties go to the earlier
            // side, each entry is labeled by its ListTypeInNode position, and ExcludeTypeInNode is
            // skipped.
            for (int i = 0; i < ListPointInNode.Count; i++)
            {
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

        /// <summary>
        /// Returns null when the line is not selected, and both _Draw overloads then draw nothing.
        /// WPF scales dash lengths by pen thickness, so {2, 4} with a 4-wide pen gives 8-unit
        /// dashes and 16-unit gaps.
        /// </summary>
        protected Pen GetPen(double backThickNess, bool bDash = true)
        {
            Pen pen = null;
            if (this.Line.Selected)
            {
                pen = new Pen(this.Line.SelectColor, backThickNess);
                if (bDash)
                {
                    pen.DashStyle = new DashStyle(new List<double>() { 2, 4 }, 0);
                }
            }

            return pen;
        }

        /// <summary>
        /// 選択色の破線で線を描く.
        /// </summary>
        protected void _Draw(DrawingContext dc, List<PathFigure> pathFigures, double backThickNess, double thickness)
        {
            // The pen width comes from the third argument.
            Pen pen = GetPen(backThickNess, true);
            if (pen != null)
            {
                // Round caps apply to the two ends of the whole stroke.
                pen.StartLineCap = PenLineCap.Round;
                pen.EndLineCap = PenLineCap.Round;

                dc.DrawGeometry(null, pen, new PathGeometry(pathFigures));
            }
        }

        protected void _Draw(DrawingContext dc, List<Point> ptList, double backThickNess, double thickness)
        {
            Pen pen = GetPen(backThickNess, true);
            if (pen != null)
            {
                pen.StartLineCap = PenLineCap.Round;
                pen.EndLineCap = PenLineCap.Round;

                DrawUtils.DrawPolyLine(dc, pen, ptList);
            }
        }

        /// <summary>
        /// Draws a square of side 2 × capSize centered on the point. The outer square is filled
        /// with brushBg and the inner one, shrunk by PenWidth on every side, with brushFg, leaving
        /// a border PenWidth wide. Example: capSize 5 at (100,100) gives an outer (95,95,10,10) and
        /// an inner (97,97,6,6).
        /// </summary>
        protected void _DrawCapRectAtPoint(DrawingContext dc, Point startPoint, double capSize, Brush brushBg, Brush brushFg, string strFrom)
        {
            // cap-rect at point
            Rect rect = new Rect(startPoint.X - capSize, startPoint.Y - capSize, capSize * 2, capSize * 2);
            double di = PenWidth;
            Rect innerRect = rect;
            innerRect.Inflate(-di, -di);

            dc.DrawRectangle(brushBg, null, rect);
            dc.DrawRectangle(brushFg, null, innerRect);
        }

        protected virtual void _DrawCapPoint(DrawingContext dc, Point startPoint, Point endPoint, double capSize, LineRenderData renderData, BaseLineInfo LayInfo)
        {
            // A null LayInfo counts as not centered. Hollow markers at both ends are drawn only in
            // free-layout maps.
            if (LayInfo != null && LayInfo.isCenter)
            {
                return;
            }

            if (Line.AttachedNode.Map.MapModel.isFreelayout == false)
            {
                return;
            }

            Brush brushFg = Line.SelectColor;
            _DrawCapRectAtPoint(dc, startPoint, capSize, brushFg, Brushes.White, "_DrawCapPoint");
            _DrawCapRectAtPoint(dc, endPoint, capSize, brushFg, Brushes.White, "_DrawCapPoint");
        }

        /// <summary>
        /// 枠線でラインを四角く囲むメソッド。
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="capSize">線に付けられるマーカーのサイズ</param>
        /// <param name="brushBg">背景ブラシ</param>
        /// <param name="brushFg">前面ブラシ</param>
        protected void _DrawCapRectAtPointInNode(DrawingContext dc, BaseLineInfo LayInfo, double capSize, Brush brushBg, Brush brushFg)
        {
            // Nothing is drawn for centered line types, when no end is selected, outside free
            // layout, or before all four side points exist.
            if (LayInfo != null && LayInfo.isCenter) return;

            if (Line.SelectedType == LineSelectType.None) return;

            if (Line.AttachedNode.Map.MapModel.isFreelayout == false) return;

            if (ListPointInNode.Count < 4) return;

            // Each side is looked up by its enum value minus one. Only the coordinate facing
            // outward from that side is used.
            var left = ListPointInNode[(int)PointInNodeType.Left - 1].ptCapInNode.X;
            var top = ListPointInNode[(int)PointInNodeType.Top - 1].ptCapInNode.Y;
            var right = ListPointInNode[(int)PointInNodeType.Right - 1].ptCapInNode.X;
            var bottom = ListPointInNode[(int)PointInNodeType.Bottom - 1].ptCapInNode.Y;

            // This is the bounding box through the four cap points. Example: Left X 10, Top Y 20,
            // Right X 110 and Bottom Y 70 give (10,20,100,50). Rect's constructor throws on a
            // negative width or height, so Right must not lie left of Left, nor Bottom above Top.
            var rectBound = new Rect(left, top, right - left, bottom - top);

            // 新たにPoint型のList「rectPointList」を作成する
            List<Point> rectPointList = new List<Point>();

            //List<PointInNode>に入っているLeft, Top, Right, Bottomの各座標から、
            //ノードを囲む長方形rectBoundの座標（左上→右上→右下→左下）をセットする
            rectPointList.Add(rectBound.TopLeft);
            rectPointList.Add(rectBound.TopRight);
            rectPointList.Add(rectBound.BottomRight);
            rectPointList.Add(rectBound.BottomLeft);
            // 正確な四角を描くために左上の座標を再度セットしている
            rectPointList.Add(rectBound.TopLeft);

            // The frame uses the same dashed select-color pen as the line, at PenWidth.
            Pen pen = GetPen(PenWidth, true);
            DrawUtils.DrawPolyLine(dc, pen, rectPointList);

            //rectPointList長方形の外にセットされていたところから、マーカー（排他四角）を表示させる
            var fgBrush = Line.SelectColor;
            // Each side's cap point then gets a hollow marker drawn over the frame.
            for (int i = 0; i < ListPointInNode.Count; i++)
            {
                this._DrawCapRectAtPoint(dc, ListPointInNode[i].ptCapInNode, capSize, fgBrush, Brushes.White, "_DrawCapRectAtPointInNode");
            }
        }
    }
}
