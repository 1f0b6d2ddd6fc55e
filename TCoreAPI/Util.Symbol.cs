using System;
using System.Collections.Generic;

namespace TCoreAPI
{
    /// <summary>
    /// Symbol codes, as the callers read them:
    ///   stock            TC.S.&lt;exchange&gt;.&lt;code&gt;                       TC.S.SSE.600000
    ///   future           TC.F.&lt;exchange&gt;.&lt;product&gt;.&lt;month&gt;            TC.F.CFFEX.IF.201909
    ///   most traded      TC.F.&lt;exchange&gt;.&lt;product&gt;.HOT (HOT2)           TC.F.CFFEX.IF.HOT
    ///   option           TC.O.&lt;exchange&gt;.&lt;product&gt;.&lt;month&gt;.&lt;C|P&gt;.&lt;strike&gt;  TC.O.SSE.510050.202011.P.3
    ///   calendar spread  TC.F2.&lt;exchange&gt;.&lt;product&gt;.&lt;month&gt;^&lt;month&gt;  (O2 for options)
    ///   future/option    TC.FO.&lt;exchange&gt;.&lt;product&gt;... ^ &lt;other leg's tail&gt;
    ///   user spread      TC.SP.&lt;...&gt;
    /// The month is yyyyMM; a strike is the plain price text.
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// One symbol code split into its fields. Kind is the second field ("S", "F", "O", "F2",
        /// "O2", "FO", "SP", ...); fields the code does not have are "".
        /// </summary>
        internal sealed class SymbolCode
        {
            public string Kind = "";
            public string Exchange = "";
            public string Product = "";
            public string Month = "";
            public string CallPut = "";
            public string Strike = "";
            /// <summary>Everything after the exchange, e.g. "IF.201909" or "510050.202011.P.3".</summary>
            public string Tail = "";

            /// <summary>
            /// Splits a "TC." code; null for anything that is not one (too few fields, another
            /// prefix, an empty field before the tail).
            /// </summary>
            public static SymbolCode Parse(string symbol)
            {
                if (string.IsNullOrEmpty(symbol) || !symbol.StartsWith("TC."))
                {
                    return null;
                }
                string[] parts = symbol.Split('.');
                if (parts.Length < 4 || parts[1] == "" || parts[2] == "" || parts[3] == "")
                {
                    return null;
                }
                SymbolCode code = new SymbolCode();
                code.Kind = parts[1];
                code.Exchange = parts[2];
                code.Product = parts[3];
                code.Tail = string.Join(".", parts, 3, parts.Length - 3);
                if (parts.Length > 4)
                {
                    code.Month = parts[4];
                }
                if (code.Kind == "O" && parts.Length > 6 && (parts[5] == "C" || parts[5] == "P"))
                {
                    code.CallPut = parts[5];
                    // A strike with a decimal point ("3.1") was split with it.
                    code.Strike = string.Join(".", parts, 6, parts.Length - 6);
                }
                return code;
            }

            public bool IsOption { get { return CallPut != ""; } }

        }

        /// <summary>
        /// Start of every option code ("TC.O."). The same for the per-fill (jalrelor "1") and
        /// the summed report views.
        /// </summary>
        public static string get_TC_O(string jalrelor)
        {
            return "TC.O.";
        }

        /// <summary>
        /// Short product text of a symbol: the code after its exchange, e.g. "IF.201909" for
        /// TC.F.CFFEX.IF.201909 and "510050.202011.P.3" for TC.O.SSE.510050.202011.P.3. "" for a
        /// text that is not a symbol code, so callers fall back to their own text.
        /// </summary>
        public static string GetProductShowName(string symbol)
        {
            SymbolCode code = SymbolCode.Parse(symbol);
            return code == null ? "" : code.Tail;
        }

        /// <summary>
        /// Product text with the exchange in front, e.g. "CFFEX.IF.201909" (for logs).
        /// </summary>
        public static string GetProductShowName2(string symbol)
        {
            SymbolCode code = SymbolCode.Parse(symbol);
            return code == null ? "" : code.Exchange + "." + code.Tail;
        }

        /// <summary>
        /// Product text of a price-adjusted option: its strike carries the adjustment suffix
        /// ("510050.202011.P.3A"), as the option sheets show adjusted strikes. Other symbols, and
        /// an empty suffix, give GetProductShowName.
        /// </summary>
        public static string GetProductShowNameWithSetPRIADJ(string symbol, string setPRIADJ)
        {
            SymbolCode code = SymbolCode.Parse(symbol);
            if (code == null)
            {
                return "";
            }
            if (string.IsNullOrEmpty(setPRIADJ) || !code.IsOption || code.Strike.EndsWith(setPRIADJ))
            {
                return code.Tail;
            }
            return code.Tail + setPRIADJ;
        }

        /// <summary>
        /// Underlying symbol of an option as the quote server names it; "" when it has none.
        /// </summary>
        public static string GetUnderlying(this string symbol)
        {
            return GetInstrumentInfo(symbol).Underlying ?? "";
        }

        /// <summary>
        /// Future that an option's greeks are priced against; "" when it has none.
        /// </summary>
        public static string GetUnderlying_F(this string symbol)
        {
            return GetInstrumentInfo(symbol).Underlying_F ?? "";
        }

        /// <summary>
        /// Bond type of a stock-exchange symbol from its instrument information: "0" a corporate
        /// bond, "1" a government bond or repo; "" for shares, warrants and every non "TC.S."
        /// symbol.
        /// </summary>
        public static string GetBondsType(string symbol)
        {
            if (symbol == null || !symbol.StartsWith("TC.S."))
            {
                return "";
            }
            return GetSingleInstrumentInfo("BondsType", symbol);
        }

        /// <summary>
        /// Lot size of a bond buy (its instrument BUnit); 1 when the server gives none.
        /// </summary>
        public static int GetBondsLongTradingUnit(string symbol)
        {
            return Unit(GetInstrumentInfo(symbol).BUnit);
        }

        /// <summary>
        /// Lot size of a bond sell (its instrument SUnit); 1 when the server gives none.
        /// </summary>
        public static int GetBondsShortTradingUnit(string symbol)
        {
            return Unit(GetInstrumentInfo(symbol).SUnit);
        }

        static int Unit(string text)
        {
            int unit;
            return int.TryParse(text, out unit) && unit > 0 ? unit : 1;
        }
    }
}
