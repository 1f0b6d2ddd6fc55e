using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Client.Tests")]

namespace TCoreAPI
{
    /// <summary>
    /// Shared helpers of the client: instrument information, symbol codes, price forms, INI
    /// settings and the texts shown for order results. Callers use it as Util.X or, after
    /// "using static TCoreAPI.Util", as X.
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Prices travel between the server and the screens as Int64 scaled by 10^10
        /// ("trade" form): 123.45 is 1234500000000.
        /// </summary>
        public const long PRICE_FACTOR = 10000000000L;

        /// <summary>
        /// The server's marker for "no value" in an Int64 field.
        /// </summary>
        public const long NUM_NO_VALUE = long.MinValue;

        /// <summary>
        /// What the quote server knows about one symbol. Every field is text as the server sends
        /// it; a field the server did not send is null. A struct, so a missing symbol gives an
        /// empty value rather than null (callers read fields straight off GetInstrumentInfo).
        /// </summary>
        public struct InstrumentInfo
        {
            public string Symbol { get; set; }
            /// <summary>Trading code of the symbol at the exchange.</summary>
            public string Instrument { get; set; }
            /// <summary>Minimum price step, e.g. "0.05". With a Denominator above 1 the step is in fractions.</summary>
            public string TickSize { get; set; }
            /// <summary>Ticks per price step (the step is TickSize times Numerator).</summary>
            public string Numerator { get; set; }
            /// <summary>Above 1 for prices shown in fractions, e.g. "32" for 98 16/32.</summary>
            public string Denominator { get; set; }
            /// <summary>Contract value of one price point.</summary>
            public string PointValue { get; set; }
            /// <summary>Suffix of a price-adjusted contract (e.g. after a dividend), "" when not adjusted.</summary>
            public string SetPRIADJ { get; set; }
            /// <summary>Underlying symbol of an option.</summary>
            public string Underlying { get; set; }
            /// <summary>Future that an option's greeks are priced against.</summary>
            public string Underlying_F { get; set; }
            /// <summary>Full symbol of the most traded month (a ".HOT" symbol resolves to it).</summary>
            public string HotMonth { get; set; }
            /// <summary>Full symbol of the second most traded month (".HOT2").</summary>
            public string HotMonth2 { get; set; }
            /// <summary>Trading sessions, "open-close" pairs joined by ";".</summary>
            public string TradableTime { get; set; }
            /// <summary>Buy unit (lot size of a buy order).</summary>
            public string BUnit { get; set; }
            /// <summary>Sell unit (lot size of a sell order).</summary>
            public string SUnit { get; set; }
            /// <summary>Position effects the symbol accepts.</summary>
            public string PositionEffect { get; set; }
            public string Currency { get; set; }
            /// <summary>Classification key of the product in the quote server's symbol tree.</summary>
            public string ClassKey { get; set; }
            /// <summary>Future of the same product and month.</summary>
            public string Future { get; set; }
            /// <summary>Trading sessions by weekday, for markets whose TradableTime is empty.</summary>
            public string NewFormatOCT { get; set; }
            /// <summary>Daily settlement time "HH:mm" (UTC, as TradableTime), null when the server has none.</summary>
            public string SettlementTime { get; set; }
            /// <summary>Time the trading day rolls over to the next, "HH:mm" (UTC, as TradableTime).</summary>
            public string ResetTime { get; set; }
        }

        /// <summary>The quote server's keys of the InstrumentInfo fields (named as the fields).</summary>
        internal static readonly string[] InstrumentKeys =
        {
            "Instrument", "TickSize", "Numerator", "Denominator", "PointValue", "SetPRIADJ", "Underlying",
            "Underlying_F", "HotMonth", "HotMonth2", "TradableTime", "BUnit", "SUnit", "PositionEffect",
            "Currency", "ClassKey", "Future", "NewFormatOCT", "SettlementTime", "ResetTime"
        };

        // The server's answers per symbol and key ("" for a field it does not have), kept until
        // the quote server announces changed instrument information.
        static readonly Dictionary<string, Dictionary<string, string>> instrumentFields = new Dictionary<string, Dictionary<string, string>>();
        static readonly object instrumentLock = new object();

        /// <summary>
        /// Instrument information of a symbol from the quote server, asked once per symbol. A
        /// field the server does not have is null; an unknown symbol gives an InstrumentInfo whose
        /// fields are all null.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(this string symbol)
        {
            InstrumentInfo info = new InstrumentInfo();
            if (string.IsNullOrEmpty(symbol))
            {
                return info;
            }
            Dictionary<string, string> fields = GetInstrumentFields(symbol, InstrumentKeys);
            info.Symbol = symbol;
            info.Instrument = Field(fields, "Instrument");
            info.TickSize = Field(fields, "TickSize");
            info.Numerator = Field(fields, "Numerator");
            info.Denominator = Field(fields, "Denominator");
            info.PointValue = Field(fields, "PointValue");
            info.SetPRIADJ = Field(fields, "SetPRIADJ") ?? "";
            info.Underlying = Field(fields, "Underlying");
            info.Underlying_F = Field(fields, "Underlying_F");
            info.HotMonth = Field(fields, "HotMonth");
            info.HotMonth2 = Field(fields, "HotMonth2");
            info.TradableTime = Field(fields, "TradableTime");
            info.BUnit = Field(fields, "BUnit");
            info.SUnit = Field(fields, "SUnit");
            info.PositionEffect = Field(fields, "PositionEffect");
            info.Currency = Field(fields, "Currency");
            info.ClassKey = Field(fields, "ClassKey");
            info.Future = Field(fields, "Future");
            info.NewFormatOCT = Field(fields, "NewFormatOCT");
            info.SettlementTime = Field(fields, "SettlementTime");
            info.ResetTime = Field(fields, "ResetTime");
            return info;
        }

        /// <summary>
        /// One field of a symbol's instrument information by the server's key (a name such as
        /// "SetPRIADJ" or "Underlying.G", or a field number such as "6"); "" when there is none.
        /// </summary>
        public static string GetSingleInstrumentInfo(string key, string symbol)
        {
            if (string.IsNullOrEmpty(symbol) || key == null)
            {
                return "";
            }
            return Field(GetInstrumentFields(symbol, new[] { key }), key) ?? "";
        }

        static string Field(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) && value != "" ? value : null;
        }

        // The symbol's answers for the keys, asking the quote server for those not asked yet.
        static Dictionary<string, string> GetInstrumentFields(string symbol, IEnumerable<string> keys)
        {
            List<string> missing = new List<string>();
            lock (instrumentLock)
            {
                Dictionary<string, string> known;
                if (!instrumentFields.TryGetValue(symbol, out known))
                {
                    instrumentFields[symbol] = known = new Dictionary<string, string>();
                }
                foreach (string key in keys)
                {
                    if (!known.ContainsKey(key))
                    {
                        missing.Add(key);
                    }
                }
                if (missing.Count == 0)
                {
                    return new Dictionary<string, string>(known);
                }
            }
            Dictionary<string, string> answers = QueryInstrumentFields(symbol, missing);
            lock (instrumentLock)
            {
                Dictionary<string, string> known = instrumentFields.ContainsKey(symbol) ? instrumentFields[symbol] : (instrumentFields[symbol] = new Dictionary<string, string>());
                foreach (string key in missing)
                {
                    string value;
                    known[key] = answers.TryGetValue(key, out value) ? value : "";
                }
                return new Dictionary<string, string>(known);
            }
        }

        /// <summary>
        /// Keeps answers of the quote server for a symbol (the fields given; keys not given are
        /// still asked for).
        /// </summary>
        internal static void SetInstrumentFields(string symbol, Dictionary<string, string> fields)
        {
            lock (instrumentLock)
            {
                instrumentFields[symbol] = new Dictionary<string, string>(fields);
            }
        }

        /// <summary>
        /// Forgets every answer, so the next request asks the server again (the quote server
        /// announces changed instrument information).
        /// </summary>
        internal static void ClearInstrumentFields()
        {
            lock (instrumentLock)
            {
                instrumentFields.Clear();
            }
        }
    }
}
