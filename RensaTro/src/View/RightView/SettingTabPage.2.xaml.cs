/*
 * Hosts the right-hand settings panel: it switches which child settings pages are shown, and opens
 * one shared color picker popup for all of them. A bit mask passed to SetCurrentTabPage decides
 * visibility through ShowMapSetting, then ShowNodeSetting, then ShowCellSetting; the last call can
 * override the earlier ones. Each child page asks for a color through its PopColorPick event. The
 * chosen brush is written back to the matching child and re-raised through one of this class's
 * color events. Refreshing the children with the current map goes through onMapSkinChange, which
 * every node or cell layout change calls.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure;
using MM.UI.Commons.Tip;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SettingTabPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingTabPage : Grid
    {
        /// <summary>
        /// Signature shared by every color event below; listeners receive the brush the user
        /// picked.
        /// </summary>
        public delegate void ColorAttributeChange(SolidColorBrush Color);

        public event ColorAttributeChange TextColorChanged;
        public event ColorAttributeChange BackColorChanged;
        public event ColorAttributeChange BorderColorChanged;
        public event ColorAttributeChange MapBackColorChanged;
        public event ColorAttributeChange LineColorChanged;
        
        public event ColorAttributeChange BracketColorChanged;
        /// <summary>
        /// Brush that was selected when the picker was last opened; Picker_Loaded reads it after
        /// the popup appears, so it always reflects the most recent popPickColorWindow call.
        /// </summary>
        private SolidColorBrush currentNodeColor;

        /// <summary>
        /// Foreground for an unselected tab label; _tabHighlightBrush is used for the selected one.
        /// </summary>
        private static SolidColorBrush _tabNormalBrush = new SolidColorBrush(Color.FromRgb(89, 110, 134));
        private static SolidColorBrush _tabHighlightBrush = Brushes.Black;
        
        public SettingTabPage()
        {
            this.InitializeComponent();
            // Node, node line, bracket and map pages all route through the same picker handler,
            // which tells them apart by the ColorPickType argument.
            nodeSetting.PopColorPick += popColorPickWindow;
            nodeSetting.lineSetting.PopColorPick += popColorPickWindow;
            MapSetting.PopColorPick += popColorPickWindow;
            nodeSetting.bracketSetting.PopColorPick += popColorPickWindow;
            
            //监视整体页的线条颜色与画板背景色
            MapSetting.LineColorChanged += GlobalSetting_LineColorChanged;
            // Map page changes are forwarded as brushes; line color is stored there as an RGBA
            // string and converted back before raising.
            MapSetting.MapColorChanged += GlobalSetting_MapColorChanged;
            
            //默认样式Tab
            SetCurrentTabPage(0x02);
        }

        void GlobalSetting_MapColorChanged(MapSettingPage stylePage)
        {
            this.MapBackColorChanged?.Invoke(stylePage.MapBackColor);
        }

        void GlobalSetting_LineColorChanged(MapSettingPage stylePage)
        {
            this.LineColorChanged?.Invoke(Utils.BrushFromRgbaStr(MapSetting.LineColor));
        }

        /// <summary>
        /// Opens the picker next to the mouse and, when a color is chosen, updates the child that
        /// asked and raises the matching event. The popup closes after a pick or a cancel.
        /// </summary>
        private void popColorPickWindow(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush)
        {
            var picker = SingleOpenHelper.CreateControl<ColorPicker>();
            
            currentNodeColor = defaultSelectedBrush;

            var window = new PopupWindow
            {
                PopupElement = picker,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Title = "颜色选板"
            };

            picker.SelectedColorChanged += delegate (object s1, FunctionEventArgs<Color> e)
            {
                // Reference comparison: picking the very brush instance that was passed in does
                // nothing and leaves the popup open.
                if (defaultSelectedBrush != null && defaultSelectedBrush == picker.SelectedBrush)
                    return;

                SolidColorBrush backrush = picker.SelectedBrush;

                switch (pickType)
                {
                    case ColorPickType.Text:
                        TextColorChanged?.Invoke(backrush);
                        break;
                    case ColorPickType.Back:
                        this.nodeSetting.BackColor = picker.SelectedBrush;
                        BackColorChanged?.Invoke(backrush);
                        break;
                    case ColorPickType.Border:
                        this.nodeSetting.BorderColor = picker.SelectedBrush;
                        BorderColorChanged?.Invoke(backrush);
                        break;
                    // Node line colors are handed back to the line settings page, and no event is
                    // raised here.
                    case ColorPickType.NodeLine:
                        nodeSetting.lineSetting.backPopColorPick(picker.SelectedBrush);
                        break;
                    case ColorPickType.Bracket:
                        nodeSetting.bracketSetting.BracketBrush = backrush;
                        BracketColorChanged?.Invoke(backrush);
                        break;
                    case ColorPickType.Line:
                        // Map line color is kept as an RGBA string, so the brush is converted
                        // before storing; the color cache is also updated.
                        this.MapSetting.LineColor = Utils.BrushToRgbaStr(picker.SelectedBrush);
                        this.LineColorChanged?.Invoke(backrush);
                        RensaTro.Data.Setting.ColorCacheManager.GetInstance().updateLineColorItem(backrush);
                        break;
                    case ColorPickType.MapBack:
                        this.MapSetting.MapBackColor = picker.SelectedBrush;
                        this.MapBackColorChanged?.Invoke(backrush);
                        RensaTro.Data.Setting.ColorCacheManager.GetInstance().UpdateMapColorItem(backrush);
                        break;
                    default:
                        break;
                }

                // Only map line and canvas background picks are recorded with the tracking
                // manager.
                switch (pickType)
                {
                    case ColorPickType.Line:
                        ELLEDEX.Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "节点连线颜色调色板设置");
                        break;
                    case ColorPickType.MapBack:
                        ELLEDEX.Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "画布背景色调色板设置");
                        break;
                }


                window.Close();
            };

            picker.Canceled += delegate (object s1, EventArgs e) { window.Close(); };

            picker.Loaded += Picker_Loaded;
            
            System.Windows.Window startW = System.Windows.Window.GetWindow(this);
            
            // Mouse position is relative to the owner window; adding the window's Left and Top
            // gives screen coordinates for clamping.
            Point mpos = Mouse.GetPosition(startW);

            double curWindowX = mpos.X;
            double curWindowY = mpos.Y;

            double screenX = mpos.X + startW.Left;
            double screenY = mpos.Y + startW.Top;
            
            // Assumed popup size used only to keep it on the primary screen.
            var controlsWidth = 250;
            var controlsHeight = 600;

            if (screenX + controlsWidth > System.Windows.SystemParameters.PrimaryScreenWidth)
            {
                // Pulls the popup back with a 20 px margin; e.g. on a 1920 px wide screen with
                // screenX 1800, 1800+250 overflows, so screenX becomes 1920-270 = 1650.
                screenX = System.Windows.SystemParameters.PrimaryScreenWidth - (controlsWidth + 20);
            }

            if (screenY + controlsHeight > System.Windows.SystemParameters.PrimaryScreenHeight)
            {
                screenY = System.Windows.SystemParameters.PrimaryScreenHeight - controlsHeight;
            }

            // Converts the clamped screen point back to window-relative coordinates, which Show
            // expects with the owner window.
            curWindowX = screenX - startW.Left;
            curWindowY = screenY - startW.Top;

            var newPos = new Point(curWindowX, curWindowY);

            window.Show(startW, newPos);
        }

        /// <summary>
        /// ColorPicker控件waring :每次弹出null对象的捕获
        /// </summary>
        private void Picker_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the remembered brush once the picker exists, so it opens showing the current
            // color.
            if (sender is ColorPicker)
            {
                var e2 = sender as ColorPicker;

                if (currentNodeColor != null)
                {
                    e2.SelectedBrush = currentNodeColor;
                }
            }
        }

        private void NodeSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // While the left tab shows the cell label (table mode), this button opens the cell
            // page (0x08) rather than the node page (0x01).
            if (LeftSettingLabel.Text == "单元格")
                SetCurrentTabPage(0x08);
            else
                SetCurrentTabPage(0x01);
        }

        private void LineSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // In table mode this opens the cell border line page (0x10), otherwise the map page
            // (0x02).
            if (LeftSettingLabel.Text == "单元格")
                SetCurrentTabPage(0x10);
            else
                SetCurrentTabPage(0x02); 
        }

        /// <summary>
        /// 设置是否显示
        /// </summary>
        /// <param name="bVisible"></param>
        private void ShowMapSetting(bool bVisible)
        {
            MapSetting.Visibility = bVisible? Visibility.Visible:Visibility.Collapsed;
            
            this.RightSettingBtn.IsChecked = bVisible;
            // This label color is temporary: SetCurrentTabPage calls ShowCellSetting afterwards,
            // which resets both label foregrounds.
            this.RightSettingLabel.Foreground = bVisible ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black;

        }

        private void ShowNodeSetting(bool bVisibleNode,bool bVisibleLine,bool bVisibleBracket)
        {
            bool bShow = true;
            // The node page is shown if any of node, line or summary is requested; with all three
            // false it collapses.
            if (!bVisibleNode && !bVisibleLine && !bVisibleBracket)
            {
                bShow = false;
            }
            this.nodeSetting.Visibility = bShow? Visibility.Visible : Visibility.Collapsed;
            
            this.LeftSettingBtn.IsChecked = bShow;
            this.LeftSettingLabel.Foreground = bShow?_tabHighlightBrush: _tabNormalBrush;

            if (bShow)
            {
                nodeSetting.showLineSetting(bVisibleNode,bVisibleLine,bVisibleBracket);
            }

            // Null makes onMapSkinChange fall back to the map held by MapSetting, so the children
            // are refreshed after their layout changes.
            onMapSkinChange(null);
        }

        private void ShowCellSetting(bool bVisibleNode, bool bVisibleCell, bool bVisibleLine)
        {
            // The cell page is shown only for a cell request without the node flag; the node page
            // covers both node and line cases and overrides what ShowNodeSetting set.
            this.cellSetting.Visibility = (bVisibleCell && !bVisibleNode) ? Visibility.Visible : Visibility.Collapsed;
            this.nodeSetting.Visibility = (bVisibleNode|| bVisibleLine) ? Visibility.Visible : Visibility.Collapsed;
            
            onMapSkinChange(null);

            bool bShowLeft = false;
            // Cell plus node (the 0x10 border line case) selects the right tab; cell alone, line
            // or node alone selects the left; nothing selected falls to the right tab.
            if (bVisibleCell & bVisibleNode )
            {
                bShowLeft = false;
            }
            else if ((bVisibleCell && !bVisibleNode) || bVisibleLine)
            {
                bShowLeft = true;
            }
            else if (bVisibleNode) 
            {
                bShowLeft = true;
            }
            this.LeftSettingBtn.IsChecked = bShowLeft;
            // The two tab buttons and labels are always set as opposites, so exactly one tab looks
            // selected.
            this.RightSettingBtn.IsChecked = !bShowLeft;
            this.LeftSettingLabel.Foreground = bShowLeft ? _tabHighlightBrush : _tabNormalBrush;
            this.RightSettingLabel.Foreground = (!bShowLeft) ? _tabHighlightBrush : _tabNormalBrush;
        }

        /// <summary>
        /// 设置当前tab页
        /// </summary>
        /// <param name="pageType"> 节点|线条页：0x01， 整体|单元格页：0x02, 单元格设置：0x08,只有线有效,优先级低于节点页
        /// 表格第一页，整体为0x02|0x08</param>
        public void SetCurrentTabPage(int pageType)
        {
            // Bits: 0x01 node, 0x02 map, 0x04 line, 0x08 cell, 0x10 cell border line, 0x20
            // summary. E.g. 0x02 shows only MapSetting and ends with the right tab selected.
            var showMap = false;
            if ((pageType & 0x02) == 0x02)
            {
                showMap = true;
            }
            ShowMapSetting(showMap);

            //部分页名称
            string mLeftPageName = "节点样式";
            string mRightPageName = "整体风格";
            if ((pageType & 0x20) == 0x20)
            {
                mLeftPageName = "摘要样式";
            }

            //显示节点页特定社会
            var bShowNodePage = false;
            if ((pageType & 0x01) == 0x01)
            {
                bShowNodePage = true;
            }
            var bShowLine = false;
            if ((pageType & 0x04) == 0x04)
            {
                bShowLine = true;
            }
            var bShowSummary = false;
            if ((pageType & 0x20) == 0x20)
            {
                bShowSummary = true;
            }
            ShowNodeSetting(bShowNodePage, bShowLine, bShowSummary);

             //单元格样式显示
            var bShowCell = false;
            // 0x08 is checked before 0x10, so if both are set the cell page wins. E.g. 0x10 gives
            // ShowCellSetting(true, true, false): cell page hidden, node page shown, right tab
            // selected.
            if ((pageType & 0x08) == 0x08)
            {
                //单元格样式显示，需要屏蔽某些选项，重做布局
                bShowCell = true;
                bShowNodePage = false;
            }
            else if ((pageType & 0x10) == 0x10)
            {
                //单元格边框样线条式显示，需要屏蔽某些选项，重做布局
                bShowCell = true;
                bShowNodePage = true;
            }

            //重新设置左上框Label
            this.LeftSettingLabel.Text = (bShowCell) ? ("单元格") : mLeftPageName;
            // In table mode the right tab label shows the node style text instead of the map text.
            this.RightSettingLabel.Text = bShowCell ? ("节点样式") : mRightPageName;

            //根据条件设定样式，最多只有一个为真
            ShowCellSetting(bShowNodePage, bShowCell, bShowLine || bShowSummary);
        }

        /// <summary>
        /// 滚动条滚轮
        /// </summary>
        private void StackPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls by half the wheel delta, so a standard 120 notch moves 60 px.
            double multi = Math.Abs(e.Delta / 2.0);

            double targetPosition = 0;
            if (e.Delta > 0)
            {
                // The target is clamped to [0, ScrollableHeight], and no scroll is issued when it
                // would not move.
                targetPosition = Math.Max(0, scrollViewer.VerticalOffset - multi);
            } else
            {
                targetPosition = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + multi);
            }
            if (targetPosition != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(targetPosition);
            }
        }

        /// <summary>
        /// 通知设置各控件的值
        /// </summary>
        /// <param name="mindMap"></param>
        public void onMapSkinChange(ELLEDEX.MapLibrary.Map.MindMap mindMap)
        {
            // A null argument means "current map", taken from MapSetting.
            if (mindMap == null)
            {
                mindMap = this.MapSetting.mindMap;
            }
            // The map page is refreshed first, then the node page and its line page.
            this.MapSetting.onMapSkinChange(mindMap);
            nodeSetting.onMapSkinChange(mindMap);
            nodeSetting.lineSetting.onMapSkinChange(mindMap);
        }

    }
}
