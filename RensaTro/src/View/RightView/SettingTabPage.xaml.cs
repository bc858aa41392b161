/*
 * Hosts the right-side settings panel, with two tabs over a node settings page, a cell page and a
 * map page, and relays colour choices from those child pages. Any child page can ask for a colour
 * through PopColorPick. popColorPickWindow then opens a modal picker near the mouse, and on
 * confirm writes the colour back to the matching child page and raises the matching
 * ColorAttributeChange event. SetCurrentTabPage takes a bitmask of SET_MASK flags and from it sets
 * which pages are visible, the tab labels and which tab is checked. The two tab buttons call it
 * again, choosing masks from the current label text.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using RensaTro.Data.Setting;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Tracker;
using MM.UI.Commons;

#endregion

namespace RensaTro.View.RightView {
    /// <summary>
    ///     SettingTabPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingTabPage {
        /// <summary>
        /// Handlers receive the chosen brush, and every raise in this class passes false for
        /// IsDefaultSkinColor.
        /// </summary>
        public delegate void ColorAttributeChange(SolidColorBrush Color, bool IsDefaultSkinColor);

        /// <summary>
        /// Bit flags combined into SetCurrentTabPage's pageType. For example NODE|LINE = 5 shows
        /// the node and line sections together.
        /// </summary>
        private const int SET_MASK_NODE = 1;
        private const int SET_MASK_MAP = 2;
        private const int SET_MASK_LINE = 4;
        private const int SET_MASK_CELL = 8;
        private const int SET_MASK_CELL_NODE = 16;
        private const int SET_MASK_ABSTRACT = 32;

        /// <summary>
        /// Label foreground for the tab that is not selected; _tabHighlightBrush marks the selected
        /// one.
        /// </summary>
        private static SolidColorBrush _tabNormalBrush = new SolidColorBrush(Color.FromRgb(89, 110, 134));
        private static SolidColorBrush _tabHighlightBrush = Brushes.Black;
        
        public event ColorAttributeChange TextColorChanged;
        public event ColorAttributeChange BackColorChanged;
        public event ColorAttributeChange BorderColorChanged;
        public event ColorAttributeChange MapBackColorChanged;
        public event ColorAttributeChange LineColorChanged;
        public event ColorAttributeChange BracketColorChanged;
        /// <summary>
        /// Starting colour of the picker being opened, set by popColorPickWindow and applied in
        /// Picker_Loaded once the picker has loaded.
        /// </summary>
        private SolidColorBrush currentNodeColor = null;

        /// <summary>
        ///     初始化 <see cref="SettingTabPage" /> 类的新实例。
        /// </summary>
        public SettingTabPage() {
            InitializeComponent();
            // One handler serves the node, line, map and bracket pages; the pickType argument
            // tells them apart.
            nodeSetting.PopColorPick += popColorPickWindow;
            nodeSetting.lineSetting.PopColorPick += popColorPickWindow;
            MapSetting.PopColorPick += popColorPickWindow;
            nodeSetting.bracketSetting.PopColorPick += popColorPickWindow;
            MapSetting.LineColorChanged += GlobalSetting_LineColorChanged;
            MapSetting.MapColorChanged += GlobalSetting_MapColorChanged;            
            // Opens on the map page. Tracing the mask 2: the map section is shown, nodeSetting and
            // cellSetting are collapsed, the labels read "节点样式" and "整体风格", and only the right tab
            // is checked.
            SetCurrentTabPage(SET_MASK_MAP);
        }

        private void GlobalSetting_MapColorChanged(MapSettingPage stylePage) {
            MapBackColorChanged?.Invoke(stylePage.MapBackColor, false);
        }

        private void GlobalSetting_LineColorChanged(MapSettingPage stylePage) {
            // Reads the colour back from MapSetting.LineColor, an RGBA string, and converts it to
            // a brush.
            LineColorChanged?.Invoke(Utils.BrushFromRgbaStr(MapSetting.LineColor), false);
        }

        private void popColorPickWindow(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush) {
            ColorPicker picker = HandyControl.Tools.SingleOpenHelper.CreateControl<ColorPicker>();
            // Kept in a field because the picker's brush can only be applied after it loads.
            currentNodeColor = defaultSelectedBrush;
            var window = new HandyControl.Controls.PopupWindow();
            window.IsTabStop = false;
            
            window.Topmost = true;
            window.PopupElement = picker;
            window.AllowsTransparency = true;
            window.WindowStyle = WindowStyle.None;
            window.MinWidth = 0;
            window.MinHeight = 0;
            window.Title = LanguageHelper.GetValue("ColorPalette");

            window.Deactivated += (a, b) => {
                //当颜料盘窗口失去焦点的时候，立即获取焦点，就可以保证点击主界面能让调色板关闭了
                try {
                    Dispatcher.InvokeAsync(delegate {
                        if (window != null) {
                            window.Focus();
                        }
                    });
                } catch (Exception) {
                    throw;
                }
            };
            picker.Confirmed += (a, b) => {
                //如果没有做任何修改
                if (defaultSelectedBrush != null && picker.SelectedBrush == defaultSelectedBrush) {
                    window.Close();
                    return;
                }
                SolidColorBrush selectedBrush = picker.SelectedBrush;
                
                // Most cases write the brush to the owning child page and then raise the matching
                // event. Text only raises TextColorChanged. NodeLine hands the brush back to the
                // line page and raises nothing here. Line and MapBack also update the colour
                // cache.
                switch (pickType) {
                    case ColorPickType.Text: {
                            TextColorChanged?.Invoke(selectedBrush, false);
                        }
                        break;
                    case ColorPickType.Back: {
                            nodeSetting.BackColor = picker.SelectedBrush;
                            BackColorChanged?.Invoke(selectedBrush, false);
                        }
                        break;
                    case ColorPickType.Border: {
                            nodeSetting.BorderColor = picker.SelectedBrush;
                            BorderColorChanged?.Invoke(selectedBrush, false);
                        }
                        break;

                    case ColorPickType.NodeLine: {
                            nodeSetting.lineSetting.backPopColorPick(picker.SelectedBrush);
                        }
                        break;
                    case ColorPickType.Bracket: {
                            nodeSetting.bracketSetting.BracketBrush = selectedBrush;
                            BracketColorChanged?.Invoke(selectedBrush, false);                         
                        }
                        break;
                    case ColorPickType.Line: {
                            // The line colour is stored as an RGBA string, so the brush is
                            // converted first.
                            MapSetting.LineColor = Utils.BrushToRgbaStr(picker.SelectedBrush);
                            LineColorChanged?.Invoke(selectedBrush, false);
                            ColorCacheManager.GetInstance().updateLineColorItem(selectedBrush);
                        }
                        break;
                    case ColorPickType.MapBack: {
                            MapSetting.MapBackColor = picker.SelectedBrush;
                            MapBackColorChanged?.Invoke(selectedBrush, false);
                            ColorCacheManager.GetInstance().UpdateMapColorItem(selectedBrush);
                        }
                        break;
                }
                // Only line and map background picks are recorded as tracking events.
                switch (pickType) {
                    case ColorPickType.Line:
                        TrackManager.Instance.RecordEvent("其他", "连线颜色调色板设置");
                        break;
                    case ColorPickType.MapBack:
                        TrackManager.Instance.RecordEvent("其他", "画布背景色调色板设置");
                        break;
                }
                window.Close();
            };

            picker.Canceled += (a, b) => {
                window.Close();
            };
            picker.Loaded += Picker_Loaded;
            // The mouse position is relative to the host window, so adding the window's Left and
            // Top gives screen coordinates for the popup.
            var win=System.Windows.Window.GetWindow(this);
            Point currentPoint = Mouse.GetPosition(win);

            var tx = currentPoint.X;
            var ty = currentPoint.Y;
            double left = currentPoint.X+win.Left;
            double top = currentPoint.Y+win.Top;
            // Keeps the popup on the primary screen for an assumed size of about 250 by 600. For
            // example, on a 1920 by 1080 screen a left of 1800 becomes 1650 and a top of 700
            // becomes 480.
            if (left + 250 > SystemParameters.PrimaryScreenWidth) {
                left = SystemParameters.PrimaryScreenWidth - 270;
            }
            if (top + 600 > SystemParameters.PrimaryScreenHeight) {
                top = SystemParameters.PrimaryScreenHeight - 600;
            }
            // The clamped screen position is assigned as is.
            tx = left;
            ty = top;
            
            window.Left = tx;
            window.Top = ty;
            // ShowDialog blocks until the confirm or cancel handler closes the window.
            window.ShowDialog();
        }

        private void Picker_Loaded(object sender, RoutedEventArgs e) {
            if (sender is ColorPicker picker) {
                // Without a starting colour the picker keeps its own default.
                if (currentNodeColor != null) {
                    picker.SelectedBrush = currentNodeColor;
                }
            }

        }

        private void NodeSettingBtn_Click(object sender, RoutedEventArgs e) {
            // The label text doubles as the mode flag. Once a cell page is shown the left tab
            // reads "单元格", and the two tabs switch between the CELL and CELL_NODE pages instead of the
            // node and map pages.
            if (LeftSettingLabel.Text == "单元格") {
                SetCurrentTabPage(SET_MASK_CELL);
            } else {
                SetCurrentTabPage(SET_MASK_NODE);
            }
        }

        private void LineSettingBtn_Click(object sender, RoutedEventArgs e) {
            if (LeftSettingLabel.Text == "单元格") {
                SetCurrentTabPage(SET_MASK_CELL_NODE);
            } else {
                SetCurrentTabPage(SET_MASK_MAP);
            }
        }

        private void ShowMapSetting(bool bVisible) {
            // This checked state and label colour are final only until ShowCellSetting rewrites
            // both tabs.
            MapSetting.GloablPropertyVisibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
            RightSettingBtn.IsChecked = bVisible;
            RightSettingLabel.Foreground = bVisible ? Brushes.White : Brushes.Black;
        }

        private void ShowNodeSetting(bool bVisibleNode, bool bVisibleLine, bool bVisibleBracket) {
            var bVisibleNodeSetting = true;
            // nodeSetting is shown when any of the three flags is set, and showLineSetting then
            // picks which sections appear inside it.
            if (!bVisibleNode && !bVisibleLine && !bVisibleBracket) {
                bVisibleNodeSetting = false;
            }
            nodeSetting.Visibility = bVisibleNodeSetting ? Visibility.Visible : Visibility.Collapsed;
            LeftSettingBtn.IsChecked = bVisibleNodeSetting;
            LeftSettingLabel.Foreground = bVisibleNodeSetting ? _tabHighlightBrush : _tabNormalBrush;
            if(bVisibleNodeSetting)
                nodeSetting.showLineSetting(bVisibleNode, bVisibleLine, bVisibleBracket);
            // A null argument makes onMapSkinChange use MapSetting's current map, so the pages
            // just made visible take that map's skin.
            onMapSkinChange(null);

        }

        private void ShowCellSetting(bool bVisibleNode, bool bVisibleCell, bool bVisibleLine) {
            // cellSetting appears only for a cell-only mask. With SET_MASK_CELL_NODE both flags
            // are true, so nodeSetting shows instead.
            cellSetting.Visibility = bVisibleCell && !bVisibleNode ? Visibility.Visible : Visibility.Collapsed;
            nodeSetting.Visibility = bVisibleNode | bVisibleLine ? Visibility.Visible : Visibility.Collapsed;

            onMapSkinChange(null);

            // The left tab ends up checked for cell-only, any line or bracket flag, or node
            // without cell. The right tab is checked for the cell-node case or when nothing is
            // set, such as the map-only mask.
            var bChecked = false;
            if (bVisibleCell && bVisibleNode) {
                bChecked = false;
            }
            else if ((bVisibleCell && !bVisibleNode) || bVisibleLine) {
                bChecked = true;
            }
            else if (bVisibleNode) {
                bChecked = true;
            }

            LeftSettingBtn.IsChecked = bChecked;
            RightSettingBtn.IsChecked = !bChecked;
            LeftSettingLabel.Foreground = bChecked ? _tabHighlightBrush : _tabNormalBrush;
            RightSettingLabel.Foreground = !bChecked ? _tabHighlightBrush : _tabNormalBrush;

            return;
        }

        /// <summary>
        /// pageType is any OR of the SET_MASK flags. The labels written here are what the two
        /// button handlers read back to choose their next mask.
        /// </summary>
        public void SetCurrentTabPage(int pageType) {
            var bVisibleMap = false;
            if ((pageType & SET_MASK_MAP) == SET_MASK_MAP) {
                bVisibleMap = true;
            }

            ShowMapSetting(bVisibleMap);

            // 样式 风格
            var leftLabel = "节点样式";
            const string rightLabel = "整体风格";

            // 摘要 单元格
            if ((pageType & SET_MASK_ABSTRACT) == SET_MASK_ABSTRACT) {
                leftLabel = "摘要样式";
            }

            var bVisibleNode = false;
            if ((pageType & SET_MASK_NODE) == SET_MASK_NODE) {
                bVisibleNode = true;
            }

            var bVisibleLine = false;
            if ((pageType & SET_MASK_LINE) == SET_MASK_LINE) {
                bVisibleLine = true;
            }

            var bVisibleBracket = false;
            if ((pageType & SET_MASK_ABSTRACT) == SET_MASK_ABSTRACT) {
                bVisibleBracket = true;
            }

            ShowNodeSetting(bVisibleNode, bVisibleLine, bVisibleBracket);

            var bVisibleCell = false;
            // This is checked after ShowNodeSetting so that call sees the unmodified node flag.
            // When both bits are set, CELL takes precedence over CELL_NODE.
            if ((pageType & SET_MASK_CELL) == SET_MASK_CELL) {
                bVisibleCell = true;
                bVisibleNode = false;
            } else if((pageType & SET_MASK_CELL_NODE) == SET_MASK_CELL_NODE) {
                bVisibleCell = true;
                bVisibleNode = true;
            }

            LeftSettingLabel.Text = bVisibleCell ? "单元格" : leftLabel;
            RightSettingLabel.Text = bVisibleCell ? "节点样式" : rightLabel;
            // ShowCellSetting runs last and always rewrites both tabs' checked state and label
            // colours, replacing what ShowMapSetting and ShowNodeSetting set. It also recomputes
            // nodeSetting visibility from the cell-adjusted flags. For example, SET_MASK_CELL_NODE
            // alone leaves nodeSetting hidden after ShowNodeSetting, and this call then shows it
            // with the right tab highlighted.
            ShowCellSetting(bVisibleNode, bVisibleCell, bVisibleLine || bVisibleBracket);
        }

        /// <summary>
        /// Scrolls by half the wheel delta, clamped to the range 0 to ScrollableHeight. One notch
        /// of 120 up moves 60 pixels. The call is skipped when the clamp leaves the offset
        /// unchanged at the top or bottom.
        /// </summary>
        private void StackPanel_MouseWheel(object sender, MouseWheelEventArgs e) {
            double distance = e.Delta;
            
            double changeDistance = Math.Abs(distance / 2);

            double offsetOfScrollViewer = 0;   

            if (distance > 0){
                offsetOfScrollViewer = Math.Max(0, scrollViewer.VerticalOffset - changeDistance);
            } else {
                offsetOfScrollViewer = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + changeDistance);
            }

            if (offsetOfScrollViewer == scrollViewer.VerticalOffset) {
                return;
            }

            scrollViewer.ScrollToVerticalOffset(offsetOfScrollViewer);
        }

        /// <summary>
        /// Pushes one map's skin to the map page, the node page and its line page, using
        /// MapSetting's map when none is given.
        /// </summary>
        public void onMapSkinChange(MindMap mindMap) {
            if(mindMap == null) {
                mindMap = MapSetting.mindMap;
            }
            //两个都设置是为了避免右侧菜单已经弹出来之后。重新右键不同节点时，显示的tabpage不同
            MapSetting.onMapSkinChange(mindMap);
            nodeSetting.onMapSkinChange(mindMap);
            nodeSetting.lineSetting.onMapSkinChange(mindMap);
        }

        private void LineSettingBtn_Click(object sender, MouseButtonEventArgs e) {
        }

        private void RightTabBar_DisplayTypeChanged(RightContentPageDisplayType type) {
        }
    }
}
