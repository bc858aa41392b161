/*
 * Provides a WPF print dialog for a mind map with two modes. Image mode renders the whole map, or
 * one node, to a bitmap preview and prints it through a PrintDialog as a single DrawingVisual
 * page. Text mode hands pagination, preview in docViewer and printing to MapPrintDocument.
 * Construction wires the events and fills the device, range, copies, page size and orientation
 * controls from one static PrintDialog, and content loads on Loaded, or on the map's first
 * MapChanged if it has no root yet. Each settings control writes into that dialog's ticket,
 * guarded by _IsEventEnable, and UpdatePageCount shows pages times copies.
 */
using HandyControl.Controls;
using HandyControl.Data;
using RensaTro.View.Controls;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.PrintScreenshot;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Clipboard = System.Windows.Forms.Clipboard;
using MessageBox = MM.UI.Commons.Tip.MindMessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace RensaTro.View.Print
{
    /// <summary>
    /// PrintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrintWindow : Window
    {
        #region three print mode
        /// <summary>
        /// Page name passed to every TrackManager call in this window, so all tracking from this
        /// screen is grouped under one label.
        /// </summary>
        private static string TAG = "打印";
        #endregion three print mode

        #region PrintPage config
        /// <summary>
        /// Static, so every PrintWindow in the process shares one PrintDialog: the queue, page
        /// range, copy count, size and orientation chosen in one window are what
        /// InitPrintWindowData reads back to seed the controls of the next one.
        /// </summary>
        private static PrintDialog printDialog = new PrintDialog();
        /// <summary>
        /// Used both to fill the device list and, when the selection changes, to enumerate the
        /// queues again and resolve the chosen name back to a PrintQueue.
        /// </summary>
        private PrintServer printServer;
        /// <summary>
        /// Media sizes reported by the current queue, refreshed by UpdatePageSizeList;
        /// CbPageSize_SelectionChanged searches it for the PageMediaSize matching the chosen
        /// display text.
        /// </summary>
        private List<PageMediaSize> allPageSizeList;
        /// <summary>
        /// The combo box shows only the localized values, so a selection is mapped back to its enum
        /// key by searching for the text; this needs the three texts to be distinct.
        /// </summary>
        private Dictionary<PageRangeSelection, string> printRangeDictionatry;//打印页码范围
        /// <summary>
        /// Same value-to-key scheme as the range map: cbLayout lists the texts and
        /// CbLayout_SelectionChanged finds the orientation whose text matches.
        /// </summary>
        private Dictionary<PageOrientation, string> printOrientation;//横向&纵向打印
        #endregion

        #region 内容的临时变量
        /// <summary>
        /// May be null; _InitPrintWindow and PrintWindow_Loaded both check it before use.
        /// </summary>
        MindMap _map;//打印的思维导图
        /// <summary>
        /// Set only by the single-node constructor; ImageModePrint replaces it with the map's root
        /// whenever it has to render the whole map because no bitmap exists yet.
        /// </summary>
        MindBaseNode _printNode = null;
        /// <summary>
        /// 文本模式，包含的页内容
        /// </summary>
        private int textPageCount = 0;
        private List<DocumentPage> _textPages;
        /// <summary>
        /// 图片模式，包含的图
        /// </summary>
        private BitmapSource _bitmap = null;
        /// <summary>
        /// 文档模式打印配置
        /// </summary>
        private System.Drawing.Printing.PrintDocument _printDoc;
        #endregion

        #region 标记当前打印模式
        /// <summary>
        /// Starts in image mode; TextModeBtn_Click and ImageModeBtn_Click switch it, and
        /// PrintBtn_Click chooses the print path from it.
        /// </summary>
        private PrintModel currPrintModel = PrintModel.MindMap;
        /// <summary>
        /// Only the single-node constructor assigns this; the whole-map constructor leaves it at
        /// the enum's default value.
        /// </summary>
        private PrintNode currPrintNode;
        #endregion

        #region PageSize  键值对
        /// <summary>
        /// Only media sizes that have an entry here are offered in cbPageSize, whatever else the
        /// printer supports.
        /// </summary>
        private Dictionary<PageMediaSizeName, string> pageSizeDictionary;
        #endregion

        #region 文档模式打印模式对象
        /// <summary>
        /// Owns text-mode work: loading the map's text, paginating it into the viewer, reporting
        /// progress and printing.
        /// </summary>
        private MapPrintDocument mapDocument;
        #endregion

        #region 预览区域配置
        //预览时，页面间隔设为20
        private double viewPageGap = 20;
        #endregion

        #region 初始化限制区域
        /// <summary>
        /// 事件开放时间限制变量
        /// </summary>
        private bool _IsEventEnable = false;
        #endregion

        #region 执行打印时的提示框
        /// <summary>
        /// 打印时显示的提示信息
        /// </summary>
        private Window notice;
        #endregion

        #region 初始化内容方法

        /// <summary>
        /// Whole-map entry point; unlike the single-node constructor it also makes the main window
        /// this window's owner.
        /// </summary>
        public PrintWindow(MindMap map)
        {
            InitializeComponent();

            UIUtil.SetOwnerToMainWindow(this);

            _map = map;
            _InitPrintWindow();
        }
        /// <summary>
        /// Single-node entry point: the modes are set before _InitPrintWindow runs, and
        /// configViewWithPrintMode afterwards switches the layout to the single-image preview with
        /// the size, layout and range controls collapsed.
        /// </summary>
        public PrintWindow(MindMap map, MindBaseNode printNode)
        {
            InitializeComponent();

            _map = map;
            _printNode = printNode;
            currPrintModel = PrintModel.MindMap;
            currPrintNode = PrintNode.SingleNode;

            _InitPrintWindow();
            configViewWithPrintMode();
        }
        private void _InitPrintWindow()
        {
            // Clearing the selection first keeps selection state out of the rendered image; the
            // document below is still created when the map is null.
            if (_map != null)
            {
                _map.UnselectAll();
            }
            // The document is created before the subscriptions below because they attach to its
            // events.
            mapDocument = new MapPrintDocument(_map);

            //设置事件注册
            Loaded += PrintWindow_Loaded;
            // Closing, a mouse press anywhere and moving the window are all hooked so a visible
            // balloon tip can be dismissed.
            this.Closing += PrintWindow_Closing;
            MouseDown += PrintWindow_MouseDown;
            MouseLeftButtonDown += PrintWindow_MouseLeftButtonDown;
            // MapPrintDocument reports printing start, loading overlay changes and progress text
            // through these three events.
            mapDocument.PrintStateChanged += ChangePrintStateHandler;
            mapDocument.LoadingVisibleChanged += LoadingVisiableChangeHandle;

            mapDocument.UpdateProgress += UpdateProcessHandler;

            //预览变量初始化
            this.PrintImageList.Visibility = Visibility.Hidden;
            // Default preview is the document viewer; configViewWithPrintMode or the mode buttons
            // switch it later.
            this.docViewer.Visibility = Visibility.Visible;

            LocationChanged += PrintWindow_LocationChanged;

            _textPages = new List<DocumentPage>();
            // Must exist before InitPrintWindowData, which enumerates its queues.
            printServer = new LocalPrintServer();
            // The size map has to be filled before InitPrintWindowData, because UpdatePageSizeList
            // filters the printer's sizes through it.
            pageSizeDictionary = new Dictionary<PageMediaSizeName, string>();
            this.InitPageSizeDic();
            this.InitPrintWindowData();

            // A second pair of handlers used only for page enter and exit tracking under TAG.
            this.Loaded += this.MainWindow_Loaded;
            this.Closed += this.MainWindow_Closed;
        }

        #endregion 初始化内容方法
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageEnter(TAG);
        }

        void MainWindow_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.PageExist(TAG);
        }
        /// <summary>
        /// 生成打印操作时的提示信息
        /// </summary>
        /// <param name="info"></param>
        private Window MindMap_NoticeInfoShow_New(string info, string message)
        {
            // The notice is centred on the window horizontally and placed 50 units below its top:
            // with the window's top-left at screen (100,200), width 800 and a 300×100 notice, p is
            // (500,250), so Left = 350 and Top = 250 − 50 + 50 = 250.
            Window notify = MindMessageNotice.ShowInfo(info, message);
            Point p = this.PointToScreen(new System.Windows.Point(this.ActualWidth / 2, notify.Height / 2));
            notify.Left = p.X - notify.Width / 2;
            notify.Top = p.Y - notify.Height / 2 + 50;

            return notify;
        }
        private void InitPageSizeDic()
        {
            // Each display text is distinct (the JIS B sizes carry a suffix), which the reverse
            // lookup in CbPageSize_SelectionChanged needs.
            pageSizeDictionary.Add(PageMediaSizeName.ISOA3, "A3");
            pageSizeDictionary.Add(PageMediaSizeName.ISOA4, "A4");
            pageSizeDictionary.Add(PageMediaSizeName.ISOA5, "A5");
            pageSizeDictionary.Add(PageMediaSizeName.ISOB2, "B2");
            pageSizeDictionary.Add(PageMediaSizeName.ISOB3, "B3");
            pageSizeDictionary.Add(PageMediaSizeName.ISOB4, "B4");
            pageSizeDictionary.Add(PageMediaSizeName.JISB3, "B3(JIS)");
            pageSizeDictionary.Add(PageMediaSizeName.JISB4, "B4(JIS)");
            pageSizeDictionary.Add(PageMediaSizeName.JISB5, "B5(JIS)");
        }
        private void InitPrintWindowData()
        {
            // Off while the combo boxes and number boxes are filled, so their change handlers
            // return at once instead of writing back into printDialog; set on again at the end.
            _IsEventEnable = false;

            printRangeDictionatry = new Dictionary<PageRangeSelection, string>();
            printOrientation = new Dictionary<PageOrientation, string>();

            //初始化打印设备 若没有打印设备，则提示
            PrintQueueCollection queueList = printServer.GetPrintQueues();
            // With no queues the device list stays empty and the dialog's queue is not shown.
            if (queueList.Any())
            {
                cbDevice.ItemsSource = queueList.ToList().ConvertAll(p => p.Name);

                // Selects the queue the shared dialog currently targets, which is the one a
                // previous window chose if there was one.
                cbDevice.SelectedItem = printDialog.PrintQueue.Name;
            }
            //初始化范围
            //命名都已经本地化好
            printRangeDictionatry.Add(PageRangeSelection.AllPages, LanguageHelper.GetValue("PrintAllPages"));
            printRangeDictionatry.Add(PageRangeSelection.CurrentPage, LanguageHelper.GetValue("PrintCurrentPage"));
            printRangeDictionatry.Add(PageRangeSelection.UserPages, LanguageHelper.GetValue("PrintCustomRange"));
            cbRange.ItemsSource = printRangeDictionatry.ToList().ConvertAll(p => p.Value);

            //打印范围
            PageRangeSelection pRS = printDialog.PageRangeSelection;
            // Shows the range last chosen in the shared dialog, so reopening the window keeps it.
            cbRange.SelectedItem = printRangeDictionatry[pRS];

            if (pRS == PageRangeSelection.UserPages)
            {
                this.stackFromTo.Visibility = Visibility.Visible;
                // From and to are seeded from the shared dialog's stored range only when a custom
                // range was chosen.
                this.pageFrom.Value = (double)printDialog.PageRange.PageFrom;
                this.pageTo.Value = (double)printDialog.PageRange.PageTo;
            }
            else
            {
                this.stackFromTo.Visibility = Visibility.Collapsed;
            }

            // A ticket with no copy count puts 0 into the copies box.
            int copyCount = printDialog.PrintTicket.CopyCount ?? 0;  // 将 CopyCount 转换为 int
            this.printCopies.Value = copyCount;

            //初始化页面大小
            UpdatePageSizeList();

            //////初始化方向
            printOrientation.Add(PageOrientation.Landscape, LanguageHelper.GetValue("HorizontalPrint"));
            printOrientation.Add(PageOrientation.Portrait, LanguageHelper.GetValue("VerticalPrint"));

            cbLayout.ItemsSource = printOrientation.ToList().ConvertAll(p => p.Value);
            // Orientation is preselected only when the ticket carries one; otherwise cbLayout
            // starts with no selection.
            PageOrientation? pageO = printDialog.PrintTicket.PageOrientation;
            if (pageO != null)
            {
                cbLayout.SelectedItem = printOrientation[(PageOrientation)pageO];
            }
            _IsEventEnable = true;
        }
        private void UpdateProcessHandler(string info)
        {
            // Shows the progress text raised by mapDocument inside the loading overlay.
            loadingInfo.Text = info;
        }
        private void LoadingVisiableChangeHandle(bool visible)
        {
            // Runs the change through Dispatcher.Invoke so coverBorder is updated on the thread
            // that owns it, whichever thread raises the event.
            this.Dispatcher.Invoke(() =>
            {
                if (visible)
                {
                    coverBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    coverBorder.Visibility = System.Windows.Visibility.Hidden;
                }
            });
        }
        /// <summary>
        /// Sets which preview and which setting panels are visible from currPrintNode first, then
        /// currPrintModel.
        /// </summary>
        private void configViewWithPrintMode()
        {
            if (currPrintNode == PrintNode.SingleNode)
            {
                this.PrintImageList.Visibility = Visibility.Hidden;
                this.docViewer.Visibility = Visibility.Hidden;

                this.PrintImageListGrid.Visibility = System.Windows.Visibility.Hidden;

                this.topPanel.Visibility = Visibility.Hidden;
                this.SingleImagePrintGrid.Visibility = Visibility.Visible;
                this.singlePrintLabel.Visibility = Visibility.Visible;

                // A single node prints as one image, so page size, layout and range settings are
                // collapsed.
                this.gridPageSize.Visibility = Visibility.Collapsed;
                this.gridLayout.Visibility = Visibility.Collapsed;
                this.stackRange.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Only Text and MindMap have a case; any other value leaves visibility as it is.
                switch (currPrintModel)
                {
                    case PrintModel.Text:
                        this.PrintImageList.Visibility = Visibility.Hidden;
                        this.docViewer.Visibility = Visibility.Visible;

                        this.PrintImageListGrid.Visibility = System.Windows.Visibility.Visible;

                        this.topPanel.Visibility = Visibility.Visible;
                        this.SingleImagePrintGrid.Visibility = Visibility.Hidden;
                        this.singlePrintLabel.Visibility = Visibility.Hidden;
                        break;
                    case PrintModel.MindMap:
                        this.PrintImageList.Visibility = Visibility.Visible;
                        this.docViewer.Visibility = Visibility.Hidden;

                        this.PrintImageListGrid.Visibility = System.Windows.Visibility.Visible;

                        this.topPanel.Visibility = Visibility.Visible;
                        this.SingleImagePrintGrid.Visibility = Visibility.Hidden;
                        this.singlePrintLabel.Visibility = Visibility.Hidden;
                        break;
                }
            }
        }

        #region 窗体事件注册
        private void PrintWindow_Closing(object sender, CancelEventArgs e)
        {
            // The balloon is a shared WinForms form obtained from BalloonTip, closed here so it
            // does not outlive the window.
            if (_tipShow)
            {
                var balloon = (System.Windows.Forms.Form)BalloonTip.GetInstace();
                balloon.Close();
                _tipShow = false;
            }
        }
        private void PrintWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_tipShow)
            {
                var balloon = (System.Windows.Forms.Form)BalloonTip.GetInstace();
                balloon.Close();
                _tipShow = false;
            }
        }
        private void ChangePrintStateHandler(bool visible)
        {
            this.Dispatcher.Invoke(() =>
            {
                // At most one notice is created; a false value does nothing here, and the notice
                // stays until OnClosed closes it.
                if (visible && notice == null)
                {
                    notice = MindMap_NoticeInfoShow_New("", LanguageHelper.GetValue("PrintingWait"));
                    notice.Show();
                }
            });
        }
        /// <summary>
        /// 打印窗口关闭时，关闭打印等待通知
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Closes the "printing, please wait" notice together with the window, since it is a
            // separate top-level window.
            if (notice != null)
            {
                notice.Close();
            }

            base.OnClosed(e);
        }
        private void PrintWindow_LocationChanged(object sender, EventArgs e)
        {
            if (_tipShow)
            {

            }
        }

        private bool _tipShow = false;
        #endregion 窗口事件注册

        #region 窗口事件
        private void PrintWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The rectangle is built from titleGrid's size only, so it starts at (0,0) in window
            // coordinates; a press inside that area drags the window.
            var pt = e.GetPosition(this);
            Rect titleRect = new Rect(titleGrid.RenderSize);
            if (titleRect.Contains(pt))
            {
                this.DragMove();
            }
        }

        #endregion 窗口事件

        #region 执行页面载入方法
        /// <summary>
        ///控制面板设置体布置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PrintWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A map without a root has no content yet: the handler is removed and then added so
            // repeated Loaded events never subscribe it twice, and loading waits for MapChanged.
            if (_map == null) return;
            if (_map.RootNode == null)
            {
                _map.MapChanged -= _map_MapChanged;
                _map.MapChanged += _map_MapChanged;
                return;
            }
            // Deferred through the dispatcher so content is built after the Loaded handling
            // finishes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitialData();
            }));
        }

        private void _map_MapChanged(ELLEDEX.Business.Model.Map.MapModel mapModel)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitialData();
                // Unsubscribed after the first change, so later map edits do not reload the
                // preview.
                this._map.MapChanged -= _map_MapChanged;

            }));
        }

        private void InitialData()
        {
            try
            {
                // Single-node path: renders the stored node once, shows it and reports one page.
                if (currPrintNode == PrintNode.SingleNode)
                {
                    // Nothing is paginated here, so the loading overlay is collapsed straight
                    // away.
                    this.coverBorder.Visibility = Visibility.Collapsed;
                    if (this._map == null || this._printNode == null)
                    {
                        MessageBox.ShowError(LanguageHelper.GetValue("PrintParameterError"));
                        return;
                    }
                    var img = this._map.GetImageFromNode(this._printNode);
                    if (img != null)
                    {
                        _bitmap = img;
                        singleImageView.Source = img;
                    }
                    else
                    {
                        MessageBox.ShowError(LanguageHelper.GetValue("FailedLoadPrintContent"));
                    }

                    if (_bitmap != null)
                    {
                        // One bitmap is one page; the ticket's copy count is synced with the
                        // copies box so the printed copies match what is shown.
                        textPageCount = 1;
                        // The ticket's copy count follows the copies box.
                        printDialog.PrintTicket.CopyCount = (int)printCopies.Value;

                        this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), textPageCount);
                    }
                    else
                    {
                        this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), 0);
                    }
                }
                else
                {

                    // Resetting textPageCount to 0 is what makes TextModeBtn_Click paginate again;
                    // this is how a page size or orientation change reloads text mode.
                    if (currPrintModel == PrintModel.Text)
                    {
                        textPageCount = 0;
                        TextModeBtn_Click(this, null);
                        return;
                    }
                    // Image mode prints a fixed image, so the size, layout and range panels are
                    // hidden.
                    this.gridPageSize.Visibility = Visibility.Collapsed;
                    this.gridLayout.Visibility = Visibility.Collapsed;
                    this.stackRange.Visibility = Visibility.Collapsed;

                    // Uses the cached bitmap if one exists, so a reload from a size or layout
                    // change does not render the map again.
                    this.ImageModePrint();
                    if (_bitmap != null)
                    {
                        this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), 1);
                    }
                    else
                    {
                        this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the overlay is hidden so the window is not
                // left blocked.
                this.coverBorder.Visibility = Visibility.Hidden;
                Logger.LogException("打印出错", ex);
            }
        }
        /// <summary>
        /// 执行图片打印，延用到导图导出图片的功能
        /// </summary>
        private void ImageModePrint()
        {
            // The bitmap is built only when none is cached, from the map's root; the single-node
            // bitmap from InitialData is reused as it is.
            if (_map == null) return;
            if (_bitmap == null)
            {
                _printNode = _map.RootNode;
                if (_printNode == null)
                {
                    MessageBox.ShowError(LanguageHelper.GetValue("PrintParameterError"));
                }
                else//生成打印的截图
                {
                    var img = _map.GetImageFromNode(_printNode);
                    if (img != null)
                    {
                        _bitmap = img;
                    }
                    else
                    {
                        MessageBox.ShowError(LanguageHelper.GetValue("FailedLoadPrintContent"));
                    }
                }
            }
            // Assigned even when null, which leaves the preview empty after a failed render.
            singleImageView.Source = _bitmap;
            SingleImagePrintGrid.Visibility = Visibility.Visible;
            docViewer.Visibility = Visibility.Hidden;
        }

        #endregion 执行页面载入方法

        #region 图形打印扩展区域
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Runs on user click and from InitialData; textPageCount of 0 means the document has not
        /// been paginated for the current settings.
        /// </summary>
        private async void TextModeBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "文本模式");
            currPrintModel = PrintModel.Text;
            //切换界面
            this.PrintImageList.Visibility = Visibility.Hidden;
            this.SingleImagePrintGrid.Visibility = Visibility.Collapsed;
            this.docViewer.Visibility = Visibility.Visible;

            if (textPageCount == 0)
            {
                // Gives the document the shared dialog, so pagination uses the ticket's current
                // size and orientation.
                mapDocument.InitPrintDoc(printDialog);

                //显示loading
                this.coverBorder.Visibility = Visibility.Visible;

                if (_map == null) return;
                // Text is loaded from the root node even when the window was opened for a single
                // node.
                await mapDocument.LoadTextModeData(this, _map.RootNode);

                //调整显示比例
                double pagewidth = mapDocument.PageSize.Width;
                // Zooms out only when a page plus the gap does not fit: a 600-wide viewport with a
                // 794-wide page gives 600 / 814 ≈ 0.737, so Zoom becomes about 73.7 percent; a
                // wider viewport keeps the current zoom.
                if (docViewer.ViewportWidth < (pagewidth + viewPageGap))
                {
                    double zoom = (docViewer.ViewportWidth) / (pagewidth + viewPageGap);
                    docViewer.Zoom = zoom * 100;
                }

                //应该执行更新
                textPageCount = mapDocument.LoadXps(docViewer);


                // The count shown is the number of pages loaded into the viewer, before copies are
                // applied.
                this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), textPageCount);
            }
            // Text mode is the only mode where size, layout and range affect output, so their
            // panels are shown.
            this.gridPageSize.Visibility = Visibility.Visible;
            this.gridLayout.Visibility = Visibility.Visible;
            this.stackRange.Visibility = Visibility.Visible;
        }

        private void ImageModeBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "图形模式");

            // Switching to image mode keeps textPageCount, so returning to text mode reuses the
            // earlier pagination unless a setting change reset it.
            currPrintModel = PrintModel.MindMap;

            this.ImageModePrint();

            this.gridPageSize.Visibility = Visibility.Collapsed;
            this.gridLayout.Visibility = Visibility.Collapsed;
            this.stackRange.Visibility = Visibility.Collapsed;

            if (_bitmap != null)
            {
                this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), 1);
            }
            else
            {
                this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), 0);
            }
        }

        /// <summary>
        /// A double click on a button whose content is an Image holding a BitmapSource opens that
        /// bitmap in an ImageBrowser window; other senders are ignored.
        /// </summary>
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //打开图库控件
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Content is Image)
                {
                    Image img = btn.Content as Image;
                    if (img.Source is BitmapSource)
                    {
                        var s = new ImageBrowser(img.Source as BitmapSource);
                        s.Show();
                    }
                }
            }
        }
        #endregion 图形打印扩展区域
        #region 执行打印
        /// <summary>
        /// Dispatches on currPrintModel; either successful branch sets DialogResult, which closes
        /// the window when it was opened with ShowDialog.
        /// </summary>
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "打印");

            try
            {
                switch (currPrintModel)
                {
                    case PrintModel.Text:
                        TrackManager.Instance.RecordPrintText(this.GetType().Name);
                        //修改当前打印页指针值
                        if (printDialog.PageRangeSelection == PageRangeSelection.CurrentPage)
                        {
                            // For "current page" the viewer's current page number becomes a
                            // one-page range, e.g. page 3 gives PageRange(3, 3).
                            int pageNum = this.docViewer.MasterPageNumber;
                            printDialog.PageRange = new PageRange(pageNum, pageNum);
                        }
                        //执行文字打印
                        this.mapDocument.PrintDocument(printDialog);
                        this.DialogResult = true;
                        break;
                    case PrintModel.MindMap:
                        TrackManager.Instance.RecordPrintPng(this.GetType().Name);
                        // Image mode needs the preview bitmap; without it the click does nothing.
                        if (_bitmap == null) return;
                        //执行图片打印
                        List<DrawingVisual> pages = null;
                        MindBaseNode printNode = null;
                        // The chosen node only serves the null check; the visual is built from
                        // _printNode, which ImageModePrint sets to the root whenever it renders
                        // the whole map.
                        if (currPrintNode == PrintNode.SingleNode)
                        {
                            printNode = _printNode;
                        }
                        else
                        {
                            printNode = _map.RootNode;
                        }
                        if (printNode != null)
                        {
                            var singleNodeImage = _map.GetVisualFromNode(this._printNode);
                            pages = new List<DrawingVisual>();
                            pages.Add(singleNodeImage);
                        }
                        else
                        {
                            MessageBox.ShowError(LanguageHelper.GetValue("NothingToPrint"));
                            return;
                        }
                        // The single visual is wrapped in a paginator so the dialog prints it as
                        // one document page.
                        MindDocumentPaginator printContent = new MindDocumentPaginator(pages);

                        // The export file name becomes the print job name with every dot turned
                        // into an underscore, e.g. "a.b" becomes "a_b".
                        string exportDefaultName = _map.MapModel.ExportFileName();
                        exportDefaultName = exportDefaultName.Replace(".", "_");
                        printDialog.PrintDocument(printContent, exportDefaultName);
                        this.DialogResult = true;

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure is tracked, logged and reported to the user, and the window stays
                // open.
                TrackManager.Instance.PageButton(TAG, "打印失败");
                Logger.LogException("打印失败", ex);
                MessageBox.ShowError(LanguageHelper.GetValue("PrintError"));
            }
        }
        #endregion 执行打印

        #region 打印界面
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void setPrintCount(int count)
        {
            // Writes straight into the first TextBox found inside the copies control.
            var text = this.GetChildObject<TextBox>(printCopies) as TextBox;
            if (text != null)
            {
                text.Text = count.ToString();
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its subtree is
        /// searched, and the first match wins; null is returned when nothing matches.
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;

            T grandChild = default(T);

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    return (T)child;
                }

                grandChild = GetChildObject<T>(child);
                if (grandChild != null)
                    return grandChild;
            }

            return null;
        }
        private void printCounter_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            // Ignored while InitPrintWindowData is still filling the controls.
            if (_IsEventEnable == false) return;
            if (printDialog == null) return;
            //打印页份数
            int count = (int)printCopies.Value;
            printDialog.PrintTicket.CopyCount = count;
            UpdatePageCount();
        }
        private void CbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsEventEnable == false) return;
            // Queues are enumerated again so the chosen name is resolved against the current
            // printer list.
            string str = cbDevice.SelectedItem.ToString();
            if (string.IsNullOrEmpty(str)) return;

            PrintQueueCollection queueList = printServer.GetPrintQueues();

            if (queueList.Any())
            {
                var list = queueList.Where(s => s.Name == str);
                if (list != null)
                {
                    // A single name match is used directly; with zero or several matches the combo
                    // box index is used, which relies on GetPrintQueues returning queues in the
                    // same order as when the list was filled.
                    if (list.Count() == 1)
                    {
                        printDialog.PrintQueue = list.FirstOrDefault();
                    }
                    else
                    {
                        int index = this.cbDevice.SelectedIndex;

                        if (index < queueList.Count())
                        {
                            printDialog.PrintQueue = queueList.ElementAt(index);
                        }
                    }

                    // Printers support different media, so the size list is rebuilt for the new
                    // queue.
                    UpdatePageSizeList();
                }
            }
            UpdatePageCount();

        }
        /// <summary>
        /// Lists the sizes the queue supports that also have a display name here, in the order the
        /// printer reports them, then preselects the ticket's current size if it is one of them.
        /// </summary>
        private void UpdatePageSizeList()
        {
            if (printDialog.PrintQueue == null) return;
            allPageSizeList = printDialog.PrintQueue.GetPrintCapabilities().PageMediaSizeCapability.ToList();
            var curMediaSize = printDialog.PrintTicket.PageMediaSize;

            List<string> pages = new List<string>();
            if (allPageSizeList.Any())
            {
                allPageSizeList.ForEach(p =>
                {
                    if (p.PageMediaSizeName != null)
                    {
                        var pageName = (PageMediaSizeName)p.PageMediaSizeName;
                        if (pageSizeDictionary.ContainsKey(pageName))
                        {
                            pages.Add(pageSizeDictionary[pageName]);
                        }
                    }
                });
            }
            this.cbPageSize.ItemsSource = pages;
            var pageName1 = curMediaSize?.PageMediaSizeName;
            if (pageName1.HasValue && pageSizeDictionary.ContainsKey(pageName1.Value))
            {
                cbPageSize.SelectedItem = pageSizeDictionary[pageName1.Value];
            }
        }
        private void CbRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsEventEnable == false) return;
            string str = cbRange.SelectedItem.ToString();
            if (string.IsNullOrEmpty(str)) return;
            // The selected text is mapped back to its key; if no entry matches, the key is the
            // enum's default value.
            PageRangeSelection pageS = printRangeDictionatry.FirstOrDefault(n => n.Value == str).Key;

            printDialog.PageRangeSelection = pageS;

            if (pageS == PageRangeSelection.UserPages)
            {
                // A custom range enables user page ranges, disables current-page printing and
                // shows the from/to boxes.
                printDialog.UserPageRangeEnabled = true;
                printDialog.CurrentPageEnabled = false;
                this.stackFromTo.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                 printDialog.UserPageRangeEnabled = false;
                //当前页码如果是图片模式，保持默认值
                if (pageS == PageRangeSelection.CurrentPage)
                {
                    // The current-page flag is enabled only when that choice is selected; both
                    // other choices keep it off.
                    printDialog.CurrentPageEnabled = true;
                }
                else
                {
                    printDialog.CurrentPageEnabled = false;
                }
                this.stackFromTo.Visibility = System.Windows.Visibility.Collapsed;
            }
            UpdatePageCount();
        }
        private void PageFrom_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            if (_IsEventEnable == false) return;
            this.UpdatePageRange();
        }
        private void PageTo_ValueChanged(object sender, FunctionEventArgs<double> e)
        {
            if (_IsEventEnable == false) return;
            this.UpdatePageRange();
        }

        /// <summary>
        /// Keeps the range ordered by raising "to" to "from": from 5 and to 3 becomes PageRange(5,
        /// 5). The inner TextBox is written as well as Value; if that assignment raises
        /// PageTo_ValueChanged, the nested call finds start equal to end and does not clamp again.
        /// </summary>
        private void UpdatePageRange()
        {
            double start = this.pageFrom.Value;
            double end = this.pageTo.Value;
            if (start > end)
            {
                end = start;
                SetNumControl(this.pageTo, (int)end);
                this.pageTo.Value = end;
            }
            // Values are truncated to whole page numbers.
            printDialog.PageRange = new PageRange((int)start, (int)end);
            UpdatePageCount();
        }
        /// <summary>
        /// Puts the text straight into the control's first inner TextBox, so the visible digits
        /// match the value being set.
        /// </summary>
        public void SetNumControl(NumericUpDown control, int value)
        {
            VisualTreeHelper.GetChildrenCount(control);

            var list = GetChildObjects<TextBox>(control);
            if (list.Any())
            {
                list.First().Text = value.ToString();
            }

            return;
        }
        /// <summary>
        /// Collects every descendant of type T in depth-first pre-order; a node that matches is
        /// still searched further, so nested matches are included.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;

            List<T> childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    childList.Add((T)child);
                }

                childList.AddRange(GetChildObjects<T>(child));
            }

            return childList;
        }
        /// <summary>
        /// Total = pages in range × copies: a custom range 2–5 with 3 copies gives (5 − 2 + 1) × 3
        /// = 12; "all pages" uses textPageCount, which in image mode is 0 or 1.
        /// </summary>
        public void UpdatePageCount()
        {

            int sum = 0;
            if (printDialog == null) return;

            int copyCount = (int)printCopies.Value;
            PageRangeSelection pSel = printDialog.PageRangeSelection;
            switch (pSel)
            {
                case PageRangeSelection.UserPages:
                    sum = printDialog.PageRange.PageTo - printDialog.PageRange.PageFrom + 1;
                    break;
                case PageRangeSelection.CurrentPage:
                    sum = 1;
                    break;
                default:
                    sum = textPageCount;
                    break;
            }
            sum *= copyCount;
            this.pageCounter.Text = string.Format(LanguageHelper.GetValue("PrintTotalPage"), sum);
        }
        /// <summary>
        /// 解决因为切换导致页面跳转后一直预览当前最大页数内容
        /// </summary>
        private void ReSetPageRange()
        {
            // Puts range and copies back to 1 and selects the first range entry; each control's
            // TextBox is written as well as its value so the visible text agrees.
            int start = 1;
            int end = 1;
            this.pageFrom.Value = start;
            this.pageTo.Value = end;
            SetNumControl(this.pageFrom, start);
            SetNumControl(this.pageTo, end);
            SetNumControl(this.printCopies, 1);
            this.printCopies.Value = 1;
            this.cbRange.SelectedIndex = 0;
            // The dialog's stored range is reset too, so a later custom range starts from page 1.
            printDialog.PageRange = new PageRange(start, end);
        }
        private void CbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsEventEnable == false) return;
            // The reverse lookup needs a non-empty selected text; an empty selection, as after the
            // list is replaced, does nothing.
            string str = cbPageSize.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(str)) return;
            //初始化页面偏移量
            ReSetPageRange();
            // Display text → size name → the first matching capability entry from the current
            // printer, which then becomes the ticket's media size.
            var pageSizePair = pageSizeDictionary.FirstOrDefault(s => s.Value == str);

            // FindAll returns a list that may be empty, in which case the first entry taken below
            // is null.
            var pageSizeList = allPageSizeList.FindAll(s => s.PageMediaSizeName == pageSizePair.Key);

            if (pageSizeList != null)
            {
                var p = pageSizeList.FirstOrDefault();
                printDialog.PrintTicket.PageMediaSize = p;
                // Reload is deferred through the dispatcher; in text mode InitialData resets
                // textPageCount, so the document is paginated again with the new size.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.InitialData();
                }));
            }
            // Runs before the deferred reload, so it shows the old page count; the reload writes
            // the new total once pagination finishes.
            UpdatePageCount();
        }
        /// <summary>
        /// Same sequence as a page size change: reset the range, store the orientation on the
        /// ticket, reload later, show the interim count.
        /// </summary>
        private void CbLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsEventEnable == false) return;
            string str = cbLayout.SelectedItem.ToString();
            if (string.IsNullOrEmpty(str)) return;
            //初始化页面偏移量
            ReSetPageRange();
            // Orientation is found by matching its localized text; with no match the key is the
            // enum's default value.
            var printOri = printOrientation.FirstOrDefault(v => v.Value == str).Key;
            printDialog.PrintTicket.PageOrientation = printOri;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitialData();
            }));
            UpdatePageCount();
        }

        /// <summary>
        /// 定制打印界面
        /// 打印界面针对鼠标滚动不作处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks the wheel event handled so handlers later in the route do not act on it.
            e.Handled = true;
        }
        #endregion
    }
}
