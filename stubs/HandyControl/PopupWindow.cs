// Stand-in for HandyControl's PopupWindow: a small window with a title bar that hosts
// PopupElement and can be shown at a point relative to its owner.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class PopupWindow : System.Windows.Window
    {
        private readonly ContentPresenter _host = new ContentPresenter();
        private readonly TextBlock _title = new TextBlock { Margin = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };

        public PopupWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = Brushes.White;
            var close = new Button { Content = "✕", Width = 28, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            close.Click += (s, e) => Close();
            var header = new DockPanel { Background = Brushes.WhiteSmoke };
            DockPanel.SetDock(close, Dock.Right);
            header.Children.Add(close);
            header.Children.Add(_title);
            header.MouseLeftButtonDown += (s, e) => DragMove();
            var panel = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            panel.Children.Add(_host);
            Content = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Child = panel };
        }

        public FrameworkElement PopupElement
        {
            get => _host.Content as FrameworkElement;
            set => _host.Content = value;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TitleProperty)
                _title.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Shows the window owned by element, at point measured from element's top-left corner.
        /// </summary>
        public void Show(System.Windows.Window element, Point point)
        {
            Owner = element;
            Left = element.Left + point.X;
            Top = element.Top + point.Y;
            Show();
        }
    }
}
