namespace QuikVol.Tools
{
    /// <summary>
    /// Labels of QuikVol's time axis: the same as the candlestick chart's (043), whose class
    /// holds the one copy.
    /// </summary>
    public class CategoryDateTimeAxisLabelProvider : CandlestickChart.LabelProviders.CategoryDateTimeAxisLabelProvider
    {
    }
}
