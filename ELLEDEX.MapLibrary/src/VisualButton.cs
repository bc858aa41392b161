/*
 * A DrawingVisual that acts as a button and draws in one of three modes, depending on which data
 * is set: a vector geometry scaled to the button width over a rounded background, a bitmap icon,
 * or a bordered text box or plain fill. Render redraws the visual's own content and uses IsCheck
 * to pick the checked variant, CheckedGeometry or HighlightIcon. RenderInContext draws the same
 * picture into a context owned by the caller, and the caller's folded flag chooses the geometry
 * variant. Property setters only store values, so a change appears after the next Render or
 * SetCheckState call.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary
{
    public class VisualButton : DrawingVisual
    {
        private BitmapImage _defaultIcon;
        private BitmapImage _highlightIcon;
        private bool _isCheck;
        private Brush _backColor;
        private Geometry _defaultGeometry;
        private Geometry _checkedGeometry;

        public double CornerRadius { get; set; }

        public object Tag { get; set; }

        public string Text { get; set; }

        #region public property
        public FormattedText ContentText { get; set; }

        public FormattedText TipText { get; set; }

        /// <summary>
        /// A colour-only button has no geometry or icon, so Render falls through to the text-box or
        /// plain-fill branch.
        /// </summary>
        public VisualButton(Rect frame, Brush renderColor, bool isChecked = false)
        {
            Frame = frame;
            _isCheck = isChecked;
            _renderColor = renderColor;
            CornerRadius = 0;
            // The background defaults to opaque white in every constructor.
            _backColor = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
        }
        public VisualButton(Rect frame, Geometry defaultGeometry, Geometry checkedGeometry, Brush renderColor, bool isChecked = false)
        {
            Frame = frame;
            _defaultGeometry = defaultGeometry;
            // CheckedGeometry is optional; when it is null, the default geometry is drawn in both
            // states.
            CheckedGeometry = checkedGeometry;
            _isCheck = isChecked;
            _renderColor = renderColor;
            CornerRadius = 0;
            _backColor = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
        }

        public VisualButton(Rect frame, BitmapImage defaultIcon, BitmapImage highlightIcon, bool isChecked = false)
        {
            Frame = frame;
            _defaultIcon = defaultIcon;
            // HighlightIcon is optional; when it is null, the default icon is drawn in both
            // states.
            HighlightIcon = highlightIcon;
            _isCheck = isChecked;
            CornerRadius = 0;
            _backColor = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
        }

        public bool IsCheck
        {
            get
            {
                return this._isCheck;
            }
            set
            {
                _isCheck = value;
                // Setting IsCheck does not repaint; Render or SetCheckState shows the new state.
                OnIsCheckedPropertyChanged();
            }
        }

        /// <summary>
        /// Only the geometry branch of Render reads BorderBrush, and null means no border.
        /// </summary>
        public Brush BorderBrush;

        private Brush _renderColor;

        public Brush RenderBrush {
            get
            {
                return this._renderColor;
            }
            set
            {
                _renderColor = value;
            }
        }

        public Brush HoverBrush { get; set; }

        public Brush BackColor
        {
            get
            {
                return this._backColor;
            }
            set
            {
                _backColor = value;
                OnBackColorPropertyChanged();
            }
        }

        public Geometry DefaultGeometry
        {
            get
            {
                return this._defaultGeometry;
            }
            set
            {
                _defaultGeometry = value;
                OnGeometryPropertyChanged();
            }
        }

        public Geometry CheckedGeometry
        {
            get
            {
                return this._checkedGeometry;
            }
            set
            {
                _checkedGeometry = value;
            }
        }

        public BitmapImage DefaultIcon
        {
            get
            {
                return this._defaultIcon;
            }
            set
            {
                _defaultIcon = value;
                OnIconPropertyChanged();
            }
        }

        public BitmapImage HighlightIcon
        {
            get
            {
                return this._highlightIcon;
            }
            set
            {
                _highlightIcon = value;
            }
        }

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

        public Size Size
        {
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

        public Rect Frame
        {
            get
            {
                return this._frame;
            }
            set
            {
                this._frame = value;
                // Setting Frame fills in Location and Size, which are what the drawing code reads;
                // setting those two directly does not update Frame.
                _location = _frame.Location;
                _size = _frame.Size;
            }
        }
        #endregion

        #region Event

        private static void OnIsCheckedPropertyChanged()
        {

        }

        private static void OnIconPropertyChanged()
        {

        }

        private static void OnBackColorPropertyChanged()
        {

        }

        private static void OnGeometryPropertyChanged()
        {

        }

        private void OnHoverPropertyChanged()
        {

        }

        /// <summary>
        /// Sets the state without going through the IsCheck setter and repaints at once; passing
        /// bRender as false clears the picture instead.
        /// </summary>
        public void SetCheckState(bool isCheck, bool bRender = true)
        {
            _isCheck = isCheck;
            Render(bRender);
        }


        #endregion


        #region Method
        public virtual void Render(bool bRender = true)
        {
            if (!bRender)
            {
                // In the hidden state the content becomes a transparent rectangle over the frame,
                // which WPF still hit-tests, so the button keeps its clickable area while showing
                // nothing.
                using (DrawingContext dc = this.RenderOpen())
                {
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(this.Location, this.Size));
                }
                return;
            }
            using (DrawingContext drawingContext = this.RenderOpen())
            {
                // Modes are checked in the order geometry, icon, text, so a button given both a
                // geometry and an icon draws only the geometry.
                if (_defaultGeometry != null)
                {
                    Geometry renderGeometry = _defaultGeometry;
                    if (IsCheck && CheckedGeometry != null)
                        renderGeometry = CheckedGeometry;
                    Pen borderPen = null;
                    if (BorderBrush != null)
                    {
                        borderPen = new Pen(BorderBrush, 1);
                    }
                    drawingContext.DrawRoundedRectangle(BackColor, borderPen, new Rect(new Point(Location.X, this.Location.Y), new Size(_size.Width, _size.Height)), CornerRadius, CornerRadius);

                    // The scale comes from the width alone and is applied to both axes, so the
                    // geometry keeps its aspect ratio; a 24-wide button with 12-wide geometry
                    // draws it at twice its size.
                    double scale = _size.Width / renderGeometry.Bounds.Width;

                    // The translate is pushed first, so the geometry is scaled in its own
                    // coordinates and then placed at Location; these transforms end when the
                    // context closes.
                    drawingContext.PushTransform(new TranslateTransform(Location.X, Location.Y));
                    drawingContext.PushTransform(new ScaleTransform(scale, scale));
                    drawingContext.DrawGeometry(_renderColor, new Pen(_renderColor, 1), renderGeometry);
                }
                else if (_defaultIcon != null)
                {
                    BitmapImage renderIcon = _defaultIcon;
                    if (IsCheck && HighlightIcon != null)
                        renderIcon = HighlightIcon;
                    drawingContext.DrawImage(renderIcon, new Rect(this.Location, this.Size));
                }
                else
                {
                    // The text box is drawn only when Text is empty and ContentText is set; a
                    // non-empty Text gives a plain BackColor rectangle, and Text itself is not
                    // drawn here.
                    if (string.IsNullOrEmpty(Text) && ContentText != null)
                    {
                        double lineSize = 0.4;
                        Pen strokePen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(105, 105, 105)), lineSize);
                        // The rectangle is inset by the 0.4 stroke width on each side, so the grey
                        // outline stays inside the frame.
                        drawingContext.DrawRoundedRectangle(Brushes.White, strokePen, new Rect(new Point(this.Location.X + lineSize, this.Location.Y + lineSize), new Size(_size.Width - (lineSize * 2), _size.Height - (lineSize * 2))), 0, 0);
                        drawingContext.DrawText(ContentText, new Point(this.Location.X + 8, this.Location.Y + 3));
                        if (TipText != null)
                        {
                            // TipText sits below ContentText, starting at the content line's
                            // height plus 5 units from the top.
                            drawingContext.DrawText(TipText, new Point(this.Location.X + 8, this.Location.Y + 5 + ContentText.Height));
                        }
                    }
                    else
                    {
                        drawingContext.DrawRectangle(BackColor, null, new Rect(this.Location, this.Size));
                    }
                }
            }
        }

        /// <summary>
        /// Draws into a context the caller owns, such as a parent visual's RenderOpen, without
        /// replacing this visual's own content.
        /// </summary>
        public void RenderInContext(DrawingContext dc, bool folded = false)
        {
            if (_defaultGeometry != null)
            {
                Geometry renderGeometry = _defaultGeometry;
                // Here the folded argument, not IsCheck, picks the checked geometry, while the
                // icon branch below still uses IsCheck.
                if (folded && CheckedGeometry != null)
                    renderGeometry = CheckedGeometry;

                // Background radii of half the size make this an ellipse, drawn without a border.
                dc.DrawRoundedRectangle(BackColor, null, new Rect(Location, _size), _size.Width / 2, _size.Height / 2);
                double scale = _size.Width / renderGeometry.Bounds.Width;
                TranslateTransform translateTransForm = new TranslateTransform(Location.X, Location.Y);
                ScaleTransform scaleTransForm = new ScaleTransform(scale, scale);
                dc.PushTransform(translateTransForm);
                dc.PushTransform(scaleTransForm);
                dc.DrawGeometry(_renderColor, new Pen(_renderColor, 1), renderGeometry);
                // Both pushed transforms are popped so that later drawing in the caller's context
                // is not translated or scaled.
                dc.Pop();
                dc.Pop();
            }
            else if (_defaultIcon != null)
            {
                BitmapImage renderIcon = _defaultIcon;
                if (IsCheck && HighlightIcon != null)
                    renderIcon = HighlightIcon;
                dc.DrawImage(renderIcon, new Rect(this.Location, this.Size));
            }
            else
            {
                dc.DrawRectangle(BackColor, null, new Rect(this.Location, this.Size));
            }
        }
        #endregion
    }
}
