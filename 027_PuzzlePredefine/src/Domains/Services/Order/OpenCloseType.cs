namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// None is the default 0.
    /// </summary>
    public enum OpenCloseType
    {
        None = 0,
        Open = 1,
        Close = 2,
        Auto = 3,
        CoveredFlag_Open = 4,
        CoveredFlag_Close = 5,
        Auto2 = 6,
        Rolled = 7,
        DayTradeOpen = 8
    }
}
