/*
 * Splits a dot-separated symbol string into a TCoreSymbolInfo, one property per position.
 */
using PositionAnalyzer.DataStruct;
using System;

namespace PositionAnalyzer.Utility
{
    /// <summary>
    /// Static helpers shared across the analyzer. Public: the parts that repeat ParseTCoreSymbol
    /// and TCoreSymbolInfo (046, 040) use this copy.
    /// </summary>
    public class GlobalFunction
    {
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            // Null or empty input gives null instead of an empty object.
            if (string.IsNullOrEmpty(strSymbol))
            {
                return null;
            }

            TCoreSymbolInfo symbolInfo = new TCoreSymbolInfo();

            // Segment 0 is not stored; segments 1 to 5 fill Type, Exchange, Variety, Month and
            // CallPut, and a shorter string leaves the later properties null.
            string[] symbolInfoList = strSymbol.Split('.');
            if (symbolInfoList.Length > 1) symbolInfo.Type = symbolInfoList[1];
            if (symbolInfoList.Length > 2) symbolInfo.Exchange = symbolInfoList[2];
            if (symbolInfoList.Length > 3) symbolInfo.Variety = symbolInfoList[3];
            if (symbolInfoList.Length > 4) symbolInfo.Month = symbolInfoList[4];
            if (symbolInfoList.Length > 5) symbolInfo.CallPut = symbolInfoList[5];
            if (symbolInfoList.Length > 6)
            {
                // Strike is the rest of the string after ".C." or ".P.", so a strike containing
                // dots stays whole: for "a.b.c.d.e.C.12.5", the match at ".C.12" plus 3 gives
                // "12.5".
                int startIndex = strSymbol.IndexOf($".C.{symbolInfoList[6]}");
                if (startIndex == -1)
                {
                    startIndex = strSymbol.IndexOf($".P.{symbolInfoList[6]}");
                }
                startIndex += 3;
                symbolInfo.Strike = strSymbol.Substring(startIndex);
            }

            return symbolInfo;
        }
    }
}
