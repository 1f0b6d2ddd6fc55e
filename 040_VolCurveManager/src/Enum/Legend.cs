namespace VolCurveManager.Enum
{
    /// <summary>
    /// The curves of the IV-by-strike chart for the selected month: the settlement, historical and
    /// user curves, and the bid, sell and mid IV.
    /// </summary>
    public enum Legend
    {
        Settle,
        Historical,
        User,
        BIV,
        SIV,
        MIV
    }
}
