/*
 * Serves as a WPF side panel where the user picks a mind map's skin, layout, style type, connector
 * line type, thickness, end caps and line and background colors, and reports each choice through
 * events instead of changing the map itself. The host pushes state in through SetCurrentSkinLayout
 * and the LineType, LineThickness, LineCapTypes, LineColor and MapStyleType setters, which only
 * update the panel's controls and properties. User selections flow back out through the Changed
 * events and SkinChanged. Combo box handlers ignore programmatic updates by checking mouse capture
 * or the updateUI flag. Skin switches go through SetMapSkin, which pushes the new index on a
 * stack, may ask the user about custom node styles, and restores the previous skin and layout on
 * cancel.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons.Tip;
using RensaTro.Data;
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
    /// MapSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class MapSettingPage : Grid
    {
        public delegate void PageChangeFun(MapSettingPage skinPage);

        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        public delegate void SkinChangeFun(MapSettingPage skinPage, SkinChangeMode skinChange, int nMode);

        public delegate void AppearanceAttributeChange(MapSettingPage stylePage);

        public UIElement CurrentDragEvent;
        protected MMLineType _lineType;
        protected MMLineThickness _lineThickness;
        protected string _lineColor;
        public MindMap mindMap;
        protected Dictionary<MapLayoutType, int> ComboboxDictionary;
        /// <summary>
        /// Both brush properties start as white until the host or a color pick sets them; LineBrush
        /// is also rebuilt whenever LineColor is assigned.
        /// </summary>
        public static readonly DependencyProperty MapBackColorProperty = DependencyProperty.Register("MapBackColor", typeof(SolidColorBrush), typeof(MapSettingPage), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(MapSettingPage), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty LayoutIndexProperty = DependencyProperty.Register("LayoutIndex", typeof(int), typeof(MapSettingPage), new PropertyMetadata(0));
        public static readonly DependencyProperty ThemeSourceProperty = DependencyProperty.Register("ThemeSource", typeof(string), typeof(MapSettingPage), new PropertyMetadata(""));
        /// <summary>
        /// Holds the skin indexes pushed by SetMapSkin when saving, so that SkinChangeCancel can
        /// drop the latest one; SetCurrentLayout and SetCurrentSkinLayout empty it.
        /// </summary>
        protected Stack<int> LatestMapSkinIndex = new Stack<int>();
        /// <summary>
        /// Element 0 and element 1 are read by SyncLineCap and overwritten in place by
        /// lineCapBox_SelectionChanged, so the array must keep at least two entries.
        /// </summary>
        public LineCapType[] _lineCapsTypes = new LineCapType[2];

        public event SkinChangeFun SkinChanged;
        public event PageChangeFun StyleChanged;
        public event PopColorPickHandler PopColorPick;
        public event AppearanceAttributeChange LineTypeChanged;

        public event AppearanceAttributeChange LineThicknessChanged;

        public event AppearanceAttributeChange LineColorChanged;

        public event AppearanceAttributeChange MapColorChanged;
        public event AppearanceAttributeChange LineCapChanged;

        public int CurrentMapSkinIndex { get; set; }
        public MapLayoutType CurrentMapLayoutType { get; set; }

        public SolidColorBrush MapBackColor
        {
            get
            {
                return (SolidColorBrush)GetValue(MapBackColorProperty);
            }
            set
            {
                SolidColorBrush sd = value;
                SetValue(MapBackColorProperty, sd);
            }
        }
        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set
            {
                SetValue(LineBrushProperty, value);
            }
        }

        // 连线类型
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
        // 连线粗细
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

        public LineCapType[] LineCapTypes
        {
            get
            {
                return _lineCapsTypes;
            }
            set
            {
                _lineCapsTypes = value;
                SyncLineCap(this._lineCapsTypes);
            }
        }
        // 连线颜色
        public string LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                if (value != null)
                {
                    _lineColor = value;
                }
                else
                {
                    _lineColor = "#A6A6A6FF";
                }
                // Runs for both branches, so a null assignment still leaves LineBrush matching the
                // default color string.
                LineBrush = Utils.BrushFromRgbaStr(_lineColor);
            }
        }

        public string ThemeSource
        {
            get { return (string)GetValue(ThemeSourceProperty); }
            set { SetValue(ThemeSourceProperty, value); }
        }

        /// <summary>
        /// The two dictionaries are built after InitializeComponent and must exist before any call
        /// to UpdateComboBoxIndex, GetCurrLayoutType or SyncLineType.
        /// </summary>
        public MapSettingPage()
        {
            InitializeComponent();
            this.lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            this.MapColorPickerList.DataContext = ColorCacheManager.GetInstance().MapColorItems;
            // Both color lists share one handler, which tells them apart by comparing the sender.
            this.lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            this.MapColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            InitDictionary();
            InitLineIndexDic();
        }

        private void InitDictionary()
        {
            ComboboxDictionary = new Dictionary<MapLayoutType, int>();
            // The values are the themeTypeBox item positions, so the combo box items must stay in
            // this order; GetComboboxIndex and GetCurrLayoutType translate in both directions.
            ComboboxDictionary.Add(MapLayoutType.Classic, 0);
            ComboboxDictionary.Add(MapLayoutType.Classic_Fish, 1);
            ComboboxDictionary.Add(MapLayoutType.Binary_Tree, 2);
            ComboboxDictionary.Add(MapLayoutType.Classic_Fish_A, 3);
            ComboboxDictionary.Add(MapLayoutType.Constant, 4);
        }

        private void UpdateCurrentSkinLayout()
        {
            SkinManager skinMgr = SkinManager.GetInstance();
            skinMgr.ConfigLayoutType(CurrentMapLayoutType);
            // Indexes the SkinManager list directly, so CurrentMapSkinIndex must be inside its
            // range or this throws.
            SkinInfo cluster = skinMgr.SkinInfos[CurrentMapSkinIndex];
            ThemeSource = cluster.Source;
        }

        /// <summary>
        /// Calls SetMapSkin only when the map model's current layout differs from layoutType; it
        /// passes true for saving and the unchanged CurrentMapSkinIndex, so SetMapSkin proceeds
        /// because the layout it reads from the combo box is new.
        /// </summary>
        private void SetCurrentLayout(MapLayoutType layoutType, bool bSaveSkinData, int nMode)
        {
            LatestMapSkinIndex.Clear();
            if (mindMap != null && mindMap.MapModel != null)
            {
                if (SkinManager.GetInstance().GetMapLayoutType(mindMap.MapModel) != layoutType)
                {
                    SetMapSkin(CurrentMapSkinIndex, true, nMode);
                }
            }
        }

        /// <summary>
        /// Falls back to the map background list; if the sender is neither list, pickerItem stays
        /// null and nothing happens.
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColorPickerItem pickerItem = null;
            ColorPickType ePickType = ColorPickType.MapBack;
            var selectedColor = this.MapBackColor;
            if (sender.Equals(this.lineColorPickerList))
            {
                ePickType = ColorPickType.Line;
                selectedColor = Utils.BrushFromRgbaStr(LineColor);
                pickerItem = this.lineColorPickerList.SelectedItem as ColorPickerItem;
            }
            else if (sender.Equals(this.MapColorPickerList))
            {
                pickerItem = this.MapColorPickerList.SelectedItem as ColorPickerItem;
            }
            FrameworkElement element = sender as FrameworkElement;
            if (pickerItem != null)
            {
                // The "more" entry opens the full picker, seeded with the current color, instead
                // of applying a color directly.
                if (pickerItem.IsMoreItem)
                {
                    PopColorPick?.Invoke(element, ePickType, selectedColor);
                }
                else
                {
                    switch (ePickType)
                    {
                        case ColorPickType.Line:
                            if (pickerItem.ContentBrush == null)
                                LineColor = "";
                            else
                                LineColor = Utils.BrushToRgbaStr(pickerItem.ContentBrush);
                            LineColorChanged?.Invoke(this);
                            break;

                        case ColorPickType.MapBack:
                            MapBackColor = pickerItem.ContentBrush;
                            MapColorChanged?.Invoke(this);
                            break;
                    }
                }

            }
        }

        private void SyncLineType()
        {
            int index = GetLineTypeIndex(_lineType);
            this.lineTypeBox.SelectedIndex = index;
        }

        private Dictionary<int, MMLineType> lineTypeIndexDic;

        private void InitLineIndexDic()
        {
            lineTypeIndexDic = new Dictionary<int, MMLineType>();
            lineTypeIndexDic.Add(0, MMLineType.Straight);
            lineTypeIndexDic.Add(1, MMLineType.StraightV);
            lineTypeIndexDic.Add(2, MMLineType.StraightH);
            lineTypeIndexDic.Add(3, MMLineType.Bezier);
            lineTypeIndexDic.Add(4, MMLineType.Polyline);
        }

        private int GetLineTypeIndex(MMLineType lineType)
        {
            // FirstOrDefault on a dictionary yields a default pair whose Key is 0 when no entry
            // matches, so an unmapped line type selects index 0, the Straight position.
            return lineTypeIndexDic.FirstOrDefault(p => p.Value == lineType).Key;
        }

        private MMLineType GetLineTypebyIndex(int index)
        {
            MMLineType lintType = MMLineType.Straight;
            // Example: index 5 or -1 is outside 0..4 and returns Straight rather than throwing.
            if (index >= 0 && index <= (lineTypeIndexDic.Count - 1))
            {
                lintType = lineTypeIndexDic[index];
            }
            return lintType;
        }
        private void SyncLineThickness()
        {
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            this.lineThicknessBox.SelectedIndex = index;
        }

        /// <summary>
        /// Maps the pair of caps to arrowBox positions: neither element an arrow gives 0, only
        /// element 1 gives 1, only element 0 gives 2, both give 3; a null array leaves the box
        /// unchanged.
        /// </summary>
        private void SyncLineCap(LineCapType[] lineCaps)
        {
            if (lineCaps == null)
                return;
            if (lineCaps[0] != LineCapType.arrow && lineCaps[1] != LineCapType.arrow)
            {
                this.arrowBox.SelectedIndex = 0;
                return;
            }
            if (lineCaps[0] != LineCapType.arrow && lineCaps[1] == LineCapType.arrow)
            {
                this.arrowBox.SelectedIndex = 1;
                return;
            }
            if (lineCaps[0] == LineCapType.arrow && lineCaps[1] != LineCapType.arrow)
            {
                this.arrowBox.SelectedIndex = 2;
                return;
            }
            if (lineCaps[0] == LineCapType.arrow && lineCaps[1] == LineCapType.arrow)
            {
                this.arrowBox.SelectedIndex = 3;
                return;
            }
        }

        #region 事件响应
        private void lineTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while some element holds mouse capture, which is the case during user
            // interaction, so SelectedIndex changes made by SyncLineType do not raise
            // LineTypeChanged.
            if (Mouse.Captured == null)
                return;
            if (this.lineTypeBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.lineTypeBox.SelectedIndex;
            MMLineType type = GetLineTypebyIndex(index);
            // Writes the field rather than the property, so SyncLineType does not run again from
            // inside its own selection handler.
            if (this._lineType == type)
                return;
            this._lineType = type;
            LineTypeChanged?.Invoke(this);
        }

        private void mapBackColorBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            PopColorPick?.Invoke(element, ColorPickType.MapBack, MapBackColor);
        }

        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            var selectedColor = Utils.BrushFromRgbaStr(this.LineColor);
            PopColorPick?.Invoke(element, ColorPickType.Line, selectedColor);
        }

        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Mouse.Captured == null)
                return;
            if (this.lineThicknessBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.lineThicknessBox.SelectedIndex;
            // The helper converts the combo box position to a thickness value, the reverse of the
            // lookup in SyncLineThickness.
            MMLineThickness type = BaseLineHelper.ShareInstance().LineThickness(index);
            if (this._lineThickness == type)
                return;
            this._lineThickness = type;
            LineThicknessChanged?.Invoke(this);
        }


        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stricter than the other handlers: capture must be held by arrowBox itself, so
            // programmatic updates from SyncLineCap are ignored.
            if (Mouse.Captured != this.arrowBox)
                return;
            if (this.arrowBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.arrowBox.SelectedIndex;
            LineCapType[] lineCaps = BaseLineHelper.ShareInstance().GetLineCapType(index);
            // Copies into the existing array instead of assigning LineCapTypes, which avoids
            // rerunning SyncLineCap, but any caller holding the array it passed to the setter sees
            // the new values; the helper's result must have at least two elements.
            this.LineCapTypes[0] = lineCaps[0];
            this.LineCapTypes[1] = lineCaps[1];

            LineCapChanged?.Invoke(this);
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Size size = skinBtn.RenderSize;
            // Converts the button's bottom-right corner to screen coordinates so the skin popup
            // opens there.
            Point startPoint = skinBtn.PointToScreen(new Point(size.Width, size.Height));
            SkinPopup.ShowInPosition(this, startPoint);
        }

        /// <summary>
        /// Order matters: the map and indexes are stored first, then the layout combo box is moved
        /// under the updateUI guard, then ThemeSource is refreshed from the skin list and the line
        /// type box resynced.
        /// </summary>
        public void SetCurrentSkinLayout(MindMap minMap, MapLayoutType layoutType, int skinIndex, bool bSaveSkinData)
        {
            LatestMapSkinIndex.Clear();
            this.mindMap = minMap;
            this.CurrentMapLayoutType = layoutType;
            this.CurrentMapSkinIndex = skinIndex;
            UpdateComboBoxIndex();
            UpdateCurrentSkinLayout();

            SyncLineType();
        }

        public void UpdateComboBoxIndex()
        {
            int currIndex = this.GetComboboxIndex(this.CurrentMapLayoutType);
            // Setting updateUI around the index change makes ThemeTypeBox_SelectionChanged return
            // early, so syncing does not trigger a layout change.
            updateUI = true;
            this.themeTypeBox.SelectedIndex = currIndex;
            updateUI = false;
        }

        public int GetComboboxIndex(MapLayoutType layoutType)
        {
            // Throws KeyNotFoundException for any layout type other than the five registered in
            // InitDictionary.
            return ComboboxDictionary[layoutType];
        }

        public MapLayoutType GetCurrLayoutType(int comboIndex)
        {
            // Throws InvalidOperationException when comboIndex matches no entry, for example -1
            // when the combo box has no selection.
            return ComboboxDictionary.First(p => p.Value == comboIndex).Key;
        }

        /// <summary>
        /// The layout is read from the combo box, not passed in; nothing happens unless the skin
        /// index or that layout differs from the current pair, which is overwritten before any
        /// event so handlers see the new values.
        /// </summary>
        public void SetMapSkin(int skinIndex, bool bSaveSkinData, int nMode)
        {
            int currIndex = this.themeTypeBox.SelectedIndex;
            MapLayoutType layoutType = GetCurrLayoutType(currIndex);
            if (skinIndex != CurrentMapSkinIndex || layoutType != CurrentMapLayoutType)
            {
                MapLayoutType oldLayoutType = CurrentMapLayoutType;
                int oldSkinIndex = CurrentMapSkinIndex;
                CurrentMapSkinIndex = skinIndex;
                CurrentMapLayoutType = layoutType;

                if (bSaveSkinData)
                {
                    // Records the new index so a cancelled dialog can pop it again.
                    LatestMapSkinIndex.Push(CurrentMapSkinIndex);
                    if (mindMap == null)
                    {
                        SkinChanged?.Invoke(this, SkinChangeMode.ChangeAndSaveSkin, nMode);
                    }
                    else
                    {
                        // The layout is configured before SkinChanged fires; for a topic model it
                        // is then replaced by Binary_Tree, and UpdateCurrentSkinLayout later
                        // reconfigures it with CurrentMapLayoutType.
                        SkinManager.GetInstance().ConfigLayoutType(layoutType);
                        if (mindMap.MapModel.ItemType == MMItemType.Topic)
                        {
                            SkinManager.GetInstance().ConfigLayoutType(MapLayoutType.Binary_Tree);
                        }
                        // The question is asked only for non-topic models whose children carry
                        // custom skin info; otherwise the skin is applied and saved at once.
                        if (mindMap.MapModel.ItemType == MMItemType.Topic
                            || !mindMap.ChildHasCustomSkinInfo())
                        {
                            SkinChanged?.Invoke(this, SkinChangeMode.ChangeAndSaveSkin, nMode);
                        }
                        else
                        {
                            string dialogResult = "取消";
                            // The yes button raises ChangeAndSaveSkin, the no button raises
                            // ChangeStyle, and cancel or close raise nothing and restore the
                            // previous skin and layout.
                            switch (MindMessageBox.ShowQuestion("更改主题风格", $"您之前自定义设置过节点外观样式，更改主题风格后，是否保留自定义外观样式？", "保留", "清除自定义样式", "取消"))
                            {
                                case MindMessageResult.BUTTON_YES:
                                    dialogResult = "清除自定义样式";
                                    SkinChanged?.Invoke(this, SkinChangeMode.ChangeAndSaveSkin, nMode);
                                    break;
                                case MindMessageResult.BUTTON_NO:
                                    dialogResult = "使用皮肤自带的设置";
                                    SkinChanged?.Invoke(this, SkinChangeMode.ChangeStyle, nMode);
                                    break;
                                case MindMessageResult.BUTTON_CANCEL:
                                case MindMessageResult.BUTTON_CLOSE:
                                    SkinChangeCancel();
                                    // These assignments override whatever SkinChangeCancel set
                                    // from the stack, so the pair returns exactly to the values
                                    // saved at the start of this call.
                                    CurrentMapSkinIndex = oldSkinIndex;
                                    CurrentMapLayoutType = oldLayoutType;
                                    break;
                                default:
                                    SkinChangeCancel();
                                    CurrentMapSkinIndex = oldSkinIndex;
                                    CurrentMapLayoutType = oldLayoutType;
                                    // Unlike the cancel case, an unexpected result returns here,
                                    // skipping the tracking calls and UpdateCurrentSkinLayout.
                                    return;
                            }

                            GoogleTrackManager.Instance.RecordEvent("其他", "导图皮肤套装切换", "皮肤套装更换弹窗选择:" + dialogResult);
                        }
                    }
                }
                else
                {
                    // Inside this branch bSaveSkinData is false, so the mode raised is always
                    // JustChangeSkin.
                    SkinChanged?.Invoke(this, bSaveSkinData ? SkinChangeMode.ChangeStyle : SkinChangeMode.JustChangeSkin, nMode);
                }

                // Runs after the event handlers, including after a cancel, to refresh the
                // SkinManager layout and ThemeSource from the current pair.
                this.UpdateCurrentSkinLayout();


                string changeInfo = $"{this.CurrentMapLayoutType}/{this.CurrentMapSkinIndex}";
                GoogleTrackManager.Instance.RecordEnterChangeSkin(changeInfo);
            }
        }

        /// <summary>
        /// Pop throws InvalidOperationException on an empty stack, so this relies on SetMapSkin
        /// having pushed an index earlier in the same call.
        /// </summary>
        private void SkinChangeCancel()
        {
            //将内存中原先保存的记录出栈
            LatestMapSkinIndex.Pop();
            if (LatestMapSkinIndex.Count > 0)
            {
                CurrentMapSkinIndex = LatestMapSkinIndex.Peek();
            }
        }

        #region 节点样式与风格类型设置

        private void ThemeTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the programmatic changes made under updateUI and any change made before a map
            // is attached.
            if (mindMap == null || updateUI)
                return;
            int currIndex = this.themeTypeBox.SelectedIndex;
            MapLayoutType layoutType = GetCurrLayoutType(currIndex);
            // Always passes mode 0 and false, though SetCurrentLayout still requests saving when
            // it calls SetMapSkin.
            SetCurrentLayout(layoutType, false, 0);
        }

        private bool updateUI = false;

        private StyleType _mapStyleType;
        public StyleType MapStyleType
        {
            get
            {
                return _mapStyleType;
            }
            set
            {
                _mapStyleType = value;
                SyncMapStyleType();
            }
        }

        /// <summary>
        /// styleBox position 1 is Logic and any other style type shows position 0; updateUI keeps
        /// StyleBox_SelectionChanged from reporting this change.
        /// </summary>
        public void SyncMapStyleType()
        {
            updateUI = true;
            if (_mapStyleType == StyleType.Logic)
            {
                this.styleBox.SelectedIndex = 1;
            }
            else
            {
                this.styleBox.SelectedIndex = 0;
            }
            updateUI = false;
        }

        private void StyleBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mindMap == null || updateUI)
                return;
            // Position 0 means Mind and any other position means Logic, the reverse of
            // SyncMapStyleType; the field is set directly so the box is not resynced before
            // StyleChanged fires.
            if (styleBox.SelectedIndex == 0)
            {
                _mapStyleType = StyleType.Mind;
            }
            else
            {
                _mapStyleType = StyleType.Logic;
            }
            StyleChanged?.Invoke(this);
        }

        #endregion

        public void onMapSkinChange(MindMap _mindMap)
        {
            if (_mindMap == null)
                return;
            // The line and arrow settings are both hidden when isCustomArraw reports true and both
            // shown otherwise; a null map leaves them as they are.
            if (_mindMap.isCustomArraw())
            {
                lineBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                lineBorder.Visibility = Visibility.Visible;
            }
            if (_mindMap.isCustomArraw())
            {
                arrowBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                arrowBorder.Visibility = Visibility.Visible;
            }
        }
    }
}
