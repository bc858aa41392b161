using System.Windows;

namespace CroppingImageLibrary.Services
{
    /// <summary>
    /// The selected area, in the units of the image as shown.
    /// </summary>
    public class CropArea
    {
        public readonly Rect CroppedRectAbsolute;

        public CropArea(Rect croppedRectAbsolute)
        {
            CroppedRectAbsolute = croppedRectAbsolute;
        }
    }
}
