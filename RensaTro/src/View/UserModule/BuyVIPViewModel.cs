/*
 * View model for the membership purchase window, driving a 24-hour coupon countdown that starts at
 * DataAccount.FirstLaunchTime. The constructor chooses between a running and a stopped countdown,
 * and the CountdownTask handler recomputes the remaining time on each tick until the 24 hours
 * pass. StopTimer is the one exit path: it unsubscribes, stops the shared timer and leaves
 * IsDispalyCountDown true, and that setter in turn picks the retention prompt text.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELLEDEX.Constant;
using System;
using System.Windows;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// 购买会员窗口ViewModel
    /// </summary>
    class BuyVIPViewModel : ViewModelBase
    {
        private TimeSpan countDownTimeSpan;
        /// <summary>
        /// 倒计时timespan
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get => countDownTimeSpan;
            // The final true makes MVVM Light also broadcast the change through its messenger as
            // well as raising PropertyChanged.
            set => Set<TimeSpan>(nameof(CountDownTimeSpan), ref this.countDownTimeSpan, value, true);
        }

        private bool isDispalyCountDown;
        /// <summary>
        /// 是否显示倒计时
        /// </summary>
        public bool IsDispalyCountDown
        {
            get => isDispalyCountDown;
            set
            {
                Set<bool>("IsDispalyCountDown", ref this.isDispalyCountDown, value, true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Writes the field rather than RetainTitle, choosing between two retention
                    // prompts depending on whether the countdown flag is set.
                    retainTitle = value ? "确定放弃优惠券吗?" : "优惠券即将过期，确定放弃吗?";  
                });
            }
        }

        private string retainTitle;
        /// <summary>
        /// 挽留文本
        /// </summary>
        public string RetainTitle
        {
            get => retainTitle;
            set => Set<string>(nameof(RetainTitle), ref this.retainTitle, value);
        }

        public bool IsDisplayDoubleEleven => DateTime.Now < DateTime.Parse("2022/1/1 00:00:00");

        /// <summary>
        /// 窗口加载命令
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// 窗口关闭命令
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        public BuyVIPViewModel()
        {
            //此处PriceCutDownTestState和PriceCutDownTestDefaultRole的逻辑要保持一致
            if (!PayPanel.priceCutDownTestDefaultRole())
            {
                // Member users skip the countdown set-up, but the handler is still subscribed
                // below.
                if (User.Instance.GetUserLevel() != UserLevel.Member)
                {
                    // Expired case, e.g. first launch at 08:00 yesterday and now 09:00: 08:00 +
                    // 24h is earlier than now, so the timer is stopped.
                    if (Convert.ToDateTime(DataAccount.FirstLaunchTime).AddHours(24) <= DateTime.Now)
                    {
                        IsDispalyCountDown = true;
                        StopTimer();
                    }
                    else
                    {
                        IsDispalyCountDown = false;
                        DataAccount.StartTimer();
                    }
                }
                DataAccount.CountdownTask += UserAccountHelper_CountdownTask;
            }
            else
            {
                StopTimer();
            }
        }

        /// <summary>
        /// 窗口加载时的处理方法
        /// </summary>
        private async void OnLoaded()
        {
            DataAccount.StartTimer();
            DataAccount.CountdownTask += UserAccountHelper_CountdownTask;
        }

        /// <summary>
        /// 倒计时完成
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private async void UserAccountHelper_CountdownTask(object arg1, EventArgs arg2)
        {
            // With no recorded first launch there is nothing to count from, so the tick is
            // ignored.
            if (string.IsNullOrEmpty(DataAccount.FirstLaunchTime))
            {
                return;
            }

            DateTime begin = Convert.ToDateTime(DataAccount.FirstLaunchTime);

            if (begin.AddHours(24) <= DateTime.Now)
            {
                StopTimer();
                return;
            }

            // Example: first launch at 08:00 and now 20:30 the same day gives 11:30:00 remaining.
            TimeSpan ts = begin.AddHours(24) - DateTime.Now;
            CountDownTimeSpan = ts;
        }

        /// <summary>
        /// 停止定时器
        /// </summary>
        private void StopTimer()
        {
            IsDispalyCountDown = true;
            DataAccount.CountdownTask -= UserAccountHelper_CountdownTask;
            // The timer is shared through DataAccount and may be null, hence the null check.
            DataAccount.CouponCountDownTimer?.Stop();
        }
    }
}
