/*
 * Header row of the recycle bin. It shows the record count in its title and a fold button whose
 * rotation shows the folded state. Clicking the button flips `Folded`, which rotates the button
 * through `PathAngle`, and then raises `FoldedStateChanged` so the owner can resize the bin.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using RensaTro.Data;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// RecycleHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class RecycleHeaderView : Grid, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void SetRecycleItemCount(int count)
        {
            // The count is concatenated into the label text. Both the owning panel and the list
            // view call this method after reading the records.
            titleLabel.Content = "本地回收站(" + count + ")";
        }


        /// <summary>
        /// Starts folded. `_angle` keeps its default of 0, which matches the folded rotation
        /// without the setter having run.
        /// </summary>
        private bool _folded = true;
        /// <summary>
        /// 目前折叠/收起的状态
        /// </summary>
        public bool Folded
        {
            get { return _folded; }
            set
            {
                _folded = value;
                if (_folded)
                {
                    // Folded means no rotation and expanded means the button is turned 180
                    // degrees.
                    PathAngle = 0;
                }
                else
                {
                    PathAngle = 180;
                }
                OnPropertyChanged("Folded");
            }
        }

        public delegate void FoldedStateChange(bool folded);
        public event FoldedStateChange FoldedStateChanged;


        private double _angle;
        public double PathAngle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                // Each assignment replaces the button's `RenderTransform` with a new rotation
                // instead of changing the existing one.
                RotateTransform transform = new RotateTransform(_angle);
                FoldBtn.RenderTransform = transform;
                OnPropertyChanged("PathAngle");
            }
        }

        /// <summary>
        /// 文件夹折叠按钮被点击触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // `Folded` is toggled before the event is raised, so subscribers receive the new
            // state.
            Folded = !Folded;
            if (FoldedStateChanged != null)
            {
                FoldedStateChanged(_folded);
            }
        }

        public RecycleHeaderView()
        {
            this.InitializeComponent();
            // The header is capped at 30 px, the same height the owning panel uses for the folded
            // bin row.
            this.MaxHeight = 30;
        }
    }
}
