/*
 * Static helpers shared by the curve module. They cover WPF resource lookup with a null fallback,
 * and stepping to the next or previous trading day while skipping holidays. Holiday answers come
 * from the module's quote service and are cached in a static map that is never cleared. Other
 * helpers check instrument info, turn integer date and time values read as UTC into local time,
 * copy nine named curve fields between objects by reflection, and format numbers to a tick size's
 * decimal places.
 */
using System;
using System.Collections.Generic;
using VolCurveManager.Models;
using VolCurveManager.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using TCoreSymbolInfo = PositionAnalyzer.DataStruct.TCoreSymbolInfo;

namespace VolCurveManager.Utility
{
    static class GlobalFunction
    {
        /// <summary>
        /// Static, so every caller in the process shares the same map; it starts empty.
        /// </summary>
        public static Dictionary<string, System.Windows.Media.Color> LineColor { get; set; }
            = new Dictionary<string, Color>();

        /// <summary>
        /// Searches from the main window through FindResource. Any exception is swallowed and gives
        /// null, including a missing key or no main window, and LegendTypeToString relies on that
        /// null to fall back to the enum name.
        /// </summary>
        public static object GetResource(string strName)
        {
            try
            {
                return Application.Current.MainWindow.FindResource(strName);
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Extension method that returns strDefault when the key is absent instead of throwing.
        /// </summary>
        public static string GetSafeMapData(this Dictionary<string, string> mapSetting, string strKey, string strDefault = "")
        {
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }

            return strDefault;
        }

        /// <summary>
        /// 034's (PositionAnalyzer) ParseTCoreSymbol, which holds the one copy.
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            return PositionAnalyzer.Utility.GlobalFunction.ParseTCoreSymbol(strSymbol);
        }

        /// <summary>
        /// Always moves at least one day before checking, so the input date itself is never
        /// returned. Any direction other than Add steps backward. Example: stepping forward from a
        /// Friday when Saturday and Sunday are holidays returns Monday. Any exception, such as one
        /// from the quote service, returns DateTime.Today.
        /// </summary>
        public static DateTime GetTradingDate(DateTime objCurrDate, string strSymbol, DayDirection enumDirection)
        {
            try
            {
                int iDire;

                if (enumDirection == DayDirection.Add)
                {
                    iDire = 1;
                }
                else
                {
                    iDire = -1;
                }

                objCurrDate = objCurrDate.AddDays(iDire);

                while (IsHoliday(objCurrDate, strSymbol))
                {
                    objCurrDate = objCurrDate.AddDays(iDire);
                }

                return objCurrDate;
            }
            catch
            {

            }

            return DateTime.Today;
        }

        /// <summary>
        /// Cache of holiday answers keyed by date text and symbol; entries are added but never
        /// removed.
        /// </summary>
        private static Dictionary<string, bool> m_bIsHoliday
        {
            get;
            set;
        } = new Dictionary<string, bool>();

        private static bool IsHoliday(DateTime objCurrDate, string strSymbol)
        {
            IQuoteService objQuote = VolCurveManagerModule.m_objQuoteService;
            // The key uses the DateTime's default string form, which includes the time of day, so
            // only calls with the same full DateTime value share an entry.
            string strKey = string.Format("{0}-{1}", objCurrDate, strSymbol);

            if (m_bIsHoliday.ContainsKey(strKey))
            {
                return m_bIsHoliday[strKey];
            }

            // The quote service is asked with the date formatted as yyyyMMdd.
            m_bIsHoliday[strKey] = objQuote.IsHoliday(objCurrDate.ToString("yyyyMMdd"), strSymbol);
            return m_bIsHoliday[strKey];
        }

        /// <summary>
        /// Unlike GetTradingDate, starts on today and returns it when it is not a holiday;
        /// otherwise it walks back a day at a time. The current time of day is kept in the result.
        /// </summary>
        public static DateTime GetCurrentTradingDate(string strSymbol)
        {
            try
            {
                DateTime objTrade = DateTime.Now;

                while (IsHoliday(objTrade, strSymbol))
                {
                    objTrade = objTrade.AddDays(-1);
                }

                return objTrade;
            }
            catch
            {

            }

            return DateTime.Today;
        }

        /// <summary>
        /// Splits TradableTime on ';' and reads the first two characters of each segment as an
        /// hour. The first segment starting after hour 10 returns true, so "15…" gives true and
        /// "08…" does not. A segment that is too short or not numeric throws, which ends the scan
        /// and returns false.
        /// </summary>
        public static bool HasNightTrading(string strSymbol)
        {
            try
            {
                string strTradeTime = Util.GetInstrumentInfo(strSymbol).TradableTime;
                string[] arrTradeDayTime = strTradeTime.Split(';');

                foreach (string strDayTime in arrTradeDayTime)
                {
                    if (int.Parse(strDayTime.Substring(0, 2)) > 10)
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// iDate is read as yyyyMMdd digits and iTime as HHmmss digits, both taken as UTC and
        /// converted to local time. Example: iTime 93005 gives 9, 30 and 5, i.e. 09:30:05. When
        /// both are zero or parsing fails, the method returns false and gives DateTime.Now.
        /// </summary>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    string strTime = "";

                    // With fewer than eight digits the raw number text goes to DateTime.Parse
                    // unchanged.
                    if (strDate.Length >= 8)
                    {
                        strDate = string.Format("{0}/{1}/{2}", strDate.Substring(0, 4), strDate.Substring(4, 2), strDate.Substring(6, 2));
                    }

                    strTime = string.Format("{0:00}:{1:00}:{2:00}", iTime / 10000 % 100, iTime / 100 % 100, iTime % 100);

                    // DateTime.Parse follows the current culture; marking the result as UTC makes
                    // ToLocalTime shift it by the local offset.
                    DateTime objTime = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc);

                    objDateTime = objTime.ToLocalTime();

                    return true;
                }
            }
            catch (Exception)
            {

            }

            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>
        /// Any SetPRIADJ other than the empty string, null included, counts as a split.
        /// </summary>
        public static bool IsStockSplit(string strSymbol)
        {
            if (Util.GetInstrumentInfo(strSymbol).SetPRIADJ != "")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the first two characters; "ABCDEF" becomes "CDEF", and a two-character input gives
        /// "".
        /// </summary>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }

            return strMonth.Substring(2, strMonth.Length - 2);
        }

        /// <summary>
        /// Copies the nine curve fields by name. This works between any two objects that expose
        /// them, such as header models and view models.
        /// </summary>
        public static void CopyCurveData(Object objDestination, Object objSource)
        {
            CopyPropertyData(objDestination, objSource, "Price");
            CopyPropertyData(objDestination, objSource, "IV");
            CopyPropertyData(objDestination, objSource, "PSkw");
            CopyPropertyData(objDestination, objSource, "CSkw");
            CopyPropertyData(objDestination, objSource, "Spd");
            CopyPropertyData(objDestination, objSource, "SpdPercent");
            CopyPropertyData(objDestination, objSource, "Days");
            CopyPropertyData(objDestination, objSource, "ATV");
            CopyPropertyData(objDestination, objSource, "ATVPercent");
        }

        /// <summary>
        /// A property missing on either side is skipped silently. The value is passed as read with
        /// no conversion, so the two property types must be compatible or SetValue throws.
        /// </summary>
        private static void CopyPropertyData(Object objDestination, Object objSource, string strPropertyName)
        {
            Type objDestinationType = objDestination.GetType();
            Type objSourceType = objSource.GetType();

            PropertyInfo objDestinationInfo = objDestinationType.GetProperty(strPropertyName);
            PropertyInfo objSourceInfo = objSourceType.GetProperty(strPropertyName);

            if (objDestinationInfo != null && objSourceInfo != null)
            {
                objDestinationInfo.SetValue(objDestination, objSourceInfo.GetValue(objSource));
            }
        }

        /// <summary>
        /// Maps each legend to a localized resource string. An unlisted value or a missing resource
        /// falls back to the enum's name; a resource that exists but is not a string gives null
        /// through the as cast.
        /// </summary>
        public static string LegendTypeToString(Legend enumType)
        {
            object objString = null;

            switch (enumType)
            {
                case Legend.Settle:
                    objString = GetResource("VolCurveManager.Settle");
                    break;

                case Legend.Historical:
                    objString = GetResource("VolCurveManager.Historical");
                    break;

                case Legend.User:
                    objString = GetResource("VolCurveManager.User");
                    break;
            }

            if (objString == null)
            {
                return enumType.ToString();
            }

            return objString as string;
        }

        /// <summary>
        /// Counts the digits after '.' in the tick size's text and formats the value with that many
        /// decimals. Tick 0.05 gives "f2", so 12.3456 becomes "12.35". A decimal keeps its trailing
        /// zeros, so 0.050M gives three places. If the current culture's separator is not '.', the
        /// result has zero places.
        /// </summary>
        public static string ConvertValueByTickSize(decimal dValue, decimal dTickSize)
        {
            string[] objString = dTickSize.ToString().Split('.');
            int iDecimalPlaces = 0;

            if (objString.Length > 1)
            {
                iDecimalPlaces = objString[1].Length;
            }

            return dValue.ToString(string.Format("f{0}", iDecimalPlaces));
        }
    }
}
