/*
 * Hosts a style settings panel with two tabs over a node-style page, a cell page and a
 * global-style page, and relays colour changes from them as events. SetCurrentTabPage takes a bit
 * mask (1 node, 2 global, 4 line, 8 cell, 16 cell with node) and runs ShowGlobalSetting,
 * ShowNodeSetting and ShowCellSetting in that order, so later steps can set the same visibility,
 * check state or label again. Child pages ask for a colour through PopColorPick;
 * popColorPickWindow opens a ColorPicker popup near the mouse, stores the picked brush on the
 * matching page, raises the matching event and closes. The left tab label's text also marks
 * whether cell mode is on, and the tab click handlers read it.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using RensaTro.View.Skin;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Tracker.Manager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// 设置界面内部切换控件
    ///双层标签结构，上层主要职责为区分整体风格或者节点风格的配置项
    /// </summary>
    public partial class SettingTabPage : Grid
    {
        /// <summary>
        /// Shared signature for the five colour events; each handler receives the chosen brush.
        /// </summary>
        public delegate void ColorAttributeChange(SolidColorBrush Color);

        //文本颜色更改
        public event ColorAttributeChange TextColorChanged;

        //背景颜色更改
        public event ColorAttributeChange BackColorChanged;

        //边框颜色更改
        public event ColorAttributeChange BorderColorChanged;

        //画布背景色更改
        public event ColorAttributeChange MapBackColorChanged;

        //线条颜色更改
        public event ColorAttributeChange LineColorChanged;


        //选中标签字体样式
        private static SolidColorBrush _tabNormalBrush = new SolidColorBrush(Color.FromRgb(89, 110, 134));
        /// <summary>
        /// Both brushes are static, so every instance shares them. The highlight brush marks the
        /// active tab label and the normal brush marks the other one.
        /// </summary>
        private static SolidColorBrush _tabHighlightBrush = Brushes.Black;

        //当前正在调整的节点颜色
        private SolidColorBrush currentNodeColor;
        /// <summary>
        /// Keeps the flow-chart flag last passed to SetCurrentTabPage, so the tab clicks can pass
        /// it on again.
        /// </summary>
        private bool _isFlowChart = false;

        public SettingTabPage()
        {
            this.InitializeComponent();

            // All three child pages share one popup handler, and the pick type they pass decides
            // where the chosen colour goes.
            this.nodeSetting.PopColorPick += popColorPickWindow;
            this.nodeSetting.lineSetting.PopColorPick += popColorPickWindow;
            this.globalSetting.PopColorPick += popColorPickWindow;

            this.globalSetting.LineColorChanged += GlobalSetting_LineColorChanged;
            this.globalSetting.MapColorChanged += GlobalSetting_MapColorChanged;

            //初始化配置为整体布局风格属性
            SetCurrentTabPage(2, _isFlowChart);
        }

        private void GlobalSetting_MapColorChanged(LineSettingPage stylePage)
        {
            MapBackColorChanged?.Invoke(stylePage.MapBackColor);
        }

        private void GlobalSetting_LineColorChanged(LineSettingPage stylePage)
        {
            // The line colour is kept as an RGBA string on globalSetting, so it is read from there
            // and turned back into a brush.
            LineColorChanged?.Invoke(Utils.BrushFromRgbaStr(globalSetting.LineColor));
        }

        private void popColorPickWindow(FrameworkElement element,ColorPickType pickType,SolidColorBrush defaultSelectedBrush)
        {
            var picker = SingleOpenHelper.CreateControl<ColorPicker>();
            // Stored so Picker_Loaded can preselect this brush once the picker has loaded.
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

            picker.SelectedColorChanged += (c, d) =>
            {
                // The == here compares brush references, so a selection that is the very default
                // object passed in is ignored. Nothing is applied and the window stays open.
                if (defaultSelectedBrush != null && picker.SelectedBrush == defaultSelectedBrush)
                    return;
            
                var selectedBrush = picker.SelectedBrush;

                // Text only raises its event. Back, Border, Line and MapBack first store the
                // colour on the owning page, Line as an RGBA string. NodeLine hands the brush to
                // the line page and raises no event here.
                switch (pickType)
                {
                    case ColorPickType.Text:
                        TextColorChanged?.Invoke(selectedBrush);
                        break;
                    case ColorPickType.Back:
                        nodeSetting.BackColor =  picker.SelectedBrush;
                        BackColorChanged?.Invoke(selectedBrush);
                        break;
                    case ColorPickType.Border:
                        nodeSetting.BorderColor =  picker.SelectedBrush;
                            BorderColorChanged?.Invoke(selectedBrush);
                        break;
                    case ColorPickType.NodeLine:
                        nodeSetting.lineSetting.backPopColorPick(picker.SelectedBrush);
                        break;
                    case ColorPickType.Line:
                        globalSetting.LineColor = Utils.BrushToRgbaStr(picker.SelectedBrush);
                        LineColorChanged?.Invoke(selectedBrush);
                        break;
                    case ColorPickType.MapBack:
                        globalSetting.MapBackColor = picker.SelectedBrush;
                        MapBackColorChanged?.Invoke(selectedBrush);
                        break;
                    default:
                        break;
                }

                // Only line and map-background picks are recorded with the tracker, each as a
                // chargeable event and as a categorized event.
                switch (pickType)
                {
                    case ColorPickType.Line:
                        TrackManager.Instance.RecordChargeableEvent("节点连线颜色调色板设置");
                        TrackManager.Instance.RecordEvent("皮肤", "节点连线颜色调色板设置");
                        break;
                    case ColorPickType.MapBack:
                        TrackManager.Instance.RecordChargeableEvent("画布背景色调色板设置");
                        TrackManager.Instance.RecordEvent("皮肤", "画布背景色调色板设置");
                        break;
                }

                // Closing after the first applied pick means each popup serves one choice.
                window.Close();
            };

            picker.Canceled += (c, d) =>
            {
                window.Close();
            };

            picker.Loaded += Picker_Loaded;

            // The mouse position is relative to the main window. Adding the window's Left and Top
            // turns it into screen coordinates that can be clamped against the primary screen.
            var mainWindow = System.Windows.Window.GetWindow(this);
            var position = Mouse.GetPosition(mainWindow);

            double x = position.X;
            double y = position.Y;

            double screenx = position.X + mainWindow.Left;
            double screeny = position.Y + mainWindow.Top;

            // Example: on a 1920-wide screen, a screen x of 1800 gives 2050 > 1920, so x becomes
            // 1650. Heights are clamped the same way, with 600 as both the test and the margin.
            if ((screenx + 250) > SystemParameters.PrimaryScreenWidth)
            {
                screenx = SystemParameters.PrimaryScreenWidth - 270;
            }

            if ((screeny + 600) > SystemParameters.PrimaryScreenHeight)
            {
                screeny = SystemParameters.PrimaryScreenHeight - 600;
            }

            // Converted back to window-relative coordinates because the popup is shown relative to
            // mainWindow.
            x = screenx - mainWindow.Left;
            y = screeny - mainWindow.Top;

            var pointRight = new Point(x, y);

            window.Show(mainWindow, pointRight);
        }


        private void Picker_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the brush stored by popColorPickWindow. With no default brush, the picker
            // keeps its own initial colour.
            if (sender is ColorPicker)
            {
                var colorPicker = sender as ColorPicker;
                if (currentNodeColor != null)
                {
                    colorPicker.SelectedBrush = currentNodeColor;
                }
            }
        }

        //标签1 点击事件
        private void NodeSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // ShowCellSetting sets the left label to 单元格 only in cell mode. So in cell mode the
            // left tab opens the cell page (mask 8), and otherwise the node page (mask 1).
            if (LeftSettingLabel.Text == "单元格")
            {
                SetCurrentTabPage(8, _isFlowChart);
            }
            else
            {
                SetCurrentTabPage(1, _isFlowChart);
            }
        }

        //标签2 点击事件
        private void LineSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            // The right tab likewise picks 16 (cell mode with node style) or 2 (the global page).
            if (LeftSettingLabel.Text == "单元格")
            {
                SetCurrentTabPage(16, _isFlowChart);
            }
            else
            {
                SetCurrentTabPage(2, _isFlowChart);
            }

        }

       
        private void ShowGlobalSetting(bool bVisible)
        {
            globalSetting.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
            RightSettingBtn.IsChecked = bVisible;
            RightSettingLabel.Foreground = bVisible ? Brushes.White : Brushes.Black;
        }

        private void ShowNodeSetting(bool bVisibleNode, bool bVisibleLine)
        {
            // The node page shows when either node or line is requested, and both flags are passed
            // to showLineSetting to choose what it shows.
            bool bVisible = true;
            if(!bVisibleNode && !bVisibleLine)
            {
                bVisible = false;                
            }
            nodeSetting.Visibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
            LeftSettingBtn.IsChecked = bVisible;
            LeftSettingLabel.Foreground = bVisible ? _tabHighlightBrush : _tabNormalBrush;
            if (bVisible == true)
            { 
                nodeSetting.showLineSetting(bVisibleNode, bVisibleLine);
            }
        }

        private void ShowCellSetting(bool bVisibleNode, bool bVisibleCell, bool bVisibleLine)
        {
            // The cell page shows only for cell without node style (mask 8). The node page shows
            // for node or line, which covers mask 16.
            cellSetting.Visibility = bVisibleCell && !bVisibleNode ? Visibility.Visible : Visibility.Collapsed;

            nodeSetting.Visibility = (bVisibleNode | bVisibleLine) ? Visibility.Visible : Visibility.Collapsed;

            LeftSettingLabel.Text = bVisibleCell ? "单元格" : "节点样式";
            RightSettingLabel.Text = bVisibleCell ? "节点样式" : "整体风格";

            // Cell with node selects the right tab. Cell alone, line, or node alone selects the
            // left tab. Nothing requested leaves the right tab selected.
            bool bLeft = false;
            //选中节点和连线时
            if(bVisibleCell & bVisibleNode)
            {
                bLeft = false;
            }
            //选中更新连线是左选项卡
            else if((bVisibleCell && !bVisibleNode) | bVisibleLine)
            {
                bLeft = true;
            }
            else if(bVisibleNode)
            {
                bLeft = true;
            }

            LeftSettingBtn.IsChecked = bLeft;
            RightSettingBtn.IsChecked = !bLeft;
            LeftSettingLabel.Foreground = bLeft ? _tabHighlightBrush : _tabNormalBrush;
            RightSettingLabel.Foreground = !bLeft ? _tabHighlightBrush : _tabNormalBrush;
        }

        public void SetCurrentTabPage(int pageType, bool isFlowChart)
        {
            bool bVisibleGlobal = false;
            // Example: the constructor's mask 2 shows only the global page. The node and cell
            // pages collapse, and the right tab ends up checked.
            if((pageType & 2) == 2)
            {
                bVisibleGlobal = true;
            }
            
            ShowGlobalSetting(bVisibleGlobal);
            
            _isFlowChart = isFlowChart;
            if (isFlowChart)
            {
                RightSettingLabel.Text = "流程图";
            }
            else
            {
                RightSettingLabel.Text = "整体风格";
            }

            bool bVisibleNode = false;
            if ((pageType & 1) == 1)
            {
                bVisibleNode = true;
            }

            bool bVisibleLine = false;
            if ((pageType & 4) == 4)
            {
                bVisibleLine = true;
            }

            // ShowNodeSetting sees the raw node bit. The cell bits below change bVisibleNode only
            // for ShowCellSetting, which then sets nodeSetting's visibility again.
            ShowNodeSetting(bVisibleNode, bVisibleLine);

            bool bVisibleCell = false;
            // Bit 8 wins over 16 when both are set. Example: mask 8 gives cell true and node
            // false, so the cell page shows under the left tab.
            if((pageType & 8) == 8)
            {
                bVisibleCell = true;
                bVisibleNode = false;
            }
            else if((pageType & 16) == 16)
            {
                bVisibleCell = true;
                bVisibleNode = true;
            }

            ShowCellSetting(bVisibleNode, bVisibleCell, bVisibleLine);
        }

        private void StackPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls by half the wheel delta, so a notch of 120 moves 60 units. A positive delta
            // scrolls up, and the target is clamped between 0 and ScrollableHeight.
            double delta = Math.Abs(e.Delta / 2.0);

            double toOffset = 0;
            if (e.Delta > 0)
            {
                toOffset = Math.Max(0, scrollViewer.VerticalOffset - delta);
            }
            else
            {
                toOffset = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + delta);
            }

            if (toOffset != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(toOffset);
            }
        }
    }
}
