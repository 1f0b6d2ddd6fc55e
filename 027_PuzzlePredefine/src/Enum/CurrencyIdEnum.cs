/*
 * Currency identifiers numbered without gaps from 0 to 29 in declaration order.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum CurrencyIdEnum
    {
        /// <summary>
        /// TWD is 0, so an uninitialised CurrencyIdEnum reads as TWD, not as a missing currency.
        /// </summary>
        TWD = 0,
        USD = 1,
        JPY = 2,
        HKD = 3,
        CNY = 4,
        THB = 5,
        SGD = 6,
        KRW = 7,
        IDR = 8,
        VND = 9,
        MYR = 10,
        PHP = 11,
        INR = 12,
        AED = 13,
        KWD = 14,
        AUD = 15,
        NZD = 16,
        CAD = 17,
        BRL = 18,
        MXN = 19,
        ARS = 20,
        CLP = 21,
        VEB = 22,
        EUR = 23,
        GBP = 24,
        RUB = 25,
        CHF = 26,
        ZAR = 27,
        SEK = 28,
        XR_CNH = 29
    }
}
