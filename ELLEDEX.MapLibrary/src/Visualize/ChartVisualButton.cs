/*
 * Draws a small flow-chart control button as a DrawingVisual. Its geometry is scaled to the button
 * width, rotated by Angle, offset by RelativeOffset, and drawn in the hover brush while IsOnHover
 * is set. Changing IsOnHover re-renders the button, and when a CreateNode button enters hover it
 * opens the shared FlowChartPopup beside the manager's ChartControlFrame, on the side given by
 * Orient. A choice made in that popup comes back through ClickEventHandler and is forwarded to the
 * map together with this button.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.FlowChart;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Visualize
{
    public class ChartVisualButton : VisualButton
    {
        // 基础属性
        private bool _isOnHover;
        public double Angle { get; set; }
        public Vector RelativeOffset { get; set; }
        public ChartButtonType ButtonType { get; set; }
        public FlowOrientation Orient { get; set; }
        public FlowChartCtrlManager CtrlMgr;
        private ELLEDEX.MapLibrary.Other.Customize.FlowChartPopup.BtnClickHandler clickEvent;

        private int popGap = 5;

        public static readonly Brush DefaultBrush =
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#771890FF"));
        public static readonly Brush DefaultHoverBrush =
                  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1890FF"));

        public ChartVisualButton(FlowChartCtrlManager ctrlMgr, Rect frame = default(Rect), Brush renderColor = null) : base(frame, renderColor)
        {
            // Both brushes are set here only when no colour is passed; a caller-supplied colour
            // goes to the base constructor, and HoverBrush is left to the base class.
            if (renderColor == null)
            {
                RenderBrush = DefaultBrush;
                HoverBrush = DefaultHoverBrush;
            }

            CtrlMgr = ctrlMgr;
            // Render scales the geometry so that its bounds' width matches this 14-unit width.
            Size = new Size(14, 8);
        }

        /// <summary>
        /// 按钮是否处于悬停状态
        /// </summary>
        public bool IsOnHover
        {
            get => _isOnHover;
            set
            {
                // Setting the same value again does nothing, so repeated hover events neither
                // re-render nor reopen the popup.
                if (_isOnHover != value)
                {
                    _isOnHover = value;
                    OnHoverPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 清除悬停状态（用于解决按钮闪烁问题）
        /// </summary>
        public void ClearHoverState()
        {
            if (_isOnHover)
            {
                IsOnHover = false;
            }
        }

        /// <summary>
        /// 渲染按钮（支持动态角度）
        /// </summary>
        public override void Render(bool bRender = true)
        {
            // Opening and disposing an empty context clears whatever the button drew before, which
            // hides it.
            if (!bRender)
            {
                using (var dc = RenderOpen()) { }
                return;
            }

            using (var dc = RenderOpen())
            {
                Brush rc = RenderBrush;
                if (IsOnHover)
                {
                    rc = HoverBrush;
                }

                if (DefaultGeometry != null)
                {
                    var currentGeometry = DefaultGeometry;

                    // 选择几何形状
                    if (IsCheck && CheckedGeometry != null)
                    {
                        currentGeometry = CheckedGeometry;
                    }

                    Pen bp = null;
                    if (BorderBrush != null)
                    {
                        bp = new Pen(BorderBrush, 1);
                    }

                    // 使用动态的 Angle 属性
                    double ratio = Size.Width / currentGeometry.Bounds.Width;  // 动态计算 ratio
                    Point loc = new Point(Location.X + RelativeOffset.X, Location.Y + RelativeOffset.Y);
                    dc.PushTransform(new TranslateTransform(loc.X, loc.Y));
                    // The rotation is pushed after the translation, so it turns the button about
                    // its own location rather than about the canvas origin.
                    dc.PushTransform(new RotateTransform(Angle));

                    // A transparent brush still takes part in hit testing. This rectangle is 2
                    // units larger on every side (18 by 12 for the default size), so it widens the
                    // area that reacts to the mouse. It is drawn before the scale, so it stays in
                    // button units.
                    Rect rect = new Rect(Size);
                    rect.Inflate(2, 2);
                    dc.DrawRectangle(Brushes.Transparent, null, rect);
                    // For a geometry 28 units wide the ratio is 14 / 28 = 0.5, which shrinks the
                    // geometry to the button width.
                    dc.PushTransform(new ScaleTransform(ratio, ratio));
                    dc.DrawGeometry(rc, new Pen(rc, 1), currentGeometry);
                }
            }
        }

        /// <summary>
        /// 处理悬停状态变化
        /// </summary>
        private void OnHoverPropertyChanged()
        {
            // The popup opens only when hover begins; leaving hover just re-renders the button.
            if (_isOnHover && ButtonType == ChartButtonType.CreateNode)
            {
                ChartPanelPop();
            }

            Render();  // 统一的渲染调用
        }

        /// <summary>
        /// 显示 Popup 面板
        /// </summary>
        private void ChartPanelPop()
        {
            if (CtrlMgr == null)
            {
                return;
            }

            var map = CtrlMgr.Map;
            Point popPos = GetPopupPosition();
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times the popup is shown.
            clickEvent -= ClickEventHandler;
            clickEvent += ClickEventHandler;
            ELLEDEX.MapLibrary.Other.Customize.FlowChartPopup.SharedInstance.ShowInPosition(map, popPos, clickEvent);
        }


        /// <summary>
        /// 获取 Popup 显示位置
        /// </summary>
        private Point GetPopupPosition()
        {
            Point popPos = new Point();

            var node = CtrlMgr.CurrentNode;

            // 设置 Popup 方向
            var com = ELLEDEX.MapLibrary.Other.Customize.FlowChartPopup.SharedInstance;
            // Buttons on the left or right get a vertical popup layout; buttons on the top or
            // bottom get a horizontal one.
            if (Orient == FlowOrientation.Left || Orient == FlowOrientation.Right)
            {
                com.SetPopOrient(Orientation.Vertical);
            }
            else
            {
                com.SetPopOrient(Orientation.Horizontal);
            }

            var popSize = com.Size;  // 使用实际大小
            var frame = CtrlMgr.ChartControlFrame;

            // 计算位置
            switch (Orient)
            {
                // An Orient outside these four cases leaves the position at (0,0).
                case FlowOrientation.Left:
                    popPos = new Point(frame.Left - popSize.Width - popGap,
                                     frame.Center.Y - popSize.Height / 2);
                    break;
                case FlowOrientation.Top:
                    popPos = new Point(frame.Center.X - popSize.Width / 2,
                                     frame.Top - popSize.Height - popGap);
                    break;
                // Example: with frame.Right at 200, Center.Y at 100 and a 40 by 60 popup, the
                // result is (205, 70), which is popGap to the right and vertically centred on the
                // frame.
                case FlowOrientation.Right:
                    popPos = new Point(frame.Right + popGap,
                                     frame.Center.Y - popSize.Height / 2);
                    break;
                case FlowOrientation.Bottom:
                    popPos = new Point(frame.Center.X - popSize.Width / 2,
                                     frame.Bottom + popGap);
                    break;
            }

            return popPos;
        }

        /// <summary>
        /// 处理按钮点击事件
        /// </summary>
        private void ClickEventHandler(MMBorderType border)
        {
            CtrlMgr.Map.ClickAtFlowChartButtonUp(this, border);
        }
    }
}
