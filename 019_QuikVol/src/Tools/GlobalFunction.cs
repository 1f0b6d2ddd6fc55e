using System;
using System.Collections.Generic;
using Puzzle.Predefine.Interfaces.Services.Quote;
using QuikVol.Enums;

namespace QuikVol.Tools
{
    /// <summary>
    /// QuikVol's helpers. The spread-name, time and control-tree helpers are 043's
    /// (CandlestickChart.Tools.GlobalFunction), reached through this class: one copy of each.
    /// </summary>
    public class GlobalFunction : CandlestickChart.Tools.GlobalFunction
    {
        /// <summary>
        /// The year and month field of a symbol, the fifth dot-separated one:
        /// "TC.O.TWF.TXO.202406.C.18000" gives "202406". Fewer than five fields throws.
        /// </summary>
        public static string SymbolToYearAndMonthString(string symbol)
        {
            return symbol.Split('.')[4];
        }

        /// <summary>
        /// dayCount trading days of the symbol, starting with the date of start and going forward
        /// or back, skipping the days the quote service calls holidays. With a count of 2, Last()
        /// is the next (or previous) trading day.
        /// </summary>
        public static List<DateTime> GetTradingDate(IQuoteService quoteService, string symbol, DateTime start, int dayCount, DayDirection dayDirection)
        {
            int step = dayDirection == DayDirection.Add ? 1 : -1;
            DateTime date = start.Date;
            List<DateTime> result = new List<DateTime>() { date };

            while (result.Count < dayCount)
            {
                date = date.AddDays(step);
                if (!quoteService.IsHoliday(date.ToString("yyyyMMdd"), symbol))
                {
                    result.Add(date);
                }
            }

            return result;
        }
    }
}
