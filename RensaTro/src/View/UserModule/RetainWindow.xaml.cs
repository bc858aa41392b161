/*
 * Shows a retention offer for a goods purchase, with the trial-coupon amount, the price to pay and
 * the original price, plus a one-line discount summary. Checking the WeChat or Alipay button
 * fetches a payment URL on a worker thread, stores it in CurrentGoodsInfo.PayLink and draws it as
 * a QR code on the UI thread. A login prompt covers the dialog while there is no token. After
 * login, reported through LoginNotify or after the login view returns, the user's details are
 * copied onto the goods, the QR code is requested again, and a VIP user closes the dialog.
 */
using GoogleAnalysis.Shared;
using RensaTro.UserAccount;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.IncidentReporting;
using ELLEDEX.IncidentReporting.Operation;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using NetPowAnalysisUnite;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for RetainWindow.xaml
    /// </summary>
    public partial class RetainWindow : Window
    {
        public GoodsInfo CurrentGoodsInfo { get; set; }
        public RetainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// price is the trial-coupon deduction shown in coupon. The parameterless constructor skips
        /// all of this, including the LoginNotify subscription.
        /// </summary>
        public RetainWindow(GoodsInfo goodsInfo,double price)
        {
            this.CurrentGoodsInfo = goodsInfo;
            InitializeComponent();
            // The only Unsubscribe is in UpdateUserButtonState, and it runs only once a token is
            // present.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(this.GetUserInformation);
            coupon.Text = price.ToString();//试用券抵扣金额
            amountsPayable.Text = goodsInfo.RealPrice.ToString();//实付金额
            originalPrice.Text = $"原价¥{goodsInfo.price}";//原价


            if (string.IsNullOrEmpty(User.Instance.token))
            {
                this.gdNotLogin.Visibility = Visibility.Visible;
            }
            // Each element gets its own BuyVIPViewModel. ShowDisCoutTotalText casts
            // retainCutDownModel.DataContext, so this assignment has to come before that call.
            retainCutDownModel.DataContext = new BuyVIPViewModel();
            retainNewUser.DataContext = new BuyVIPViewModel();
            retainTitle.DataContext = new BuyVIPViewModel();
            // The summary embeds coupon.Text, so the price fields must already be filled.
            ShowDisCoutTotalText();
            
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //界面埋点
            
            AnalysisServices.SendDataBuriedPoint("vip挽留弹窗");
            //新增界面统计
            NetPowAnalysisManager.ReportPageLoad("vip挽留弹窗");
        }
        private void GenerateQRcode(GoodsInfo goodsInfo)
        {
            // Invoke is needed because this is reached from the Task.Run worker in PayBtn_Checked.
            // If PayLink is null, nothing is drawn. A failed QR render shows an error and leaves
            // the loading image to PayBtn_Checked.
            this.Dispatcher.Invoke(() =>
            {
                if(goodsInfo.PayLink!=null)
                {
                    BitmapImage Qrcode = UIUtil.GeneratorQRCode(goodsInfo.PayLink);
                    if (Qrcode != null)
                    {
                        this.imgQRCode.Source = Qrcode;
                        this.imgLoading.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MindMessageBox.ShowError("加载二维码失败，请稍后重试！");
                    }
                }
            });
        }
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// This is also called directly from UpdateUserButtonState with null arguments to refresh
        /// the QR code after login. The loading image is hidden after the request finishes,
        /// whatever the outcome.
        /// </summary>
        private async void PayBtn_Checked(object sender, RoutedEventArgs e)
        {
            //此方法大约耗时1秒，所以开启新线程异步执行
            this.imgLoading.Visibility = Visibility.Visible;
            await Task.Run(() =>
            {
                this.requestPayLink(this.CurrentGoodsInfo);
                this.Dispatcher.Invoke(()=> {
                    this.imgLoading.Visibility = Visibility.Hidden;
                });
            });
        }
        /// <summary>
        /// Runs on a worker thread, so the radio states are read through Dispatcher.Invoke. A
        /// missing UserID is filled from LenovoID on the Lenovo platform and from UserID otherwise.
        /// WeChat takes precedence over Alipay, and if neither is checked no request is made.
        /// </summary>
        public void requestPayLink(GoodsInfo goodsInfo)
        {
            bool? wechetisCheck = false;
            bool? aliisCheck = false;
            this.Dispatcher.Invoke(delegate
            {
                wechetisCheck = this.wechatPayBtn.IsChecked;
                aliisCheck = this.aliPayBtn.IsChecked;
            });
            if (string.IsNullOrEmpty(goodsInfo.UserID))
            {
                //联想用户id
                if (App.Platform == DataServicesPlatform.Lenovo)
                {
                    goodsInfo.UserID = User.Instance.LenovoID;
                }
                else
                {
                    goodsInfo.UserID = User.Instance.UserID;
                }
            }
            if (string.IsNullOrEmpty(goodsInfo.UserEmail))
            {
                goodsInfo.UserEmail = User.Instance.Email;
            }

            if (wechetisCheck == true)
            {
                this.RequestweChatPayLink(goodsInfo);
            }
            else
            {
                if (aliisCheck == true)
                {
                    this.RequestAliPayLink(goodsInfo);
                }
            }
        }
        private void RequestAliPayLink(GoodsInfo goodsInfo)
        {
            if (goodsInfo != null)
            {
                // An empty URL leaves any earlier PayLink in place, so the QR code is regenerated
                // from that previous link.
                string qrUrl = ServerSessionUtil.GetAliPayQrCodeUrl(goodsInfo);
                if (!string.IsNullOrEmpty(qrUrl))
                {
                    goodsInfo.PayLink = qrUrl;
                }
                GenerateQRcode(goodsInfo);
            }
        }
        private void RequestweChatPayLink(GoodsInfo goodsInfo)
        {
            if (goodsInfo != null)
            {
                // As with Alipay, an empty result keeps the previous PayLink.
                string qrUrl = ServerSessionUtil.GetWeChatPayQrCodeUrl(goodsInfo);
                if (!string.IsNullOrEmpty(qrUrl))
                {
                    goodsInfo.PayLink = qrUrl;
                }
                GenerateQRcode(goodsInfo);
            }
        }
        private void gdNotLogin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserAccountHelper.DefaultAccount.ShowLoginView(LoginOrRegistrationOperation.Source.MemberPurchaseRetentionPage, true, null);
            // This runs as soon as ShowLoginView returns, so the token check there decides whether
            // the prompt hides now or waits for LoginNotify.
            OnUserPanelDismissed();
        }
        /// <summary>
        /// Nothing is awaited here. Invoke moves the update onto the window's thread whichever
        /// thread raised LoginNotify.
        /// </summary>
        async void GetUserInformation(bool state)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    UpdateUserButtonState(User.Instance);
                });
            }
            catch (Exception e)
            {
                Logger.LogException("获取用户信息时出错", e);
            }

        }
        /// <summary>
        /// Without a token it returns early, so the subscription stays and a later LoginNotify
        /// retries.
        /// </summary>
        void UpdateUserButtonState(User user)
        {
            if (user != null)
            {
                if (!string.IsNullOrEmpty(User.Instance.token))
                {
                    this.gdNotLogin.Visibility = Visibility.Hidden;
                    if (CurrentGoodsInfo != null)
                    {
                        // This overwrites the IDs with user.UserID unconditionally, unlike the
                        // LenovoID choice in requestPayLink.
                        CurrentGoodsInfo.UserID = user.UserID;
                        CurrentGoodsInfo.UserEmail = user.Email;
                       this.PayBtn_Checked(null,null);
                    }

    
                }
                else
                {
                    return;
                }
                // Setting DialogResult closes the dialog, so a VIP user never sees the offer.
                if (User.Instance.IsVIP)
                {
                    //VIP登录不显示
                    DialogResult = true;
                }
              
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Unsubscribe(this.GetUserInformation);
            }
            
        }
        /// <summary>
        /// This can run together with the LoginNotify path, so UpdateUserButtonState may execute
        /// twice for one login.
        /// </summary>
        public void OnUserPanelDismissed()
        {
            if (!string.IsNullOrEmpty(User.Instance.token))
            {
                this.gdNotLogin.Visibility = Visibility.Hidden;
                UpdateUserButtonState(User.Instance);
                PayPanel payPanel = new PayPanel();
                if (payPanel.IsShowIntergalActivePrice())//只有新用户，且不是群成员才显示
                {
                    // The same 10 that the summary calls the invite-friend coupon is taken off
                    // RealPrice before dividing by the original price. For example, RealPrice 98
                    // and price 198 give (98 - 10) / 198 ≈ 0.444.
                    double discount = (CurrentGoodsInfo.RealPrice - 10) / CurrentGoodsInfo.price;
                    CurrentGoodsInfo.discount = discount;
                }
            }
            ShowDisCoutTotalText();
        }
        //独家优惠：优惠券「新客¥25 限时1000】¥10」多次购买优惠券￥35
        public void  ShowDisCoutTotalText()
        {
            // The line is built only for users for whom IsShowIntergalActivePrice holds, and
            // otherwise hidden. Nothing here makes it visible again.
            PayPanel payPanel = new PayPanel();
            if (PayPanel.priceCutDownTestDefaultRole())
            {
                if (payPanel.IsShowIntergalActivePrice())//只有新用户，且不是群成员才显示
                {
                    double serverUse = 10;//服务器抵扣
                    // With coupon.Text "25" this gives "新客专享¥25 邀请好友¥10优惠券".
                    string stringFormat = string.Format("新客专享¥{0} 邀请好友¥{1}优惠券", coupon.Text,serverUse);
                    this.retainDisCountTotal.Text = stringFormat;
                }
                else
                {
                    this.retainDisCountTotal.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (payPanel.IsShowIntergalActivePrice())
                {
                    double serverUse = 10;//服务器抵扣
                    string serverString = serverUse.ToString();
                    BuyVIPViewModel viewModel = (BuyVIPViewModel)this.retainCutDownModel.DataContext;
                    string tite_type_discount = "新客券";
                    // The coupon label switches to the limited-time wording when the cut-down view
                    // model is not showing its countdown.
                    if (!viewModel.IsDispalyCountDown)
                    {
                        //展示限时优惠20时
                        tite_type_discount = "限时券";
                    }
                    // This prefixes CurrentGoodsInfo.RetainWindowPrice, for example "特价X 新客券¥25
                    // 邀请好友券¥10".
                    string stringFormat = string.Format("特价{0} {1}¥{2} 邀请好友券¥{3}", CurrentGoodsInfo.RetainWindowPrice, tite_type_discount, coupon.Text, serverString);
                    this.retainDisCountTotal.Text = stringFormat;
                }
                else
                {
                    this.retainDisCountTotal.Visibility = Visibility.Hidden;
                }
            }
         
        }
    }
}
