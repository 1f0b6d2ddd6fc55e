/*
 * Picks a theme resource for a quote cell from an integer state code and a string parameter,
 * looking each key up through I4Framework.Func.GetResource. Parameters "1" and "3" yield
 * background brushes, "4" yields a label Style, and any other parameter yields highlight brushes.
 * The binding is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FuturesMarketGrid.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a boxed int: a null value throws NullReferenceException and any
            // other type throws InvalidCastException.
            int arrow = (int)value;
            // A non-string parameter throws InvalidCastException here, while a null parameter
            // matches none of the tests and ends in the highlight branch.
            string paraStr = (string)parameter;
            // State codes 0 to 4 each map to their own brush key, so 1 gives "BG_Up" and 4 gives
            // "BG_LowerLimit".
            if (paraStr == "1"|| paraStr=="3")
            {
                if (arrow == 0)
                {
                    return I4Framework.Func.GetResource("BG_Par", null) as SolidColorBrush;
                }
                else if (arrow == 1)
                {
                    return I4Framework.Func.GetResource("BG_Up", null) as SolidColorBrush;
                }
                else if (arrow == 2)
                {
                    return I4Framework.Func.GetResource("BG_Down", null) as SolidColorBrush;
                }
                else if (arrow == 3)
                {
                    return I4Framework.Func.GetResource("BG_UpperLimit", null) as SolidColorBrush;
                }
                else if (arrow == 4)
                {
                    return I4Framework.Func.GetResource("BG_LowerLimit", null) as SolidColorBrush;
                }
                else
                {
                    // Any code outside 0 to 4, such as -1 or 7, falls back to the same brush as 0.
                    return I4Framework.Func.GetResource("BG_Par", null) as SolidColorBrush;
                }
            }
            else if(paraStr=="4")
            {
                // This branch returns a Style rather than a brush, so the bound target property
                // must accept a Style.
                if (arrow == 0)
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_Par", null) as Style;
                }
                else if (arrow == 1)
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_Up", null) as Style;
                }
                else if (arrow == 2)
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_Down", null) as Style;
                }
                else if (arrow == 3)
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_UpperLimit", null) as Style;
                }
                else if (arrow == 4)
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_LowerLimit", null) as Style;
                }
                else
                {
                    return I4Framework.Func.GetResource("QuoteListBuySellLabelStyle_Par", null) as Style;
                }
            }
            else
            {
                // Only codes 3 and 4 get their own highlight keys; every other code, including
                // out-of-range ones, gets "BG_Highlight".
                if (arrow == 3)
                {
                    return I4Framework.Func.GetResource("BG_UpperLimit_Highlight", null) as SolidColorBrush;
                }
                else if (arrow == 4)
                {
                    return I4Framework.Func.GetResource("BG_LowerLimit_Highlight", null) as SolidColorBrush;
                }
                else
                {
                    return I4Framework.Func.GetResource("BG_Highlight", null) as SolidColorBrush;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack is unsupported, so any binding that pushes values back through this
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
