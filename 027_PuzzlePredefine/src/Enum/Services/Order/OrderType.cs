using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Numbers 16 to 19 are unused; spread types start at 20. Keep the explicit values.
    /// </summary>
    public enum OrderType
    {
        //委託價格型態
        Undefined = 0,

        MARKET = 1, // 市價
        LIMIT = 2, // 限價

        //觸發單
        STOP = 3, // 停損(市價)
        STOPLIMIT = 4, // 停損(限價)
        TSTOP = 5, // 移動止損(市價)
        TSTPLMT = 6, // 移動止損(限價)
        MIT = 7, // 市價觸價
        LIT = 8, // 限價觸價
        TLMT = 9, // 停損市價

        //進階委託方式(報價委託型態)
        HIT = 10, // 打價
        JOIN = 11, //  跟價
        DTS = 12, // 價差觸發(市價)
        DTSL = 13, // 價差觸發(限價)
        BE = 14, // 保本價

        //中間價委託
        MID = 15,

        // 進階委託方式(差價組合合約特別委託型態)
        BST = 20, // 間價(階梯)
        BSTL = 21, // 間價(轉限價)
        LVL5MKT = 22, // 第5層內市價
        LVL5MKTL = 23, // 第5層內市價(轉限價)
        MTL = 24, // MTL
        MWP = 25, // MWP

        // Order kinds some parts name that have no code above.
        SyntheticMarket = 26,
        SyntheticLimit = 27,
        MarggingStockAllImmediate = 28,
        私用OCO = 29,
        OTOCO = 30,
        Condition = 31
    }
}
