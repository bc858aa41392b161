/*
 * Shows and positions the on-canvas controls for the focused flow-chart node: a frame, an add-line
 * button, and one create-node button per FlowOrientation value, all added to the map's chart
 * control layer. InitChartVisuals must run before the other methods, because they use the frame
 * and buttons it creates. ConfigChartButtons hides the controls at once when focus is lost or
 * moves, then starts a 500 ms timer. The timer's callback shows the controls on the UI thread, but
 * only if the same node is still focused. SetChartCtrls lays out and renders every control
 * together and closes the shared flow-chart popup.
 */
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Line.Drag;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ELLEDEX.MapLibrary.Other;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartCtrlManager
    {
        public MindMap Map;
        /// <summary>
        /// Holds the last non-null focus node and keeps it after focus clears, so InitAddLineButton
        /// can still place the add-line button from it.
        /// </summary>
        public MindBaseNode CurrentNode { get; set; }

        public ControlFrame ChartControlFrame { get; set; }
        public ChartVisualButton AddLineButton { get; set; }
        public List<ChartVisualButton> ChartButtons;
        /// <summary>
        /// One-shot timer from the latest ConfigChartButtons call; each call replaces this
        /// reference with a new timer.
        /// </summary>
        private Timer showTimer;

        /// <summary>
        /// True while the controls are shown; ConfigChartButtons uses it to hide them when focus
        /// moves to another node.
        /// </summary>
        private bool _isShow;
        /// <summary>
        /// Side length of the square add-line button, in the same units as the node hover rect.
        /// </summary>
        private const double _newBtnSize = 13;

        public FlowChartCtrlManager(MindMap map)
        {
            Map = map;
            ChartButtons = new List<ChartVisualButton>();
        }
        public void InitChartVisuals()
        {
            // Clears the list so that repeated calls do not keep create-node buttons from an
            // earlier call.
            ChartButtons.Clear();

            ChartControlFrame = new ControlFrame();
            AddVisual(ChartControlFrame);

            AddLineButton = new ChartVisualButton(this, new Rect());
            AddLineButton.DefaultGeometry = Map.Chart_New_Line_geometry;
            AddLineButton.HoverBrush = new SolidColorBrush(Color.FromArgb(255, 140, 142, 153));
            AddLineButton.RenderBrush = new SolidColorBrush(Color.FromArgb(255, 140, 142, 153));
            AddVisual(AddLineButton);

            // Creates one create-node button for each FlowOrientation value; the button's Orient
            // decides where LayoutChartButton places and rotates it.
            foreach (var item in Enum.GetValues(typeof(FlowOrientation)))
            {
                var name = item.ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    FlowOrientation orient;
                    Enum.TryParse<FlowOrientation>(name, out orient);
                    var btn = new ChartVisualButton(this, new Rect());
                    btn.Orient = orient;
                    btn.ButtonType = ChartButtonType.CreateNode;
                    AddVisual(btn);
                    this.ChartButtons.Add(btn);
                }
            }
        }
        /// <summary>
        /// Focus is dropped for note items, for maps with any DatabaseType other than None, and for
        /// a flow-chart node that is being edited, so in these cases the controls end up hidden.
        /// </summary>
        public void ConfigChartButtons(MindBaseNode focusNode)
        {
            if (Map.MapModel.ItemType == MMItemType.Note)
            {
                focusNode = null;
            }
            if (Map.DatabaseType != DatabaseType.None)
            {
                focusNode = null;
            }
            var node = focusNode as FlowChartNode;
            if (node != null && node.IsEditing)
            {
                focusNode = null;
            }
            if (focusNode != null)
            {
                CurrentNode = focusNode;
            }
            // Hides the controls at once when there is no focus, or when the shown controls belong
            // to a different node; focusing the already shown node again leaves them visible.
            if (focusNode == null || (_isShow && ChartControlFrame.FocusNode != focusNode))
            {
                SetChartCtrls(false);
            }

            ChartControlFrame.FocusNode = focusNode;
            // The focus node is passed as the timer state, so the callback can tell whether focus
            // changed during the 500 ms delay.
            showTimer = new Timer(ToggleHideTip, focusNode, 500, Timeout.Infinite);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the check and the rendering are marshalled to the map's
        /// dispatcher. The comparison is by reference: if a later ConfigChartButtons call changed
        /// FocusNode in the meantime, this stale callback does nothing.
        /// </summary>
        private void ToggleHideTip(object state)
        {
            ((DispatcherObject)Map)?.Dispatcher.Invoke(() =>
            {
                if (ChartControlFrame.FocusNode != null && ChartControlFrame.FocusNode == state)
                {
                    SetChartCtrls(true);
                }
            });
        }
        public void ClearHoverState()
        {
            foreach (var btn in ChartButtons)
            {
                btn.ClearHoverState();
            }
        }
        public void AddVisual(Visual visual)
        {
            Map.ChartCtrlLayer.Children.Add(visual);
        }
        public void SetChartCtrls(bool showBtn)
        {
            _isShow = showBtn;
            ChartControlFrame.Render(showBtn);

            // The add-line button is repositioned from CurrentNode on every call, whether showing
            // or hiding.
            InitAddLineButton(AddLineButton);
            AddLineButton.Render(showBtn);

            if (ChartButtons.Any())
            {
                foreach (var btn in ChartButtons)
                {
                    // Layout happens only when showing; hiding just renders the buttons hidden at
                    // their last position.
                    if (showBtn)
                    {
                        this.LayoutChartButton(btn);
                        btn.DefaultGeometry = Map.Chart_New_Node_geometry;
                    }
                    btn.Render(showBtn);
                }
            }

            var popup = FlowChartPopup.SharedInstance;
            if (popup.IsOpen)
            {
                popup.Close();
            }
        }
        /// <summary>
        /// Places a create-node button at the frame's location, with a rotation and an offset
        /// inside the frame. For Bottom, a 100x40 frame and a 20x13 button give the offset
        /// ((100-20)/2, 40-13) = (40, 27), centred along the bottom edge.
        /// </summary>
        public void LayoutChartButton(ChartVisualButton chartBtn)
        {
            // With no focus node the frame surrounds nothing, so the button keeps its old
            // placement.
            if (chartBtn == null || ChartControlFrame.FocusNode == null)
            {
                return;
            }

            var orient = chartBtn.Orient;

            var frame = ChartControlFrame.Frame;
            chartBtn.Location = frame.Location;
            switch (orient)
            {
                // The rotated buttons use Size.Height across the edge they sit on and Size.Width
                // along it; Bottom leaves Angle as it was.
                case FlowOrientation.Left:
                    chartBtn.Angle = 90;
                    var offsetX = (frame.Height - chartBtn.Size.Width) / 2;
                    chartBtn.RelativeOffset = new Vector(chartBtn.Size.Height, offsetX);
                    break;
                case FlowOrientation.Top:
                    chartBtn.Angle = 180;
                    var offsetY = (frame.Width + chartBtn.Size.Width) / 2;
                    chartBtn.RelativeOffset = new Vector(offsetY, chartBtn.Size.Height);
                    break;
                case FlowOrientation.Right:
                    chartBtn.Angle = 270;
                    var tempX = frame.Width - chartBtn.Size.Height;
                    var tempY = (frame.Height + chartBtn.Size.Width) / 2;
                    chartBtn.RelativeOffset = new Vector(tempX, tempY);
                    break;
                case FlowOrientation.Bottom:
                    var offsetX1 = (frame.Width - chartBtn.Size.Width) / 2;
                    var offsetY1 = frame.Height - chartBtn.Size.Height;
                    chartBtn.RelativeOffset = new Vector(offsetX1, offsetY1);
                    break;
                default:
                    break;
            }
        }
        public void InitAddLineButton(ChartVisualButton chartBtn)
        {
            if (chartBtn == null || CurrentNode == null)
            {
                return;
            }
            var rect = CurrentNode.GetHoverRect();
            // Makes a 13x13 square just below the hover rect, flush with its right edge: a hover
            // rect with right 200 and bottom 80 gives (187, 80, 13, 13).
            var btnRect = new Rect(rect.Right - _newBtnSize, rect.Bottom, _newBtnSize, _newBtnSize);
            chartBtn.Frame = btnRect;
        }
    }
}
