namespace PositionModule.Converter
{
    /// <summary>
    /// A price's state as the colour converters read it from the rows' colour fields: 0 level,
    /// 1 up, 2 down (PositionViewData.ColorTrade2/ColorTrade3), 3 and 4 the limit colours.
    /// </summary>
    public enum CriticalPriceQuoteStatus
    {
        Par = 0,
        Up = 1,
        Down = 2,
        Upper = 3,
        Lower = 4,
    }
}
