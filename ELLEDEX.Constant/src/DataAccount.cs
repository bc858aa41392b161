/*
 * Holds the shared account text and the coupon countdown timer. Initialize records the first
 * launch time, and StartTimer later uses it to start one timer whose ticks go to every handler
 * attached to CountdownTask. UpdateAccount copies the account text from UserAccount.
 */
using System;
using System.Windows.Threading;

namespace ELLEDEX.Constant
{
    /// <summary>
    /// 用户账户静态类
    /// </summary>
    public static class DataAccount
    {
        public static string FirstLaunchTime { get; set; }


        public static string Account { get; private set; } = "";
        //优惠券倒计时器

        public static DispatcherTimer CouponCountDownTimer = null;
        //优惠券倒计时任务
        public static event Action<Object, EventArgs> CountdownTask;
        /// <summary>
        /// 更新本地账户信息
        /// </summary>
        public static void UpdateAccount()
        {
            string account = "";

            // A null or empty UserAccount.Account leaves Account as an empty string, so Account is
            // never null after this call.
            if (!string.IsNullOrEmpty(UserAccount.Account))
                account += UserAccount.Account;

            Account = account;
        }

        //倒计时初始化
        public static void Initialize(string dateTime)
        {
            FirstLaunchTime = dateTime;
        }

        /// <summary>
        /// 开启倒计时事件
        /// </summary>
        public static void StartTimer()
        {
            if (!string.IsNullOrEmpty(FirstLaunchTime))
            {
                // Runs only within 24 hours of the first launch: launched at 10:00, a call at
                // 09:00 the next day starts the timer, while one at 10:01 does not.
                if (DateTime.Compare(Convert.ToDateTime(FirstLaunchTime).AddHours(24.0), DateTime.Now) > 0)
                {
                    //初始化倒计时
                    if (CouponCountDownTimer == null)
                    {
                        // Created once, so later calls find the timer set and do nothing. Because
                        // the tick reads the static event each time, handlers added to
                        // CountdownTask afterwards still fire from this same timer.
                        CouponCountDownTimer = new DispatcherTimer();
                        //优惠券倒计时间隔30ms
                        CouponCountDownTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
                        CouponCountDownTimer.Tick += (a, b) =>
                        {
                            //执行优惠券倒计时任务
                            CountdownTask?.Invoke(a, b);
                        };
                        CouponCountDownTimer.Start();
                    }
                }
            }
        }
    }
}
