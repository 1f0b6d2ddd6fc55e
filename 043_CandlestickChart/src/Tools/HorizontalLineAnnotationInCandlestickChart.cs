/*
 * View model for a horizontal line preset as a visible, non-editable, full-width dashed black line
 * with a size-12 label placed right, plus a property for the series it goes with.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;

namespace CandlestickChart.Tools
{
    public class HorizontalLineAnnotationInCandlestickChart : HorizontalLineAnnotationViewModel
    {
        public IRenderableSeriesViewModel Series { get; set; }

        public HorizontalLineAnnotationInCandlestickChart()
        {
            this.ShowLabel = true;
            this.IsEditable = false;
            this.IsHidden = false;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.FontSize = 12;
            this.StrokeThickness = 1;
            this.Foreground = new SolidColorBrush(Colors.Black);
            this.LabelPlacement = LabelPlacement.Right;
            // Dash pattern in stroke-thickness units: 2 drawn, 6 blank.
            this.StrokeDashArray = new DoubleCollection() { 2, 6 };
        }
    }

}
