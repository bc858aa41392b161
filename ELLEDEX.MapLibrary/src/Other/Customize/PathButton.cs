using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    /// <summary>
    /// Flat button of the text-style bars: raises Clicked on a left click; IsChecked marks a style that is on.
    /// </summary>
    public class PathButton : Border
    {
        public event Action<PathButton> Clicked;

        public PathButton()
        {
            Background = Brushes.Transparent;
        }

        public bool IsChecked { get; set; }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Clicked?.Invoke(this);
        }
    }
}
