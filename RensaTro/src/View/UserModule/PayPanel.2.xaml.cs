/*
 * Shows up to four price packages for the signed-in user and a payment QR code for the selected
 * one, paid by WeChat or Alipay. UpdateGoodsInfo fills the package buttons and picks a default
 * package. Clicking a package or switching the payment method sets CurrentGoodsInfo and requests a
 * new pay link on a background task. requestPayLink reads the chosen method on the UI thread and
 * the session service returns the URL, which is stored on the GoodsInfo. GenerateQRcode draws the
 * code only if that package is still current. The pay-result button refreshes the login and raises
 * PaySuccessEvent once the account is VIP.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The callback gets a success flag and an error text; UpdateGoodsInfo passes null as the
        /// text when it reports success.
        /// </summary>
        public delegate void UpdateCallBackHandler(bool success, string exception);
        public PayPanel()
        {
            InitializeComponent();
            // WeChat is the default payment method; if this raises PayBtn_Checked,
            // CurrentGoodsInfo is still null and the request methods skip it.
            wechatPayBtn.IsChecked = true;
        }

        /// <summary>
        /// The package whose QR code is shown; GenerateQRcode compares against it by reference to
        /// drop results for packages that are no longer selected.
        /// </summary>
        public GoodsInfo CurrentGoodsInfo { get; set; } = null;

        /// <summary>
        /// Raised only by the pay-result check, with (true, "") once the refreshed user is VIP.
        /// </summary>
        public event UpdateCallBackHandler PaySuccessEvent;

        public void UpdateGoodsInfo(List<GoodsInfo> goodsInfos, UpdateCallBackHandler UpdateCallBack)
        {
            imgQRCode.Source = null;
            imgLoading.Visibility = Visibility.Visible;

            // Button slots in display order; payBtn0 is the lifelong slot, made visible only when
            // at least four packages come back.
            List<PricePackageControl> payBtnList = new List<PricePackageControl>
            { payBtn0, payBtn1,payBtn2,payBtn3};
            int btnIndex = 0;
            bool isRecommend = false;
            if (goodsInfos.Count > 0)
            {
                int goodsCount = goodsInfos.Count;
                // Example: 3 packages start at index 1 and fill payBtn1 to payBtn3 with payBtn0
                // collapsed; 6 packages are cut to the first 4 and fill payBtn0 to payBtn3.
                if (goodsCount <= 3)
                {
                    btnIndex = 1;
                    ShowLifeLongVip(false);
                }
                else if (goodsCount == 4) //有返回的套餐>=4，则要显示4个套餐(永久会员区)，根据商品数量设置选中的套餐(将推荐商品设为默认)
                {
                    ShowLifeLongVip(true);
                }

                if (goodsCount > 4)
                {
                    goodsInfos = goodsInfos.Take(4).ToList();
                    ShowLifeLongVip(true);
                }
                foreach (GoodsInfo goodsInfo in goodsInfos)
                {
                    var payBtn = payBtnList[btnIndex];
                    btnIndex++;
                    // Each package is stamped with the current user before a link is requested for
                    // it.
                    goodsInfo.UserID = User.Instance.UserID;
                    goodsInfo.UserEmail = User.Instance.Email;
                    if (goodsInfo.Recommended)//如果有推荐的商品，则预加载二维码，并设置推荐的商品信息为默认支付商品
                    {
                        // Fetches the link synchronously; GenerateQRcode inside it draws only if
                        // this package is already current, so the block below draws again once
                        // CurrentGoodsInfo is set.
                        requestPayLink(goodsInfo);
                        isRecommend = true;
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        payBtn.UpdateGoodsInfo(goodsInfo);
                        // Any package that now has a PayLink becomes selected and current; if
                        // several do, the last one in the loop wins.
                        if (!string.IsNullOrEmpty(goodsInfo.PayLink))
                        {
                            try
                            {
                                payBtn.IsSelected = true;
                                DataContext = goodsInfo;
                                CurrentGoodsInfo = goodsInfo;
                                GenerateQRcode(goodsInfo);
                            }
                            catch (Exception e)
                            {
                                // Reports the failure; the success callback after the loop still
                                // runs.
                                this.Dispatcher.Invoke(() =>
                                {
                                    UpdateCallBack?.Invoke(false, e?.ToString());
                                });
                            }
                        }
                    });
                }
                // With no recommended package the first one becomes current, and it is set before
                // the request so its QR code passes the current check.
                if (!isRecommend) //如果没有推荐商品则相应对应界面上的二维码，并将选中的支付按钮设置为第一个
                {
                    var goodsInfo = goodsInfos[0];
                    CurrentGoodsInfo = goodsInfos[0];//CurrentGoodsInfo为Panel中当前选中套餐的信息
                    requestPayLink(goodsInfo);
                    DataContext = CurrentGoodsInfo;//绑定页面信息，包括二维码及二维码下方的显示
                    payBtn0.IsSelected = true;
                }
            }
            // Also reached with an empty list, where only the QR image was cleared.
            this.Dispatcher.Invoke(() =>
            {
                UpdateCallBack?.Invoke(true, null);
            });
        }


        private void ShowLifeLongVip(bool hasLifelong)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (hasLifelong)
                {
                    payBtn0.Visibility = Visibility.Visible;
                }
                else
                {
                    payBtn0.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void GenerateQRcode(GoodsInfo goodsInfo) //在当前界面上生成当前套餐对应的二维码
        {
            // Runs on the UI thread because it builds a bitmap and sets imgQRCode; a call from a
            // background task blocks until it is done.
            this.Dispatcher.Invoke(() =>
            {
                var bitmapImage = UIUtil.GeneratorQRCode(goodsInfo.PayLink);//根据URL，生成对应的二维码
                if (bitmapImage != null)
                {
                    // A request that finishes after another package was chosen leaves the shown
                    // code in place.
                    if (goodsInfo == CurrentGoodsInfo)
                    {
                        imgQRCode.Source = bitmapImage; //用生成的二维码更换当前界面的二维码
                    }
                }
                else
                {
                    // The error box is shown whether or not the package is still current.
                    MindMessageBox.ShowError("加载二维码失败，请稍后重试！");
                }
            });
        }

        private void PayBtn_Checked(object sender, RoutedEventArgs e) //点击支付宝或者微信支付按钮方式的响应函数
        {
            imgLoading.Visibility = Visibility.Visible;

            // The link request goes through the session service off the UI thread; the loading
            // image is hidden only after the request and the QR update finish.
            System.Threading.Tasks.Task.Run(() =>
            {
                requestPayLink(CurrentGoodsInfo);

                Dispatcher.Invoke(() =>
                {
                    imgLoading.Visibility = Visibility.Collapsed;
                });
            });
        }

        private void requestPayLink(GoodsInfo goodsInfo)
        {
            bool? wechetisCheck=null;
            bool? aliisCheck = null;
            // RadioButton state must be read on the UI thread; Invoke blocks until both values are
            // copied. WeChat wins if both read true, and if neither is checked no link is
            // requested.
            this.Dispatcher.Invoke(() =>
            {
                wechetisCheck = wechatPayBtn.IsChecked;
                aliisCheck = aliPayBtn.IsChecked;
            });
            if (wechetisCheck==true)
            {
                RequestweChatPayLink(goodsInfo);
            }
            else if (aliisCheck == true)
            {
                RequestAliPayLink(goodsInfo);
            }
        }
       
        private void RequestAliPayLink(GoodsInfo goodsInfo)
        {
            if (goodsInfo != null) //该支付平台下的单个入口
            {
                var payLink = ServerSessionUtil.GetAliPayQrCodeUrl(goodsInfo); //返回支付URL
                // Stored on the GoodsInfo so GenerateQRcode and the DataContext binding read it
                // from there.
                goodsInfo.PayLink = payLink;
                GenerateQRcode(goodsInfo);
            }
        }
        private void RequestweChatPayLink(GoodsInfo goodsInfo)
        {
            if (goodsInfo != null)
            {
                var payLink = ServerSessionUtil.GetWeChatPayQrCodeUrl(goodsInfo);
                goodsInfo.PayLink = payLink;
                GenerateQRcode(goodsInfo);
            }
        }

        private void UpdateCurrentGoodsInfo(GoodsInfo goodsInfo)  //更换二维码的响应函数
        {
            imgLoading.Visibility = Visibility.Visible;

            System.Threading.Tasks.Task.Run(() =>
            {
                // Set before the request so the QR code for this package passes the current check,
                // and a slower request for a package clicked earlier is discarded.
                CurrentGoodsInfo = goodsInfo;
                requestPayLink(goodsInfo); //根据套餐的信息，生成单个支付二维码对应的URL

                this.Dispatcher.Invoke(() =>
                {
                    // DataContext changes only after the link is stored, so the bindings pick up
                    // the new PayLink.
                    DataContext = goodsInfo;
                    imgLoading.Visibility = Visibility.Collapsed;
                });
            });
        }

        private void payBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection is kept exclusive by hand across the four buttons.
            if (sender == payBtn0)
            {
                payBtn0.IsSelected = true;
                payBtn1.IsSelected = false;
                payBtn2.IsSelected = false;
                payBtn3.IsSelected = false;
            }
            else if (sender == payBtn1)
            {
                payBtn1.IsSelected = true;
                payBtn0.IsSelected = false;
                payBtn2.IsSelected = false;
                payBtn3.IsSelected = false;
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
            if (sender is PricePackageControl item)
            {
                // After the selection changes, a new link is fetched for the clicked package's
                // GoodsInfo.
                UpdateCurrentGoodsInfo(item.GoodsInfo);
            }
        }

        /// <summary>
        /// 支付说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PayInstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            PayInstructionWindow payInstructionWindow = new PayInstructionWindow();
            payInstructionWindow.ShowDialog();
        }
        private async void payResultCheckBtn_Click(object sender, RoutedEventArgs e) //验证支付结果
        {
            // LoginUserByInfo runs on a worker so the UI stays responsive; the await resumes on
            // the UI thread before User.Instance is checked.
            await System.Threading.Tasks.Task.Run(() =>
            {
                UIUtil.LoginUserByInfo();
            });
            if (User.Instance.IsVIP)
            {
                PaySuccessEvent?.Invoke(true, "");
            }
            else
            {
                // Shown when the refreshed user is still not VIP.
                MindMessageBox.ShowQuestion("验证失败", "未能获取会员信息,请稍后重试");
            }
        }
    }
}
