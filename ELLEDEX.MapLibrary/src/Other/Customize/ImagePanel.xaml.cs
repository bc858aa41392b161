/*
 * A draggable window whose bindings come from the shared ImageInfoData instance.
 */
using ELLEDEX.MapLibrary.Data;
using System.Windows;
using System.Windows.Input;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Infrastructure;
namespace ELLEDEX.MapLibrary.Other.Customize
{
    public partial class ImagePanel : Window
    {
        public ImagePanel()
        {
            this.InitializeComponent();

            this.DataContext = ImageInfoData.ShareInstance();

            // A left-button press anywhere on the window starts DragMove, so the whole body acts
            // as a drag handle.
            this.MouseDown += (x, y) =>
            {
                if (y.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
