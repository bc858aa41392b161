/*
 * Runs a single-instance modal VIP purchase window. ShowVipWindow reuses an open instance or
 * creates one, records a view event, starts background polling, loads the goods into the pay panel
 * and shows the window modally. Success is detected in two ways: the pay panel raises
 * PaySuccessEvent, or the poll sees VIPExpireTime change while the user is VIP. Either way
 * ShowSuccess(true) records tracking events, switches to the success panel and closes the window
 * two seconds later. The isClosed flag is shared between the UI thread and the polling task, and
 * setting it stops the poll.
 */
using RensaTro.ViewModel;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ELLEDEX.Tracker.Model;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// VipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipWindow : Window
    {
        /// <summary>
        /// Private, so new windows come only from ShowVipWindow, which stores them in _instance.
        /// </summary>
        private VipWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            Closed += VipWindow_Closed;
            MouseLeftButtonDown += VipWindow_MouseLeftButtonDown;
            payPanel.PaySuccessEvent += PayPanel_PaySuccessEvent;
            // Non-VIP users get a subscribe prompt; VIP users keep the text set in markup.
            if (!User.Instance.IsVIP)
            {
                tbLifeLongVip.Text = "现在订阅，可获得VIP特权";
            }
        }

        private void PayPanel_PaySuccessEvent(bool success, string exception)
        {
            // Marshals to the UI thread before touching panels; the success and exception
            // arguments are not read here.
            this.Dispatcher.Invoke(() =>
            {
                this.ShowSuccess(true);
            });
        }

        private void VipWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button anywhere on the window and dragging moves it.
            DragMove();
        }

        /// <summary>
        /// 支付窗口关闭事件
        /// </summary>
        private void VipWindow_Closed(object sender, EventArgs e)
        {
            // Set first so the polling loop exits on its next check.
            isClosed = true;
            // Called before the IsVIP check so that check sees the state this call leaves, and the
            // cancel event is recorded only if the user is still not VIP.
            UIUtil.LoginUserByInfo();
            if (!User.Instance.IsVIP)
            {
                GoogleTrackManager.Instance.RecordCancelVIP(_functionID);
            }
        }

        /// <summary>
        /// Written on the UI thread and read by the polling task.
        /// </summary>
        private bool isClosed = false;
        private static VipWindow _instance;
        /// <summary>
        /// Passed as the source to every tracking call and to the purchase model.
        /// </summary>
        private string _functionID = "";

        public static VipWindow Instance => _instance;

        /// <summary>
        /// 显示支付页面
        /// </summary>
        public static VipWindow ShowVipWindow(List<GoodsInfo> goodsInfo, string functionID)
        {
            // A second call while the window is still open returns the existing window unchanged,
            // so its goodsInfo and functionID are not used.
            if (_instance == null || _instance.isClosed)
            {
                _instance = new VipWindow();
            }
            else
            {
                return _instance;
            }

            // Set before any tracking call, because both the view event and the success path read
            // it.
            _instance._functionID = functionID;

            GoogleTrackManager.Instance.RecordViewVIP(_instance._functionID);

            // Resets a fresh window to show the pay panel rather than the success panel.
            _instance.ShowSuccess(false);
            // Polling starts before the goods check, so it also starts when loading the goods fails;
            // the window is then marked closed, which stops it.
            _instance.LoadSuccessInquiry();

            // With null goods the window is never shown; the caller gets back an instance already
            // marked closed.
            if (goodsInfo == null)
            {
                _instance.isClosed = true;
                Logger.LogException("goodsInfo为null,请求商品信息失败！", null);
                MindMessageBox.ShowError("请求商品信息失败！");
                return _instance;
            }

            // Highest buyCount first, for example counts 1, 12, 3 become 12, 3, 1.
            goodsInfo = goodsInfo.OrderByDescending(s => s.buyCount).ToList();

            _instance.payPanel.UpdateGoodsInfo(goodsInfo, (success, exception) =>
            {
                // The loading image is hidden whether or not loading succeeded.
                _instance.payPanel.imgLoading.Visibility = Visibility.Collapsed;

                if (!success)
                {
                    Logger.LogException("加载商品信息出错！\r\n" + exception, null);
                    MindMessageBox.ShowError($"加载会员信息出错，请稍后重试！");
                }
            });
            _instance.tbUserAccount.Text = User.Instance.Email;
            // Blocks until the window closes, so on this path the returned instance is already
            // closed.
            _instance.ShowDialog();
            return _instance;
        }

        public void LoadSuccessInquiry()
        {
            // Baseline captured on the calling thread; a purchase shows up as any later value that
            // differs from it.
            string beginValue = User.Instance.VIPExpireTime;
            Task.Run(() =>
            {
                while (!_instance.isClosed)
                {
                    UIUtil.UserLog();
                    string stillValue = User.Instance.VIPExpireTime;
                    // Needs all three conditions; for example, a null baseline followed by a
                    // non-empty value while IsVIP is true counts as success, but a null or empty
                    // value never does.
                    if (User.Instance.IsVIP && !string.IsNullOrEmpty(stillValue) && !stillValue.Equals(beginValue))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (User.Instance.IsVIP)
                            {
                                tbLifeLongVip.Text = "您已经是VIP，可续费成永久会员";
                            }
                            this.ShowSuccess(true);
                        });
                        // Ends polling after the first detected success; otherwise it checks again
                        // every second.
                        return;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            });
        }

        private void ShowSuccess(bool show)
        {
            if (show)
            {
                // Placeholder recorded when no goods item is selected.
                string price = "未赋值";
                GoodsInfo goodInfo = payPanel.CurrentGoodsInfo;
                if (goodInfo != null)
                {
                    price = goodInfo.RealPrice.ToString();
                }
                GoogleTrackManager.Instance.RecordPayVIP(_functionID);
                string installTime = ConfigHelper.GetInstallTime();
                if (!string.IsNullOrEmpty(installTime))
                {
                    installTime = Utils.GetTimeGap(installTime);
                }
                GoogleTrackManager.Instance.RecordPayment(price, installTime);

                PurchaseTrackModel model = GetPurchaseTrackModel();
                GeneralTrackerManager.Instance.RecordPurchase(model);

                this.payPanel.Visibility = Visibility.Collapsed;
                this.paySuccessPanel.Visibility = Visibility.Visible;
                DelayClose();
                return;
            }
            this.payPanel.Visibility = Visibility.Visible;
            this.paySuccessPanel.Visibility = Visibility.Collapsed;
        }

        public PurchaseTrackModel GetPurchaseTrackModel()
        {
            PurchaseTrackModel model = new PurchaseTrackModel();
            var info = payPanel.CurrentGoodsInfo;
            if (info != null)
            {
                // Amount in hundredths, for example a RealPrice of 29.9 gives 2990.
                var price = (int)Math.Round(info.RealPrice * 100);
                model.purchase_amount = price;
                var buyCount = info.buyCount;
                model.purchase_length = Utils.GetPurchaseLength(buyCount);
                model.purchase_discount = info.discount;
                model.purchase_times = 1;
                model.purchase_state = "success";
                model.purchase_source = this._functionID;
                // Only a checked WeChat button gives "wechat"; unchecked or null gives "alipay".
                if (payPanel.wechatPayBtn.IsChecked == true)
                {
                    model.purchase_mode = "wechat";
                }
                else
                {
                    model.purchase_mode = "alipay";
                }
                model.purchase_type = "normal";
            }

            var installTime = ConfigHelper.GetInstallTicks();
            if (!string.IsNullOrEmpty(installTime))
            {
                long time;
                // If parsing fails, time stays 0 and install_time is set to 0.
                long.TryParse(installTime, out time);
                model.install_time = time;
            }

            return model;
        }

        private void DelayClose()
        {
            Task.Run(() =>
            {
                // Leaves the success panel visible for two seconds; Close goes through the
                // Dispatcher because this runs on a pool thread.
                System.Threading.Thread.Sleep(2000);
                this.Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
            });
        }

        private void PayInstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            PayInstructionWindow payInstruction = new PayInstructionWindow();
            payInstruction.ShowDialog();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing fires VipWindow_Closed, which refreshes the user and records a cancel if the
            // user is still not VIP.
            this.Close();
        }
    }
}
