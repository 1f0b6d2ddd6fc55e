/*
 * Splits a dot-separated symbol string into a TCoreSymbolInfo, filling each field only when that
 * many parts exist.
 */
using OptionsMatrix.DataStruct;
using System;

namespace OptionsMatrix.Tool
{
    public class GlobalFunction
    {
        /// <summary>
        /// Returns null for null or empty input; part 0 is skipped and parts 1 to 5 go to Type,
        /// Exchange, Variety, Month and CallPut.
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(String strSymbol)
        {
            if (String.IsNullOrEmpty(strSymbol))
                return null;
                TCoreSymbolInfo info = new TCoreSymbolInfo();
            String[] strFields = strSymbol.Split(new char[] { '.' });

            if (strFields.Length > 1)
                info.Type = strFields[1];
            if (strFields.Length > 2)
                info.Exchange = strFields[2];
            if (strFields.Length > 3)
                info.Variety = strFields[3];
            if (strFields.Length > 4)
                info.Month = strFields[4];
            if (strFields.Length > 5)
                info.CallPut = strFields[5];
            // The strike is everything after the call/put letter, so dots inside it are kept: for
            // "A.B.X.Y.M.C.2.5", field 6 is "2", ".C.2" is found, and skipping its three-character
            // ".C." prefix gives Strike "2.5".
            if (strFields.Length > 6)
            {
                int index = strSymbol.IndexOf(String.Format(".C.{0}", strFields[6]));
                if (index == -1)
                    index = strSymbol.IndexOf(String.Format(".P.{0}", strFields[6]));
                index = index + 3;
                info.Strike = strSymbol.Substring(index);
            }
            return info;
        }
    }
}
