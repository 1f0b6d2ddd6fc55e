/*
 * Chooses a foreground brush for quote-table text, usually from an integer status code. With
 * parameter "5" it uses the sign of a number instead, and the string ConverterParameter selects
 * the mapping in every case. Most brushes are named resources fetched through Func.GetResource,
 * and a few are fixed system colors or a literal. ConvertBack always throws, so bindings must be
 * one-way.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string param = (string)parameter;
            decimal dval;
            // The "5" branch runs before the int cast because its value can be of any type whose
            // string form parses as a decimal; for example, "-0.5" gives Down and "1.2" gives Up.
            if (param == "5")
            {
                dval = 0;
                // When parsing fails, TryParse leaves dval at 0, so text such as "abc" shows the
                // Par brush. A null value throws on ToString.
                decimal.TryParse(value.ToString(), out dval);
                if (dval > 0) return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (dval < 0) return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }

            // Every parameter other than "5" requires a boxed int value; anything else makes this
            // cast throw.
            int val = (int)value;
            //參考價
            if (param == "1")
            {
                // Codes outside 0 to 4 fall back to Par.
                if (val == 0) return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (val == 1) return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (val == 2) return Func.GetResource("OM_FG_Down") as SolidColorBrush;

                else if (val == 3) return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                else if (val == 4) return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                else return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (param == "3")
            {
                // This mapping uses the buy and sell colors instead of up and down; codes other
                // than 1 and 2 show Par.
                if (val == 0) return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (val == 1) {
                    var x = Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                    return Func.GetResource("OM_FG_Buy") as SolidColorBrush; }
                else if (val == 2) return Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                else return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (param == "4")
            {
                // Code 2 is a fixed color literal parsed anew on each call, and codes outside 0 to
                // 2 use DataGridFG.
                if (val == 0) return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (val == 1) return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else if (val == 2) return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");
                return Func.GetResource("DataGridFG") as SolidColorBrush;
            }
            else if (param == "Alert")
            {
                // Code 0 and any unlisted code are transparent, so the text only shows for codes 1
                // and 2.
                if (val == 0) return Brushes.Transparent;
                else if (val == 1) return Brushes.Red;
                else if (val == 2) return Brushes.LimeGreen;
                return Brushes.Transparent;
            }
            else if (param == "Quote")
            {
                // Codes 10 to 14 are folded onto 0 to 4, so for example 12 renders with the same
                // Down brush as 2. Codes 5 and 6 get fixed Orange and White.
                if (val == 0 || val == 10) return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                else if (val == 1 || val == 11) return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (val == 2 || val == 12) return Func.GetResource("OM_FG_Down") as SolidColorBrush;

                else if (val == 3 || val == 13) return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                else if (val == 4 || val == 14) return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                else if (val == 5)             //停牌
                {
                    return Brushes.Orange;
                }
                else if (val == 6)             //維護
                {
                    return Brushes.White;
                }
                else return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else
            {
                // Any other parameter, including null, uses highlight variants for 1 and 2 and
                // OM_FG_Highlight for every other code.
                if (val == 1) return Func.GetResource("OM_FG_Up_Highlight") as SolidColorBrush;
                else if (val == 2) return Func.GetResource("OM_FG_Down_Highlight") as SolidColorBrush;

                return Func.GetResource("OM_FG_Highlight") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
}
