/*
 * Code-behind for the window's top menu bar, which turns menu clicks into typed events (FileEvent,
 * EditEevnt, ViewEvent, WindowEvent, HelpEvent) for a host to handle, recording a tracking event
 * before most of them. It also lets the blank border and title label act as a window drag handle,
 * with a double-click on the border raising WindowMenuType.Auto. Event aggregator subscriptions
 * keep the sync buttons and the File menu's recovery item in step with app state; the constructor
 * subscribes to sync status, while the host must call SubScribLoginState for login notifications.
 * FormulaState moves a checkmark icon between the two formula items, using CheckImagePath, which
 * the constructor sets first.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons.Tip;
using ELLEDEX.Infrastructure.Manager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RensaTro.View.UserModule;

namespace RensaTro.View.TopMenu
{
    public partial class TopMenuBar : INotifyPropertyChanged
    {
        /// <summary>
        /// Image for the popup opened by QqGroupContent_MouseUp; while it is null the popup opens
        /// with whatever popImage already shows.
        /// </summary>
        private BitmapImage qqBitmapImage;
        /// <summary>
        /// Backing field of CheckImagePath, the checkmark icon that FormulaState puts on the active
        /// formula item.
        /// </summary>
        private string _OpenImagePath = "";
        private string _CloseImagePath = "";
        /// <summary>
        /// Starts true, but no icon is set until the FormulaState setter runs, so the menu shows no
        /// checkmark until the host assigns it.
        /// </summary>
        private bool _FormulaState = true;

        public enum FileMenuType
        {
            VerticalMap, HorizontalMap, FlowChart,
            Folder, Sync
        }

        public enum EditMenuType
        {
            Copy, Clip, Paste, Delete, Find, FormulaOpen, FormulaClose
        }

        public enum ViewMenuType
        {
            ZoomOut, ZoomIn
        }

        public enum WindowMenuType
        {
            Maxmum, Minmum, Auto
        }

        public enum HelpMenuType
        {
            Help, HelpDoc, Log, HelpLatex, DataPath
        }

        /// <summary>
        /// Each delegate carries the enum value of the item clicked, so a host needs one handler
        /// per menu rather than one per item.
        /// </summary>
        public delegate void FileMenuEvent(FileMenuType fileMenuType);

        public delegate void EditMenuEvent(EditMenuType editMenuType);

        public delegate void ViewMenuEvent(ViewMenuType viewMenuType);

        public delegate void WindowMenuEvent(WindowMenuType windowMenuType);

        public delegate void HelpMenuEvent(HelpMenuType helpMenuType);

        public delegate void DragMoveEvent();

        public delegate void NoArgsEvent();

        /// <summary>
        /// All events are raised with ?.Invoke, so with no subscriber a click only records its
        /// tracking event.
        /// </summary>
        public event FileMenuEvent FileEvent;
        public event EditMenuEvent EditEevnt;
        public event ViewMenuEvent ViewEvent;
        public event WindowMenuEvent WindowEvent;
        public event HelpMenuEvent HelpEvent;
        public event DragMoveEvent OnDragMoveEvent;
        public event NoArgsEvent OnSyncRecordEvent;
        public event NoArgsEvent OnSyncTestEvent;
        public event NoArgsEvent OnDataBackupEvent;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Not called by the constructor; until the host calls it, login notifications never reach
        /// GetUserInformation.
        /// </summary>
        public void SubScribLoginState()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }

        /// <summary>
        /// The login state is ignored: a notification with either value just re-runs the recovery
        /// item removal.
        /// </summary>
        private void GetUserInformation(bool state)
        {
            UpdateBackupEntranceState();
        }

        /// <summary>
        /// The Contains check makes repeated calls do nothing once the item is gone; nothing here
        /// adds it back.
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
            InitializeComponent();

            // Run at construction so the recovery item is already gone before any login
            // notification arrives.
            UpdateBackupEntranceState();

            // The handler marshals to the UI thread itself, so the publisher may publish from any
            // thread.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncRecordEnabledStatusUpdated>()
                .Subscribe(OnSyncRecordEnabledStatusUpdated);
            mainTitleLabel.MouseMove += MainTitleLabel_MouseMove;
            mainTitleLabel.MouseLeftButtonUp += MainTitleLabel_MouseLeftButtonUp;
            blankBorder.MouseLeftButtonDown += BlankBorder_MouseLeftButtonDown;
            // Must be set before FormulaState is assigned, since that setter builds a relative URI
            // from this path.
            CheckImagePath = "/RensaTro;component/Resource/Img/pop_select_icon@2x.png";

            // Convert.ToInt32 returns 0 for a missing (null) setting, so a missing AppType also
            // hides the group; a non-numeric value throws FormatException out of the constructor.
            // Width is zeroed as well because Hidden alone still keeps the layout space.
            if (Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]) == 0)
            {
                qqGroupContent.Visibility = Visibility.Hidden;
                qqGroupContent.Width = 0;
            }

            this.Loaded += TopMenuBar_Loaded;

#pragma warning disable CS4014 // 由于此调用不会等待，因此在调用完成前将继续执行当前方法
            // Runs GetQQ on the thread pool without awaiting, so the constructor returns at once.
            Task.Run(() =>
            {
                GetQQ();
            });
#pragma warning restore CS4014 // 由于此调用不会等待，因此在调用完成前将继续执行当前方法
        }

        private void OnSyncRecordEnabledStatusUpdated(bool opened)
        {
            // Invoke blocks the publishing thread until the UI update is done; Hidden rather than
            // Collapsed keeps the buttons' space so the bar layout does not shift.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (opened)
                {
                    SyncRecordBorder.Visibility = Visibility.Visible;
                    SyncTestBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    SyncRecordBorder.Visibility = Visibility.Hidden;
                    SyncTestBorder.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Handled stops the press from bubbling further. WPF delivers a double-click as a press
        /// with ClickCount 1 and then one with ClickCount 2, so a double-click first raises a drag
        /// request and then WindowMenuType.Auto.
        /// </summary>
        private void BlankBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ClickCount == 1)
            {
                OnDragMoveEvent?.Invoke();
            }
            else
            {
                WindowEvent?.Invoke(WindowMenuType.Auto);
            }
        }

        //主标题栏
        private void MainTitleLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Reads the global mouse state rather than the event args, so every move with the left
            // button down raises another drag request.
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

        /// <summary>
        /// Reads and writes _OpenImagePath; changing it does not refresh any icon, only the next
        /// FormulaState assignment picks it up.
        /// </summary>
        public string CheckImagePath
        {
            get
            {
                return _OpenImagePath;
            }
            set
            {
                _OpenImagePath = value;
            }
        }

        /// <summary>
        /// Applies the icon to formulaCloseItem at once, or clears it for null or empty; a later
        /// FormulaState assignment replaces that icon with the CheckImagePath image or null.
        /// </summary>
        public string CloseImagePath
        {
            get
            {
                return _CloseImagePath;
            }
            set
            {
                _CloseImagePath = value;
                if (!string.IsNullOrEmpty(value))
                {
                    formulaCloseItem.Icon = new Image()
                    {
                        Source = new BitmapImage(new Uri(value, UriKind.Relative))
                    };
                }
                else
                {
                    formulaCloseItem.Icon = null;
                }
            }
        }

        /// <summary>
        /// Keeps the checkmark on exactly one formula item: true gives formulaOpenItem the
        /// CheckImagePath icon and clears formulaCloseItem, false does the reverse. No
        /// PropertyChanged is raised.
        /// </summary>
        public bool FormulaState
        {
            get
            {
                return _FormulaState;
            }
            set
            {
                _FormulaState = value;
                if (_FormulaState)
                {
                    formulaOpenItem.Icon = new Image()
                    {
                        Source = new BitmapImage(new Uri(CheckImagePath, UriKind.Relative))
                    };
                    formulaCloseItem.Icon = null;
                }
                else
                {
                    formulaCloseItem.Icon = new Image()
                    {
                        Source = new BitmapImage(new Uri(CheckImagePath, UriKind.Relative))
                    };
                    formulaOpenItem.Icon = null;
                }
            }
        }

        /// <summary>
        /// Matches by reference against the named items; a sender that is not a MenuItem becomes
        /// null and, like any unmatched item, does nothing.
        /// </summary>
        private void FileMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == newVerticalMapMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "新建思维导图", "顶部菜单-文件-新建思维导图");
                FileEvent?.Invoke(FileMenuType.VerticalMap);
            }
            else if (item == newFlowChartMenuItem)
            {
                // The flow chart item is recorded by both trackers, while most other items use
                // only GoogleTrackManager.
                GoogleTrackManager.Instance.RecordEvent("其他", "新建流程图", "顶部菜单-文件-新建流程图");
                GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, newFlowChartMenuItem.Name);
                FileEvent?.Invoke(FileMenuType.FlowChart);

            }
            else if (item == newFolderMapMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "新建文件夹", "顶部菜单-文件-新建文件夹");
                FileEvent?.Invoke(FileMenuType.Folder);
            }
            else if (item == downloadMenuItem)
            {
                // downloadMenuItem already matched the non-null item here, so the ?. only guards a
                // null that cannot occur in this branch.
                GeneralTrackerManager.Instance.RecordClickEvent(this.GetType().Name, downloadMenuItem?.Name);
                FileEvent?.Invoke(FileMenuType.Sync);
            }
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses OriginalSource rather than sender because Click is a bubbling routed event, so
            // a handler attached to a parent menu still identifies the child item actually
            // clicked.
            var item = e.OriginalSource as MenuItem;
            if (item == copyMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "复制节点", "顶部菜单-编辑-节点复制");
                EditEevnt?.Invoke(EditMenuType.Copy);
            }
            else if (item == clipMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "剪切节点", "顶部菜单-编辑-节点剪切");
                EditEevnt?.Invoke(EditMenuType.Clip);
            }
            else if (item == pasteMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "粘贴节点", "顶部菜单-编辑-节点粘贴");
                EditEevnt?.Invoke(EditMenuType.Paste);
            }
            else if (item == deleteMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "删除节点", "顶部菜单-编辑-节点删除");
                EditEevnt?.Invoke(EditMenuType.Delete);
            }
            else if (item == findMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "查找节点", "顶部菜单-编辑-节点查找");
                EditEevnt?.Invoke(EditMenuType.Find);
            }
            else if(item == formulaOpenItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "开启公式模式", "顶部菜单-编辑-开启公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaOpen);
            }
            else if (item == formulaCloseItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "关闭公式模式", "顶部菜单-编辑-关闭公式模式");
                EditEevnt?.Invoke(EditMenuType.FormulaClose);
            }
        }

        private void ViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Compares sender, so this handler must be attached to each item directly; attached to
            // a parent it would see the parent and match nothing.
            var item = sender as MenuItem;
            if (item == zoomOutMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "缩小画布", "顶部菜单-视图-缩小画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomOut);
            }
            else if (item == zoomInMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "放大画布", "顶部菜单-视图-放大画布");
                ViewEvent?.Invoke(ViewMenuType.ZoomIn);
            }
        }

        private void WindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // No branch raises WindowMenuType.Auto; that value comes only from a double-click on
            // blankBorder.
            var item = sender as MenuItem;
            if (item == maxmumMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "窗口最大化", "顶部菜单-窗口-窗口最大化");
                WindowEvent?.Invoke(WindowMenuType.Maxmum);
            }
            else if (item == minimumMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "窗口最小化", "顶部菜单-窗口-窗口最小化");
                WindowEvent?.Invoke(WindowMenuType.Minmum);
            }
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {

            // Each matched item raises the HelpMenuType of the same position in its branch, with
            // the tracking call first.
            var item = sender as MenuItem;
            if (item == helpMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "帮助页面", "顶部菜单-帮助-帮助页面");
                HelpEvent?.Invoke(HelpMenuType.Help);
            }
            else if (item == helpDocItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "帮助页面", "顶部菜单-帮助-入门指南");
                HelpEvent?.Invoke(HelpMenuType.HelpDoc);
            }
            else if (item == logMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "公式指南", "顶部菜单-帮助-公式指南");
                HelpEvent?.Invoke(HelpMenuType.Log);
            }
            else if (item == helpLatexMenuItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "日志文件", "顶部菜单-帮助-日志文件");
                HelpEvent?.Invoke(HelpMenuType.HelpLatex);
            }
            else if (item == logDataItem)
            {
                GoogleTrackManager.Instance.RecordEvent("其他", "日志文件", "顶部菜单-帮助-数据文件");
                HelpEvent?.Invoke(HelpMenuType.DataPath);
            }
        }

        private void SetupMenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the popup on every click, swapping in the cached image only when one is present.
        /// </summary>
        private void QqGroupContent_MouseUp(object sender, MouseButtonEventArgs e)
        {
            GoogleTrackManager.Instance.RecordEvent("其他", "QQ交流群", "顶部菜单-帮助-QQ交流群");
            if (qqBitmapImage != null)
            {
                popImage.Source = qqBitmapImage;
            }
            qqImgPop.IsOpen = true;
        }

        private async void GetQQ()
        {
        }

        /// <summary>
        /// Copies the image into a Bitmap, encodes it as PNG into memory and rewinds to position 0
        /// so decoding starts at the first byte. OnLoad makes EndInit read the whole stream, so the
        /// result stays valid after the using block disposes it. The passed-in image is disposed
        /// here and must not be used by the caller afterwards.
        /// </summary>
        private BitmapImage ConvertImageToBitmapImage(System.Drawing.Image image)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                var bitmap = new System.Drawing.Bitmap(image);
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                image.Dispose();
                bitmap.Dispose();
                return bitmapImage;
            }
        }

        /// <summary>
        /// The sync buttons only forward the click; visibility is controlled by
        /// OnSyncRecordEnabledStatusUpdated.
        /// </summary>
        private void SyncRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            OnSyncRecordEvent?.Invoke();
        }

        private void SyncTestBtn_Click(object sender, RoutedEventArgs e)
        {
            OnSyncTestEvent?.Invoke();
        }

        private void DataBackupBtn_Click(object sender, RoutedEventArgs e)
        {
            OnDataBackupEvent?.Invoke();
        }

        /// <summary>
        /// Raises the same event as DataBackupBtn_Click, so both entry points lead to one host
        /// handler.
        /// </summary>
        private void fileRecoverItem_Click(object sender, RoutedEventArgs e)
        {
            OnDataBackupEvent?.Invoke();
        }

        /// <summary>
        /// Requires an online user with a non-empty UserID before fetching goods; otherwise it
        /// shows an error and returns.
        /// </summary>
        private void PayTestBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!User.Instance.isOnline || string.IsNullOrEmpty(User.Instance.UserID))
            {
                MindMessageBox.ShowError("请登录后尝试", null);
                return;
            }

            List<GoodsInfo> goodsInfoList = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);

            // A null result and an empty list are both treated as a failed request and reported to
            // the user.
            if (goodsInfoList != null && goodsInfoList.Count > 0)
            {
                VipWindow.ShowVipWindow(goodsInfoList, "测试");
            }
            else
            {
                MindMessageBox.ShowError("请求会员信息失败！", "请检查网络后重试");
            }
        }

        /// <summary>
        /// Stores the link returned for goodsInfo on that same object, so the caller's instance is
        /// changed in place.
        /// </summary>
        private void RequestPayLink(GoodsInfo goodsInfo)
        {
            var link = ServerSessionUtil.GetWeChatPayQrCodeUrl(goodsInfo);

            goodsInfo.PayLink = link;
        }
    }
}
