namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// What the chart draws: the PNL rows or the Greeks rows of the grid.
    /// </summary>
    public enum ShowTypeEnum
    {
        PNL,
        Greeks
    }
}
