/*
 * Runs the main window of the map editor. It restores and saves its own size, and it wires
 * toolbar, top-menu, map-canvas and side-panel events to handlers. Most handlers forward to the
 * center panel's mind map or the left file list, and some first check VIP status or spend a
 * limited trial. It subscribes to aggregator events for login, account switch and sync state, and
 * reloads the file and recycle lists on worker threads before marshalling results back through the
 * Dispatcher. On the first Loaded event it hooks a Win32 window procedure, joins the clipboard
 * viewer chain, allocates hotkey atoms and reads the formula mode, which in turn opens or closes
 * the formula associate window. Closing stores the window size and the open map, closes the other
 * windows and ends the process.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using RensaTro.Const;
using RensaTro.Data;
using RensaTro.Data.Image;
using RensaTro.Data.Sync;
using RensaTro.View;
using RensaTro.View.Formula;
using RensaTro.View.Help;
using RensaTro.View.LeftView;
using RensaTro.View.Other;
using RensaTro.View.Print;
using RensaTro.View.RightView;
using RensaTro.View.TopMenu;
using RensaTro.View.UserModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RensaTro
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : HandyControl.Controls.Window
    {

        #region member
        /// <summary>
        /// Backing field for RootMap; written by GetLoadFileData and by the account-switch reload,
        /// and read by MainWindow_Loaded to fill the main content view.
        /// </summary>
        ELLEDEX.Business.Model.Map.MapModel _rootMap;
       public ELLEDEX.Business.Model.Map.MapModel RootMap 
       {
            get {
                return _rootMap;
            }
            set { _rootMap = value; }
        }
        /// <summary>
        /// Path handed to the window before it loads; importFile imports it once after Loaded and
        /// then sets it to null so a later call does not import it again.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Reads App.Platform on each access; the window keeps no field of its own for it.
        /// </summary>
        public static GoogleAnalysis.Shared.DataServicesPlatform CurrentPlatform => App.Platform;

        /// <summary>
        /// Next window in the clipboard viewer chain, as returned by SetClipboardViewer in
        /// MainWindow_Loaded; MainWindowProc forwards clipboard messages to it and replaces it when
        /// the chain changes, and IntPtr.Zero means there is no next viewer to forward to.
        /// </summary>
        IntPtr hWndNextViewer;
        /// <summary>
        /// Created by LoadWindowSzie in the constructor; SaveWindowSzie returns without writing
        /// while it is still null.
        /// </summary>
        UserPreferences Preferences;

        /// <summary>
        /// Help window reused between requests: both help paths create a new one only when this is
        /// null or the window reports IsClosed, then call ShowUserHelp on it.
        /// </summary>
        UserHelpWindow userHelpWindow;

        /// <summary>
        /// Static count of Loaded events across all MainWindow instances; only incremented in
        /// MainWindow_Loaded.
        /// </summary>
        private static int loadedCount;
        /// <summary>
        /// Set by the first Loaded event so the one-time setup in MainWindow_Loaded (hook,
        /// clipboard chain, hotkey atoms, formula subscription) runs once; any later Loaded event
        /// only bumps loadedCount and returns.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Sets focus at three levels: the native handle through user32 SetFocus, the window's WPF
        /// focus scope, and keyboard focus. This lets key input reach MainWindow_KeyDown; it runs
        /// after a map change, at load, and when the formula view gives up focus.
        /// </summary>
        public void Win32SetFocus()
        {

            WindowInteropHelper helper = new WindowInteropHelper(this);
           
            SetFocus(helper.Handle);
            FocusManager.SetFocusedElement(this, this);
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Reads the stored size and state into a new UserPreferences and enforces a minimum of 800
        /// by 500; e.g. a stored width of 640 opens at 800 while 1200 stays 1200, and a stored
        /// height of 300 opens at 500. Stored left and top are saved by SaveWindowSzie but are not
        /// applied here.
        /// </summary>
        public void LoadWindowSzie()
        {
            this.Preferences = new UserPreferences();
            this.Width = Math.Max(this.Preferences.WindowWidth, 800);
            this.Height = Math.Max(this.Preferences.WindowHeight, 500);
            this.WindowState = Preferences.WindowState;
            
        }
        /// <summary>
        /// Writes the current position, size and window state back into the preferences and saves
        /// them; MainWindow_Closing calls it first, before the process is ended.
        /// </summary>
        public void SaveWindowSzie()
        {
            if (Preferences == null)
            {
                return ;
            }
            Preferences.WindowLeft = this.Left;
            Preferences.WindowTop = this.Top;
            Preferences.WindowWidth = this.Width;
            Preferences.WindowHeight = this.Height;
            Preferences.WindowState = this.WindowState;
            Preferences.Save();
        }
        #endregion
        #region Interop Methods
        /// <summary>
        /// 设置该窗口获取焦点
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// Public user32 SendMessage import; MainWindowProc forwards clipboard-chain messages
        /// through Win32.SendMessage rather than this declaration.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Definition Constant
        /// <summary>
        /// Standard Win32 message identifiers; of these, MainWindowProc matches WM_KEYDOWN and
        /// WM_LBUTTONDOWN, together with WM_DRAWCLIPBOARD declared below.
        /// </summary>
        public const int WM_KEYDOWN = 0x100;
        public const int WM_SYSKEYDOWN = 0x104;
        public const int WM_KEYUP = 0x101;
        public const int WM_SYSKEYUP = 0x105;
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_MOUSEHOVER = 0x02A1;
        public const int WM_MOUSELEAVE = 0x02A3;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_RBUTTONDBLCLK = 0x0206;
        public const int WM_NCMOUSEMOVE = 0xA0;
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int WM_NCLBUTTONUP = 0xA2;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_PAINT = 0x000F;
        public const int WM_TIMER = 0x0113;
        /// <summary>
        /// Sent to each window in the clipboard viewer chain when clipboard content changes;
        /// MainWindowProc resets the paste flags on it and passes it on to hWndNextViewer.
        /// </summary>
        const int WM_DRAWCLIPBOARD = 0x0308;
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;
        const int SC_MINIMIZE = 0xF020;
        const int SC_MAXIMIZE = 0xF030;
        #endregion
        #region Definition Method
        /// <summary>
        /// Icon fill colors for the user button: UpdateUserButtonState picks onlineColor when the
        /// user has a token and offlineColor otherwise; offlineColor is also the badge background
        /// for a non-VIP or logged-out user.
        /// </summary>
        private readonly Color onlineColor = ColorUtil.ARGBHexToColor("#FF0168FF");
        private readonly Color offlineColor = ColorUtil.ARGBHexToColor("#FF9598A0");
        /// <summary>
        /// Set in MainWindow_KeyDown when Alt arrives as a system key while nothing is being
        /// edited.
        /// </summary>
        private bool AltKeyPressed = false;
        /// <summary>
        /// Maps the names "Ctrl-1" to "Ctrl-9", "PageUp" and "PageDown" to global atoms created in
        /// MainWindow_Loaded. The atoms are used as hotkey ids by RegHotKey and UnRegHotKey, which
        /// index this dictionary directly, so each lookup needs the entry that MainWindow_Loaded
        /// adds.
        /// </summary>
        private Dictionary<string, short> hotKeyDic = new Dictionary<string, short>();
        #endregion

        #region UI events
        /// <summary>
        /// Builds the XAML tree, restores the window size and attaches every handler before the
        /// window is shown. The Win32 hook, clipboard chain and hotkey atoms are set up later in
        /// MainWindow_Loaded. The constructor ends by starting background tasks and listening for
        /// VIP status changes.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadWindowSzie();
            
            this.Activate();
            // A map change resets the toolbar layout and the associate state through
            // MainContentView_MapChanged.
            MainContentView.MapChanged += MainContentView_MapChanged;

            this.KeyDown += MainWindow_KeyDown;
            this.Closing += MainWindow_Closing;
            this.Loaded += MainWindow_Loaded;

            // 绑定ToolBar的事件
            toolBar.NewFolderCommand += ToolBar_NewFolderCommand;
            toolBar.NewMapCommand += ToolBar_NewMapCommand;
            toolBar.NewFlowchartCommand += ToolBar_NewFlowchartCommand;
            toolBar.UndoCommand += ToolBar_UndoCommand;
            toolBar.RedoCommand += ToolBar_RedoCommand;
            toolBar.PrintCommand += ToolBar_PrintCommand;
            toolBar.ExportPDFCommand += ToolBar_ExprtPDFCommand;
            toolBar.ScreenShotCommand += ToolBar_ScreenShotCommand;
            toolBar.ExportMKRCommand += ToolBar_ExportMKRCommand;
            toolBar.FeedCommand += ToolBar_FeedCommand;
            toolBar.ShareCommand += ToolBar_ShareCommand;
            toolBar.SurveyCommand += ToolBar_SurveyCommand;
            toolBar.NewConnectorCommand += ToolBar_NewConnectorCommand;
            toolBar.NewThemeCommand += ToolBar_NewThemeCommand;
            toolBar.NewChildThemeCommand += ToolBar_NewChildThemeCommand;
            // Toolbar actions without a method of their own are lambdas that read
            // MainContentView.centerPanel.mindMap when the button fires, so they act on whatever
            // map is loaded at that moment.
            toolBar.NewFloatThemeCommand += () => MainContentView.centerPanel.mindMap.NewFloatTheme();
            toolBar.InsertTableCommand += () => MainContentView.centerPanel.mindMap.RunNodeMenuItem(MainContentView.centerPanel.mindMap.Item_InsertTableItem_Click);
            toolBar.CommentCommand += () => MainContentView.centerPanel.mindMap.PopupCommentWindowForNode();
            toolBar.NewBracketCommand += ToolBar_NewBracketCommand;
            toolBar.NewLineCommand += () => MainContentView.centerPanel.mindMap.RunNodeMenuItem(MainContentView.centerPanel.mindMap.Item_CreateLabelNode_Click);
            // Images inserted from the toolbar are imported at ImageImportQuality.Hight.
            toolBar.PictureCommand += () => MainContentView.centerPanel.mindMap.CreateImageNode(ImageImportQuality.Hight);
            toolBar.FormulateBrushCommand += ToolBar_FormulateBrushCommand;
            toolBar.HelpCommand += ToolBar_HelpCommand;
            toolBar.SetNodesPosAlignment += ToolBar_SetNodesPosAlignment;
            toolBar.SetNodesSpace += ToolBar_SetNodesSpace;
            toolBar.SetCurrentTool += ToolBar_SetCurrentTool;
            // TopMenu 事件
            TopMenu.OnDragMoveEvent += TopMenu_OnDragMoveEvent;
            TopMenu.OnSyncRecordEvent += TopMenu_OnSyncRecordEvent;
            TopMenu.OnSyncTestEvent += TopMenu_OnSyncTestEvent;
            TopMenu.OnDataBackupEvent += TopMenu_OnDataBackupEvent;
            // Mind map notifications: undo/redo button state, memory clearing, hotkey
            // registration, align and spacing enablement, VIP prompts, selection changes and tips.
            MainContentView.centerPanel.mindMap.RefreshUndoBtnState += MindMap_RefreshUndoBtnState;
            MainContentView.RightViewFolded += MainContentView_RightViewFolded;
            RightTabBar.DisplayTypeChanged += RightTabBar_DisplayTypeChanged;

            MainContentView.centerPanel.mindMap.MemoryClear += MindMap_MemoryClear;
            MainContentView.centerPanel.RegHotkeyEvent += CenterPanel_RegHotkeyEvent;
            MainContentView.centerPanel.ShowAlign += CenterPanel_ShowAlign;
            MainContentView.centerPanel.ShowSpace += CenterPanel_ShowSpace;
            // Lets the mind map refer back to this window.
            MainContentView.centerPanel.mindMap.sourceWindow = this;
            MainContentView.centerPanel.mindMap.ImageExportWithoutVIP += MindMap_ImageExportWithoutVIP;
            // The event delivers the function id first; VIPTipManager.ShowTip takes the show flag
            // first, so the arguments are swapped here.
            MainContentView.centerPanel.mindMap.ShowVIPPage += (functionID, showVIPTips) => VIPTipManager.ShowTip(showVIPTips, functionID);
            MainContentView.centerPanel.mindMap.NodeSelectedChanged += MindMap_NodeSelectedChanged;
            MainContentView.centerPanel.mindMap.ShowTip += MindMap_ShowTip;
            // When the cloud file list finishes loading, FileMG_FileLoadEvent refreshes the left
            // file tree and the recycle count.
            MainContentView.RightContentView.CloudSplitView.cloudFileListView.FileMG.FileLoadEvent += FileMG_FileLoadEvent;
            // The formula associate window comes from GetInstance; its close request, question box
            // and hotkey request are all routed back to this window, one handler added per
            // MainWindow constructed.
            FormulaSelectControl control = FormulaAssociateWindow.GetInstance().AssociateView;
            control.AssociateFormClose += CloseAssociateForm;
            control.CustomMessageBox += MindMessageBox.ShowQuestion;
            FormulaAssociateWindow.GetInstance().RegHotKey += RegHotKey;
            SetupTopMenuEvents();
            SubscribeEvent();
            // Schedules the auto-connect loop and, for a user with a token or online state,
            // resumes recorded image uploads and URI fetching.
            StartAttachedTasksAsync();

           
            ELLEDEX.Constant.User.Instance.VipInfoChanged += Instance_VipInfoChanged;
        }

        /// <summary>
        /// Logs the user event and then exports the map shown in the center panel; nothing happens
        /// when the center panel holds no mind map.
        /// </summary>
        private void ToolBar_ExportMKRCommand()
        {
            // 导出mkr
            Logger.LogInfo("用户事件-Tool-导出文件");
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            map.ExportCurrentMap();
        }

        /// <summary>
        /// The connector button stays enabled for up to two selected nodes and is disabled from
        /// three up; e.g. 2 selected keeps it enabled, 3 disables it, and a null list counts as
        /// enabled. The state is only changed while the button is visible, which
        /// MainContentView_MapChanged limits to non-flowchart maps.
        /// </summary>
        private void MindMap_NodeSelectedChanged(List<ELLEDEX.MapLibrary.Node.MindBaseNode> selectedNodes)
        {
            bool isSideLineEnable = true;
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (selectedNodes!=null&& selectedNodes.Count > 2)
            {
                isSideLineEnable = false;
            }
            if (toolBar.ConnectBtn.Visibility == Visibility.Visible)
            {
                toolBar.ConnectBtn.IsEnabled = isSideLineEnable;
            }
        }
        /// <summary>
        /// A VIP change reuses the login path, so the user badge is redrawn and pending image
        /// uploads resume.
        /// </summary>
        private void Instance_VipInfoChanged(bool state)
        {
            GetUserInformation(state);
        }

        /// <summary>
        /// Passes only info on to ShowTipMessage; message is not used.
        /// </summary>
        private void MindMap_ShowTip(String info, String message)
        {
            ShowTipMessage(info);
        }
        public void UpdateLogState(bool state)
        {
        }

        /// <summary>
        /// VIP users create the connector directly. A non-VIP user spends one NodeConnectorID trial
        /// per use; once CanTrialVIPFunction reports none left, a membership tip is shown and no
        /// connector is created.
        /// </summary>
        private void ToolBar_NewConnectorCommand()
        {
            if (ELLEDEX.Constant.User.Instance.IsVIP==false)
            {
                bool isTrial = ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.NodeConnectorID);
                if (isTrial)
                {
                    ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.NodeConnectorID);
                }
                if (!isTrial)
                {
                    VIPTipManager.ShowTip(true, VIPFunctionIDs.NodeConnectorID, "试用机会已用完,会员可无限次使用");
                    return;
                }
            }

            MainContentView.centerPanel.mindMap.CreateNewConnector();
        }

        /// <summary>
        /// As the Tab key: a new topic beside the first selected node, none for the root.
        /// </summary>
        private void ToolBar_NewThemeCommand()
        {
            // FirstOrDefault gives null on an empty selection, and the null-conditional then skips
            // creation; the same check skips the root, whose ParentNode is null.
            MindBaseNode node = MainContentView.centerPanel.mindMap.CurrentSelectedNodes.FirstOrDefault();
            if (node?.ParentNode != null)
            {
                MainContentView.centerPanel.mindMap.NewTextNode(node.ParentNode);
            }
        }

        /// <summary>
        /// As the map's new-child button: a non-member's tree holds at most 20 nodes.
        /// </summary>
        private void ToolBar_NewChildThemeCommand()
        {
            // Reads the mind map once so the selection, the node count and the insert all use the
            // same map.
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            MindBaseNode node = map.CurrentSelectedNodes.FirstOrDefault();
            if (node == null) { return; }
            // GetAllNodes counts the whole tree: at 20 or more nodes a non-VIP user gets the VIP
            // tip instead; e.g. 19 nodes still allow a 20th child, 20 nodes block it.
            if (ELLEDEX.Constant.User.Instance.IsVIP == false && map.RootNode.GetAllNodes().Count > 19)
            {
                VIPTipManager.ShowTip(true, VIPFunctionIDs.CreateANewNodeBtn);
                return;
            }
            // Passes false as the second argument, the same value the Return-key path in
            // MainWindow_KeyDown uses.
            map.NewTextNode(node, false);
        }

        /// <summary>
        /// Adds a summary to the selection, as the map's own summary command does.
        /// </summary>
        private void ToolBar_NewBracketCommand()
        {
            MainContentView.centerPanel.mindMap.CreateNewBracket();
        }

        /// <summary>
        /// Takes the format of the single selected node; the center panel applies it to the next
        /// node selected.
        /// </summary>
        private void ToolBar_FormulateBrushCommand()
        {
            // The brush only starts when the current node is a MindNormalNode. The anonymous
            // object carries the node's custom text attributes, alignment, border color, border
            // shape and background for EnterFormulationBrushMode.
            if (MainContentView.centerPanel.mindMap.GetCurrentNormalNode() is MindNormalNode node)
            {
                MainContentView.centerPanel.EnterFormulationBrushMode(new { attribute = node.GetCustomAttribute(true), fontAligm = node.TextAlignment, borderColor = node.BorderColor, borderShape = node.NodeModel.BorderType, nodeBackColor = node.BackColor });
            }
        }

        /// <summary>
        /// The center panel's flag enables or disables the toolbar's equal-spacing controls.
        /// </summary>
        void CenterPanel_ShowSpace(bool enabled)
        {
            this.toolBar.EnableEqual(enabled);
        }

        /// <summary>
        /// The center panel's flag enables or disables the toolbar's alignment controls.
        /// </summary>
        void CenterPanel_ShowAlign(bool enabled)
        {
            this.toolBar.EnableAlign(enabled);
        }

        /// <summary>
        /// Enters flowchart shape creation with the chosen uid; Escape in MainWindow_KeyDown leaves
        /// it again through ExitCreateFlowChartNode.
        /// </summary>
        private void ToolBar_SetCurrentTool(string uid)
        {
            MainContentView.centerPanel.mindMap.EnterCreateFlowChartNode(uid);
        }

        /// <summary>
        /// Applies equal spacing of the chosen kind to the mind map's nodes.
        /// </summary>
        private void ToolBar_SetNodesSpace(NodesSpace space)
        {
            MainContentView.centerPanel.mindMap.NodesSpaceSame(space);
        }

        /// <summary>
        /// Aligns the mind map's nodes by the chosen alignment.
        /// </summary>
        private void ToolBar_SetNodesPosAlignment(NodesPosAlign align)
        {
            MainContentView.centerPanel.mindMap.NodesPosAlignment(align);
        }

        /// <summary>
        /// Lets a non-VIP user pick an export quality in PNGExportWindow. Normal quality needs no
        /// trial, while mid and high quality each spend one trial of their own VIP function id. The
        /// callback writes isTrial and exportQuality into captured locals, which are then passed to
        /// exportQualityHandle. If the callback has not run by the time Show returns, the handle
        /// receives the initial false and NormalQuality.
        /// </summary>
        void MindMap_ImageExportWithoutVIP(ELLEDEX.MapLibrary.Map.MindMap.ImageExportQualityHandle exportQualityHandle)
        {
            bool isTrial = false;
            ImageExportQuality exportQuality = ImageExportQuality.NormalQuality;
            // 导出分级处理弹框
            PNGExportWindow.Show((quality) =>
            {
                // Starts as allowed; only the mid and high branches can turn it to false, so
                // NormalQuality always passes.
                isTrial = true;
                exportQuality = quality;
                if (quality == ImageExportQuality.MidQuality)
                {
                    isTrial = ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
                    if (isTrial)
                    {
                        ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
                    }

                }
                else if (quality == ImageExportQuality.HighQuality)
                {
                    isTrial = ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageHighQualityID);
                    if (isTrial)
                    {
                        ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.ImageHighQualityID);
                    }
                }
                if (!isTrial)
                {

                    VIPTipManager.ShowTip(false, VIPFunctionIDs.ImageHighQualityID, "该功能仅对会员开放");
                    return;
                }
            });
            if (exportQualityHandle != null)
            {
                exportQualityHandle.Invoke(isTrial, exportQuality);
            }
        }

        //接收文件加载通知
        private void FileMG_FileLoadEvent(MapModel rootMap, List<MapModel> changeMaps)
        {
            // Decides whether the left tree should reselect the open map: yes when no map is open,
            // when no changed maps are reported, or when the changed maps include the open map's
            // Identifier. For example, changes to maps A and B while C is open reload the tree
            // without reselecting C.
            string currentMapIdentify = MainContentView.leftSplitView.fileListView.FileMG.CurrentMapModel?.Identifier;
            bool selectCurrentFileItem = false;
            // change maps为空
            if (string.IsNullOrEmpty(currentMapIdentify) || changeMaps == null || changeMaps.Count == 0)
            {
                selectCurrentFileItem = true;
            }// change maps不为空并且包含当前图
            else if (changeMaps != null && changeMaps.Count > 0 && changeMaps.FirstOrDefault(p => p.Identifier.Equals(currentMapIdentify)) != null)
            {
                selectCurrentFileItem = true;
            }
            MainContentView.leftSplitView.LoadData(rootMap, selectCurrentFileItem);
            // The recycle count is re-read on a worker thread after the tree reload is requested.
            ReloadLocalRecycleList();
        }

        private void DataSyncStatesPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ImageUploadStatesPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ExportStatusBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void UploadStatesPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        #region Associate

        /// <summary>
        /// Hides the shared associate window; its associate state and stored setting are left as
        /// they are.
        /// </summary>
        private void CloseAssociateForm()
        {
            FormulaAssociateWindow.GetInstance().HideForm();
        }
        /// <summary>
        /// Returns early when no MapModel is loaded. Otherwise it reads the stored associate state
        /// (per map identifier for the student version, global otherwise) and shows the shape stack
        /// for flowcharts or the connector button for other maps. It then applies the state and
        /// gives the window focus again.
        /// </summary>
        private void MainContentView_MapChanged(bool folded)
        {
            ELLEDEX.MapLibrary.Map.MindMap mindMap = MainContentView.centerPanel.mindMap;
            if (mindMap.MapModel == null) { return; }
            bool state = true;
            if (mindMap.IsStudentVersion)
            {
                state = ELLEDEX.Infrastructure.ConfigHelper.GetAssociateState(mindMap.MapModel.identifier);
            }
            else
            {
                state = ELLEDEX.Infrastructure.ConfigHelper.GetAssociateState();
            }
            if (mindMap.IsFlowChart())
            {
                this.toolBar.ShapeStack.Visibility = Visibility.Visible;
                this.toolBar.ConnectBtn.Visibility = Visibility.Hidden;
            }
            else
            {
                this.toolBar.ShapeStack.Visibility = Visibility.Hidden;
                this.toolBar.ConnectBtn.Visibility = Visibility.Visible;
            }
            ChangeAssociateState(state);
            Win32SetFocus();
        }
        /// <summary>
        /// Runs Win32.ClearMemory on a thread-pool thread so the UI thread is not held while it
        /// runs.
        /// </summary>
        private void MindMap_MemoryClear()
        {
            Task.Run(() =>
            {
                Win32.ClearMemory();
            });
        }
        /// <summary>
        /// Called when the center panel asks for hotkey registration; it delegates to
        /// RegCtrl1HotKey.
        /// </summary>
        private void CenterPanel_RegHotkeyEvent()
        {
            RegCtrl1HotKey();
        }
        #endregion

        /// <summary>
        /// Ends node editing, passing true, when a left click reaches this handler while a node is
        /// in edit mode.
        /// </summary>
        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map.CurrentEditNode != null && map.CurrentEditNode.IsEditing)
            {
                map.EndEditNode(true);
                return;
            }
        }

        /// <summary>
        /// Keeps the right tab bar in step with the fold state: folding switches it to Folded, and
        /// unfolding from Folded returns it to SettingFormulaAssociate. When the bar already
        /// matches, neither branch runs, so a repeated notification changes nothing.
        /// </summary>
        private void MainContentView_RightViewFolded(bool folded)
        {
            if (folded && RightTabBar.currentDisplayType != RightContentPageDisplayType.Folded)
            {
                RightTabBar.SetDisplayType(RightContentPageDisplayType.Folded);
                RightTabBar.configBtnState();
            }
            else if (!folded && RightTabBar.currentDisplayType == RightContentPageDisplayType.Folded)
            {
                RightTabBar.SetDisplayType(RightContentPageDisplayType.SettingFormulaAssociate);
                RightTabBar.configBtnState();
            }
        }


        #region 菜单事件
        /// <summary>
        /// Routes the five top-menu groups to their dispatch methods below.
        /// </summary>
        private void SetupTopMenuEvents()
        {
            TopMenu.FileEvent += TopMenu_FileEvent;
            TopMenu.EditEevnt += TopMenu_EditEevnt;
            TopMenu.ViewEvent += TopMenu_ViewEvent;
            TopMenu.WindowEvent += TopMenu_WindowEvent;
            TopMenu.HelpEvent += TopMenu_HelpEvent;
        }

        /// <summary>
        /// Dispatches a Help menu choice; MainWindowProc also calls it for F1 and F2, and the
        /// source parameter is not read. Help reuses or recreates userHelpWindow exactly as
        /// ToolBar_HelpCommand does. Log starts Explorer with "/select," followed by the log
        /// folder, so the folder is shown highlighted in its parent.
        /// </summary>
        private void TopMenu_HelpEvent(TopMenuBar.HelpMenuType helpMenuType, string source = "文件搜索")
        {
            switch (helpMenuType)
            {
                case TopMenuBar.HelpMenuType.Help:
                    if (this.userHelpWindow == null || this.userHelpWindow.IsClosed)
                    {
                        this.userHelpWindow = new UserHelpWindow();
                    }
                    this.userHelpWindow.ShowUserHelp().CurrentMainWindow = this;
                    break;
                case TopMenuBar.HelpMenuType.Log:
                    string logFolder = @"C:\RensaTroLogs";
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "Explorer.exe",
                        Arguments = "/select," + logFolder
                    };
                    System.Diagnostics.Process.Start(startInfo);
                    break;
                case TopMenuBar.HelpMenuType.HelpLatex:
                    LatexHelpWindow.ShowLatexHelp();
                    break;
                case TopMenuBar.HelpMenuType.HelpDoc:
                    // The guide's "save to local" runs on a worker thread, as in UserHelpWindow.
                    HelpDocWindow helpDocWindow = new HelpDocWindow();
                    // The file tree is changed inside Dispatcher.Invoke, and the saved guide map
                    // goes in as a one-item list to CreateTreeNodebyMaps.
                    helpDocWindow.SaveDocToLocal += map => this.Dispatcher.Invoke(new Action(() => MainContentView.leftSplitView.fileListView.CreateTreeNodebyMaps(new List<MapModel>() { map })));
                    // Shown modally, so the menu handler does not return until the guide window
                    // closes.
                    helpDocWindow.ShowDialog();
                    break;
                case TopMenuBar.HelpMenuType.DataPath:
                    // Explorer opens the folder the program keeps its data in.
                    System.Diagnostics.Process.Start("Explorer.exe", Utils.GetRootFolder());
                    break;
                case TopMenuBar.HelpMenuType.Feedback:
                    ToolBar_FeedCommand();
                    break;
                case TopMenuBar.HelpMenuType.ProductOfficial:
                    // Process.Start with a web address opens it through the shell in the default
                    // browser.
                    Process.Start("https://product.vendor.example/index.html");
                    break;
                // The same pages as the user popup's links.
                case TopMenuBar.HelpMenuType.UserAgreement:
                    UserInfoPopup.OpenUserAgreement();
                    break;
                case TopMenuBar.HelpMenuType.PrivacyPolicy:
                    UserInfoPopup.OpenPrivacyPolicy();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Auto maximizes from any state other than Maximized, so a minimized window goes straight
        /// to Maximized, and it restores to Normal from Maximized.
        /// </summary>
        private void TopMenu_WindowEvent(TopMenuBar.WindowMenuType windowMenuType)
        {
            switch (windowMenuType)
            {
                case TopMenuBar.WindowMenuType.Maxmum:
                    this.WindowState = WindowState.Maximized;
                    break;
                case TopMenuBar.WindowMenuType.Minmum:
                    this.WindowState = WindowState.Minimized;
                    break;
                case TopMenuBar.WindowMenuType.Auto:
                    if (this.WindowState != WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Zoom items forward to the main content view; any other view item is ignored.
        /// </summary>
        private void TopMenu_ViewEvent(TopMenuBar.ViewMenuType viewMenuType)
        {
            switch (viewMenuType)
            {
                case TopMenuBar.ViewMenuType.ZoomOut:
                    MainContentView.ZoomOut();
                    break;
                case TopMenuBar.ViewMenuType.ZoomIn:
                    MainContentView.ZoomIn();
                    break;
				default:
                    break;
            }
        }

        /// <summary>
        /// Edit menu entries call the same copy, cut, paste, delete and find helpers as the
        /// keyboard shortcuts, and the formula entries go through ChangeFormulaMode. The method
        /// returns at once when the center panel holds no mind map.
        /// </summary>
        private void TopMenu_EditEevnt(TopMenuBar.EditMenuType editMenuType)
        {
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            DatabaseType dbType = map.DatabaseType;
            if (map != null)
            {
                slectedNodes = map.CurrentSelectedNodes;
            }

            //编辑菜单
            switch (editMenuType)
            {
                case TopMenuBar.EditMenuType.Copy:
                    copy();
                    break;
                case TopMenuBar.EditMenuType.Clip:
                    cut();
                    break;
                case TopMenuBar.EditMenuType.Paste:
                    paste();
                    break;
                case TopMenuBar.EditMenuType.Delete:
                    delete();
                    break;
                case TopMenuBar.EditMenuType.Find:
                    find();
                    break;
                case TopMenuBar.EditMenuType.FormulaOpen:
                    ChangeFormulaMode(true);
                    break;
                case TopMenuBar.EditMenuType.FormulaClose:
                    ChangeFormulaMode(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns associate off for the current map's identifier only; does nothing while no map is
        /// loaded.
        /// </summary>
        private void CloseAssociateMap()
        {
            ELLEDEX.MapLibrary.Map.MindMap mindMap = MainContentView.centerPanel.mindMap;
            if (mindMap.MapModel != null)
            {
                MapModel map = mindMap.MapModel;
                ChangeAssociateState(false);
                ConfigHelper.UpdateAssociateState(map.identifier, false);
            }
        }
        /// <summary>
        /// Turns associate off and stores that as the global setting.
        /// </summary>
        private void CloseAssociate()
        {
            ChangeAssociateState(false);
            ConfigHelper.UpdateAssociateState(false);
        }
        /// <summary>
        /// Only shows or hides the shared associate window; storing the choice is left to the
        /// callers.
        /// </summary>
        void ChangeAssociateState(bool open)
        {
            FormulaAssociateWindow.GetInstance().SetAssociateState(open);
        }
        /// <summary>
        /// Opens the associate window first and then stores the choice. For the student version it
        /// tries the per-map setting, and if that call returns true nothing else is written.
        /// Otherwise, or when that call returns false, the global setting is set to true.
        /// </summary>
        private void OpenAssociate()
        {
            ELLEDEX.MapLibrary.Map.MindMap mindMap = MainContentView.centerPanel.mindMap;
            ChangeAssociateState(true);
            if (mindMap.IsStudentVersion && ConfigHelper.UpdateAssociateState(mindMap.MapModel.identifier, true))
            {
                return;
            }

            ConfigHelper.UpdateAssociateState(true);
        }
        /// <summary>
        /// Creates a vertical map, horizontal map, flowchart or folder in the left file list, or
        /// starts a sync. A flowchart is refused with a tip for non-VIP users, the same rule as the
        /// toolbar.
        /// </summary>
        private void TopMenu_FileEvent(TopMenuBar.FileMenuType fileMenuType)
        {
            switch (fileMenuType)
            {
                case TopMenuBar.FileMenuType.VerticalMap:
                    MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.vertical);
                    break;
                case TopMenuBar.FileMenuType.HorizontalMap:
                    MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.horizontal);
                    break;
                case TopMenuBar.FileMenuType.FlowChart:
                    if (ELLEDEX.Constant.User.Instance.IsVIP == false)
                    {
                        VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
                        return;
                    }
                    MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.flowChart, MMItemType.FlowChart);
                    break;
                case TopMenuBar.FileMenuType.Folder:
                    MainContentView.leftSplitView.fileListView.NewFolder();
                    break;
                case TopMenuBar.FileMenuType.Sync:
                    SyncWidthCheckConflict();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When FileSyncManager reports a conflict, asks the user which side wins: Button1 uploads
        /// the local files, Button2 downloads the cloud files, and cancel or close does nothing.
        /// Without a conflict a Normal sync runs.
        /// </summary>
        void SyncWidthCheckConflict()
        {
            if (FileSyncManager.GetInstance().IsConflictExist)
            {
                MindMessageResult result = global::MM.UI.Commons.Tip.MindMessageBox.ShowQuestion("同步文件存在版本冲突", "本地和云端文件都发生了修改，您想要？", "上传本地文件", "下载云端文件", "取消");
                switch (result)
                {
                    case MindMessageResult.Button1:
                        MainContentView.leftSplitView.fileListView.LogOrSync(FileSyncConflictHandleType.Upload);
                        break;
                    case MindMessageResult.Button2:
                        MainContentView.leftSplitView.fileListView.LogOrSync(FileSyncConflictHandleType.Download);
                        break;
                    case MindMessageResult.ButtonCancel:
                    case MindMessageResult.ButtonClose:
                    default:
                        break;
                }
            }
            else
            {
                MainContentView.leftSplitView.fileListView.LogOrSync(FileSyncConflictHandleType.Normal);
            }
        }
        private void DownloadProjects()
        {
        }

        /// <summary>
        /// Reads every recycle record from the Local database on a worker thread, then on the UI
        /// thread sets the recycle count and reloads the recycle list. The refresh parameter is not
        /// read; it lets the method serve as the RefreshLocalRecycleList subscriber.
        /// </summary>
        public void ReloadLocalRecycleList(bool refresh = true)
        {
            Task.Run(() =>
            {
                RecycleRepository repository = new RecycleRepository(DatabaseType.Local);
                List<RecycleRecord> recycles = repository.GetAll();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MainContentView.leftSplitView.recycleListView.headView.SetRecycleItemCount(recycles.Count);
                    MainContentView.leftSplitView.recycleListView.LoadRecycleData();
                });
            });
        }


        /// <summary>
        /// Loads the whole map tree from the Self database and also stores it in _rootMap;
        /// ReloadLocalFileListAndRecycleList calls it from a worker thread, so _rootMap is written
        /// off the UI thread there.
        /// </summary>
        public MapModel GetLoadFileData()
        {
            MapRepository mapRepos = new MapRepository(DatabaseType.Self);
            _rootMap = mapRepos.LoadAllData();
            return _rootMap;
        }
        /// <summary>
        /// Loads the map tree and the recycle records in one worker pass, then applies both to the
        /// left panel in a single Dispatcher.Invoke. The refresh parameter is not read.
        /// </summary>
        public void ReloadLocalFileListAndRecycleList(bool refresh = true)
        {
            Task.Run(() => {

                MapModel rootMap = GetLoadFileData();
                RecycleRepository recycleRepos = new RecycleRepository(DatabaseType.Local);
                List<RecycleRecord> records = recycleRepos.GetAll();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MainContentView.leftSplitView.LoadData(rootMap);
                    MainContentView.leftSplitView.recycleListView.headView.SetRecycleItemCount(records.Count);
                    MainContentView.leftSplitView.recycleListView.LoadRecycleData();
                });
            });


        }
        private void OnUploadFilesSlected(List<MapModel> uploadItems)
        {
        }
        private void UploadFileEvent(bool state)
        {
        }

        /// <summary>
        /// A successful download reloads both the file tree and the recycle list.
        /// </summary>
        private void FileDownloadSuccessEvent(MapModel obj)
        {
            ReloadLocalFileListAndRecycleList();
        }
        /// <summary>
        /// Connects aggregator events to this window: login and account switch, sync and upload
        /// notices, and list refresh requests. OnDataSyncingFileStatusEvent marshals to the UI
        /// thread itself, while the success and failure handlers set the sync button directly.
        /// </summary>
        private void SubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AccountSwitchedNotify>().Subscribe(ReloadDataForAccountSwitch);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AutoSyncNotify>().Subscribe(AutoSync);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadFileEvent>().Subscribe(UploadFileEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FileDownloadSucessEvent>().Subscribe(FileDownloadSuccessEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalAndRecycleList>().Subscribe(ReloadLocalFileListAndRecycleList);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalRecycleList>().Subscribe(ReloadLocalRecycleList);


            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncingFileStatusEvent>().Subscribe(OnDataSyncingFileStatusEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncSuccessStatusEvent>().Subscribe(OnDataSyncSuccessStatusEvent);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>().Subscribe(OnDataSyncFailedStatusEvent);
        }
        /// <summary>
        /// 同步数据中
        /// </summary>
        /// <param name="state"></param>
        private void OnDataSyncingFileStatusEvent(int state)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.MainContentView.leftSplitView.fileListView.fileListHeader.syncBtn.IsEnabled = false;
            });

        }
        /// <summary>
        /// 成功刷新状态
        /// </summary>
        /// <param name="state"></param>
        private void OnDataSyncSuccessStatusEvent(int state)
        {
            this.MainContentView.leftSplitView.fileListView.fileListHeader.syncBtn.IsEnabled = true;
        }

        /// <summary>
        /// 同步失败
        /// </summary>
        /// <param name="state"></param>
        private void OnDataSyncFailedStatusEvent(int state)
        {
            this.MainContentView.leftSplitView.fileListView.fileListHeader.syncBtn.IsEnabled = true;
        }
        /// <summary>
        /// Schedules LoopAutoConnectExe under the name "LoopAutoConnectExe" with 0 and the
        /// AutoConnectInterval setting; Convert.ToInt32 turns a missing setting (null) into 0. For
        /// a user with a token or online state it also resumes recorded image uploads and starts
        /// URI fetching, as GetUserInformation does after login.
        /// </summary>
        private void StartAttachedTasksAsync()
        {
            ImageURIFetcher.GetInstance().SubScribLoginState();
            int appType = Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]);
            int interval = Convert.ToInt32(ConfigurationManager.AppSettings["AutoConnectInterval"]);
            LoopTaskManager.GetInstance.AutoLoopTask(() => LoopAutoConnectExe(), 0, interval, "LoopAutoConnectExe");
            if (!string.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline)
            {
                ImageUploader.GetInstance().ContinueUploadImagesRecorded();
                ImageURIFetcher.GetInstance().AutoFetchImageURI();
            }
        }

        /// <summary>
        /// Clears the file tree and the mind map on the UI thread and shows the loading indicator.
        /// It then reloads the user's data once the ORM data task is complete: at once if it
        /// already is, otherwise when DataTaskCompleteEvent fires. The student version returns
        /// after the clearing step.
        /// </summary>
        public void ReloadDataForAccountSwitch(bool needCheckAccount)
        {
            int appType = Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]);
            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.Local);
            base.Dispatcher.Invoke(() =>
            {
                MainContentView.leftSplitView.fileListView.ClearAllNodes();
                MainContentView.leftSplitView.fileListView.loading.Visibility = Visibility.Visible;
                MainContentView.centerPanel.mindMap.Clear();
            });

            // Removes itself from DataTaskCompleteEvent before reloading, so the handler attached
            // by this call runs at most once.
            void UploadTask()
            {
                ORMDataManager.GetInstance().DataTaskCompleteEvent -= UploadTask;
                ReloadUserData(appType, needCheckAccount);
            }
            if (MM.UI.Commons.Util.WPFUtil.CurrentAppType() == MM.UI.Commons.Util.WPFUtil.AppType.StudentVersion)
            {
               
                return;
            }
           
            if (ORMDataManager.GetInstance().IsDataTaskComplete())
            {
                UploadTask();
            }
            else
            {
                // Removing before adding keeps this call's handler from being attached twice.
                ORMDataManager.GetInstance().DataTaskCompleteEvent -= UploadTask;
                ORMDataManager.GetInstance().DataTaskCompleteEvent += UploadTask;
            }
        }

        /// <summary>
        /// Updates the data account and loads data from the database, continuing in the callback. A
        /// non-null rootMap becomes RootMap and refills the lists. With a null rootMap and
        /// needCheckAccount, an existing RootMap is moved into the account behind a loading window,
        /// and without one the lists reload as they are. Without needCheckAccount, RootMap is
        /// cleared first. Exceptions thrown before the callback is handed over are logged.
        /// </summary>
        private void ReloadUserData(int appType, bool needCheckAccount)
        {
            try
            {
                DataAccount.UpdateAccount();
                DataInstanceManager.GetInstance().InitDataFromDataBase((rootMap =>
                {
                    ELLEDEX.MapLibrary.Data.ImageCacheMg.GetInstance().InitImageCachesForCurrentAccount(rootMap);
                    if (rootMap != null)
                    {
                        this.RootMap = rootMap;
                        MainContentView.ReloadFileListsForAccountSwitch(rootMap);
                    }
                    else
                    {
                        ELLEDEX.Business.Model.Map.MapModel existedMap = this.RootMap;
                        //存在初始化的文件，从初始化文件中拷贝
                        if (needCheckAccount)
                        {
                            if (existedMap != null)
                            {
                                // The loading window is created, read and closed through
                                // Dispatcher.Invoke so this callback can run on any thread.
                                View.Other.LoadingWindow loadingWindow = null;
                                this.Dispatcher.Invoke(() =>
                                {
                                    loadingWindow = new View.Other.LoadingWindow();
                                    loadingWindow.SetTitle("加载数据中，请稍候...");
                                    loadingWindow.Show();
                                });
                                // The move reports back through its callback; both outcomes close
                                // the loading window, reload the lists and hide the list's loading
                                // indicator.
                                MoveDataToAccount(existedMap, new MoveDataCallback(success =>
                                {

                                    //Close Loading
                                    if (loadingWindow != null && this.Dispatcher.Invoke(() => loadingWindow.Visibility) == Visibility.Visible)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            loadingWindow.Close();
                                        });
                                    }

                                    if (success)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            MainContentView.leftSplitView.fileListView.loading.Visibility = Visibility.Hidden;
                                            MainContentView.ReloadFileListsForAccountSwitch(this.RootMap, true);
                                        });
                                    }
                                    else
                                    {
                                        // The failure message is shown before the lists reload
                                        // with the current RootMap.
                                        System.Windows.MessageBox.Show("合并失败！");

                                        MainContentView.ReloadFileListsForAccountSwitch(this.RootMap, true);
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            MainContentView.leftSplitView.fileListView.loading.Visibility = Visibility.Hidden;

                                        });
                                    }
                                }));
                                // Returns past the shared loading-hide below, because the move
                                // callback hides the indicator itself once the move finishes.
                                return;
                            }
                            else
                            {
                                MainContentView.ReloadFileListsForAccountSwitch(this.RootMap, true);
                            }
                        }
                        else
                        {
                            // Without needCheckAccount no earlier data is carried over, so RootMap
                            // is cleared before the lists reload.
                            this.RootMap = null;
                            MainContentView.ReloadFileListsForAccountSwitch(this.RootMap, true);
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            MainContentView.leftSplitView.fileListView.loading.Visibility = Visibility.Hidden;
                        });

                    }
                }));
            }
            catch (Exception e)
            {
                Logger.LogException("读取本地数据失败", e);
            }

        }
        private void AutoSync(bool needSync)
        {
        }

        /// <summary>
        /// Outcome of MoveDataToAccount: true only when every save step succeeded, false as soon as
        /// one fails.
        /// </summary>
        public delegate void MoveDataCallback(bool success);
        /// <summary>
        /// Moves guest data into the account on a worker thread. One transaction first saves
        /// rootMap and the guest nodes into the Self database. On success, guest maps, guest nodes
        /// and guest recycle records are saved to the Local database in that order, each step
        /// starting from the previous step's callback. Any failing step reports false and stops the
        /// chain. If the transaction fails, false is reported and both Self repositories roll back;
        /// an exception thrown on the worker also reports false.
        /// </summary>
        public void MoveDataToAccount(MapModel rootMap, MoveDataCallback moveDataToAccountCallback)
        {
            Task.Run(() =>
            {
                try
                {

                    GuestTransactionManager tManager = new GuestTransactionManager(DatabaseType.Self);

                    MapRepository mapRepository = new MapRepository(DatabaseType.Self);
                    NodeRepository nodeRepository = new NodeRepository(DatabaseType.Self);
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        mapRepository.SaveData(rootMap);
                        List<ELLEDEX.Business.Model.Node.NodeModel> guestNodes = new GuestNodeRepository(DatabaseType.Self).GetAll();
                        nodeRepository.SaveToDatabase(guestNodes);

                    }, success1 =>
                    {
                        if (success1)
                        {
                            // The Local chain runs maps first (callback), then recycled guest
                            // nodes (nodecallback), then guest recycle records (recycleCallback).
                            MapRepository repository = new MapRepository(DatabaseType.Local);
                            List<MapModel> guestMaps = new GuestMapRepository(DatabaseType.Local).GetAll();

                            GuestNodeRepository guestNodeRepository = new GuestNodeRepository(DatabaseType.Local);
                            List<ELLEDEX.Business.Model.Node.NodeModel> guestCycleNodes = guestNodeRepository.GetAll();
                            NodeRepository recycleNodeRepository = new NodeRepository(DatabaseType.Local);

                            void nodecallback(bool nodeSuccess)
                            {
                                if (nodeSuccess)
                                {
                                    List<RecycleRecord> guestRecycleRecords = new GuestRecycleRepository(DatabaseType.Local).GetAll();
                                    // Last link of the chain: its result is reported unchanged as
                                    // the overall outcome.
                                    void recycleCallback(bool recycleSuccess)
                                    {
                                        if (recycleSuccess)
                                        {
                                            moveDataToAccountCallback?.Invoke(true);
                                        }
                                        else
                                        {
                                            moveDataToAccountCallback?.Invoke(false);
                                        }
                                    }
                                    new RecycleRepository(DatabaseType.Local).SaveToDatabase(guestRecycleRecords, recycleCallback);
                                }
                                else
                                {
                                    moveDataToAccountCallback?.Invoke(false);
                                }
                            };
                            void callback(bool mapSuccess)
                            {
                                if (mapSuccess)
                                {
                                    recycleNodeRepository.SaveToDatabase(guestCycleNodes, nodecallback);
                                }
                                else
                                {
                                    moveDataToAccountCallback?.Invoke(false);
                                }
                            };
                            // Starts the Local chain; nothing after this line waits for it, so the
                            // outcome arrives only through moveDataToAccountCallback.
                            repository.SaveToDatabase(guestMaps, callback);
                        }
                        else
                        {
                            moveDataToAccountCallback?.Invoke(false);
                            mapRepository.RollBack();
                            nodeRepository.RollBack();
                        }
                    }, false);
                }
                catch
                {
                    moveDataToAccountCallback?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Moves copies of the given maps into the recycle store of the Local database. A null or
        /// empty list returns true without writing anything. Each copy keeps its original ParentId,
        /// and one RecycleRecord is made per given map, however many sub-maps it holds. For
        /// example, two selected maps give two records, while every copied sub-map and its nodes
        /// are saved as well.
        /// </summary>
        public bool SaveData2Recycle(List<MapModel> mapModels)
        {
            if (mapModels == null || mapModels.Count == 0)
            {
                return true;
            }
            MapRepository mapRepos = new MapRepository(DatabaseType.Local);
            List<MapModel> newMapModels = new List<MapModel>();
            List<RecycleRecord> records = new List<RecycleRecord>();
            foreach (var model in mapModels)
            {
                MapModel copyMapModel = mapRepos.CopyMapModel(model, false, true);
                copyMapModel.ParentId = model.ParentId;
                // Flattens the copy into its contained maps so that sub-maps and their nodes are
                // saved too.
                var copyMapModels = copyMapModel.GetAllMapModel();
                newMapModels.AddRange(copyMapModels);
                var recycle = new RecycleRecord(copyMapModel);
                records.Add(recycle);
            }
            List<NodeModel> allNodeModels = new List<NodeModel>();
            foreach (var map in newMapModels)
            {
                List<NodeModel> nodeModels = map.NodeModels.ToList<NodeModel>();
                allNodeModels.AddRange(nodeModels);
                // Copies are marked local-priority in both fields and have ModifyTime cleared
                // before saving.
                map.ModifyPriority = ModifyPriority.LocalPriority;
                map.FileModifyPriority = ModifyPriority.LocalPriority;
                map.ModifyTime = null;
            }
            mapRepos.SaveToDatabase(newMapModels);
            new NodeRepository(DatabaseType.Local).SaveToDatabase(allNodeModels);
            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.Local);
            // Receives the recycle save's result through the callback; the method returns whatever
            // value has been set when SaveToDatabase returns, false if the callback has not run
            // yet.
            bool success3 = false;
            recycleRepository.SaveToDatabase(records, (success) =>
            {
                success3 = success;
            });
            return success3;
        }


        public void ShowTipMessage(string text)
        {
        }

        /// <summary>
        /// Load Text Drawers for mindMap
        /// </summary>
        private void LoadTextDrawer(MapModel rootMap)
        {
            // Asks NodeRender for a text drawer for each font name and style used by non-formula
            // nodes in all maps, including each run in TextAttributeModels, and skips an empty
            // FontName. Finally it requests the default font family at Regular and makes that
            // drawer DefaultDrawer when it is non-null.
            NodeRender nodeRender = NodeRender.GetInstance();
            foreach (MapModel mapModel in rootMap.GetAllMapModel())
            {

                foreach (var node in mapModel.NodeModels)
                {
                    if (node.NodeType == MMNodeType.Formula)
                    {
                        continue;
                    }
                    if(!string.IsNullOrEmpty(node.FontName))
                    {
                        nodeRender.AddTextDrawerByFontIfNot(node.FontName, node.FontStyle);
                    }
                    if (node.TextAttributeModels?.Count > 0)
                    {
                        foreach (TextAttributeModel textAttributeModel in node.TextAttributeModels)
                        {
                            nodeRender.AddTextDrawerByFontIfNot(textAttributeModel.FName, (int)textAttributeModel.FStyle);
                        }
                    }
                }
            }
            string defaultFont = FontUtil.DefaultFontFamily.Source;
            int fontStyle = (int)CustomFontStyle.Regular;
            GlyphRunTextDrawer defaultDrawer = nodeRender.AddTextDrawerByFontIfNot(defaultFont, fontStyle);
            if (defaultDrawer != null)
            {
                nodeRender.DefaultDrawer = defaultDrawer;
            }
        }

        /// <summary>
        /// Runs on each tick of the loop scheduled in StartAttachedTasksAsync. When the
        /// auto-connect setting converts to true, it logs in on a worker and then publishes
        /// LoginNotify with the current online state on the UI thread. A null setting converts to
        /// false. Being async void, it logs failures here, including any value Convert cannot
        /// parse.
        /// </summary>
        private async void LoopAutoConnectExe()
        {
            try
            {
                if (Convert.ToBoolean(ConfigHelper.GetAutoConnectMode()))
                {
                    await GetFileToAutoLogin();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        bool state = false;
                        if (User.Instance != null && User.Instance.isOnline)
                            state = true;
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(state);
                    });
                }
            }
            catch (Exception e)
            {
                Logger.LogException("自动登录轮询出错！", e);
            }

        }
        /// <summary>
        /// Runs UIUtil.UserLog on a worker thread; returns true once it finishes and false after
        /// logging an exception.
        /// </summary>
        private async Task<bool> GetFileToAutoLogin()
        {
            try
            {
                await Task.Run(() =>
                {
                    UIUtil.UserLog();
                });
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("使用Token自动登录时出错！", e);
                return false;
            }
        }
        /// <summary>
        /// Draws the user button in one of three looks. Without a token it shows gray, the
        /// logged-out text, a hidden VIP image, and returns early. With a token and VIP it shows
        /// the pro text, a two-stop gradient (offsets 0 and 0.6) and the VIP image. With a token
        /// but no VIP it shows the trial text on a gray badge. The token and VIP flag are read from
        /// User.Instance, and user is only checked for null; a null user leaves just the offline
        /// icon fill.
        /// </summary>
        private void UpdateUserButtonState(User user)
        {
            Color state = offlineColor;
            if (user != null)
            {
                // Change fill for person icon
                if (!string.IsNullOrEmpty(User.Instance.token))
                {
                    state = onlineColor;
                    userBtn.ToolTip = User.Instance.Email;
                }
                else
                {
                    state = offlineColor;
                    userBtn.ToolTip = "登录后可使用云存储功能，方便在其他设备上使用！";
                    SolidColorBrush brush = new SolidColorBrush(state);
                    userText.Text = "未登录";
                    borderVip.Background = brush;
                    imgVip.Visibility = Visibility.Hidden;
                    pathUserLog.Fill = brush;
                    return;
                }
                // Change text for Vip
                if (User.Instance.IsVIP)
                {
                    userText.Text = "专业版";
                    LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
                    Color colorStart = ColorUtil.ARGBHexToColor("#FFF9DE85");
                    Color colorMiddle = ColorUtil.ARGBHexToColor("#FFFFD035");
                    linearGradientBrush.GradientStops.Add(new GradientStop(colorStart, 0));
                    linearGradientBrush.GradientStops.Add(new GradientStop(colorMiddle, 0.6));
                    borderVip.Background = linearGradientBrush;
                    imgVip.Visibility = Visibility.Visible;
                }
                else
                {
                    userText.Text = "试用版";
                    borderVip.Background = new SolidColorBrush(offlineColor);
                    imgVip.Visibility = Visibility.Hidden;
                }
            }

            // Reached only with a token or a null user; a token gives the online fill here, a null
            // user the offline fill.
            pathUserLog.Fill = new SolidColorBrush(state);
        }

        private void UpdateShareButtonState(User user)
        {
        }

        /// <summary>
        /// Handles LoginNotify and VIP changes. It resumes recorded image uploads and URI fetching
        /// when the user has a token or is online, then redraws the share and user buttons on the
        /// UI thread. Exceptions raised through Dispatcher.Invoke are logged; the state value is
        /// not read.
        /// </summary>
        private async void GetUserInformation(bool state)
        {
            if (!string.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline)
            {
                ImageUploader.GetInstance().ContinueUploadImagesRecorded();
                ImageURIFetcher.GetInstance().AutoFetchImageURI();
            }
            try
            {
                Dispatcher.Invoke(() =>
                {
                    UpdateShareButtonState(User.Instance);
                    UpdateUserButtonState(User.Instance);


                });

            }
            catch (Exception e)
            {
                Logger.LogException("获取用户信息时出错", e);
            }
        }

        /// <summary>
        /// Enables undo and redo from the current map's UndoMG; both stay disabled when no map or
        /// undo manager is present.
        /// </summary>
        private void MindMap_RefreshUndoBtnState()
        {
            MapModel mindMap = MainContentView.centerPanel.mindMap.MapModel;
            if (mindMap == null || mindMap.UndoMG == null)
            {
                toolBar.UndoBtn.IsEnabled = false;
                toolBar.RedoBtn.IsEnabled = false;
                return;
            }
            toolBar.UndoBtn.IsEnabled = mindMap.UndoMG.CanUndo();
            toolBar.RedoBtn.IsEnabled = mindMap.UndoMG.CanRedo();
        }

        #region ToolBar Events

        /// <summary>
        /// Opens the questionnaire through UIUtil.
        /// </summary>
        private void ToolBar_SurveyCommand()
        {
            UIUtil.GotoQuestionare();
        }

        /// <summary>
        /// Copies a fixed share address to the clipboard and confirms it in a message box.
        /// </summary>
        private void ToolBar_ShareCommand()
        {

            Clipboard.SetText("https://share.example/rensaTro/index.html");

            MMMessageBox.Show("分享链接已复制到剪切板!");
        }

        /// <summary>
        /// Records the help view for tracking, then reuses or recreates the help window as the Help
        /// menu does.
        /// </summary>
        private void ToolBar_HelpCommand()
        {
            TrackManager.Instance.RecordViewHelp();
            if (this.userHelpWindow == null || this.userHelpWindow.IsClosed)
            {
                this.userHelpWindow = new UserHelpWindow();
            }
            this.userHelpWindow.ShowUserHelp().CurrentMainWindow = this;
        }


        /// <summary>
        /// Opens the feedback window modally; the Feedback item in the Help menu uses this too.
        /// </summary>
        private void ToolBar_FeedCommand()
        {
            FeedbackWindow feedbackWindow = new FeedbackWindow();
            feedbackWindow.ShowDialog();
        }

        /// <summary>
        /// Exports the whole map from its root node to a file name derived by the MapModel with the
        /// ".pdf" extension.
        /// </summary>
        private void ToolBar_ExprtPDFCommand()
        {
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            map.NodeExportPDF(map.RootNode, map.MapModel.ExportFileName(".pdf"));
        }

        /// <summary>
        /// Records the screenshot event, then exports the root node as an image. VIP users export
        /// at HighQuality straight away. Others choose a quality under the same trial rules as
        /// MindMap_ImageExportWithoutVIP, and their export runs inside the callback only when it is
        /// allowed. ExportFileName gets an empty extension here.
        /// </summary>
        private void ToolBar_ScreenShotCommand()
        {
            ELLEDEX.Tracker.TrackManager.Instance.RecordEvent("导出", "截图", "从工具栏截图");
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;

            if (ELLEDEX.Constant.User.Instance.IsVIP == false)
            {
                PNGExportWindow.Show(quality =>
                {
                    bool isTrial = true;
                    if (quality == ImageExportQuality.MidQuality)
                    {
                        isTrial = ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
                        if (isTrial)
                        {
                            ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
                        }
                    }
                    else if (quality == ImageExportQuality.HighQuality)
                    {
                        isTrial = ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageHighQualityID);
                        if (isTrial)
                        {
                            ELLEDEX.Infrastructure.Manager.VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.ImageHighQualityID);
                        }

                    }
                    if (!isTrial)
                    {
                        VIPTipManager.ShowTip(false, VIPFunctionIDs.ImageHighQualityID, "该功能仅对会员开放");
                        return;
                    }
                    map.NodeExportImage(map.RootNode, quality, map.MapModel.ExportFileName(""));
                });
            }
            else
            {
                map.NodeExportImage(map.RootNode, ImageExportQuality.HighQuality, map.MapModel.ExportFileName(""));
            }
        }

        /// <summary>
        /// Opens the print window for the current mind map modally.
        /// </summary>
        private void ToolBar_PrintCommand()
        {
            PrintWindow printWindow = new PrintWindow(MainContentView.centerPanel.mindMap);
            printWindow.ShowDialog();
        }

        /// <summary>
        /// Redo for the current map; the keyboard path reaches it through Ctrl+Y or Ctrl+Shift+Z.
        /// </summary>
        private void ToolBar_RedoCommand()
        {
            MainContentView.centerPanel.mindMap.Redo();
        }

        private void ToolBar_UndoCommand()
        {
            MainContentView.centerPanel.mindMap.Undo();
        }

        /// <summary>
        /// Records the new-file event, then adds a vertical map to the file list.
        /// </summary>
        private void ToolBar_NewMapCommand()
        {
            TrackManager.Instance.RecordNewFile();
            MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.vertical);
        }

        /// <summary>
        /// The tracking event is recorded before the VIP check, so refused attempts are counted as
        /// well.
        /// </summary>
        private void ToolBar_NewFlowchartCommand()
        {
            TrackManager.Instance.RecordNewFlowChart();
            if (ELLEDEX.Constant.User.Instance.IsVIP == false)
            {
                VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
                return;
            }
            MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.flowChart, MMItemType.FlowChart);
        }

        private void ToolBar_NewFolderCommand()
        {
            MainContentView.leftSplitView.fileListView.NewFolder();
        }

        /// <summary>
        /// Lets the top menu drag the window; WPF's DragMove needs the left mouse button to be
        /// pressed when it is called.
        /// </summary>
        private void TopMenu_OnDragMoveEvent()
        {
            this.DragMove();
        }



        private void TopMenu_OnDataBackupEvent()
        {
        }

        private void TopMenu_OnSyncRecordEvent()
        {
        }
        private void TopMenu_OnSyncTestEvent()
        {
        }

        /// <summary>
        /// Gives focus back to the window when the formula view drops it.
        /// </summary>
        private void FormulaView_RemoveFocus()
        {
            Win32SetFocus();
        }
        #endregion
        #endregion

        #region keyboardKey
        /// <summary>
        /// Unregisters the ten system-wide hotkeys by their atom ids; each dictionary lookup needs
        /// the entry MainWindow_Loaded adds.
        /// </summary>
        public void UnRegHotKey()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-1"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-2"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-3"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-4"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-5"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-6"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-7"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-8"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["Ctrl-9"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["PageUp"]);
            Win32.UnregisterHotKey(handle, hotKeyDic["PageDown"]);
        }

        /// <summary>
        /// Runs UnRegHotKey whenever the window receives focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Application Gained focus, unregister hotkeys so it’s not sent to us
            this.UnRegHotKey();
        }
        /// <summary>
        /// Releases the hotkeys when the window loses activation, so other applications receive
        /// these key combinations again.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            this.UnRegHotKey();
        }
        /// <summary>
        /// On activation, hotkey registration is requested only while a node is being edited.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (MainContentView?.centerPanel?.mindMap?.CurrentEditNode != null)
            {
                RegCtrl1HotKey();
            }
        }
        /// <summary>
        /// Hooked in MainWindow_Loaded and called for each message ahead of WPF's own processing.
        /// It returns IntPtr.Zero, and only the hotkey message sets handled, so every other message
        /// still reaches WPF.
        /// </summary>
        IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // When a window leaves the clipboard chain: if it is our next viewer, its
                // successor in lParam takes its place; otherwise the message is passed down the
                // chain.
                case 0x030D://WM_CHANGECBCHAIN
                    if (wParam == hWndNextViewer)
                    {
                        // this message is being sent to US
                        hWndNextViewer = lParam;
                    }
                    else if (hWndNextViewer != System.IntPtr.Zero)
                    {
                        // This message is being sent by the OS and we need to forward it
                        // to the next window in the chain.
                        Win32.SendMessage(hWndNextViewer, msg, wParam, lParam);
                    }
                    break;
                // Marks hotkey messages as handled, so registered hotkeys end here and nothing
                // further processes them.
                case 0x0312://接收快捷键  
                    handled = true;
                    break;
                // Another process sends a file path in a copy-data message. An existing file is
                // imported and the window raised; the App's sentinel text only raises it.
                // Marshalling or import errors are logged and reported in a message box.
                case GlobalConst.WM_COPYDATA:
                    try
                    {
                        // PtrToStructure uses COPYDATASTRUCT's layout, so lpData is read as an
                        // ANSI string, which the sender has to supply.
                        COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                        string filePath = data.lpData;
                        if (File.Exists(filePath))
                        {
                            this.BringToFront();
                            MainContentView.leftSplitView.fileListView.ImportFile(filePath);
                        }
                        // App's sentinel for a second start without a file.
                        else if (filePath == "OpenMainWindow")
                        {
                            this.BringToFront();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("文件导入失败！", e);
                        System.Windows.MessageBox.Show("导入文件失败");
                    }
                    break;
                // A clipboard change sets the paste type to CopyFormula on PasteBoard for bitmaps
                // and file drops and on TextClipBoard for text. This is how paste() knows to try
                // the system clipboard first. The message is then passed to the next viewer.
                case WM_DRAWCLIPBOARD:
                    {
                        // 剪贴板内容变化时重置粘贴类型
                        IDataObject dataObject = Clipboard.GetDataObject();
                        if (dataObject.GetDataPresent(DataFormats.Bitmap) || dataObject.GetDataPresent(DataFormats.FileDrop))
                        {
                            PasteBoard.DefaultPasteBoard().VaildPasteType = CurrentVaildPasteType.CopyFormula;
                        }
                        if (dataObject.GetDataPresent(DataFormats.Text))
                        {
                            TextClipBoard.DefaultClipBoard().VaildPasteType = CurrentVaildPasteType.CopyFormula;
                        }
                        if (hWndNextViewer != System.IntPtr.Zero)
                        {
                            Win32.SendMessage(hWndNextViewer, msg, wParam, lParam);
                        }
                    }
                    break;
                // wParam carries the virtual-key code, which matches System.Windows.Forms.Keys
                // values: F1 opens help and F2 opens LaTeX help. The message is not marked
                // handled, so WPF still receives the key.
                case WM_KEYDOWN:
                    int key = wParam.ToInt32();
                    if (key.Equals((int)System.Windows.Forms.Keys.F1))
                    {
                        this.TopMenu_HelpEvent(TopMenuBar.HelpMenuType.Help);
                        break;
                    }
                    if (key.Equals((int)System.Windows.Forms.Keys.F2))
                    {
                        this.TopMenu_HelpEvent(TopMenuBar.HelpMenuType.HelpLatex);
                        break;
                    }

                    break;
                // A left click while editing ends the edit unless it lands on a panel that is part
                // of the edit. For node editing, those panels are the formula panel, the setting
                // tab while the cell page is visible, the node setting page while the tab is
                // visible, and the node's own event area. Otherwise an active line-text edit ends
                // outside its area, or an active file-tree rename ends outside the visible file
                // list. The click itself goes on to WPF.
                case WM_LBUTTONDOWN:
                    //左键点击
                    {
                        ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
                        if (map.CurrentEditNode != null && map.CurrentEditNode.IsEditing)
                        {
                            if (ClickInView(MainContentView.centerPanel.FormulaPanelView))
                            {
                                break;
                            }
                            SettingTabPage settingTabPage =MainContentView.RightContentView.SettingTabPage;
                            CellSettingPage cellSettingPage=settingTabPage.cellSetting;
                           NodeSettingPage nodeSettingPage= settingTabPage.nodeSetting;
                            // With the cell page visible, the test covers the whole setting tab,
                            // not just the cell page.
                            if (cellSettingPage.Visibility == Visibility.Visible && ClickInView(settingTabPage))
                            {
                                break;
                            }

                            if (settingTabPage.Visibility == Visibility.Visible && ClickInView(nodeSettingPage))
                            {
                                break;
                            }
                            
                            MindNormalNode curNode = map.CurrentEditNode;
                            if (curNode != null)
                            {
                                // The position is taken relative to the map, the coordinate space
                                // GetEventArea's rectangle is tested in here.
                                System.Windows.Point p = System.Windows.Input.Mouse.GetPosition(map);
                                Rect viewArea = curNode.GetEventArea();
                                if (viewArea.Contains(p))
                                {
                                    break;
                                }
                            }
                            MainContentView.centerPanel.mindMap.EndEditNode();
                        }
                        else
                        {
                            if (map.CurrentEditLineTextBox != null && map.CurrentEditLineTextBox.OnEditing)
                            {
                                LineTextBox curTextNode = map.CurrentEditLineTextBox;
                                if (curTextNode != null)
                                {
                                    System.Windows.Point p = System.Windows.Input.Mouse.GetPosition(map);
                                    Rect viewArea = curTextNode.GetEventArea();
                                    if (viewArea.Contains(p))
                                    {
                                        break;
                                    }
                                }
                                MainContentView.centerPanel.mindMap.EndEditLineText();
                            }
                            else
                            {
                                if (MainContentView.leftSplitView.fileListView.treeView.onEditing)
                                {
                                    FileListView fileListView = MainContentView.leftSplitView.fileListView;
                                    if (fileListView.Visibility == Visibility.Visible)
                                    {
                                        System.Windows.Point p = System.Windows.Input.Mouse.GetPosition(fileListView);
                                        // Half-open bounds: for a 200-wide list, X from 0 up to
                                        // below 200 is inside, and X of 200 counts as outside and
                                        // ends the rename.
                                        bool inX = p.X >= 0 && p.X < fileListView.ActualWidth;
                                        bool inY = p.Y >= 0 && p.Y < fileListView.ActualHeight;
                                        if (!(inX && inY))
                                        {
                                            fileListView.treeView.EndEdting();
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;

        }

        /// <summary>
        /// Shows the window if hidden and restores it from Minimized before activating it. Setting
        /// Topmost to true and back to false lifts it above other windows without keeping it always
        /// on top.
        /// </summary>
        private void BringToFront()
        {
            if (!this.IsVisible)
            {
                this.Show();
            }
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// A hidden view never counts as clicked. Otherwise the mouse position relative to the view
        /// must fall in [0, ActualWidth) by [0, ActualHeight); e.g. for a 300 by 100 view, (299,
        /// 50) is inside and (300, 50) is outside.
        /// </summary>
        private static bool ClickInView(FrameworkElement view)
        {
            if (view.Visibility != Visibility.Visible)
            {
                return false;
            }
            System.Windows.Point p = System.Windows.Input.Mouse.GetPosition(view);
            return p.X >= 0 && p.Y >= 0 && p.X < view.ActualWidth && p.Y < view.ActualHeight;
        }

        /// <summary>
        /// Sequential layout of the Win32 copy-data structure, with the data pointer read as an
        /// ANSI string through LPStr marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }


        /// <summary>
        /// Imports FilePath only when it is set and the file exists, then clears it so the import
        /// happens once.
        /// </summary>
        private void importFile()
        {
            if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
            {
                this.MainContentView.leftSplitView.fileListView.ImportFile(FilePath);
                FilePath = null;
            }
        }

        /// <summary>
        /// Runs its setup only on the first Loaded. It registers the window with UIUtil, loads the
        /// content from RootMap and starts a version check on a worker. It then hooks the window
        /// procedure, joins the clipboard viewer chain, creates eleven hotkey atoms and takes
        /// focus. Finally it imports a pending file and subscribes to formula mode before reading
        /// the initial mode.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            loadedCount++;
            if (loaded)
            {
                return ;
            }
            loaded = true;
            UIUtil.MainWindow = this;


            MainContentView.LoadData(this.RootMap);
            bool isStudentVersion = false;
            Task.Run(() => 
            {
               
                Logger.LogInfo("开始检查更新...");
                // The version check's callback shuts the application down through the Dispatcher;
                // isStudentVersion is always false here.
                VersionUpdateTool.CheckVersion(()=> { 
                    Dispatcher.Invoke(() => { 
                        Application.Current.Shutdown();

                    });
                }, isStudentVersion);
            }
            );

            // The window's native handle exists by Loaded, so its HwndSource can be fetched and
            // hooked here.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle); //获取窗口句柄
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(MainWindowProc)); //添加处理程序
            }
            // Handle and monitor the clipboard change
            hWndNextViewer = Win32.SetClipboardViewer(source.Handle);

            string idx;
            // Creates "Ctrl-1" to "Ctrl-9" (nine names) plus PageUp and PageDown; Dictionary.Add
            // throws on a repeated key, which the loaded guard keeps from happening.
            for (int i = 1; i < 10; i++)
            {
                idx = $"Ctrl-{i}";
                hotKeyDic.Add(idx, Win32.GlobalAddAtom(idx));
            }
            idx = "PageUp";
            hotKeyDic.Add(idx, Win32.GlobalAddAtom(idx));
            idx = "PageDown";
            hotKeyDic.Add(idx, Win32.GlobalAddAtom(idx));

            Win32SetFocus();
            // The import reaches the UI thread through Dispatcher.Invoke from a worker, so it runs
            // after this handler has returned.
            Task.Run(() =>
             {
                 Task.Delay(100);
                 Dispatcher.Invoke(importFile);
             }
            );
            
            // Subscribes before ReadFormulaState publishes, so UpdateFormulaState sees the initial
            // mode and opens or closes the associate window.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Subscribe(UpdateFormulaState);
            ReadFormulaState();
        }

        /// <summary>
        /// Saves the window size first. With a map open, it records the scroll location and the
        /// last map identifier, closes every other window and ends the process with code 0. Without
        /// one it does the same minus the map records. Environment.Exit does not return, so closing
        /// cannot be cancelled by later handlers.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowSzie();
            MapModel currentMap = MainContentView.leftSplitView.FileMgr.CurrentMapModel;
            if (currentMap != null)
            {
                // Dispatcher.Invoke from the UI thread runs the delegate at once, before the
                // return below.
                this.Dispatcher.Invoke(() =>
                {
                    MainContentView.centerPanel.mindMap.RecordScrollLocation();
                    ConfigHelper.UpdateLastRensaTroId(currentMap.identifier);
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window != this)
                        {
                            window.Close();
                        }
                    }
                    Environment.Exit(0);
                });
                return;
            }
            foreach (Window window in Application.Current.Windows)
            {
                if (window != this)
                {
                    window.Close();
                }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Lets the user pick a .txt file, offered under a name built from a fixed prefix and a
        /// yyyyMMddHHmm timestamp, and writes the extracted formula text into it. The writer opens
        /// in append mode, so an existing file is extended, not overwritten.
        /// </summary>
        private void saveFormula()
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "(*.txt)|*.txt|(*.*)|*.*";
            dialog.FileName = "公式" + DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(dialog.FileName, true);
                sw.Write(FormulaExtractor.GetInstance().formulaStr);
                sw.Close();
            }
        }

        /// <summary>
        /// Registers Ctrl+2 to Ctrl+9 with MOD_CONTROL and PageUp and PageDown with no modifier,
        /// using the atoms as ids. While registered, these keys come to MainWindowProc as hotkey
        /// messages; the associate window requests this through its RegHotKey event.
        /// </summary>
        public void RegHotKey()
        {
            
            IntPtr handle = new WindowInteropHelper(this).Handle;
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-2"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D2);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-3"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D3);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-4"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D4);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-5"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D5);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-6"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D6);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-7"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D7);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-8"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D8);
            Win32.RegisterHotKey(handle, hotKeyDic["Ctrl-9"], Win32.KeyModifiers.MOD_CONTROL, (int)System.Windows.Forms.Keys.D9);
            Win32.RegisterHotKey(handle, hotKeyDic["PageUp"], 0x00, (int)System.Windows.Forms.Keys.PageUp);
            Win32.RegisterHotKey(handle, hotKeyDic["PageDown"], 0x00, (int)System.Windows.Forms.Keys.PageDown);
        }

        public void RegCtrl1HotKey()
        {
        }

        /// <summary>
        /// Returns at once while a TextBox has focus. F11 toggles between Maximized and Normal and
        /// updates the Window menu. All other shortcuts apply only while neither a node nor a line
        /// text is being edited. Exceptions are logged instead of leaving the handler.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox)
                return;
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            // Any database other than Self counts as online here; Tab and Shift+Tab then create no
            // node.
            bool isOnline = map.DatabaseType != DatabaseType.Self;
            if (map != null)
                slectedNodes = map.CurrentSelectedNodes;
            bool isNodeEditing = map.CurrentEditNode != null;
            bool isLineTextEditing = map.CurrentEditLineTextBox != null;
            IInputElement focused = Keyboard.FocusedElement;

            try
            {
                if (e.Key == Key.F11)
                {
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                        RefreshMaxAndNormalToolStripItemState(false);
                    }
                    else if (this.WindowState == WindowState.Normal)
                    {
                        this.WindowState = WindowState.Maximized;
                        RefreshMaxAndNormalToolStripItemState(true);

                    }
                    return;
                }

                if (!isNodeEditing && !isLineTextEditing)
                {
                    // Exact Ctrl only: Ctrl+V, Ctrl+C and Ctrl+X use the same helpers as the Edit
                    // menu, and Delete needs no modifier.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key == Key.V)//仅当键入Ctrl + V组合键时
                        {
                            paste();
                        }
                        else if (e.Key == Key.C)
                        {
                            copy();
                        }
                        else if (e.Key == Key.X)
                        {
                            cut();
                        }

                    }
                    else
                    {
                        if (e.Key == Key.Delete)
                        {
                            delete();
                        }
                    }
                    // Redo matches Ctrl and Shift by masking, so extra modifiers still redo; e.g.
                    // Ctrl+Shift+Z redoes, while plain Ctrl+Z falls to the exact-Ctrl branch below
                    // and undoes.
                    if (e.Key == Key.Z && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        //redo
                        map.Redo();
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        {
                            map.Undo();
                        }
                        else if (e.Key == Key.Y && (Keyboard.Modifiers == ModifierKeys.Control))
                        {
                            map.Redo();
                        }
                        else if (e.Key == Key.OemMinus)
                        {
                            MainContentView.centerPanel.ZoomOut();
                        }
                        else if (e.Key == Key.OemPlus)
                        {
                            MainContentView.centerPanel.ZoomIn();
                        }
                        else if (e.Key == Key.D0)
                        {
                            MainContentView.centerPanel.UnZoom();
                        }
                        else if (e.Key == Key.N)
                        {
                            MainContentView.leftSplitView.fileListView.NewFile(PageLayoutType.vertical);
                        }
                        else if (e.Key == Key.G)
                        {
                            MainContentView.leftSplitView.fileListView.NewFolder();
                        }
                        else if (e.Key == Key.A)
                        {
                            if (map != null && !isNodeEditing)
                                map.SelectAll();
                        }
                        else if (e.Key == Key.R)
                        {
                            map.ClearRelativePostionWithRevert();
                        }
                        else if (e.Key == Key.F)
                        {
                            find();
                        }
                        else if (e.Key == Key.D1)
                        {
                            ChangeFormulaMode(true);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.Tab)
                        {
                            if (map != null)
                            {
                                if (!isNodeEditing)
                                {
                                    if (map.CurrentSelectedNodes.Count > 0)
                                    {
                                        MindBaseNode node = map.CurrentSelectedNodes.FirstOrDefault();
                                        if (node != null)
                                        {
                                            map.NewTextNode(node, false, true, null, null);
                                            MainContentView.RightContentView.SettingTabPage.SetCurrentTabPage((int)TabPageType.CellSetting);
                                            e.Handled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Return adds a node for the first selected node with arguments (false,
                        // false, null, null).
                        if (e.Key == Key.Return)
                        {
                            if (map != null)
                            {
                                if (!isNodeEditing)
                                {
                                    if (map.CurrentSelectedNodes.Count > 0)
                                    {
                                        MindBaseNode node = map.CurrentSelectedNodes.FirstOrDefault();
                                        if (node != null)
                                        {
                                            map.NewTextNode(node, false, false, null, null);
                                            e.Handled = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (e.Key == Key.Tab)
                        {
                            // Shift+Tab calls NewTextNode(node, true) on the first selected node,
                            // only for Self-database maps.
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                if (map != null)
                                {
                                    if (!isOnline && !isNodeEditing)
                                    {
                                        if (map.CurrentSelectedNodes.Count > 0)
                                        {
                                            MindBaseNode node = map.CurrentSelectedNodes.FirstOrDefault();
                                            if (node != null)
                                            {
                                                e.Handled = true;
                                                map.NewTextNode(node, true);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (map != null)
                                {
                                    if (!isOnline && !isNodeEditing)
                                    {
                                        if (map.CurrentSelectedNodes.Count > 0)
                                        {
                                            MindBaseNode node = map.CurrentSelectedNodes.FirstOrDefault();
                                            if (node != null)
                                            {
                                                if (node.ParentNode != null)
                                                {
                                                    map.NewTextNode(node.ParentNode);
                                                }

                                                e.Handled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (e.Key == Key.Space)
                        {
                            if (map != null)
                            {
                                slectedNodes = map.CurrentSelectedNodes;
                            }
                            if (slectedNodes.Count == 0)
                            {
                                return;
                            }
                            MindBaseNode node = slectedNodes[0];
                            if (node is MindNormalNode && !isNodeEditing)
                            {
                                e.Handled = true;
                                MainContentView.centerPanel.EnterEditingState(node as MindNormalNode, node.Location);
                            }
                        }
                        else if (e.Key == Key.Escape)
                        {
                            if (MainContentView.centerPanel.mindMap.ExitCreateFlowChartNode())
                            {
                                e.Handled = true;
                                return;
                            }
                            ChangeFormulaMode(false);
                            e.Handled = true;
                        }
                        else if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                        {
                            this.AltKeyPressed = true;
                        }
                    }
                }
                // Tab is marked handled even when no node was made, which stops WPF's Tab focus
                // navigation from moving focus out of the map.
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("快捷键识别错误！", ex);
            }
        }

        /// <summary>
        /// Stores the mode and updates the menu check. FormulaModeChangeEvent is published only
        /// when the value actually changes, so pressing Ctrl+1 again while on does not reopen the
        /// associate window. UpdateFormulaState reacts to the event.
        /// </summary>
        void ChangeFormulaMode(bool open)
        {
            bool stateChanged = false;
            if (FormulaConfiger.GetInstance().FormulaMode != open)
            {
                stateChanged = true;
            }
            FormulaConfiger.GetInstance().FormulaMode = open;
            this.TopMenu.FormulaState = open;
            if (stateChanged)
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
            }
        }
        /// <summary>
        /// Initializes the mode from FormulaConfiger and publishes once; the payload is not read,
        /// because UpdateFormulaState reads FormulaMode itself.
        /// </summary>
        void ReadFormulaState()
        {
            FormulaConfiger.GetInstance().InitFormulaMode(true);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(false);
        }
        /// <summary>
        /// Mirrors the current formula mode into the top menu and opens or closes the associate
        /// window, including the stored global setting, to match.
        /// </summary>
        void UpdateFormulaState(bool boolean)
        {
            bool formulaMode = FormulaConfiger.GetInstance().FormulaMode;
            this.TopMenu.FormulaState = formulaMode;
            if (formulaMode)
            {
                OpenAssociate();
            }
            else
            {
                CloseAssociate();
            }
        }

        /// <summary>
        /// Copies the current selection through the mind map; returns when there is no map.
        /// </summary>
        private void copy()
        {
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            DatabaseType dbType = map.DatabaseType;
            if (map != null)
            {
                slectedNodes = map.CurrentSelectedNodes;
            }
            map.CopyNode(slectedNodes);
        }

        /// <summary>
        /// Cuts the current selection through the mind map; returns when there is no map.
        /// </summary>
        private void cut()
        {
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            DatabaseType dbType = map.DatabaseType;
            if (map != null)
            {
                slectedNodes = map.CurrentSelectedNodes;
            }
            map.CutNode(slectedNodes);
        }

        /// <summary>
        /// Deletes the selection with ShortcutKey as the source, whether the keyboard or the Edit
        /// menu called it.
        /// </summary>
        private void delete()
        {
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            map.DeleteSelected(ELLEDEX.IncidentReporting.Operation.NodeOperation.Source.ShortcutKey);
        }

        /// <summary>
        /// Opens the search view only when a map exists and the right content view's EvenEnable
        /// returns true.
        /// </summary>
        private void find()
        {
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            bool evenEnable = MainContentView.RightContentView.EvenEnable();
            if (map == null || !evenEnable)
            {
                return;
            }
            MainContentView.RightContentView.ActiveSearchView();
        }

        /// <summary>
        /// Pastes only into maps from the Self database. Flowcharts paste onto the root node; other
        /// maps need exactly one selected node and show an error otherwise. When the paste type is
        /// CopyFormula, the system clipboard is tried first and the internal PasteNode runs only if
        /// that returns false.
        /// </summary>
        private void paste()
        {
            List<MindBaseNode> slectedNodes = new List<MindBaseNode>();
            ELLEDEX.MapLibrary.Map.MindMap map = MainContentView.centerPanel.mindMap;
            if (map == null) { return; }
            if (map.DatabaseType != DatabaseType.Self) { return; }
            if (map != null)
            {
                slectedNodes = map.CurrentSelectedNodes;
            }
            bool isFlowchart = map.IsFlowChart();
            MindBaseNode targetNode = null;
            if (isFlowchart)
            {
                targetNode = map.RootNode;
            }
            else
            {
                if (slectedNodes.Count != 1)
                {
                    MindMessageBox.ShowError("只能选择单个节点进行粘贴");
                }
                else
                {
                    targetNode = slectedNodes[0];
                }
            }
           
            if (targetNode != null)
            { 
                if(PasteBoard.DefaultPasteBoard().VaildPasteType== CurrentVaildPasteType.CopyFormula)
                {
                    if (targetNode.PasetNodeBySystemClipBoard())
                    {
                        return;
                    }
                }
                
                map.PasteNode(targetNode);
            }

        }

        /// <summary>
        /// Finds the top-menu item tagged "window" and disables its "maxSize" sub-item while the
        /// window is maximized.
        /// </summary>
        private void RefreshMaxAndNormalToolStripItemState(bool isMaxSize)
        {
            foreach (var entry in TopMenu.Menu.Items)
            {
                if (entry is MenuItem item)
                {
                    if (item.Tag.ToString().Equals("window") && item.HasItems)
                    {
                        foreach (var subEntry in item.Items)
                        {
                            if (subEntry is MenuItem subItem)
                            {
                                if (subItem.Tag.ToString().Equals("maxSize"))
                                {
                                    subItem.IsEnabled = !isMaxSize;
                                }
                            }


                        }
                    }
                }

            }
        }

        #endregion

        /// <summary>
        /// Any display type other than Folded unfolds the right view before switching its page;
        /// Folded only folds it.
        /// </summary>
        private void RightTabBar_DisplayTypeChanged(RightContentPageDisplayType type)
        {
            if (type != RightContentPageDisplayType.Folded)
            {
                this.MainContentView.RightView_FoldedStateChanged(false);
                this.MainContentView.RightContentView.DisplayType = type;
            }
            else
            {
                this.MainContentView.RightView_FoldedStateChanged(true);
                
            }
        }

        private void UserBtn_Click(object sender, RoutedEventArgs e)
        {
            OnClickUserLog();
        }

        private void BorderVip_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnClickUserLog();
        }

        /// <summary>
        /// With a token, shows the user info popup at the bottom-right corner of the user button in
        /// screen coordinates; otherwise opens the login panel with Toolbar as the source.
        /// </summary>
        private void OnClickUserLog()
        {
            if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
            {
               Size size = userBtn.RenderSize;
                Point infoWindowPoint = userBtn.PointToScreen(new Point(size.Width, size.Height));
                UserInfoPopup.ShowInPosition(this, infoWindowPoint);
            }
            else
            {
                UserLoginWindow userLoginWindow = new UserLoginWindow(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.Toolbar);
                userLoginWindow.ShowLoginPanel(null);
                
            }
            
        }

        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
