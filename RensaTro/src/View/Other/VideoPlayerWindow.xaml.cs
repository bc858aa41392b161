/*
 * A window whose whole behavior comes from its XAML markup.
 */
using System.Windows;

namespace RensaTro.View.Other
{
    /// <summary>
    /// 视频播放窗口
    /// </summary>
    public partial class VideoPlayerWindow : Window
    {
        public VideoPlayerWindow()
        {
            InitializeComponent();
        }
    }
}
