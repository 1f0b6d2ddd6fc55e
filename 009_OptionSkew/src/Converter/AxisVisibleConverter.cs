/*
 * Converts an integer binding value to a bool for WPF, giving false for zero and true for any
 * other integer. ConvertBack always returns null.
 */
using System;
using System.Windows.Data;

namespace OptionSkew.Converter
{
    public class AxisVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed int; null or any other type throws.
            if ((int)value == 0)
                return false;
            else
                return true;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
