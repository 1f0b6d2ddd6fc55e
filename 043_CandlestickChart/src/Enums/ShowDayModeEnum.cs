namespace CandlestickChart.Enums
{
    public enum ShowDayModeEnum
    {
        /// <summary>
        /// None is -1; ShowOneDay counts one day back from the latest.
        /// </summary>
        None = -1,
        ShowOneDay = 1
    }
}
