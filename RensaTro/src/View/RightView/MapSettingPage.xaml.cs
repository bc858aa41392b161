/*
 * Backs a WPF side panel that edits a mind map's appearance: layout type, skin, connector line
 * type, thickness, caps and color, canvas color and node spacing. Public setters and
 * SetCurrentSkinLayout push map state into the controls, and the updateUI flag or mouse-capture
 * checks stop those programmatic changes from re-running the user handlers. User handlers either
 * raise events such as SkinChanged, LineTypeChanged or PopColorPick for the host to apply, or, for
 * spacing, write straight to the attached mindMap, save and re-render. Layout choices flow through
 * CurrentMapLayoutIndex into SetCurrentLayout and SetMapSkin, which may ask whether to keep custom
 * styles and roll the skin index back on cancel.
 */
using GoogleAnalysis.Shared;
using RensaTro.Data;
using RensaTro.Data.Setting;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.IncidentReporting;
using NetPowAnalysisUnite;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// MapSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class MapSettingPage : Grid
    {
        /// <summary>
        /// Raised by SetMapSkin; the mode tells the host whether to force the skin, apply the
        /// skin's own layout settings or change immediately, and nMode is passed through unchanged
        /// from the caller.
        /// </summary>
        public delegate void SkinChangeFun(MapSettingPage skinPage, SkinChangeMode skinChange, int nMode, bool isSelectSkin = false);
        public event SkinChangeFun SkinChanged = null;

        public delegate void PageChangeFun(MapSettingPage skinPage);
        public event PageChangeFun StyleChanged = null;
        /// <summary>
        /// Set directly by SetCurrentSkinLayout and SetMapSkin, and restored from
        /// LatestMapSkinIndex when the user cancels a skin change.
        /// </summary>
        public int CurrentMapSkinIndex { get; set; }
        /// <summary>
        /// Combo index of the layout the user picked; SetMapSkin maps it back through
        /// ComboboxDictionary to decide whether the layout really changed, so callers set it before
        /// calling SetCurrentLayout.
        /// </summary>
        public int CurrentMapLayoutIndex { get; set; }
        public MapLayoutType CurrentMapLayoutType { get; set; }

        /// <summary>
        /// History of skin indexes pushed by SetMapSkin when skin data is saved; SkinChangeCancel
        /// pops the latest one to roll back, and SetCurrentSkinLayout and SetCurrentLayout clear
        /// it.
        /// </summary>
        protected Stack<int> LatestMapSkinIndex = new Stack<int>();
        public UIElement CurrentDragEvent;
        /// <summary>
        /// Canvas color shown in the panel; also the brush preselected when the canvas color picker
        /// pops up.
        /// </summary>
        public static readonly DependencyProperty MapBackColorProperty = DependencyProperty.Register("MapBackColor", typeof(SolidColorBrush), typeof(MapSettingPage), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(MapSettingPage), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty LayoutIndexProperty = DependencyProperty.Register("LayoutIndex", typeof(int), typeof(MapSettingPage), new PropertyMetadata(0));
        public static readonly DependencyProperty ThemeSourceProperty = DependencyProperty.Register("ThemeSource", typeof(string), typeof(MapSettingPage), new PropertyMetadata(""));
        public static readonly DependencyProperty GloablPropertyVisibilityProperty = DependencyProperty.Register("GloablPropertyVisibility", typeof(Visibility), typeof(MapSettingPage), new PropertyMetadata(Visibility.Visible));

        public SolidColorBrush MapBackColor
        {
            get { return (SolidColorBrush)GetValue(MapBackColorProperty); }
            set { SetValue(MapBackColorProperty, value); }
        }

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        /// <summary>
        /// Backing field; user handlers write it directly so the setter's SyncLineType, which moves
        /// the combo box, is not re-run.
        /// </summary>
        protected MMLineType _lineType;
        public MMLineType LineType
        {
            get { return _lineType; }
            // Assigning from outside moves lineTypeBox to match; its SelectionChanged handler
            // ignores this because no mouse capture is active.
            set
            {
                _lineType = value;
                SyncLineType();
            }
        }

        protected MMLineThickness _lineThickness;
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
        /// Always two entries, index 0 and index 1, read in that order by SyncLineCap to pick the
        /// arrow combo entry.
        /// </summary>
        public LineCapType[] _lineCapsTypes = new LineCapType[2];
        public LineCapType[] LineCapTypes
        {
            get { return _lineCapsTypes; }
            // Replacing the array re-syncs arrowBox; lineCapBox_SelectionChanged instead writes
            // into the existing elements, which skips this setter.
            set
            {
                _lineCapsTypes = value;
                SyncLineCap(_lineCapsTypes);
            }
        }
        protected string _lineColor;
        public string LineColor
        {
            get { return _lineColor; }
            // A null color falls back to the fixed default string, and the brush is rebuilt from
            // the stored string on every assignment so LineBrush always follows _lineColor.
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

                LineBrush = Utils.BrushFromRgbaStr(_lineColor);
            }
        }

        public string ThemeSource
        {
            get { return (string)GetValue(ThemeSourceProperty); }
            set { SetValue(ThemeSourceProperty, value); }
        }

        public Visibility GloablPropertyVisibility
        {
            get { return (Visibility)GetValue(GloablPropertyVisibilityProperty); }
            set { SetValue(GloablPropertyVisibilityProperty, value); }
        }

        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        public event PopColorPickHandler PopColorPick = null;

        public delegate void AppearanceAttributeChange(MapSettingPage stylePage);

        public event AppearanceAttributeChange LineTypeChanged = null;
        public event AppearanceAttributeChange LineThicknessChanged = null;
        public event AppearanceAttributeChange LineColorChanged = null;
        public event AppearanceAttributeChange MapColorChanged = null;
        public event AppearanceAttributeChange LineCapChanged = null;


        public MindMap mindMap;
        /// <summary>
        /// Maps each of the six layout types to its combo index 0 to 5; GetComboboxIndex reads it
        /// forward and GetCurrLayoutType searches it by value.
        /// </summary>
        protected Dictionary<MapLayoutType, int> ComboboxDictionary;
        /// <summary>
        /// True while code sets combo or radio selections itself; the layout and spacing handlers
        /// return early while it is set.
        /// </summary>
        private bool updateUI = false;
        private StyleType _mapStyleType = StyleType.BranchesSpaceOut;
        private double _theXAxisSpacingValue = 20; //X轴间距
        private double _theYAxisSpacingValue = 30; //Y轴间距
        public MapSettingPage()
        {
            // Both color lists share one click handler, which tells them apart by the sender.
            InitializeComponent();
            lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            MapColorPickerList.DataContext = ColorCacheManager.GetInstance().MapColorItems;
            lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            MapColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            InitDictionary();
            // The red markers next to the line type and tree item stay visible until the hyperbola
            // line type has been recorded as used, see lineTypeBox_SelectionChanged.
            if (ConfigHelper.IsFirstUseHyperbola())
            {
                lineTypeRedDio.Visibility = System.Windows.Visibility.Visible;
                TreeItemRedDio.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lineTypeRedDio.Visibility = System.Windows.Visibility.Collapsed;
                TreeItemRedDio.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void InitDictionary()
        {
            // The indexes must match the order of items in themeTypeBox and the Tag values of the
            // layout radio buttons, since both are mapped back through this table.
            ComboboxDictionary = new Dictionary<MapLayoutType, int>();
            ComboboxDictionary.Add(MapLayoutType.MindMapping, 0);
            ComboboxDictionary.Add(MapLayoutType.LogicDiagram, 1);
            ComboboxDictionary.Add(MapLayoutType.OrganizationChart, 2);
            ComboboxDictionary.Add(MapLayoutType.FishboneDiagramLeft, 3);
            ComboboxDictionary.Add(MapLayoutType.FishboneDiagramRight, 4);
            ComboboxDictionary.Add(MapLayoutType.TreeMap, 5);
        }

        // 当导图样式更改时，保证皮肤跟换；
        private void UpdateCurrentSkinLayout()
        {
            // The shared SkinManager is set to the current layout before the index lookup;
            // SetMapSkin may have left it on another layout, such as OrganizationChart for Tag
            // items, and this call resets it.
            SkinManager skinManager = SkinManager.GetInstance();
            skinManager.ConfigLayoutType(CurrentMapLayoutType);
            SkinInfo currSkinInfo = skinManager.GetSkinAccordingToIndex(CurrentMapSkinIndex);
            ThemeSource = currSkinInfo.Source;
        }

        // 当导图样式切换时，需要保证皮肤下的子图适应新的导图样式，则为皮肤重置
        private void SetCurrentLayout(MapLayoutType layoutType, bool bSaveSkinData, int nMode)
        {
            // Any earlier skin history is dropped; a skin reset only happens when the layout
            // stored in the map model differs from the requested one, e.g. model LogicDiagram and
            // request MindMapping reapplies the current skin index with saving on.
            LatestMapSkinIndex.Clear();
            if (mindMap != null && mindMap.MapModel != null)
            {
                MapLayoutType lastLayout = SkinManager.GetInstance().GetMapLayoutType(mindMap.MapModel);
                if (lastLayout != layoutType) { SetMapSkin(CurrentMapSkinIndex, true, nMode); }
            }
        }

        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColorPickerItem item = null;
            ColorPickType pickType = ColorPickType.MapBack;
            // Defaults cover the canvas list; only a click on the line list switches to line
            // color, and a click on any other sender leaves item null so nothing happens.
            SolidColorBrush defaultSelectedBrush = MapBackColor;

            if (sender.Equals(lineColorPickerList))
            {
                pickType = ColorPickType.Line;
                defaultSelectedBrush = Utils.BrushFromRgbaStr(_lineColor);
                item = lineColorPickerList.SelectedItem as ColorPickerItem;
            }
            else if (sender.Equals(MapColorPickerList))
            {
                item = MapColorPickerList.SelectedItem as ColorPickerItem;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (item != null)
            {
                // The "more" entry does not pick a color itself but asks the host to open the full
                // color picker, preselected with the current brush.
                if (item.IsMoreItem)
                {
                    PopColorPick?.Invoke(element, pickType, defaultSelectedBrush);
                }
                else
                {
                    switch (pickType)
                    {
                        case ColorPickType.Line:
                            if (item.ContentBrush == null)
                            {
                                LineColor = "";
                            }
                            else
                            {
                                // The chosen brush is stored as an RGBA string, and the LineColor
                                // setter rebuilds LineBrush from it before listeners are told.
                                LineColor = Utils.BrushToRgbaStr(item.ContentBrush);
                            }

                            LineColorChanged?.Invoke(this);
                            MindMap.PaymentSource = "连接线-颜色";
                            AnalysisServices.SendDataBuriedPoint("连接线-颜色");
                            NetPowAnalysisManager.ReportPageLoad("连接线-颜色");
                            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("线条颜色", "右侧装扮列表"); 
                            break;
                        case ColorPickType.MapBack:
                            MapBackColor = item.ContentBrush;
                            MapColorChanged?.Invoke(this);
                            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("画布颜色");
                            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("画布颜色");
                            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("画布背景色", "右侧装扮列表");
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #region 线条

        private void SyncLineType()
        {
            // Maps the stored line type to its combo position through the shared helper; the
            // SelectionChanged handler maps it back with LineTypeByIndex.
            int index = BaseLineHelper.ShareInstance().LineIndexByType(_lineType);
            lineTypeBox.SelectedIndex = index;
        }

        private void SyncLineThickness()
        {
            int index = BaseLineHelper.ShareInstance().LineThicknessIndex(_lineThickness);
            lineThicknessBox.SelectedIndex = index;
        }

        private void SyncLineCap(LineCapType[] lineCaps)
        {
            // Needs an array of at least two elements; index 0 and index 1 are read as a pair.
            if (lineCaps == null) {
                return;
            }
            // Four cases in order: no arrow gives 0, arrow only on the second cap gives 1, arrow
            // only on the first gives 2, arrows on both give 3.
            if(lineCaps[0] != LineCapType.Arrow && lineCaps[1] != LineCapType.Arrow) {
                arrowBox.SelectedIndex = 0;
            }
            else if (lineCaps[0] != LineCapType.Arrow && lineCaps[1] == LineCapType.Arrow) {
                arrowBox.SelectedIndex = 1;
            }
            else if (lineCaps[0] == LineCapType.Arrow && lineCaps[1] != LineCapType.Arrow) {
                arrowBox.SelectedIndex = 2;
            }
            else if (lineCaps[0] == LineCapType.Arrow && lineCaps[1] == LineCapType.Arrow) {
                arrowBox.SelectedIndex = 3;
            }
        }

        private void lineTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only while some element holds mouse capture, so SelectedIndex changes made by
            // SyncLineType from code are ignored.
            if (Mouse.Captured == null) {
                return;
            }
            if (lineTypeBox.SelectedIndex < 0) {
                return;
            }
            MindMap.PaymentSource = "连接线-样式";
            AnalysisServices.SendDataBuriedPoint("连接线-样式");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("连接线-样式");
            int index = lineTypeBox.SelectedIndex;
            MMLineType lineType = BaseLineHelper.ShareInstance().LineTypeByIndex(index);
            // Re-selecting the same type does nothing: no event and no tracking, though the
            // analytics calls above have already been sent.
            if (_lineType == lineType) { return; }

            // The field is written, not the property, so lineTypeBox is not moved again from
            // inside its own handler.
            _lineType = lineType;
            LineTypeChanged?.Invoke(this);
            TrackManager.Instance.RecordEvent("其他", "连线样式", string.Format("{0}", index));
            if (_lineType == MMLineType.HYPERBOLA)
            {
                // Choosing the hyperbola type marks it as used, which hides the red markers now
                // and, through the constructor check, in later sessions.
                ConfigHelper.RecordUseHyperbola();
                lineTypeRedDio.Visibility = System.Windows.Visibility.Collapsed;
                TreeItemRedDio.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void mapBackColorBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            PopColorPick?.Invoke(element, ColorPickType.MapBack, MapBackColor);
        }

        private void lineColorBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            SolidColorBrush defaultSelectedBrush = Utils.BrushFromRgbaStr(_lineColor);
            PopColorPick?.Invoke(element, ColorPickType.Line, defaultSelectedBrush);
        }

        private void lineThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same capture guard as the line type handler, so SyncLineThickness changes from code
            // are ignored.
            if (Mouse.Captured == null) {
                return;
            }
            if (lineThicknessBox.SelectedIndex < 0) {
                return;
            }
            int index = lineThicknessBox.SelectedIndex;
            MMLineThickness lineThickness = BaseLineHelper.ShareInstance().LineThickness(index);
            // An unchanged thickness returns before any analytics, tracking or event.
            if (_lineThickness == lineThickness) { return; }
            MindMap.PaymentSource = "连接线-粗细";
            AnalysisServices.SendDataBuriedPoint("连接线-粗细");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("连接线-粗细");
            _lineThickness = lineThickness;
            LineThicknessChanged?.Invoke(this);
            TrackManager.Instance.RecordEvent("其他", "连线粗细", string.Format("{0}", _lineThickness));

            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("线条粗细", "右侧装扮列表");
        }

        private void lineCapBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Capture must be held by arrowBox itself, not by any element, before a cap change is
            // accepted.
            if (Mouse.Captured != arrowBox) {
                return;
            }
            if (arrowBox.SelectedIndex < 0) {
                return;
            }
            MindMap.PaymentSource = "连接线-箭头";
            AnalysisServices.SendDataBuriedPoint("连接线-箭头");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("连接线-箭头");
            int index = arrowBox.SelectedIndex;
            // The helper returns the cap pair for the combo index; its two values are copied into
            // the existing array, so holders of LineCapTypes see the change and SyncLineCap is not
            // re-run.
            LineCapType[] lineCaps = BaseLineHelper.ShareInstance().GetLineCapType(index);
            this.LineCapTypes[0] = lineCaps[0];
            this.LineCapTypes[1] = lineCaps[1];
            LineCapChanged?.Invoke(this);
            TrackManager.Instance.RecordEvent("其他", "连线箭头", string.Format("{0}", index));
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The popup is anchored at the button's bottom-right corner, converted to screen
            // coordinates.
            Size buttonSize = skinBtn.RenderSize;
            var startPoint = skinBtn.PointToScreen(new Point(buttonSize.Width, buttonSize.Height));
            SkinPopup.ShowInPosition(this, startPoint);
        }
        #endregion

        public void SetCurrentSkinLayout(MindMap minMap, MapLayoutType layoutType, int skinIndex, bool bSaveSkinData)
        {
            // Order matters: fields are set first, then the combo index is derived from the
            // layout, controls are updated under updateUI, and ThemeSource is refreshed from the
            // skin.
            LatestMapSkinIndex.Clear();
            mindMap = minMap;
            CurrentMapLayoutType = layoutType;
            CurrentMapSkinIndex = skinIndex;
            CurrentMapLayoutIndex = GetComboboxIndex(CurrentMapLayoutType);
            UpdateComboBoxIndex();
            UpdateCurrentSkinLayout();
            SyncLineType();
        }

        public void UpdateComboBoxIndex()
        {
            // Throws KeyNotFoundException if the layout type is not in ComboboxDictionary.
            int index = GetComboboxIndex(CurrentMapLayoutType);
            // Set before changing selections so ThemeTypeBox_SelectionChanged and
            // RensaTroType_Checked return early instead of starting a layout change.
            updateUI = true;
            this.themeTypeBox.SelectedIndex = index;
            // Only indexes 0 to 4 have a radio button; TreeMap at index 5 updates the combo box
            // but checks no radio button.
            switch (index)
            {
                case 0:
                    IbMindMapping.IsChecked = true;
                    break;
                case 1:
                    IbLogicDiagram.IsChecked = true;
                    break;
                case 2:
                    IbOrganizationChart.IsChecked = true;
                    break;
                case 3:
                    IbFishboneDiagramLeft.IsChecked = true;
                    break;
                case 4:
                    IbFishboneDiagramRight.IsChecked = true;
                    break;
                default:
                    break;
            }

            updateUI = false;
        }

        public int GetComboboxIndex(MapLayoutType layoutType)
        {
            return ComboboxDictionary[layoutType];
        }

        public MapLayoutType GetCurrLayoutType(int comboIndex)
        {
            // Linear search by value; an index with no entry makes First throw
            // InvalidOperationException.
            return ComboboxDictionary.First(p => p.Value == comboIndex).Key;
        }

        public void SetMapSkin(int skinIndex, bool bSaveSkinData, int nMode, bool ispreview = false, bool isSelectSkin = false)
        {
            // The target layout comes from CurrentMapLayoutIndex, e.g. index 1 gives LogicDiagram;
            // with the current type MindMapping the body runs even if the skin index is the same.
            MapLayoutType layoutType = this.GetCurrLayoutType(this.CurrentMapLayoutIndex);
            if (skinIndex != this.CurrentMapSkinIndex || layoutType != this.CurrentMapLayoutType || isSelectSkin)
            {
                // Kept so a cancelled dialog can restore the previous layout type after it is
                // overwritten below.
                MapLayoutType lastMapLayoutType = CurrentMapLayoutType;
                this.CurrentMapSkinIndex = skinIndex;
                this.CurrentMapLayoutType = layoutType;

                // Previews are not tracked; nMode 0 records a layout choice by its name, other
                // modes a layout and skin index pair.
                if (!ispreview)
                {
                    if (nMode == 0)
                    {
                        string name = string.Format("{0}", layoutType);
                        TrackManager.Instance.RecordSelectSkinModel(name);
                    }
                    else
                    {
                        string name = string.Format("{0}/{1}", layoutType, CurrentMapSkinIndex);
                        TrackManager.Instance.RecordSelectSkinColor(name);
                    }
                }

                if (bSaveSkinData)
                {
                    // Pushed before asking the user, so SkinChangeCancel can pop this entry and
                    // return to the one beneath it.
                    LatestMapSkinIndex.Push(CurrentMapSkinIndex);
                    if (mindMap == null)
                    {
                        SkinChanged?.Invoke(this, SkinChangeMode.Force, nMode);
                    }
                    else
                    {
                        // The layout is configured on the shared SkinManager before the host is
                        // notified; Tag items then switch it to OrganizationChart.
                        SkinManager.GetInstance().ConfigLayoutType(layoutType);
                        if (mindMap.MapModel.ItemType == MMItemType.Tag)
                        {
                            //鱼骨图子节点使用组织结构图样式
                            SkinManager.GetInstance().ConfigLayoutType(MapLayoutType.OrganizationChart);
                        }

                        // Only when child nodes carry their own skin settings is the user asked;
                        // otherwise the skin is forced straight away.
                        bool isHasCustomProperty = mindMap.ChildHasCustomSkinInfo();
                        if (!isHasCustomProperty)
                        {
                            SkinChanged?.Invoke(this, SkinChangeMode.Force, nMode);
                        }
                        else
                        {
                            string name = LanguageHelper.GetValue("Cancel");
                            MindMessageResult result = MindMessageBox.ShowQuestion(LanguageHelper.GetValue("ChangeThemeStyle"),
                                LanguageHelper.GetValue("WhetherKeepAppearanceStyles"),
                                LanguageHelper.GetValue("Reserve"), LanguageHelper.GetValue("ClearCustomStyles"), LanguageHelper.GetValue("Cancel"));
                            // Button1 forces the skin and clears custom styles, Button2 applies
                            // the skin's own layout settings, and Button3 or cancel roll back the
                            // skin index and layout type.
                            switch (result)
                            {
                                case MindMessageResult.Button1://清除对应样式
                                    name = LanguageHelper.GetValue("ClearCustomStyles");
                                    SkinChanged?.Invoke(this, SkinChangeMode.Force, nMode);
                                    break;
                                case MindMessageResult.Button2://还原带的样式
                                    name = LanguageHelper.GetValue("UseSkinOwnSettings");
                                    SkinChanged?.Invoke(this, SkinChangeMode.SkinConfigLayout, nMode, isSelectSkin);
                                    break;
                                case MindMessageResult.Button3://取消
                                case MindMessageResult.ButtonCancel:
                                    this.SkinChangeCancel();
                                    this.CurrentMapLayoutType = lastMapLayoutType;
                                    break;
                                // Any other result also rolls back but returns at once, skipping
                                // tracking and the ThemeSource refresh below.
                                default:
                                    this.SkinChangeCancel();
                                    this.CurrentMapLayoutType = lastMapLayoutType;
                                    return;
                            }
                            // Records the layout, with the skin index for nMode other than 0,
                            // followed by the localized name of the user's choice.
                            if (nMode == 0)
                            {
                                string label = string.Format("{0}{1}", layoutType, name);
                                TrackManager.Instance.RecordChangeSkinModel(label);
                            }
                            else
                            {
                                string label = string.Format("{0}/{1}{2}", layoutType, CurrentMapSkinIndex, name);
                                TrackManager.Instance.RecordChangeSkinColor(label);
                            }
                        }
                    }
                }
                else
                {
                    // bSaveSkinData is false on this branch, so the host receives
                    // ChangeImmediately and no history is pushed.
                    SkinChanged?.Invoke(this, bSaveSkinData ? SkinChangeMode.SkinConfigLayout : SkinChangeMode.ChangeImmediately, nMode);
                }

                // Refreshes ThemeSource for the new or restored layout and skin index.
                this.UpdateCurrentSkinLayout();

            }
        }
        //在换皮肤撤销弹窗点击取消以后走这个方法
        private void SkinChangeCancel()
        {
            // Removes the entry pushed by the cancelled SetMapSkin; e.g. with 3 then 5 pushed, 5
            // is removed and the index returns to 3, while an emptied stack leaves the index
            // unchanged.
            this.LatestMapSkinIndex.Pop();
            if (this.LatestMapSkinIndex.Count > 0)
            {
                this.CurrentMapSkinIndex = this.LatestMapSkinIndex.Peek();
            }
        }

        private void ThemeTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mindMap == null)
            {
                return;
            }
            // A selection made by UpdateComboBoxIndex is not a user choice and must not start a
            // layout change.
            if (updateUI)
            {
                return;
            }
            int index = this.themeTypeBox.SelectedIndex;
            MapLayoutType layoutType = this.GetCurrLayoutType(index);
            // Must be set before SetCurrentLayout, because SetMapSkin reads the target layout from
            // this index.
            this.CurrentMapLayoutIndex = index;
            this.SetCurrentLayout(layoutType, false, 0);
        }

        /// <summary>
        /// Stored only; the setter has no side effects.
        /// </summary>
        public StyleType MapStyleType
        {
            get { return _mapStyleType; }
            set
            {
                _mapStyleType = value;
            }
        }

        public double TheXAxisSpacingValue
        {
            get { return _theXAxisSpacingValue; }
            set
            {
                _theXAxisSpacingValue = value;
                // Guarded so the SelectionChanged handler, if the Text change raises one, returns
                // before saving and re-rendering the map.
                updateUI = true;
                TheXAxisSpacing.Text = _theXAxisSpacingValue.ToString();
                updateUI = false;
            }
        }

        public double TheYAxisSpacingValue
        {
            get { return _theYAxisSpacingValue; }
            set
            {
                _theYAxisSpacingValue = value;
                updateUI = true;
                TheYAxisSpacing.Text = _theYAxisSpacingValue.ToString();
                updateUI = false;
            }
        }
        private void TheXAxisSpacing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mindMap == null)
            {
                return;
            }
            if (updateUI)
            {
                return;
            }
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("间距-X轴间距");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("间距-X轴间距");

            // The selected ComboBoxItem content must be numeric text for double.Parse to succeed.
            double fValue = double.Parse((TheXAxisSpacing.SelectedValue as ComboBoxItem).Content.ToString());
            // The gap goes to the layout helper first and is copied to the model from there, so
            // the saved value matches the one used by Render.
            this.mindMap.LayoutHelper.NodeXGap = fValue;
            this.mindMap.MapModel.TheXAxisSpacingValue = this.mindMap.LayoutHelper.NodeXGap;
            this.mindMap.SaveData();
            this.mindMap.Render();

            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("间距", "右侧装扮列表"); 
        }

        private void TheYAxisSpacing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mindMap == null)
            {
                return;
            }
            if (updateUI)
            {
                return;
            }
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("间距-Y轴间距");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("间距-Y轴间距");
            // Same flow as the X spacing handler: parse the item text, set the layout helper gap,
            // copy it to the model, save, then re-render.
            double fValue = double.Parse((TheYAxisSpacing.SelectedValue as ComboBoxItem).Content.ToString());
            this.mindMap.LayoutHelper.NodeYGap = fValue;
            this.mindMap.MapModel.TheYAxisSpacingValue = this.mindMap.LayoutHelper.NodeYGap;
            this.mindMap.SaveData();
            this.mindMap.Render();

            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("间距", "右侧装扮列表");
        }
        /// <summary>
        /// 画布变化，当前的皮肤变化
        /// </summary>
        /// <param name="_mindMap"></param>
        public void onMapSkinChange(MindMap _mindMap)
        {
            if (_mindMap == null)
            {
                return;
            }
            // The line and arrow sections are hidden whenever the map reports custom lines or
            // arrows, and shown again otherwise.
            if (_mindMap.isCustomLine())
            {
                this.lineBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lineBorder.Visibility = Visibility.Visible;
            }
            if (_mindMap.isCustomArraw())
            {
                this.arrowBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.arrowBorder.Visibility = Visibility.Visible;
            }
        }

        private void RensaTroType_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds its combo index as text, parsed with int.Parse and
            // mapped through ComboboxDictionary.
            IconButton toggleButton = sender as IconButton;
            if (mindMap == null)
            {
                return;
            }
            if (updateUI)
            {
                return;
            }
            int index = int.Parse(toggleButton.Tag.ToString());
            MapLayoutType layoutType = GetCurrLayoutType(index);
            // Same order as ThemeTypeBox_SelectionChanged: the index is stored before
            // SetCurrentLayout so SetMapSkin sees the new layout.
            this.CurrentMapLayoutIndex = index;
            this.SetCurrentLayout(layoutType, false, 0);
            MindMap.PaymentSource = "导图样式";
            // The analytics label depends on the chosen layout type; types not listed send nothing
            // here.
            switch (layoutType) {
                case MapLayoutType.OrganizationChart:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-组织结构图");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-组织结构图");
                    break;
                case MapLayoutType.MindMapping:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-思维导图");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-思维导图");
                    break;
                case MapLayoutType.LogicDiagram:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-逻辑图");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-逻辑图");
                    break;
                case MapLayoutType.FishboneDiagramLeft:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-鱼骨图左");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-鱼骨图左");
                    break;
                case MapLayoutType.FishboneDiagramRight:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-鱼骨图右");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-鱼骨图右");
                    break;
                case MapLayoutType.TreeMap:
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("导图样式-树状图");
                    NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("导图样式-树状图");
                    break;
            }

            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("布局", "右侧装扮列表");
        }

        private void ToggleSkin_Checked(Object sender, RoutedEventArgs e)
        {
            // Same placement as Button_Click, opening the skin popup at the bottom-right corner of
            // the toggle.
            Size buttonSize = toggleSkin.RenderSize;
            var startPoint = toggleSkin.PointToScreen(new Point(buttonSize.Width, buttonSize.Height));
            SkinPopup.ShowInPosition(this, startPoint);


        }
    }
}
