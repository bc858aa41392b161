/*
 * A RadioButton subclass that carries styling values as dependency properties: corner radius, icon
 * geometry, title, brushes, icon size and margin. It also has its own IsSelected flag. The class's
 * own code reads none of these values; they only hold data for styles and bindings. The one piece
 * of behaviour is that each left-button release flips IsSelected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Other
{
    public class IconButton : RadioButton
    {
        // Using a DependencyProperty as the backing store for RadioButtonCornerRadius.
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
              typeof(IconButton), new PropertyMetadata(new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for IsSelected.
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool),
              typeof(IconButton), new PropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for Icon.
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(Geometry),
              typeof(IconButton), new PropertyMetadata(null));

        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for Title.
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string),
              typeof(IconButton), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        // Using a DependencyProperty as the backing store for IconColor.
        public static readonly DependencyProperty IconColorProperty =
            DependencyProperty.Register("IconColor", typeof(Brush),
              typeof(IconButton), new PropertyMetadata(null));

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set
            {
                SetValue(IconColorProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for StrokeColor.
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(Brush),
              typeof(IconButton), new PropertyMetadata(Brushes.Transparent));

        public Brush StrokeColor
        {
            get { return (Brush)GetValue(StrokeColorProperty); }
            set
            {
                SetValue(StrokeColorProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for IconHighlightColor.
        public static readonly DependencyProperty IconHighlightColorProperty =
            DependencyProperty.Register("IconHighlightColor", typeof(Brush),
              typeof(IconButton), new PropertyMetadata(null));

        public Brush IconHighlightColor
        {
            get { return (Brush)GetValue(IconHighlightColorProperty); }
            set
            {
                SetValue(IconHighlightColorProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for HighlightBGColor.
        public static readonly DependencyProperty HighlightBGColorProperty =
            DependencyProperty.Register("HighlightBGColor", typeof(Brush),
              typeof(IconButton), new PropertyMetadata(null));

        public Brush HighlightBGColor
        {
            get { return (Brush)GetValue(HighlightBGColorProperty); }
            set
            {
                SetValue(HighlightBGColorProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for IconWidth.
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double),
              typeof(IconButton), new PropertyMetadata(12d));

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set
            {
                SetValue(IconWidthProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for IconHeight.
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double),
              typeof(IconButton), new PropertyMetadata(12d));

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set
            {
                SetValue(IconHeightProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for IconMargin.
        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(Thickness),
              typeof(IconButton), new PropertyMetadata(new Thickness(0)));

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set
            {
                SetValue(IconMarginProperty, value);
            }
        }

        /// <summary>
        /// The base handling runs first, then the flag flips on every release, so clicking a
        /// selected button deselects it. Because this sets a local value, a one-way binding on
        /// IsSelected is replaced, while a two-way binding pushes the new value back to its source.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            this.IsSelected = !this.IsSelected;
        }
    }
}
