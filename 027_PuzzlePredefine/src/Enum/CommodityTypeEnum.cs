/*
 * Commodity kinds from Stock through Custom; Stock is 0, so default(CommodityTypeEnum) is Stock,
 * while the member named NULL is 13.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum CommodityTypeEnum
    {
        Stock = 0,
        Warrant = 1,
        Convertible = 2,
        ETF = 3,
        Futures = 4,
        FuturesSpread = 5,
        Call = 6,
        Put = 7,
        OptionCombo = 8,
        DepositReceipt = 9,
        Index = 10,
        Cash = 11,
        Custom = 12,
        NULL = 13
    }
}
