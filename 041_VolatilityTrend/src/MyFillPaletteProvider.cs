/*
 * Colors each point of an XyzDataSeries<DateTime, double, double> by the sign of its Z value,
 * using the static brushes on ChartGrid. A positive Z gets the up color, a negative Z the down
 * color and zero the par color. The fill brush is built from the same color the stroke returns, so
 * fill and outline of a point match.
 */
using System;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace VolatilityTrend
{
    public class MyFillPaletteProvider : IFillPaletteProvider, IStrokePaletteProvider
    {
        private XyzDataSeries<DateTime, double, double> _theSourceData;

        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            // A series holding any other data series type makes this cast throw.
            _theSourceData = (XyzDataSeries<DateTime, double, double>)series.DataSeries;
        }

        public Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            var fill = OverrideStrokeColor(series, index, metadata);

            if (!fill.HasValue)
                return null;

            // we do not freeze brush for now because of the OutDated issue
            return new SolidColorBrush(fill.Value);
        }

        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            var UP_Ribbion = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
            // The data series is re-read on every call, so stroke coloring works even if
            // OnBeginSeriesDraw was not called first.
            this._theSourceData = (XyzDataSeries<DateTime, double, double>)series.DataSeries;
            int nIndex = index;

            // A NaN Z fails both comparisons and falls to the par color; index must lie within
            // ZValues.
            if (this._theSourceData.ZValues[nIndex] > 0)
            {
                return ChartGrid.brush_up.Color;
            }
            else if (this._theSourceData.ZValues[nIndex] < 0)
            {
                return ChartGrid.brush_down.Color;
            }
            else
            {
                return ChartGrid.brush_par.Color;
            }
        }

    }
}
