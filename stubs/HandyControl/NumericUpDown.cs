// Stand-in for HandyControl's NumericUpDown: a text box with up and down buttons, Value kept
// between Minimum and Maximum, ValueChanged raised on each change.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).OnValueChanged((double)e.NewValue), (d, v) => ((NumericUpDown)d).Coerce((double)v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        private readonly TextBox _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public event EventHandler<FunctionEventArgs<double>> ValueChanged;

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "▲", FontSize = 7, Focusable = false };
            var down = new RepeatButton { Content = "▼", FontSize = 7, Focusable = false };
            // Steps by a fixed 1 here; HandyControl's NumericUpDown steps by its Increment
            // property.
            up.Click += (s, e) => Value += 1;
            down.Click += (s, e) => Value -= 1;
            var buttons = new UniformGrid { Rows = 2, Width = 18 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_textBox);
            Content = panel;
            _textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
            _textBox.LostFocus += (s, e) => CommitText();
            _textBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) CommitText(); };
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        private object Coerce(double value)
        {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private void CommitText()
        {
            if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                Value = value;
            _textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private void OnValueChanged(double value)
        {
            _textBox.Text = value.ToString(CultureInfo.CurrentCulture);
            ValueChanged?.Invoke(this, new FunctionEventArgs<double>(value));
        }
    }
}
