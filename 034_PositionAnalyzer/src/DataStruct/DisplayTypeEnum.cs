namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// Which positions are analysed: real ones, simulated ones, both summed, or both apart.
    /// </summary>
    public enum DisplayTypeEnum
    {
        PositionsOnly,
        PositionAndSIMs,
        SIMsOnly,
        PositionVsSIMs
    }
}
