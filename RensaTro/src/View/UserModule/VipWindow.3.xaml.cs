/*
 * Shows one reusable modal window for buying VIP membership. ShowVipWindow records a view event,
 * resets the window to the pay panel, starts a background poll of the user's VIP expiry time,
 * loads goods into the pay panel and then blocks in ShowDialog. When the poll sees the purchase
 * take effect, it shows the success panel on the UI thread, records a payment event and closes the
 * window two seconds later. On close, user info is reloaded and a cancel event is recorded if the
 * user is still not VIP. The isClosed flag is shared between the window and the poll thread: it
 * ends the loop and makes the next call build a new window.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// VipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipWindow : Window
    {
        /// <summary>
        /// Read by the polling task on a background thread. Once it is set, ShowVipWindow builds a
        /// new instance, because a closed WPF window cannot be shown again.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// Private, so instances are created only through ShowVipWindow.
        /// </summary>
        private VipWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            Closed += VipWindow_Closed;
            this.MouseLeftButtonDown += VipWindow_MouseLeftButtonDown;
        }
        /// <summary>
        /// Lets the user drag the window by any area that does not handle the mouse press itself.
        /// </summary>
        private void VipWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void VipWindow_Closed(object sender, EventArgs e)
        {
            // Set first so the polling loop exits at its next check.
            isClosed = true;
            //关闭的时候
            UIUtil.LoginUserByInfo();
            // Checked after LoginUserByInfo, so the VIP status it sees comes after that reload.
            if (!ELLEDEX.Constant.User.Instance.IsVIP)//未升级vip也统计。
            {
                TrackManager.Instance.RecordCancelVIP(ABTestManager.GetInstance().GetLabelForTestName(ABTestName.Test_Pay1), _functionID);
            }
        }

        /// <summary>
        /// The reused window; it is replaced when it is null or already closed.
        /// </summary>
        private static VipWindow _instance;

        private string _functionID = "";
        /// <summary>
        /// Blocks until the dialog closes, except when goodsInfo is null, and returns the instance
        /// either way.
        /// </summary>
        public static VipWindow ShowVipWindow(List<GoodsInfo> goodsInfo, string functionID)
        {

            if (_instance == null || _instance.isClosed)
            {
                _instance = new VipWindow();
            }
            _instance._functionID = functionID;
            TrackManager.Instance.RecordViewVIP(ABTestManager.GetInstance().GetLabelForTestName(ABTestName.Test_Pay1), _instance._functionID);
            // Resets a reused window to the pay panel in case its last showing ended on the
            // success panel.
            _instance.ShowSuccess(false);
            // Started before ShowDialog, since ShowDialog blocks this thread until the window
            // closes.
            _instance.LoadSuccessInquiry();

            // When there are no goods, returns without showing the dialog, marked closed so the
            // polling loop stops and the next call builds a fresh window.
            if (goodsInfo == null)
            {
                _instance.isClosed = true;
                Logger.LogException("goodsInfo为null,请求商品信息失败！", null);
                MindMessageBox.ShowError("请求商品信息失败！", null);
                return _instance;
            }
            // Passes the goods to the pay panel in ascending buyCount order.
            var list = goodsInfo.OrderBy(s => s.buyCount).ToList();
            // The callback hides the loading image whether loading succeeded or failed.
            _instance.payPanel.UpdateGoodsInfo(list, (success, exception) =>
            {
                _instance.payPanel.imgLoading.Visibility = Visibility.Collapsed;
                if (!success)
                {
                    Logger.LogException("加载商品信息出错！\r\n" + exception, null);
                    MindMessageBox.ShowError("加载会员信息出错，请稍后重试！", null);
                }
            });

            _instance.ShowDialog();
            return _instance;
        }

        /// <summary>
        /// 接收升级服务器消息，变化用户等级
        /// </summary>
        public void LoadSuccessInquiry()
        {
            //循环接收服务器消息
            var beginValue = ELLEDEX.Constant.User.Instance.VIPExpireTime;
            // Polls once a second. Success needs IsVIP plus a non-empty expiry that differs from
            // the value captured before polling, so a user who was already VIP only counts as
            // successful once a renewal changes the expiry.
            Task.Run(() =>
            {
                while (!_instance.isClosed)
                {
                    UIUtil.UserLog();
                    var vipExpireTime = ELLEDEX.Constant.User.Instance.VIPExpireTime;
                    if (ELLEDEX.Constant.User.Instance.IsVIP && !string.IsNullOrEmpty(vipExpireTime) && !vipExpireTime.Equals(beginValue))
                    {
                        // Panel changes must run on the dispatcher thread, and the break ensures
                        // success is handled only once.
                        Dispatcher.Invoke(() => { ShowSuccess(true); });
                        break;
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            });

        }

        private void ShowSuccess(bool show)
        {
            if (show)
            {
                // Placeholder recorded as the price when no goods item is selected.
                var price = "未赋值";
                var nowBuy = payPanel.CurrentGoodsInfo;
                if (nowBuy != null)
                {
                    price = nowBuy.RealPrice.ToString();
                }
                TrackManager.Instance.RecordPayVIP(price, ABTestManager.GetInstance().GetLabelForTestName(ABTestName.Test_Pay1), _functionID);
                payPanel.Visibility = Visibility.Collapsed;
                paySuccessPanel.Visibility = Visibility.Visible;
                DelayClose();
            }
            else
            {
                payPanel.Visibility = Visibility.Visible;
                paySuccessPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void DelayClose()
        {
            // Waits on a pool thread so the success panel stays visible and responsive for two
            // seconds, then sends Close back through the dispatcher.
            Task.Run(() =>
            {
                Thread.Sleep(2000);
                Dispatcher.Invoke(() =>
                {
                    Close();
                });
            });
        }

        /// <summary>
        /// Closing here runs VipWindow_Closed, which records a cancel event if the user is still
        /// not VIP.
        /// </summary>
        private void cancelBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
