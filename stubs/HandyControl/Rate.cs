// Stand-in for HandyControl's Rate: a row of Count stars, the first Value of them filled; UpdateItems
// rebuilds the stars.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class Rate : ItemsControl
    {
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(nameof(Count), typeof(int),
            typeof(Rate), new PropertyMetadata(5, (d, e) => ((Rate)d).UpdateItems()));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double),
            typeof(Rate), new PropertyMetadata(0d, (d, e) => ((Rate)d).UpdateItems()));

        public Rate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
            UpdateItems();
        }

        public int Count
        {
            get => (int)GetValue(CountProperty);
            set => SetValue(CountProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected void UpdateItems()
        {
            Items.Clear();
            for (int i = 0; i < Count; i++)
                Items.Add(new TextBlock { Text = "★", FontSize = 16, Foreground = i < Value ? Brushes.Gold : Brushes.LightGray });
        }
    }
}
