/*
 * Turns a double into a Thickness whose Left offset places an element. Parameter "1" uses the
 * value as is, "2" shifts it 35 left and "3" shifts it 70 left. A negative value or any other
 * parameter gives a zero margin, and writes back are ignored.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FuturesMarketGrid.Converter
{
    /// <summary>
    /// Minus Grid의 Minus Gauge를 실제 좌표계산을 수행하는 Converter
    /// </summary>
    class MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            var result = new Thickness(0, 0, 0, 0);
            var p = parameter.ToString();
            var v = (double)value;

            if (v >= 0)
            {
                if (p == "1")
                {
                    result.Left = v;
                }
                else if (p == "2")      // - 기준선
                {
                    result.Left = v-35;     
                }
                else if(p=="3")         // + 기준선
                {
                    // Only Left changes. For example a value of 20 gives Left -50, so the result
                    // can be negative even though the input is not.
                    result.Left = v-70;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
