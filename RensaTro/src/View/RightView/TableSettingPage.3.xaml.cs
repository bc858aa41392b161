/*
 * Code-behind for a Grid-based table settings panel. Its constructor builds the controls declared
 * in XAML, and two handlers take row and column selection changes.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.Editor.CommandMessage;
using MM.UI.Commons.Controls;
using MM.UI.Commons.Dialog.MapDialog;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// TableSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TableSettingPage : Grid
    {
        /// <summary>
        /// InitializeComponent creates the named XAML controls, so it has to run before anything
        /// uses them.
        /// </summary>
        public TableSettingPage()
        {
            InitializeComponent();
        }

        private void RowNumberBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ColNumberBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
