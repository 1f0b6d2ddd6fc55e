using CandlestickChart.Tools;

namespace QuikVol.Tools
{
    /// <summary>
    /// The line at a series' newest value, labelled on the right: the candlestick chart's
    /// last-price line (043), in the series' colour.
    /// </summary>
    public class HorizontalLineAnnotationInQuikVok : HorizontalLineAnnotationInCandlestickChart
    {
    }
}
