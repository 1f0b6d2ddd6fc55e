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
        }

        // Instrument fields per symbol, as the quote server sent them. Only symbols the server
        // answered are kept, so a symbol asked for before the server is up is asked again later.
        static readonly Dictionary<string, Dictionary<string, string>> instrumentFields = new Dictionary<string, Dictionary<string, string>>();
        static readonly object instrumentLock = new object();

        /// <summary>
        /// Instrument information of a symbol from the quote server, kept after the first answer.
        /// An unknown symbol, or one asked for while the server is not reachable, gives an
        /// InstrumentInfo whose fields are all null.
        /// </summary>
        public static InstrumentInfo GetInstrumentInfo(string symbol)
        {
            Dictionary<string, string> fields = GetInstrumentFields(symbol);
            InstrumentInfo info = new InstrumentInfo();
            if (fields == null)
            {
                return info;
            }
            info.Symbol = symbol;
            info.Instrument = Field(fields, "Instrument");
            info.TickSize = Field(fields, "TickSize");
            info.Numerator = Field(fields, "Numerator");
            info.Denominator = Field(fields, "Denominator");
            info.PointValue = Field(fields, "PointValue");
            info.SetPRIADJ = Field(fields, "SetPRIADJ");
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
            return info;
        }

        /// <summary>
        /// One field of a symbol's instrument information by the server's key (a name such as
        /// "SetPRIADJ" or "Underlying.G", or a field number such as "6"); "" when there is none.
        /// </summary>
        public static string GetSingleInstrumentInfo(string key, string symbol)
        {
            Dictionary<string, string> fields = GetInstrumentFields(symbol);
            return (fields == null ? null : Field(fields, key)) ?? "";
        }

        static string Field(Dictionary<string, string> fields, string key)
        {
            string value;
            return key != null && fields.TryGetValue(key, out value) ? value : null;
        }

        static Dictionary<string, string> GetInstrumentFields(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }
            lock (instrumentLock)
            {
                Dictionary<string, string> fields;
                if (instrumentFields.TryGetValue(symbol, out fields))
                {
                    return fields;
                }
            }
            Dictionary<string, string> loaded = QueryInstrumentFields(symbol);
            if (loaded == null || loaded.Count == 0)
            {
                return null;
            }
            SetInstrumentFields(symbol, loaded);
            return loaded;
        }

        /// <summary>
        /// Keeps the fields of a symbol (the quote server's answer).
        /// </summary>
        internal static void SetInstrumentFields(string symbol, Dictionary<string, string> fields)
        {
            lock (instrumentLock)
            {
                instrumentFields[symbol] = fields;
            }
        }

        /// <summary>
        /// Forgets every symbol, so the next request asks the server again (the quote server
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
