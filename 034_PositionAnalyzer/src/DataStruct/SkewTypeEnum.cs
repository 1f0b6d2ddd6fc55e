namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// Dynamic fetches each symbol's implied volatility for the query; Static leaves it to the
    /// Greeks service (iv -1).
    /// </summary>
    public enum SkewTypeEnum
    {
        Static,
        Dynamic
    }
}
