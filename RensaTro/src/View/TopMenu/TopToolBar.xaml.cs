/*
 * Code-behind for a WPF toolbar strip, built on Grid, that turns button clicks into editor actions
 * without doing the work itself. Most handlers first write a label into the static
 * MindMap.PaymentSource and report the click to several analytics sinks. They then raise a
 * parameterless event for the host window to handle. Copy, paste and delete instead publish an
 * EditMenuType on the shared event aggregator. The host keeps the alignment, equal-spacing and
 * table buttons in step with the selection through the public Enable/Show methods. The formula
 * checkbox is kept in step with the FormulaConfiger singleton in both directions through
 * FormulaModeChangeEvent.
 */
using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using RensaTro.View.Formula;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.IncidentReporting;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Util;
using NetPowAnalysisUnite;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using EditMenuType = RensaTro.View.TopMenu.TopMenuBar.EditMenuType;

namespace RensaTro.View.TopMenu
{
    /// <summary>
    /// TopToolbar.xaml 的交互逻辑
    /// </summary>
    public partial class TopToolBar : Grid
    {
        #region  事件
        /// <summary>
        /// DeleWork is the parameterless delegate behind most events. Each handler raises its event
        /// with ?.Invoke, so when nothing is subscribed a click only records analytics.
        /// </summary>
        public delegate void DeleWork();
        public event DeleWork NewMapCommand;

        public event DeleWork NewFlowchartCommand;

        public event DeleWork NewFolderCommand;

        /// <summary>
        /// Carries the Tag text of the clicked shape button, such as "chart_rect", unchanged from
        /// Shape_Click. A button without a Tag passes null.
        /// </summary>
        public delegate void DeleSetCurrentTool(string uid);
        public event DeleSetCurrentTool SetCurrentTool;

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

        public event DeleWork NewConnectorCommand;       // 创建联系线条
        public event DeleWork NewFloatThemeCommand;      // 创建浮动主题
        public event DeleWork NewThemeCommand;           // 创建父主题
        public event DeleWork NewChildThemeCommand;      // 创建_子主题
        public event DeleWork InsertTableCommand;      //  插入_表格
        public event DeleWork CommentCommand;      // 创建_评论
        public event DeleWork NewBracketCommand;         // 创建_概要
        public event DeleWork NewLineCommand;            //  创建_标注
        public event DeleWork PictureCommand;            //  创建_图片

        public event DeleWork FormulateBrushCommand;     //格式刷

        /// <summary>
        /// The NodesPosAlign value is rebuilt from the clicked menu item's int Tag in
        /// Item_NodesPosAlign_Click.
        /// </summary>
        public delegate void DeleAlignment(NodesPosAlign align);     // 时间委托
        public event DeleAlignment SetNodesPosAlignment;            // 选择节点_设置对齐

        /// <summary>
        /// Raised with NodesSpace.V_Same or H_Same from the equal-spacing menu items. Those items
        /// can only be clicked after EnableEqual(true).
        /// </summary>
        public delegate void DeleSpaceSame(NodesSpace space);       // 时间委托
        public event DeleSpaceSame SetNodesSpace;                   // 选择节点_设置同距
        #endregion
        // 当前所选
        private bool _equalSpaceEnable = false;
        public UIElement CurrentSelectItem { get; set; }
        public TopToolBar()
        {
            // Named elements such as cbFormula only exist after InitializeComponent. The
            // FormulaModeChangeEvent subscription that follows calls UpdateFormulaModeSign, which
            // writes cbFormula.IsChecked, so it must come after this call.
            InitializeComponent();
            // 注册事件
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Subscribe(UpdateFormulaModeSign);
            // Visibility setup waits for Loaded. Loaded can fire again whenever the control
            // re-enters the visual tree, so these checks re-run each time; they only set
            // Visibility.
            this.Loaded += TopToolBar_Loaded;
        }
        private void TopToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The formula checkbox is offered on every platform except
            // DataServicesPlatform.Default.
            if (MainWindow.CurrentPlatform != DataServicesPlatform.Default)
            {
                cbFormula.Visibility = Visibility.Visible;
            }
            else
            {
                cbFormula.Visibility = Visibility.Collapsed;
            }

            // 对节点的标注与注解这两个小红点进行初始化
            if(ConfigHelper.IsFirstUseTagging() == true)
            {
                // The callout red dot stays visible while ConfigHelper reports tagging as unused.
                // CalloutBtn_Click records the use and collapses the dot right away, without
                // waiting for the next load.
                CalloutRedDio.Visibility = Visibility.Visible;
            }
            else
            {
                CalloutRedDio.Visibility = Visibility.Collapsed;
            }
            // Same first-use marker for notes, cleared by CommentNodeBtn_Click through
            // RecordUseNotes.
            if (ConfigHelper.IsFirstUseNotes() == true)
            {
                CommentNodeRedDio.Visibility = Visibility.Visible;
            }
            else
            {
                CommentNodeRedDio.Visibility = Visibility.Collapsed;
            }
        }
        #region 事件
        /// <summary>
        /// PaymentSource is assigned before NewMapCommand is raised. Any handler code that reads
        /// MindMap.PaymentSource therefore sees this toolbar label.
        /// </summary>
        private void NewMapBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-新建";
            AnalysisServices.SendDataBuriedPoint("工具栏-新建");
            NetPowAnalysisManager.ReportPageLoad("工具栏-新建");

            TrackManager.Instance.RecordEvent("其他", "画布新建思维导图", "工具栏-新建思维导图图标");
            SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "文件夹", "无", "工具栏");
            NewMapCommand?.Invoke();
        }
        /// <summary>
        /// Same reporting sequence as NewMapBtn_Click, but it raises NewFolderCommand.
        /// </summary>
        private void NewFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "新建文件夹";
            AnalysisServices.SendDataBuriedPoint("新建文件夹");
            NetPowAnalysisManager.ReportPageLoad("新建文件夹");
            TrackManager.Instance.RecordEvent("其他", "新建文件夹", "工具栏-新建思维导图图标-更多-新建文件夹");
            SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "文件夹", "无", "工具栏");
            NewFolderCommand?.Invoke();
        }
        /// <summary>
        /// Undo and redo report only to TrackManager, with no PaymentSource or page-load report,
        /// before raising their events.
        /// </summary>
        private void UndoBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "撤销", "工具栏-撤销");
            UndoCommand?.Invoke();
        }
        private void RedoBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "重做", "工具栏-重做");
            RedoCommand?.Invoke();
        }
        private void ScreenShotBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "导出图片";
            AnalysisServices.SendDataBuriedPoint("导出图片");
            NetPowAnalysisManager.ReportPageLoad("导出图片");
            TrackManager.Instance.RecordEvent("导出", "从工具栏截图", "工具栏-导出-更多-截图");
            // sender is read as a Control, and item?.Name is null-safe. A sender that is not a
            // Control still records the click, with a null name.
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            // The export upload runs only after every ScreenShotCommand handler returns. If a
            // handler throws, the upload is skipped.
            ScreenShotCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.ExportDataUpload("图片");
        }
        /// <summary>
        /// Printing sets no PaymentSource and sends no TrackManager event; only the two page-level
        /// reports precede PrintCommand.
        /// </summary>
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendDataBuriedPoint("工具栏-打印");
            NetPowAnalysisManager.ReportPageLoad("工具栏-打印");
            PrintCommand?.Invoke();
        }
        private void FeedBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "意见反馈", "工具栏-更多-意见反馈");
            FeedCommand?.Invoke();
        }
        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "帮助页面", "工具栏-更多-帮助页面");
            HelpCommand?.Invoke();
        }
        private void SurveyBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "问卷调查", "工具栏-更多-问卷调查");
            SurveyCommand?.Invoke();
        }
        /// <summary>
        /// Same order as the screenshot path: label, reports, click record, event, then the PDF
        /// export upload.
        /// </summary>
        private void ExportPDF_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "导出PDF";
            AnalysisServices.SendDataBuriedPoint("导出PDF");
            NetPowAnalysisManager.ReportPageLoad("导出PDF");
            TrackManager.Instance.RecordEvent("导出", "从工具栏导出PDF", "工具栏-导出-更多-PDF");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            ExportPDFCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.ExportDataUpload("PDF");
        }
        /// <summary>
        /// Exports mkr without a RecordClickEvent call; the upload is tagged "mkr" after
        /// ExportMKRCommand returns.
        /// </summary>
        private void Exportmkr_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "导出mkr文件";
            AnalysisServices.SendDataBuriedPoint("导出mkr文件");
            NetPowAnalysisManager.ReportPageLoad("导出mkr文件");
            TrackManager.Instance.RecordEvent("导出", "从工具栏导出MKR", "工具栏-导出-更多-MKR");
            ExportMKRCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.ExportDataUpload("mkr");
        }

        /// <summary>
        /// This menu item raises the same NewMapCommand as NewMapBtn_Click. Only the analytics
        /// labels differ, so subscribers cannot tell the two sources apart.
        /// </summary>
        private void Item_NewMindMap_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "新建思维导图";
            AnalysisServices.SendDataBuriedPoint("新建思维导图");
            NetPowAnalysisManager.ReportPageLoad("新建思维导图");
            TrackManager.Instance.RecordEvent("其他", "画布新建思维导图", "工具栏-新建思维导图图标-更多-新建思维导图");
            SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "思维导图", "默认", "工具栏");
            NewMapCommand?.Invoke();
        }
        /// <summary>
        /// The new-flowchart menu item, reported with its own labels, then NewFlowchartCommand.
        /// </summary>
        private void Item_NewFlowChart_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "新建流程图";
            AnalysisServices.SendDataBuriedPoint("新建流程图");
            NetPowAnalysisManager.ReportPageLoad("新建流程图");
            TrackManager.Instance.RecordEvent("其他", "新建流程图", "工具栏-新建思维导图图标-更多-新建流程图");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            SelfBuiltWarehouseDataUpload.FileOperationDataUpload("新建", "流程图", "流程图", "工具栏");
            NewFlowchartCommand?.Invoke();
        }

        /// <summary>
        /// Opens the ContextMenu declared on moreNewFileBd, doing nothing if there is none. It is
        /// placed below the border and shifted 20 units left. Setting Style to null drops any
        /// inherited menu style. IsOpen is set last so the placement settings are in effect when
        /// the popup opens.
        /// </summary>
        private void moreNewFileBd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.moreNewFileBd.ContextMenu == null) return;
            this.moreNewFileBd.ContextMenu.PlacementTarget = this.moreNewFileBd;
            this.moreNewFileBd.ContextMenu.Placement = PlacementMode.Bottom;
            this.moreNewFileBd.ContextMenu.HorizontalOffset = -20;
            this.moreNewFileBd.ContextMenu.Style = null;
            this.moreNewFileBd.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Reports the relation-line click and raises NewConnectorCommand; the added-item upload
        /// follows the event.
        /// </summary>
        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-联系";
            AnalysisServices.SendDataBuriedPoint("工具栏-联系");
            NetPowAnalysisManager.ReportPageLoad("工具栏-联系");
            TrackManager.Instance.RecordEvent("其他", "节点关联", "工具栏-节点关联");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            NewConnectorCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("联系", "添加", "工具栏");
        }
        /// <summary>
        /// Reports the summary-bracket click, raises NewBracketCommand, then uploads it as an added
        /// item.
        /// </summary>
        private void BracketBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-概要";
            AnalysisServices.SendDataBuriedPoint("工具栏-概要");
            NetPowAnalysisManager.ReportPageLoad("工具栏-概要");
            TrackManager.Instance.RecordEvent("其他", "创建概要", "工具栏-概要");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            NewBracketCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("汇总", "添加", "工具栏");
        }

        /// <summary>
        /// Only stores the flag. MoreAlignBtn_PreviewMouseLeftButtonUp reads it when it builds the
        /// menu, so a change shows up the next time the menu opens.
        /// </summary>
        public void EnableEqual(bool isEnabled)
        {
            _equalSpaceEnable = isEnabled;
        }
        /// <summary>
        /// Hiding AlignPickBtn also makes MoreAlignBtn_PreviewMouseLeftButtonUp return early. The
        /// menu cannot open while the button is hidden.
        /// </summary>
        public void ShowAlign(Visibility visibility)
        {
            this.AlignPickBtn.Visibility = visibility;
            this.MoreAlignBtn.Visibility = visibility;
        }
        /// <summary>
        /// Enables or disables both align buttons together and recolours the polygon glyph to
        /// match. Enabled draws the fixed hex colour; disabled draws the system inactive-caption
        /// brush.
        /// </summary>
        public void EnableAlign(bool isEnabled)
        {
            AlignPickBtn.IsEnabled = isEnabled;
            MoreAlignBtn.IsEnabled = isEnabled;
            if (isEnabled == true)
            {
                // A new SolidColorBrush is created on each enabling call.
                polygon.Fill = new SolidColorBrush(ColorUtil.ARGBHexToColor("#FF555B68"));
            }
            else
            {
                polygon.Fill = SystemColors.InactiveCaptionBrush;
            }
        }
        /// <summary>
        /// 当该按钮可用时，将可以插入表格
        /// </summary>
        public void EnableTableInsert(bool isEnabled)
        {
            // The host decides when a table can be inserted; TableBtn_Click only fires while this
            // is true.
            TableBtn.IsEnabled = isEnabled;
        }
        /// <summary>
        /// Builds a new ContextMenu on every click and attaches it to AlignPickBtn, replacing the
        /// previous one. As a result, the equal-spacing items always reflect the _equalSpaceEnable
        /// value at the moment of the click.
        /// </summary>
        private void MoreAlignBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.AlignPickBtn.Visibility != Visibility.Visible) return;

            TrackManager.Instance.RecordEvent("其他", "流程图对齐", "工具栏-对齐");
            ContextMenu cbMenu = new ContextMenu();
            cbMenu.Style = null;
            // The third argument is the enum as an int. Item_NodesPosAlign_Click reads the
            // MenuItem's Tag as an int and casts it back, so every alignment item must pass the
            // int form of a NodesPosAlign value.
            cbMenu.Items.Add(WPFUtil.CreateMenuItem("左对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.V_Left, "icon_layoutAlign_Left", 13));
            cbMenu.Items.Add(WPFUtil.CreateMenuItem("水平居中对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.V_Middle, "icon_layoutAlign_HC", 13));
            cbMenu.Items.Add(WPFUtil.CreateMenuItem("右对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.V_Right, "icon_layoutAlign_Right", 13));

            cbMenu.Items.Add(WPFUtil.CreateMenuItem("顶部对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.H_Top, "icon_layoutAlign_Top", 13));
            cbMenu.Items.Add(WPFUtil.CreateMenuItem("垂直居中对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.H_Middle, "icon_layoutAlign_VC", 13));
            cbMenu.Items.Add(WPFUtil.CreateMenuItem("底部对齐", new RoutedEventHandler(Item_NodesPosAlign_Click), (int)NodesPosAlign.H_Bottom, "icon_layoutAlign_Bottom", 13));

            // The separator divides the six alignment items from the two equal-spacing items,
            // which route to Item_NodesSpaceSame_Click instead.
            cbMenu.Items.Add(new Separator());
            MenuItem equalSpaceVItem = WPFUtil.CreateMenuItem("垂直等距", new RoutedEventHandler(Item_NodesSpaceSame_Click), (int)NodesSpace.V_Same, "icon_layoutAlign_equalSpaceV", 13);
            // Both spacing items stay greyed out unless EnableEqual(true) was called before this
            // menu was built.
            equalSpaceVItem.IsEnabled = _equalSpaceEnable;
            cbMenu.Items.Add(equalSpaceVItem);
            MenuItem equalSpaceHItem = WPFUtil.CreateMenuItem("水平等距", new RoutedEventHandler(Item_NodesSpaceSame_Click), (int)NodesSpace.H_Same, "icon_layoutAlign_equalSpaceH", 13);
            equalSpaceHItem.IsEnabled = _equalSpaceEnable;
            cbMenu.Items.Add(equalSpaceHItem);

            // The menu opens directly below AlignPickBtn with no horizontal shift, unlike the
            // other toolbar menus, which use -20.
            cbMenu.PlacementTarget = this.AlignPickBtn;
            cbMenu.Placement = PlacementMode.Bottom;
            cbMenu.HorizontalOffset = 0;
            this.AlignPickBtn.ContextMenu = cbMenu;
            this.AlignPickBtn.ContextMenu.Style = null;
            cbMenu.IsOpen = true;
        }
        /// <summary>
        /// The int Tag is cast back to the enum. For example, the item built with
        /// (int)NodesPosAlign.V_Left raises SetNodesPosAlignment(V_Left).
        /// </summary>
        private void Item_NodesPosAlign_Click(object sender, EventArgs e)
        {
            int tag = (int)(sender as MenuItem).Tag;
            SetNodesPosAlignment?.Invoke((NodesPosAlign)tag);
        }
        /// <summary>
        /// Same Tag round trip for spacing: the vertical item yields NodesSpace.V_Same, the
        /// horizontal item H_Same.
        /// </summary>
        private void Item_NodesSpaceSame_Click(object sender, EventArgs e)
        {
            int tag = (int)(sender as MenuItem).Tag;
            SetNodesSpace?.Invoke((NodesSpace)tag);
        }
        /// <summary>
        /// Analytics are sent only when a menu is attached. With no ContextMenu the handler returns
        /// before reporting anything.
        /// </summary>
        private void MoreExportBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MoreExportBtn.ContextMenu == null)
            {
                return;
            }
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-导出";
            AnalysisServices.SendDataBuriedPoint("工具栏-导出");
            NetPowAnalysisManager.ReportPageLoad("工具栏-导出");
            this.MoreExportBtn.ContextMenu.PlacementTarget = this.MoreExportBtn;
            this.MoreExportBtn.ContextMenu.Placement = PlacementMode.Bottom;
            this.MoreExportBtn.ContextMenu.HorizontalOffset = -20;
            this.MoreExportBtn.ContextMenu.Style = null;
            this.MoreExportBtn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Only the four known shape ids are tracked, but every id is forwarded, including unknown
        /// ones or null. For example, Tag "chart_diamond" records the diamond event, then raises
        /// SetCurrentTool("chart_diamond").
        /// </summary>
        private void Shape_Click(object sender, RoutedEventArgs e)
        {
            string uid = (sender as IconButton).Tag?.ToString();
            switch (uid)
            {
                case "chart_rect":
                    TrackManager.Instance.RecordEvent("其他", "流程图矩形", "工具栏-矩形");
                    break;
                case "chart_capsule":
                    TrackManager.Instance.RecordEvent("其他", "流程图椭圆", "工具栏-椭圆");
                    break;
                case "chart_diamond":
                    TrackManager.Instance.RecordEvent("其他", "流程图菱形", "工具栏-菱形");
                    break;
                case "chart_doc":
                    TrackManager.Instance.RecordEvent("其他", "流程图标注", "工具栏-标注");
                    break;
            }
            SetCurrentTool?.Invoke(uid);
        }
        /// <summary>
        /// Opens the menu attached to MoreToolBorder, whichever element raised the event, with the
        /// same placement as the other dropdowns.
        /// </summary>
        private void MoreToolBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MoreToolBorder.ContextMenu == null)
            {
                return;
            }

            this.MoreToolBorder.ContextMenu.PlacementTarget = this.MoreToolBorder;
            this.MoreToolBorder.ContextMenu.Placement = PlacementMode.Bottom;
            this.MoreToolBorder.ContextMenu.HorizontalOffset = -20;
            this.MoreToolBorder.ContextMenu.Style = null;
            this.MoreToolBorder.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Reports the picture click and raises PictureCommand. There is no upload step, unlike the
        /// connector and bracket buttons.
        /// </summary>
        private void PictureNodeBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-图片";
            AnalysisServices.SendDataBuriedPoint("工具栏-图片");
            NetPowAnalysisManager.ReportPageLoad("工具栏-图片");
            TrackManager.Instance.RecordEvent("其他", "插入表格", "工具栏-图片");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            PictureCommand?.Invoke();
        }

        /// <summary>
        /// Reachable only while EnableTableInsert(true) leaves TableBtn enabled.
        /// </summary>
        private void TableBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-表格";
            AnalysisServices.SendDataBuriedPoint("工具栏-表格");
            NetPowAnalysisManager.ReportPageLoad("工具栏-表格");
            TrackManager.Instance.RecordEvent("其他", "插入表格", "工具栏-表格");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            InsertTableCommand?.Invoke();
        }
        // 根据公式开关发生变化来更新UI中的开关状态
        private void UpdateFormulaModeSign(bool showMessage = false)
        {
            // The checkbox state comes from the FormulaConfiger singleton, not from the event
            // payload. The payload only decides whether the localized open or close message is
            // shown. Setting IsChecked can raise Formula_Checked or Formula_Unchecked, whose
            // guards then find the mode already matching and do nothing.
            if (FormulaConfiger.GetInstance().FormulaMode)
            {
                cbFormula.IsChecked = true;
                if (showMessage)
                {
                    MMMessageBox.Show(LanguageHelper.GetValue("FormulaModeOpen"), 1000);
                }
            }
            else
            {
                cbFormula.IsChecked = false;
                if (showMessage)
                {
                    MMMessageBox.Show(LanguageHelper.GetValue("FormulaModeClose"), 1000);
                }
            }
        }

        // 打开公式帮助窗口
        private void FormulaHelpBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the formula help window.
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, "使用公式帮助");
            LatexHelpWindow.ShowLatexHelp();
            // Marking the event handled stops the mouse-down from routing further up to ancestor
            // elements.
            e.Handled = true;
        }
        // 勾选公式选项
        private void Formula_Checked(object sender, RoutedEventArgs e)
        {
            // The guard makes the handler act only on a real change, which breaks the publish
            // loop. For example, checking the box with FormulaMode false sets it true and
            // publishes true. UpdateFormulaModeSign then sets IsChecked to true, which is already
            // true, so no second Checked fires, and it shows the open message.
            if (FormulaConfiger.GetInstance().FormulaMode == false)
            {
                FormulaConfiger.GetInstance().FormulaMode = true;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
                TrackManager.Instance.RecordOpenFormula(this.GetType().Name);
                SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("公式", "开启", "工具栏");
            }
        }
        // 关闭公式选项
        private void Formula_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FormulaConfiger.GetInstance().FormulaMode == true)
            {
                FormulaConfiger.GetInstance().FormulaMode = false;
                // The payload is the showMessage flag, not the new mode. Publishing true here
                // makes the subscriber show the close message, because FormulaMode is already
                // false.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
                TrackManager.Instance.RecordCloseFormula(this.GetType().Name);
                SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("公式", "关闭", "工具栏");
            }
        }

        /// <summary>
        /// The floating-topic button sets no PaymentSource and sends no upload, only the reports
        /// and the click record before NewFloatThemeCommand.
        /// </summary>
        private void FloatingThemeBtn_Click(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendDataBuriedPoint("工具栏-浮动主题");
            NetPowAnalysisManager.ReportPageLoad("工具栏-浮动主题");
            TrackManager.Instance.RecordEvent("其他", "节点关联", "工具栏-浮动主题");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            NewFloatThemeCommand?.Invoke();
        }

        /// <summary>
        /// Reports, raises NewThemeCommand, then uploads a node-creation record after the handlers
        /// return.
        /// </summary>
        private void NewThemeBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-主题";
            AnalysisServices.SendDataBuriedPoint("工具栏-主题");
            NetPowAnalysisManager.ReportPageLoad("工具栏-主题");
            TrackManager.Instance.RecordEvent("其他", "节点关联", "工具栏-主题");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            NewThemeCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("新建", "普通节点", "工具栏");
        }
        /// <summary>
        /// Same node-creation upload as NewThemeBtn_Click. The buried-point label here is the
        /// child-node text rather than the toolbar-prefixed one.
        /// </summary>
        private void NewChildThemeBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-子主题";
            AnalysisServices.SendDataBuriedPoint("新建子节点");
            NetPowAnalysisManager.ReportPageLoad("工具栏-子主题");
            TrackManager.Instance.RecordEvent("其他", "节点关联", "工具栏-子主题");
            Control item = sender as Control;
            TrackManager.Instance.RecordClickEvent(this.GetType().Name, item?.Name);
            NewChildThemeCommand?.Invoke();
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("新建", "普通节点", "工具栏");
        }

        // 格式刷
        private void FormulaBrushBtn_Click(object sender, RoutedEventArgs e)
        {
            // This is the format-brush button: it sets the label, reports, and raises
            // FormulateBrushCommand with no TrackManager record.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "格式刷";
            AnalysisServices.SendDataBuriedPoint("工具栏-格式刷");
            NetPowAnalysisManager.ReportPageLoad("工具栏-格式刷");
            FormulateBrushCommand?.Invoke();
        }

        /// <summary>
        /// Raises NewLineCommand for the callout, then records tagging as used and hides its red
        /// dot. The dot is hidden even when no handler is subscribed.
        /// </summary>
        private void CalloutBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "新建标注";
            AnalysisServices.SendDataBuriedPoint("工具栏-标注");
            NetPowAnalysisManager.ReportPageLoad("工具栏-标注");
            NewLineCommand?.Invoke();
            ConfigHelper.RecordUseTagging();
            CalloutRedDio.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 点击了工具栏的粘贴按钮，将剪贴板中的信息生成到屏幕上
        /// </summary>
        private void PasteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copy, paste and delete publish TopMenuBar's EditMenuType values on the shared
            // aggregator instead of raising a toolbar event. Whatever subscribes to
            // CopyPasterDelEventParam performs the edit.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "粘贴";
            // 增加统计
            AnalysisServices.SendDataBuriedPoint("工具栏-粘贴");
            NetPowAnalysisManager.ReportPageLoad("工具栏-粘贴");
            //  开始执行命令处理
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<CopyPasterDelEventParam>().Publish(EditMenuType.Paste);
        }
        /// <summary>
        /// 点击了工具栏的复制按钮，将内容放入到剪贴板
        /// </summary>
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Publishes EditMenuType.Copy after the same two reports used by paste.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "复制";
            // 增加统计
            AnalysisServices.SendDataBuriedPoint("工具栏-复制");
            NetPowAnalysisManager.ReportPageLoad("工具栏-复制");
            //  开始执行命令处理
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<CopyPasterDelEventParam>().Publish(EditMenuType.Copy);
        }
        /// <summary>
        /// 点击了工具栏的删除按钮
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Publishes EditMenuType.Delete through the same aggregator event as copy and paste.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "删除";
            // 增加统计
            AnalysisServices.SendDataBuriedPoint("工具栏-删除");
            NetPowAnalysisManager.ReportPageLoad("工具栏-删除");
            //  开始执行命令处理
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<CopyPasterDelEventParam>().Publish(EditMenuType.Delete);
        }

        /// <summary>
        /// Raises CommentCommand first, then records notes as used and hides the red dot, and
        /// finally uploads an added-note record.
        /// </summary>
        private void CommentNodeBtn_Click(object sender, RoutedEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "工具栏-注释";
            AnalysisServices.SendDataBuriedPoint("工具栏-注释");
            NetPowAnalysisManager.ReportPageLoad("工具栏-注释");
            CommentCommand?.Invoke();
            // 体验优化, 记录第一次使用文本编辑功能到本地
            ConfigHelper.RecordUseNotes();
            CommentNodeRedDio.Visibility = Visibility.Collapsed;
            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("注释", "添加", "工具栏");
        }
        #endregion
    }
}
