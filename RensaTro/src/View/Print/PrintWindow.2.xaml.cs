/*
 * Previews a mind map for printing and sends it to a printer in one of two modes: a picture of a
 * node's branch rendered to a bitmap, or a text layout built by MapPrintDocument and shown in a
 * document viewer. One static PrintDialog holds the chosen queue, print ticket and page range. The
 * device, range, copies, paper and orientation controls write into that dialog, and
 * UpdatePageCount recomputes the shown page total from it. While the option lists are filled,
 * _IsEventEnable is off, so the selection handlers ignore those changes. On Loaded, initialData
 * builds the preview, first waiting for MapChanged if the map has no root node yet, and
 * PrintBtn_Click prints along the path chosen by currPrintModel.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.MapLibrary.PrintScreenshot;
using ELLEDEX.MapLibrary.Windows;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using RensaTro.View.Controls;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Controls = System.Windows.Controls;
using Media = System.Windows.Media;

namespace RensaTro.View.Print
{
    /// <summary>
    /// PrintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrintWindow : Window
    {
        /// <summary>
        /// Map that images and text are produced from; it may be null, and _InitPrintWindow,
        /// ImageModePrint and TextModeBtn_Click check for that before using it.
        /// </summary>
        private MindMap _map;

        /// <summary>
        /// Node whose branch is printed in picture mode; when no bitmap exists yet, ImageModePrint
        /// replaces it with the map's root node.
        /// </summary>
        private MindBaseNode _printNode;

        /// <summary>
        /// Static, so every PrintWindow in the process shares this dialog with its queue, ticket
        /// and range; InitPrintWindowData reads back whatever an earlier window left in it.
        /// </summary>
        private static PrintDialog printDialog = new PrintDialog();

        private PrintServer printServer;

        /// <summary>
        /// Page sizes reported by the current queue, rebuilt by UpdatePageSizeList and searched by
        /// CbPageSize_SelectionChanged to turn a chosen label back into a PageMediaSize.
        /// </summary>
        private List<PageMediaSize> allPageSizeList;
        /// <summary>
        /// Range option to combo label; the handlers find the key by its label, so the labels must
        /// stay distinct.
        /// </summary>
        private Dictionary<PageRangeSelection, string> printRangeDictionatry;
        private Dictionary<PageOrientation, string> printOrientation;

        /// <summary>
        /// Pages in the current preview: 1 for a branch image, the XPS page count in text mode, and
        /// 0 until text is laid out, which TextModeBtn_Click uses to lay text out only once.
        /// </summary>
        private int textPageCount = 0;
        /// <summary>
        /// Extra width in device-independent units added to the page width when deciding whether
        /// the text viewer must zoom out.
        /// </summary>
        private double viewPageGap = 20;
        private List<DocumentPage> _textPages;

        /// <summary>
        /// Cached picture of the printed branch; while it is null, picture-mode printing returns
        /// without printing.
        /// </summary>
        private BitmapSource _bitmap = null;

        private PrintDocument _printDoc;

        /// <summary>
        /// Selects which preview is shown and which print path PrintBtn_Click takes.
        /// </summary>
        private PrintModel currPrintModel = PrintModel.MindMap;

        private string TipText_MindMapModel = "为了打印出来的内容清晰可见，思创脑图为您\r\n推出了智能分页打印！\r\n\r\n当内容较多时，将一个导图分成几个关联的子\r\n图，每个子图一张打印纸；另外，我们会在打\r\n印稿上标出页码关系，方便浏览与整理。";
        private string TipText_TextModel = "导图转换成文本模式，方便打印！\r\n满足您多样的打印需求。";

        /// <summary>
        /// With SingleNode, initialData renders _printNode directly and configViewWithPrintMode
        /// shows only the single-image preview; both constructors leave it at SingleNode.
        /// </summary>
        private PrintNode currPrintNode = PrintNode.SingleNode;

        /// <summary>
        /// Only sizes listed here appear in cbPageSize, even when the queue offers more.
        /// </summary>
        private Dictionary<PageMediaSizeName, string> pageSizeDictionary;

        /*创建一个打印文档*/
        public PrintWindow(MindMap map)
        {
            // Unlike the two-argument overload, this one sets the main window as owner and leaves
            // _printNode null, so picture mode falls back to the map's root branch.
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            _map = map;
            _InitPrintWindow();
        }

        /*创建一个打印文档*/
        public PrintWindow(MindMap map, MindBaseNode printNode)
        {
            InitializeComponent();
            _map = map;
            _printNode = printNode;
            // Mode and node choice are set before initialisation so that configViewWithPrintMode,
            // run afterwards, lays out the single-image view.
            currPrintModel = PrintModel.MindMap;
            currPrintNode = PrintNode.SingleNode;
            _InitPrintWindow();
            configViewWithPrintMode();
        }

        #region 打印窗口及数据初始化

        private void _InitPrintWindow()
        {
            if (_map != null)
            {
                _map.UnselectAll();
            }

            // Progress, loading-overlay and printing-state events from the document are bound to
            // this window's handlers here.
            mapDocument = new MapPrintDocument(_map);
            Loaded += PrintWindow_Loaded;
            Closing += PrintWindow_Closing;
            MouseDown += PrintWindow_MouseDown;
            this.MouseLeftButtonDown += PrintWindow_MouseLeftButtonDown;
            mapDocument.PrintStateChanged += ChangePrintStateHandler;
            mapDocument.LoadingVisibleChanged += LoadingVisiableChangeHandle;
            mapDocument.UpdateProgress += UpdateProcessHandler;
            PrintImageList.Visibility = Visibility.Hidden;
            docViewer.Visibility = Visibility.Visible;

            LocationChanged += PrintWindow_LocationChanged;
            _textPages = new List<DocumentPage>();

            // Queues on the local machine; InitPrintWindowData and CbDevice_SelectionChanged both
            // enumerate them.
            printServer = new LocalPrintServer();
            pageSizeDictionary = new Dictionary<PageMediaSizeName, string>();
            // The size labels must exist before InitPrintWindowData calls UpdatePageSizeList,
            // which filters the queue's sizes through them.
            InitPageSizeDic();
            InitPrintWindowData();
        }

        /// <summary>
        /// The notice ends up horizontally centred on this window with its top 50 units below this
        /// window's top; e.g. a 300-wide notice over an 800-wide window at screen x 100 gets Left =
        /// 500 - 150 = 350.
        /// </summary>
        private Window MindMap_NoticeInfoShow_New(string info, string message) {
            Window win = MindMessageNotice.ShowInfo(info, message);
            Point center = this.PointToScreen(new Point(this.ActualWidth / 2,win.Height/2));
            win.Left = center.X - win.Width /2;
            win.Top = center.Y - win.Height/2 + 50;
            return win;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this must run only once per window, as it
        /// does from _InitPrintWindow.
        /// </summary>
        private void InitPageSizeDic()
        {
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

        /// <summary>
        /// Off while option lists and selections are set from code, so the SelectionChanged and
        /// ValueChanged handlers return early instead of writing back to the dialog.
        /// </summary>
        private bool _IsEventEnable = false;
        private void InitPrintWindowData()
        {
            _IsEventEnable = false;
            printRangeDictionatry = new Dictionary<PageRangeSelection, string>();
            printOrientation = new Dictionary<PageOrientation, string>();

            // The device combo lists queue names and selects the shared dialog's current queue;
            // with no queues the combo stays empty.
            PrintQueueCollection printQueueCollection = printServer.GetPrintQueues();

            if (printQueueCollection.Any())
            {
                cbDevice.ItemsSource = printQueueCollection.ToList().ConvertAll<string>(p => p.Name).ToList();
                cbDevice.SelectedItem = printDialog.PrintQueue.Name;
            }

            printRangeDictionatry.Add(PageRangeSelection.AllPages, "打印所有页");
            printRangeDictionatry.Add(PageRangeSelection.CurrentPage, "打印当前页");
            printRangeDictionatry.Add(PageRangeSelection.UserPages, "打印自定义范围");

            cbRange.ItemsSource = printRangeDictionatry.ToList().ConvertAll<string>(p => p.Value).ToList();

            // The range last stored on the shared dialog is shown again, and the from/to boxes
            // appear only for a user range.
            PageRangeSelection selection = printDialog.PageRangeSelection;

            cbRange.SelectedItem = printRangeDictionatry[selection];

            if (selection == PageRangeSelection.UserPages)
            {
                stackFromTo.Visibility = Visibility.Visible;
                pageFrom.Value = printDialog.PageRange.PageFrom;
                pageTo.Value = printDialog.PageRange.PageTo;
            }
            else
            {
                stackFromTo.Visibility = Visibility.Collapsed;
            }

            // A ticket without a copy count shows 0 in the copies box.
            int copyCount = printDialog.PrintTicket.CopyCount ?? 0;

            printCopies.Value = copyCount;

            // Runs after the device selection so the size list reflects the dialog's queue.
            UpdatePageSizeList();

            printOrientation.Add(PageOrientation.Landscape, "横向");
            printOrientation.Add(PageOrientation.Portrait, "纵向");

            cbLayout.ItemsSource = printOrientation.ToList().ConvertAll<string>(p => p.Value).ToList();
            // Orientation is preselected only when the ticket carries one; otherwise the combo
            // starts without a selection.
            if (printDialog.PrintTicket.PageOrientation != null)
            {
                cbLayout.SelectedItem = printOrientation[printDialog.PrintTicket.PageOrientation.Value];
            }

            _IsEventEnable = true;
        }

        #endregion

        #region UI回调处理

        /// <summary>
        /// Writes the text directly, while the overlay and printing-state handlers go through
        /// Dispatcher.Invoke.
        /// </summary>
        private void UpdateProcessHandler(string info)
        {
            loadingInfo.Text = info;
        }
        /// <summary>
        /// 加载提示
        /// </summary>
        /// <param name="visible"></param>
        private void LoadingVisiableChangeHandle(bool visible)
        {
            // Invoke runs the change on this window's UI thread and blocks the raising thread
            // until the overlay is updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (visible)
                {
                    coverBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    coverBorder.Visibility = Visibility.Hidden;
                }
            }));
        }
        /// <summary>
        /// 配置界面
        /// </summary>
        private void configViewWithPrintMode()
        {
            // Single-node printing overrides currPrintModel: only the image preview and its label
            // show, and paper, layout and range controls are collapsed because the output is one
            // image.
            if (currPrintNode == PrintNode.SingleNode)
            {
                PrintImageList.Visibility = Visibility.Hidden;
                docViewer.Visibility = Visibility.Hidden;
                PrintImageListGrid.Visibility = Visibility.Hidden;
                topPanel.Visibility = Visibility.Hidden;
                SingleImagePrintGrid.Visibility = Visibility.Visible;
                singlePrintLabel.Visibility = Visibility.Visible;
                gridPageSize.Visibility = Visibility.Collapsed;
                gridLayout.Visibility = Visibility.Collapsed;
                stackRange.Visibility = Visibility.Collapsed;
                return;
            }

            // Text mode shows the document viewer and picture mode shows the image list; both show
            // the list grid and top panel.
            switch (currPrintModel)
            {
                case PrintModel.Text:
                    PrintImageList.Visibility = Visibility.Hidden;
                    docViewer.Visibility = Visibility.Visible;
                    PrintImageListGrid.Visibility = Visibility.Visible;
                    topPanel.Visibility = Visibility.Visible;
                    SingleImagePrintGrid.Visibility = Visibility.Hidden;
                    singlePrintLabel.Visibility = Visibility.Hidden;
                    break;
                case PrintModel.MindMap:
                    PrintImageList.Visibility = Visibility.Visible;
                    docViewer.Visibility = Visibility.Hidden;
                    PrintImageListGrid.Visibility = Visibility.Visible;
                    topPanel.Visibility = Visibility.Visible;
                    SingleImagePrintGrid.Visibility = Visibility.Hidden;
                    singlePrintLabel.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        private void PrintWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The shared BalloonTip is closed only when _tipShow records that this window opened
            // one.
            if (_tipShow)
            {
                BalloonTip.GetInstace().Close();
                _tipShow = false;
            }
        }

        private void PrintWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press on the window dismisses an open balloon tip, like closing does.
            if (_tipShow)
            {
                BalloonTip.GetInstace().Close();
                _tipShow = false;
            }
        }

        private void ChangePrintStateHandler(bool visible)
        {
            // Only a true value has an effect; while a notice already exists a second call
            // returns, so at most one notice is open, and OnClosed closes it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (visible)
                {
                    if (notice != null)
                    {
                        return;
                    }
                    notice = MindMap_NoticeInfoShow_New("", "正在打印，请稍候…");
                    notice.Show();
                }
            }));
        }
        /// <summary>
        /// Printing notice owned by this window, created in ChangePrintStateHandler.
        /// </summary>
        private Window notice = null;

        protected override void OnClosed(EventArgs e)
        {
            // Without this the printing notice would stay on screen after this window closes.
            if (notice != null)
            {
                notice.Close();
            }
            base.OnClosed(e);
        }

        private bool _tipShow = false;

        #endregion

        #region 页面移动显示 Tip  ------已弃用


        private void PrintWindow_LocationChanged(object sender, EventArgs e)
        {
        }

        #endregion

        #region 窗口拖动
        private void PrintWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The test rectangle has titleGrid's size placed at the window's origin, so dragging
            // starts only for presses inside that top-left area.
            Point loc = e.GetPosition(this);
            Rect titleLocation = new Rect(titleGrid.RenderSize);
            if (titleLocation.Contains(loc))
            {
                this.DragMove();
            }
        }
        #endregion

        private void PrintWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A map with no root node yet is waited on: initialData runs after its next
            // MapChanged, and removing the handler first keeps one subscription. A null map takes
            // the else branch.
            if (_map != null && _map.RootNode == null)
            {
                _map.MapChanged -= _map_MapChanged;
                _map.MapChanged += _map_MapChanged;
            }
            else
            {
                // BeginInvoke defers building the preview until after the Loaded event has been
                // handled.
                this.Dispatcher.BeginInvoke(
               (Action)(() => { initialData(); }));
            }
        }
        private void _map_MapChanged(MapModel mapModel)
        {
            // The handler removes itself after its first run, so later map changes do not rebuild
            // the preview.
            this.Dispatcher.BeginInvoke(
             (Action)(() => { initialData(); _map.MapChanged -= _map_MapChanged; }));
        }
        #region 打印区数据生成
        private MapPrintDocument mapDocument;

        /// <summary>
        /// Async void, so only this try/catch stops a failure; it hides the overlay and logs the
        /// exception. The first branch renders a given branch; otherwise picture mode goes through
        /// ImageModePrint.
        /// </summary>
        private async void initialData()
        {
            try
            {
                if (currPrintNode == PrintNode.SingleNode && _printNode != null)
                {
                    // The loading overlay is collapsed before rendering, because this path never
                    // raises LoadingVisibleChanged.
                    coverBorder.Visibility = Visibility.Collapsed;
                    if (_map == null || _printNode == null)
                    {
                        MindMessageBox.ShowError("打印参数错误", null);
                        return;
                    }

                    // The node's branch becomes a high-quality bitmap; on failure the old _bitmap
                    // is kept and an error is shown.
                    RenderTargetBitmap bitmap = _map.GetImageFromNode(_printNode, true, true, false, ImageExportQuality.HighQuality);
                    if (bitmap != null)
                    {
                        _bitmap = bitmap;
                        singleImageView.Source = bitmap;
                    }
                    else
                    {
                        MindMessageBox.ShowError("打印内容加载失败", null);
                    }
                    if (_bitmap == null)
                    {
                        pageCounter.Text = "共打印0页";
                        return;
                    }

                    // One image is one page, so textPageCount becomes 1 and the copies box is not
                    // part of the shown count.
                    textPageCount = 1;
                    // The copy count on the shared print ticket follows the copies box whenever a
                    // branch image is ready.
                    printDialog.PrintTicket.CopyCount = (int)printCopies.Value;
                    pageCounter.Text = "共打印" + textPageCount + "页";

                    return;
                }

                // Picture mode without a given node: ImageModePrint renders the root branch when
                // no bitmap is cached, and the paper, layout and range controls are collapsed.
                ImageModePrint();
                gridPageSize.Visibility = Visibility.Collapsed;
                gridLayout.Visibility = Visibility.Collapsed;
                stackRange.Visibility = Visibility.Collapsed;

                // The counter shows 1 or 0 depending on whether an image exists, without
                // multiplying by copies.
                if (_bitmap == null)
                {
                    pageCounter.Text = "共打印0页";
                }
                else
                {
                    pageCounter.Text = "共打印1页";
                }

                ImageModePrint();
            }
            catch (Exception ex)
            {
                coverBorder.Visibility = Visibility.Hidden;
                Logger.LogException("打印出错", ex);
            }
        }

        /// <summary>
        /// Renders only when nothing is cached, so once a bitmap exists every later call just shows
        /// it again; with no map, nothing changes.
        /// </summary>
        private void ImageModePrint()
        {
            if (_map == null)
            {
                return;
            }
            if (_bitmap == null)
            {
                // Falling back to the root also overwrites _printNode, which PrintBtn_Click later
                // draws from.
                _printNode = _map.RootNode;
                if (_printNode == null)
                {
                    MM.UI.Commons.Tip.MindMessageBox.ShowError("打印参数错误", null);
                }
                else
                {
                    RenderTargetBitmap bitmap = _map.GetImageFromNode(_printNode, true, true, false, ImageExportQuality.HighQuality);
                    if (bitmap != null)
                    {
                        _bitmap = bitmap;
                    }
                    else
                    {
                        MM.UI.Commons.Tip.MindMessageBox.ShowError("打印内容加载失败", null);
                    }
                }
            }
            // The image preview replaces the text viewer even when _bitmap is still null.
            singleImageView.Source = _bitmap;
            SingleImagePrintGrid.Visibility = Visibility.Visible;
            docViewer.Visibility = Visibility.Hidden;
        }
        #endregion

        #region 界面控件回调处理

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 文本模式打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TextModeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Switching to text hides the image previews; the text layout is built only on the
            // first switch while textPageCount is 0, and later switches reuse the viewer content.
            currPrintModel = PrintModel.Text;
            PrintImageList.Visibility = Visibility.Hidden;
            SingleImagePrintGrid.Visibility = Visibility.Collapsed;
            docViewer.Visibility = Visibility.Visible;
            if (textPageCount == 0)
            {
                // The document is prepared with the shared dialog, then loads the text of the
                // whole map from its root node.
                mapDocument.InitPrintDoc(printDialog);
                coverBorder.Visibility = Visibility.Visible;
                if (_map == null)
                {
                    return;
                }
                await mapDocument.LoadTextModeData(this, _map.RootNode);
                double viewWidth = mapDocument.PageSize.Width;
                // Zooms out only when the page plus gap is wider than the viewport, e.g. a
                // 600-wide viewport and a 780-wide page give 600 / 800 = 0.75 and a zoom of 75
                // percent; it never zooms in.
                if (docViewer.ViewportWidth < viewWidth + viewPageGap)
                {
                    var zoom = docViewer.ViewportWidth / (viewWidth + viewPageGap);
                    docViewer.Zoom = zoom * 100;
                }
                // LoadXps fills the viewer and returns the page count that UpdatePageCount later
                // multiplies by copies.
                textPageCount = mapDocument.LoadXps(docViewer);

                pageCounter.Text = "共打印" + textPageCount + "页";
            }
            // Paper size, orientation and range only apply to text output, so they are shown in
            // this mode.
            gridPageSize.Visibility = Visibility.Visible;
            gridLayout.Visibility = Visibility.Visible;
            stackRange.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 图形模式打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageModeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Picture mode reuses the cached bitmap when there is one, so the counter reads 1 page
            // with an image and 0 without.
            currPrintModel = PrintModel.MindMap;
            ImageModePrint();
            gridPageSize.Visibility = Visibility.Collapsed;
            gridLayout.Visibility = Visibility.Collapsed;
            stackRange.Visibility = Visibility.Collapsed;
            if (_bitmap != null)
            {
                pageCounter.Text = "共打印1页";
                return;
            }
            pageCounter.Text = "共打印0页";

        }
        /// <summary>
        /// 双击查看图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the full image in an ImageBrowser only when the double-clicked button holds an
            // Image whose source is a BitmapSource.
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Content is Controls.Image)
                {
                    Controls.Image image = btn.Content as Controls.Image;
                    if (image.Source is BitmapSource)
                    {
                        ImageBrowser bw = new ImageBrowser(image.Source as BitmapSource);
                        bw.Show();
                    }
                }
            }
        }

        private void InfoBtn_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 打印按钮回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (currPrintModel)
                {
                    case PrintModel.Text:
                        // For current-page printing, the viewer's master page becomes both ends of
                        // the range, and that range stays on the shared dialog afterwards.
                        if (printDialog.PageRangeSelection == PageRangeSelection.CurrentPage)
                        {
                            int pageIndex = this.docViewer.MasterPageNumber;
                            printDialog.PageRange = new PageRange(pageIndex, pageIndex);
                        }

                        mapDocument.PrintDocument(printDialog);
                        // Setting DialogResult closes the window; WPF allows this only for a
                        // window opened with ShowDialog, and otherwise it throws, which the catch
                        // below turns into an error message.
                        DialogResult = true;
                        break;
                    case PrintModel.MindMap:
                        {
                            // Nothing was rendered, so picture mode returns without printing or
                            // showing a message.
                            if (_bitmap == null)
                            {
                                return;
                            }
                            List<DrawingVisual> printList = null;
                            MindBaseNode node = null;
                            // node decides only whether anything is printable; the visual itself
                            // is drawn from _printNode.
                            if (currPrintNode == PrintNode.SingleNode)
                            {
                                node = _printNode;
                            }
                            else
                            {
                                node = _map.RootNode;
                            }
                            if (node != null)
                            {
                                DrawingVisual visual = _map.GetVisualFromNode(_printNode, true);
                                printList = new List<DrawingVisual>();
                                printList.Add(visual);
                            }
                            else
                            {
                                MindMessageBox.ShowError("无内容可供打印！");
                                return;
                            }
                            // The single visual is wrapped in a paginator, and the job title comes
                            // from the export file name with every dot turned into an underscore,
                            // e.g. "a.b" becomes "a_b".
                            MindDocumentPaginator paginator = new MindDocumentPaginator(printList);
                            var title = _map.MapModel.ExportFileName("");
                            title = title.Replace(".", "_");
                            printDialog.PrintDocument(paginator, title);
                            DialogResult = true;
                        }
                        break;
                    default:
                        break;
                }

                // Usage is recorded only after the print call returned without an exception; modes
                // other than these two record nothing.
                switch (currPrintModel)
                {
                    case PrintModel.Text:
                        TrackManager.Instance.RecordChargeableEvent("打印", "文本模式打印");
                        break;
                    case PrintModel.MindMap:
                        TrackManager.Instance.RecordChargeableEvent("打印", "图形模式打印");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure in either print path is logged and reported with a single generic
                // error box.
                Logger.LogException("打印失败", ex);
                MindMessageBox.ShowError("打印出错");
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void setPrintCount(int count)
        {
            // Writes the count into the first TextBox found inside printCopies, which changes only
            // the displayed text and not the control's Value.
            TextBox countEdit = this.GetChildObject<TextBox>(printCopies); if (countEdit != null)
            {
                countEdit.Text = count.ToString();
            }
        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree that returns the first element of type
        /// T, or null when there is none, e.g. before the template is applied.
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= Media.VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = Media.VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                    return (T)child;
                else
                {
                    grandChild = GetChildObject<T>(child);
                    if (grandChild != null)
                        return grandChild;
                }
            }
            return null;
        }
        private void printCounter_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            if (printDialog == null)
            {
                return;
            }

            // The copy count goes onto the shared ticket, so it carries over to later windows, and
            // the page total is recomputed.
            int copyCount = (int)printCopies.Value;
            /*设置打印选项 复制数量*/
            printDialog.PrintTicket.CopyCount = copyCount;
            UpdatePageCount();
        }

        private void CbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            // The selected queue is found again by name in a fresh enumeration of the local
            // queues.
            var deviceName = cbDevice.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(deviceName))
            {
                return;
            }

            PrintQueueCollection printQueueCollection = printServer.GetPrintQueues();

            if (printQueueCollection.Any())
            {
                var queue = printQueueCollection.Where(s => s.Name == deviceName);
                if (queue != null)
                {
                    // When several queues share a name, the combo index is used instead; this
                    // relies on GetPrintQueues returning the same order as when the list was
                    // filled.
                    if (queue.Count() == 1)
                    {
                        printDialog.PrintQueue = queue.FirstOrDefault();
                    }
                    else
                    {
                        /*查找索引*/
                        int queueIndex = cbDevice.SelectedIndex;
                        if (queueIndex < printQueueCollection.Count())
                        {
                            printDialog.PrintQueue = printQueueCollection.ElementAt(queueIndex);
                        }
                    }

                    // A new queue can offer different paper sizes, so the size list is rebuilt.
                    UpdatePageSizeList();
                }
            }

            UpdatePageCount();
        }

        private void UpdatePageSizeList()
        {
            // The combo lists only the queue's sizes that have a label, and the ticket's current
            // size is reselected when it has one.
            if (printDialog.PrintQueue == null) return;
            allPageSizeList = printDialog.PrintQueue.GetPrintCapabilities().PageMediaSizeCapability.ToList();
            var selPageSize = printDialog.PrintTicket.PageMediaSize;
            List<String> pages = new List<string>();
            if (allPageSizeList.Any())
            {
                allPageSizeList.ForEach(p =>
                {
                    if (p.PageMediaSizeName != null)
                    {
                        var pageValue = p.PageMediaSizeName.Value;
                        if (pageSizeDictionary.ContainsKey(pageValue))
                        {
                            pages.Add(pageSizeDictionary[pageValue]);
                        }
                    }
                });
            }
            cbPageSize.ItemsSource = pages;


            if (selPageSize != null && selPageSize.PageMediaSizeName.HasValue)
            {
                var pageSizeKey = selPageSize.PageMediaSizeName.Value;
                if (pageSizeDictionary.ContainsKey(pageSizeKey))
                {
                    cbPageSize.SelectedItem = pageSizeDictionary[pageSizeKey];
                }
            }
        }

        private void CbRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            var rangeName = cbRange.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(rangeName))
            {
                return;
            }

            // The label is turned back into its range option by reverse lookup, and the dialog's
            // enabled flags follow the choice.
            PageRangeSelection model = printRangeDictionatry.FirstOrDefault(n => n.Value == rangeName).Key;
            printDialog.PageRangeSelection = model;

            if (model == PageRangeSelection.UserPages)
            {
                printDialog.UserPageRangeEnabled = true;
                printDialog.CurrentPageEnabled = false;
                stackFromTo.Visibility = Visibility.Visible;
            }
            else
            {
                printDialog.UserPageRangeEnabled = false;
                if (model == PageRangeSelection.CurrentPage)
                {
                    printDialog.CurrentPageEnabled = true;
                }
                else
                {
                    printDialog.CurrentPageEnabled = false;
                }

                stackFromTo.Visibility = Visibility.Collapsed;
            }
            // The total changes with the range, e.g. a user range 2 to 4 gives 3 pages before
            // copies.
            UpdatePageCount();
        }
        private void PageFrom_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            UpdatePageRange();
        }
        private void PageTo_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            UpdatePageRange();
        }

        private void UpdatePageRange()
        {
            double from_temp = pageFrom.Value;
            double to_temp = pageTo.Value;
            // A start above the end pulls the end up to it, both in the inner text box and in
            // Value, e.g. from 5 to 3 becomes the range 5 to 5.
            if (from_temp > to_temp)
            {
                to_temp = from_temp;
                SetNumControl(pageTo, (int)to_temp);
                pageTo.Value = to_temp;
            }
            // Fractional values from the boxes are truncated to whole page numbers.
            printDialog.PageRange = new PageRange((int)from_temp, (int)to_temp);
            UpdatePageCount();
        }
        /// <summary>
        /// Writes the value into the first TextBox found in the control's visual tree, so the
        /// displayed text matches even before the control refreshes it.
        /// </summary>
        public void SetNumControl(HandyControl.Controls.NumericUpDown control, int value)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(control);
            List<TextBox> childBoxs = GetChildObjects<TextBox>(control);
            if (childBoxs.Any())
            {
                childBoxs.First().Text = value.ToString();
            }
        }

        /// <summary>
        /// Unlike GetChildObject, this keeps searching below matches and returns every T in
        /// depth-first order, or an empty list.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> lsit = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    lsit.Add((T)child);
                }
                lsit.AddRange(GetChildObjects<T>(child));
            }
            return lsit;
        }

        public void UpdatePageCount()
        {
            /*预估打印页数，更新界面*/
            int count = 0;
            if (printDialog == null)
            {
                return;
            }

            // Estimated total = pages in range × copies: a user range is PageTo - PageFrom + 1 (2
            // to 4 with 3 copies gives 9), the current page counts 1, and all pages uses
            // textPageCount.
            int copyCount = (int)this.printCopies.Value;

            switch (printDialog.PageRangeSelection)
            {
                case PageRangeSelection.UserPages:
                    {
                        count = printDialog.PageRange.PageTo - printDialog.PageRange.PageFrom + 1;
                    }
                    break;
                case PageRangeSelection.CurrentPage:
                    {
                        count = 1;
                    }
                    break;
                case PageRangeSelection.AllPages:
                default:
                    {
                        count = textPageCount;
                    }
                    break;
            }
            count *= copyCount;
            pageCounter.Text = "共打印" + count + "页";
        }

        /// <summary>
        /// Resets range, copies and the shared ticket to 1. Setting cbRange to index 0 selects the
        /// first label and, since events are enabled, runs CbRange_SelectionChanged for it.
        /// </summary>
        private void ReSetPageRange()
        {
            int from_temp = 1;
            int to_temp = 1;
            this.pageFrom.Value = from_temp;
            this.pageTo.Value = to_temp;
            SetNumControl(this.pageFrom, from_temp);
            SetNumControl(this.pageTo, to_temp);
            SetNumControl(this.printCopies, 1);
            this.printCopies.Value = 1;
            printDialog.PrintTicket.CopyCount = 1;
            cbRange.SelectedIndex = 0;
            printDialog.PageRange = new PageRange(from_temp, to_temp);
        }

        private void CbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            var pageName = cbPageSize.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(pageName))
            {
                return;
            }
            // Any paper change resets the range and copies first.
            ReSetPageRange();
            var pageSizePair = pageSizeDictionary.FirstOrDefault(s => s.Value == pageName);

            // The first queue capability with the chosen size name goes onto the shared ticket.
            var selected = allPageSizeList.FindAll(s => s.PageMediaSizeName == pageSizePair.Key);
            if (selected != null)
            {
                PageMediaSize selectedPageSize = selected.FirstOrDefault();
                printDialog.PrintTicket.PageMediaSize = selectedPageSize;

                // initialData is queued, so the UpdatePageCount call below runs first, and its
                // count may be replaced when initialData finishes.
                this.Dispatcher.BeginInvoke(
            (Action)(() => { initialData(); }));
            }


            UpdatePageCount();
        }

        private void CbLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsEventEnable)
            {
                return;
            }
            var layoutName = cbLayout.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(layoutName))
            {
                return;
            }

            // An orientation change resets range and copies, sets the ticket's orientation and
            // queues a preview rebuild, like a paper change does.
            ReSetPageRange();

            PageOrientation pageSizeValue = printOrientation.FirstOrDefault(v => v.Value == layoutName).Key;

            printDialog.PrintTicket.PageOrientation = pageSizeValue;

            this.Dispatcher.BeginInvoke(
            (Action)(() => { initialData(); }));
            UpdatePageCount();
        }

        private void Combobox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Every wheel event over the combo box is marked handled, so it does not bubble on to
            // parent elements.
            e.Handled = true;
        }

        #endregion


    }
}
