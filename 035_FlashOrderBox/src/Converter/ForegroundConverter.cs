/*
 * Turns an integer display code from a WPF binding into a Brush for the order box. Some codes
 * return fixed system brushes. Most read a hex color string from an application property by key,
 * passing a hex default, and parse it with a new BrushConverter on every call. Codes that are not
 * listed, and a null value, give Transparent. The conversion runs one way only.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FlashOrderBox.Converter
{
    /// <summary>
    /// 定義前景顏色
    /// </summary>
    internal class ForegroundConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed int, and the param and culture arguments are ignored; each
        /// color is resolved again on every call, so changes to the underlying property show up the
        /// next time a binding is evaluated.
        /// </summary>
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            if (value!= null)
            {
                // Unboxing with (int) needs an actual boxed Int32, so a long, short, enum or
                // string value throws InvalidCastException here rather than falling through to
                // Transparent.
                switch ((int)value)
                {                  
                    case -1: //顏色定義： 灰色
                        return Brushes.DarkGray;

                    case 0: //顏色定義： 透明
                        return Brushes.Transparent;

                    case 1: //顏色定義： 藍色
                        // ConvertFromString parses a "#RRGGBB" string into a SolidColorBrush; for
                        // example "#0B7BAF" gives red 0x0B, green 0x7B and blue 0xAF. A property
                        // value that is not a valid color string makes this call throw instead of
                        // using the default.
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskColor", "#0B7BAF").ToString());

                    case 2:  //顏色定義： 粉藍
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_TradingPriceColor", "#A6BCF9").ToString());

                    case 3: //顏色定義： 紅
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidColor", "#902525").ToString());

                    case 4: //顏色定義： 黑色
                        return Brushes.Black;

                    case 5: //顏色定義： 淺灰
                        return Brushes.Silver;

                    case 6: //顏色定義： 白色
                        return Brushes.White;

                    case 7: //顏色定義： 灰
                        return Brushes.Gray;

                    case 11: //顏色定義： 買進高亮 藍色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidHighLightColor", "#0D96D6").ToString());

                    case 12: //顏色定義： 賣出高亮 紅色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskHighLightColor", "#D23636").ToString());

                    case 13: //顏色定義：成交價 字體顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_TradingPriceForegroundColor", "#000000").ToString());
                    case 14: //顏色定義：已成交值 前景顏色 黑色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_PriceTradedForegroundColor", "#000000").ToString());

                    case 15: //顏色定義：未成交 前景顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_PriceNonTradedForegroundColor", "#808080").ToString());

                    // Codes 16 and 17 fall through to the same property key, so they always render
                    // with the same background.
                    case 16:
                    case 17: //顏色定義：高亮|參考線|成交量|未成交量 底色  
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_PriceTradedBack", "#F3F3F3").ToString());


                    case 18: //顏色定義：買進價高亮 字體顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidHighLightForegroundColor", "#FFFFFF").ToString());

                    case 19: //顏色定義：賣出價高亮 字體顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskHighLightForegroundColor", "#FFFFFF").ToString());
                    case 24: //顏色定義：最高價 字體顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_HighPrice", "#D0492D").ToString());

                    case 25: //顏色定義：最低價 字體顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_LowPrice", "#2FAEE8").ToString());

                    case 40: //顏色定義：滑鼠滾輪參考線
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_MouseWheelLine", "#FFA500").ToString());
                    case 41: //顏色定義：中央參考線
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_CenterLine", "#383838").ToString());

                    case 42: //顏色定義：主视图、相关报价和下单框的择价区域的背景色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_orderBackground", "#E1E1E1").ToString());

                    case 43: //顏色定義：高亮起來的主报价信息背景色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_orderHighlightBackground", "#E1E1E1").ToString());

                    // Code 79 uses a fixed hex string with no property lookup, so it cannot be
                    // changed through application settings.
                    case 79: //顏色定義：持仓沖銷單
                        return new BrushConverter().ConvertFromString("#EA8223");

                    case 80: //顏色定義：上升
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_Up", "#FF666D").ToString());
                    case 81: //顏色定義：下跌
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_Down", "#68AC4E").ToString());
                    case 82: //顏色定義：文字顏色
                        // The `as` cast gives null when the resource is not a SolidColorBrush, and
                        // that null reaches the binding instead of the Transparent fallback.
                        return Func.GetResource("DataGridFG",null) as SolidColorBrush;

                    // Codes 91 and 3 read the same key, as do codes 92 and 1, so changing one of
                    // these properties recolors both codes in each pair.
                    case 91: //顏色定義： 紅
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidColor", "#902525").ToString());

                    case 92: //顏色定義： 藍色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskColor", "#0B7BAF").ToString());
                }
            }
            // Unlisted codes such as 8 or 20 end up here and look the same as code 0.
            return Brushes.Transparent;

        }

        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            // Bindings that use this converter must be OneWay, because pushing a value back to the
            // source throws.
            throw new NotImplementedException();
        }
    }
}
