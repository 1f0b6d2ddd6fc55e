namespace APPManager
{
    /// <summary>
    /// Underlying kind of an option family as the Greeks options of the quote-advance client take it
    /// (GetGreeksOptions/SetGreeksOptions symbolType; GreeksSettingPage1 passes the same 1/2/3).
    /// </summary>
    public enum SymbolType
    {
        None = 0,
        Future = 1,
        Stock = 2,
        Index = 3,
    }
}
