using System;
using System.Globalization;
using System.Windows.Data;

namespace Puzzle.Predefine.Converters
{
    /// <summary>
    /// Hands a MultiBinding's values on as one object array: the grids' filter buttons pass
    /// {button, column name} to their view model's FilterColumnCommand (020, 003).
    /// </summary>
    public class ObjectArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
