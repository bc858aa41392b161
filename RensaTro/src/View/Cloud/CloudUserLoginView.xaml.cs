/*
 * Declares the cloud login panel control; its login and register button handlers only write
 * user-event entries to the log.
 */
using ELLEDEX.Infrastructure.Log;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
  public partial class CloudUserLoginView : UserControl
  {
    public CloudUserLoginView()
    {
      InitializeComponent();
    }

    private void LoginBtn_Click(object sender, RoutedEventArgs e)
    {
      Logger.LogInfo($"用户事件-右侧列表-用户登录");
    }

    private void RegisterBtn_Click(object sender, RoutedEventArgs e)
    {
      Logger.LogInfo($"用户事件-右侧列表-用户注册");
    }
  }
}
