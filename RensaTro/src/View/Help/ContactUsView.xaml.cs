/*
 * Code-behind for a dialog view that binds to itself and, through IDialogResultable<bool>, exposes
 * a Result and a CloseAction supplied by its host; the close button invokes that action only if
 * one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Tools.Extension;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Tracker;

namespace RensaTro.View.Help
{
    /// <summary>
    /// ContactUsView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactUsView : UserControl, IDialogResultable<bool>
    {
        public bool Result { get; set; }
        public Action CloseAction { get; set; }

        public ContactUsView()
        {
            this.InitializeComponent();

            this.DataContext = this;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.CloseAction?.Invoke();
        }
    }
}
