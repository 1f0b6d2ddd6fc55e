namespace VolatilityTrend
{
    /// <summary>
    /// The index MainControl's VolatilityTrend_ShowWindow and VolatilityTrend_ChangeMonth take for
    /// the calendar spread (a pair of months); the single month is 3.
    /// </summary>
    public enum WindowMode
    {
        Calendarspread = 4,
    }
}
