/*
 * A popup that shows comment text anchored at a given point, with one shared instance built by the
 * static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    /// <summary>
    /// CommentPop.xaml 的交互逻辑
    /// </summary>
    public partial class CommentPop : Popup
    {
        public static CommentPop Instance;
        static CommentPop()
        {
            // This runs before the first use of CommentPop, so Instance is set before any caller
            // reads it.
            Instance = new CommentPop();
        }

        public CommentPop()
        {
            InitializeComponent();
        }

        public void Show(Point p, string text)
        {
            // A zero-size rectangle pins the popup to the single point p.
            this.PlacementRectangle = new Rect(p.X, p.Y, 0, 0);
            this.tbContent.Text = text;
            this.IsOpen = true;
        }
    }
}
