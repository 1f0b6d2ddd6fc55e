using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TCoreAPI
{
    /// <summary>
    /// Prices between their two forms. The trade form is the server's Int64 scaled by 10^10
    /// (PRICE_FACTOR); the display form is text with as many decimals as the symbol's tick size
    /// ("0.05" gives 2), or, for a symbol whose Denominator is above 1, a whole number and a
    /// fraction in that denominator: "98 16/32", "0 1/4".
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Display form of a trade price with the symbol's default digits. long.MinValue (no
        /// value) gives "-".
        /// </summary>
        public static string ConvertToDisplay(string symbol, long value)
        {
            return ConvertToDisplay2(symbol, value, true, 0);
        }

        /// <summary>
        /// Display form of a trade price. bFraction false shows a fractional symbol in decimals
        /// too. nDigit above 0 is the number of decimals to show (callers ask for one more than
        /// the tick has for averages); 0 or less takes the tick size's decimals, and with no
        /// tick size known the price is shown without trailing zeros. Fractions ignore nDigit.
        /// long.MinValue (no value) gives "-".
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long value, bool bFraction = true, int nDigit = 0)
        {
            if (value == NUM_NO_VALUE)
            {
                return "-";
            }
            InstrumentInfo info = GetInstrumentInfo(symbol);
            decimal price = (decimal)value / PRICE_FACTOR;
            int denominator = Denominator(info);
            if (bFraction && denominator > 1)
            {
                return FormatFraction(price, denominator);
            }
            int digits = nDigit > 0 ? nDigit : TickDecimals(info);
            if (digits < 0)
            {
                return Normalize(price).ToString(CultureInfo.InvariantCulture);
            }
            return Math.Round(price, digits, MidpointRounding.AwayFromZero).ToString("F" + digits, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Trade form of a display price: decimal text ("1,234.5" too) or a fraction
        /// ("98 16/32", "1/4", "-1 1/4"). Text that is no price ("-", "", null) gives
        /// long.MinValue, the server's "no value".
        /// </summary>
        public static long ConvertToTrade(string symbol, string display)
        {
            decimal price;
            if (!TryParsePrice(display, out price))
            {
                return NUM_NO_VALUE;
            }
            try
            {
                return (long)Math.Round(price * PRICE_FACTOR, MidpointRounding.AwayFromZero);
            }
            catch (OverflowException)
            {
                return NUM_NO_VALUE;
            }
        }

        /// <summary>
        /// The price nTick price steps away from price (up for a positive nTick), on the
        /// symbol's tick grid: a price between two ticks is first taken down to the tick below,
        /// so nTick 0 gives that tick. With no tick size known the price comes back unchanged.
        /// </summary>
        public static decimal GetPriceByTick(string symbol, decimal price, int nTick)
        {
            decimal tick = PriceStep(GetInstrumentInfo(symbol));
            if (tick <= 0)
            {
                return price;
            }
            return (Math.Floor(price / tick) + nTick) * tick;
        }

        /// <summary>
        /// Price step of the symbol at the given price (TickSize times Numerator); 0 when the
        /// server gives no tick size.
        /// </summary>
        public static decimal GetPriceTickSize(string symbol, decimal price)
        {
            return PriceStep(GetInstrumentInfo(symbol));
        }

        /// <summary>
        /// Middle of the bid and ask display prices, in display form; it may fall between two
        /// ticks and then has one decimal more than the tick. Without a bid and an ask the last
        /// price is the mid.
        /// </summary>
        public static string CalcMidPrice(string symbol, string bid, string ask, string last)
        {
            long b = ConvertToTrade(symbol, bid);
            long a = ConvertToTrade(symbol, ask);
            if (b == NUM_NO_VALUE || a == NUM_NO_VALUE)
            {
                return last ?? "";
            }
            long mid = (long)(((decimal)b + a) / 2);
            InstrumentInfo info = GetInstrumentInfo(symbol);
            int digits = TickDecimals(info);
            decimal tick = PriceStep(info);
            if (digits >= 0 && tick > 0 && ((decimal)mid / PRICE_FACTOR) % tick != 0)
            {
                digits++;
            }
            return ConvertToDisplay2(symbol, mid, true, digits);
        }

        /// <summary>
        /// Compares a value's old and new display text. color: 1 up, 2 down, 0 when either is no
        /// number, -1 when the text did not change (callers then keep their last change and
        /// colour). change: the changed tail of the new text, from the first character that
        /// differs when both have the same length ("105.5" to "106.0" gives "6.0"), else the
        /// whole new text; "" for colour 0.
        /// </summary>
        public static void GetPriceChangeStringAndColor(string oldValue, string newValue, ref string change, ref int color)
        {
            if (oldValue == newValue)
            {
                color = -1;
                return;
            }
            decimal oldPrice, newPrice;
            if (!TryParsePrice(oldValue == null ? null : oldValue.Replace("%", ""), out oldPrice)
                || !TryParsePrice(newValue == null ? null : newValue.Replace("%", ""), out newPrice))
            {
                color = 0;
                change = "";
                return;
            }
            if (newPrice == oldPrice)
            {
                color = -1;
                return;
            }
            color = newPrice > oldPrice ? 1 : 2;
            int from = 0;
            if (oldValue.Length == newValue.Length)
            {
                while (from < newValue.Length && newValue[from] == oldValue[from])
                {
                    from++;
                }
            }
            change = newValue.Substring(from);
        }

        /// <summary>
        /// True when typed text holds only digits and '.', for price boxes (empty text passes).
        /// </summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            return !Regex.IsMatch(text, "[^0-9.]+");
        }

        /// <summary>
        /// True when typed text holds only digits, for quantity boxes (empty text passes).
        /// </summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            return !Regex.IsMatch(text, "[^0-9]+");
        }

        static bool TryParsePrice(string text, out decimal price)
        {
            price = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string t = text.Trim().Replace(",", "");
            int slash = t.IndexOf('/');
            if (slash < 0)
            {
                return decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out price);
            }
            // "[-]whole numerator/denominator" or "[-]numerator/denominator"
            bool negative = t.StartsWith("-");
            if (negative)
            {
                t = t.Substring(1).Trim();
                slash = t.IndexOf('/');
            }
            decimal whole = 0, numerator, denominator;
            string fraction = t;
            int space = t.LastIndexOf(' ', slash);
            if (space > 0)
            {
                if (!decimal.TryParse(t.Substring(0, space), NumberStyles.Number, CultureInfo.InvariantCulture, out whole))
                {
                    return false;
                }
                fraction = t.Substring(space + 1);
            }
            string[] nd = fraction.Split('/');
            if (nd.Length != 2
                || !decimal.TryParse(nd[0], NumberStyles.Number, CultureInfo.InvariantCulture, out numerator)
                || !decimal.TryParse(nd[1], NumberStyles.Number, CultureInfo.InvariantCulture, out denominator)
                || denominator <= 0 || whole < 0 || numerator < 0)
            {
                return false;
            }
            price = whole + numerator / denominator;
            if (negative)
            {
                price = -price;
            }
            return true;
        }

        static string FormatFraction(decimal price, int denominator)
        {
            bool negative = price < 0;
            price = Math.Abs(price);
            decimal whole = Math.Floor(price);
            decimal numerator = (price - whole) * denominator;
            string text = whole.ToString("0", CultureInfo.InvariantCulture);
            if (numerator != 0)
            {
                text += " " + Normalize(numerator).ToString(CultureInfo.InvariantCulture) + "/" + denominator;
            }
            return negative ? "-" + text : text;
        }

        /// <summary>Decimals of the tick size as written ("0.05" and "0.50" give 2); -1 when unknown.</summary>
        static int TickDecimals(InstrumentInfo info)
        {
            decimal tick;
            if (!decimal.TryParse(info.TickSize, NumberStyles.Float, CultureInfo.InvariantCulture, out tick))
            {
                return -1;
            }
            return (decimal.GetBits(tick)[3] >> 16) & 0xFF;
        }

        static decimal PriceStep(InstrumentInfo info)
        {
            decimal tick, numerator;
            if (!decimal.TryParse(info.TickSize, NumberStyles.Float, CultureInfo.InvariantCulture, out tick) || tick <= 0)
            {
                return 0;
            }
            if (decimal.TryParse(info.Numerator, NumberStyles.Float, CultureInfo.InvariantCulture, out numerator) && numerator > 0)
            {
                tick *= numerator;
            }
            return tick;
        }

        static int Denominator(InstrumentInfo info)
        {
            int denominator;
            return int.TryParse(info.Denominator, out denominator) ? denominator : 0;
        }

        /// <summary>Drops trailing zeros: 12.3400 becomes 12.34.</summary>
        static decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }
    }
}
