/*
 * Top menu bar of the main window. Clicks on its menu items are mapped to typed enum values,
 * logged through TrackManager with a category, action and menu path, and raised as events for the
 * hosting window to handle. Clicks and drags on the title and the blank area are also raised to
 * the host as window-drag or resize requests. Event-aggregator messages about sync status and
 * login change which items are shown. A menu-item check icon stays in step with the formula-mode
 * flag. A pay test button loads product data and opens the VIP window.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.DAL.Service.Manager;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using MM.UI.Commons.Tip;
using RensaTro.View.UserModule;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Model.Basic;
using System.Configuration;
using Tracker = ELLEDEX.Tracker;

namespace RensaTro.View.TopMenu
{
    /// <summary>
    /// TopMenuBar.xaml 的交互逻辑
    /// </summary>
    public partial class TopMenuBar : Grid, System.ComponentModel.INotifyPropertyChanged
    {
        public TopMenuBar()
        {
            // InitializeComponent must run first, because every step after it touches controls
            // declared in the XAML (fileMenuItem, mainTitleLabel, blankBorder, qqGroupContent).
            InitializeComponent();
            UpdateBackupEntranceState();
            // The handler can be called from whatever thread publishes the event, which is why
            // OnSyncRecordEnabledStatusUpdated marshals its work to the UI dispatcher.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncRecordEnabledStatusUpdated>().Subscribe(OnSyncRecordEnabledStatusUpdated);
            this.mainTitleLabel.MouseMove += MainTitleLabel_MouseMove;
            this.mainTitleLabel.MouseLeftButtonUp += MainTitleLabel_MouseLeftButtonUp;
            this.blankBorder.MouseLeftButtonDown += BlankBorder_MouseLeftButtonDown;
            // This must be set before FormulaState is ever assigned, because the FormulaState
            // setter builds its check icon from this path.
            CheckImagePath = "/RensaTro;component/Resource/Img/pop_select_icon@2x.png";
            // AppSettings returns null for a missing key, and Convert.ToInt32 turns null into 0,
            // so a missing AppType hides the group entry the same way an explicit 0 does. A
            // non-numeric value throws FormatException here.
            if (Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]) == 0)
            {
                qqGroupContent.Visibility = Visibility.Hidden;
                // Hidden still reserves layout space, so the width is also set to 0 to collapse
                // the gap the element would leave.
                qqGroupContent.Width = 0;
            }
            this.Loaded += TopMenuBar_Loaded;
            // Runs on the thread pool so the constructor does not wait for it; qqBitmapImage stays
            // null until something assigns it.
            System.Threading.Tasks.Task.Run(() =>
            {
                GetQQ();  
            });
        }
        /// <summary>
        /// Image shown in popImage when the group entry is clicked; it is only used when it is
        /// non-null.
        /// </summary>
        System.Windows.Media.Imaging.BitmapImage qqBitmapImage;

        private void OnSyncRecordEnabledStatusUpdated(bool opened)
        {
            // Invoke is synchronous, so the publisher waits until both borders are updated on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (opened)
                {
                    this.SyncRecordBorder.Visibility = Visibility.Visible;
                    this.SyncTestBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the space for both buttons, so the rest
                    // of the bar does not shift when sync is turned off.
                    this.SyncRecordBorder.Visibility = Visibility.Hidden;
                    this.SyncTestBorder.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// The host must call this for login notifications to reach the bar; nothing here
        /// subscribes to them on its own.
        /// </summary>
        public void SubScribLoginState()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }
        private void GetUserInformation(bool state)
        {
            // The login state passed in is ignored; each notification just re-runs the
            // backup-entry check.
            UpdateBackupEntranceState();
        }
        private void UpdateBackupEntranceState()
        {
            // The Contains check makes this idempotent: the first call takes fileRecoverItem out
            // of the File menu, and later calls find it gone and do nothing.
            if (this.fileMenuItem.Items.Contains(fileRecoverItem))
            {
                this.fileMenuItem.Items.Remove(fileRecoverItem);
            }
        }
        /// <summary>拖动事件</summary>
        public event DragMoveEvent OnDragMoveEvent;
        /// <summary>拖动事件委托</summary>
        public delegate void DragMoveEvent();

        /// <summary>设置文件菜单事件</summary>
        /// <summary summary>
        /// 设置完成时触发，组件通过此事件和调用者通讯
        /// 调用者在接到事件通知后，需要对设置菜单事通知类型据进行判断处理
        /// </summary>
        public event FileMenuEvent FileEvent;
        /// <summary>文件菜单事件委托
        /// <param name="fileMenuType">文件菜单的类型</param>
        /// </summary>
        public delegate void FileMenuEvent(FileMenuType fileMenuType);

        /// <summary>
        /// Explicit values fix each member's number, so reordering the members does not change what
        /// subscribers receive.
        /// </summary>
        public enum FileMenuType
        {
            VerticalMap = 0,
            HorizontalMap = 1,
            FlowChart = 2,
            Folder = 3,
            Sync = 4,
        }

        /// <summary>设置编辑菜单事件</summary>
        /// <summary summary>
        /// 设置完成时触发，组件通过此事件和调用者通讯
        /// 调用者在接到事件通知后，需要对设置菜单事通知类型据进行判断处理
        /// </summary>
        public event EditMenuEvent EditEevnt;
        /// <summary>编辑菜单事件委托
        /// <param name="editMenuType">编辑菜单的类型</param>
        /// </summary>
        public delegate void EditMenuEvent(EditMenuType editMenuType);

        public enum EditMenuType
        {
            Copy = 0,
            Clip = 1,
            Paste = 2,
            Delete = 3,
            Find = 4,
            FormulaOpen = 5,
            FormulaClose = 6,
        }

        /// <summary>设置视图菜单事件</summary>
        /// <summary summary>
        /// 设置完成时触发，组件通过此事件和调用者通讯
        /// 调用者在接到事件通知后，需要对设置菜单事通知类型据进行判断处理
        /// </summary>
        public event ViewMenuEvent ViewEvent;
        /// <summary>视图菜单事件委托
        /// <param name="viewMenuType">视图菜单的类型</param>
        /// </summary>
        public delegate void ViewMenuEvent(ViewMenuType viewMenuType);

        public enum ViewMenuType
        {
            ZoomOut = 0,
            ZoomIn = 1,
        }

        /// <summary>设置窗口菜单事件</summary>
        /// <summary summary>
        /// 设置完成时触发，组件通过此事件和调用者通讯
        /// 调用者在接到事件通知后，需要对设置菜单事通知类型据进行判断处理
        /// </summary>
        public event WindowMenuEvent WindowEvent;
        /// <summary>窗口菜单事件委托
        /// <param name="windowMenuType">窗口菜单的类型</param>
        /// </summary>
        public delegate void WindowMenuEvent(WindowMenuType windowMenuType);

        public enum WindowMenuType
        {
            Maxmum = 0,
            Minmum = 1,
            Auto = 2,
        }

        /// <summary>设置帮助菜单事件</summary>
        /// <summary summary>
        /// 设置完成时触发，组件通过此事件和调用者通讯
        /// 调用者在接到事件通知后，需要对设置菜单事通知类型据进行判断处理
        /// </summary>
        public event HelpMenuEvent HelpEvent;
        /// <summary>帮助菜单事件委托
        /// <param name="helpMenuType">帮助菜单的类型</param>
        /// </summary>
        public delegate void HelpMenuEvent(HelpMenuType helpMenuType);

        public enum HelpMenuType
        {
            Help = 0,
            Log = 1,
            HelpLatex = 2,
        }

        public event NoArgsEvent OnSyncRecordEvent;
        public event NoArgsEvent OnSyncTestEvent;
        public delegate void NoArgsEvent();

        public event NoArgsEvent OnDataBackupEvent;

        private string _OpenImagePath = "";
        private string _CloseImagePath = "";
        private bool _FormulaState = true;


        /// <summary>
        /// Stores into _OpenImagePath. Setting it does not refresh any icon; the new path only
        /// takes effect the next time FormulaState is assigned.
        /// </summary>
        public string CheckImagePath
        {
            get
            {
                return this._OpenImagePath;
            }

            set
            {
                this._OpenImagePath = value;
            }
        }
        public string CloseImagePath
        {
            get
            {
                return this._CloseImagePath;
            }

            set
            {
                this._CloseImagePath = value;
                // A null or empty value clears the icon instead of building a Uri. The next
                // FormulaState assignment replaces whatever icon is set here.
                if (!string.IsNullOrEmpty(value))
                {
                    this.formulaCloseItem.Icon = new System.Windows.Controls.Image()
                    {
                        Source = new BitmapImage(new Uri(value, UriKind.Relative))
                    };
                }
                else
                {
                    this.formulaCloseItem.Icon = null;
                }
            }
        }
        public bool FormulaState
        {
            get
            {
                return this._FormulaState;
            }

            // Works like a two-way radio choice: the item matching the new state gets the check
            // image from CheckImagePath and the other item's icon is cleared. For example, setting
            // false puts the check on formulaCloseItem and removes it from formulaOpenItem. The
            // _FormulaState field starts as true, but no icon appears until this setter runs.
            set
            {
                this._FormulaState = value;
                if (this._FormulaState)
                {
                    this.formulaOpenItem.Icon = new System.Windows.Controls.Image()
                    {
                        Source = new BitmapImage(new Uri(this.CheckImagePath, UriKind.Relative))
                    };
                    this.formulaCloseItem.Icon = null;
                }
                else
                {
                    this.formulaCloseItem.Icon = new System.Windows.Controls.Image()
                    {
                        Source = new BitmapImage(new Uri(this.CheckImagePath, UriKind.Relative))
                    }; ;
                    this.formulaOpenItem.Icon = null;
                }
            }
        }

        private void FileMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            // Matching is done by reference against the named items, so this handler only works
            // when it is attached to each item directly; a sender that is none of them is ignored.
            MenuItem element = sender as MenuItem;
            if (element == this.newVerticalMapMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "新建思维导图", "顶部菜单-文件-新建思维导图");
                FileEvent?.Invoke(FileMenuType.VerticalMap);
            }
            else if (element == this.newFlowChartMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "新建流程图", "顶部菜单-文件-新建流程图");
                FileEvent?.Invoke(FileMenuType.FlowChart);
            }
            else if (element == this.newFolderMapMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "新建文件夹", "顶部菜单-文件-新建文件夹");
                FileEvent?.Invoke(FileMenuType.Folder);
            }
            else if (element == this.downloadMenuItem)
            {
                // Unlike the other File items, this branch raises Sync without recording a
                // tracking event.
                FileEvent?.Invoke(FileMenuType.Sync);
            }
        }
        /// <summary>编辑菜单事件</summary>
        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses e.OriginalSource rather than sender, so the handler still resolves the clicked
            // child when it is attached to a containing menu item and the Click routes up from the
            // child.
            MenuItem element = e.OriginalSource as MenuItem;
            if (element == this.copyMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "复制节点", "顶部菜单-编辑-节点复制");
                EditEevnt?.Invoke(EditMenuType.Copy);
            }
            else if (element == this.clipMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "剪切节点", "顶部菜单-编辑-节点剪切");
                EditEevnt?.Invoke(EditMenuType.Clip);
            }
            else if (element == this.pasteMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "粘贴节点", "顶部菜单-编辑-节点粘贴");
                EditEevnt?.Invoke(EditMenuType.Paste);
            }
            else if (element == this.deleteMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "删除节点", "顶部菜单-编辑-节点删除");
                EditEevnt?.Invoke(EditMenuType.Delete);
            }
            else if (element == this.findMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "查找节点", "顶部菜单-编辑-节点查找");
                EditEevnt?.Invoke(EditMenuType.Find);
            }
            else if (element == this.formulaOpenItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "开启公式模式", "顶部菜单-编辑-开启公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaOpen);
            }
            else if (element == this.formulaCloseItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "关闭公式模式", "顶部菜单-编辑-关闭公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaClose);
            }
        }
        /// <summary>视图菜单事件</summary>
        private void ViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem element = sender as MenuItem;
            if (element == this.zoomOutMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "缩小画布", "顶部菜单-视图-缩小画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomOut);
            }
            else if (element == this.zoomInMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "放大画布", "顶部菜单-视图-放大画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomIn);
            }
        }

        /// <summary>窗口菜单事件</summary>
        private void WindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only Maxmum and Minmum come from this menu; Auto is raised by a multi-click on the
            // blank border.
            MenuItem element = sender as MenuItem;
            if (element == this.maxmumMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "窗口最大化", "顶部菜单-窗口-窗口最大化");
                WindowEvent?.Invoke(WindowMenuType.Maxmum);
            }
            else if (element == this.minimumMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "窗口最小化", "顶部菜单-窗口-窗口最小化");
                WindowEvent?.Invoke(WindowMenuType.Minmum);
            }
        }
        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each item maps to one HelpMenuType value; the tracking label recorded for each item
            // is the string passed here, independent of the enum name.
            MenuItem element = sender as MenuItem;
            if (element == this.helpMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "帮助页面", "顶部菜单-帮助-帮助页面");
                HelpEvent?.Invoke(HelpMenuType.Help);
            }
            else if (element == this.logMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "公式指南", "顶部菜单-帮助-公式指南");
                HelpEvent?.Invoke(HelpMenuType.Log);
            }
            else if (element == this.helpLatexMenuItem)
            {
                Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "日志文件", "顶部菜单-帮助-日志文件");
                HelpEvent?.Invoke(HelpMenuType.HelpLatex);
            }
        }
        private void SetupMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void QqGroupContent_MouseUp(object sender, MouseButtonEventArgs e)//QQ添加
        {
            Tracker.Manager.TrackManager.Instance.RecordEvent("导图基本使用", "QQ交流群", "顶部菜单-帮助-QQ交流群");
            // Without a loaded image, the popup opens with whatever popImage already shows.
            if (qqBitmapImage != null)
                this.popImage.Source = qqBitmapImage;
            this.qqImgPop.IsOpen = true;
        }

        private async void GetQQ()
        {
        }
        /// <summary>
        /// Copies the GDI+ image into a Bitmap, encodes it as PNG into memory, and decodes that
        /// into a WPF BitmapImage. The input image is disposed here, so the caller must not use it
        /// afterwards.
        /// </summary>
        private BitmapImage ConvertImageToBitmapImage(System.Drawing.Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Bitmap bp = new Bitmap(image);
                bp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds the stream after Save, which leaves it at the end; without this the
                // decoder would find no data.
                ms.Position = 0;
                BitmapImage bi = new BitmapImage();

                bi.BeginInit();
                bi.StreamSource = ms;
                // OnLoad makes EndInit read the whole stream at once, so the image stays valid
                // after the using block disposes the MemoryStream.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                image.Dispose();
                bp.Dispose();
                return bi;
            }
        }

        private void MainTitleLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Fires on every mouse move while the left button is held, so subscribers may receive
            // many drag requests during a single press.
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
        }

        private void BlankBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it routing further up, so parent elements never see
            // clicks on the blank area.
            e.Handled = true;
            // A single click starts a drag. Any ClickCount of 2 or more (a double or triple click)
            // raises WindowMenuType.Auto instead.
            if (e.ClickCount == 1)
            {
                OnDragMoveEvent?.Invoke();
            }
            else
            {
                this.WindowEvent?.Invoke(WindowMenuType.Auto);
            }
        }

        private void SyncRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OnSyncRecordEvent?.Invoke();
        }
        private void SyncTestBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OnSyncTestEvent?.Invoke();
        }

        private void DataBackupBtn_Click(object sender, RoutedEventArgs e)
        {
            this.OnDataBackupEvent?.Invoke();
        }

        private void fileRecoverItem_Click(object sender, RoutedEventArgs e)
        {
            // Raises the same event as the backup button, so both entry points lead to the same
            // host handler.
            this.OnDataBackupEvent?.Invoke();
        }

        private void PayTestBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both checks are needed: the user must be online and have a non-empty UserID,
            // otherwise the method shows an error and stops before making a server request.
            if (User.Instance.isOnline == false || string.IsNullOrEmpty(User.Instance.UserID))
            {
                MindMessageBox.ShowError("请登录后尝试");
                return;
            }
            // The request runs synchronously on the UI thread. A null result and an empty list are
            // treated the same, as a failed fetch.
            List<GoodsInfo> list = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
            if (list == null || list.Count == 0)
            {
                MindMessageBox.ShowError("请求会员信息失败！", "请检查网络后重试");
                return;
            }
            VipWindow.ShowVipWindow(list,"测试");
        }
        /// <summary>
        /// Fetches a payment QR-code URL from ServerSessionUtil and stores it on the passed
        /// GoodsInfo, changing the caller's object rather than returning the link.
        /// </summary>
        private void RequestPayLink(GoodsInfo goodsInfo)
        {
            string link = ServerSessionUtil.GetWeChatPayQrCodeUrl(goodsInfo);
            goodsInfo.PayLink = link;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check avoids a NullReferenceException when no one is listening to
            // PropertyChanged.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
