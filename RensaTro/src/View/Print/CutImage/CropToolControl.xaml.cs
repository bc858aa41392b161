using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CroppingImageLibrary.Services;

namespace RensaTro.View.Print.CutImage
{
    /// <summary>
    /// The export preview image with the crop layer over it. The crop layer is laid on the image as
    /// shown, so a cropped area is in the units of the displayed image.
    /// </summary>
    public partial class CropToolControl : UserControl
    {
        public CropService CropService { get; private set; }

        public CropToolControl()
        {
            InitializeComponent();
        }

        private void RootGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            CropService = new CropService(SourceImage);
        }

        public void SetImage(BitmapSource image)
        {
            SourceImage.Source = image;
        }
    }
}
