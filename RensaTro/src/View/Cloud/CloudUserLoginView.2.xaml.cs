/*
 * Code-behind for the cloud login view; its login and register click handlers each only write a
 * user-event log entry and start no other action.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// Interaction logic for CloudUserLoginView.xaml
    /// </summary>
    public partial class CloudUserLoginView : UserControl
    {
        public CloudUserLoginView()
        {
            InitializeComponent();
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-用户登录");
        }

        private void RegisterBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-用户注册");
        }
    }
}
