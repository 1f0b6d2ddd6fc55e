namespace CandlestickChart.Enums
{
    public enum PeriodModeEnum
    {
        /// <summary>
        /// Values are bar lengths in seconds; None is 0.
        /// </summary>
        None = 0,
        OneMinute = 60
    }
}
