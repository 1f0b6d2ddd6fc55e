using System;
using System.Collections.Generic;

namespace CandlestickChart.DataStructures
{
    /// <summary>
    /// One trading session of a symbol as times of day ("HHmm"). A session whose close comes
    /// before its open runs over midnight. Shared with 019 (QuikVol), whose view model matches its
    /// data against the same sessions.
    /// </summary>
    public class TradingInterval
    {
        /// <summary>
        /// Only the times of day of open and close are kept.
        /// </summary>
        public TradingInterval(DateTime openTime, DateTime closeTime)
        {
            OpenTime = openTime.ToString("HHmm");
            CloseTime = closeTime.ToString("HHmm");
            IsCrossDay = openTime.TimeOfDay > closeTime.TimeOfDay;
        }

        public string OpenTime { get; private set; }
        public string CloseTime { get; private set; }
        public bool IsCrossDay { get; private set; }

        /// <summary>
        /// Returns the index of the first session that holds the time of day, or -1 when the time
        /// is outside all sessions.
        /// </summary>
        public static int CheckIntervalIndex(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            for (int x = 0; x < tradingIntervals.Count; x++)
            {
                int current = Convert.ToInt32(dateTime.ToString("HHmmss"));
                int start = Convert.ToInt32(tradingIntervals[x].OpenTime + "00");
                int end = Convert.ToInt32(tradingIntervals[x].CloseTime + "00");

                // A cross-day session matches times after its open or before its close. For
                // example, 1500~0500 contains 23:00 and 02:00. The close is inclusive, so a point
                // exactly at the close counts as in session.
                if (tradingIntervals[x].IsCrossDay)
                {
                    if (current >= start || current <= end)
                    {
                        return x;
                    }
                }
                else
                {
                    if (current >= start && current <= end)
                    {
                        return x;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns whether the time of day falls in any session, ends included.
        /// </summary>
        public static bool CheckIsInTheTradingInterval(List<TradingInterval> tradingIntervals, DateTime dateTime)
        {
            return CheckIntervalIndex(tradingIntervals, dateTime) != -1;
        }
    }
}
