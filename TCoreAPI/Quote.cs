using System;
using System.Collections.Generic;
using System.Globalization;
using I4Framework;
using TCQuoteWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>
    /// Subscriptions and lookups through a quote client object (TCQuoteWrapperAPILib).
    /// </summary>
    public static class Quote
    {
        /// <summary>Quote data type of Greeks (SubQuote/UnsubQuote).</summary>
        const int DATA_GREEKS = 6;

        /// <summary>
        /// Connects a quote client to the trading core of the global settings: TCHostAddress
        /// (default "." for this machine), TCSystemName and the program's service key.
        /// connectType 0 runs inside the trading core, 1 through the API. Gives the client's
        /// answer (0 when connecting).
        /// </summary>
        public static int Connect(TCQuoteAPIEx quoteAPI, int connectType)
        {
            return quoteAPI.Connect(HostAddress(), SystemName(), ServiceKey(), connectType);
        }

        internal static string HostAddress()
        {
            return Func.GetAppGlobalPermanentData("TCHostAddress", ".", false);
        }

        internal static string SystemName()
        {
            return Func.GetAppGlobalPermanentData("TCSystemName", "", false);
        }

        // The key as the program holds it: there is no decoder (Util.RSADecrypt gives ""), so the
        // stored key is passed on as the other callers do.
        internal static string ServiceKey()
        {
            string key = Util.RSADecrypt(Prop.AppServiceKey);
            return string.IsNullOrEmpty(key) ? Prop.AppServiceKey : key;
        }

        /// <summary>
        /// Subscribes a symbol's data of a quote data type (1 prices, 2 matches, 3 price list,
        /// 4/5 minute/day bars, 7 user-defined, ...); extParam carries the type's own parameters
        /// (history kind, date type, period for the history types).
        /// </summary>
        public static void SubSymbol(TCQuoteAPIEx quoteAPI, int dataType, string symbol, string extParam = "")
        {
            quoteAPI.SubQuote(dataType, Parameters(symbol, extParam, ""));
        }

        public static void UnSubSymbol(TCQuoteAPIEx quoteAPI, int dataType, string symbol, string extParam = "")
        {
            quoteAPI.UnsubQuote(dataType, Parameters(symbol, extParam, ""));
        }

        /// <summary>
        /// Subscribes a symbol's Greeks of a Greeks type ("Volatility", ...); an empty type takes
        /// the app's GreeksType setting, else the global one, else "REAL".
        /// </summary>
        public static void SubGreeks(TCQuoteAPIEx quoteAPI, string symbol, string greeksType = "")
        {
            quoteAPI.SubQuote(DATA_GREEKS, Parameters(symbol, "", GreeksType(greeksType)));
        }

        public static void UnSubGreeks(TCQuoteAPIEx quoteAPI, string symbol, string greeksType = "")
        {
            quoteAPI.UnsubQuote(DATA_GREEKS, Parameters(symbol, "", GreeksType(greeksType)));
        }

        /// <summary>
        /// Symbol search of a lookup type with its parameter text. The server answers with items
        /// joined by '|' (for a paged search the first is the total count and each later one
        /// "symbol,name"); no answer gives an empty list.
        /// </summary>
        public static List<string> SymbolLookup(TCQuoteAPIEx quoteAPI, int lookupType, string param)
        {
            string answer = quoteAPI.SymbolLookup(lookupType, param);
            return string.IsNullOrEmpty(answer) ? new List<string>() : new List<string>(answer.Split('|'));
        }

        /// <summary>
        /// Trading days of a symbol from fromDate to toDate (yyyyMMdd, both counted): the weekdays
        /// the quote server does not name as holidays. 0 for dates that are no dates.
        /// </summary>
        public static int GetTradeingDays(TCQuoteAPIEx quoteAPI, string symbol, int fromDate, int toDate)
        {
            DateTime from, to;
            if (!DateTime.TryParseExact(fromDate.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                || !DateTime.TryParseExact(toDate.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
            {
                return 0;
            }
            int days = 0;
            for (DateTime day = from; day <= to; day = day.AddDays(1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday
                    && quoteAPI.isHoliday(day.ToString("yyyyMMdd", CultureInfo.InvariantCulture), symbol) != 1)
                {
                    days++;
                }
            }
            return days;
        }

        // The request as the quote server takes it: the symbol of any kind (SecurityType 9).
        static DataParameters Parameters(string symbol, string extParam, string greeksType)
        {
            return new DataParameters
            {
                SecurityType = 9,
                Symbol = symbol ?? "",
                ExtParam = extParam ?? "",
                GreeksType = greeksType
            };
        }

        static string GreeksType(string greeksType)
        {
            if (!string.IsNullOrEmpty(greeksType))
            {
                return greeksType;
            }
            string setting = (Func.GetAppCommonProperty("GreeksType", "") ?? "").ToString();
            return setting != "" ? setting : Func.GetAppGlobalPermanentData("GreeksType", "REAL", false);
        }
    }
}
