using System;
using System.Globalization;
using System.Windows.Data;

namespace ReportModule.Converters
{
    /// <summary>
    /// Hands a MultiBinding's values on as one object array: the filter buttons pass
    /// {button, column name} to ReportViewModel.FilterColumnCommand.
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
