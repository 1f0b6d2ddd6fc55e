// Stands in for the SciChart chart library: the attached property that binds a surface's series
// to a collection of series view models (SciChart.Charting.Model.ChartSeries). It holds the
// collection on the surface; nothing is drawn from it.
using System.Windows;

namespace SciChart.Charting.Model.ChartSeries
{
    public static class SeriesBinding
    {
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.RegisterAttached(
            "RenderableSeries", typeof(object), typeof(SeriesBinding));

        public static object GetRenderableSeries(DependencyObject element)
        {
            return element.GetValue(RenderableSeriesProperty);
        }

        public static void SetRenderableSeries(DependencyObject element, object value)
        {
            element.SetValue(RenderableSeriesProperty, value);
        }
    }
}
