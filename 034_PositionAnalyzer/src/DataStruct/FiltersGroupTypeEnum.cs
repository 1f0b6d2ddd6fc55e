namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// How the filter tree groups positions: by the option's month or by its expiry date.
    /// </summary>
    public enum FiltersGroupTypeEnum
    {
        SymbolMonth,
        ExpirationDate
    }
}
