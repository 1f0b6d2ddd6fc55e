/*
 * Colors a quote row by comparing its opening price with the previous close. An opening price
 * below the close gives the down brush, and an equal or higher one gives the up brush. Any value
 * that is not a QuoteItemModel gives white.
 */
using System;
using System.Windows.Data;
using FuturesMarketGrid.ViewModels;
using System.Windows.Media;
using System.Windows;

namespace FuturesMarketGrid.Converter
{
    [ValueConversion(typeof(QuoteItemModel), typeof(SolidColorBrush))]
    class OpenPriceBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes are looked up once, when the type is first used, so replacing those
        /// resources later has no effect here. A missing resource leaves the field null.
        /// </summary>
        private static readonly SolidColorBrush upBrush = Application.Current.TryFindResource("OM_FG_Up") as SolidColorBrush;
        private static readonly SolidColorBrush downBrush = Application.Current.TryFindResource("OM_FG_Down") as SolidColorBrush;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as QuoteItemModel;
            if (item != null)
            {
                if (item.OpeningPriceLong < item.YesterdayClosedPriceLong)
                {
                    return downBrush;
                }
                return upBrush;
            }
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
