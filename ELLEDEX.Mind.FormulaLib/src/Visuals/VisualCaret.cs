/*
 * Draws a one-pixel text caret as a blinking line, vertical by default or horizontal when
 * isHorizontal is set. A System.Threading.Timer fires on a pool thread every blink period, and
 * ToggleVisibility passes the work back to the dispatcher to flip Visible and redraw. Show and
 * Hide set Opacity and start or stop that timer. Moving or resizing the caret calls Suspend and
 * then Run, which draw it solid and restart the blink countdown, so the caret stays visible while
 * it moves.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;


namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class VisualCaret : EditorInnerVisual
    {
        protected Point position;
        protected bool isHorizontal;
        private Action caretRunAction;
        protected System.Threading.Timer timer;
        /// <summary>
        /// blinkPeriod is the first delay and the repeat interval when a new timer starts; blinkDue
        /// is the delay after Run reschedules an existing timer.
        /// </summary>
        protected TimeSpan blinkPeriod = new TimeSpan(0, 0, 0, 0, 500);
        protected TimeSpan blinkDue = new TimeSpan(0, 0, 0, 0, 500);
        private bool italic;
        private double height;
        public bool Italic
        {
            protected get { return italic; }
            set
            {
                if (value == italic) { return; }
                italic = value;
                // Run only reschedules the timer, so the new slant appears at the next toggle.
                Run();
            }
        }
        public Color ForeColor { get; set; } = Colors.Black;
        /// <summary>
        /// Minimum channel difference between the caret and the background before falling back to
        /// black.
        /// </summary>
        private double CriticalValue { get; set; } = 60;
        /// <summary>
        /// Inverts each channel, but uses black when the red or green difference is under
        /// CriticalValue or the inverted blue is under 100. White (255,255,255) inverts to blue 0,
        /// so it gives black. Gray (128,128,128) gives a difference of 1, so also black. Dark blue
        /// (0,0,128) keeps (255,255,127).
        /// </summary>
        public void SetForeColorbyBackground(System.Windows.Media.Color background)
        {
            byte an = 255;
            Color foreColor = new Color();
            foreColor.A = 255;
            foreColor.R = (byte)(an - background.R);
            foreColor.G = (byte)(an - background.G);
            foreColor.B = (byte)(an - background.B);
            if (Math.Min(Math.Abs(foreColor.R - background.R), Math.Abs(foreColor.G - background.G)) < CriticalValue || foreColor.B < 100)
            {

                foreColor = Colors.Black;
            }
            ForeColor = foreColor;
        }
        public void SetForeColorByColor(System.Windows.Media.Color color)
        {
            ForeColor = color;
        }

        private bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// Hide runs first, so the caret starts at opacity 0 with no timer. The Height setter's Run
        /// then does nothing, because IsShow is false.
        /// </summary>
        public VisualCaret(double caretLength)
        {
            Hide();
            Height = caretLength;
        }

        public void ToggleVisibility(object state)
        {
            // The delegate is built once and reused for every timer tick.
            if (caretRunAction == null)
            {
                caretRunAction = () =>
                {
                    Visible = !Visible;
                    OnRender(ForeColor);
                };
            }
            // Timer callbacks run on a pool thread, while the dependency property and RenderOpen
            // belong to the UI thread; Invoke runs the toggle there and blocks until it finishes.
            Dispatcher.Invoke(caretRunAction);
        }
        public void Run()
        {
            // While hidden, Run does nothing. Otherwise it pushes the next toggle blinkDue past
            // now, which keeps the caret solid during quick repeated moves.
            if (IsShow)
            {
                if (timer != null)
                {
                    timer.Change(blinkDue, blinkPeriod);
                }
                else
                {
                    startTimer();
                }
            }
        }
        /// <summary>
        /// Forces the on state and redraws without touching the timer.
        /// </summary>
        public void Suspend()
        {
            Visible = true;
            OnRender(ForeColor);
        }

        public void Hide()
        {
            // Opacity 0 is what IsShow checks, so a hidden caret ignores Run.
            Opacity = 0;
            stopTimer();
        }
        public void Show()
        {
            Opacity = 1;
            startTimer();
        }
        public bool IsShow
        {
            get
            {
                if (Opacity == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                // Off the main thread only the value is stored; the new length shows at the next
                // render.
                if (Utils.IsMainThread())
                {
                    Suspend();
                    Run();
                }
            }
        }

        public Point Position
        {
            get { return position; }
            set
            {
                // Flooring, together with the +0.5 at render time, puts the one-pixel line on a
                // pixel centre. For example, X 10.7 becomes 10 and is drawn at 10.5.
                position.X = Math.Floor(value.X);
                position.Y = Math.Floor(value.Y);
                Suspend();
                Run();
            }
        }
        private Point OtherPoint
        {
            get
            {
                if (isHorizontal)
                {
                    // A horizontal caret spans Height along X from Left; a vertical one spans it
                    // along Y down to VerticalCaretBottom.
                    return new Point(Left + Height + 0.5, Top + 0.5);
                }
                else
                {
                    return new Point(Left + 0.5, VerticalCaretBottom + 0.5);
                }
            }
        }
        protected double Left
        {
            get { return position.X; }
            set
            {
                position.X = Math.Floor(value);
                Run();
            }
        }

        protected double Top
        {
            get { return position.Y; }
            set
            {
                position.Y = Math.Floor(value);
                Run();
            }
        }

        protected double VerticalCaretBottom
        {
            get { return position.Y + Height; }
        }
        private readonly int Italic_Offset_X = 6;
        // Using a DependencyProperty as the backing store for Visible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(VisualCaret), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        private void startTimer()
        {
            if (timer == null)
            {
                // The first toggle comes one blinkPeriod after start; an existing timer is kept as
                // it is.
                timer = new System.Threading.Timer(ToggleVisibility, null, blinkPeriod, blinkPeriod);
            }
        }
        private void stopTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                // Cleared so that the next Show or Run creates a fresh timer.
                timer = null;
            }
        }
        protected void OnRender(Color foreColor)
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                Point startPoint = new Point(position.X + 0.5, position.Y + 0.5);
                Point endPoint = OtherPoint;
                if (italic)
                {
                    // With the offset of 6, half is 3: the start (top of a vertical caret) moves
                    // right 3 and the end moves left 3, slanting the line.
                    int offsetX = Italic_Offset_X / 2;
                    startPoint.X += offsetX;
                    endPoint.X -= offsetX;
                }
                if (Visible)
                {
                    drawingContext.DrawLine(new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(foreColor), 1), startPoint, endPoint);
                }
                else
                {
                    // In the off phase the same line is drawn transparent, replacing the visible
                    // line from the previous render.
                    drawingContext.DrawLine(new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(Colors.Transparent), 1), startPoint, endPoint);
                }
            }
        }
    }
}
