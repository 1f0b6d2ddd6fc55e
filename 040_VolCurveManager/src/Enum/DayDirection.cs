namespace VolCurveManager.Enum
{
    /// <summary>Which way GetTradingDate steps to the next trading day.</summary>
    public enum DayDirection
    {
        Add,
        Subtract
    }
}
