/*
 * Holds the ID, size, URL, rotation angle and storage size of an image as strings in one shared
 * object for data binding. Each setter stores the value and raises PropertyChanged with the
 * property's name only when the value differs, so bound views refresh once per real change.
 */
using System.ComponentModel;

namespace ELLEDEX.MapLibrary.Data
{
    public class ImageInfoData : INotifyPropertyChanged
    {
        private static ImageInfoData _instance;
        /// <summary>
        /// Lazily creates the shared object on the first call; every caller then reads and writes
        /// that same instance.
        /// </summary>
        public static ImageInfoData ShareInstance()
        {
            if (_instance == null)
            {
                _instance = new ImageInfoData();
            }
            return _instance;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _ImageID;
        public string ImageID
        {
            get { return _ImageID; }
            set
            {
                if (_ImageID != value)
                {
                    _ImageID = value;
                    OnPropertyChanged("ImageID");
                }
            }
        }

        private string _ImageSize;

        public string ImageSize
        {
            get { return _ImageSize; }
            set
            {
                if (_ImageSize != value)
                {
                    _ImageSize = value;
                    OnPropertyChanged("ImageSize");
                }
            }
        }

        private string _ImageUrl;

        public string ImageUrl
        {
            get { return _ImageUrl; }
            set
            {
                if (_ImageUrl != value)
                {
                    _ImageUrl = value;
                    OnPropertyChanged("ImageUrl");
                }
            }
        }

        /// <summary>
        /// Holds preformatted display text rather than a number, so bindings show "0°" until a
        /// value is set.
        /// </summary>
        private string _ImgRotateAngle = "0°";

        public string ImgRotateAngle
        {
            get { return _ImgRotateAngle; }
            set
            {
                if (_ImgRotateAngle != value)
                {
                    _ImgRotateAngle = value;
                    OnPropertyChanged("ImgRotateAngle");
                }
            }
        }

        /// <summary>
        /// Default text shown until a size is set; the value carries its unit as part of the
        /// string.
        /// </summary>
        private string _ImgStroageSize = "0 KB";

        public string ImgStroageSize
        {
            get { return _ImgStroageSize; }
            set
            {
                if (_ImgStroageSize != value)
                {
                    _ImgStroageSize = value;
                    OnPropertyChanged("ImgStroageSize");
                }
            }
        }

    }
}
