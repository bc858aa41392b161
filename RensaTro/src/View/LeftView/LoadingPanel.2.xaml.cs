/*
 * Grid shown as a loading indicator. It has no logic beyond building its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// LoadingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingPanel : Grid
    {
        public LoadingPanel()
        {
            this.InitializeComponent();
        }
    }
}
