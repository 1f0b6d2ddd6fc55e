using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Order.Converter
{
    /// <summary>
    /// The P&amp;L of a group of the position grid: the items of the group (a CollectionViewGroup's
    /// Items) and the name of the PositionData money property as parameter (OpenPL, DayPL, NetPL,
    /// ...). Items without a value (long.MinValue) are left out; "-" when none has one.
    /// </summary>
    public class GroupPLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            string property = parameter as string;
            if (items == null || string.IsNullOrEmpty(property))
            {
                return "-";
            }
            decimal sum = 0;
            bool hasValue = false;
            foreach (object item in items)
            {
                var info = item == null ? null : item.GetType().GetProperty(property);
                if (info == null || info.PropertyType != typeof(decimal))
                {
                    continue;
                }
                decimal pl = (decimal)info.GetValue(item, null);
                if (pl != long.MinValue)
                {
                    sum += pl;
                    hasValue = true;
                }
            }
            return hasValue ? sum.ToString("N2", culture) : "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Whether a group of the position grid is expanded, by the group's name: the grids keep the
    /// state in <see cref="dict"/> when the user expands or collapses it, so it survives the
    /// regrouping after each refresh. A group not seen yet is expanded.
    /// </summary>
    public class IsExpandConverter : IValueConverter
    {
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isExpanded;
            if (value != null && dict.TryGetValue(value.ToString(), out isExpanded))
            {
                return isExpanded;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
