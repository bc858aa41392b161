/*
 * Draws a single filled ellipse with a white one-unit outline over a rectangle, for use as an
 * adorner visual. Its geometry is held in Frame, Location and Size and only becomes drawing
 * content when Render is called.
 */
using ELLEDEX.MapLibrary.Node;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary
{
    public class VisualAdorner : DrawingVisual
    {
        #region Properties
        public object Tag { get; set; }

        private Point _location;
        public Point Location
        {
            get
            {
                return this._location;
            }
            set
            {
                this._location = value;
            }
        }

        private Size _size;

        public Size Size {
            get
            {
                return this._size;
            }
            set
            {
                this._size = value;
            }
        }

        private Rect _frame;

        public Rect Frame {
            get
            {
                return this._frame;
            }
            set
            {
                this._frame = value;
                // Setting Frame fills in Location and Size, but setting those two directly does
                // not update Frame.
                _location = _frame.Location;
                _size = _frame.Size;
            }
        }

        private Brush _backColor;

        public Brush BackColor
        {
            get
            {
                return this._backColor;
            }
            set
            {
                this._backColor = value;
            }
        }
        #endregion
        #region Constructor
        public VisualAdorner(Rect frame, Brush renderColor)
        {
            Frame = frame;
            // Nothing is drawn until Render is called.
            this._backColor = renderColor;
        }
        #endregion


        #region Methods
        public void Render() {
            using (DrawingContext dc = this.RenderOpen())
            {
                // Radii of half the width and half the height turn the rounded rectangle into an
                // ellipse; a 20x20 frame gives a circle of radius 10.
                dc.DrawRoundedRectangle(BackColor, new Pen(Brushes.White, 1), new Rect(this.Location, this.Size), this.Size.Width / 2, this.Size.Height / 2);
            }
        }
        #endregion
    }
}
