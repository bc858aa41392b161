/*
 * Shows a VIP purchase prompt window, reports analytics events for its display and its two clicks,
 * and fills in its price text from the goods list for the current platform. On load it hides one
 * of two layout grids depending on whether MainWindow.CurrentPlatform is Microsoft, fetches goods,
 * and shows the item with the highest RealPrice. The loading overlay is hidden only when at least
 * one item comes back. The purchase click closes this window and, for non-VIP users, opens the
 * platform's purchase window.
 */
using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Service;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using NetPowAnalysisUnite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace RensaTro.View.UserModule
{
    /// <summary>
    /// LeadToPurchase.xaml 的交互逻辑
    /// </summary>
    public partial class LeadToPurchase : Window
    {
        /// <summary>
        /// Assigned only in the non-Microsoft load branch and read by the purchase click, so it
        /// stays null on Microsoft, before loading finishes, or when the query returns null.
        /// </summary>
        private List<GoodsInfo> goodsInfos;
        public LeadToPurchase()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendDataBuriedPoint("首次vip弹窗");
            NetPowAnalysisManager.ReportPageLoad("首次vip弹窗");
            if (MainWindow.CurrentPlatform == DataServicesPlatform.Microsoft)
            {
                gdDomestic.Visibility = Visibility.Collapsed;
                var listMediaService=await MicrosoftUserAccount.Instance.GetAllPrivilegeItem();
                // A null list makes the ?. comparison false, so null and empty results both leave
                // the loading overlay visible.
                if (listMediaService?.Count > 0)
                {
                    //取最高价
                    GoodsInfo goodsInfo = listMediaService.OrderByDescending(x => x.RealPrice).First();
                    tbRealPrice.Text = goodsInfo.FormattedPrice;
                    runMicrosoftRealPrice.Text = goodsInfo.FormattedPrice;

                    //查询成功，显示
                    bdLoading.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                gdMicrosoft.Visibility = Visibility.Collapsed;
                await Task.Run(() =>
                {
                    // Dispatcher.Invoke moves the work straight back to the UI thread, so the
                    // goods query and the Run text updates both run there; if Application.Current
                    // is null, nothing runs.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        goodsInfos = ServerSessionUtil.GetGoodsInfoById(VIPFunctionManager.VIPProductID);
                        if (goodsInfos?.Count > 0)
                        {
                            //取最高价
                            GoodsInfo goodsInfo = goodsInfos.OrderByDescending(x => x.RealPrice).First();
                            // Shows the saving as list price minus real price, e.g. price 198 and
                            // RealPrice 128 give "70".
                            runDiscountedPrice.Text = (goodsInfo.price-goodsInfo.RealPrice).ToString();
                            runRealPrice.Text = string.Format("¥{0}", goodsInfo.RealPrice);
                            //查询成功，显示
                            bdLoading.Visibility = Visibility.Collapsed;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the event handled so it stops bubbling to parent elements.
            e.Handled= true;
            AnalysisServices.SendDataBuriedPoint("首次vip弹窗-关闭");
            NetPowAnalysisManager.ReportPageLoad("首次vip弹窗-关闭");
            Close();
        }

        /// <summary>
        /// 立即开通
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendDataBuriedPoint("首次vip弹窗-立即开通");
            NetPowAnalysisManager.ReportPageLoad("首次vip弹窗-立即开通");
            // The purchase window's ShowDialog below blocks inside this handler until that window
            // closes.
            Close();
            if (!User.Instance.IsVIP)
            {
                if (MainWindow.CurrentPlatform == DataServicesPlatform.Microsoft)
                {
                    //弹出开通会员页
                    BuyVipWindow window = new BuyVipWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    window.ShowDialog();
                }
                else
                {
                    if (goodsInfos != null)
                        VipWindow.ShowVipWindow(goodsInfos, VIPFunctionIDs.FirstVIPPopup);
                }
            }
        }
    }
}
