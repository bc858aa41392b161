/*
 * Shows a shortcut reference window owned by the main window, placed at a fixed screen position
 * and closed by its button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MM.UI.Commons;

namespace RensaTro.View.Help
{
    /// <summary>
    /// HotKeyHelperWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HotKeyHelperWindow : Window
    {
        public HotKeyHelperWindow()
        {
            InitializeComponent();
            this.Owner = UIUtil.MainWindow;
        }

        /// <summary>
        /// Hides Window.Show rather than overriding it, so the fixed position (left 0, top 123)
        /// applies only when Show is called through a HotKeyHelperWindow reference.
        /// </summary>
        public new void Show()
        {
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = 0;
            this.Top = 123;
            base.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
