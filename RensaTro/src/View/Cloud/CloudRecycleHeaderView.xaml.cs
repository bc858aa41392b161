/*
 * Header of the cloud recycle bin. It shows the count of recycled files and a fold button. A click
 * flips Folded, which rotates the button's arrow through PathAngle and then raises
 * FoldedStateChanged with the new state. Folded and PathAngle both raise PropertyChanged, so
 * bindings can follow them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// 云端回收站头部控件
    /// </summary>
    public partial class CloudRecycleHeaderView : Grid, INotifyPropertyChanged
    {
        public CloudRecycleHeaderView()
        {
            this.InitializeComponent();
            this.MaxHeight = 30;
        }


        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        public void UpdateRecycleFileCount(int count)
        {
            this.titleLabel.Content = $"云端回收站 ({count})";
        }

        /// <summary>
        /// Starts as true while _angle starts at 0, which is the folded angle, so no transform is
        /// set until the first toggle.
        /// </summary>
        private bool _folded = true;

        public bool Folded
        {
            get
            {
                return _folded;
            }
            // Every assignment sets PathAngle (0 when folded, 180 when open) and raises the
            // change, even if the value is unchanged.
            set
            {
                _folded = value;
                if (_folded)
                {
                    this.PathAngle = 0;
                }
                else
                {
                    this.PathAngle = 180;
                }

                this.OnPropertyChanged("Folded");
            }
        }

        private double _angle;
        public double PathAngle
        {
            get
            {
                return _angle;
            }
            set
            {
                this._angle = value;
                // A new RotateTransform replaces the button's transform on every set. It turns
                // about the button's RenderTransformOrigin, which is the top-left corner unless
                // set elsewhere.
                RotateTransform rotateTransform = new RotateTransform(_angle);

                FoldBtn.RenderTransform = rotateTransform;

                this.OnPropertyChanged("PathAngle");
            }
        }

        public delegate void FoldedStateChange(bool folded);
        /// <summary>
        /// 回收站折叠事件
        /// </summary>
        public event FoldedStateChange FoldedStateChanged;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Folded is updated before the event, so handlers see the new state and the arrow
            // already turned.
            this.Folded = !Folded;
            FoldedStateChanged?.Invoke(_folded);
        }
    }
}
