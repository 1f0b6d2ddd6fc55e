/*
 * Exchange identifiers numbered 1 to 27 after Undefined; the names are exchange codes, used as
 * they stand.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum ExchangesEnum
    {
        /// <summary>
        /// Undefined is 0, so an unset exchange field names no exchange.
        /// </summary>
        Undefined = 0,

        SSE = 1,

        NYMEX = 2,

        COMEX = 3,

        TWF = 4,

        TSE = 5,

        TOCOM = 6,

        SHFE = 7,

        SGXQ = 8,

        SFE = 9,

        OSE = 10,

        NYBOT = 11,

        LME = 12,

        LIFFE = 13,

        INE = 14,

        ICE = 15,

        HKEX = 16,

        EUREX = 17,

        ENXT_PAR = 18,

        DME = 19,

        DCE = 20,

        CZCE = 21,

        CME = 22,

        CFFEX = 23,

        CFE = 24,

        CBOT = 25,

        BMD = 26,

        APEX = 27
    }
}
