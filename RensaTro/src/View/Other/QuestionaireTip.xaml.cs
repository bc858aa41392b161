/*
 * Questionnaire prompt panel that slides horizontally when shown and either slides out or
 * disappears at once when hidden; both buttons hide it, and the question button first opens the
 * questionnaire through UIUtil.
 */
using RensaTro.Data;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RensaTro.View.Other
{
    /// <summary>
    /// QuestionaireTip.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionaireTip : Grid
    {
        public QuestionaireTip()
        {
            InitializeComponent();

        }

        public void Show()
        {
            // Animates only when not already visible, starting the panel offset 200 units to the
            // right before the animation runs.
            if (Visibility != Visibility.Visible)
            {
                Visibility = Visibility.Visible;
                TranslateTransform transform = new TranslateTransform();
                transform.X = 200;
                this.RenderTransform = transform;
                transform.BeginAnimation(TranslateTransform.XProperty, AnimationHelper.CreateAnimation(0, 200));
            }
        }

        /// <summary>
        /// Runs when the hide animation ends: collapses the panel and restores the identity
        /// transform.
        /// </summary>
        private void Da_Completed(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            this.RenderTransform = Transform.Identity;
        }

        public void Hide(bool needAnimation = true)
        {
            // Hiding an already hidden panel does nothing, so no second animation or Completed
            // handler is attached.
            if (Visibility != Visibility.Visible) return;
            if (needAnimation)
            {
                TranslateTransform transform = new TranslateTransform();
                transform.X = 0;
                this.RenderTransform = transform;
                DoubleAnimation da = AnimationHelper.CreateAnimation(200, 200);
                da.Completed += Da_Completed;
                transform.BeginAnimation(TranslateTransform.XProperty, da);
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
                this.RenderTransform = Transform.Identity;
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide(needAnimation: false);
        }

        private void questionBtn_Click(object sender, RoutedEventArgs e)
        {
            UIUtil.GotoQuestionare();
            Hide(needAnimation: false);
        }
    }
}
