/*
 * Runs the VIP purchase panel: it lays out up to four price packages, picks the current one and
 * shows a payment QR code for it. UpdateGoodsInfo fills the PricePackageControl buttons from a
 * goods list, applies A/B-test and invite-coupon pricing to the default package, and reports
 * through a callback. Choosing a package or a payment method leads to requestPayLink, which asks
 * ServerSessionUtil for a WeChat, Alipay or, on the iPad platform, LY pay link and passes it to
 * GenerateQRcode. CurrentGoodsInfo is the state these paths share: a QR image is drawn only for
 * goods that are still current when their request returns. The login and payment-check handlers
 * reload the user and then either rebuild the panel or raise PaySuccessEvent.
 */
using GoogleAnalysis.Shared;
using RensaTro.UserAccount;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker;
using ELLEDEX.Tracker.Model;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PayPanel.xaml 的交互逻辑
    /// </summary>
    public partial class PayPanel : UserControl
    {
        /// <summary>
        /// Callback shape used both for PaySuccessEvent and for UpdateGoodsInfo completion: a
        /// success flag plus exception text, which is null or empty on success.
        /// </summary>
        public delegate void UpdateCallBackHandler(bool success, string exception);
        /// <summary>
        /// 刷新回调信号
        /// </summary>
        public event UpdateCallBackHandler PaySuccessEvent;
        public string TotalDiscount;
        /// <summary>
        /// The list last passed to UpdateGoodsInfo, trimmed to at most four entries;
        /// OnUserPanelDismissed reuses it to rebuild the panel.
        /// </summary>
        public List<GoodsInfo> GoodsInfos { get; set; }


        /// <summary>
        /// 当前选中的商品
        /// </summary>
        public GoodsInfo CurrentGoodsInfo { get; set; }
        public PayPanel()
        {
            InitializeComponent();
            // WeChat is the default payment method, so requestPayLink takes the WeChat branch
            // until the user picks Alipay.
            wechatPayBtn.IsChecked = true;
            if (!UserAccountHelper.IsLogin)
            {
                gdNotLogin.Visibility = Visibility.Visible;
            }
            // On the iPad platform the WeChat/Alipay choice is hidden and the LY pay option and
            // refund tip are shown; requestPayLink routes to RequestLYPayLink there whatever the
            // radio buttons say.
            if (App.Platform == DataServicesPlatform.iPad)
            {
                wpRefundTip.Visibility = Visibility.Visible;
                wpAliorwechatPay.Visibility = Visibility.Collapsed;
                wpLYPay.Visibility = Visibility.Visible;
            }

            // Each view gets its own BuyVIPViewModel; the one on cutDownModel is read back in
            // UpdateGoodsInfo to pick the coupon label.
            newUser.DataContext = new BuyVIPViewModel();
            cutDownModel.DataContext = new BuyVIPViewModel();
            Console.WriteLine("进入vip页面");
            IsShowInviteUI();
        }

        /// <summary>
        /// 更新商品信息
        /// </summary>
        /// <param name="goodsInfos"></param>
        public void UpdateGoodsInfo(List<GoodsInfo> goodsInfos, UpdateCallBackHandler UpdateCallBack)
        {
            //清空二维码
            imgQRCode.Source = null;
            // The loading image stays visible until GenerateQRcode manages to draw a QR image.
            imgLoading.Visibility = Visibility.Visible;


            // In the test group one of the first two package buttons is hidden: payBtn0 when the
            // retain window was already opened, otherwise payBtn1. The default selection below
            // then picks the other one.
            if (priceCutDownTestDefaultRole())
            {
                if (Properties.Settings.Default.IsAlreadyOpenRetainWindow)
                {
                    payBtn0.Visibility = Visibility.Collapsed;
                }
                else
                {
                    payBtn1.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // RedistributeData changes goodsInfos[0] in place and calls First(), so it runs
                // only when the list has entries.
                if (goodsInfos != null && goodsInfos.Count > 0)
                {
                    RedistributeData(goodsInfos);
                }
                payBtn0.Visibility = Visibility.Visible;
                payBtn1.Visibility = Visibility.Collapsed;
            }

            // Goods fill these four buttons in list order, starting at index.
            List<PricePackageControl> packageControls = new List<PricePackageControl>() { payBtn0, payBtn1, payBtn2, payBtn3 };
            int index = 0;
            bool hasSelect = false;
            if (goodsInfos != null && goodsInfos.Count > 0)
            {
                var count = goodsInfos.Count;

                // With three or fewer goods, placement starts at payBtn1 and payBtn1 is then
                // collapsed. Example: three goods land in payBtn1, payBtn2 and payBtn3, and only
                // the last two stay visible.
                if (count <= 3)
                {
                    index = 1;
                    ShowLifeLongVip(false);
                }

                // Only the first four goods are kept, one per button; a fifth would index past
                // packageControls.
                if (count > 4)
                {
                    goodsInfos = goodsInfos.Take(4).ToList();
                }
                GoodsInfos = goodsInfos;
                foreach (var goodsInfo in goodsInfos)
                {
                    // Resetting CutDownPrice to RealPrice clears any cut-down price left from an
                    // earlier call before the default pricing below is applied.
                    goodsInfo.CutDownPrice = goodsInfo.RealPrice;
                    var payBtn = packageControls[index++];
                    goodsInfo.UserID = User.Instance.UserID;
                    goodsInfo.UserEmail = User.Instance.Email;
                    //设置推荐
                    if (goodsInfo.Recommended)
                    {
                        // A recommended item only suppresses the default selection below; the
                        // button selected inside this loop is chosen by PayLink instead.
                        hasSelect = true;
                    }
                    this.Dispatcher.Invoke(
                        () =>
                        {
                            payBtn.UpdateGoodsInfo(goodsInfo);
                            // Goods that already carry a PayLink become the current selection and
                            // get their QR drawn at once; when several do, the last one wins.
                            if (!string.IsNullOrEmpty(goodsInfo.PayLink))
                            {
                                try
                                {
                                    payBtn.IsSelected = true;
                                    DataContext = goodsInfo;
                                    CurrentGoodsInfo = goodsInfo;
                                    this.GenerateQRcode(goodsInfo);
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is reported as false, and the loop goes on
                                    // with the next goods.
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        UpdateCallBack?.Invoke(false, ex?.ToString());
                                    });
                                }
                            }
                        });
                }

                // With no recommended item, a default package is chosen and priced according to
                // the A/B-test role.
                if (!hasSelect)
                {
                    GoodsInfo info = null;
                    if (priceCutDownTestDefaultRole())
                    {
                        if (Properties.Settings.Default.IsAlreadyOpenRetainWindow)
                        {
                            payBtn1.IsSelected = true;
                            info = goodsInfos[1];
                        }
                        else
                        {
                            payBtn0.IsSelected = true;
                            info = goodsInfos[0];
                        }
                        info.CutDownPrice = info.RealPrice;
                        // The coupon shows list price minus real price. Example: price 199 and
                        // RealPrice 159 give "40".
                        coupon.Text = (info.price - info.RealPrice).ToString();                        

                        // With the invite coupon available, discount becomes (RealPrice - 10) /
                        // price, e.g. (159 - 10) / 199 ≈ 0.749. CutDownPrice stays equal to
                        // RealPrice, so the Request*PayLink methods keep this discount instead of
                        // recomputing it.
                        if (IsShowIntergalActivePrice())
                        {                           
                            double couponPrice = 10.0;
                            info.discount = (info.RealPrice - couponPrice) / info.price;
                            string discount = couponPrice.ToString();
                            disCountTotal.Text = $"新客专享¥{coupon.Text} 邀请好友¥{discount}优惠券";
                            info.CutDownPrice = info.RealPrice;
                        }
                    }
                    else
                    {
                        // Outside the test group payBtn1 is marked selected, the first goods
                        // becomes current, and its CutDownPrice is fixed at 99. Example: RealPrice
                        // 159 shows a coupon of "60".
                        payBtn1.IsSelected = true;
                        info = goodsInfos[0];
                        info.CutDownPrice = 99;
                        coupon.Text = (info.RealPrice - info.CutDownPrice).ToString();
                        
                        if (IsShowIntergalActivePrice())
                        {
                            var intergalCoupon = 10.0;
                            var discount = intergalCoupon.ToString();
                            var BVVM = (BuyVIPViewModel)cutDownModel.DataContext;
                            var couponText = "新客券";
                            // The label reads "新客券" while the view model shows its countdown,
                            // otherwise "限时券".
                            if (!BVVM.IsDispalyCountDown)
                            {
                                couponText = "限时券";
                            }
                            disCountTotal.Text = $"特价{info.RealPrice} {couponText}¥{coupon.Text} 邀请好友券¥{discount}";
                            // The invite coupon takes a further 10 off, e.g. 99 becomes 89; the
                            // pay-link request then sends discount 89 / price, rounded to three
                            // places.
                            info.CutDownPrice = info.CutDownPrice - intergalCoupon;
                        }
                    }

                    CurrentGoodsInfo = info;
                    DataContext = CurrentGoodsInfo;
                    // DataContext may already be this same object, so the change is raised
                    // explicitly to refresh bindings to CutDownPrice.
                    CurrentGoodsInfo.OnPropertyChanged("CutDownPrice");
                }

            }

            // Success is reported after the whole layout, even when a QR failure was already
            // reported to the same callback inside the loop.
            this.Dispatcher.Invoke(
               () =>
               {
                   UpdateCallBack?.Invoke(true, null);
               });
        }
        /// <summary>
        /// 是否显示vip年费
        /// </summary>
        /// <param name="hasLifelong"></param>
        private void ShowLifeLongVip(bool hasLifelong)
        {
            // Marshalled through the dispatcher so the method can be called from any thread.
            this.Dispatcher.Invoke(
                () =>
                {
                    if (hasLifelong)
                    {
                        payBtn1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        payBtn1.Visibility = Visibility.Collapsed;

                    }
                });
        }
        /// <summary>
        /// 更给二维码
        /// </summary>
        /// <param name="goodsInfo"></param>
        private void GenerateQRcode(GoodsInfo goodsInfo)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    // When PayLink is null, or a request finishes after another package was
                    // chosen, both the previous QR image and the loading image stay as they are.
                    if (goodsInfo.PayLink != null && goodsInfo == CurrentGoodsInfo)
                    {
                        var bitmapImage = UIUtil.GeneratorQRCode(goodsInfo.PayLink);
                        // When no image is produced an error box is shown and the loading image
                        // stays visible.
                        if (bitmapImage != null)
                        {
                            imgQRCode.Source = bitmapImage;
                            imgLoading.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            MindMessageBox.ShowError("加载二维码失败，请稍后重试！");
                        }
                    }

                });
        }
        /// <summary>
        /// 支付方式按钮被选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PayBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Loading shows at once; the request itself runs back on the UI thread through
            // Dispatcher.Invoke, and loading hides when it returns. Passing true forces a new pay
            // link even when one is cached.
            imgLoading.Visibility = Visibility.Visible;
            Task.Run(
               () =>
               {
                   this.Dispatcher.Invoke(
                       () =>
                       {
                           requestPayLink(this.CurrentGoodsInfo, true);
                           imgLoading.Visibility = Visibility.Collapsed;
                       });
               });
        }
        /// <summary>
        /// // 请求支付二维码
        /// </summary>
        /// <param name="goodsInfo"></param>
        /// <param name="IsRefreshPayCode"></param>
        public void requestPayLink(GoodsInfo goodsInfo, bool IsRefreshPayCode = false)
        {
            // Null goods do nothing.
            if (goodsInfo != null)
            {
                bool? wechetisCheck = null;
                bool? aliisCheck = null;
                // The radio buttons belong to the UI thread, so their states are read through the
                // dispatcher; this lets the method run from a worker thread, as
                // UpdateCurrentGoodsInfo does.
                this.Dispatcher.Invoke(
                     () =>
                     {
                         wechetisCheck = wechatPayBtn.IsChecked;
                         aliisCheck = aliPayBtn.IsChecked;
                     });
                // User identity is filled in only when blank; UpdateState overwrites it explicitly
                // after a login.
                if (string.IsNullOrEmpty(goodsInfo.UserID))
                {
                    goodsInfo.UserID = User.Instance.UserID;
                }
                if (string.IsNullOrEmpty(goodsInfo.UserEmail))
                {
                    goodsInfo.UserEmail = User.Instance.Email;
                }

                if (App.Platform == DataServicesPlatform.iPad)
                {
                    RequestLYPayLink(goodsInfo, IsRefreshPayCode);
                    return;
                }
                //请求支付二维码
                if (wechetisCheck.GetValueOrDefault())
                {
                    // WeChat takes precedence; when neither radio button is checked, no link is
                    // requested and no QR is drawn.
                    RequestweChatPayLink(goodsInfo, IsRefreshPayCode);
                }
                else if (aliisCheck.GetValueOrDefault())
                {
                    RequestAliPayLink(goodsInfo, IsRefreshPayCode);
                }
            }
        }
        private void RequestLYPayLink(GoodsInfo goodsInfo, bool IsRefreshPayCode = false)
        {
            // A new link is fetched only when none is cached or a refresh is forced; otherwise the
            // cached PayLink is drawn again.
            if (string.IsNullOrEmpty(goodsInfo.PayLink) | IsRefreshPayCode)
            {
                var cutDownGoodsInfo = goodsInfo;
                // A cut-down price is sent as a ratio to the list price, rounded to three places
                // and kept only within (0, 1]. Example: CutDownPrice 89 and price 199 give
                // 0.44723, rounded to 0.447.
                if (goodsInfo.CutDownPrice != goodsInfo.RealPrice)
                {
                    double cutDownDiscount = goodsInfo.CutDownPrice / goodsInfo.price;
                    cutDownDiscount = Math.Round(cutDownDiscount, 3);
                    if (cutDownDiscount > 0 && cutDownDiscount <= 1)
                    {
                        cutDownGoodsInfo.discount = cutDownDiscount;
                    }
                }
                var QRLink = ServerSessionUtil.GetLYPayQrCodeUrl(cutDownGoodsInfo);
                // An empty reply keeps the previous PayLink, so GenerateQRcode draws the old link,
                // or nothing if there was none.
                if (!string.IsNullOrEmpty(QRLink))
                {
                    goodsInfo.PayLink = QRLink;
                }
            }
            // The QR is drawn only if goodsInfo is still CurrentGoodsInfo when the dispatcher
            // runs.
            this.GenerateQRcode(goodsInfo);
        }
        /// <summary>
        /// Same flow as RequestLYPayLink, but asks for an Alipay link.
        /// </summary>
        private void RequestAliPayLink(GoodsInfo goodsInfo, bool IsRefreshPayCode = false)
        {
            if (goodsInfo != null)
            {
                if (string.IsNullOrEmpty(goodsInfo.PayLink) | IsRefreshPayCode)
                {
                    //需要修改商品的
                    var cutDownGoodsInfo = goodsInfo;
                    if (goodsInfo.CutDownPrice != goodsInfo.RealPrice)
                    {
                        double cutDownDiscount = goodsInfo.CutDownPrice / goodsInfo.price;
                        cutDownDiscount = Math.Round(cutDownDiscount, 3);
                        if (cutDownDiscount > 0 && cutDownDiscount <= 1)
                        {
                            cutDownGoodsInfo.discount = cutDownDiscount;
                        }
                    }
                    var QRLink = ServerSessionUtil.GetAliPayQrCodeUrl(cutDownGoodsInfo);
                    if (!string.IsNullOrEmpty(QRLink))
                    {
                        goodsInfo.PayLink = QRLink;
                    }
                }
                this.GenerateQRcode(goodsInfo);
            }
        }
        /// <summary>
        /// Same flow as RequestLYPayLink, but asks for a WeChat Pay link.
        /// </summary>
        private void RequestweChatPayLink(GoodsInfo goodsInfo, bool IsRefreshPayCode = false)
        {
            if (goodsInfo != null)
            {
                if (string.IsNullOrEmpty(goodsInfo.PayLink) | IsRefreshPayCode)
                {
                    //需要修改商品的
                    var cutDownGoodsInfo = goodsInfo;
                    if (goodsInfo.CutDownPrice != goodsInfo.RealPrice)
                    {
                        double cutDownDiscount = goodsInfo.CutDownPrice / goodsInfo.price;
                        cutDownDiscount = Math.Round(cutDownDiscount, 3);
                        if (cutDownDiscount > 0 && cutDownDiscount <= 1)
                        {
                            cutDownGoodsInfo.discount = cutDownDiscount;
                        }
                    }
                    var QRLink = ServerSessionUtil.GetWeChatPayQrCodeUrl(cutDownGoodsInfo);
                    if (!string.IsNullOrEmpty(QRLink))
                    {
                        goodsInfo.PayLink = QRLink;
                    }
                }
                this.GenerateQRcode(goodsInfo);
            }

        }

        /// <summary>
        /// The pay-link request runs on a thread-pool thread, so the server call stays off the UI
        /// thread.
        /// </summary>
        private void UpdateCurrentGoodsInfo(GoodsInfo goodsInfo)
        {
            imgLoading.Visibility = Visibility.Visible;
            Task.Run(
                () =>
                {
                    // CurrentGoodsInfo is set before the request so that GenerateQRcode's
                    // current-goods check accepts these goods; a later click replaces it and
                    // causes this result to be dropped.
                    CurrentGoodsInfo = goodsInfo;
                    //点击之后才掉
                    requestPayLink(CurrentGoodsInfo, false);
                    this.Dispatcher.Invoke(() =>
                    {
                        DataContext = CurrentGoodsInfo;
                        imgLoading.Visibility = Visibility.Collapsed;
                    });
                });
        }



        /// <summary>
        /// 切换套餐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void payBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mask starts visible and the discount text hidden; only payBtn0 and payBtn1 undo
            // both, so payBtn2 and payBtn3 stay masked.
            maskView.Visibility = Visibility.Visible;
            disCountTotal.Visibility = Visibility.Collapsed;
            if (sender == payBtn0)
            {
                payBtn0.IsSelected = true;
                payBtn1.IsSelected = false;
                payBtn2.IsSelected = false;
                payBtn3.IsSelected = false;
                maskView.Visibility = Visibility.Collapsed;
                disCountTotal.Visibility = Visibility.Visible;
            }
            else if (sender == payBtn1)
            {
                payBtn1.IsSelected = true;
                payBtn0.IsSelected = false;
                payBtn2.IsSelected = false;
                payBtn3.IsSelected = false;
                maskView.Visibility = Visibility.Collapsed;
                disCountTotal.Visibility = Visibility.Visible;
            }
            else if (sender == payBtn2)
            {
                payBtn2.IsSelected = true;
                payBtn0.IsSelected = false;
                payBtn1.IsSelected = false;
                payBtn3.IsSelected = false;
            }
            else if (sender == payBtn3)
            {
                payBtn3.IsSelected = true;
                payBtn0.IsSelected = false;
                payBtn1.IsSelected = false;
                payBtn2.IsSelected = false;
            }

            // The tracking event and QR request run only for a PricePackageControl that already
            // holds goods.
            var current = sender as PricePackageControl;
            if (current != null)
            {
                if (current.GoodsInfo != null)
                {
                    TrackManager.Instance.RecordEvent(new TrackModel("VIP浏览", "选择商品VIP购买页面", current.GoodsInfo.functionId));
                    UpdateCurrentGoodsInfo(current.GoodsInfo);
                }

            }
        }

        private void PayInstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            PayInstructionWindow instructionWindow = new PayInstructionWindow();
            instructionWindow.ShowDialog();
        }

        /// <summary>
        /// The account is reloaded off the UI thread; VIP status then decides between raising
        /// PaySuccessEvent and showing a retry message.
        /// </summary>
        private async void payResultCheckBtn_Click(object sender, RoutedEventArgs e)
        {
            await Task.Run(() =>
            {
                UserAccountHelper.DefaultAccount.LoginUserByInfo();
            });

            if (User.Instance.IsVIP)
            {
                PaySuccessEvent?.Invoke(true, "");
            }
            else
            {
                MindMessageBox.ShowQuestion("验证失败", "未能获取会员信息,请稍后重试", "确认", null, null);
            }
        }
        private async void gdNotLogin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The login view is awaited, so the rebuild in OnUserPanelDismissed sees the new login
            // state.
            await UserAccountHelper.DefaultAccount.ShowLoginView(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.MemberPurchasePage);
            OnUserPanelDismissed();
        }
        /// <summary>
        /// After a login the current goods take the new user's identity, and a fresh pay link is
        /// forced through PayBtn_Checked, which does not use its null arguments.
        /// </summary>
        public void UpdateState(User user)
        {
            if (CurrentGoodsInfo != null)
            {
                CurrentGoodsInfo.UserID = user.UserID;
                CurrentGoodsInfo.UserEmail = user.Email;
                this.PayBtn_Checked(null, null);
            }
        }

        /// <summary>
        /// True only when A/B test "test1" assigns role "groupA"; UpdateGoodsInfo uses it to choose
        /// the hidden button and the default pricing.
        /// </summary>
        public static bool priceCutDownTestDefaultRole()
        {
            if (ABTest.Instance.GetRole("test1") == "groupA")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 对折扣数据的重新分配
        /// </summary>
        /// <param name="goodsInfos"></param>
        /// <returns></returns>
        public static List<GoodsInfo> RedistributeData(List<GoodsInfo> goodsInfos)
        {
            // Sets only the first goods' discount to 159 / price and returns the same list; for
            // price 199 that is about 0.799. First() throws on an empty list.
            var goodsInfo = goodsInfos.First();

            var discount = 159d / goodsInfo.price;
            goodsInfo.discount = discount;
            return goodsInfos;
        }

        private void Invite_Click(object sender, RoutedEventArgs e)
        {

            // With a token the invite link is copied and a message shown; otherwise the login view
            // is opened without awaiting it, so OnUserPanelDismissed runs right away and refreshes
            // only if already logged in.
            if (!string.IsNullOrEmpty(User.Instance.token))
            {
                //将内容复制到系统剪贴板
                Clipboard.SetDataObject("https://invite.example/index.html");
                MMMessageBox.Show(LanguageHelper.GetValue("Invited_Succ"),1500);
                SelfBuiltWarehouseDataUpload.UserInviteAccount("邀请", false);
            }
            else
            {
                
                UserAccountHelper.DefaultAccount.ShowLoginView(ELLEDEX.IncidentReporting.Operation.LoginOrRegistrationOperation.Source.MemberPurchasePage);
                OnUserPanelDismissed();
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }


        public void IsShowInviteUI()
        {
            Thickness S_result = new Thickness();
            // The invite area shows only when the invite A/B flag is on and the platform is not
            // iPad; the bottom border's top margin is 36 with it and 0 without it.
            if (ConfigHelper.GetABTestInviteShow() && App.Platform != DataServicesPlatform.iPad)
            {
                invite_grid.Visibility = Visibility.Visible;
                S_result.Left = 26;
                S_result.Top = 36;
                bottomBorder.Margin = S_result;
                runContent.Text = "10元优惠券";
            }
            else
            {
                invite_grid.Visibility = Visibility.Collapsed;
                S_result.Left = 26;
                S_result.Top = 0;
                bottomBorder.Margin = S_result;
            }
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            Console.WriteLine("");
        }

        /// <summary>
        /// 是否显示优惠券
        /// </summary>
        /// <returns></returns>
        public bool IsShowIntergalActivePrice()
        {
            // True only when the invite flag is on, a token exists, and points is non-empty and
            // parses with Double.Parse to at least 10.
            if (ConfigHelper.GetABTestInviteShow() && !string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.token) && !string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.points) && Double.Parse(ELLEDEX.Constant.User.Instance.points) >= 10)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 回调
        /// </summary>
        public void OnUserPanelDismissed()
        {
            // Nothing is refreshed unless logged in; after a login the overlay hides and the panel
            // is rebuilt from the stored GoodsInfos with no callback.
            if(UserAccountHelper.IsLogin)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    gdNotLogin.Visibility = Visibility.Collapsed;
                    // 更新二维码信息
                    this.UpdateGoodsInfo(this.GoodsInfos, null);
                });
            }            
        }

    }
}
