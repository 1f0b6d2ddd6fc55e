/*
 * Returns an empty string for every value and parameter, so any binding using it shows no text;
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OptionSheets.Converter
{
    class QuoteValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
}
