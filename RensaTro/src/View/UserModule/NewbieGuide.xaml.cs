/*
 * Builds one guide hint showing "step/total". The vis argument sets the next button, and the done
 * button gets the opposite: Hidden or Collapsed shows done. Next raises nextHintEvent so the owner
 * can advance; done closes the hosting window.
 */
using RensaTro.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule.Controls
{
    /// <summary>
    /// 新手引导提示框: 显示第几步, 最后一步只留"知道了"关闭引导
    /// </summary>
    public partial class NewbieGuide : UserControl
    {
        public event Action nextHintEvent;

        public NewbieGuide(string stepNumber, int total, GuidVo guidVo, Visibility vis)
        {
            InitializeComponent();
            stepTb.Text = $"{stepNumber}/{total}";
            nextBtn.Visibility = vis;
            doneBtn.Visibility = vis == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            nextHintEvent?.Invoke();
        }

        private void DoneBtn_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
