/*
 * Gives every bound cell the same background and ignores the value and parameter. The background
 * is GapBackground when one has been set, otherwise transparent. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PositionAnalyzer.Converter
{
    [ValueConversion(typeof(object), typeof(SolidColorBrush))]
    public class GreeksDataGridCellBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// Static, so one assignment changes the brush for every cell that uses this converter on
        /// its next conversion.
        /// </summary>
        public static SolidColorBrush GapBackground { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (GapBackground != null)
            {
                return GapBackground;
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
