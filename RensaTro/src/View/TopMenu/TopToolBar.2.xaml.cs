using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.MapLibrary;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Basis;
using MM.UI.Commons.Util;
using ELLEDEX.MapLibrary.Basis.Style;
using Tracker = ELLEDEX.Tracker;
#if MAC
using AppKit;
using CoreGraphics;
using Foundation;
#endif

namespace RensaTro.View.TopMenu
{
    /// <summary>
    /// TopToolBar.xaml 的交互逻辑
    /// </summary>
    public partial class TopToolBar : Grid
    {
        public delegate void DeleWork();
        public event DeleWork NewMapCommand;
        public event DeleWork NewFlowchartCommand;
        public event DeleWork NewFolderCommand;
        public event DeleWork UndoCommand;
        public event DeleWork RedoCommand;
        public event DeleWork ExportPDFCommand;
        public event DeleWork ScreenShotCommand;
        public event DeleWork ExportMKRCommand;
        public event DeleWork PrintCommand;
        public event DeleWork FeedCommand;
        public event DeleWork ShareCommand;
        public event DeleWork HelpCommand;
        public event DeleWork SurveyCommand;
        public event DeleWork AutosyncCommand;
        public event DeleWork NewConnectorCommand;
        public event DeleWork InsertTableCommand;
        public event DeleWork NewBracketCommand;


        public delegate void DeleAlignment(NodesPosAlign align);
        public event DeleAlignment SetNodesPosAlignment;

        public delegate void DeleSpaceSame(NodesSpace space);
        public event DeleSpaceSame SetNodesSpace;

        public delegate void DeleSetCurrentTool(string uid);
        public event DeleSetCurrentTool SetCurrentTool;
        #region init
        public TopToolBar()
        {
            InitializeComponent();
        }
        #endregion

        #region function

        private bool _equalSpaceEnable = false;

        private void NewMapBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "新建思维导图", "工具栏-新建思维导图图标");
            NewMapCommand?.Invoke();
        }

        private void NewFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "新建文件夹", "工具栏-新建思维导图图标-更多-新建文件夹");
            NewFolderCommand?.Invoke();
        }

        private void UndoBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "撤销", "工具栏-撤销");
            UndoCommand?.Invoke();
        }

        private void RedoBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "重做", "工具栏-重做");
            RedoCommand?.Invoke();
        }

        private void ScreenShotBtn_Click(object sender, RoutedEventArgs e)
        {

            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("导出", "截图", "工具栏-导出-更多-截图");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            ScreenShotCommand?.Invoke();
        }

        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            PrintCommand?.Invoke();
        }

        private void FeedBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "意见反馈", "工具栏-更多-意见反馈");
            FeedCommand?.Invoke();
        }
        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {
            ShareCommand?.Invoke();
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "帮助页面", "工具栏-更多-帮助页面");
            HelpCommand?.Invoke();
        }

        private void SurveyBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "问卷调查", "工具栏-更多-问卷调查");
            SurveyCommand?.Invoke();
        }
        private void SyncBtn_Click(object sender, RoutedEventArgs e)
        {
            AutosyncCommand?.Invoke();
        }

        private void tbSyncTime_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1800);
            });
        }

        private void tbSyncTime_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void tbSyncTime_MouseDown(object sender, KeyEventArgs e)
        {
        }
        private void tbSyncTime_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region private function
        private void ScreenShotBtn_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ExportPDF_Click(object sender, RoutedEventArgs e)
        {

            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("导出", "导出为PDF", "工具栏-导出-更多-PDF");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            ExportPDFCommand?.Invoke();
        }

        private void Exportmkr_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("导出", "导出为MKR文件", "工具栏-导出-更多-MKR");
            ExportMKRCommand?.Invoke();
        }

        private void Item_NewMindMap_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "新建思维导图", "工具栏-新建思维导图图标-更多-新建思维导图");
            NewMapCommand?.Invoke();
        }

        private void Item_NewFlowChart_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "新建流程图", "工具栏-新建思维导图图标-更多-新建流程图");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            NewFlowchartCommand?.Invoke();
        }

        private void moreNewFileBd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (moreNewFileBd.ContextMenu != null)
            {
                moreNewFileBd.ContextMenu.PlacementTarget = moreNewFileBd;
                moreNewFileBd.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                moreNewFileBd.ContextMenu.HorizontalOffset = -20;
                moreNewFileBd.ContextMenu.Style = null;
                moreNewFileBd.ContextMenu.IsOpen = true;
            }
        }


        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "节点关联", "工具栏-节点关联");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            NewConnectorCommand?.Invoke();
        }

        private void BracketBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "创建概要", "工具栏-概要");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            NewBracketCommand?.Invoke();
        }

        public void EnableEqual(bool isEnabled)
        {
            _equalSpaceEnable = isEnabled;
        }

        public void ShowAlign(Visibility visibility)
        {
            AlignPickBtn.Visibility = visibility;
            MoreAlignBtn.Visibility = visibility;
        }

        public void EnableAlign(bool isEnabled)
        {
            AlignPickBtn.IsEnabled = isEnabled;
            MoreAlignBtn.IsEnabled = isEnabled;
            if (isEnabled)
            {
                polygon.Fill = new SolidColorBrush(ColorUtil.ARGBHexToColor("#FF555B68"));
            }
            else
            {
                polygon.Fill = SystemColors.InactiveCaptionBrush;
            }
        }

        public void EnableTableInsert(bool isEnabled)
        {
            TableBtn.IsEnabled = isEnabled;
        }

        private void MoreAlignBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (AlignPickBtn.Visibility != Visibility.Visible)
            {
                return;
            }

            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "对齐", "工具栏-对齐");
            ContextMenu menu = new ContextMenu
            {
                Style = null
            };
            menu.Items.Add(WPFUtil.CreateMenuItem("左对齐", Item_NodesPosAlign_Click, 0, "icon_layoutAlign_Left", 13));
            menu.Items.Add(WPFUtil.CreateMenuItem("水平居中对齐", Item_NodesPosAlign_Click, 1, "icon_layoutAlign_HC", 13));
            menu.Items.Add(WPFUtil.CreateMenuItem("右对齐", Item_NodesPosAlign_Click, 2, "icon_layoutAlign_Right", 13));
            menu.Items.Add(WPFUtil.CreateMenuItem("顶部对齐", Item_NodesPosAlign_Click, 3, "icon_layoutAlign_Top", 13));
            menu.Items.Add(WPFUtil.CreateMenuItem("垂直居中对齐", Item_NodesPosAlign_Click, 4, "icon_layoutAlign_VC", 13));
            menu.Items.Add(WPFUtil.CreateMenuItem("底部对齐", Item_NodesPosAlign_Click, 5, "icon_layoutAlign_Bottom", 13));
            menu.Items.Add(new Separator());

            MenuItem equalDistanceV = WPFUtil.CreateMenuItem("垂直等距", Item_NodesSpaceSame_Click, 1, "icon_layoutAlign_equalSpaceV", 13);
            equalDistanceV.IsEnabled = _equalSpaceEnable;
            menu.Items.Add(equalDistanceV);

            MenuItem equalDistanceH = WPFUtil.CreateMenuItem("水平等距", Item_NodesSpaceSame_Click, 0, "icon_layoutAlign_equalSpaceH", 13);
            equalDistanceH.IsEnabled = _equalSpaceEnable;
            menu.Items.Add(equalDistanceH);

            menu.PlacementTarget = AlignPickBtn;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.HorizontalOffset = 0;
            AlignPickBtn.ContextMenu = menu;
            AlignPickBtn.ContextMenu.Style = null;
            menu.IsOpen = true;
        }

        private void Item_NodesPosAlign_Click(object sender, EventArgs e)
        {
            int align = (int)(sender as MenuItem).Tag;
            SetNodesPosAlignment?.Invoke((NodesPosAlign)align);
        }

        private void Item_NodesSpaceSame_Click(object sender, EventArgs e)
        {
            int space = (int)(sender as MenuItem).Tag;
            SetNodesSpace?.Invoke((NodesSpace)space);
        }

        private void MoreExportBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MoreExportBtn.ContextMenu != null)
            {
                MoreExportBtn.ContextMenu.PlacementTarget = MoreExportBtn;
                MoreExportBtn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                MoreExportBtn.ContextMenu.HorizontalOffset = -20;
                MoreExportBtn.ContextMenu.Style = null;
                MoreExportBtn.ContextMenu.IsOpen = true;
            }
        }

        public UIElement CurrentSelectItem { get; set; }

        private void Shape_Click(object sender, RoutedEventArgs e)
        {
            var uid = (sender as IconButton).Tag?.ToString();

            switch (uid)
            {
                case "chart_rect":
                    Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "矩形", "工具栏-矩形");
                    break;
                case "chart_capsule":
                    Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "椭圆", "工具栏-椭圆");
                    break;
                case "chart_diamond":
                    Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "菱形", "工具栏-菱形");
                    break;
                case "chart_doc":
                    Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "标注", "工具栏-标注");
                    break;
            }
            SetCurrentTool?.Invoke(uid);
        }
        #endregion

        private void MoreToolBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MoreToolBorder.ContextMenu != null)
            {
                MoreToolBorder.ContextMenu.PlacementTarget = MoreToolBorder;
                MoreToolBorder.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                MoreToolBorder.ContextMenu.HorizontalOffset = -20;
                MoreToolBorder.ContextMenu.Style = null;
                MoreToolBorder.ContextMenu.IsOpen = true;
            }
        }

       

        private void TableBtn_Click(object sender, RoutedEventArgs e)
        {
            Tracker.Manager.GoogleTrackManager.Instance.RecordEvent("其他", "插入表格", "工具栏-表格");
            Control control = sender as Control;
            Tracker.Manager.GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, control?.Name);
            InsertTableCommand?.Invoke();
        }
    }
}
