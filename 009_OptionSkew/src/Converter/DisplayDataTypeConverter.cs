/*
 * Converts between the DisplayDataType enum and its integer value for WPF bindings. Convert
 * unboxes the enum and returns its underlying int, and ConvertBack casts the incoming value back
 * to the enum.
 */
using OptionSkew.Enum;
using System;
using System.Windows.Data;

namespace OptionSkew.Converter
{
    public class DisplayDataTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)((DisplayDataType)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (DisplayDataType)value;
        }
    }
}
