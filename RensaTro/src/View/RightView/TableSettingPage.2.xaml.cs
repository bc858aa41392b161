/*
 * Hosts the table settings grid; the constructor loads its layout from XAML, and the row and
 * column selection handlers are wired there.
 */
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// TableSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TableSettingPage : Grid
    {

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
