/*
 * Side-panel grid that shows and edits the bracket style of selected mind-map nodes: color, line
 * thickness and bracket shape. SyncBrackets merges the nodes' bracket models into the public
 * properties, whose setters move the combo boxes and rebuild the brush. User picks in the boxes
 * and in the color list update the private fields and raise the matching change event with this
 * page as argument. Choosing the list's "more" item instead raises PopColorPick so a listener can
 * open a full color picker.
 */
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using RensaTro.Data.Setting;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// BracketPage.xaml 的交互逻辑
    /// </summary>
    public partial class BracketPage : Grid
    {
        #region Events
        public delegate void AppearanceAttributeChange(BracketPage stylePage);
        public event AppearanceAttributeChange BracketColorChanged;
        public event AppearanceAttributeChange BracketTypeChanged;
        public event AppearanceAttributeChange BracketThicknessChanged;
        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);
        public event PopColorPickHandler PopColorPick;
        #endregion
        #region variables
        private MMLineThickness _bracketThickness;
        private MMBracketType _bracketType;
        private string _BracketColor;
        /// <summary>
        /// Set to true only when a picked color item is flagged as the skin default; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool IsDefaultSkinColor;
        #endregion

        /// <summary>
        /// Dependency property behind BracketBrush; it holds a black brush until BracketColor is
        /// first assigned.
        /// </summary>
        public static readonly DependencyProperty BracketBrushProperty =
            DependencyProperty.Register("BracketBrush", typeof(Brush), typeof(BracketPage), new PropertyMetadata(Brushes.Black));
        #region public property
        public string BracketColor
        {
            get { return _BracketColor; }
            // A null value is replaced by black's RGBA string, and the brush is rebuilt from the
            // stored string on every assignment, so BracketBrush follows BracketColor.
            set
            {
                if (value != null)
                {
                    _BracketColor = value;
                }
                else {
                    _BracketColor = Utils.BrushToRgbaStr(new SolidColorBrush(Colors.Black));
                }
                this.BracketBrush = Utils.BrushFromRgbaStr(_BracketColor);
            }
        }
        public Brush BracketBrush
        {
            get { return (Brush)GetValue(BracketBrushProperty); }
            set { SetValue(BracketBrushProperty, value); }
        }
        public MMBracketType BracketType
        {
            get { return _bracketType; }
            // Storing and then syncing selects the combo box item at the enum's numeric value,
            // e.g. a value of 2 selects the third item.
            set
            {
                _bracketType = value;
                SyncBracketType();
            }
        }
        private void SyncBracketType()
        {
            int selectIndex = (int)_bracketType;
            this.bracketTypeBox.SelectedIndex = selectIndex;
        }
        public MMLineThickness BracketThickness
        {
            get { return _bracketThickness; }
            set
            {
                _bracketThickness = value;
                SyncLineThickness();
            }
        }
        private void SyncLineThickness()
        {
            // The helper maps the thickness to a list position;
            // bracketThicknessBox_SelectionChanged uses the reverse mapping from index to
            // thickness.
            int selectIndex = BaseLineHelper.ShareInstance().LineThicknessIndex(this._bracketThickness);
            this.bracketThicknessBox.SelectedIndex = selectIndex;
        }
        #endregion
        public BracketPage()
        {
            InitializeComponent();
            lineColorPickerList.DataContext = ColorCacheManager.GetInstance().LineColorItems;
            lineColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
        }
        /// <summary>
        /// Merges the bracket settings of the given nodes into one display state. Color, thickness
        /// and shape start from the bracket at index 0. A later color that differs clears the color
        /// to null, and a later thickness that differs becomes MultiType; for example, Pt1 followed
        /// by any other thickness gives MultiType. Shape is never compared across nodes. If node 0
        /// has no bracket, the starting values (null, Pt1, Bracket) are the base for comparison.
        /// </summary>
        public void SyncBrackets(List<MindBaseNode> nodes, MindMap mindMap)
        {
            string bracketColor = null;
            MMLineThickness bracketThickness = MMLineThickness.Pt1;
            MMBracketType bracketType = MMBracketType.Bracket;
            for (int i = 0; i < nodes.Count; i++)
            {
                MindBracketNode bracketNode = nodes[i] as MindBracketNode;
                MindBracket bracket = bracketNode?.AttachBracket;
                if (bracket != null)
                {
                    if (i == 0)
                    {
                        bracketColor = bracket.BracketModel.customColor;
                        bracketThickness = bracket.BracketModel.thickness;
                        bracketType = bracket.BracketModel.type;
                    }
                    // Once the color is null or empty it is never replaced, so a single mismatch
                    // fixes the result.
                    if (!String.IsNullOrEmpty(bracketColor) && bracketColor != bracket.BracketModel.customColor)
                    {
                        bracketColor = null;
                    }
                    if (bracketThickness != bracket.BracketModel.thickness)
                    {
                        bracketThickness = MMLineThickness.MultiType;
                    }
                }
            }

            // A null color becomes black through the BracketColor setter.
            this.BracketColor = bracketColor;
            this.BracketThickness = bracketThickness;
            // A MultiType shape is replaced by the skin's bracket type, using the classic variant
            // when the layout is Classical.
            if (bracketType == MMBracketType.MultiType)
            {
                if (mindMap.MapModel.LayoutType == PageLayoutType.Classical)
                {
                    bracketType = (MMBracketType)mindMap.Skin.classicBracketType;
                }
                else
                {
                    bracketType = (MMBracketType)mindMap.Skin.bracketType;
                }
            }
            this.BracketType = bracketType;
        }
        private void bracketThicknessBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when no element holds mouse capture, so selection changes made at such
            // times, including those from SyncLineThickness, raise no event.
            if (Mouse.Captured == null)
            {
                return;
            }
            if (this.bracketThicknessBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.bracketThicknessBox.SelectedIndex;
            MMLineThickness bracketThickness = BaseLineHelper.ShareInstance().LineThickness(index);
            if (this._bracketThickness == bracketThickness)
            {
                return;
            }
            // Writes the field rather than the property so the box selection is not set again
            // while its own change is being handled.
            this._bracketThickness = bracketThickness;
            this.BracketThicknessChanged?.Invoke(this);
        }
        private void bracketTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                return;
            }
            if (this.bracketTypeBox.SelectedIndex < 0)
            {
                return;
            }
            int index = this.bracketTypeBox.SelectedIndex;
            MMBracketType bracketType = GetTypebySelectIndex(index);
            if (this._bracketType == bracketType)
            {
                return;
            }
            this._bracketType = bracketType;
            this.BracketTypeChanged?.Invoke(this);
        }
        /// <summary>
        /// Indexes 0 to 3 map to the four shapes; any other index falls back to Bracket.
        /// </summary>
        private MMBracketType GetTypebySelectIndex(int index)
        {
            switch (index)
            {
                case 0: return MMBracketType.Bracket;
                case 1: return MMBracketType.Brace;
                case 2: return MMBracketType.Halfbrace;
                case 3: return MMBracketType.Halfbracke;
                default: break;
            }
            return MMBracketType.Bracket;
        }
        /// <summary>
        /// Only lineColorPickerList is subscribed; any other sender leaves selectedItem null, and
        /// nothing happens.
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColorPickerItem selectedItem = null;
            ColorPickType pickType = ColorPickType.MapBack;
            SolidColorBrush selectBrush = Brushes.Black;
            if (sender.Equals(lineColorPickerList))
            {
                pickType = ColorPickType.Bracket;
                // The current color becomes the picker's initial selection if the "more" item was
                // clicked.
                selectBrush = new SolidColorBrush(ColorUtil.RGBAHexToColor(BracketColor));
                selectedItem = lineColorPickerList.SelectedItem as ColorPickerItem;
            }
            FrameworkElement fe = sender as FrameworkElement;
            if (selectedItem != null)
            {
                if (selectedItem.IsMoreItem)
                {
                    if (PopColorPick != null)
                    {
                        PopColorPick(fe, pickType, selectBrush);
                    }
                }
                else
                {
                    if (pickType == ColorPickType.Bracket)
                    {
                        // An item with no brush stores an empty string rather than null, so the
                        // setter's black fallback is skipped.
                        if (selectedItem.ContentBrush == null)
                        {
                            BracketColor = "";
                        }
                        else
                        {
                            BracketColor = Utils.BrushToRgbaStr(selectedItem.ContentBrush);
                        }
                        if (selectedItem.IsDefaultSkinColor) {
                            IsDefaultSkinColor = true;
                        }
                        this.BracketColorChanged?.Invoke(this);
                    }
                }
            }
        }
    }
}
