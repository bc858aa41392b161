/*
 * Header strip of the recycle bin, capped at 30 pixels high, showing a localized title with an
 * item count and a fold button. Clicking the button toggles Folded, which rotates the button's
 * icon between 0 and 180 degrees through PathAngle and raises property-change notifications, then
 * raises FoldedStateChanged with the new state. The header starts folded with the icon at 0
 * degrees.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using ELLEDEX.Infrastructure.Util;
using System.Windows.Media;

namespace RensaTro.View.LeftView
{
    public partial class RecycleHeaderView : Grid, INotifyPropertyChanged
    {
        public RecycleHeaderView()
        {
            this.InitializeComponent();
            this.MaxHeight = 30;
        }

        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region 方法

        protected void OnPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void SetRecycleItemCount(int count)
        {
            // Example: a count of 3 shows the LocalRecycleBin text followed by (3).
            this.titleLabel.Content = MM.UI.Commons.LanguageHelper.GetValue("LocalRecycleBin") + "(" + count + ")";
        }
        #endregion
        #region 属性
        private bool _folded = true;
        public bool Folded
        {
            get { return _folded; }

            set
            {
                _folded = value;
                // Folded maps to 0 degrees, expanded to 180.
                if (_folded)
                {
                    PathAngle = 0;
                }
                else
                {
                    PathAngle = 180;
                }
                OnPropertyChanged("Folded");
            }
        }
        private double _angle;
        public double PathAngle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                // A new RotateTransform replaces the button's transform on each set.
                RotateTransform rotateTransform = new RotateTransform(_angle);
                this.FoldBtn.RenderTransform = rotateTransform;

                OnPropertyChanged("PathAngle");
            }
        }

        #endregion


        public delegate void FoldedStateChange(bool folded);

        public event FoldedStateChange FoldedStateChanged;

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // The state is toggled before the event fires so listeners receive the new value.
            Folded = !Folded;
            FoldedStateChanged?.Invoke(_folded);
        }
    }
}
