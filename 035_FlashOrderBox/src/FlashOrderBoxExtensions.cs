using System;

namespace FlashOrderBox
{
    /// <summary>Conversions the ladder applies to its rows and reports.</summary>
    public static class FlashOrderBoxExtensions
    {
        /// <summary>A row's display price as a number; 0 for a blank or unreadable price.</summary>
        public static decimal ToDecimal(this string text)
        {
            decimal value;
            return decimal.TryParse(text, out value) ? value : 0m;
        }

        /// <summary>The time of day as HHmmss, e.g. 13:05:09 gives 130509.</summary>
        public static int ToIntTime(this DateTime time)
        {
            return time.Hour * 10000 + time.Minute * 100 + time.Second;
        }
    }
}
