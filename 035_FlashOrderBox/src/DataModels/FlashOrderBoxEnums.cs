namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// Colours of the ladder's depth and order cells. The values are ForegroundConverter's codes,
    /// so a cell bound through the converter shows the colour the name says.
    /// </summary>
    public enum CellColorChangeEnum
    {
        Red = 1,
        Green = 3,
        DarkGray = 5,
        DarkGreenInWhite = 11,
        DarkRedInWhite = 12,
        DarkGreen = 11,
        DarkRed = 12,
        NoHighlightGreen = 15,
        NoHighlightRed = 15,
        LightGreen = 17,
        LightRed = 17,
        HighlightRed = 18,
        HighlightGreen = 19,
        Gray = 42
    }

    /// <summary>Row colours a reset ladder starts from (ForegroundConverter's codes).</summary>
    public enum ColorNameIndex
    {
        clNone = 0,
        clBackNormal = 42
    }

    /// <summary>
    /// The ladder's order kinds; the values are the order service's OrderType codes (1 market,
    /// 2 limit, 3 stop, 4 stop limit, 5 and 6 trailing stops, 9 trailing limit). CLOSE is no order
    /// kind of its own.
    /// </summary>
    public enum OrderTypeVM
    {
        CLOSE = 0,
        MKT = 1,
        LMT = 2,
        STOP = 3,
        STPLMT = 4,
        TSTOP = 5,
        TSTPLMT = 6,
        TRAILING = 9
    }

    /// <summary>Price kind of a one-click order; a limit order is order type 2.</summary>
    public enum PriceType
    {
        LimitPrice = 2
    }

    /// <summary>Trailing kinds, as combobox_trailing's tags: 0 the stop, 1 the limit, 2 both.</summary>
    public enum Trailing
    {
        Amount = 0,
        Limit = 1,
        BothAmount = 2
    }

    /// <summary>Which price triggers a stop: last, middle or high side of the book.</summary>
    public enum StopPriceTypeVM
    {
        TRIGGER_L = 0,
        TRIGGER_M = 1,
        TRIGGER_H = 2
    }

    /// <summary>Sliced order kinds; 0 (none) is an order's own default.</summary>
    public enum SlicedTypeEnum
    {
        Auto = 1,
        Iceberg = 2
    }

    /// <summary>Order group kinds; OCO orders share one group ID.</summary>
    public enum GrpType
    {
        OCOGrp = 1
    }

    /// <summary>
    /// Position effect codes, as combobox_PositionEffect's tags: 0 open, 1 close, 2 close today,
    /// 3 close yesterday, 4 open or close, 5 close then open, 401 automatic (close what is held,
    /// else open).
    /// </summary>
    public enum PositionEffect
    {
        Open = 0,
        Close = 1,
        CloseToday = 2,
        CloseYesterday = 3,
        OpenClose = 4,
        CloseOpen = 5,
        AutoOrManual = 401
    }

    /// <summary>Order sides as reports carry them (ExecutionReport.Side): 1 buy, 2 sell.</summary>
    public enum SideEnum
    {
        Buy = 1,
        Sell = 2
    }

    public static class CommonData
    {
        /// <summary>Order sides as NewOrder takes them: 1 buy, 2 sell.</summary>
        public enum Side
        {
            Buy = 1,
            Sell = 2
        }
    }
}
