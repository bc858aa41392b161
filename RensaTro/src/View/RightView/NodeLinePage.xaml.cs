/*
 * Edits the appearance of the selected mind-map lines: colour, thickness, end arrows and line
 * type. The host calls SyncLines with the current selection, which loads the shared values into
 * the properties, and each property setter moves its combo box to match. When the user picks a
 * value, the page stores it and raises the matching *Changed event with itself, so the host can
 * read the new value back from the properties. Colour comes either from the quick list or from a
 * full picker that the host opens on PopColorPick and answers through backPopColorPick.
 */
using RensaTro.Data.Setting;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime;


namespace RensaTro.View.RightView
{
    /// <summary>
    /// NodeLinePage.xaml 的交互逻辑
    /// </summary>
    public partial class NodeLinePage : UserControl
    {
         //风格的修改都必须注册该事件
        public delegate void AppearanceAttributeChange(NodeLinePage stylePage);
        //线色属性
        public event AppearanceAttributeChange LineColorChanged;

        //线厚属性
        public event AppearanceAttributeChange LineThicknessChanged; 

        //箭头属性
        public event AppearanceAttributeChange LineCapChanged;

        //线类型属性
        public event AppearanceAttributeChange LineTypeChanged;
        
        /// <summary>
        /// Asks the host to open the full colour picker next to the given element, passing the pick
        /// type and the brush to preselect; backPopColorPick takes the chosen brush back in.
        /// </summary>
        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType,SolidColorBrush defaultSelectedBrush);
        public event PopColorPickHandler PopColorPick;
        /// <summary>
        /// Holds an RGBA string from Utils.BrushToRgbaStr; it is null only until LineColor is first
        /// set, because the setter replaces null with black.
        /// </summary>
        string _lineColor = null;
        //节点线属性
        MMLineThickness _lineThickness = MMLineThickness.Line1; 
        /// <summary>
        /// Holds the caps for the line's two ends as elements 0 and 1; lineCapBox_SelectionChanged
        /// overwrites elements of whatever array was last assigned through LineCapTypes, so any
        /// other holder of that array sees the change.
        /// </summary>
        public LineCapType[] _lineCapsTypes = new LineCapType[2];
        MMLineType _lineType = MMLineType.Line_THICK;

        /// <summary>
        /// Brush form of LineColor, kept in step by the LineColor setter; its default is white
        /// until a colour is set.
        /// </summary>
        public static readonly DependencyProperty NodeLineBrushProperty =
            DependencyProperty.Register("NodeLineBrush", typeof(Brush), typeof(NodeLinePage), new PropertyMetadata(Brushes.White));

        public NodeLinePage()
        {
            InitializeComponent();

            // Fills the quick colour list from the shared cache of line colours; a click is
            // handled on mouse-up rather than on selection change.
            lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
        }
        /// <summary>
        /// 节点线的笔刷，默认值为white
        /// </summary>
        public Brush NodeLineBrush
        {
            get { return (Brush)GetValue(NodeLineBrushProperty); }
            set { SetValue(NodeLineBrushProperty, value); }
        }

        #region 快速颜色选择框
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColorPickerItem pickerItem = null;
            ColorPickType pickType = ColorPickType.MapBack;
            // These defaults stand only if the sender is not lineColorPickerList; for that list
            // they are replaced by the line pick type and the current LineColor brush.
            SolidColorBrush selectedBrush = NodeLineBrush as SolidColorBrush;
            if (sender.Equals(lineColorPickerList))
            {
                pickType = ColorPickType.Line;
                selectedBrush = Utils.BrushFromRgbaStr(LineColor);
                pickerItem = lineColorPickerList.SelectedItem as ColorPickerItem;
            }
            var senderAsElement = sender as FrameworkElement;
            if (pickerItem != null)
            {
                // The "more" entry opens the full picker instead of applying a colour; other
                // entries apply their colour at once.
                if (pickerItem.IsMoreItem)
                {
                    if (PopColorPick != null)
                    {
                        PopColorPick(senderAsElement, pickType, selectedBrush);
                    }
                      
                }
                else
                {
                    //触发埋点
                    TrackManager.Instance.RecordEvent("其他", "节点连线颜色快速设置", null);

                    if (pickType == ColorPickType.Line)
                    {
                        // An entry with no brush stores an empty string, not null, so the setter
                        // keeps "" instead of substituting black.
                        if (pickerItem.ContentBrush == null)
                        {
                            LineColor = "";
                        }
                        else
                        {
                            LineColor = Utils.BrushToRgbaStr(pickerItem.ContentBrush);
                        }
                        LineColorChanged?.Invoke(this);
                    }

                }

            }
        }

        /// <summary>
        /// Folds the selected lines into one value per attribute, using the first line as
        /// reference; an attribute the lines disagree on falls back to its "no common value" form.
        /// With an empty list nothing is read, so the defaults apply and the null colour becomes
        /// black.
        /// </summary>
        public void SyncLines(List<MindLine> listLine, MindMap mindMap)
        {
            string color = null;
            MMLineThickness lineThickness = MMLineThickness.Line1;
            LineCapType[] lineCaps = new LineCapType[2] { LineCapType.Line_CAP_NONE, LineCapType.Line_CAP_NONE };
            MindBaseNode att = null;
            MMLineType lineType = MMLineType.Line_THICK;
            bool mixedLineType = false;

            for (int i = 0; i < listLine.Count; i++)
            {
                MindLine line = listLine[i];
                att = line.AttachedNode;
                if (i == 0)
                {
                    color = mindMap.GetLineColor(att, line);
                    lineThickness = mindMap.GetLineThickness(att, line);
                    lineCaps = mindMap.GetLineCaps(att, line);
                    lineType = mindMap.GetLineTypeIncludeSkin(att, line);
                }
                // Mixed types leave the type box empty, so closing it without a pick applies
                // nothing.
                if (lineType != mindMap.GetLineTypeIncludeSkin(att, line))
                {
                    mixedLineType = true;
                }
                // Once color is null the IsNullOrEmpty test stops further comparisons, so it stays
                // null; e.g. colours A, A, B give null at the third line, which LineColor later
                // shows as black.
                if (!string.IsNullOrEmpty(color) && color != mindMap.GetLineColor(att, line))
                {
                    color = null;
                }
                // LineDifferent then never equals a real thickness, so every later line keeps it.
                if (lineThickness != mindMap.GetLineThickness(att, line))
                {
                    lineThickness = MMLineThickness.LineDifferent;
                }
                // The reset value is none/none, and a later mismatch resets to the same value, so
                // the result is either the caps all lines share or none/none.
                if (!MindBaseNode.isEqualCap(lineCaps, mindMap.GetLineCaps(att, line)))
                {
                    lineCaps = new LineCapType[2] { LineCapType.Line_CAP_NONE, LineCapType.Line_CAP_NONE };
                }
               

            }
            // Each setter pushes into its combo box; with no mouse capture during a sync, the
            // SelectionChanged handlers return early and no change events are raised.
            this.LineColor = color;
            LineThickness = lineThickness;
            LineCapTypes = lineCaps;
            LineType = lineType;
            // This must follow the LineType setter, which has just selected the first line's type;
            // clearing it shows mixed types as an empty box.
            if (mixedLineType)
            {
                lineTypeBox.SelectedIndex = -1;
            }
        }
        #endregion
        #region 线条颜色
        public string LineColor
        {
            get { return _lineColor; }
            set
            {
                // Null, as from a mixed colour in SyncLines, becomes black; an empty string is
                // kept as is.
                if (value!=null)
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
        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            var senderAsElement = sender as FrameworkElement;
            // Preselects the current colour in the picker, converted from the stored RGBA string.
            SolidColorBrush selectedBrush = Utils.BrushFromRgbaStr(LineColor);
            PopColorPick?.Invoke(senderAsElement, ColorPickType.NodeLine, selectedBrush);
        }
        /// <summary>
        /// 设置线条颜色
        /// </summary>
        public void backPopColorPick(SolidColorBrush brush)
        {
            // Stores the picked brush as an RGBA string, which also refreshes NodeLineBrush, then
            // tells listeners.
            LineColor = Utils.BrushToRgbaStr(brush);
            LineColorChanged(this);
        }
        #endregion

        #region  线厚
        public MMLineThickness LineThickness
        {
            get { return _lineThickness; }
            set
            {
                _lineThickness = value;
                SyncLineThickness();
            } 
        }

        /// <summary>
        /// Maps the thickness to its index in the box through BaseLineHelper; the selection handler
        /// below turns an index back into a thickness through the same helper.
        /// </summary>
        private void SyncLineThickness()
        {
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            this.lineThicknessBox.SelectedIndex = index;


        }
        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //不同多选不会回调数据变化事件
            if (Mouse.Captured == null)
            {
                // Reached when SelectedIndex was set from code, as SyncLineThickness does, so
                // syncing does not fire LineThicknessChanged.
                return;
            }
            if (lineThicknessBox.SelectedIndex < 0)
            {
                return;
            }
            int index = lineThicknessBox.SelectedIndex;
            MMLineThickness lineThickness = BaseLineHelper.ShareInstance().LineThickness(index);
            //判断避免重复赋值触发更新
            if (this._lineThickness == lineThickness)
            {
                // Re-picking the current thickness raises no event and records no tracking entry.
                return;
            }
            // The field is set before the event so handlers reading LineThickness get the new
            // value.
            _lineThickness = lineThickness;
            if (LineThicknessChanged != null)
            {
                LineThicknessChanged(this);
            }
            //触发埋点
            TrackManager.Instance.RecordEvent("其他", "节点连线粗细", string.Format("{0}", _lineThickness));

        }
        #endregion
        #region 箭头
        public LineCapType[] LineCapTypes
        {
            get { return _lineCapsTypes; }
            set { _lineCapsTypes = value;
                SyncLineCap(_lineCapsTypes);
            }
        }

        /// <summary>
        /// Sets the arrow box from the two caps: 0 no arrow, 1 arrow only on element 1, 2 arrow
        /// only on element 0, 3 both. A cap other than an arrow counts as none, and null leaves the
        /// box unchanged.
        /// </summary>
        private void SyncLineCap(LineCapType[] lineCaps)
        {
            if (lineCaps != null)
            {
                if (lineCaps[0] != LineCapType.Line_CAP_ARROW && lineCaps[1] != LineCapType.Line_CAP_ARROW)
                {
                    arrowBox.SelectedIndex = 0;
                }
                else if (lineCaps[0] != LineCapType.Line_CAP_ARROW && lineCaps[1] == LineCapType.Line_CAP_ARROW)
                {
                    arrowBox.SelectedIndex = 1;
                }
                else if (lineCaps[0] == LineCapType.Line_CAP_ARROW && lineCaps[1] != LineCapType.Line_CAP_ARROW)
                {
                    arrowBox.SelectedIndex = 2;
                }
                else if (lineCaps[0] == LineCapType.Line_CAP_ARROW && lineCaps[1] == LineCapType.Line_CAP_ARROW)
                {
                    arrowBox.SelectedIndex = 3;
                }

            }
           
             
           
            
        }

        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //不同多选不会回调数据变化事件
            if (Mouse.Captured != arrowBox)
            {
                // Only a change made while arrowBox itself holds the mouse is applied; code-driven
                // changes from SyncLineCap end here.
                return;
            }
            if (arrowBox.SelectedIndex < 0)
            {
                return;
            }

            int index = arrowBox.SelectedIndex;
            LineCapType[] lineCap = BaseLineHelper.ShareInstance().GetLineCapType(index);
            // Copies into the existing array instead of replacing it, so the array reference held
            // in _lineCapsTypes stays the same.
            _lineCapsTypes[0] = lineCap[0];
            _lineCapsTypes[1] = lineCap[1];
            if (LineCapChanged != null)
            {
                LineCapChanged(this);
            }

            //触发埋点
            TrackManager.Instance.RecordEvent("其他", "节点连线箭头", string.Format("{0}", index));
        }
        #endregion

        #region 线的样式
        public MMLineType LineType
        {
            get { return _lineType; }
            set
            {
                _lineType = value; 
                SyncLineType();
            }
        }

        private void SyncLineType()
        {
            // Uses the same index mapping as LineTypeByIndex in the selection handlers, so the box
            // index and _lineType stay consistent.
            int index = BaseLineHelper.ShareInstance().LineIndexByType(_lineType);
            this.lineTypeBox.SelectedIndex = index;
         
        }
        private void lineTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //不同多选不会回调数据变化事件
            if (Mouse.Captured == null)
            {
                return;
            }

            if (lineTypeBox.SelectedIndex < 0)
            {
                return;
            }
            // Unlike the thickness handler, this raises LineTypeChanged even when the picked type
            // equals the stored one.
            int index = lineTypeBox.SelectedIndex;
            MMLineType type = BaseLineHelper.ShareInstance().LineTypeByIndex(index);
            _lineType =   type;
            if (LineTypeChanged != null)
            {
                LineTypeChanged(this);
            }

            //触发埋点
            TrackManager.Instance.RecordEvent("其他", "节点连线样式", string.Format("{0}", type));
        }

        /// <summary>
        /// Hides the type and arrow controls when the map reports custom lines or custom arrows,
        /// and shows them otherwise; a null map leaves visibility unchanged.
        /// </summary>
        public void onMapSkinChange(MindMap mindMap)
        {
            if (mindMap == null)
                return;

            if (mindMap.isCustomLine())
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

        private void lineTypeBox_DropDownClosed(object sender, EventArgs e)
        {
  
            // After SyncLines clears the box for mixed types, the index is -1 until the user
            // picks, so nothing is applied.
            if (lineTypeBox.SelectedIndex < 0)
            {
                return;
            }
            // Runs without the mouse-capture check, so closing the drop-down on any selected type
            // applies that type and raises LineTypeChanged, even if the selection did not change.
            int index = lineTypeBox.SelectedIndex;
            MMLineType type = BaseLineHelper.ShareInstance().LineTypeByIndex(index);
            _lineType = type;
            if (LineTypeChanged != null)
            {
                LineTypeChanged(this);
            }

            //触发埋点
            TrackManager.Instance.RecordEvent("其他", "节点连线样式", string.Format("{0}", type));
        }
        #endregion
    }
}
