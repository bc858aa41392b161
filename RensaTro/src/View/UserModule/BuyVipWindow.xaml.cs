/*
 * Code-behind for the membership purchase dialog. On load it fills a list with purchasable items
 * ordered by buyCount and selects the top one. Buying either sends the user to the login view or
 * runs the purchase, and on success refreshes the login state and passes the item through several
 * tracking calls in ShowSuccess. GetPurchaseCategory maps a buyCount to the reporting category
 * used for the purchase upload and is public static, so it can be called without a window.
 */
using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using RensaTro.Data;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.IncidentReporting.Operation;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Tracker;
using ELLEDEX.Tracker.Model;
using MM.UI.Commons.Util;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// 会员购买
    /// </summary>
    public partial class BuyVipWindow : Window
    {
        private string _functionID = "";

        /// <summary>
        /// construct
        /// </summary>
        public BuyVipWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 取消并关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Init data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<GoodsInfo> vipList = await MicrosoftUserAccount.Instance.GetAllPrivilegeItem();
            // When the list is null or empty, the progress overlay stays visible and nothing is
            // selected.
            if (vipList?.Count > 0)
            {
                gdProgress.Visibility = Visibility.Collapsed;
                lbGoods.ItemsSource = vipList.OrderByDescending(x => x.buyCount);
                // Selects the same first element the descending order puts at the top, i.e. the
                // item with the largest buyCount.
                lbGoods.SelectedItem = vipList.OrderByDescending(x => x.buyCount).First();
            }
        }

        /// <summary>
        /// 购买
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            if (lbGoods.SelectedItem == null)
            {
                return;
            }

            // Ignores a selection that is not a GoodsInfo, as well as the null case above.
            if (!(lbGoods.SelectedItem is GoodsInfo goodsInfo))
            {
                return;
            }

            //未登录则先登录
            if (!UserAccount.UserAccountHelper.IsLogin)
            {
                // The purchase is not attempted here; the user has to press the button again after
                // logging in.
                UserAccount.UserAccountHelper.DefaultAccount.ShowLoginView(LoginOrRegistrationOperation.Source.MemberPurchasePage, false);
            }
            else
            {
                var resp = await MicrosoftUserAccount.Instance.Purchase(goodsInfo);
                if (resp.IsSuccess)
                {
                    // Logs in again after a successful purchase so the stored user state reflects
                    // the new membership before tracking runs.
                    await MicrosoftUserAccount.Instance.UserLoginAsync();
                    ConfigHelper.UpdateUserLog();
                    ShowSuccess(goodsInfo);
                }
            }
            
            //如果当前未登录却被升级为会员，则更改按钮显示
            if (!UserAccount.UserAccountHelper.IsLogin && User.Instance.IsVIP)
            {
                tbBuyNow.Visibility = Visibility.Collapsed;
                tbBought.Visibility = Visibility.Visible;
                btnBuyNow.IsEnabled = false;
            }
            else
            {
                tbBuyNow.Visibility = Visibility.Visible;
                tbBought.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowSuccess(GoodsInfo goods)
        {
            TrackManager.Instance.RecordPayVIP(_functionID);
            string installTime = ConfigHelper.GetInstallTime();
            if (!string.IsNullOrEmpty(installTime))
            {
                // Utils.GetTimeGap is only called with a non-empty install time; an empty one is
                // passed on as is.
                installTime = Utils.GetTimeGap(installTime);
            }
            // The price is sent scaled by 100 as a string, e.g. 19.9 becomes about 1990.
            TrackManager.Instance.RecordPayment((goods.price * 100).ToString(), installTime);

            PurchaseTrackModel purchaseModel = GetPurchaseTrackModel(goods);
            TrackManager.Instance.RecordEvent(purchaseModel);
            AnalysisServices.SendDataBuriedPoint($"购买成功-{FileTreeNodeMgr.GetInstance()?.Nodes.Count}");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad($"购买成功-{FileTreeNodeMgr.GetInstance()?.Nodes.Count}");
            UploadToSelfBuiltWarehouse(goods);
        }

        /// <summary>
        /// 写入购买成功的埋点事件
        /// </summary>
        /// <param name="goods">商品</param>
        private PurchaseTrackModel GetPurchaseTrackModel(GoodsInfo goods)
        {
            PurchaseTrackModel purchaseTrackModel = new PurchaseTrackModel();
            if (goods != null)
            {
                // Rounded to whole cents, e.g. price 19.9 gives 1990.
                int amount = (int)Math.Round(goods.price * 100);
                purchaseTrackModel.purchase_amount = amount;

                int buyCount = goods.buyCount;
                purchaseTrackModel.purchase_length = Utils.GetPurchaseLength(buyCount);
                purchaseTrackModel.purchase_discount = goods.discount;
                purchaseTrackModel.purchase_times = 1;
                purchaseTrackModel.purchase_state = "success";
                purchaseTrackModel.purchase_source = _functionID;
                purchaseTrackModel.purchase_mode = "microsoft";
                purchaseTrackModel.purchase_type = "normal";   
            }
            
            // Set even when goods is null, so the model always carries the install ticks.
            purchaseTrackModel.install_time = ConfigHelper.GetInstallTicks();

            return purchaseTrackModel;
        }

        /// <summary>
        /// 上传自建仓库
        /// </summary>
        /// <param name="goods">商品</param>
        private void UploadToSelfBuiltWarehouse(GoodsInfo goods)
        {
            if (goods != null)
            {
                NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory category
                    = GetPurchaseCategory(goods.buyCount);
                // Uses the same rounded cent amount as GetPurchaseTrackModel, together with the
                // item's currency unit.
                int amount = (int)Math.Round(goods.price * 100);
                string currency = goods.Unit;
                NetPowAnalysisUnite.NetPowAnalysisManager.ReportPurchase(category, amount, currency,
                    "microsoft", "", true, ELLEDEX.MapLibrary.Map.MindMap.PaymentSource);
            }
        }

        /// <summary>
        /// 获取购买类型
        /// </summary>
        /// <param name="buyCount">时长</param>
        /// <returns></returns>
        public static NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory GetPurchaseCategory(int buyCount)
        {
            NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory purchaseCategory;
            // Only 1, 3, 12 and 13 have their own categories; any other count, such as 6, is
            // reported as Other.
            switch (buyCount)
            {
                case 1:
                    purchaseCategory = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Monthly;
                    break;
                case 3:
                    purchaseCategory = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.QuarterLy;
                    break;
                case 12:
                    purchaseCategory = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Yearly;
                    break;
                case 13:
                    purchaseCategory = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Yearly_13;
                    break;
                default:
                    purchaseCategory = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Other;
                    break;
            }

            return purchaseCategory;
        }
    }
}
