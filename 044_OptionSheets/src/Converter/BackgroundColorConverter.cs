/*
 * Picks a background for quote-table cells from an integer status code, with the string
 * ConverterParameter choosing which mapping applies. Most results are named resources fetched
 * through Func.GetResource, while the "2" mapping returns a Style instead of a brush. The
 * converter is one-way: ConvertBack refuses every call.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Codes are compared one by one within each parameter's branch, and a code a branch does
        /// not list falls to that branch's default; for example, code 7 with parameter "1" yields
        /// white. Lookups use an as-cast, so a resource of another type yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed int; any other type, or null, makes this cast throw.
            int val = (int)value;
            // A null parameter passes this cast and lands in the final else branch; a non-string
            // parameter throws.
            string param = (string)parameter;
            if (param == "1" || param == "3")
            {
                // Codes 0 to 2 share the grid-line brush here, so only codes 3 and 4 stand out.
                if (val == 0) return Func.GetResource("OS_BG_GridLine") as SolidColorBrush;
                else if (val == 1) return Func.GetResource("OS_BG_GridLine") as SolidColorBrush;
                else if (val == 2) return Func.GetResource("OS_BG_GridLine") as SolidColorBrush;
                else if (val == 3) return Func.GetResource("OM_BG_UpperLimit") as SolidColorBrush;
                else if (val == 4) return Func.GetResource("OM_BG_LowerLimit") as SolidColorBrush;
                return Brushes.White;

            }
            else if (param == "2")
            {
                // This branch returns Style objects, so it only suits a binding whose target
                // property takes a Style.
                if (val == 0) return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
                else if (val == 1) return Func.GetResource("OrderManager_ButtonStyle_Up") as Style;
                else if (val == 2) return Func.GetResource("OrderManager_ButtonStyle_Down") as Style;
                else if (val == 3) return Func.GetResource("OrderManager_ButtonStyle_UpperLimit") as Style;
                else if (val == 4) return Func.GetResource("OrderManager_ButtonStyle_LowerLimit") as Style;
                return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
            }
            else if (param == "4")
            {
                // Alternates two brushes by parity to stripe rows. The C# remainder keeps the
                // sign, so -1 % 2 is -1 and a negative odd value gets Background2.
                if (val % 2 == 0)
                    return Func.GetResource("Detail.Background1") as SolidColorBrush;
                else
                    return Func.GetResource("Detail.Background2") as SolidColorBrush;
            }
            else if (param == "Alert")
            {
                // Only code 1 shows a color, and its literal is parsed into a new brush on every
                // call rather than taken from resources.
                if (val == 0) return Brushes.Transparent;
                else if (val == 1) return new BrushConverter().ConvertFromString("#33F3D213") as SolidColorBrush;
                return Brushes.Transparent;
            }
            else if (param == "Quote")
            {
                // Codes 10 to 14 mirror 0 to 4, except that 10 to 12 use OS_BG_OutPrice instead of
                // DataGridBG. Codes -1, 5 and 6 are transparent, and unlisted codes are white.
                if (val == -1) return Brushes.Transparent;
                else if (val == 0) return Func.GetResource("DataGridBG") as SolidColorBrush;
                else if (val == 1) return Func.GetResource("DataGridBG") as SolidColorBrush;
                else if (val == 2) return Func.GetResource("DataGridBG") as SolidColorBrush;

                else if (val == 3) return Func.GetResource("OM_BG_UpperLimit") as SolidColorBrush;
                else if (val == 4) return Func.GetResource("OM_BG_LowerLimit") as SolidColorBrush;
                else if (val == 5) return Brushes.Transparent;
                else if (val == 6) return Brushes.Transparent;

                else if (val == 10) return Func.GetResource("OS_BG_OutPrice") as SolidColorBrush;
                else if (val == 11) return Func.GetResource("OS_BG_OutPrice") as SolidColorBrush;
                else if (val == 12) return Func.GetResource("OS_BG_OutPrice") as SolidColorBrush;

                else if (val == 13) return Func.GetResource("OM_BG_UpperLimit") as SolidColorBrush;
                else if (val == 14) return Func.GetResource("OM_BG_LowerLimit") as SolidColorBrush;

                return Brushes.White;
            }
            else
            {
                // Any other parameter, including null, uses highlight variants: 3 and 4 get their
                // own, and every other code gets OM_BG_Highlight.
                if (val == 3) return Func.GetResource("OM_BG_UpperLimit_Highlight") as SolidColorBrush;
                else if (val == 4) return Func.GetResource("OM_BG_LowerLimit_Highlight") as SolidColorBrush;

                return Func.GetResource("OM_BG_Highlight") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }    
}
