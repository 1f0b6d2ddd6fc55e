/*
 * Converts a ColumnValueSourceTypeEnum to Visibility. It gives Visible only when the bound value
 * equals the enum passed as ConverterParameter, and Collapsed otherwise. It works one way only.
 */
using OptionsMatrix.DataStruct;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OptionsMatrix.Converter
{
	[ValueConversion(typeof(ColumnValueSourceTypeEnum), typeof(Visibility))]
	internal class ColumnValueSourceTypeToVisiblilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A parameter written as plain text in XAML arrives as a string, fails this pattern,
			// and so yields Collapsed.
			if (value is ColumnValueSourceTypeEnum valueType &&
				parameter is ColumnValueSourceTypeEnum parameterValue)
			{
				return parameterValue == valueType ? Visibility.Visible : Visibility.Collapsed;
			}

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
