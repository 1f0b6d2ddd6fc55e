namespace OptionChains
{
    /// <summary>
    /// Direction of a price tick, as the colour codes of Common.getColorType: 0 unchanged, 1 up,
    /// 2 down.
    /// </summary>
    public enum TickUD
    {
        NEUTRAL = 0,
        UP = 1,
        DOWN = 2,
    }
}
