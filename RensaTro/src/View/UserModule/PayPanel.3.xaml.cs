/*
 * Drives a payment panel that shows a QR code for one of up to three price packages.
 * UpdateGoodsInfo, which may run off the UI thread, fills the package controls, picks the
 * recommended package (or else the first one) and requests its payment link. Clicks on a package
 * and the pay-method handler re-request the link on a background task through RequestPayLink.
 * RequestPayLink reads the WeChat/Alipay toggles on the dispatcher and stores the server's link in
 * GoodsInfo.PayLink, then GenerateQRcode renders it on the UI thread. CurrentGoodsInfo is the
 * shared state that decides which package's code may be shown.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Service.UserBusiness;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PayPanel.xaml 的交互逻辑
    /// </summary>
    public partial class PayPanel : UserControl
    {
        /// <summary>
        /// Callback for UpdateGoodsInfo: a success flag plus the exception text on failure, or null
        /// on success.
        /// </summary>
        public delegate void UpdateCallBackHandler(bool success, string exception);
        public PayPanel()
        {
            InitializeComponent();
            // WeChat is the default method, so RequestPayLink takes that branch until the Alipay
            // toggle is checked.
            wechatPayBtn.IsChecked = true;
        }

        /// <summary>
        /// The package whose code the panel shows. Background tasks set it, and GenerateQRcode
        /// compares against it to drop codes for packages that are no longer chosen.
        /// </summary>
        public GoodsInfo CurrentGoodsInfo { get; set; }

        /// <summary>
        /// 更新今年对应商品的信息，该调用有可能是在异步线程
        /// </summary>
        public void UpdateGoodsInfo(List<GoodsInfo> goodsInfos, UpdateCallBackHandler UpdateCallBack)
        {
            // Invoke blocks until the UI thread runs this, so the old code is cleared and the
            // loading image shown before any server call, even from a worker thread.
            this.Dispatcher.Invoke(() =>
            {
                imgQRCode.Source = null;
                imgLoading.Visibility = Visibility.Visible;
            });
            // Packages map to controls by position: the first item goes to payBtn1, the second to
            // payBtn2, and so on.
            var btns = new List<PricePackageControl>() { payBtn1, payBtn2, payBtn3 };
            int index = 0;
            bool hasRecommended = false;
            if (goodsInfos.Count > 0)
            {
                foreach (var goodsInfo in goodsInfos)
                {
                    var payBtn = btns[index];
                    index++;

                    //信息赋值
                    goodsInfo.UserID = User.Instance.UserID;
                    goodsInfo.UserEmail = User.Instance.Email;

                    // The recommended package's link is requested here on the calling thread, so
                    // its PayLink is already set when the dispatcher block below checks it.
                    if (goodsInfo.Recommended)
                    {
                        RequestPayLink(goodsInfo);
                        hasRecommended = true;
                    }


                    this.Dispatcher.Invoke(() =>
                    {
                        payBtn.UpdateGoodsInfo(goodsInfo);
                        // Only a package whose link has been fetched, such as the recommended one,
                        // is selected, bound and given a QR code; the others only get their
                        // display data.
                        if (string.IsNullOrEmpty(goodsInfo.PayLink) == false)
                        {
                            try
                            {
                                payBtn.IsSelected = true;
                                this.DataContext = goodsInfo;
                                CurrentGoodsInfo = goodsInfo;

                                GenerateQRcode(goodsInfo);
                            }
                            catch (Exception e)
                            {
                                // Already on the UI thread here; the failure is reported through
                                // the callback with the exception text, and the loop carries on.
                                this.Dispatcher.Invoke(() =>
                                {
                                    //打开出错
                                    UpdateCallBack?.Invoke(false, e?.ToString());
                                });
                            }
                        }
                    });
                }

                // With no recommended package the first one becomes current and gets a link;
                // payBtn1 is selected because it holds goodsInfos[0].
                if (!hasRecommended)//没有推荐信息的话选第一个
                {
                    var goodsInfo = goodsInfos[0];
                    this.CurrentGoodsInfo = goodsInfos[0];
                    RequestPayLink(goodsInfo);

                    this.Dispatcher.Invoke(() =>
                    {
                        this.DataContext = CurrentGoodsInfo;
                        payBtn1.IsSelected = true;
                    });
                }
            }
            //打开成功
            this.Dispatcher.Invoke(() =>
            {
                // This runs after the loop even when a package failed or the list was empty, so a
                // caller can receive a failure followed by a success.
                UpdateCallBack?.Invoke(true, null);
            });
        }

        /// <summary>
        /// 发起扫码请求
        /// </summary>
        /// <param name="goodsInfo"></param>
        private void GenerateQRcode(GoodsInfo goodsInfo)
        {
            // The whole render runs on the UI thread because it creates a BitmapImage and sets the
            // image source, while its callers in RequestPayLink run on worker threads.
            this.Dispatcher.Invoke(() =>
            {
                BitmapImage bitmap = UIUtil.GeneratorQRCode(goodsInfo.PayLink);
                if (bitmap != null)
                {
                    // A request that finishes after another package was chosen leaves the shown
                    // code in place.
                    if (goodsInfo == CurrentGoodsInfo)
                    {
                        imgQRCode.Source = bitmap;
                    }
                }
                else
                {
                    // When the generator returns null, an error box is shown and imgQRCode keeps
                    // its previous source.
                    MindMessageBox.ShowError("加载二维码失败，请稍后重试！");
                }
            });
        }

        /// <summary>
        /// Re-requests the link for the current package with whichever pay method is now checked.
        /// The server call runs on a task while the loading image is shown.
        /// </summary>
        private void PayBtn_Checked(object sender, RoutedEventArgs e)
        {
            imgLoading.Visibility = Visibility.Visible;
            System.Threading.Tasks.Task.Run(() =>
            {
                // If CurrentGoodsInfo is still null, the request helpers do nothing and only the
                // loading image is hidden.
                RequestPayLink(CurrentGoodsInfo);
                this.Dispatcher.Invoke(() =>
                {
                    imgLoading.Visibility = Visibility.Collapsed;
                });
            });
        }

        private void RequestPayLink(GoodsInfo goodsInfo)
        {
            // These are nullable because ToggleButton.IsChecked is bool?. The values are copied
            // out on the dispatcher because this method runs on worker threads.
            bool? wechetisCheck = null; bool? aliisCheck = null;
            this.Dispatcher.Invoke(() =>
            {
                wechetisCheck = wechatPayBtn.IsChecked;
                aliisCheck = aliPayBtn.IsChecked;
            });
            // WeChat wins when both toggles are checked. When neither is checked, no request is
            // made and PayLink stays as it was.
            if (wechetisCheck == true)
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
            if (goodsInfo != null)
            {
                // Each call fetches a new link and overwrites PayLink on the shared GoodsInfo
                // object, which the package control also holds.
                var alipayQrCode = ServerSessionUtil.GetAliPayQrCodeUrl(goodsInfo);
                goodsInfo.PayLink = alipayQrCode;
                //发起请求生成二维码
                GenerateQRcode(goodsInfo);
            }
        }

        private void RequestweChatPayLink(GoodsInfo goodsInfo)
        {
            if (goodsInfo != null)
            {
                var weChatPayqrCode = ServerSessionUtil.GetWeChatPayQrCodeUrl(goodsInfo);
                goodsInfo.PayLink = weChatPayqrCode;
                //发起请求生成二维码
                GenerateQRcode(goodsInfo);
            }
        }

        /// <summary>
        /// Handles a click on a package control. CurrentGoodsInfo is assigned before the request,
        /// so GenerateQRcode accepts this package's code and discards the result of any request
        /// still running for the previous package.
        /// </summary>
        private void UpdateCurrentGoodsInfo(GoodsInfo goodsInfo)
        {
            imgLoading.Visibility = Visibility.Visible;
            System.Threading.Tasks.Task.Run(() =>
            {
                CurrentGoodsInfo = goodsInfo;
                RequestPayLink(goodsInfo);//支付类型和宝贝是绑定在一起的：修改宝贝就会自动更新支付类型
                this.Dispatcher.Invoke(() =>
                {
                    this.DataContext = goodsInfo;
                    imgLoading.Visibility = Visibility.Collapsed;
                });
            });
        }

        /// <summary>
        /// Selection is set by hand so that exactly one of the three controls shows as selected;
        /// each IsSelected assignment repaints that control.
        /// </summary>
        private void payBtn_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //UC这里会起冲突自动会把它设置为false
            if (sender == payBtn1)
            {
                payBtn1.IsSelected = true;
                payBtn2.IsSelected = false;
                payBtn3.IsSelected = false;
            }
            else if (sender == payBtn2)
            {
                payBtn2.IsSelected = true;
                payBtn1.IsSelected = false;
                payBtn3.IsSelected = false;
            }
            else if (sender == payBtn3)
            {
                payBtn3.IsSelected = true;
                payBtn1.IsSelected = false;
                payBtn2.IsSelected = false;
            }

            // Any PricePackageControl sender switches the current package, using whatever
            // GoodsInfo it was last given.
            if (sender is PricePackageControl payBtn)
            {
                UpdateCurrentGoodsInfo(payBtn.GoodsInfo);
            }
        }

        private void PayInstructionBtn_Click(object sender, RoutedEventArgs e)
        {
            PayInstructionWindow payInstructionWindow = new PayInstructionWindow();
            payInstructionWindow.ShowDialog();
        }

        /// <summary>
        /// Refreshes the login info off the UI thread, then checks membership; a successful check
        /// shows nothing here.
        /// </summary>
        private async void payResultCheckBtn_Click(object sender, RoutedEventArgs e)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                UIUtil.LoginUserByInfo();
            });
            if (User.Instance.IsVIP == false)
            {
                MindMessageBox.ShowQuestion("验证失败", "未能获取会员信息,请稍后重试", "确认");
            }
        }
    }
}
