/*
 * Displays a SymbolType as the name that PositionViewModel.SymbolTypeName returns. ConvertBack
 * throws, so the converter works one way only.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using PositionModule.ViewModels;
using System;
using System.Windows.Data;

namespace PositionModule.Converter
{
    class SymbolTypeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed SymbolType, since null or another type throws while
            // unboxing.
            return PositionViewModel.SymbolTypeName((SymbolType)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
