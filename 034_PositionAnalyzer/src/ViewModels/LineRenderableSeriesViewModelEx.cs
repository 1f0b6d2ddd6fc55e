using SciChart.Charting.Model.ChartSeries;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// The analyzer's line series (one per PNL or Greeks row), styled by StyleKey.
    /// </summary>
    public class LineRenderableSeriesViewModelEx : LineRenderableSeriesViewModel
    {
    }
}
