/*
 * A popup whose constructor only loads its XAML content. It also declares private fields for a map
 * and a shared instance of itself.
 */
using ELLEDEX.Constant.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    /// <summary>
    /// MarkIconPop.xaml 的交互逻辑
    /// </summary>
    public partial class MarkIconPop : Popup
    {
        private ELLEDEX.MapLibrary.Map.MindMap Map;

        private static MarkIconPop sharedInstance;

        public MarkIconPop()
        {
            InitializeComponent();
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
