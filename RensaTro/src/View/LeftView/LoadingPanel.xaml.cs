/*
 * Code-behind for a Grid-based loading panel that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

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
