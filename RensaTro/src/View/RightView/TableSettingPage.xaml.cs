/*
 * A Grid page with row and column number selectors; the constructor loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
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
