using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MM.UI.Commons
{
    /// <summary>
    /// A window showing one image, shrunk to fit the window but never enlarged.
    /// </summary>
    public class ImageBrowser : Window
    {
        public ImageBrowser(BitmapSource image)
        {
            var owner = UIUtil.ActiveOwner();
            Owner = owner;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Width = System.Math.Min(image.Width + 40, SystemParameters.WorkArea.Width * 0.8);
            Height = System.Math.Min(image.Height + 60, SystemParameters.WorkArea.Height * 0.8);
            Background = Brushes.WhiteSmoke;
            Content = new Image { Source = image, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Margin = new Thickness(10) };
        }
    }
}
