using System;
using System.Globalization;
using System.Windows.Data;
using PositionMonitor.ViewModels;

namespace PositionMonitor.Converter
{
    /// <summary>
    /// A Greek sum of the column grid as text: whole numbers or two decimals, as the margin
    /// setting says (PositionMonitorViewModel.DecimalToDisplay).
    /// </summary>
    public class NumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is decimal number)
            {
                return PositionMonitorViewModel.DecimalToDisplay(number);
            }
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
