/*
 * Plain holder of the ATM-IV chart's settings and bound collections. Its auto-properties raise no
 * change notification, so a binding does not see a replaced value unless the owner signals it.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using VolCurveManager.Provider;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Models
{
    /// <summary>
    /// The ATM-IV trend chart: its period in seconds, display modes, the visible index range and
    /// what it draws.
    /// </summary>
    public class ATMVolatilityGraph
    {
        public int ChartPeriod { get; set; }
        public bool ShowEmptyData { get; set; }
        public bool IsPercentageMode { get; set; }
        public bool IsOneDayMode { get; set; }
        public bool IsLoading { get; set; }
        /// <summary>
        /// Counted in data-point indices rather than times, because the category date-time X axis
        /// places points by index.
        /// </summary>
        public IndexRange VisibleRange { get; set; }
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries { get; set; }
        public ObservableCollection<ChartLineControlViewModel> SelectorItem { get; set; }
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }
        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider { get; set; }
        public LabelProviderBase YAxisLabelProvider { get; set; }
    }
}
