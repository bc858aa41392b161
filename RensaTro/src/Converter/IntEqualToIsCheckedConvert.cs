using System;
using System.Windows.Data;

namespace RensaTro.Converter
{
    /// <summary>
    /// An alignment button is checked while the bound number equals its parameter. Checking it
    /// writes the parameter back; unchecking writes nothing, since another button of the row is
    /// then the one checked.
    /// </summary>
    public class IntEqualToIsCheckedConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (true.Equals(value))
            {
                return int.Parse(parameter.ToString());
            }
            return Binding.DoNothing;
        }
    }
}
