/*
 * MindBracket draws a bracket beside a range of an attached node's children and lets that range be
 * changed with undo support. Rendering runs configBracketInfo first, which needs BasicRect to be
 * something other than MindRect.RectZero, sizes BracketRect around it and places the _start/_end
 * segment on the side given by Direction. GetGeometry then turns that segment into one of four
 * path shapes, chosen by the model type or, for Default, by the map's skin. The range itself lives
 * in BracketModel.nodeIndexRange. BracketRect raises ConfirmContainNodes with the nodes it covers;
 * the handler turns their logic indices into a Range, checks it against the child count and the
 * sibling brackets, and applies it through the map's undo manager, which also saves the attached
 * node.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Bracket
{
    public class MindBracket : MindVisual
    {
        /// <summary>
        /// Built in the constructor with this bracket as owner; configBracketRect resets its Rect
        /// on each render, and its ConfirmContainNodes event is the only route by which dragging
        /// changes Range.
        /// </summary>
        public MindRect BracketRect;

        /// <summary>
        /// Alpha 130 of 255 makes the dashed selected and hovered overlays drawn by Render partly
        /// transparent over the solid stroke.
        /// </summary>
        private readonly Color SelectedColor = Color.FromArgb(130, 100, 130, 240);
        private readonly Color HoverColor = Color.FromArgb(130, 68, 192, 255);
        private readonly Color DefaultColor = Color.FromRgb(0, 0, 0);

        /// <summary>
        /// The node whose children Range indexes; it also supplies the Map used for re-rendering,
        /// undo and saving.
        /// </summary>
        public MindBaseNode AttachedNode { get; set; }
        /// <summary>
        /// Drawn together with the bracket through RenderRecursive; its skin supplies the colors
        /// and its NodeModel supplies ID.
        /// </summary>
        public MindBracketNode BracketNode { get; set; }
        public BracketModel BracketModel { get; set; }
        /// <summary>
        /// Only read when BracketModel.customColor is non-empty, in both Render and
        /// RenderInContext.
        /// </summary>
        public Color BracketColor { get; set; }

        /// <summary>
        /// Picks the edge of BasicRect that carries the segment; Up and Right are also drawn
        /// rotated 180 degrees about the segment midpoint.
        /// </summary>
        public Direction Direction { get; set; } = Direction.Right;

        /// <summary>
        /// Has no backing field: reading and writing go straight to BracketModel.nodeIndexRange, so
        /// a plain assignment here changes the model without saving it, which ApplyRange does.
        /// </summary>
        public Range Range
        {
            get
            {
                return BracketModel.nodeIndexRange;
            }
            set
            {
                BracketModel.nodeIndexRange = value;
            }
        }
        /// <summary>
        /// Null when there is no bracket node or model; otherwise the cast requires NodeModel to be
        /// an MMNodeBase, or it throws.
        /// </summary>
        public string ID
        {
            get
            {
                if (BracketNode == null || BracketNode.NodeModel == null)
                {
                    return null;
                }
                return ((MMNodeBase)BracketNode.NodeModel).identifier;
            }
        }

        /// <summary>
        /// The w passed to every path builder: how far the bracket's peak stands off the start-end
        /// segment.
        /// </summary>
        public double BracketWidth { get; set; } = 20;
        /// <summary>
        /// Length of the segment along its own axis, read from _start and _end as last set by
        /// configBracketInfo, so it reflects the latest render. For example, Down with start
        /// (10,50) and end (90,50) gives 80.
        /// </summary>
        public double BracketHeight
        {
            get
            {
                if(Direction == Direction.None)
                {
                    return 0;
                }
                else if (Direction == Direction.Down || Direction == Direction.Up)
                {
                    return Math.Abs(_start.X - _end.X);
                }

                return Math.Abs(_start.Y - _end.Y);
            }
        }
        /// <summary>
        /// The q of the curly brace: with w 20 the control point near each end sits 11 off the
        /// segment, the quarter points 9 off, and the tip 20 off.
        /// </summary>
        public double Ratio { get; set; } = 0.55;
        /// <summary>
        /// Gap between BasicRect and the segment: the rect is grown by this amount on the axis
        /// across the segment before its edge is taken.
        /// </summary>
        public double OffSet { get; set; } = 10;
        /// <summary>
        /// Amount BracketRect extends past BasicRect on all four sides.
        /// </summary>
        public double Inflate { get; set; } = 6;
        private Brush _renderBrush = Brushes.Red;

        private Point _start;
        private Point _end;

        /// <summary>
        /// The area the bracket spans; while it equals MindRect.RectZero both render methods return
        /// without drawing.
        /// </summary>
        public Rect BasicRect { get; set; }
        public bool Selected { get; private set; }
        public bool Hovered { get; private set; }


        /// <summary>
        /// Color precedence: a non-empty customColor wins. Otherwise, in color mode, when the group
        /// is non-empty, the attached node is the root and the map has a selection, the first
        /// selected node's MainNodeColorNumber modulo the group count picks the color (7 with 5
        /// colors gives index 2). Failing both, BracketColor keeps the default Color, which no
        /// render path reads in that case. attachedNode must be non-null whenever customColor is
        /// empty.
        /// </summary>
        public MindBracket(MindBaseNode attachedNode, BracketModel bracketModel)
        {
            BracketModel = bracketModel;
            var customColor = bracketModel.customColor;
            if (!string.IsNullOrEmpty(customColor))
            {
                BracketColor = ColorUtil.RGBAHexToColor(customColor);
            }
            else
            {
                if (attachedNode.Skin.isColorMode && attachedNode.Skin.ColorGroup.Count > 0 && attachedNode.IsRootNode() && attachedNode.Map.CurrentSelectedNodes.Count > 0)
                {
                    var colorNumber = attachedNode.Map.CurrentSelectedNodes[0].MainNodeColorNumber % attachedNode.Skin.ColorGroup.Count;
                    BracketColor = attachedNode.Skin.ColorGroup[colorNumber];
                }
            }

            AttachedNode = attachedNode;
            BracketRect = new MindRect(this);
            BracketRect.ConfirmContainNodes += BracketRect_ConfirmRange;
        }

        /// <summary>
        /// Dereferences BracketNode and its NodeModel, so it throws when either is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("MindBracket:[{0},\"{1}\"]", this.Range.ToString(), this.BracketNode.NodeModel.Text);
        }

        /// <summary>
        /// Re-renders only on an actual change, so repeated calls are cheap; BracketRect gets the
        /// flag before Render so both draw the same state.
        /// </summary>
        public void Select()
        {
            if (!Selected)
            {
                Selected = true;

                BracketRect.Selected = true;
                Render();
            }
        }
        public void UnSelect()
        {
            if (Selected)
            {
                Selected = false;
                BracketRect.Selected = false;

                Render();
            }
        }

        /// <summary>
        /// Hover has its own flag, but when the bracket is also selected Render draws the selected
        /// overlay, never the hover one.
        /// </summary>
        public void Hover()
        {
            if (!Hovered)
            {
                Hovered = true;

                Render();
            }
        }
        public void UnHover()
        {
            if (Hovered)
            {
                Hovered = false;

                Render();
            }
        }

        /// <summary>
        /// Builds a brace from two quadratic halves that meet at a tip offset w from the segment
        /// midpoint. The unit vector runs from end to start and (deltaY, -deltaX) is the
        /// perpendicular. Each half starts with Q (control point q*w out, reaching the quarter
        /// point (1-q)*w out) and finishes with T to the tip. Trace: start (0,0), end (0,100), w
        /// 20, q 0.55 gives q1 (-11,0), q2 (-9,25), tip q4 (-20,50), q3 (-11,100) and q5 (-9,75),
        /// so a vertical brace bulges toward negative x.
        /// </summary>
        protected Geometry BuildCurlyBracePath(double x1,double y1,double x2,double y2,double w,double q)
        {
            double deltaX = x1 - x2;
            double deltaY = y1 - y2;
            double squareLength = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            deltaX /= squareLength;
            deltaY /= squareLength;

            double q1x = x1 + q * w * deltaY;
            double q1y = y1 - q * w * deltaX;

            double q2x = x1 - 0.25 * squareLength * deltaX + (1 - q) * w * deltaY;
            double q2y = y1 - 0.25 * squareLength * deltaY - (1 - q) * w * deltaX;

            double q4x = x1 - 0.5 * squareLength * deltaX + w * deltaY;
            double q4y = y1 - 0.5 * squareLength * deltaY - w * deltaX;

            double q3x = x2 + q * w * deltaY;
            double q3y = y2 - q * w * deltaX;

            double q5x = x1 - 0.75 * squareLength * deltaX + (1 - q) * w * deltaY;
            double q5y = y1 - 0.75 * squareLength * deltaY - (1 - q) * w * deltaX;

            // Invariant culture keeps '.' as the decimal separator, which the path mini-language
            // parsed by Geometry.Parse requires whatever the UI culture is.
            CultureInfo ci = CultureInfo.InvariantCulture;
            string path = "M " + x1.ToString(ci) + " " + y1.ToString(ci) + " Q " + q1x.ToString(ci) + " " + q1y.ToString(ci) + " " + q2x.ToString(ci) + " " + q2y.ToString(ci)
                + " T " + q4x.ToString(ci) + " " + q4y.ToString(ci) + " M " + x2.ToString(ci) + " " + y2.ToString(ci) + " Q " + q3x.ToString(ci) + " " + q3y.ToString(ci) + " " + q5x.ToString(ci) + " " + q5y.ToString(ci)
                + " T " + q4x.ToString(ci) + " " + q4y.ToString(ci);
            Geometry geo = null;
            // A parse failure is swallowed and null is returned, so every builder and GetGeometry
            // can hand a null geometry to the drawing calls.
            try
            {
                geo = Geometry.Parse(path);
            }
            catch (Exception)
            {}

            return geo;
        }
        /// <summary>
        /// Uses the bracket's current BracketWidth and Ratio as w and q.
        /// </summary>
        protected Geometry BuildCurlyBracePath(double x1, double y1, double x2, double y2)
        {
            return BuildCurlyBracePath(x1, y1, x2, y2, BracketWidth, Ratio);
        }
        protected Geometry BuildCurlyBracePath(Point start, Point end)
        {
            double x1 = start.X;
            double y1 = start.Y;
            double x2 = end.X;
            double y2 = end.Y;

            return BuildCurlyBracePath(x1, y1, x2, y2);
        }
        protected Geometry BuildPolyBracePath(Point start, Point end)
        {
            double x1 = start.X;
            double y1 = start.Y;
            double x2 = end.X;
            double y2 = end.Y;

            return BuildPolyBracePath(x1, y1, x2, y2, BracketWidth);
        }
        /// <summary>
        /// Two straight segments meet at a peak offset w from the midpoint. Down negates w to move
        /// the peak to the other side. Trace: start (0,0), end (100,0), w 20 gives n 0 and m -20,
        /// so the peak is (50,-20); with Down it is (50,20). A vertical start (0,0), end (0,100)
        /// peaks at (-20,50).
        /// </summary>
        protected Geometry BuildPolyBracePath(double x1, double y1, double x2, double y2, double w)
        {
            double deltaX = x1 - x2;
            double deltaY = y1 - y2;
            if(Direction ==Direction.Down)
            {
                w = -w;
            }
            double squareLength = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            double n = w * deltaY / squareLength;
            double m = w * deltaX / squareLength;

            double centerX = (x1 + x2) / 2;
            double centerY = (y1 + y2) / 2;

            double rpx = centerX + n;
            double rpy = centerY + m;

            CultureInfo ci = CultureInfo.InvariantCulture;
            string path = "M " + x1.ToString(ci) + " " + y1.ToString(ci) + " L " + rpx.ToString(ci) + " " + rpy.ToString(ci) +
                            " L" + x2.ToString(ci) + " " + y2.ToString(ci);
            Geometry geo = null;
            try
            {
                geo = Geometry.Parse(path);
            }
            catch (Exception)
            { }

            return geo;
        }
        protected Geometry BuildCurveBracePath(Point start,Point end)
        {
            double x1 = start.X;
            double y1 = start.Y;
            double x2 = end.X;
            double y2 = end.Y;

            return BuildCurveBracePath(x1, y1, x2, y2, BracketWidth);
        }
        /// <summary>
        /// Draws three sides of a box plus a tick. For Left/Right it moves w/2 toward negative x at
        /// both ends and adds a tick w/2 further out from the middle of the far side; otherwise it
        /// moves w/2 toward positive y. Trace: start (0,0), end (0,100), w 20 gives corners (-10,0)
        /// and (-10,100) and a tick from (-10,50) to (-20,50). Direction alone picks the axis here;
        /// Render's rotation handles Up and Right.
        /// </summary>
        protected Geometry BuildCurveBracePath(double x1, double y1, double x2, double y2, double w)
        {
            double px = 0;//控制点1
            double py = 0;
            double qx = 0;//控制点2
            double qy = 0;

            double centerX = (x1 + x2) / 2;//代表中心的控制点坐标
            double centerY = (y1 + y2) / 2;
            double centerx = 0;//代表中心的控制点坐标
            double centery = 0;

            if (Direction == Direction.Left || Direction == Direction.Right)
            {
                px = x1 - w / 2;
                py = y1;
                centerX = px;

                centerx = centerX - w / 2;
                centery = centerY;

                qx = x2 - w / 2;
                qy = y2;
            }
            else
            {
                px = x1;
                py = y1 + w / 2;
                centerY = py;

                centerx = centerX;
                centery = centerY + w / 2;


                qx = x2;
                qy = y2 + w / 2;
            }

            CultureInfo ci = CultureInfo.InvariantCulture;
            string path = "M " + x1.ToString(ci) + " " + y1.ToString(ci)
                + " L " + px.ToString(ci) + " " + py.ToString(ci)
                + " L " + qx.ToString(ci) + " " + qy.ToString(ci)
                + " L" + x2.ToString(ci) + " " + y2.ToString(ci)
                + " M " + centerX.ToString(ci) + " " + centerY.ToString(ci)
                + " L " + centerx.ToString(ci) + " " + centery.ToString(ci);
            Geometry geo = null;
            try
            {
                geo = Geometry.Parse(path);
            }
            catch (Exception)
            { }

            return geo;
        }

        protected Geometry BuildRoundBracePath(Point start,Point end)
        {
            double x1 = start.X;
            double y1 = start.Y;
            double x2 = end.X;
            double y2 = end.Y;

            return BuildRoundBracePath(x1, y1, x2, y2, BracketWidth);
        }
        /// <summary>
        /// Draws a cubic Bézier from start to end and a tick from (d,h) to (f,g). A cubic's
        /// midpoint is 0.125*(P0+P3) + 0.375*(P1+P2), so with both control points sharing one
        /// coordinate, solving for it puts the curve's midpoint exactly on d (or h), where the tick
        /// begins. The tan(pi/100) term tilts the first control point slightly, and the second
        /// mirrors it about the center. Trace: start (0,0), end (0,100), w 30 gives d -20, f -30,
        /// px = qx ≈ -26.67, py ≈ 0.84 and qy ≈ 99.16.
        /// </summary>
        protected Geometry BuildRoundBracePath(double x1, double y1, double x2, double y2, double w)
        {
            //贝兹曲线控制点
            double px = 0;
            double py = 0;
            double qx = 0;
            double qy = 0;

            double d = 0;//直线起点位置
            double h = 0;
            double f = 0;
            double g = 0;    //直线终点位置

            double b = Math.PI / 100;
            double centerX = (x1 + x2) / 2;
            double centerY = (y1 + y2) / 2;

            if (Direction == Direction.Left || Direction == Direction.Right)
            {
                d = centerX - w * 2 / 3;
                h = centerY;
                f = centerX - w;
                g = centerY;

                px = (d - Math.Pow(0.5, 3) * (x1 + x2)) / (6 * Math.Pow(0.5, 3));
                py = y1 - Math.Tan(b) * (px - x1);

                qx = px;
                qy = 2 * h - py;
            }
            else
            {
                d = centerX;
                h = centerY + w * 2 / 3;

                f = centerX;
                g = centerY + w;

                py = (h - Math.Pow(0.5, 3) * (y1 + y2)) / (6 * Math.Pow(0.5, 3));
                px = x1 - Math.Tan(b) * (py - y1);

                qx = 2 * d - px;
                qy = py;
            }

            CultureInfo ci = CultureInfo.InvariantCulture;
            string path = "M " + x1.ToString(ci) + " " + y1.ToString(ci)
                + " C " + px.ToString(ci) + "," + py.ToString(ci)
                + " " + qx.ToString(ci) + "," + qy.ToString(ci)
                + " " + x2.ToString(ci) + "," + y2.ToString(ci)
                + " M " + d.ToString(ci) + " " + h.ToString(ci)
                + " L " + f.ToString(ci) + " " + g.ToString(ci);
            Geometry geo = null;
            try
            {
                geo = Geometry.Parse(path);
            }
            catch (Exception)
            { }

            return geo;
        }

        /// <summary>
        /// Returns false, and so stops rendering, while BasicRect is RectZero. Rect is a value
        /// type, so the Inflate calls change only the local copy, never BasicRect. Trace for Right:
        /// BasicRect at X 100, Y 50, size 200x80 with OffSet 10 gives start (310,50) and end
        /// (310,130). Direction.None matches no case, so _start and _end keep their previous values
        /// while the method still returns true.
        /// </summary>
        private bool configBracketInfo()
        {
            if (BasicRect == MindRect.RectZero)
            {
                return false;
            }

            configBracketRect();

            Rect rect = BasicRect;
            switch (Direction)
            {
                case Direction.Left:
                    rect.Inflate(OffSet, 0);
                    _start.X = _end.X = rect.Left;
                    _start.Y = rect.Top;
                    _end.Y = rect.Bottom;
                    break;
                case Direction.Right:
                    rect.Inflate(OffSet, 0);
                    _start.X = _end.X = rect.Right;
                    _start.Y = rect.Top;
                    _end.Y = rect.Bottom;
                    break;
                case Direction.Up:
                    rect.Inflate(0, OffSet);
                    _start.X = rect.Left;
                    _end.X = rect.Right;
                    _start.Y = _end.Y = rect.Top;
                    break;
                case Direction.Down:
                    rect.Inflate(0, OffSet);
                    _start.X = rect.Left;
                    _end.X = rect.Right;
                    _start.Y = _end.Y = rect.Bottom;
                    break;
            }
            return true;
        }
        
        /// <summary>
        /// Returns a new empty list when there is no attached node; otherwise returns
        /// AttachedNode.ChildNodes as given, covering all children and not only those in Range.
        /// </summary>
        public List<MindBaseNode> GetAllChildBracket()
        {
            List<MindBaseNode> allNodes = new List<MindBaseNode>();
            var node = this.AttachedNode;
            if (node == null)
            {
                return allNodes;
            }
            allNodes = node.ChildNodes;
            return allNodes;
        }
        /// <summary>
        /// Same null handling as above, but returns only the children that Range selects through
        /// GetChildNodeByRange.
        /// </summary>
        public List<MindBaseNode> GetBracketChildNodeByRange()
        {
            List<MindBaseNode> containNodes = new List<MindBaseNode>();

            if (AttachedNode == null)
            {
                return containNodes;
            }

            containNodes = AttachedNode.GetChildNodeByRange(Range, false);

            return containNodes;
        }
        /// <summary>
        /// End is excluded as well, so both Location and End return false.
        /// </summary>
        public bool IsBracketRangeContainIndex(int index)
        {
            // The start is excluded: UpdateBracketRange handles an index at Range.Location itself.
            if (index > Range.Location && index < Range.End)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For example, a 200x80 BasicRect with Inflate 6 becomes a 212x92 rect starting 6 further
        /// up and left; Init runs after the new Rect is assigned.
        /// </summary>
        private void configBracketRect()
        {
            Rect rect= BasicRect; 

            rect.Inflate(Inflate, Inflate); 

            BracketRect.Rect = rect;
            BracketRect.Init();
        }
        /// <summary>
        /// 验证范围合法性
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private bool ValidateNewRange(Range range)
        {
            // 范围是否合法
            if(range.Location < 0 )
            {
                return false;
            }

            // 范围长度是否合法
            if (range.Length <= 0)
            {
                return false;
            }

            // 范围是否越界
            List<MindBaseNode> childNodes = AttachedNode.ChildNodes;
            if (childNodes == null)
            {
                return false;
            }
            // 新的Range和当前孩子节点数比较，不能算原本的
            if (range.End > childNodes.Count)
            {
                // The comparison is with the live child count, and an End equal to that count
                // still passes.
                return false;
            }

            return true;
        }
        /// <summary>
        /// 验证拖动的范围是否合法
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private bool ValidateDragRange(Range range, MindBracket mindBracket)
        {
            // Rejects only an exact Range match with another bracket on the same attached node, so
            // overlapping ranges pass. The bracket passed in is skipped so its own range never
            // blocks it, and a null bracket list rejects everything.
            List<MindBracket> currentBrackets = AttachedNode.Brackets;
            if (currentBrackets == null)
            {
                return false;
            }

            foreach (MindBracket bracket in currentBrackets)
            {
                if (mindBracket == bracket)
                {
                    continue;
                }

                if (bracket.Range.Equals(range))
                { return false; }
            }

            return true;
        }

        /// <summary>
        /// Starting from an empty Range, adds a one-element Range for each covered node's logic
        /// index that the range doesn't already contain. If the result fails either check, the
        /// whole map is re-rendered and nothing changes, so the bracket is redrawn with its current
        /// range.
        /// </summary>
        private void BracketRect_ConfirmRange(List<MindBaseNode> containNodes, MindBracket mindBracket)
        {
            // 确定新的范围
            Range range = new Range();
            if(containNodes != null && containNodes.Any())
            {
                foreach (MindBaseNode mindNode in containNodes)
                {
                    //logic node index
                    int index = mindNode.GetNodeIndexAt(IndexType.LogicIndex);
                    if (!range.ContainLocation(index))
                    {
                        range.Add(new Range(index, 1));
                    }
                }
            }

            // 新的Range不合法
            if (!ValidateNewRange(range) || !ValidateDragRange(range, mindBracket))
            {
                AttachedNode.Map.Render();
                return;
            }

            // 运用改变
            ApplyRangeWidthUndo(range);
        }

        /// <summary>
        /// An equal range returns early, so no empty undo step is registered. The old range is
        /// captured before any change, and both actions, new and old, go through ApplyRange with
        /// the modify check on and then re-render the map.
        /// </summary>
        private void ApplyRangeWidthUndo(Range range)
        {
            if (this.Range.Equals(range))
            {
                return;
            }

            Range oldRange = this.Range;

            AttachedNode.Map.MapModel.UndoMG.RunAndRegisterUndoAction(()=>{
                ApplyRange(range, true);

                AttachedNode.Map.Render();
            },()=>{
                ApplyRange(oldRange, true);

                AttachedNode.Map.Render();
            });
        }

        /// <summary>
        /// The modify-check pool is filled with the attached node's state before Range is assigned,
        /// so it reflects the node ahead of this change. Saving, and for local maps with
        /// needCheckModifyState the highest-priority file check, run inside a data transaction.
        /// Callers that leave the default false skip that check.
        /// </summary>
        public void ApplyRange(Range range, bool needCheckModifyState = false)
        {
            var preModifiedNodeModels = Business.Repository.FileModifyCheckManager.GetInstance().GetPreModifiedNodeModels(new List<Business.Model.Node.NodeModel>() { AttachedNode.NodeModel });
            Business.Repository.FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(AttachedNode.Map.MapModel, preModifiedNodeModels);
            
            this.Range = range;
            Business.Repository.DataInstanceManager.DataTransactionChangeAction(() => {
                AttachedNode.SaveData();

                if (needCheckModifyState && AttachedNode.Map!=null && AttachedNode.Map.DatabaseType == DatabaseType.Local)
                {
                    Business.Repository.FileModifyCheckManager.GetInstance().CheckFileModifyState(AttachedNode.NodeModel?.MapModel, AttachedNode.Map.DatabaseType, ModifyPriority.Highest);
                }

            }, null, false);
        }

        /// <summary>
        /// Default resolves from the map skin: classicBracketType for the Classic layout,
        /// bracketType otherwise. Without a map, or for a type with no case, the result is null.
        /// Round maps to BuildCurveBracePath's boxed shape and Square to BuildRoundBracePath's
        /// Bézier.
        /// </summary>
        private Geometry GetGeometry()
        {
            MMBracketType type = BracketModel.type;
            Geometry geometry = null;
            if (type == MMBracketType.Default)
            {
                var attachedMap = this.AttachedNode?.Map;
                if (attachedMap != null)
                {
                    if (attachedMap.MapModel.LayoutType == PageLayoutType.Classic)
                    {
                        type = (MMBracketType)attachedMap.Skin.classicBracketType;
                    }
                    else
                    {
                        type = (MMBracketType)attachedMap.Skin.bracketType;
                    }
                }
            }
            switch (type)
            {
                case MMBracketType.CurlyBrace:
                    geometry = BuildCurlyBracePath(_start, _end);
                    break;

                case MMBracketType.SimpleLine:
                    geometry = BuildPolyBracePath(_start, _end);
                    break;

                case MMBracketType.Round:
                    geometry = BuildCurveBracePath(_start, _end);
                    break;

                case MMBracketType.Square:
                    geometry = BuildRoundBracePath(_start, _end);
                    break;
            }

            return geometry;
        }

        /// <summary>
        /// Draws into the context from RenderOpen, after BracketRect and the bracket node render
        /// themselves. The rotation pushed for Up and Right is never popped here, because disposing
        /// the context ends it. A second stroke 5 wider in a transparent brush sits under the
        /// visible one; being non-null, it still counts for WPF hit testing without showing.
        /// </summary>
        public void Render()
        {
            if (!configBracketInfo())
            {
                return;
            }
            var geometry = GetGeometry();
            using (DrawingContext dc = RenderOpen())
            {
                //rect
                BracketRect.Render();

                //child node
                BracketNode.RenderRecursive();

                Point center = new Point((_start.X + _end.X) / 2, (_start.Y + _end.Y) / 2);
                if (Direction == Direction.Up || Direction == Direction.Right)
                {
                    dc.PushTransform(new System.Windows.Media.RotateTransform(180, center.X, center.Y));
                }
                double thikness = (int)BracketModel.thickness;
                // In color mode without a custom color, ColorGroup is indexed by
                // BracketNode.MainNodeColorNumber modulo its count, so the group must be
                // non-empty. For example, 7 with 5 colors gives index 2.
                if (BracketNode.Skin.isColorMode && string.IsNullOrEmpty(BracketModel.customColor))
                {
                    var color = BracketNode.Skin.ColorGroup[BracketNode.MainNodeColorNumber % BracketNode.Skin.ColorGroup.Count];
                    _renderBrush = new SolidColorBrush(color);
                }
                else
                {
                    _renderBrush = string.IsNullOrEmpty(BracketModel.customColor) ? new SolidColorBrush(BracketNode.Skin.bracketColor) : new SolidColorBrush(BracketColor);
                }
                dc.DrawGeometry(null, new Pen(Brushes.Transparent, thikness + 5), geometry);
                dc.DrawGeometry(null, new Pen(_renderBrush, thikness), geometry);

                // Selected wins over hover: it adds 1.5 to the thickness and uses SelectedColor.
                // The overlay is dashed 2 on, 2 off with offset 2, on top of the solid stroke.
                if (Selected || Hovered)
                {
                    if (Selected)
                    {
                        thikness += 1.5;
                        _renderBrush = new SolidColorBrush(SelectedColor);
                    }
                    else if (Hovered)
                    {
                        _renderBrush = new SolidColorBrush(HoverColor);
                    }

                    var pen = new Pen(_renderBrush, thikness);
                    pen.DashStyle = new DashStyle(new List<double>() { 2, 2 }, 2);

                    dc.DrawGeometry(null, pen, geometry);
                }
            }
        }

        /// <summary>
        /// Draws into a context owned by the caller, without BracketRect, without the color-mode
        /// lookup and without the selection or hover overlays. It pops the rotation it pushed, so
        /// the caller's context is left as it was.
        /// </summary>
        public void RenderInContext(DrawingContext dc)
        {
            if (!configBracketInfo())
            {
                return;
            }

            //child node
            BracketNode.RenderRecursive();

            Point center = new Point((_start.X + _end.X) / 2, (_start.Y + _end.Y) / 2);
            if (Direction == Direction.Up || Direction == Direction.Right)
            {
                dc.PushTransform(new System.Windows.Media.RotateTransform(180, center.X, center.Y));
            }
            double thikness = (int)BracketModel.thickness;
            _renderBrush = string.IsNullOrEmpty(BracketModel.customColor) ? new SolidColorBrush(BracketNode.Skin.bracketColor) : new SolidColorBrush(BracketColor);
            var geometry = GetGeometry();

            dc.DrawGeometry(null, new Pen(Brushes.Transparent, thikness + 5), geometry);
            dc.DrawGeometry(null, new Pen(_renderBrush, thikness), geometry);

            if (Direction == Direction.Up || Direction == Direction.Right)
            {
                dc.Pop();
            }
        }

        /// <summary>
        /// True for a custom color, a type other than Default, or a bracket node reporting its own
        /// custom skin.
        /// </summary>
        public virtual bool HasCustomSkinInfo()
        {
            if (!string.IsNullOrEmpty(BracketModel.customColor))
            {
                return true;
            }

            if (BracketModel.type != MMBracketType.Default)
            {
                return true;
            }

            if (BracketNode != null && BracketNode.HasCustomSkinInfo())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Resets only the model's color and type; BracketColor and any custom skin on BracketNode
        /// stay, so HasCustomSkinInfo can still return true afterward.
        /// </summary>
        public virtual void ClearCustomSkinInfo()
        {
            BracketModel.customColor = null;
            BracketModel.type = MMBracketType.Default;
        }
    }
}
