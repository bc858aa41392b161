/*
 * Code-behind for a top menu bar (a Grid) that turns clicks on its File, Edit, View, Window and
 * Help items, its toolbar buttons and title-area mouse gestures into typed events for a host to
 * subscribe to. Most click handlers first record tracking or analytics calls and then raise the
 * event. The constructor hides the backup entry and subscribes to two aggregator events, which
 * feed edit commands and sync-button visibility. The title text and the visibility of help and
 * feedback controls are set on Loaded, based on the current platform. FormulaState moves a check
 * icon between the two formula items, building it from CheckImagePath.
 */
using GoogleAnalysis.Shared;
using HandyControl.Tools.Extension;
using RensaTro.View.Help;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using NetPowAnalysisUnite;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RensaTro.View.TopMenu
{
    /// <summary>
    /// TopMenuBar.xaml 的交互逻辑
    /// </summary>
    public partial class TopMenuBar : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Each menu delegate carries the enum value of the chosen item, so a host can handle a
        /// whole menu with one subscriber that switches on that value.
        /// </summary>
        public delegate void FileMenuEvent(FileMenuType fileMenuType);
        public delegate void EditMenuEvent(EditMenuType editMenuType);
        public delegate void ViewMenuEvent(ViewMenuType viewMenuType);
        public delegate void WindowMenuEvent(WindowMenuType windowMenuType);
        /// <summary>
        /// Every invocation in this class passes only the type, so subscribers always receive the
        /// default source value.
        /// </summary>
        public delegate void HelpMenuEvent(HelpMenuType helpMenuType, string source = "文件搜索");
        public delegate void DeleWork();

        public delegate void DragMoveEvent();
        public delegate void NoArgsEvent();

        /// <summary>
        /// Starts empty and is replaced in the constructor; FormulaState reads it each time it
        /// builds a check icon.
        /// </summary>
        private string _CheckImagePath = "";
        /// <summary>
        /// The initializer does not run the FormulaState setter, so neither formula item has an
        /// icon until FormulaState is assigned.
        /// </summary>
        private bool _FormulaState = true;
        /// <summary>
        /// All of these events are raised with the null-conditional operator, so raising one that
        /// has no subscriber does nothing.
        /// </summary>
        public event FileMenuEvent FileEvent;
        /// <summary>
        /// Raised from three places: Edit menu clicks, the aggregator's copy/paste/delete event,
        /// and InvokeMeunEvent.
        /// </summary>
        public event EditMenuEvent EditEevnt;
        public event ViewMenuEvent ViewEvent;
        public event WindowMenuEvent WindowEvent;
        public event HelpMenuEvent HelpEvent;
        public event DeleWork FeedCommand;
        public event DeleWork HelpCommand;
        /// <summary>
        /// Raised both by a single click on the blank border and by every mouse move over the title
        /// while the left button is held.
        /// </summary>
        public event DragMoveEvent OnDragMoveEvent;
        public event NoArgsEvent OnSyncRecordEvent;
        public event NoArgsEvent OnSyncTestEvent;
        public event NoArgsEvent OnDataBackupEvent;
        public event DeleWork SurveyCommand;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the backup item declared in XAML out of the File menu. The Contains check makes a
        /// second call a no-op rather than a failed removal.
        /// </summary>
        private void UpdateBackupEntranceState()
        {
            if (fileMenuItem.Items.Contains(fileRecoverItem))
            {
                fileMenuItem.Items.Remove(fileRecoverItem);
            }
        }
        public TopMenuBar()
        {
            // Must run first, because the named elements used below are null until the XAML has
            // been loaded.
            InitializeComponent();
            UpdateBackupEntranceState();
            // Both subscriptions go to the shared aggregator singleton, so other parts of the
            // program can drive this bar without a direct reference to it.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.SyncRecordEnabledStatusUpdated>().Subscribe(OnSyncRecordEnabledStatusUpdated);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.CopyPasterDelEventParam>().Subscribe(OnPasteCopyDelClicked);
            mainTitleLabel.MouseMove += MainTitleLabel_MouseMove;
            mainTitleLabel.MouseLeftButtonUp += MainTitleLabel_MouseLeftButtonUp;
            blankBorder.MouseLeftButtonDown += BlankBorder_MouseLeftButtonDown;
            // Set here so that any later FormulaState assignment finds a real image path.
            CheckImagePath = $"/RensaTro;component/Resource/Img/pop_select_icon@2x.png";
            // The title and platform-dependent visibility are applied on Loaded instead of here.
            this.Loaded += TopMenuBar_Loaded;
        }

        /// <summary>
        /// Forwards edit commands published elsewhere to the same EditEevnt the menu raises. Unlike
        /// the menu path, no tracking event is recorded here.
        /// </summary>
        private void OnPasteCopyDelClicked(EditMenuType menuType)
        {
            EditEevnt?.Invoke(menuType);
        }

        private void OnSyncRecordEnabledStatusUpdated(bool opened)
        {
            // The aggregator may publish from a worker thread, so the change is marshalled
            // synchronously onto the UI thread. If Application.Current is null, the update is
            // skipped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // Both sync buttons are always shown or hidden together.
                if (opened)
                {
                    SyncRecordBorder.Visibility = Visibility.Visible;
                    SyncTestBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    SyncRecordBorder.Visibility = Visibility.Collapsed;
                    SyncTestBorder.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void BlankBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling to parent elements.
            e.Handled = true;
            // A double-click arrives as two events: the first has ClickCount 1 and requests a
            // drag, and the second has ClickCount 2 and raises WindowMenuType.Auto.
            if (e.ClickCount == 1)
            {
                OnDragMoveEvent?.Invoke();
            }
            else
            {
                WindowEvent?.Invoke(WindowMenuType.Auto);
            }
        }

        private void MainTitleLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Reads the global mouse state rather than the event args. Because this fires on every
            // move while the button is down, subscribers can receive many drag requests in a row.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                OnDragMoveEvent?.Invoke();
            }
        }

        private void MainTitleLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        private void TopMenuBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The tooltip shows the platform enum name, while the label text combines the
            // localized "Title" value with the edition. For example, a title "Map" and edition
            // "2.1" give "Map V2.1".
            mainTitleLabel.ToolTip = App.Platform.ToString();
            mainTitleLabel.Content = LanguageHelper.GetValue("Title") + " V" + Utils.GetEdition();
            // The non-Web platforms show the help menu and hide the feedback and shortcut buttons;
            // the Web platform does the reverse.
            if (MainWindow.CurrentPlatform != DataServicesPlatform.Web)
            {
                this.WpmuHelp.Visibility = Visibility.Visible;
                this.BtnFeedback.Visibility = Visibility.Collapsed;
                this.WpShortcutHelp.Visibility = Visibility.Collapsed;

            }
            else
            {
                this.WpmuHelp.Visibility = Visibility.Collapsed;
                this.BtnFeedback.Visibility = Visibility.Visible;
                this.WpShortcutHelp.Visibility = Visibility.Visible;
            }
            //是否展示快捷键小红点
            if (ConfigHelper.IsFirstOpenShortcutGuide())
            {
                // Both red dots are shown here, but each is hidden separately: the toolbar dot by
                // ShortcutKeyGuide_Click and the menu dot by the Help menu item.
                BdShortcutHelpRedDio.Visibility = Visibility.Visible;
                BdMenuItemShortcutHelpRedDio.Visibility = Visibility.Visible;
            }
            // Must stay after the generic title assignment, because it overwrites that title for
            // the Zentaren platform.
            if (MainWindow.CurrentPlatform == DataServicesPlatform.Zentaren)
            {
                mainTitleLabel.Content = LanguageHelper.GetValue("ZentarenBrainMap") + " V" + Utils.GetEdition();

            }
        }

        /// <summary>
        /// A plain property with no change notification. Changing it affects only icons built by
        /// later FormulaState assignments.
        /// </summary>
        public string CheckImagePath
        {
            get => _CheckImagePath;
            set => _CheckImagePath = value;
        }

        public bool FormulaState
        {
            get => _FormulaState;
            // The setter always rebuilds the icon, even when the value has not changed, so exactly
            // one of the two formula items shows the check after each assignment.
            set
            {
                _FormulaState = value;
                if (_FormulaState)
                {
                    // Each assignment creates a new Image and BitmapImage from the relative
                    // resource path instead of reusing one.
                    formulaOpenItem.Icon = new Image() { Source = new BitmapImage(new Uri(CheckImagePath, UriKind.Relative)) };

                    formulaCloseItem.Icon = null;
                }
                else
                {
                    formulaCloseItem.Icon = new Image() { Source = new BitmapImage(new Uri(CheckImagePath, UriKind.Relative)) };
                    formulaOpenItem.Icon = null;
                }
            }
        }

        private void FileMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            // Identifies the clicked entry by comparing sender with the named XAML items; a null
            // sender or any other item falls through and raises nothing.
            var item = sender as MenuItem;
            if (item == newVerticalMapMenuItem)
            {
                // Each File branch reports to the same three analytics sinks before raising
                // FileEvent.
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建思维导图");
                NetPowAnalysisManager.ReportPageLoad("新建思维导图");
                TrackManager.Instance.RecordEvent("其他", "画布新建思维导图", "顶部菜单-文件-新建思维导图");
                FileEvent?.Invoke(FileMenuType.VerticalMap);
            }
            else if (item == newFlowChartMenuItem)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建流程图");
                NetPowAnalysisManager.ReportPageLoad("新建流程图");
                TrackManager.Instance.RecordEvent("其他", "新建流程图", "顶部菜单-文件-新建流程图");
                FileEvent?.Invoke(FileMenuType.FlowChart);
            }
            else if (item == newFolderMapMenuItem)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建文件夹");
                NetPowAnalysisManager.ReportPageLoad("新建文件夹");
                TrackManager.Instance.RecordEvent("其他", "新建文件夹", "顶部菜单-文件-新建文件夹");
                FileEvent?.Invoke(FileMenuType.Folder);
            }
            else if (item == downloadMenuItem)
            {
                // PaymentSource is assigned before the event is raised, so it already holds this
                // value while Sync subscribers run.
                MindMap.PaymentSource = "同步云端";
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("同步云端");
                NetPowAnalysisManager.ReportPageLoad("同步云端");
                TrackManager.Instance.RecordEvent("其他", "画布下载导图", "顶部菜单-文件-同步到云端");
                FileEvent?.Invoke(FileMenuType.Sync);
            }
        }
        /// <summary>
        /// Lets other code raise an edit command directly, with no tracking recorded.
        /// </summary>
        public void InvokeMeunEvent(EditMenuType type)
        {
            EditEevnt?.Invoke(type);
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other menu handlers, this compares e.OriginalSource, the item where the
            // routed Click started, instead of sender.
            var item = e.OriginalSource as MenuItem;
            if (item == copyMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "复制节点", "顶部菜单-编辑-节点复制");
                EditEevnt?.Invoke(EditMenuType.Copy);
            }
            else if (item == clipMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "剪切节点", "顶部菜单-编辑-节点剪切");
                EditEevnt?.Invoke(EditMenuType.Cut);
            }
            else if (item == pasteMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "粘贴节点", "顶部菜单-编辑-节点粘贴");
                EditEevnt?.Invoke(EditMenuType.Paste);
            }
            else if (item == deleteMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "删除节点", "顶部菜单-编辑-节点删除");
                EditEevnt?.Invoke(EditMenuType.Delete);
            }
            else if (item == findMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "查找节点", "顶部菜单-编辑-节点查找");
                EditEevnt?.Invoke(EditMenuType.Search);
            }
            else if (item == formulaOpenItem)
            {
                TrackManager.Instance.RecordEvent("其他", "开启公式模式", "顶部菜单-编辑-开启公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaOpen);
            }
            else if (item == formulaCloseItem)
            {
                TrackManager.Instance.RecordEvent("其他", "关闭公式模式", "顶部菜单-编辑-关闭公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaClose);
            }
        }

        private void ViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Zoom commands are forwarded only after a tracking event is recorded; any other
            // sender does nothing.
            var item = sender as MenuItem;
            if (item == zoomOutMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "缩小画布", "顶部菜单-视图-缩小画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomOut);
            }
            else if (item == zoomInMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "放大画布", "顶部菜单-视图-放大画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomIn);
            }
        }

        private void WindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only the maximize and minimize items are matched here; WindowMenuType.Auto comes
            // from the blank-border double-click.
            var item = sender as MenuItem;
            if (item == maxmumMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "窗口最大化", "顶部菜单-窗口-窗口最大化");
                WindowEvent?.Invoke(WindowMenuType.Maxmum);
            }
            else if (item == minimumMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "窗口最小化", "顶部菜单-窗口-窗口最小化");
                WindowEvent?.Invoke(WindowMenuType.Minmum);
            }
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == helpMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "帮助页面", "顶部菜单-帮助-帮助页面");
                HelpEvent?.Invoke(HelpMenuType.Help);
                // Records that the shortcut guide was used and hides only the menu-item red dot;
                // the toolbar dot stays until ShortcutKeyGuide_Click runs.
                ConfigHelper.RecordUseShortcutGuide();
                BdMenuItemShortcutHelpRedDio.Visibility = Visibility.Collapsed;
            }
            else if (item == helpDocItem)
            {
                TrackManager.Instance.RecordEvent("其他", "帮助页面", "顶部菜单-帮助-入门指南");
                HelpEvent?.Invoke(HelpMenuType.HelpDoc);
            }
            else if (item == logMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "日志文件", "顶部菜单-帮助-日志文件");
                HelpEvent?.Invoke(HelpMenuType.Log);
            }
            else if (item == helpLatexMenuItem)
            {
                TrackManager.Instance.RecordEvent("其他", "公式指南", "顶部菜单-帮助-公式指南");
                HelpEvent?.Invoke(HelpMenuType.HelpLatex);
            }
            else if (item == logDataItem)
            {
                TrackManager.Instance.RecordEvent("其他", "数据文件", "顶部菜单-帮助-数据文件");
                HelpEvent?.Invoke(HelpMenuType.DataPath);
            }
            else if (item == miFeedback)
            {
                // The feedback, official-site, agreement and privacy branches reuse the same
                // tracking action name and differ only in their label.
                TrackManager.Instance.RecordEvent("其他", "数据文件", "顶部菜单-帮助-意见反馈");
                HelpEvent?.Invoke(HelpMenuType.Feedback);
            }
            else if ((item == miProductOfficial))
            {
                TrackManager.Instance.RecordEvent("其他", "数据文件", "顶部菜单-帮助-产品官网");
                HelpEvent?.Invoke(HelpMenuType.ProductOfficial);
            }
            else if ((item == miUserAgreement))
            {
                TrackManager.Instance.RecordEvent("其他", "数据文件", "顶部菜单-帮助-用户协议");
                HelpEvent?.Invoke(HelpMenuType.UserAgreement);
            }
            else if ((item == miPrivacyPolicy))
            {
                TrackManager.Instance.RecordEvent("其他", "数据文件", "顶部菜单-帮助-隐私政策");
                HelpEvent?.Invoke(HelpMenuType.PrivacyPolicy);
            }
        }

        private void SyncRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            // The sync buttons forward their clicks without recording tracking.
            OnSyncRecordEvent?.Invoke();
        }

        private void SyncTestBtn_Click(object sender, RoutedEventArgs e)
        {
            OnSyncTestEvent?.Invoke();
        }

        private void fileRecoverItem_Click(object sender, RoutedEventArgs e)
        {
            // Raises OnDataBackupEvent, the backup event.
            OnDataBackupEvent?.Invoke();
        }

        private void FeedBtn_Click(object sender, RoutedEventArgs e)
        {
            // The three toolbar commands record a tracking event and then raise their
            // parameterless event.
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

        private void miHelp_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Runs each time the submenu opens, so repeated opening reports repeated page loads.
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("首页-帮助");
            NetPowAnalysisManager.ReportPageLoad("首页-帮助");
        }

        private void MenuItemEdit_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("首页-编辑");
            NetPowAnalysisManager.ReportPageLoad("首页-编辑");
        }

        private void fileMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("首页-文件");
            NetPowAnalysisManager.ReportPageLoad("首页-文件");
        }

        private void BtnFeedback_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "数据文件", "意见反馈");
            // Raises the same Feedback help type as the Help menu's feedback item, with a
            // different tracking label.
            HelpEvent?.Invoke(HelpMenuType.Feedback);
        }

        private void ShortcutKeyGuide_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the Help menu path, this records no tracking event, and it hides the toolbar
            // red dot before recording guide use.
            HelpEvent?.Invoke(HelpMenuType.Help);
            BdShortcutHelpRedDio.Visibility = Visibility.Collapsed;
            ConfigHelper.RecordUseShortcutGuide();
        }

        private void ContactUs_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's result task is not awaited, so the tracking call runs immediately
            // rather than after the dialog closes.
            HandyControl.Controls.Dialog.Show<ContactUsView>("Main").GetResultAsync<bool>();
            TrackManager.Instance.RecordEvent("其他", "联系我们", "顶部菜单-微信公众号");
        }

        public enum FileMenuType
        {
            /// <summary>
            /// Values passed to FileEvent; this class raises only VerticalMap, FlowChart, Folder
            /// and Sync.
            /// </summary>
            VerticalMap,
            HorizontalMap,
            FlowChart,
            Folder,
            Sync,
            /// <summary>
            /// 树形图
            /// </summary>
            TreeMap
        }

        public enum EditMenuType
        {
            Copy,
            Clip,
            /// <summary>
            /// Cut and Search are aliases that share values with Clip and Find, giving Copy 0, Clip
            /// and Cut 1, Paste 2, Delete 3, Find and Search 4, FormulaOpen 5 and FormulaClose 6. A
            /// switch with case labels for both names of a pair will not compile.
            /// </summary>
            Cut = Clip,
            Paste,
            Delete,
            Find,
            Search = Find,
            FormulaOpen,
            FormulaClose,
        }

        public enum ViewMenuType
        {
            ZoomOut,
            ZoomIn,
        }

        public enum WindowMenuType
        {
            Maxmum,
            Minmum,
            /// <summary>
            /// Raised only by a double-click on the blank border.
            /// </summary>
            Auto,
        }

        public enum HelpMenuType
        {
            /// <summary>
            /// Each value matches one Help menu item or button; Help and Feedback are each raised
            /// from two places.
            /// </summary>
            Help,
            HelpDoc,
            Log,
            HelpLatex,
            DataPath,
            Feedback,
            ProductOfficial,
            UserAgreement,
            PrivacyPolicy,
        }
    }
}
