/*
 * Header row for the cloud recycle bin: it shows the recycled file count and a button that toggles
 * a folded state. Folded drives PathAngle, which rotates FoldBtn, and both properties raise
 * PropertyChanged. The click handler then raises FoldedStateChanged with the new state for the
 * owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// CloudRecycleHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudRecycleHeaderView : Grid, INotifyPropertyChanged
    {
        public CloudRecycleHeaderView()
        {
            InitializeComponent();

            // Caps the header at 30 device-independent pixels, whatever space its parent allows.
            MaxHeight = 30;
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// 更新回收站文件数量
        /// </summary>
        /// <param name="count"></param>
        public void UpdateRecycleFileCount(int count)
        {
            // For example, a count of 4 shows 云端回收站 (4).
            this.titleLabel.Content = string.Format("云端回收站 ({0})", count);
        }

        #region FlodedStateChanged
        /// <summary>
        /// 折叠状态改变的回调
        /// </summary>
        /// <param name="folded"></param>
        public delegate void FoldedStateChange(bool folded);

        /// <summary>
        /// 折叠状态改变事件
        /// </summary>
        public event FoldedStateChange FoldedStateChanged;
        #endregion

        #region Folded属性
        /// <summary>
        /// Starts folded with the arrow at 0 degrees; the fields are set directly, so FoldBtn gets
        /// no RenderTransform until PathAngle is first assigned.
        /// </summary>
        private bool _folded = true;
        public bool Folded { 
            get 
            { 
                return this._folded; 
            } 
            set 
            {
                _folded = value;
                // Folded maps to 0 degrees and unfolded to 180, flipping the arrow. Assigning
                // Folded from code raises only PropertyChanged, not FoldedStateChanged.
                if (_folded)
                {
                    this.PathAngle = 0;
                }
                else
                {
                    this.PathAngle = 180;
                }

                OnPropertyChanged("Folded");
            } 
        }
        #endregion

        #region 箭头角度
        private double _angle = 0;
        public double PathAngle
        {
            get
            {
                return this._angle;
            }
            set
            {
                this._angle = value;

                // Each assignment replaces the button's transform with a new RotateTransform.
                RotateTransform transform = new RotateTransform(_angle);
                this.FoldBtn.RenderTransform = transform;

                OnPropertyChanged("PathAngle");
            }
        }
        #endregion

        /// <summary>
        /// 展开折叠
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The state is flipped through the property first, so the arrow turns and the event
            // below reports the new value.
            this.Folded = !this.Folded;

            FoldedStateChanged?.Invoke(this._folded);
        }
    }
}
