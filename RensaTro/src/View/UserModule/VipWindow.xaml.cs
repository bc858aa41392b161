/*
 * Membership purchase window kept as one shared instance, built or reused by ShowVipWindow. On
 * open it records the user's VIP expiry string as a baseline and starts a background loop that
 * refreshes user data every second. A purchase counts as done when the user is VIP and the expiry
 * differs from that baseline; the payment panel's success event applies the same test. ShowSuccess
 * then sends the purchase to several tracking sinks, swaps to the success panel and closes after
 * two seconds. Closing sets isClosed, which stops the loop and lets the next ShowVipWindow call
 * build a new window; a login notification updates the account display and either closes (already
 * VIP) or restarts polling.
 */
using GoogleAnalysis.Shared;
using RensaTro.Data;
using RensaTro.UserAccount;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using NetPowAnalysisUnite;
using NetPowAnalysisUnite.MsgModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker.Model;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.IncidentReporting;

namespace RensaTro.View.UserModule
{
    public partial class VipWindow : Window
    {
        /// <summary>
        /// Set when a login update finds the user already VIP; it ends every polling loop.
        /// </summary>
        bool isAlreadyOpenedVip = false;
        /// <summary>
        /// Set by the Closed handler, by a poll that sees a purchase, and by ShowVipWindow when
        /// goods are missing; read by ShowVipWindow, the polling loop and GetUserInformation.
        /// </summary>
        bool isClosed = false;
        /// <summary>
        /// The single window handed out by ShowVipWindow and Instance.
        /// </summary>
        private static VipWindow _instance;

        /// <summary>
        /// Visit statistics gathered on load and uploaded by MainWindow_Closed.
        /// </summary>
        bool OpenPageIsVip;
        int Days;
        int TimesOfEnteringVIPInterface;
        bool Purchased;

        /// <summary>
        /// Entry point passed to ShowVipWindow and attached to every VIP tracking event.
        /// </summary>
        private string _functionID = "";
        /// <summary>
        /// Expiry string at open; a different expiry while VIP is read as a completed purchase.
        /// </summary>
        private string OpenPageVIPExpirationTime = "";


        /// <summary>
        /// Private, so windows are created only through ShowVipWindow.
        /// </summary>
        private VipWindow()
        {
            this.InitializeComponent();

            UIUtil.SetOwnerToMainWindow(this);
            // VipWindow_Closed is added before MainWindow_Closed, so it runs first and refreshes
            // the user before MainWindow_Closed decides whether a purchase happened.
            this.Closed += VipWindow_Closed;
            this.MouseLeftButtonDown += VipWindow_MouseLeftButtonDown;
            this.payPanel.PaySuccessEvent += PayPanel_PaySuccessEvent;

            var vip = User.Instance.IsVIP;

            this.Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
            // Stays subscribed until UpdateUserButtonState handles a logged-in user.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }

        // 窗口加载完毕后
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.RestrictionTypeTb.Text = "节点数量";
            this.QuantityTb.Text = "20";

            AnalysisServices.SendDataBuriedPoint("vip界面");
            NetPowAnalysisManager.ReportPageLoad("vip界面");
            TrackManager.Instance.RecordEvent(new TrackModel("VIP浏览", "进入VIP购买页面", ""));
            if (User.Instance.IsVIP)
            {
                VIPExpirationTime.Visibility = Visibility.Visible;
                VIPExpirationTime.Text = "会员到期时间：" + User.Instance.VIPExpireTime;
            }
            else
            {
                VIPExpirationTime.Visibility = Visibility.Collapsed;
            }
            // VIP state at open, reported on close next to the later Purchased flag.
            this.OpenPageIsVip = User.Instance.IsVIP;
            string installTime = ConfigHelper.GetInstallTime();
            //安装天数
            this.Days = Utils.GetTimeGapInt(installTime);
            //进入vip界面的次数
            this.TimesOfEnteringVIPInterface = ConfigHelper.GetTimesOfEnteringVIPInterface();
            // Stored count plus one is saved back each load, e.g. stored 4 becomes 5 and 5 is
            // uploaded on close.
            this.TimesOfEnteringVIPInterface++;
            ConfigHelper.SetTimesOfEnteringVIPInterface(TimesOfEnteringVIPInterface);
        }

        // 窗口关闭后
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordEvent(new TrackModel("VIP浏览", "离开VIP购买页面", ""));
            //购买成功了
            if (User.Instance.IsVIP && !OpenPageVIPExpirationTime.Equals(User.Instance.VIPExpireTime))
            {
                this.Purchased = true;
            }
            else
            {
                this.Purchased = false;
            }
            SelfBuiltWarehouseDataUpload.VIPAccessDataUpload(OpenPageIsVip, Days, TimesOfEnteringVIPInterface, Purchased, _functionID);
        }

        // 支付成功
        private void PayPanel_PaySuccessEvent(bool success, string exception)
        {
            // The success and exception arguments are ignored; only the current user state
            // decides, so if it has not been refreshed yet the retry message is shown instead.
            if (User.Instance.IsVIP && !OpenPageVIPExpirationTime.Equals(User.Instance.VIPExpireTime))
            {
                // Runs ShowSuccess on the window's UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    ShowSuccess(true);
                });
                return;
            }

            MindMessageBox.ShowQuestion("提示", "未能获取本次订单信息,请稍后重试", "确认");
        }

        private void VipWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void VipWindow_Closed(object sender, EventArgs e)
        {
            // Ends the polling loop and makes ShowVipWindow build a new window next time.
            isClosed = true;
            // 关闭时重新获取一遍用户信息
            UserAccountHelper.DefaultAccount.LoginUserByInfo();

            // Checked after the refresh above, so only a user still not VIP records a cancel.
            if (!User.Instance.IsVIP)
            {
                TrackManager.Instance.RecordCancelVIP(_functionID);
            }
        }

        public static VipWindow Instance
        {
            get { return _instance; }
        }

        public static VipWindow ShowVipWindow(List<GoodsInfo> goodsInfo, string functionID)
        {
            // An open window is returned as is, without updating its entry point or reloading
            // goods.
            if (_instance == null || _instance.isClosed)
            {
                _instance = new VipWindow();
            }
            else
            {
                return _instance;
            }
            _instance._functionID = functionID;
            TrackManager.Instance.RecordViewVIP(_instance._functionID);
            // Resets the view to the payment panel.
            _instance.ShowSuccess(false);
            // Must be set before LoadSuccessInquiry, which copies it as the value to compare
            // against.
            _instance.OpenPageVIPExpirationTime = User.Instance.VIPExpireTime;
            // 一打开会员弹窗就进行检查
            _instance.LoadSuccessInquiry();
            if (goodsInfo == null)
            {
                // Returns without calling ShowDialog, marked closed so the polling loop stops and
                // the next call builds a fresh window.
                _instance.isClosed = true;
                Logger.LogException("goodsInfo为null,请求商品信息失败！", null);
                MindMessageBox.ShowError("请求商品信息失败！");
                return _instance;
            }

            // 按照价格进行排序
            goodsInfo = goodsInfo.OrderByDescending(s => s.RealPrice).ToList();

            // The callback hides the loading image whether or not loading succeeded.
            _instance.payPanel.UpdateGoodsInfo(goodsInfo, (success, exception) =>
              {
                  _instance.payPanel.imgLoading.Visibility = Visibility.Collapsed;
                  if (!success)
                  {
                      Logger.LogException("加载商品信息出错！\r\n" + exception, null);
                      MindMessageBox.ShowError("加载会员信息出错，请稍后重试！");
                  }
              });

            if (App.Platform == DataServicesPlatform.Official)
            {
                // The Official platform checks UserID and shows EvritraID; other platforms check
                // token and show Email.
                _instance.tbUserAccount.Text = string.IsNullOrEmpty(User.Instance.UserID) ? "未登录" : User.Instance.EvritraID;
            }
            else
            {
                _instance.tbUserAccount.Text = string.IsNullOrEmpty(User.Instance.token) ? "未登录" : User.Instance.Email;
            }

            // Blocks until the window closes, so the instance is returned only afterwards.
            _instance.ShowDialog();
            return _instance;
        }

        /// <summary>
        /// 打开会员页面之后的支付成功查询
        /// </summary>
        public void LoadSuccessInquiry()
        {
            // Captured once; later changes to the field do not affect this loop. Each call starts
            // its own loop.
            var beginValue = this.OpenPageVIPExpirationTime;
            Task.Run(() =>
            {
                // Runs while the window is open, the user is logged in and no login update has
                // found an existing VIP.
                while (!_instance.isClosed && UserAccountHelper.IsLogin && !isAlreadyOpenedVip)
                {
                    // Refreshes user data by platform so VIPExpireTime below reflects the server.
                    if (UserAccountHelper.CurrentPlatform == DataServicesPlatform.Official)
                    {
                        UserAccountHelper.DefaultAccount.LoginUserByInfo();
                    }
                    else
                    {
                        UIUtil.UserLog(App.Platform);
                    }

                    string newer = User.Instance.VIPExpireTime;
                    // Needs a non-empty expiry that differs from the baseline while the user is
                    // VIP.
                    if (User.Instance.IsVIP && !string.IsNullOrEmpty(newer) && !newer.Equals(beginValue))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // Setting isClosed here stops this and any other running loop, since
                            // all of them test it.
                            _instance.isClosed = true;
                            // 支付成功赠送积分
                            PaySuccessSendIntegral();
                            ShowSuccess(true);
                            Console.WriteLine("进入支付上报中");
                        });
                        return;
                    }

                    //每个线程查询间隔1秒
                    Thread.Sleep(1000);
                }

            });

        }

        /// <summary>
        /// 支付成功赠送积分
        /// </summary>
        private void PaySuccessSendIntegral()
        {
            // 如果积分不为空，并且不为空字符串，还需要大于等于10才可以赠送积分
            if (!string.IsNullOrEmpty(User.Instance.points) && !string.IsNullOrEmpty(User.Instance.token) && double.Parse(User.Instance.points) >= 10)
            {
                // Reached only with a token and points of at least 10, e.g. points "25" gives 25 ≥
                // 10 and sends "10".
                ServerHelp serverHelp = new ServerHelp();
                serverHelp.UpdateIntegral("10");
            }
        }

        private void ShowSuccess(bool show)
        {
            if (show)
            {
                // Placeholder kept when no goods item is selected.
                string price = "未赋值";
                GoodsInfo goodsInfo = payPanel.CurrentGoodsInfo;
                if (goodsInfo != null)
                {
                    price = goodsInfo.RealPrice.ToString();
                }
                TrackManager.Instance.RecordPayVIP(_functionID);

                // 记录实际购买金额与安装时间
                string installTime = ConfigHelper.GetInstallTime();
                // Converted with GetTimeGap only when an install time is stored; otherwise the
                // empty value is recorded.
                if (!string.IsNullOrEmpty(installTime))
                {
                    installTime = Utils.GetTimeGap(installTime);
                }
                TrackManager.Instance.RecordPayment(price, installTime);

                // 增加记录会员支付成功上传python采集器
                PurchaseTrackModel trackModel = GetPurchaseTrackModel();
                TrackManager.Instance.RecordEvent(trackModel);

                AnalysisServices.SendDataBuriedPoint($"付费归因：{MindMap.PaymentSource}");
                NetPowAnalysisManager.ReportPageLoad($"付费归因：{MindMap.PaymentSource}");
                // With no FileTreeNodeMgr instance the null-conditional leaves the count empty in
                // the text.
                AnalysisServices.SendDataBuriedPoint($"购买成功-{FileTreeNodeMgr.GetInstance()?.Nodes.Count}");
                NetPowAnalysisManager.ReportPageLoad($"购买成功-{FileTreeNodeMgr.GetInstance()?.Nodes.Count}");

                UploadToSelfBuiltWarehouse();

                payPanel.Visibility = Visibility.Collapsed;
                paySuccessPanel.Visibility = Visibility.Visible;
                // Keeps the success panel visible for two seconds before closing.
                DelayClose();
            }
            else
            {
                payPanel.Visibility = Visibility.Visible;
                paySuccessPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void UploadToSelfBuiltWarehouse()
        {
            GoodsInfo goodsInfo = payPanel.CurrentGoodsInfo;
            if (goodsInfo != null)
            {
                PurchaseEventParamModel.PurchaseCategory category = GetPurchaseCategory(goodsInfo.buyCount);
                // Price in cents, e.g. RealPrice 29.9 gives 2990.
                int amount = (int)Math.Round(goodsInfo.RealPrice * 100);
                string orderId, paymentType;
                // A checked first button selects that channel; unchecked or null falls to the
                // other channel and its order number.
                if (payPanel.wechatPayBtn.IsChecked.GetValueOrDefault())
                {
                    paymentType = "wechat";
                    orderId = goodsInfo.WeChatOrderNumber;
                }
                else
                {
                    paymentType = "alipay";
                    orderId = goodsInfo.AliPayOrderNumber;
                }
                NetPowAnalysisManager.ReportPurchase(category, amount, "CNY", paymentType, orderId, true, MindMap.PaymentSource);
            }
        }

        //获取会员购买成功后导向python采集器数据
        private PurchaseTrackModel GetPurchaseTrackModel()
        {
            // Without a selected goods item only install_time is filled; other fields keep their
            // defaults.
            PurchaseTrackModel trackModel = new PurchaseTrackModel();
            GoodsInfo goodsInfo = payPanel.CurrentGoodsInfo;
            if (goodsInfo != null)
            {
                //价格
                int price = (int)Math.Round(goodsInfo.RealPrice * 100);
                trackModel.purchase_amount = price;

                //购买时长
                int buycount = goodsInfo.buyCount;
                trackModel.purchase_length = Utils.GetPurchaseLength(buycount);
                //折扣
                trackModel.purchase_discount = goodsInfo.discount;
                //购买次数
                trackModel.purchase_times = 1;
                //购买状态
                trackModel.purchase_state = "success";
                // 购买入口
                trackModel.purchase_source = _functionID;

                //购买方式
                if (payPanel.wechatPayBtn.IsChecked.GetValueOrDefault())
                {
                    trackModel.purchase_mode = "wechat";
                }
                else
                {
                    trackModel.purchase_mode = "alipay";
                }

                //购买类型
                trackModel.purchase_type = "normal";
            }

            //安装时间
            trackModel.install_time = ConfigHelper.GetInstallTicks();

            return trackModel;
        }

        private void DelayClose()
        {
            Task.Run(() =>
            {
                // Waits on a pool thread, then closes on the UI thread, which raises both Closed
                // handlers.
                Thread.Sleep(2000);
                Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
            });
        }

        private void PayInstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            PayInstructionWindow win = new PayInstructionWindow();
            win.ShowDialog();
        }

        //关闭会员弹窗
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The retention offer appears only when the user lacks a token or VIP status and has
            // not accepted it before; otherwise the window just closes.
            if ((string.IsNullOrEmpty(User.Instance.token) || !User.Instance.IsVIP) && !(Properties.Settings.Default.IsAlreadyOpenRetainWindow))
            {
                // With no goods loaded the click does nothing and the window stays open.
                if (payPanel.GoodsInfos != null)
                {
                    // Highest and second-highest items by RealPrice; ElementAt(1) requires at
                    // least two items.
                    GoodsInfo firstPrice = payPanel.GoodsInfos.OrderByDescending(x => x.RealPrice).ElementAt(0);
                    GoodsInfo secondPrice = payPanel.GoodsInfos.OrderByDescending(x => x.RealPrice).ElementAt(1);

                    // 计算差价
                    double differencePrice = Math.Abs(Math.Round(firstPrice.price - secondPrice.RealPrice, 0));

                    if (!PayPanel.priceCutDownTestDefaultRole())
                    {
                        // In this branch the difference starts from 159, lowered to 149 when the
                        // points offer applies, e.g. 149 − 99 gives 50; the retention price is set
                        // to 159 before the reduction.
                        double startPriceInRetainWindow = 159;
                        if (payPanel.IsShowIntergalActivePrice())
                        {
                            secondPrice.RetainWindowPrice = startPriceInRetainWindow;
                            startPriceInRetainWindow -= 10;
                        }
                        differencePrice = Math.Abs(Math.Round(startPriceInRetainWindow - secondPrice.RealPrice, 0));
                    }
                    else
                    {
                        if (payPanel.IsShowIntergalActivePrice())
                        {
                            secondPrice.RetainWindowPrice = secondPrice.RealPrice;
                            // 计算折扣
                            double discount = (firstPrice.RealPrice - 10) / firstPrice.price; ;
                            secondPrice.discount = discount;
                        }
                    }

                    RetainWindow retainWindow = new RetainWindow(secondPrice, differencePrice)
                    {
                        Owner = this,
                    };

                    // 是否是关闭自身弹栈
                    if (retainWindow.ShowDialog().GetValueOrDefault())
                    {
                        Properties.Settings.Default.IsAlreadyOpenRetainWindow = true;
                        this.Close();
                    }
                }
            }
            else
            {
                this.Close();
            }
        }

        private async void GetUserInformation(bool state)
        {
            try
            {
                // Runs the update on the UI thread and skips it once the window has closed;
                // failures are logged.
                this.Dispatcher.Invoke(() =>
                {
                    if (!this.isClosed)
                    {
                        this.UpdateUserButtonState(User.Instance);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException($"获取用户信息时出错", ex);
            }
        }

        private void UpdateUserButtonState(User user)
        {
            if (user != null)
            {
                // A logged-out user returns early, so the subscription stays and a later login
                // notification tries again.
                if (UserAccountHelper.IsLogin)
                {
                    this.tbUserAccount.Text = App.Platform == DataServicesPlatform.Official ? User.Instance.EvritraID : User.Instance.Email;
                    this.payPanel.UpdateState(user);
                    this.OpenPageIsVip = User.Instance.IsVIP;
                    //只赋值一次
                    if (string.IsNullOrWhiteSpace(OpenPageVIPExpirationTime))
                    {
                        OpenPageVIPExpirationTime = User.Instance.VIPExpireTime;
                    }
                    if (User.Instance.IsVIP)
                    {
                        VIPExpirationTime.Visibility = Visibility.Visible;
                        VIPExpirationTime.Text = "会员到期时间：" + User.Instance.VIPExpireTime;
                    }
                    else
                    {
                        VIPExpirationTime.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    return;
                }

                // An existing VIP cannot buy, so the window closes and all polling stops;
                // otherwise polling is restarted with fresh login data.
                if (User.Instance.GetUserLevel() == UserLevel.VIP)// 会员弹窗进入已经是vip，无法购买
                {
                    isAlreadyOpenedVip = true;
                    this.Close();
                    MMMessageBox.Show(LanguageHelper.GetValue("AlreadyVIP"), 1500);
                }
                else
                {
                    LoadSuccessInquiry();
                }
                // One logged-in update is enough, so no further login notifications are handled.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Unsubscribe(GetUserInformation);

            }
        }

        /// <summary>
        /// Maps the purchased count to a reporting category, e.g. 3 gives VipQuarter and 13 gives
        /// VipTrial; any other count gives Unknown.
        /// </summary>
        public static PurchaseEventParamModel.PurchaseCategory GetPurchaseCategory(int buyCount)
        {
            switch (buyCount)
            {
                case 1:
                    return PurchaseEventParamModel.PurchaseCategory.VipMonth;
                case 3:
                    return PurchaseEventParamModel.PurchaseCategory.VipQuarter;
                case 12:
                    return PurchaseEventParamModel.PurchaseCategory.VipYear;
                case 13:
                    return PurchaseEventParamModel.PurchaseCategory.VipTrial;
                default:
                    return PurchaseEventParamModel.PurchaseCategory.Unknown;
            }
        }
    }
}
