/*
 * Maps a value to its sign after parsing its ToString() with double.TryParse: "-3.5" gives -1, "2"
 * gives 1, and "0", null or text that does not parse give 0. ConvertBack returns the parameter
 * only when the value is true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OptionsMatrix.Converter
{
	public class NumberConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null && double.TryParse(value.ToString(), out double current))
			{
				if (current > 0)
					return 1;
				else if (current < 0)
					return -1;
			}

			return 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!value.Equals(true))
			{
				// Binding.DoNothing leaves the source unchanged, so a value that is not true (for
				// example false) writes nothing back.
				return Binding.DoNothing;
			}

			return parameter;
		}
	}
}
