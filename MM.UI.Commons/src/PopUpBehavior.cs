using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MM.UI.Commons
{
    /// <summary>
    /// Keeps a popup on its placement target while the window under it moves or changes size; a
    /// WPF popup otherwise stays where it opened.
    /// </summary>
    public class PopUpBehavior
    {
        public void Attach(Popup popup)
        {
            Window window = null;
            EventHandler follow = (s, e) =>
            {
                double offset = popup.HorizontalOffset;
                popup.HorizontalOffset = offset + 1;
                popup.HorizontalOffset = offset;
            };
            SizeChangedEventHandler resized = (s, e) => follow(s, e);
            popup.Opened += (s, e) =>
            {
                window = Window.GetWindow(popup.PlacementTarget ?? popup);
                if (window == null)
                    return;
                window.LocationChanged += follow;
                window.SizeChanged += resized;
            };
            popup.Closed += (s, e) =>
            {
                if (window == null)
                    return;
                window.LocationChanged -= follow;
                window.SizeChanged -= resized;
                window = null;
            };
        }
    }
}
