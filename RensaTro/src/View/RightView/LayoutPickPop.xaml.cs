/*
 * Shows a single shared popup with three layout buttons and reports the chosen layout through a
 * callback. ShowInPosition closes any open popup, creates a new one in the static sharedInstance
 * near a DPI-scaled point, and stores the caller's handler. A button click passes its layout index
 * to that handler and then closes the shared popup.
 */
using ELLEDEX.Mind.FormulaLib.Commons;
using MM.UI.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// LayoutPickPop.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutPickPop : Popup
    {
        static LayoutPickPop sharedInstance;
        /// <summary>
        /// Ratio of system DPI to the 96 DPI baseline, for example 1.5 at 144 DPI.
        /// </summary>
        static double m_scaleX = SystemHandler.DpiX / 96.0;
        static double m_scaleY = SystemHandler.DpiY / 96.0;
        public LayoutPickPop()
        {
            this.InitializeComponent();
        }

        public event LayoutChangedEventHandler LayoutChanged;
        public int Index
        {
            get;
            set;
        }

        public static bool Close()
        {
            if (sharedInstance != null)
            {
                var retValue = sharedInstance.IsOpen;
                sharedInstance.IsOpen = false;
                return retValue;
            }
            return false;
        }

        public static void ShowInPosition(UIElement sender, Point position, int index, LayoutChangedEventHandler layoutChanged)
        {
            if (sharedInstance != null && sharedInstance.IsOpen)
            {
                Close();
            }
            position = LayoutPickPop.ConvertPointToMainWindow(sender, position);
            sharedInstance = new LayoutPickPop();
            sharedInstance.Index = index;
            // Moves the anchor 30 units left and 15 down, scaled by DPI; at a scale of 1.5 that is
            // 45 and 22.5 pixels.
            position = new Point(position.X - 30 * m_scaleX, position.Y + 15 * m_scaleY);
            sharedInstance.PlacementRectangle = new Rect(position, new Size());
            sharedInstance.IsOpen = true;
            sharedInstance.LayoutChanged = layoutChanged;
            // With StaysOpen false, a click outside the popup closes it.
            sharedInstance.StaysOpen = false;
        }

        /// <summary>
        /// When the window is not maximized, the point is offset by the window's Left and Top and
        /// then scaled: (100,50) in a window at (200,100) with scale 1.5 gives (450,225).
        /// </summary>
        public static Point ConvertPointToMainWindow(UIElement sender, Point point)
        {
            Window win = Window.GetWindow(sender);
            Point p = sender.TranslatePoint(point, win);
            if (win.WindowState != WindowState.Maximized)
            {
                p = new Point(p.X + win.Left, p.Y + win.Top);
                p = new Point(p.X * m_scaleX, p.Y * m_scaleY);
            }
            else
            {
                p = new Point(p.X * m_scaleX, p.Y * m_scaleY);
                p.X = p.X - 8;
            }
            return p;
        }
        private void LayoutBtn_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void LayoutBtn_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// LayoutBtn_1 to LayoutBtn_3 map to layouts 0 to 2. Any other sender leaves -1, so no
        /// callback fires, but the popup still closes.
        /// </summary>
        private void LayoutBtn_Click(object sender, RoutedEventArgs e)
        {
            var layoutType = -1;
            if (sender == LayoutBtn_1)
            {
                layoutType = 0;
            }
            else if (sender == LayoutBtn_2)
            {
                layoutType = 1;
            }
            else if (sender == LayoutBtn_3)
            {
                layoutType = 2;
            }

            if (layoutType >= 0)
            {
                LayoutChanged?.Invoke(layoutType);
            }

            LayoutPickPop.Close();
        }
        public delegate void LayoutChangedEventHandler(int index);
    }
}
