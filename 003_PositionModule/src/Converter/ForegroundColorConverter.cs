/*
 * Chooses foreground brushes for position cells from a bound value and a ConverterParameter
 * string. Parameter "5" parses the value's text as a decimal and colours it by sign. Parameter "1"
 * maps CriticalPriceQuoteStatus values to OM_FG_ brushes, and "3" maps the raw numbers 0, 1 and 2
 * to par, buy and sell colours. Parameter "4" maps Par, Up and Down to brushes that do not share
 * their names, "6" colours by sign, and any other parameter uses highlight brushes. ConvertBack
 * throws, so bindings must be one way.
 */
using I4Framework;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PositionModule.Converter
{
    /// <summary>
    /// 1:今日損益屬性單
    /// 3:浮動損益屬性單
    /// 4:買賣方式屬性單
    /// 5:帳單-未平倉-借方人民幣/借方美元/貸方人民幣/貸方美元 多空方塊
    /// </summary>
    class ForegroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String para = (String)parameter;

            if (para.Equals("5"))
            {
                decimal s = 0;
                // Any value type works here because only its text is parsed. When parsing fails,
                // for example on "abc", s stays 0 and the par brush is returned, while "-12.5"
                // gives the down brush.
                decimal.TryParse(value.ToString(), out s);
                // A value exactly equal to long.MinValue gets the par brush rather than the down
                // brush its sign would give.
                if (s == long.MinValue)
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (s > 0)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (s < 0)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
            }

            // Every other parameter needs a value that unboxes to int.
            int v = (int)value;
            if (para.Equals("1"))
            {
                //正常
                if (v == (int)CriticalPriceQuoteStatus.Par)
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                //上漲
                else if (v == (int)CriticalPriceQuoteStatus.Up)
                {
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                //下跌
                else if (v == (int)CriticalPriceQuoteStatus.Down)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                //最高
                else if (v == (int)CriticalPriceQuoteStatus.Upper)
                {
                    return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                }
                //最低
                else if (v == (int)CriticalPriceQuoteStatus.Lower)
                {
                    return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                }
                return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (para.Equals("3"))
            {
                // Under "3" the value is compared with the raw numbers 0, 1 and 2, not with status
                // members, and any other number gets the par brush.
                if (v == 0)
                {
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (v == 1)
                {
                    Func.GetResource("OM_FG_Buy");
                    return Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                }
                else if (v == 2)
                {
                    return Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                }
                return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (para.Equals("4"))
            {
                //正常
                if (v == (int)CriticalPriceQuoteStatus.Par)
                {
                    // Under "4", Par gets OM_FG_Up, Up gets OM_FG_Down and Down gets a fixed blue,
                    // while Upper, Lower and unknown statuses get DataGridFG.
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                //上漲
                else if (v == (int)CriticalPriceQuoteStatus.Up)
                {
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
                //下跌
                else if (v == (int)CriticalPriceQuoteStatus.Down)
                {
                    // The blue brush is parsed from an ARGB literal on every call instead of being
                    // looked up from resources.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");
                }
                //最高,最低
                return Func.GetResource("DataGridFG") as SolidColorBrush;
            }
            else if (para.Equals("6"))
            {
                //正常
                if (v == (int)CriticalPriceQuoteStatus.Par)
                {
                    // Par is tested first and then the sign, so a value that is neither Par nor
                    // positive, for example -1, gets SellFG.
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                //上漲
                else if (v > 0)
                {
                    return Func.GetResource("BuyFG") as SolidColorBrush;
                }
                //下跌
                else
                {
                    return Func.GetResource("SellFG") as SolidColorBrush;
                }
            }
            else
            {
                //上漲
                if (v == (int)CriticalPriceQuoteStatus.Up)
                {
                    // Any other parameter uses highlight brushes. Up and Down get their own, and
                    // Par, Upper, Lower and unknown statuses share OM_FG_Highlight.
                    return Func.GetResource("OM_FG_Up_Highlight") as SolidColorBrush;
                }
                //下跌
                else if (v == (int)CriticalPriceQuoteStatus.Down)
                {
                    return Func.GetResource("OM_FG_Down_Highlight") as SolidColorBrush;
                }
                //反白
                return Func.GetResource("OM_FG_Highlight") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
