/*
 * Asks the user to accept or refuse the privacy and terms text and reports the choice through a
 * callback, which leaves closing the window to the caller; pressing and moving over the title
 * drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaTro.View.Help
{
    /// <summary>
    /// PrivacyAndTermsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrivacyAndTermsWindow : Window
    {
        public delegate void ResultCallback(bool agree);

        /// <summary>
        /// A public delegate field rather than an event; with no subscriber, both buttons do
        /// nothing.
        /// </summary>
        public ResultCallback ResultEvent;

        public PrivacyAndTermsWindow()
        {
            InitializeComponent();
        }

        private void RefuseBtn_Click(object sender, RoutedEventArgs e)
        {
            ResultEvent?.Invoke(false);
        }

        private void AgreeBtn_Click(object sender, RoutedEventArgs e)
        {
            ResultEvent?.Invoke(true);
        }

        private void TitleTextblock_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
