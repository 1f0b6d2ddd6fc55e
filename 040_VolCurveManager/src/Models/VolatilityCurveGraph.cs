/*
 * Groups what the IV-by-strike chart binds to: the line series, the selector items, the axis
 * markers and the strike label provider. Adding or removing items is announced, but replacing a
 * whole collection is not, since the class raises no change events.
 */
using OptionSkew.Provider;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.ObjectModel;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    /// <summary>The IV-by-strike chart: its series, line list, axis markers and strike labels.</summary>
    public class VolatilityCurveGraph
    {
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }
        public StrikeAxisLabelProvider StrikeAxisLabelProvider { get; set; }
    }
}
