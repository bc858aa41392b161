/*
 * Window with a draggable title and a cancel button that closes it.
 */
using System.Windows;
using System.Windows.Input;


namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PayInstructionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PayInstructionWindow : Window
    {
        public PayInstructionWindow()
        {
            InitializeComponent();
        }

        private void TitleTextblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, hence the check.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
