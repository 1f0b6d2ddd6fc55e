/*
 * Shows int quantities as text with zero left blank, and turns edited text back into an int, so
 * empty or unparsable input becomes 0.
 */
using System;
using System.Windows.Data;

namespace PositionModule.Converter
{
    [ValueConversion(typeof(Int32), typeof(String))]
    class QtyToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Int32 v)
            {
                // A zero quantity shows as an empty cell instead of "0", and a value that is not
                // an int also shows empty.
                if (v == 0)
                {
                    return string.Empty;
                }
                return v.ToString();
            }

            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is String v)
            {
                if (string.IsNullOrEmpty(v))
                {
                    return 0;
                }
                // Parsing uses the current culture rather than the culture argument, so "15" gives
                // 15 while "abc" falls through to 0.
                if (Int32.TryParse(v, out var r))
                {
                    return r;
                }

            }
            return 0;
        }
    }
}
