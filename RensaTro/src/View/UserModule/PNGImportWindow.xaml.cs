/*
 * Shows a modal dialog where the user picks an image import quality, and passes the choice to a
 * callback. Show stores the callback on a new window and blocks in ShowDialog until one of the
 * buttons closes it.
 */
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using System;
using System.Windows;


namespace RensaTro.View.UserModule
{
    public partial class PNGImportWindow : Window
    {

        public delegate void ImportPopHandle(ImageImportQuality quality);
        public ImportPopHandle PopHandle;

        private static PNGImportWindow instance;

        public PNGImportWindow()
        {
            this.InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);

        }


        /// <summary>
        /// Each call builds a fresh window and replaces the static reference; control returns only
        /// after the dialog closes.
        /// </summary>
        public static void Show(ImportPopHandle importPopHandle)
        {
            instance = new PNGImportWindow
            {
                PopHandle = importPopHandle
            };
            instance.ShowDialog();
        }

        //选择导入图片的质量
        private void qualityBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The sender is matched against the three quality buttons, so a click from any other
            // sender closes the dialog without invoking the callback.
            if (sender.Equals(lowQualityBtn))
            {
                PopHandle?.Invoke(ImageImportQuality.Low);
            }
            else if (sender.Equals(highQualityBtn))
            {
                PopHandle?.Invoke(ImageImportQuality.High);
            }
            else if (sender.Equals(originalQualityBtn))
            {
                PopHandle?.Invoke(ImageImportQuality.Original);
            }
        }
        //取消
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Cancel clears the static reference and never invokes the callback.
            instance = null;
        }
    }
}
