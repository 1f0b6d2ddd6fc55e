/*
 * Builds weekly trading-session schedules per symbol from two sources. One is dated history
 * strings, loaded once by the static constructor. The other is live instrument info, fetched on
 * first request and cached by full symbol. A lookup matches the symbol's leading prefix against
 * the history and takes the first range that ends at or after the requested time; otherwise it
 * returns the cached or newly built live schedule. Live times are shifted by the local UTC offset,
 * and history times are not.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace TCoreQuoteService
{
    internal class TradingSessionService : BrabeZoSessionService
    {
        readonly static ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        readonly static Dictionary<string, WeekTradingSession> dictionary = new Dictionary<string, WeekTradingSession>();
        readonly static Dictionary<string, SortedList<DateTime, WeekTradingSession>> historyDictionary = new Dictionary<string, SortedList<DateTime, WeekTradingSession>>();
        readonly static DayOfWeek[] dayOfWeekArray;

        /// <summary>
        /// Whole hours only: the cast drops any fraction, so a +5:30 offset becomes 5. The value is
        /// read once when the type loads.
        /// </summary>
        readonly static int timeZoneOffset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
        /// <summary>
        /// Matches a prefix of four dot-separated segments up to and including the fourth dot; for
        /// "TC.F.ABC.XYZ.1" the match is "TC.F.ABC.XYZ.". History is looked up by this matched
        /// prefix.
        /// </summary>
        static Regex symbolRegex = new Regex(@"^TC\.[S|F|O]\.[A-Z]+\.\w+\.");
        /// <summary>
        /// Matches a leading eight-digit yyyyMMdd date, which GetyyyyMMddDateTime then reads by
        /// fixed positions.
        /// </summary>
        static Regex dateTimePattern = new Regex(@"^[0-9]{4}[0-1]{1}((?<=0)[1-9]|(?<=1)[0-2]){1}((?<=02)[0-2]|[0-3]){1}((?<=0)[1-9]|(?<=[1-2])[0-9]|(?<=3)[0-1]){1}");

        static TradingSessionService()
        {
            dayOfWeekArray = (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));
            // Reads TCoreQuoteServiceModule.GobalSetting, so that field must already hold the
            // setting when this type is first used.
            CreateHistoryTradingSession(TCoreQuoteServiceModule.GobalSetting.GetHistoryOpenCloseTimeData());
        }

        /// <summary>
        /// Returns the latest history end date for the symbol's prefix, so a live schedule starts
        /// where history stops. Without a prefix match or any history, it returns DateTime's
        /// default.
        /// </summary>
        static DateTime GetStartDate(string symbol)
        {
            Match match = symbolRegex.Match(symbol);
            if (match.Success)
            {
                if (historyDictionary.ContainsKey(match.Value) && historyDictionary[match.Value].Count > 0)
                {
                    return historyDictionary[match.Value].Last().Key;
                }
            }
            return default(DateTime);
        }

        static WeekTradingSession CreateTradingSession(string symbol)
        {
            WeekTradingSession weekTradingSession = new WeekTradingSession(GetStartDate(symbol), DateTime.Today.AddYears(1));
            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            if (!string.IsNullOrEmpty(instrumentInfo.TradableTime))
            {
                // TradableTime is a ';'-separated list of open~close pieces, and the same list
                // becomes a session for every weekday, shifted by timeZoneOffset.
                string[] openCloseStringArray = instrumentInfo.TradableTime.Contains(";") ? instrumentInfo.TradableTime.Split(';') : new string[] { instrumentInfo.TradableTime };
                for (int i = 0; i < dayOfWeekArray.Length; i++)
                {
                    TradingSession session = GetTradingSession(timeZoneOffset, openCloseStringArray, dayOfWeekArray[i]);
                    weekTradingSession.AddTradingSession(session);
                }
            }
            if (!string.IsNullOrEmpty(instrumentInfo.NewFormatOCT))
            {
                //次要市場如「美洲快報」GC|SI 沒有交易時間，故透過此欄位查詢
                string[] oCTArray = instrumentInfo.NewFormatOCT.Contains("|") ? instrumentInfo.NewFormatOCT.Split('|') : new string[] { instrumentInfo.NewFormatOCT };
                for (int q = 0; q < oCTArray.Length; q++)
                {
                    if (oCTArray[q].Contains(":"))
                    {
                        // Within each '|' entry, element 0 of the ':' split is the session list
                        // and element 1 is a weekday number. Entries without ':', or whose second
                        // part is not an integer, are skipped.
                        string[] oCTContent = oCTArray[q].Split(':');
                        if (int.TryParse(oCTContent[1], out int dayOfWeek))
                        {
                            // 7 maps to Sunday (0), and 1 to 6 map to Monday through Saturday,
                            // following DayOfWeek's numbering.
                            DayOfWeek day = (DayOfWeek)(dayOfWeek == 7 ? 0 : dayOfWeek);
                            if (oCTContent[0].Contains("|"))
                            {
                                oCTContent[0] = oCTContent[0].Replace("|", ";");
                            }

                            weekTradingSession.AddTradingSession(
                                GetTradingSession(timeZoneOffset,
                                oCTContent[0].Contains(";") ? oCTContent[0].Split(';') : new string[] { oCTContent[0] }, day));
                        }
                    }
                }
            }
            return weekTradingSession;
        }

        /// <summary>
        /// For each history key, each string that starts with a date becomes one range. The range
        /// ends at that date plus the close time of the string's last piece, and starts where the
        /// previous range ended; the first range starts at DateTime's default. Strings without a
        /// date are skipped.
        /// </summary>
        static void CreateHistoryTradingSession(Dictionary<string, List<string>> historyOpenCloseTimeData)
        {
            foreach (KeyValuePair<string, List<string>> kv in historyOpenCloseTimeData)
            {
                string symbol = kv.Key;
                if (!historyDictionary.ContainsKey(symbol))
                {
                    historyDictionary.Add(symbol, new SortedList<DateTime, WeekTradingSession>());
                }

                DateTime lastTransactionChangeDate = default(DateTime);
                for (int i = 0; i < kv.Value.Count; i++)
                {
                    string str = kv.Value[i];
                    Match match = dateTimePattern.Match(str);
                    if (match.Success)
                    {
                        DateTime transactionChangeDate = GetyyyyMMddDateTime(match.Value);
                        // Example: "20200101:08:45~13:45;15:00~05:00" loses its date and leading
                        // ':' and splits into two pieces. The last piece closes at 05:00, so the
                        // key becomes 2020-01-01 05:00.
                        string[] openCloseStringArray = str.Replace(match.Value, string.Empty).Trim(':').Split(';');
                        if (openCloseStringArray.Length >= 1)
                        {
                            transactionChangeDate += GetEndTime(openCloseStringArray[openCloseStringArray.Length - 1]);
                        }

                        WeekTradingSession weekTradingSession = new WeekTradingSession(lastTransactionChangeDate, transactionChangeDate);
                        for (int q = 0; q < dayOfWeekArray.Length; q++)
                        {
                            weekTradingSession.AddTradingSession(GetTradingSession(0, openCloseStringArray, dayOfWeekArray[q]));
                        }
                        // Two strings for one key that give the same end time make SortedList.Add
                        // throw an ArgumentException.
                        historyDictionary[symbol].Add(transactionChangeDate, weekTradingSession);
                        lastTransactionChangeDate = transactionChangeDate;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the close time of one "open~close" piece, so "15:00~05:00" gives 5 hours. Any
        /// other shape, or a non-numeric part, gives zero.
        /// </summary>
        static TimeSpan GetEndTime(string time)
        {
            TimeSpan timeSpan = default(TimeSpan);
            if (time.Contains("~"))
            {
                string[] strArray = time.Split('~');
                if (strArray.Length == 2 && strArray[1].Contains(":"))
                {
                    string[] strArray2 = strArray[1].Split(':');
                    if (strArray2.Length == 2)
                    {
                        if (int.TryParse(strArray2[0], out int hour) && int.TryParse(strArray2[1], out int min))
                        {
                            timeSpan = new TimeSpan(hour, min, 0);
                        }
                    }
                }
            }
            return timeSpan;
        }

        static DateTime GetyyyyMMddDateTime(string str)
        {
            return new DateTime(int.Parse(str.Substring(0, 4)), int.Parse(str.Substring(4, 2)), int.Parse(str.Substring(6, 2)));
        }

        /// <summary>
        /// Adds one session per piece that splits on '~' into exactly two parts, moving both times
        /// by timeZoneOffset hours. nextDay is true only for the piece at the last index. With
        /// offset 8, "08:45~13:45" becomes 16:45 to 21:45, and hours past 24 remain in the TimeSpan
        /// as extra days.
        /// </summary>
        static TradingSession GetTradingSession(int timeZoneOffset, string[] openCloseStringArray, DayOfWeek dayOfWeek)
        {
            TradingSession tradingSession = new TradingSession(dayOfWeek);
            for (int i = 0; i < openCloseStringArray.Length; i++)
            {
                if (openCloseStringArray[i].Contains('~'))
                {
                    string[] dateStrings = openCloseStringArray[i].Split('~');
                    if (dateStrings.Length == 2)
                    {
                        bool nextDay = (i == openCloseStringArray.Length - 1);
                        Tuple<int, int> open = GetTime(dateStrings[0]);
                        Tuple<int, int> close = GetTime(dateStrings[1]);
                        tradingSession.AddSession(new TimeSpan(open.Item1 + timeZoneOffset, open.Item2, 0), new TimeSpan(close.Item1 + timeZoneOffset, close.Item2, 0), nextDay);
                    }
                }
            }
            return tradingSession;
        }

        /// <summary>
        /// Returns the hour and minute from the first two ':' parts. A part that fails to parse
        /// becomes 0, and a string without ':' gives (0, 0).
        /// </summary>
        static Tuple<int, int> GetTime(string str)
        {
            if (str.Contains(":"))
            {
                string[] time = str.Split(':');
                int.TryParse(time[0], out int hours);
                int.TryParse(time[1], out int minutes);
                return Tuple.Create(hours, minutes);
            }
            return Tuple.Create(0, 0);
        }

        public WeekTradingSession GetTradingSession(string symbol)
        {
            return GetTradingSession(symbol, DateTime.Now);
        }

        public WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase)
        {
            return GetTradingSession(symbolInfoBase.Symbol, DateTime.Now);
        }

        /// <summary>
        /// History ranges are checked in ascending end order, and the first one ending at or after
        /// dateTime wins. With ends 2020-01-01 05:00 and 2021-06-01 05:00, a time in January 2021
        /// gets the second range.
        /// </summary>
        public WeekTradingSession GetTradingSession(string symbol, DateTime dateTime)
        {
            WeekTradingSession result = null;
            Match match = symbolRegex.Match(symbol);
            if (match.Success && historyDictionary.ContainsKey(match.Value))
            {
                SortedList<DateTime, WeekTradingSession> weekTradingSession = historyDictionary[match.Value];
                for (int i = 0; i < weekTradingSession.Keys.Count; i++)
                {
                    DateTime end = weekTradingSession.Keys[i];
                    if (dateTime <= end)
                    {
                        result = weekTradingSession[end];
                        break;
                    }
                }
            }
            // Past the last history end, or with no history, the live schedule is used instead. It
            // ignores dateTime, is keyed by the full symbol, and is built only once.
            if (result == null)
            {
                readerWriterLockSlim.UpgradeableReadThreadSafe(() =>
                {
                    if (dictionary.ContainsKey(symbol))
                    {
                        result = dictionary[symbol];
                    }
                    else
                    {
                        readerWriterLockSlim.WriteThreadSafe(() =>
                        {
                            result = CreateTradingSession(symbol);
                            dictionary.Add(symbol, result);
                        });
                    }
                });
            }
            return result;
        }

        public WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase, DateTime dateTime)
        {
            return GetTradingSession(symbolInfoBase.Symbol, dateTime);
        }
    }
}
