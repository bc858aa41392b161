/*
 * Draws the selection frame of a bracket and lets the user drag one of its edges to change which
 * child nodes the bracket covers. ResizeStart records the starting rect, the drag limits and the
 * dragged edge. Each OnResize call clamps the mouse position, rebuilds Rect, collects the attached
 * node's children that the new rect covers, and redraws. ResizeEnd raises ConfirmContainNodes with
 * the list from the last OnResize. Render draws only while Selected, and calls Init to place the
 * handle strips it draws, which are also exposed to callers.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Bracket
{
    public class MindRect : MindVisual
    {
        private static bool DebugLog = false;

        private static readonly Color SelectedColor = Color.FromArgb(0xFF, 0x64, 0x82, 0xF0);
        private static readonly Color HoverColor    = Color.FromArgb(0x82, 0x44, 0xc0, 0xff);

        /// <summary>
        /// Thickness of each edge handle strip and its distance outside Rect; also used as the
        /// inset base for the handle dots.
        /// </summary>
        private static readonly int AdornerGap       = 10;
        /// <summary>
        /// Diameter of each handle dot; CircleDiam / 2 is integer division, so the dot offset is 2.
        /// </summary>
        private static readonly int CircleDiam       = 4;
        /// <summary>
        /// Spacing between the centre dot and each of the two side dots on a handle.
        /// </summary>
        private static readonly int CircleGap        = 6;
        private static readonly double _BorderRadius = 5;

        public Rect Rect { get; set; }

        public MindBracket AttachBracket;

        public bool Selected { get; set; }

        public Rect TopEdgeArea { get; private set; }
        protected Rect TopCircleArea { get; private set; }
        public Rect BottomEdgeArea { get; private set; }
        protected Rect BottomCircleArea { get; private set; }

        public Rect LeftEdgeArea { get; private set; }
        protected Rect LeftCircleArea { get; private set; }
        public Rect RightEdgeArea { get; private set; }
        protected Rect RightCircleArea { get; private set; }

        /// <summary>
        /// Rect as it was at ResizeStart; OnResize keeps the edges that are not being dragged at
        /// these values.
        /// </summary>
        Rect _rectBegin;
        Direction _resizeEdge;

        double _minPos;
        double _maxPos;

        Point _startPoint;

        /// <summary>
        /// A GraphRight layout gives Horizontal, which makes Render draw left and right handles;
        /// every other layout gives top and bottom handles.
        /// </summary>
        protected Orientation Orient
        {
            get
            {
                if (AttachBracket.AttachedNode.Map.MapModel.LayoutType == PageLayoutType.GraphRight)
                    return Orientation.Horizontal;
                else
                    return Orientation.Vertical;
            }
        }

        public static Rect RectZero { get => new Rect(0, 0, 0, 0); }

        public MindRect(MindBracket bracket)
        {
            AttachBracket = bracket;
        }

        /// <summary>
        /// Must be called before OnResize, because OnResize clamps against these limits and builds
        /// the new rect from the stored start rect.
        /// </summary>
        public void ResizeStart(Point mousePoint, double minPos, double maxPos, Direction startEdge)
        {
            _startPoint = mousePoint;
            _minPos = minPos;
            _maxPos = maxPos;
            _resizeEdge = startEdge;

            _rectBegin = Rect;
        }

        public void OnResize(Point mousePoint,bool bFishBone)
        {
            // For Left and Top, _minPos is the largest allowed coordinate and _maxPos the
            // smallest; for Right and Bottom, the roles swap. For example, dragging Left with
            // _minPos 100, _maxPos 20 and mouse X 150 gives left 100, so the width becomes
            // _rectBegin.Right - 100.
            switch (_resizeEdge)
            {
                case Direction.Left:
                    double left = mousePoint.X;
                    if (left > _minPos)
                        left = _minPos;
                    else if (left < _maxPos)
                        left = _maxPos;

                    Rect = new Rect(left, _rectBegin.Y, _rectBegin.Right - left, _rectBegin.Height);
                    break;
                case Direction.Top:
                    double top = mousePoint.Y;
                    if (top > _minPos)
                        top = _minPos;
                    else if (top < _maxPos)
                        top = _maxPos;

                    Rect = new Rect(_rectBegin.X, top, _rectBegin.Width, _rectBegin.Bottom - top);
                    break;
                case Direction.Right:
                    double right = mousePoint.X;
                    if (right < _minPos)
                        right = _minPos;
                    else if (right > _maxPos)
                        right = _maxPos;

                    Rect = new Rect(_rectBegin.X, _rectBegin.Y, right - _rectBegin.Left, _rectBegin.Height);
                    break;
                case Direction.Bottom:
                    double bottom = mousePoint.Y;
                    if (bottom < _minPos)
                        bottom = _minPos;
                    else if (bottom > _maxPos)
                        bottom = _maxPos;

                    Rect = new Rect(_rectBegin.X, _rectBegin.Y, _rectBegin.Width, bottom - _rectBegin.Top);
                    break;
            }

            // Membership is recomputed on every move, so the stored list always matches the rect
            // last drawn.
            _currentContainNodes = GetCurrentContainChilds(bFishBone);

            Render();
        }

        List<MindBaseNode> _currentContainNodes;

        /// <summary>
        /// Passes the list from the most recent OnResize; it stays null if OnResize has not run
        /// since construction.
        /// </summary>
        public void ResizeEnd()
        {
            ConfirmContainNodes?.Invoke(_currentContainNodes, AttachBracket);
        }

        /// <summary>
        /// Only direct children of the attached node are tested, by their ContentRect; the result
        /// is empty, not null, when there are none.
        /// </summary>
        protected List<MindBaseNode> GetCurrentContainChilds(bool bFishBone)
        {
            var childNodes = AttachBracket.AttachedNode.ChildNodes;

            List<MindBaseNode> res = new List<MindBaseNode>();

            if (childNodes != null && childNodes.Any())
            {
                foreach (var node in childNodes)
                {
                    var contentRect = node.ContentRect;

                    if (IsContainRect(contentRect, bFishBone))
                    {
                        res.Add(node);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// 判断括框是否包含节点。
        /// 括框可以代表己方，因为20221201产品的决定，原有实现有所修改。
        /// </summary>
        /// <remarks>
        /// 20221201产品的决定，括框可以代表己方。
        /// 为了统一原有"矩形中点++节点左侧中点"和本次的"整个矩形包含节点"两种判断方式，增加节点右侧中点判断。
        /// 若右侧的矩形贴边，矩形要向右扩大一些（算作括框选中的范围），因为贴边无法包含。
        /// </remarks>
        /// <param name="rect">被比较的矩形</param>
        /// <returns>如果rect被完全包含在括框里面或者rect中心点包含在括框里面，返回true。否则返回false</returns>
        protected bool IsContainRect(Rect rect,bool bFishBone)
        {
            // A node lying fully inside the bracket counts at once; the probe points below handle
            // nodes that only overlap it.
            if (Rect.Contains(rect))
                return true;

            var centerPoint = GetCenter(rect);
            Point point1 = centerPoint;
            Point point2 = centerPoint;

            // The probes depend on the dragged edge. For example, with Rect (0,0,100,50), a node
            // at (80,10,40,20) is not fully inside, but on a Top drag without fishbone the left
            // probe (80,20) is inside, so the node counts. For any other edge value, both probes
            // stay at the node's center.
            switch (_resizeEdge)
            {
                case Direction.Top:
                case Direction.Bottom:
                    if (bFishBone)
                    {
                        // For fishbone, the X comes from the bracket's own center, so only the
                        // node's vertical span decides.
                        point1 = new Point(GetCenter(this.Rect).X, rect.Top);//GetCenter获取符合当前模板的心点
                        point2 = new Point(GetCenter(this.Rect).X, rect.Bottom);//GetCenter获取符合当前模板的心点
                    }
                    else
                    {
                        point1 = new Point(rect.Left, centerPoint.Y);
                        point2 = new Point(rect.Right, centerPoint.Y);
                    }
                    break;
                case Direction.Left:
                case Direction.Right:
                    point1 = new Point(centerPoint.X, rect.Top);
                    point2 = new Point(centerPoint.X, rect.Bottom);
                    break;
            }

            if (Rect.Contains(point1) || Rect.Contains(point2))
                return true;

            return false;
        }

        protected Point GetCenter(Rect rect)
        {
            return new Point(rect.X + rect.Width / 2.0, rect.Y + rect.Height / 2.0);
        }

        public void Render()
        {
            // The early return for an unselected rect comes after the context is opened, so
            // nothing is drawn for it.
            using (var dc = this.RenderOpen())
            {
                if (!Selected)
                    return;
                MaterialDrawer drawer = NodeRender.GetInstance().MaterialDrawer;

                Brush outBorderBrush = new SolidColorBrush(SelectedColor);


                // Guidelines sit half a pixel outside Rect so the frame edges snap to device
                // pixels.
                dc.PushGuidelineSet(GenerateGuidelines(Rect.Location, Rect.Size));
                // The brush and pen are frozen when possible because they do not change after
                // creation.
                if (outBorderBrush.CanFreeze)
                {
                    outBorderBrush.Freeze();
                }
                Pen outBorderPen1 = new Pen(outBorderBrush, 4);
                if (outBorderPen1.CanFreeze)
                {
                    outBorderPen1.Freeze();
                }
                // Handle areas are recomputed from the current Rect before drawing, so they follow
                // every resize.
                Init();
                if (Orient == Orientation.Horizontal)
                    DrawLeftAndRightArea(outBorderBrush, dc);

                else
                    DrawTopAndBottomArea(outBorderBrush, dc);

                drawer.DrawRoundedRectangle(Rect, _BorderRadius, null, outBorderPen1, dc);
            }
        }

        /// <summary>
        /// Places handle strips centred on each side, half the side long and AdornerGap thick,
        /// outside Rect. For example, Rect (0,0,80,40) gives TopEdgeArea (20,-10,40,10),
        /// TopCircleArea (38,-7,4,4), LeftEdgeArea (-10,10,10,20) and LeftCircleArea (-7,18,4,4).
        /// </summary>
        public void Init()
        {
            var center = GetCenter(Rect);

            var edgeRectWith = Rect.Width / 4.0;
            var edgeRectLeft = center.X - edgeRectWith;
            var edgeRectTop = Rect.Top - AdornerGap;
            var edgeRectRight = center.X - CircleDiam / 2;

            TopEdgeArea = new Rect(edgeRectLeft, edgeRectTop, Rect.Width / 2.0, AdornerGap);
            // The +3 inset puts the 4-pixel dot inside the 10-pixel strip, leaving 3 pixels on
            // each side.
            TopCircleArea = new Rect(edgeRectRight, edgeRectTop + 3, CircleDiam, CircleDiam);
            BottomEdgeArea = new Rect(edgeRectLeft, Rect.Bottom, Rect.Width / 2.0, AdornerGap);
            BottomCircleArea = new Rect(edgeRectRight, Rect.Bottom + 3, CircleDiam, CircleDiam);

            var edgeRectHeight = Rect.Height / 4.0;
            var edgeRectTop1 = center.Y - edgeRectHeight;
            var edgeRectLeft1 = Rect.Left - AdornerGap;
            var edgeRectBottom1 = center.Y - CircleDiam / 2;

            LeftEdgeArea = new Rect(edgeRectLeft1, edgeRectTop1, AdornerGap, Rect.Height / 2.0);
            LeftCircleArea = new Rect(edgeRectLeft1 + 3, edgeRectBottom1, CircleDiam, CircleDiam);
            RightEdgeArea = new Rect(Rect.Right, edgeRectTop1, AdornerGap, Rect.Height / 2.0);
            RightCircleArea = new Rect(Rect.Right + 3, edgeRectBottom1, CircleDiam, CircleDiam);

        }

        /// <summary>
        /// Each strip is a filled rounded rectangle with three white dots in a row along it,
        /// centred on the middle dot and spaced by CircleGap.
        /// </summary>
        private void DrawTopAndBottomArea(Brush outBorderBrush, DrawingContext dc)
        {
            MaterialDrawer drawer = NodeRender.GetInstance().MaterialDrawer;

            drawer.DrawRoundedRectangle(TopEdgeArea, 3, outBorderBrush, null, dc);
            drawer.DrawCircle(TopCircleArea, Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(TopCircleArea.X - CircleGap,
                TopCircleArea.Y,
                TopCircleArea.Width,
                TopCircleArea.Height), Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(TopCircleArea.X + CircleGap,
                TopCircleArea.Y,
                TopCircleArea.Width,
                TopCircleArea.Height), Brushes.White, null, dc);

            drawer.DrawRoundedRectangle(BottomEdgeArea, 3, outBorderBrush, null, dc);
            drawer.DrawCircle(BottomCircleArea, Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(BottomCircleArea.X - CircleGap,
                BottomCircleArea.Y,
                BottomCircleArea.Width,
                BottomCircleArea.Height), Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(BottomCircleArea.X + CircleGap,
                BottomCircleArea.Y,
                BottomCircleArea.Width,
                BottomCircleArea.Height), Brushes.White, null, dc);
        }
        /// <summary>
        /// Same as the top and bottom handles, but the three dots are stacked vertically on each
        /// side strip.
        /// </summary>
        private void DrawLeftAndRightArea(Brush outBorderBrush, DrawingContext dc)
        {
            MaterialDrawer drawer = NodeRender.GetInstance().MaterialDrawer;

            drawer.DrawRoundedRectangle(LeftEdgeArea, 3, outBorderBrush, null, dc);
            drawer.DrawCircle(LeftCircleArea, Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(LeftCircleArea.X,
                LeftCircleArea.Y - CircleGap,
                LeftCircleArea.Width,
                LeftCircleArea.Height), Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(LeftCircleArea.X,
                LeftCircleArea.Y + CircleGap,
                LeftCircleArea.Width,
                LeftCircleArea.Height), Brushes.White, null, dc);

            drawer.DrawRoundedRectangle(RightEdgeArea, 3, outBorderBrush, null, dc);
            drawer.DrawCircle(RightCircleArea, Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(RightCircleArea.X,
                RightCircleArea.Y - CircleGap,
                RightCircleArea.Width,
                RightCircleArea.Height), Brushes.White, null, dc);
            drawer.DrawCircle(new Rect(RightCircleArea.X,
                RightCircleArea.Y + CircleGap,
                RightCircleArea.Width,
                RightCircleArea.Height), Brushes.White, null, dc);
        }

        /// <summary>
        /// Adds one X guideline for the left and one for the right edge, and one Y guideline for
        /// the top and one for the bottom, each offset 0.5 outward.
        /// </summary>
        protected GuidelineSet GenerateGuidelines(Point location, Size size)
        {
            GuidelineSet guides = new GuidelineSet();
            guides.GuidelinesX.Add(location.X - 0.5);
            guides.GuidelinesX.Add(location.X + size.Width + 0.5);
            guides.GuidelinesY.Add(location.Y - 0.5);
            guides.GuidelinesY.Add(location.Y + size.Height + 0.5);
            return guides;
        }

        /// <summary>
        /// Raised by ResizeEnd with the covered nodes and the bracket that owns this rect.
        /// </summary>
        public event UpdateContainHandler ConfirmContainNodes;

        public delegate void UpdateContainHandler(List<MindBaseNode> nodes, MindBracket mindBracket);
    }
}
