/*
 * Shows a step-by-step guide over an owner window. A full-size overlay has a clip geometry that
 * cuts a rectangular hole around each target control, and a NewbieGuide hint card is placed beside
 * the hole on a canvas. The constructor shows the first item, and each card's nextHintEvent moves
 * on through Hit_nextHintEvent until the list runs out and the window closes. The shared index is
 * always one past the item on screen, because Show increments it as its last step.
 */
using RensaTro.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// GuideWin.xaml 的交互逻辑
    /// </summary>
    public partial class GuideWin : Window
    {
        #region 属性
        List<GuidVo> list;
        /// <summary>
        /// Position of the next item to show: 0 before the constructor's first Show, then one ahead
        /// of the visible step.
        /// </summary>
        int index;
        #endregion
        /// <summary>
        /// Overlay clip, kept between steps. Each step first adds the full window back, then cuts
        /// out the current hole.
        /// </summary>
        System.Windows.Media.PathGeometry borGeometry = new System.Windows.Media.PathGeometry();
        public GuideWin()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Sizes and places the overlay over the owner window and shows the first hint at once.
        /// index starts at 0, so the first hint is numbered 1; guides must have at least one item, or
        /// list[0] throws.
        /// </summary>
        public GuideWin(Window win, List<GuidVo> guides)
        {
            InitializeComponent();
            Height = win.ActualHeight;
            Width = win.ActualWidth;
            this.WindowState = win.WindowState;
            Left = win.Left;
            Top = win.Top;
            this.Owner = win;
            list = guides;
            this.Show(index + 1, list.Count(), list[index], Visibility.Visible);

        }

        /// <summary>
        /// 动态展示
        /// </summary>
        private void Show(int stepNumber, int total, GuidVo guidVo, Visibility vis = Visibility.Visible)
        {
            // Target's top-left corner in the coordinates of its own window. The overlay copies
            // the owner's position and size, so the same numbers place the hole on it.
            var position = guidVo.Uc.TransformToAncestor(Window.GetWindow(guidVo.Uc)).Transform(new Point(0, 0));
            RectangleGeometry windowRect = new RectangleGeometry();
            windowRect.Rect = new Rect(0, 0, Width, Height);
            // Uniting with the whole window rectangle fills in the previous step's hole before the
            // new one is cut.
            borGeometry = Geometry.Combine(borGeometry, windowRect, GeometryCombineMode.Union, null);
            this.bor.Clip = borGeometry;
            RectangleGeometry holeRect = new RectangleGeometry();
            if (stepNumber == 2)
            {
                // Step 2 gets a taller hole. For a 100x20 control at (40,60) this gives (40,35)
                // sized 110x50, while other steps give (35,55) sized 110x30.
                holeRect.Rect = new Rect(position.X, position.Y - 25, guidVo.Uc.ActualWidth + 10, guidVo.Uc.ActualHeight + 30);

            }
            else
            {
                holeRect.Rect = new Rect(position.X - 5, position.Y - 5, guidVo.Uc.ActualWidth + 10, guidVo.Uc.ActualHeight + 10);
            }
            borGeometry = Geometry.Combine(borGeometry, holeRect, GeometryCombineMode.Exclude, null);
            this.bor.Clip = borGeometry;

            Controls.NewbieGuide newbieGuide = new Controls.NewbieGuide(stepNumber.ToString(), total, guidVo, vis);
            if (guidVo.ViewPlacement == GuidVo.Placement.Right)
            {
                // Cards with Right placement start 390 px left of the target's left edge,
                // top-aligned; all other cards sit 5 px below the target.
                Canvas.SetLeft(newbieGuide, position.X - 390);
                Canvas.SetTop(newbieGuide, position.Y);
            }
            else
            {
                Canvas.SetLeft(newbieGuide, position.X);
                Canvas.SetTop(newbieGuide, position.Y + guidVo.Uc.ActualHeight + 5);
            }
            // Removing the handler before adding it keeps it attached at most once on this card.
            newbieGuide.nextHintEvent -= Hit_nextHintEvent;
            newbieGuide.nextHintEvent += Hit_nextHintEvent;
            this.can.Children.Add(newbieGuide);
            index++;
        }

        private void Hit_nextHintEvent()
        {
            // index is already one past the visible step. With 3 items, the click on step 3
            // arrives with index 3 and closes the window.
            if (index >= list.Count)
            {
                this.Close();
                return;
            }
            if (list[index - 1] != null)
            {
                this.can.Children.Clear();
            }
            // The final item is shown with Collapsed as its vis argument; with 3 items that is
            // index 2, which is step 3.
            if (index == list.Count - 1)
            {
                this.Show(index + 1, list.Count(), list[index], Visibility.Collapsed);
            }
            else
            {
                this.Show(index + 1, list.Count(), list[index], Visibility.Visible);
            }

        }
    }
}
