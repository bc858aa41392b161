/*
 * A WPF panel for editing the look of one or more selected mind-map connection lines: color,
 * thickness, end arrows and line type. Outside code pushes current values in through SyncLines or
 * the property setters, which move the combo boxes and the color brush. User edits in those
 * controls write the backing fields and raise one event per attribute, passing this page so the
 * listener reads the new value from its properties. Colors come either from a cached swatch list
 * or from an external dialog requested through PopColorPick and answered through backPopColorPick.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using RensaTro.Data.Setting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// NodeLinePage.xaml 的交互逻辑
    /// </summary>
    public partial class NodeLinePage : UserControl
    {
        /// <summary>
        /// Raised when a full color dialog is needed; the handler receives the element to anchor it
        /// to, the pick kind and the currently shown color.
        /// </summary>
        public event PopColorPickHandler PopColorPick;
        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        #region 线条颜色
        /// <summary>
        /// Brush shown for the line color; it stays at the registered white default until LineColor
        /// is first assigned.
        /// </summary>
        public Brush NodeLineBrush
        {
            get { return (Brush)GetValue(NodeLineBrushProperty); }
            set { SetValue(NodeLineBrushProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NodeLineBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NodeLineBrushProperty =
            DependencyProperty.Register("NodeLineBrush", typeof(Brush), typeof(NodeLinePage), new PropertyMetadata(Brushes.White));

        public event AppearanceAttributeChange LineColorChanged;
        public delegate void AppearanceAttributeChange(NodeLinePage stylePage);

        /// <summary>
        /// Color kept as the string form produced by Utils.BrushToRgbaStr.
        /// </summary>
        private String _lineColor;

        /// <summary>
        /// 连接线颜色
        /// </summary>
        public String LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                // SyncLines passes null when the selected lines disagree on color, and that null
                // is replaced by black's string, so after any set the getter holds a non-null
                // value; an empty string from the swatch list is stored as it is.
                if (value != null)
                {
                    _lineColor = value;
                }
                else
                {
                    _lineColor = Utils.BrushToRgbaStr(new SolidColorBrush(Colors.Black));
                }
                // Re-derived on every set so the displayed brush always follows the stored string.
                NodeLineBrush = Utils.BrushFromRgbaStr(_lineColor);
            }
        }

        /// <summary>
        /// Opens the full picker for this page's own button, seeded with the current color.
        /// </summary>
        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            SolidColorBrush brush = Utils.BrushFromRgbaStr(LineColor);
            PopColorPick?.Invoke(element, ColorPickType.NodeLine, brush);
        }

        /// <summary>
        /// 颜色选择对话框选中颜色后回调
        /// </summary>
        /// <param name="brush"></param>

        public void backPopColorPick(SolidColorBrush brush)
        {
            // Callback from the external dialog: going through the setter also refreshes
            // NodeLineBrush before listeners are told.
            LineColor = Utils.BrushToRgbaStr(brush);
            LineColorChanged(this);
        }

        #endregion

        #region 线条粗细
        private MMLineThickness _lineThickness;


        /// <summary>
        /// 线条粗细
        /// </summary>
        public MMLineThickness LineThickness
        {
            get
            {
                return _lineThickness;
            }
            set
            {
                _lineThickness = value;
                SyncLineThickness();
            }
        }
        public event AppearanceAttributeChange LineThicknessChanged;

        private void SyncLineThickness()
        {
            // The shared helper turns the enum into a combo position.
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            this.lineThicknessBox.SelectedIndex = index;
        }

        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assignments to SelectedIndex from the Sync methods also raise this event; the check
            // drops changes made while no element holds mouse capture, so normally only a user
            // pick from the open dropdown reaches LineThicknessChanged.
            if (Mouse.Captured == null)
            {
                return;
            }
            if (this.lineThicknessBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.lineThicknessBox.SelectedIndex;
            MMLineThickness lineThickness = BaseLineHelper.ShareInstance().LineThickness(index);
            // Re-picking the stored thickness raises no event.
            if (_lineThickness == lineThickness)
            {
                return;
            }
            _lineThickness = lineThickness;
            LineThicknessChanged?.Invoke(this);
        }

        #endregion

        #region 线条箭头
        /// <summary>
        /// 线条头尾
        /// </summary>
        public ELLEDEX.Constant.Enums.LineCapType[] _lineCapsTypes = new LineCapType[2];
        /// <summary>
        /// Two-element array; the arrow combo reads element 0 and element 1 separately.
        /// </summary>
        public ELLEDEX.Constant.Enums.LineCapType[] LineCapTypes
        {
            get
            {
                return _lineCapsTypes;
            }
            set
            {
                // The array reference itself is kept, not a copy, and lineCapBox_SelectionChanged
                // writes into it in place, so the array the caller handed in is changed too.
                _lineCapsTypes = value;
                SyncLineCap(_lineCapsTypes);
            }
        }

        public event AppearanceAttributeChange LineCapChanged;

        private void SyncLineCap(LineCapType[] lineCaps)
        {
            if (lineCaps != null)
            {
                // Combo positions: 0 no arrow on either element, 1 arrow on element 1 only, 2
                // arrow on element 0 only, 3 arrows on both. Uncertain counts as not an arrow, so
                // {Uncertain, Uncertain} from a mixed selection shows position 0; a null array
                // leaves the combo untouched.
                if (lineCaps[0] != LineCapType.Arrow && lineCaps[1] != LineCapType.Arrow)
                {
                    arrowBox.SelectedIndex = 0;
                }
                else if (lineCaps[0] != LineCapType.Arrow && lineCaps[1] == LineCapType.Arrow)
                {
                    arrowBox.SelectedIndex = 1;
                }
                else if (lineCaps[0] == LineCapType.Arrow && lineCaps[1] != LineCapType.Arrow)
                {
                    arrowBox.SelectedIndex = 2;
                }
                else if (lineCaps[0] == LineCapType.Arrow && lineCaps[1] == LineCapType.Arrow)
                {
                    arrowBox.SelectedIndex = 3;
                }
            }
        }

        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stricter than the other handlers: capture must be held by arrowBox itself.
            if (Mouse.Captured != arrowBox)
            {
                return;
            }
            if (this.arrowBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.arrowBox.SelectedIndex;
            // Unlike thickness and type, there is no equality check here, so re-picking the same
            // arrow style still raises LineCapChanged.
            LineCapType[] capTypes = BaseLineHelper.ShareInstance().GetLineCapType(index);
            LineCapTypes[0] = capTypes[0];
            LineCapTypes[1] = capTypes[1];
            LineCapChanged?.Invoke(this);
        }


        #endregion

        #region 线条类型

        private MMLineType _lineType;

        /// <summary>
        /// 线条类型
        /// </summary>
        public MMLineType LineType
        {
            get
            {
                return _lineType;
            }
            set
            {
                _lineType = value;
                SyncLineType();
            }
        }
        public event AppearanceAttributeChange LineTypeChanged;

        private void SyncLineType()
        {
            int index = GetLineTypeIndex(_lineType);
            this.lineTypeBox.SelectedIndex = index;
        }

        /// <summary>
        /// Maps combo positions 0 to 4 to line types; filled in the constructor and read by both
        /// lookups below.
        /// </summary>
        Dictionary<int, MMLineType> lineTypeIndexDic;
        private void InitLineIndexDic()
        {
            lineTypeIndexDic = new Dictionary<int, MMLineType>();
            lineTypeIndexDic.Add(0, MMLineType.Curve);
            lineTypeIndexDic.Add(1, MMLineType.Direct);
            lineTypeIndexDic.Add(2, MMLineType.RightAngle);
            lineTypeIndexDic.Add(3, MMLineType.CurveB);
            lineTypeIndexDic.Add(4, MMLineType.Lightning);
        }
        private int GetLineTypeIndex(MMLineType lineType)
        {
            // FirstOrDefault returns a default pair with key 0 when no entry matches, so a type
            // not listed here selects position 0.
            int index = lineTypeIndexDic.FirstOrDefault(p => p.Value == lineType).Key;
            return index;
        }
        private MMLineType GetLineTypebyIndex(int index)
        {
            MMLineType lineType = MMLineType.Curve;
            // Any index outside 0 to 4 falls back to Curve.
            if (index >= 0 && index <= 4)
            {
                lineType = lineTypeIndexDic[index];
            }
            return lineType;
        }
        private void lineTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                return;
            }
            if (this.lineTypeBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.lineTypeBox.SelectedIndex;
            MMLineType lineType = GetLineTypebyIndex(index);
            if (_lineType == lineType)
            {
                return;
            }
            _lineType = lineType;
            LineTypeChanged?.Invoke(this);
        }

        /// <summary>
        /// 切换了皮肤
        /// </summary>
        /// <param name="mindMap"></param>
        public void onMapSkinChange(MindMap mindMap)
        {
            if (mindMap == null)
            {
                return;
            }
            // Both the line type and arrow sections are hidden or shown together, driven by the
            // same isCustomArraw result.
            if (mindMap.isCustomArraw())
            {
                this.lineTypeBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lineTypeBorder.Visibility = Visibility.Visible;
            }

            if (mindMap.isCustomArraw())
            {
                this.lineArrawBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lineArrawBorder.Visibility = Visibility.Visible;
            }
        }

        #endregion


        #region 工具方法
        /// <summary>
        /// The first line seeds every value and each later line is compared against it; any
        /// disagreement marks the attribute as mixed. Example: two lines colored A and B, i=0 seeds
        /// A, i=1 differs so lineColor becomes null and the setter shows black. Line type is taken
        /// from the first line only and never compared. An empty list leaves the defaults: null
        /// color (black), Thin, both caps Uncertain (arrow position 0) and Curve.
        /// </summary>
        public void SyncLines(List<MindLine> listLine, MindMap mindMap)
        {
            String lineColor = null;
            MMLineThickness lineThickness = MMLineThickness.Thin;
            LineCapType[] lineCaps = { LineCapType.Uncertain, LineCapType.Uncertain };
            MindBaseNode attchedNode = null;
            MMLineType lineType = MMLineType.Curve;
            int count = listLine.Count;
            for (int i = 0; i < count; i++)
            {
                MindLine line = listLine[i];
                attchedNode = line.AttachedNode;
                if (i == 0)
                {
                    lineColor = mindMap.GetLineColor(attchedNode, line);
                    lineThickness = mindMap.GetLineThickness(attchedNode, line);
                    lineCaps = mindMap.GetLineCaps(attchedNode, line);
                    lineType = mindMap.GetLineTypeIncludeSkin(attchedNode, line);
                }

                // Once the color has become null it is no longer compared, so it stays mixed for
                // the rest of the loop.
                if (!String.IsNullOrEmpty(lineColor) && lineColor != mindMap.GetLineColor(attchedNode, line))
                {
                    lineColor = null;
                }

                if (lineThickness != mindMap.GetLineThickness(attchedNode, line))
                {
                    lineThickness = MMLineThickness.Uncertain;
                }
                if (!MindBaseNode.isEqualCap(lineCaps, mindMap.GetLineCaps(attchedNode, line)))
                {
                    lineCaps = new LineCapType[] { LineCapType.Uncertain, LineCapType.Uncertain };
                }
            }
            // Each setter moves its combo box; these assignments raise no attribute events, as no
            // event is invoked from the setters.
            LineColor = lineColor;
            LineThickness = lineThickness;
            LineCapTypes = lineCaps;
            LineType = lineType;
        }

        #endregion
        /// <summary>
        /// InitLineIndexDic must run before LineType or SyncLines is used, since GetLineTypeIndex
        /// reads the dictionary it fills.
        /// </summary>
        public NodeLinePage()
        {
            InitializeComponent();
            lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            InitLineIndexDic();
        }

        /// <summary>
        /// Only lineColorPickerList is wired to this handler; the MapBack default is replaced by
        /// Line once the sender is recognised.
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ColorPickerItem colorPickerItem = null;
            ColorPickType pickType = ColorPickType.MapBack;
            SolidColorBrush brush = NodeLineBrush as SolidColorBrush;
            if (sender.Equals(lineColorPickerList))
            {
                pickType = ColorPickType.Line;
                brush = Utils.BrushFromRgbaStr(this.LineColor);
                colorPickerItem = lineColorPickerList.SelectedItem as ColorPickerItem;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (colorPickerItem != null)
            {
                // The "more" entry defers to the external dialog instead of applying a color
                // directly.
                if (colorPickerItem.IsMoreItem)
                {
                    PopColorPick?.Invoke(element, pickType, brush);
                }
                else
                {
                    if (pickType == ColorPickType.Line)
                    {
                        // A swatch with no brush stores an empty string rather than null, so the
                        // setter's black substitution does not apply.
                        if (colorPickerItem.ContentBrush == null)
                        {
                            this.LineColor = "";
                        }
                        else
                            this.LineColor = Utils.BrushToRgbaStr(colorPickerItem.ContentBrush);
                        LineColorChanged?.Invoke(this);
                    }
                }
            }
        }
    }
}
