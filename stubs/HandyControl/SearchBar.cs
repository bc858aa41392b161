// Stand-in for HandyControl's SearchBar (a text box that raises SearchStarted on Enter) and the
// InfoElement.Placeholder attached property it shows while empty.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public class SearchBar : TextBox
    {
        public event EventHandler<FunctionEventArgs<string>> SearchStarted;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
                SearchStarted?.Invoke(this, new FunctionEventArgs<string>(Text));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdatePlaceholder();
        }

        internal void UpdatePlaceholder()
        {
            string placeholder = InfoElement.GetPlaceholder(this);
            if (string.IsNullOrEmpty(placeholder) || !string.IsNullOrEmpty(Text))
            {
                ClearValue(BackgroundProperty);
                return;
            }
            var hint = new TextBlock { Text = placeholder, Foreground = Brushes.Gray, FontSize = FontSize, Margin = new Thickness(3, 0, 0, 0) };
            Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
        }
    }

    public static class InfoElement
    {
        /// <summary>
        /// Only SearchBar shows it here; HandyControl's styles also show it on other input
        /// controls.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached("Placeholder",
            typeof(string), typeof(InfoElement), new PropertyMetadata(null, (d, e) => (d as SearchBar)?.UpdatePlaceholder()));

        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);
    }
}
