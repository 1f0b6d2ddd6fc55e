/*
 * Maps a bound value to a foreground brush, with the converter parameter choosing the mapping.
 * Parameter "5" parses the value as a decimal and colors it by its sign. Every other parameter
 * casts the value to int and picks a brush by code, mostly from application resources looked up by
 * key through I4Framework.Func.GetResource. Each branch falls back to a default brush for unknown
 * codes, and conversion is one-way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace FuturesMarketGrid.Converter
{
    /// <summary>
    /// Up Down 컬러를 표시한다. 
    /// </summary>
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is cast, not converted, so it must be a string or null. A null
            // parameter matches no branch and falls through to the highlight mapping at the end.
            var p = (string)parameter;

            if (p == "5")   //가격변동 표시
            {
                decimal tmpval = 0;
                // A failed parse leaves tmpval at zero, so text that is not a number gets the par
                // brush. For example "-0.5" gives Down and "abc" gives Par.
                decimal.TryParse(value.ToString(), out tmpval);
                if (tmpval > 0)
                    return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                else if (tmpval < 0)
                    return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
            }
            else
            {
                // Outside parameter "5" the value must be a boxed int; unboxing any other type,
                // such as a long or a string, throws.
                var val = (int)value;
                if (p == "1")           // 현재가 
                {
                    // Codes 0 to 4 select par, up, down, upper limit and lower limit, and any
                    // other code is par.
                    if (val == 0)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 1)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 2)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 3)
                        return I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 4)
                        return I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                    else
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;

                }
                else if (p == "3")      // 전일대비 
                {
                    // Here 1 and 2 use the buy and sell brushes instead of up and down, and other
                    // codes are par.
                    if (val == 0)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 1)
                    {
                        return I4Framework.Func.GetResource("OM_FG_Buy", null) as System.Windows.Media.SolidColorBrush;
                    }
                    else if (val == 2)
                        return I4Framework.Func.GetResource("OM_FG_Sell", null) as System.Windows.Media.SolidColorBrush;
                    else
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (p == "4")    // 합계
                {
                    // This mapping is shifted from the others: 0 is up, 1 is down, 2 is a fixed
                    // color parsed from a hex string on every call, and anything else is the
                    // grid's default foreground.
                    if (val == 0)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 1)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 2)
                        return new BrushConverter().ConvertFromString("#ff1E90FF") as SolidColorBrush;
                    else
                        return I4Framework.Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                }
                else if (p == "Alert")
                {
                    // Uses built-in brushes, not resources: 0 and unknown codes are transparent, 1
                    // is red and 2 is lime green.
                    if (val == 0)
                        return System.Windows.Media.Brushes.Transparent;
                    else if (val == 1)
                        return System.Windows.Media.Brushes.Red;
                    else if (val == 2)
                        return System.Windows.Media.Brushes.LimeGreen;
                    else
                        return System.Windows.Media.Brushes.Transparent;
                }
                else if (p == "Quote")
                {
                    // Codes 10 to 14 color the same as 0 to 4. Codes 5 and 6 are fixed orange and
                    // white, while 15, 16 and any other code fall back to par.
                    if (val == 0 || val == 10)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 1 || val == 11)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 2 || val == 12)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 3 || val == 13)
                        return I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 4 || val == 14)
                        return I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 5)
                        return System.Windows.Media.Brushes.Orange;
                    else if (val == 6)
                        return System.Windows.Media.Brushes.White;
                    else
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;

                }
                else
                {
                    // Any other parameter, including null, gives highlight brushes: 1 is up, 2 is
                    // down and every other code is the plain highlight.
                    if (val == 1)
                        return I4Framework.Func.GetResource("OM_FG_Up_Highlight", null) as System.Windows.Media.SolidColorBrush;
                    else if (val == 2)
                        return I4Framework.Func.GetResource("OM_FG_Down_Highlight", null) as System.Windows.Media.SolidColorBrush;
                    else
                        return I4Framework.Func.GetResource("OM_FG_Highlight", null) as System.Windows.Media.SolidColorBrush;

                }

            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter,System.Globalization.CultureInfo culture)
        {
            // The brush is for display only, so any write back through a two-way binding throws.
            throw new NotSupportedException();
        }
    }
}
