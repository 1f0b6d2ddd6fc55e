/*
 * Holds process-wide settings and data for an option chain view and provides the helpers that
 * compute from them. The static fields carry the strike rows, the call and put rows, the
 * underlying's reference and limit prices, display digit counts and the day count of the current
 * year; other code reads and writes them directly, so there is one shared copy per process.
 * getColorType and getColorType2 turn a price into a colour code from 0 to 4 against a reference
 * and the up and down limits. CalcTime calls UTCToLocal on the first symbol's instrument data and
 * turns the time left to settlement into a fraction of a year. GetUnderlying resolves a symbol's
 * underlying, and FindVisualChild searches a WPF visual tree.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TCoreAPI;
using static TCoreAPI.Util;
using System.Windows;
using static I4Framework.Define;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace OptionChains
{
    public static class Common
    {
        /// <summary>
        /// The currency symbol comes from the fixed "CN" region, not from the culture of the
        /// machine the program runs on.
        /// </summary>
        private static System.Globalization.RegionInfo myRI1 = new System.Globalization.RegionInfo("CN");
        public static string DollarSign = myRI1.CurrencySymbol;
        public static string base_currency = "BaseCurrency";
        public static int S_count = 100;

        public static double defalut_hv = 0;
        public static double defalut_iv = 0.07;
        public static List<Tuple<string, int>> oldOrderType = new List<Tuple<string, int>>();

        public static string TCSystemName = "";

        /// <summary>
        /// Codes returned: 0 neutral, 1 above reference, 2 below reference, 3 at or above the upper
        /// limit, 4 at or below the lower limit. A missing value or reference (long.MinValue) gives
        /// 0. With type 1 the limits are tested before the reference, so value 105, upper 105,
        /// reference 100 gives 3 rather than 1; with type 0 the same inputs give 1. Any type other
        /// than 0 or 1 gives 0.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            if (value == long.MinValue)
            {
                return 0;
            }
            else if (reference == long.MinValue)
            {
                return 0;
            }

            //無【漲停】、【跌停】價格
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
            {
                // Without this fallback an upper limit of 0 would make every positive value
                // satisfy value >= upper and show as code 3.
                type = 0;
            }

            //類型為【參考價格】
            if (type == 0)
            {
                // A zero price counts as "no price" and stays neutral in both modes.
                if (value == 0)
                {
                    return 0;
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if ((value > reference))
                {
                    return 1;//Ascending
                }
                else if ((value < reference))
                {
                    return 2;//Decreasing
                }
            }
            //////類型為【平盤價格】
            else if (type == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else if (value >= upper)
                {
                    return 3;//Limit_Up
                }
                else if (value <= lower)
                {
                    return 4;//Limit_Down
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if ((value > reference))
                {
                    return 1;//Ascending
                }
                else if ((value < reference))
                {
                    return 2;//Decreasing
                }
            }
            else
            {
                return 0;
            }

            return 0;
        }
        /// <summary>
        /// Same classification as getColorType, but a reference of long.MinValue is not caught
        /// first: in type 0 mode any nonzero value is then greater than it and yields 1.
        /// </summary>
        public static int getColorType2(int type, long value, long reference, long upper, long lower)
        {
            if (value == long.MinValue)
            {
                return 0;
            }

            //無【漲停】、【跌停】價格
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
            {
                type = 0;
            }

            if (type == 0)
            {
                if (value == 0 || value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;//Ascending
                }
                else if (value < reference)
                {
                    return 2;//Decreasing
                }
            }
            else if (type == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else if (value >= upper)
                {
                    return 3;//Limit_Up
                }
                else if (value <= lower)
                {
                    return 4;//Limit_Down
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;//Ascending
                }
                else if (value < reference)
                {
                    return 2;//Decreasing
                }
            }
            else
            {
                return 0;
            }

            return 0;
        }
        /// <summary>
        /// Observable collections, so grids bound to them see rows added or removed; priceDatas
        /// holds the strike rows, the other two the call and put sides.
        /// </summary>
        public static ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public static ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public static ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();
        public static double delta_interval = 10;
        public static string BarValuePropertyName = "";
        public static string BarValueShowHide = "1";
        public static string UpdateChangeColor = "0";
        public static Decimal target_reference_underlying = 0;
        public static Decimal target_upperlimit_underlying = 0;
        public static Decimal target_lowerlimit_underlying = 0;
        public static Decimal target_price = 0;
        public static int tick_size_len_underlying = 0;
        public static double target_vix = 0;
        public static bool futureMonthShift = false;
        public static Decimal target_point_value = 0;
        /// <summary>
        /// Decimal places used when the Greeks and implied volatility are shown.
        /// </summary>
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;
        public static int prob_digit = 2;
        public static double price_text_length = 33;
        public static int diff_servertime = 0;
        public static string server_date = "";
        public static string end_date = "";
        public static int left_day_max = 30;
        public static int left_day = 0;
        public static int left_day_future = 0;
        public static int select_left_day = 0;
        public static int analysis_type = 0;
        public static int undate_type = -1;
        public static int sigma_type = 0;
        public static string option_style = "";
        public static int ATMPriceType = 0;

        /// <summary>
        /// Field initializers run in text order when the class is first used, so diff_servertime is
        /// still 0 here and these values are fixed at that moment; later changes to diff_servertime
        /// do not move them.
        /// </summary>
        static DateTime dt = DateTime.Now.AddSeconds(diff_servertime);
        static DateTime startYear = new DateTime(dt.Year, 1, 1);
        static DateTime endYear = new DateTime(dt.Year, 12, 31);
        /// <summary>
        /// Day count of the current year, e.g. Dec 31 minus Jan 1 is 364 days in a common year,
        /// plus 1 gives 365, or 366 in a leap year. CalcTime divides by it.
        /// </summary>
        public static int YearDays = endYear.Subtract(startYear).Days + 1;
        public static List<string> OrderExchange = new List<string>();

        public static int fontsize = 13;
        public static bool needClearOrderDatas = true;
        public static string ColumnSymmetry = "1";
        /// <summary>
        /// 計算至最適合計算日
        /// </summary>
        public static double CalcTime(double t, List<string> list_sub_symbols)
        {
            try
            {
                // Only the first symbol is used; an empty list throws here and the catch below
                // returns 0.
                InstrumentInfo Info = Util.GetInstrumentInfo(list_sub_symbols[0]); //取得商品資訊
                // Rewrites the instrument's session string to local times before it is read below.
                UTCToLocal(Info);

                string hms_04 = Info.SettlementTime; //[[08:45]]~[[13:45]];[[15:00]]~[[03:00]]
                // Without a settlement time the end of the last tradable session is used, and
                // 23:59 when there are no sessions either.
                if (hms_04 == null || hms_04 == "")//盤後closing 時間
                {
                    if (Info.TradableTime == null || Info.TradableTime == "")
                    {
                        hms_04 = "23:59";
                    }
                    else
                    {
                        string[] alltradabletime = Info.TradableTime.Split(';');
                        string[] times = alltradabletime[alltradabletime.Length - 1].Split('~');
                        if (times.Length > 1)
                        {
                            hms_04 = times[1];
                        }
                    }
                }

                double time0_period = 0;

                // t selects the horizon: 0 is the rest of today up to settlement, 1 adds tomorrow
                // up to settlement, and 2 or more adds a full day per step. The result is minutes
                // divided by the minutes in a year.
                if (t == 0)
                {
                    // A settlement time of day is read as UTC on the current date and converted
                    // to local; a session end is already local. Once it has passed, no time is left for today.
                    DateTime date = DateTime.Parse((DateTime.Now.AddSeconds(diff_servertime)).ToString("yyyy/MM/dd") + " " + hms_04);
                    if (!string.IsNullOrEmpty(Info.SettlementTime)) date = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
                    // Parsing only the hour and minute gives today's date at that time with
                    // seconds dropped, so both sides of the comparison fall on the same day.
                    DateTime dt_now1 = DateTime.ParseExact((DateTime.Now.AddSeconds(diff_servertime)).ToString("HH:mm"), "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime dt_settlement_time = date;
                    if (dt_settlement_time > dt_now1)
                    {
                        time0_period += (dt_settlement_time - dt_now1).TotalMinutes;
                    }
                    else
                    {
                        time0_period = 0;
                    }
                } else if(t == 1)
                {
                    // Minutes from now to the coming midnight plus minutes from midnight to the
                    // settlement time.
                    DateTime time4 = (DateTime.Now).AddSeconds(diff_servertime);
                    DateTime time0 = time4.AddDays(1);
                    time0 = new DateTime(time0.Year, time0.Month, time0.Day, 0, 0, 0);
                    time0_period += (time0 - time4).TotalMinutes;

                    DateTime time1_00 = DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    time0_period += (DateTime.ParseExact(hms_04, "HH:mm", System.Globalization.CultureInfo.InvariantCulture) - time1_00).TotalMinutes;
                }
                else
                {
                    // Worked case t = 3, now 14:00, settlement 13:30: 600 minutes to midnight,
                    // plus 810 to settlement, plus 1440 × 1 = 2850 minutes.
                    DateTime time4 = DateTime.ParseExact((DateTime.Now.AddSeconds(diff_servertime)).ToString("HH:mm"), "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime time1_00 = DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime time1 = DateTime.ParseExact(hms_04, "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime morrow = time1_00.AddDays(1);
                    time0_period += (morrow - time4).TotalMinutes;
                    time1_00 = DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    time0_period += (DateTime.ParseExact(hms_04, "HH:mm", System.Globalization.CultureInfo.InvariantCulture) - time1_00).TotalMinutes;
                    // Each step of t above 2 adds one whole day of 1440 minutes.
                    time0_period += 1440 * (t - 2);
                }
                // Continuing the example, 2850 / (365 × 1440 = 525600) ≈ 0.00542 of a year.
                return time0_period / (YearDays * 1440);
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is logged and the time is treated as 0.
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Each "HH:mm~HH:mm" segment of TradableTime is placed on a fixed date and converted with
        /// ToLocalTime, which reads an unspecified kind as UTC, then written back joined by ';'.
        /// SettlementTime is only normalised to two-digit "HH:mm" here and is converted later in
        /// CalcTime. Info is changed and also returned.
        /// </summary>
        public static InstrumentInfo UTCToLocal(InstrumentInfo Info)
        {
            if (!(string.IsNullOrWhiteSpace(Info.TradableTime)))
            {
                string tab = "";
                string[] hms_161 = Info.TradableTime.Split(';');
                foreach (string tab_t in hms_161)
                {
                    string[] tt = tab_t.Split('~');
                    if (tt.Length > 1)
                    {
                        tt[0].IndexOf(":");
                        // A time without ':' gives IndexOf -1, Substring throws, and the exception
                        // reaches the caller.
                        int hh = Convert.ToInt32(tt[0].Substring(0, tt[0].IndexOf(":")));
                        int mm = Convert.ToInt32(tt[0].Substring(tt[0].IndexOf(":") + 1));
                        // Using one fixed date means the local offset in force on that date is
                        // applied to every segment.
                        DateTime t1 = new DateTime(2000, 12, 1, hh, mm, 0);
                        t1 = t1.ToLocalTime();
                        tab = tab + t1.ToString("HH:mm") + "~";

                        int hh1 = Convert.ToInt32(tt[1].Substring(0, tt[1].IndexOf(":")));
                        int mm1 = Convert.ToInt32(tt[1].Substring(tt[1].IndexOf(":") + 1));
                        DateTime t2 = new DateTime(2000, 12, 1, hh1, mm1, 0);
                        t2 = t2.ToLocalTime();
                        tab = tab + t2.ToString("HH:mm");
                    }
                    // The separator is added unless the segment's text equals that of the last
                    // segment; a segment without '~' adds nothing but still gets a separator.
                    if (tab_t != hms_161[hms_161.Length - 1])
                    {
                        tab = tab + ";";
                    }
                }
                Info.TradableTime = tab;
            }
            if (!(string.IsNullOrWhiteSpace(Info.SettlementTime)))
            {
                int hh1 = Convert.ToInt32(Info.SettlementTime.Substring(0, Info.SettlementTime.IndexOf(":")));
                int mm1 = Convert.ToInt32(Info.SettlementTime.Substring(Info.SettlementTime.IndexOf(":") + 1));
                DateTime t2 = new DateTime(2000, 12, 1, hh1, mm1, 0);
                // e.g. "8:5" becomes "08:05"; the hour and minute are not shifted.
                Info.SettlementTime = t2.ToString("HH:mm");
            }
            return Info;
        }
        /// <summary>
        /// _underlying is always overwritten when the lookup succeeds; _future is set only for
        /// underlyings with the listed prefixes whose code contains ".SSE.", and otherwise keeps
        /// the caller's value. Exceptions are logged, and the refs keep whatever was assigned
        /// before the failure.
        /// </summary>
        public static void GetUnderlying(string symbol, ref string _underlying, ref string _future)
        {
            try
            {
                _underlying = Util.GetUnderlying(symbol);
                if ((_underlying.StartsWith("TC.S.")) || (_underlying.StartsWith("TC.F.TWF.")))
                {
                    if ((_underlying.Contains(".SSE."))) //上證50 ETF選擇權及股票選擇權
                    {
                        _future = Util.GetUnderlying_F(symbol);
                        Func.SystemLogger(LogStatus.INFO, null, "End [GetUnderlying] symbol=" + symbol + " Future =" + _future);
                    }
                }
                Func.SystemLogger(LogStatus.INFO, null, "End [GetUnderlying] symbol=" + symbol + " underlying=" + _underlying);
            }
            catch (Exception ee)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
        public static void SetPrices(Decimal price, System.Collections.Generic.List<Decimal> list_price)
        {
        }

        /// <summary>
        /// Depth-first search: child i and its whole subtree are searched before child i + 1. It
        /// returns the first element of type T and null when there is none or current is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null) return null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(current);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                if (child is T)
                {
                    return (T)child;
                }

                T nodeT = FindVisualChild<T>(child);
                if (nodeT != null) return nodeT;
            }
            return null;
        }
    }
}
