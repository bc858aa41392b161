/*
 * Shows and edits the style of one or more selected node lines: colour, thickness and end arrows.
 * The owner calls SyncLines, which merges the lines' effective styles into one value per attribute
 * and assigns them to the properties; those setters update the brush and combo boxes without
 * raising events. User edits in the quick colour list, the thickness combo and the arrow combo
 * store the new value and raise LineColorChanged, LineThicknessChanged or LineCapChanged with the
 * page itself. A full colour picker is requested through PopColorPick, and the chosen colour comes
 * back through backPopColorPick.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker.Manager;
using RensaTro.Data.Setting;
using System;
using System.Collections.Generic;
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
        /// Brush form of LineColor, refreshed by its setter; it stays white until the first
        /// assignment.
        /// </summary>
        public static readonly DependencyProperty NodeLineBrushProperty = DependencyProperty.Register(
               "NodeLineBrush",
               typeof(Brush),
               typeof(NodeLinePage),
               new PropertyMetadata(Brushes.White));

        #region Pop pick color

        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        /// <summary>
        /// 弹出颜色调色板时的委托
        /// </summary>
        public event PopColorPickHandler PopColorPick;

        #endregion Pop pick color

        /// <summary>
        /// Each event passes the page, and subscribers read LineColor, LineThickness or
        /// LineCapTypes, which are stored before the event fires.
        /// </summary>
        public delegate void AppearanceAttributeChange(NodeLinePage stylePage);

        /// <summary>
        /// 节点线的颜色属性（brush类型）
        /// </summary>
        public Brush NodeLineBrush
        {
            get { return (Brush)GetValue(NodeLineBrushProperty); }
            set { SetValue(NodeLineBrushProperty, value); }
        }

        #region 样式属性改变
        /// <summary>
        /// 线属性改变（线的颜色）
        /// </summary>
        public event AppearanceAttributeChange LineColorChanged;

        /// <summary>
        /// 线属性改变（线的粗细）
        /// </summary>
        public event AppearanceAttributeChange LineThicknessChanged;

        /// <summary>
        /// 线属性改变（线两端的属性改变）
        /// </summary>
        public event AppearanceAttributeChange LineCapChanged;
        #endregion

        //表示线的起点和终点的样式，箭头或者没有值
        public LineCapType[] _lineCapsTypes = new LineCapType[2];




        public NodeLinePage()
        {
            InitializeComponent();

            //初始化线条颜色快速选择的列表，获取从ColorCacheManager中返回的颜色列表数据集合
            this.lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            // Here the handler is attached only to the line colour list.
            this.lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
        }

        /// <summary>
        /// 点击选中了颜色快速选择列表项时的事件处理函数
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //保存颜色选择器的实例
            ColorPickerItem item = null;

            // These defaults matter only when the sender is not lineColorPickerList, and then item
            // stays null and nothing happens; the as-cast gives null if NodeLineBrush is not a
            // SolidColorBrush.
            ColorPickType pickType = ColorPickType.MapBack;

            SolidColorBrush selectedBrush = NodeLineBrush as SolidColorBrush; ;


            if (sender.Equals(this.lineColorPickerList))
            {
                pickType = ColorPickType.Line;
                //如果是节点线的颜色快速设置列表传递了点击的事件，则保存当前选择的item的实例
                selectedBrush = Utils.BrushFromRgbaStr(LineColor);
                item = lineColorPickerList.SelectedItem as ColorPickerItem;
                
            }

            //UI元素
            FrameworkElement frm = sender as FrameworkElement;

            if (item != null)
            {
                //如果点击的这个item含有弹出色彩拾取板的属性则触发PopColorPick委托事件
                //意味着现在选择点击的是颜色快速设置下拉列表中的‘更多颜色’按钮
                if (item.IsMoreItem)
                {
                    
                    // The full picker opens with pick type Line, while the colour button uses
                    // NodeLine; no colour changes here.
                    PopColorPick?.Invoke(frm, pickType, selectedBrush);
                    return;
                }

                //如果选中的不是一个“更多颜色”项，则直接执行属性设置

                //节点线的颜色属性的设置
                if (pickType == ColorPickType.Line)
                {

                    //如果点击了清除颜色的按钮，则设置属性为空
                    if (item.ContentBrush == null)
                    {
                        // An empty string, not null, is stored, so the setter's black default is
                        // skipped.
                        LineColor = "";
                    }
                    else
                    {
                        //不为空则设置颜色属性
                        LineColor = Utils.BrushToRgbaStr(item.ContentBrush);
                    }

                    //节点线的颜色属性设置
                    LineColorChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Merges the effective style of every given line, asking mindMap for each line with its
        /// attached node. Attributes that all lines share keep their value; any mismatch falls back
        /// to a fixed value. The results go through the property setters so the brush and combo
        /// boxes follow.
        /// </summary>
        public void SyncLines(List<MindLine> listLine, MindMap mindMap)
        {
            //同步线样式
            string color = null;
            MMLineThickness lineThickness = MMLineThickness.Thick_024;
            var lineCaps = new LineCapType[2] { LineCapType.None, LineCapType.None };

            //同步线样式
            MindBaseNode parentNode = null;
            
            for (int i = 0; i < listLine.Count; i++)
            {
                MindLine line = listLine[i];
                parentNode = line.AttachedNode;

                // The first line seeds all three values; it is then compared with itself, which
                // changes nothing.
                if (i == 0)
                {
                    color = mindMap.GetLineColor(parentNode, line);
                    lineThickness = mindMap.GetLineThickness(parentNode, line);
                    lineCaps = mindMap.GetLineCaps(parentNode, line);
                }
                // Once color is null or empty the comparison stops, so one mismatch sticks:
                // colours red, blue, red give red, then null, then null, and the LineColor setter
                // then shows black.
                if (!string.IsNullOrEmpty(color)
                    && color != mindMap.GetLineColor(parentNode, line))
                {
                    color = null;
                }
                // After a mismatch the value becomes Thick_048 and later lines are compared
                // against that, so any mix ends as Thick_048: thicknesses A, B, A give A,
                // Thick_048, Thick_048.
                if (lineThickness != mindMap.GetLineThickness(parentNode, line))
                {
                    lineThickness = MMLineThickness.Thick_048;
                }

                // As with thickness, any mismatch leaves both ends as None, and later lines are
                // compared against that pair.
                if (!MindBaseNode.isEqualCap(lineCaps, mindMap.GetLineCaps(parentNode, line)))
                {
                    lineCaps = new LineCapType[] { LineCapType.None, LineCapType.None };
                }
            }

            // With an empty list the loop is skipped, so the colour is shown as black, the
            // thickness as Thick_024 and the caps as no arrows; combo changes from these setters
            // raise no events while nothing holds mouse capture.
            LineColor = color;
            LineThickness = lineThickness;
            LineCapTypes = lineCaps;

        }


        private string _lineColor;
        /// <summary>
        /// 线的颜色(直接将颜色值转换为rgba形式的字符串，用下拉列表显示)
        /// </summary>
        public string LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                // Null becomes the black rgba string; other values, including an empty string, are
                // kept as given before NodeLineBrush is rebuilt.
                if (value != null)
                {
                    _lineColor = value;
                }
                else
                {
                    _lineColor = Utils.BrushToRgbaStr(new SolidColorBrush(Colors.Black));
                }
                NodeLineBrush = Utils.BrushFromRgbaStr(_lineColor);
            }
        }

        /// <summary>
        /// 线的颜色拾取按钮的单击
        /// </summary>
        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            //调用委托事件，弹出拾取色板
            FrameworkElement anchor = sender as FrameworkElement;
            SolidColorBrush brush = Utils.BrushFromRgbaStr(LineColor);
            // This reports ColorPickType.NodeLine, unlike the quick list's 'more' item, which
            // reports Line.
            PopColorPick?.Invoke(anchor, ColorPickType.NodeLine, brush);
        }

        /// <summary>
        /// 颜色拾取完成的后续处理函数
        /// </summary>
        /// <param name="brush"></param>
        public void backPopColorPick(SolidColorBrush brush)
        {
            // The host calls this with the picked colour; it stores the colour as an rgba string
            // and raises LineColorChanged even if the colour is unchanged.
            LineColor = Utils.BrushToRgbaStr(brush);
            LineColorChanged.Invoke(this);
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
                // The field is stored first because SyncLineThickness reads it; no
                // LineThicknessChanged is raised here.
                _lineThickness = value;
                SyncLineThickness();
            }
        }

        /// <summary>
        /// 同步线的粗细属性
        /// </summary>
        private void SyncLineThickness()
        {
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            lineThicknessBox.SelectedIndex = index;
        }

        /// <summary>
        /// 线的粗细属性选择改变
        /// </summary>
        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index changes made by SyncLineThickness while no element holds mouse capture are
            // ignored, so code-set values raise no event.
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
        /// 线两端的样式
        /// </summary>
        public LineCapType[] LineCapTypes
        {
            get
            {
                return _lineCapsTypes;
            }
            set
            {
                // The array is kept by reference; null is stored and leaves arrowBox unchanged.
                _lineCapsTypes = value;
                SyncLineCap(_lineCapsTypes);
            }
        }

        /// <summary>
        /// 同步线的线端属性（箭头或者无样式）
        /// </summary>
        /// <param name="lineCaps"></param>
        private void SyncLineCap(LineCapType[] lineCaps)
        {
            if (lineCaps != null)
            {
                // Combo items are 0 no arrows, 1 arrow only on [1], 2 arrow only on [0], 3 both;
                // the four tests cover every pair.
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


        /// <summary>
        ///线两端的样式（箭头或者无样式）
        /// </summary>
        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This runs only when arrowBox itself holds mouse capture, so SyncLineCap's index
            // changes are ignored.
            if (Mouse.Captured != arrowBox) return;
            if (arrowBox.SelectedIndex < 0) return;

            int index = arrowBox.SelectedIndex;
            var lineCaps = BaseLineHelper.ShareInstance().GetLineCapType(index);
            // This writes into the current array in place, so an array passed to the setter, such
            // as the one from SyncLines, is changed; it needs two entries.
            LineCapTypes[0] = lineCaps[0];
            LineCapTypes[1] = lineCaps[1];
            LineCapChanged?.Invoke(this);

        }

    }
}
