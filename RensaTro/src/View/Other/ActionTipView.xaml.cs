/*
 * Shows a short tip panel that slides in through a vertical translate animation and then hides
 * itself after a countdown. ShowWithText sets the bound Text, starts the slide-in and calls
 * StartTimer. StartTimer replaces any running DispatcherTimer and counts one-second ticks, but
 * skips them while the mouse is over the panel. When the count reaches _waitTime, CloseTip stops
 * the timer and slides the panel out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RensaTro.Data;

namespace RensaTro.View.Other
{
    /// <summary>
    /// ActionTipView.xaml 的交互逻辑
    /// </summary>
    public partial class ActionTipView : Grid
    {
        /// <summary>
        /// Counts only the ticks when the mouse is not over the panel. It is reset to 0 on each
        /// StartTimer call.
        /// </summary>
        private int _tickCount;
        // 维护屏幕的时间 这段时间前鼠标悬浮，时间就不会被关闭
        private int _waitTime = 2;
        /// <summary>
        /// Replaced on every StartTimer call, after the previous instance has been stopped.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timerClose;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
       "Text", typeof(string), typeof(ActionTipView), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ActionTipView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 弹出提示框
        /// </summary>
        /// <param name="text"></param>
        public void ShowWithText(string text)
        {
            Visibility = Visibility.Visible;
            var transform = new TranslateTransform { Y = 0 };
            this.Text = text;
            this.RenderTransform = transform;
            transform.BeginAnimation(TranslateTransform.YProperty, AnimationHelper.CreateAnimation(100, 200));

            //开始倒计时
            StartTimer();
        }

        /// <summary>
        /// 开始倒计时
        /// </summary>
        public void StartTimer()
        {
            // Stopping the old timer means repeated ShowWithText calls restart the countdown, so
            // two timers never count in parallel.
            _timerClose?.Stop();
            _tickCount = 0;
            _timerClose = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timerClose.Tick += (sender, args) =>
            {
                // A hovered tick neither counts nor resets the count, so the countdown pauses.
                // With _waitTime 2: the first tick is not hovered (count 1), the second is hovered
                // (still 1), and the third brings the count to 2 and closes the panel.
                if (this.IsMouseOver)
                {
                    //鼠标悬浮不关闭
                }
                else
                {
                    _tickCount += 1;
                    if (_tickCount >= _waitTime)
                    {
                        CloseTip();
                    }
                }
            };
            _timerClose.Start();
        }

        /// <summary>
        /// 关闭提示框
        /// </summary>
        private void CloseTip()
        {
            _timerClose?.Stop();
            var transform = new TranslateTransform();
            this.RenderTransform = transform;

            var animation = AnimationHelper.CreateAnimation(0, 200);
            // The panel collapses only after the slide-out ends, so the animation stays visible
            // while it plays.
            animation.Completed += (s, e) =>
            {
                Visibility = Visibility.Collapsed;
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }



    }
}
