namespace CandlestickChart.Enums
{
    public enum SeriesTypeEnum
    {
        /// <summary>
        /// How the price pane draws the bars; the value is also the index of the choice.
        /// </summary>
        None,
        OHLC,
        Candlestick,
        Line,
        Mountain,
        Column
    }
}
