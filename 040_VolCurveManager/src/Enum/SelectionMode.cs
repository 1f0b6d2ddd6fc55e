namespace VolCurveManager.Enum
{
    /// <summary>What a ChartHistoryUpdateArgs asks for: the months as they are (None) or a moment of the ATM chart (Time).</summary>
    public enum SelectionMode
    {
        None,
        Time
    }
}
