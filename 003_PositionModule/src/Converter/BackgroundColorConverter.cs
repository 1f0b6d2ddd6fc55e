/*
 * Chooses background resources for position and quote cells from a bound value and a
 * ConverterParameter string. Parameter "5" reads the value as BSType and picks an upper- or
 * lower-limit brush. Parameters "1" and "3" map a CriticalPriceQuoteStatus value to the matching
 * BG_ brush, and "4" maps the same statuses to label Style resources instead of brushes. Every
 * other parameter picks highlight brushes. It works one way only, since ConvertBack throws.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PositionModule.Converter
{
    /// <summary>
    /// 5:買賣方式屬性單
    /// </summary>
    class BackgroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each binding must supply a string ConverterParameter, because para is dereferenced
            // without a null check and a parameter of another type fails the cast.
            String para = (String)parameter;
            if (para.Equals("5") == true)
            {
                // The default BSType value, the enum's zero, gets the upper-limit brush, and any
                // other value gets the lower-limit brush.
                if ((BSType)value == default(BSType))
                {
                    // The as cast yields null when the resource found is not a SolidColorBrush,
                    // which leaves the cell without a brush.
                    return Func.GetResource("BG_UpperLimit") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("BG_LowerLimit") as SolidColorBrush;
                }
            }

            // For every parameter other than "5", the value is unboxed as int here and compared
            // with CriticalPriceQuoteStatus members cast to int.
            int v = (int)value;
            if (para.Equals("1") || para.Equals("3"))
            {
                //正常
                if (v == (int)CriticalPriceQuoteStatus.Par)
                {
                    return Func.GetResource("BG_Par") as SolidColorBrush;
                }
                //上漲
                else if (v == (int)CriticalPriceQuoteStatus.Up)
                {
                    return Func.GetResource("BG_Up") as SolidColorBrush;
                }
                //下跌
                else if (v == (int)CriticalPriceQuoteStatus.Down)
                {
                    return Func.GetResource("BG_Down") as SolidColorBrush;
                }
                //最高
                else if (v == (int)CriticalPriceQuoteStatus.Upper)
                {
                    return Func.GetResource("BG_UpperLimit") as SolidColorBrush;
                }
                //最低
                else if (v == (int)CriticalPriceQuoteStatus.Lower)
                {
                    return Func.GetResource("BG_LowerLimit") as SolidColorBrush;
                }
                // A status outside the five listed falls back to the par brush.
                return Func.GetResource("BG_Par") as SolidColorBrush;
            }
            else if (para.Equals("4"))
            {
                //正常
                if (v == (int)CriticalPriceQuoteStatus.Par)
                {
                    // Under "4" the results are Style resources, so the bound target must be a
                    // Style property rather than a Brush.
                    return Func.GetResource("QuoteListBuySellLabelStyle_Par") as System.Windows.Style;
                }
                //上漲
                else if (v == (int)CriticalPriceQuoteStatus.Up)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_Up") as System.Windows.Style;
                }
                //下跌
                else if (v == (int)CriticalPriceQuoteStatus.Down)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_Down") as System.Windows.Style;
                }
                //最高
                else if (v == (int)CriticalPriceQuoteStatus.Upper)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_UpperLimit") as System.Windows.Style;
                }
                //最低
                else if (v == (int)CriticalPriceQuoteStatus.Lower)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_LowerLimit") as System.Windows.Style;
                }
                return Func.GetResource("QuoteListBuySellLabelStyle_Par") as System.Windows.Style;
            }
            else
            {
                //最高
                if (v == (int)CriticalPriceQuoteStatus.Upper)
                {
                    // This branch takes any other parameter, for example "2". Only Upper and Lower
                    // get their own highlight brush, while Par, Up, Down and any unknown status
                    // share BG_Highlight.
                    return Func.GetResource("BG_UpperLimit_Highlight") as SolidColorBrush;
                }
                //最低
                else if (v == (int)CriticalPriceQuoteStatus.Lower)
                {
                    return Func.GetResource("BG_LowerLimit_Highlight") as SolidColorBrush;
                }
                //反白
                return Func.GetResource("BG_Highlight") as SolidColorBrush;
            }
            
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
