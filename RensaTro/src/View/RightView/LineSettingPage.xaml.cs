/*
 * Shows and edits the style of lines (type, thickness, end arrows, colour) and the map background
 * colour. The owner sets the public properties to show the current values; their setters update
 * the combo boxes or brushes but raise no change events. User edits go the other way: the
 * selection-changed handlers and the two quick colour lists map the chosen item back to a value,
 * store it, and raise the matching event with the page itself, so subscribers read the new value
 * from its properties. The colour buttons and the 'more colours' list item raise PopColorPick
 * instead, so the host can show a full colour picker.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;
using RensaTro.Data.Setting;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// LineSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class LineSettingPage : Grid
    {
        /// <summary>
        /// Backing store for MapBackColor, default white; bindings or direct SetValue calls on it
        /// bypass the null replacement in the CLR wrapper below.
        /// </summary>
        public static readonly DependencyProperty MapBackColorProperty = DependencyProperty.Register(
            "MapBackColor",
            typeof(SolidColorBrush),
            typeof(LineSettingPage),
            new PropertyMetadata(Brushes.White, null)
        );

        /// <summary>
        /// Brush form of LineColor, rebuilt by the LineColor setter whenever the string is
        /// assigned; it stays white until that first assignment.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(
            "LineBrush",
            typeof(Brush),
            typeof(LineSettingPage),
            new PropertyMetadata(Brushes.White, null)
        );

        public UIElement CurrentDragEvent;

        #region Pop pick color
        
        /// <summary>
        /// Carries the element the picker should anchor to, which colour is being chosen, and the
        /// current colour so the picker can preselect it.
        /// </summary>
        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        /// <summary>
        /// 弹出颜色调色板时的委托
        /// </summary>
        public event PopColorPickHandler PopColorPick;

        #endregion Pop pick color



        /// <summary>
        /// Every change event passes the page itself, and the backing value is stored before the
        /// event fires, so subscribers read the new value from the page's properties.
        /// </summary>
        public delegate void AppearanceAttributeChange(LineSettingPage stylePage);

        #region 样式属性改变
        /// <summary>
        /// 线属性改变（线型）
        /// </summary>
        public event AppearanceAttributeChange LineTypeChanged;

        /// <summary>
        /// 线属性改变（线的粗细）
        /// </summary>
        public event AppearanceAttributeChange LineThicknessChanged;

        /// <summary>
        /// 线属性改变（线的颜色）
        /// </summary>
        public event AppearanceAttributeChange LineColorChanged;

        /// <summary>
        /// 画布样式属性改变（地图的背景色）
        /// </summary>
        public event AppearanceAttributeChange MapColorChanged;

        /// <summary>
        /// 线属性改变（线两端的属性改变）
        /// </summary>
        public event AppearanceAttributeChange LineCapChanged;
        #endregion


        /// <summary>
        /// 画布背景色属性
        /// </summary>
        public SolidColorBrush MapBackColor
        {
            get => (SolidColorBrush)GetValue(MapBackColorProperty);
            set
            {

                // A null value is replaced with a new white brush, e.g. when a background
                // quick-list item with no ContentBrush is clicked.
                SolidColorBrush converted;
                if (value != null)
                {
                    converted = value;
                }
                else
                {
                    converted = new SolidColorBrush(Colors.White);
                }

                SetValue(MapBackColorProperty, converted);
            }
        }

        /// <summary>
        /// 线的颜色属性（Brush类型）
        /// </summary>
        public Brush LineBrush
        {
            get => (Brush)GetValue(LineBrushProperty);
            set => SetValue(LineBrushProperty, value);
        }

        private MMLineType _lineType;
        /// <summary>
        /// 线型
        /// </summary>
        public MMLineType LineType
        {
            get
            {
                return _lineType;
            }
            set
            {
                // The field must be stored first because SyncLineType reads _lineType to pick the
                // combo index; setting that index raises no LineTypeChanged while no element holds
                // mouse capture.
                _lineType = value;
                SyncLineType();
            }
        }

        private MMLineThickness _lineThickness;
        /// <summary>
        /// 线的粗细
        /// </summary>
        public MMLineThickness LineThickness
        {
            get
            {
                return _lineThickness;
            }
            set
            {
                // Same order as LineType: the field first, then the combo box, which
                // SyncLineThickness sets from _lineThickness.
                _lineThickness = value;
                SyncLineThickness();
            }
        }

        /// <summary>
        /// 线两端的样式
        /// </summary>
        public LineCapType[] LineCapTypes {
            get
            {
                return _lineCapsTypes;
            }
            set
            {
                // The array is kept by reference, so later in-place writes by
                // lineCapBox_SelectionChanged also change the array the caller passed in; null is
                // stored and leaves arrowBox unchanged.
                _lineCapsTypes = value;
                SyncLineCap(_lineCapsTypes);
            }
        }

        private string _lineColor;
        /// <summary>
        /// 线的颜色
        /// </summary>
        public string LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                // Null becomes the black rgba string; any other value, including an empty string,
                // is stored as given, and LineBrush is then rebuilt from the stored string.
                if (value != null)
                {
                    _lineColor = value;
                }
                else
                {
                    _lineColor = Utils.BrushToRgbaStr(new SolidColorBrush(Colors.Black));
                }
                LineBrush = Utils.BrushFromRgbaStr(_lineColor);
            }
        }


        //表示线的起点和终点的样式，箭头或者没有值
        public LineCapType[] _lineCapsTypes = new LineCapType[2];

        public LineSettingPage()
        {
            InitializeComponent();

            //初始化线条颜色快速选择的列表，获取从ColorCacheManager中返回的颜色列表数据集合
            this.lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;

            //初始化画布颜色快速选择的列表，获取从ColorCacheManager返回的颜色列表数据集合
            this.MapColorPickerList.DataContext = ColorCacheManager.GetInstance().MapColorItems;

            //鼠标弹起事件时，弹出拾取色板，或者快速设置颜色
            this.lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;

            // Both quick lists share one handler, which tells them apart by sender.
            this.MapColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
        }

        /// <summary>
        /// Handles a click in either quick colour list. It picks the target from the sender, then
        /// either forwards to the full picker for the 'more' item, or applies the clicked swatch,
        /// raises the change event and records a tracking event; with no selected item nothing
        /// happens.
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            //保存颜色选择器的实例（可以是节点线的，也可能是画布背景的）
            ColorPickerItem item = null;

            // The defaults assume the background list and are switched below when the line list
            // raised the event.
            ColorPickType pickType = ColorPickType.MapBack;

            SolidColorBrush selectedBrush = MapBackColor;

            if (sender.Equals(lineColorPickerList))
            {
                pickType = ColorPickType.Line;
                //如果是节点线的颜色快速设置列表传递了点击的事件，则保存当前选择的item的实例
                selectedBrush = Utils.BrushFromRgbaStr(LineColor);

                item = lineColorPickerList.SelectedItem as ColorPickerItem;
            }
            else if (sender.Equals(MapColorPickerList))
            {
                //如果传递的是画布颜色快速设置的事件，则保存当前选择的item的实例
                item = MapColorPickerList.SelectedItem as ColorPickerItem;
            }

            //UI元素
            FrameworkElement frm = sender as FrameworkElement;

            if (item != null)
            {
                //如果点击的这个item含有弹出色彩拾取板的属性则触发PopColorPick委托事件
                //意味着现在选择点击的是颜色快速设置下拉列表中的‘更多颜色’按钮
                if (item.IsMoreItem)
                {
                    // This returns before any value changes or tracking; the host applies whatever
                    // colour is picked.
                    PopColorPick?.Invoke(frm, pickType, selectedBrush);
                    return;
                }

                switch (pickType)
                {

                    //节点线的颜色属性的设置
                    case ColorPickType.Line:

                        //如果点击了清除颜色的按钮，则设置属性为空
                        if (item.ContentBrush == null)
                        {
                            // Clearing stores an empty string rather than null, so the
                            // null-to-black rule of the LineColor setter does not apply.
                            LineColor = "";
                        }
                        else
                        {
                            //不为空则设置颜色属性
                            LineColor = Utils.BrushToRgbaStr(item.ContentBrush);
                        }
                        LineColorChanged?.Invoke(this);
                        break;

                    //画布背景色属性的设置
                    case ColorPickType.MapBack:
                        // A null ContentBrush becomes white through the MapBackColor setter.
                        MapBackColor = item.ContentBrush;
                        MapColorChanged?.Invoke(this);
                        break;
                }

                //埋点统计
                switch (pickType)
                {
                    // Tracking is recorded only after a swatch is applied, not on the 'more
                    // colours' path.
                    case ColorPickType.Line:
                        TrackManager.Instance.RecordEvent("皮肤", "节点连线颜色快速设置");
                        break;
                    case ColorPickType.MapBack:
                        TrackManager.Instance.RecordEvent("皮肤", "画布背景色快速设置");
                        break;
                }
            }
        }



        //同步区域

        /// <summary>
        /// 同步线的线型的样式，把线型进行数值化，绑定到下拉列表的Index编号
        /// </summary>
        private void SyncLineType()
        {
            // The helper maps the enum to a combo position, so the item order in lineTypeBox must
            // match its mapping; LineType(index) in the selection handler is the reverse lookup.
            int index = BaseLineHelper.ShareInstance().LineTypeIndex(_lineType);
            lineTypeBox.SelectedIndex = index;
        }

        /// <summary>
        /// 同步线的粗细属性
        /// </summary>
        private void SyncLineThickness()
        {
            // Same mapping rule as SyncLineType, for thickness positions in lineThicknessBox.
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            lineThicknessBox.SelectedIndex = index;
        }

        /// <summary>
        /// 同步线的线端属性（箭头或者无样式）
        /// </summary>
        /// <param name="lineCaps"></param>
        private void SyncLineCap(LineCapType[] lineCaps)
        {
            if (lineCaps != null)
            {
                // The two ends map to combo items as: 0 no arrows, 1 arrow only on element [1], 2
                // arrow only on element [0], 3 both. These four tests cover every combination, so
                // any non-null two-element array selects exactly one item.
                if ((lineCaps[0] != LineCapType.ArrowHead) && (lineCaps[1] != LineCapType.ArrowHead))
                {
                    arrowBox.SelectedIndex = 0;
                    return;
                }
                if ((lineCaps[0] != LineCapType.ArrowHead) && (lineCaps[1] == LineCapType.ArrowHead))
                {
                    arrowBox.SelectedIndex = 1;
                    return;
                }
                if ((lineCaps[0] == LineCapType.ArrowHead) && (lineCaps[1] != LineCapType.ArrowHead))
                {
                    arrowBox.SelectedIndex = 2;
                    return;
                }
                if ((lineCaps[0] == LineCapType.ArrowHead) && (lineCaps[1] == LineCapType.ArrowHead))
                {
                    arrowBox.SelectedIndex = 3;
                    return;
                }
            }
        }

        //选择变化的区域

        /// <summary>
        /// 线型的下拉框选择变化事件（下拉列表的UI形式进行设置节点线的线型）
        /// </summary>
        private void lineTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //判断是否是当前控件引发的属性值变化触发的事件
            if (Mouse.Captured == null) return;

            //意味着没有选择到下拉列表中的线型，不做任何事情，直流返回
            if (lineTypeBox.SelectedIndex < 0) return;

            //保存选中的下拉列表的线型值，Index的值对应不同的枚举类型中的编号
            int index = lineTypeBox.SelectedIndex;
            //根据当前选中的Index编号，得到对应的枚举中项的值
            MMLineType type = BaseLineHelper.ShareInstance().LineType(index);

            //如果和当前的线型一致，则说明不需要做任何操作
            if (_lineType == type) return;

            //不一致，则进行线型的设置
            _lineType = type;
            // Reached only while some element holds mouse capture, an item is selected, and the
            // mapped type differs from _lineType. Index changes made by SyncLineType while nothing
            // holds capture are dropped by the first guard, so code-set values raise no event.
            LineTypeChanged?.Invoke(this);
        }

        /// <summary>
        /// 设置画布背景色按钮的单击
        /// </summary>
        private void mapBackColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // FrameworkElement-->能表示当前正在操作的颜色下拉列表集合的元素
            FrameworkElement anchor = sender as FrameworkElement;
            // The current background colour is passed as the picker's preselection.
            PopColorPick?.Invoke(anchor, ColorPickType.MapBack, MapBackColor);
        }

        /// <summary>
        /// 线的颜色拾取按钮的单击
        /// </summary>
        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获取当前正在选择的颜色列表集合的元素
            FrameworkElement anchor = sender as FrameworkElement;
            // 获取当前已经选择的颜色
            SolidColorBrush brush = Utils.BrushFromRgbaStr(LineColor);
            // 调用绑定的事件：弹出拾取色板
            PopColorPick?.Invoke(anchor, ColorPickType.Line, brush);
        }

        /// <summary>
        /// 线的粗细属性选择改变
        /// </summary>
        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same capture guard as lineTypeBox_SelectionChanged stops SyncLineThickness from
            // raising LineThicknessChanged while nothing holds capture.
            if (Mouse.Captured == null) return;

            //下拉列表没有选择任何项，直流返回
            if (lineThicknessBox.SelectedIndex < 0) return;

            //保存选中的下拉列表的线的粗细值，Index的值对应枚举中的定义
            int index = lineThicknessBox.SelectedIndex;
            //根据编号得到枚举中的实际的枚举值
            MMLineThickness thickness = BaseLineHelper.ShareInstance().LineThickness(index);

            //如果相同，没发生变化，直接返回
            if (_lineThickness == thickness) return;

            //不一致则修改
            _lineThickness = thickness;
            // The field is updated before the event, so subscribers read the new LineThickness.
            LineThicknessChanged?.Invoke(this);
        }


        /// <summary>
        ///线两端的样式（箭头或者无样式）
        /// </summary>
        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is stricter than the other handlers: it runs only when arrowBox itself holds
            // mouse capture.
            if (Mouse.Captured != arrowBox) return;
            if (arrowBox.SelectedIndex < 0) return;

            int index = arrowBox.SelectedIndex;
            // The helper returns a start/end pair for the combo position, the reverse of the
            // mapping in SyncLineCap.
            var lineCaps = BaseLineHelper.ShareInstance().GetLineCapType(index);
            // This writes into the existing array instead of assigning LineCapTypes, so
            // SyncLineCap does not run again and the caller's array changes in place; it needs
            // LineCapTypes to hold at least two entries.
            LineCapTypes[0] = lineCaps[0];
            LineCapTypes[1] = lineCaps[1];
            LineCapChanged?.Invoke(this);

        }

    }
}
