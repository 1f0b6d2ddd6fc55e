namespace CandlestickChart.Models
{
    /// <summary>
    /// A series of a pane, kept by name in the pane's SeriesInfos.
    /// </summary>
    public class SeriesModel
    {
    }
}
