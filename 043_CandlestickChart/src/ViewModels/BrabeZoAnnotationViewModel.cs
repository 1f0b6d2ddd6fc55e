using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;

namespace CandlestickChart.ViewModels
{
    /// <summary>
    /// A trading annotation the user draws on a pane. Annotation is the annotation control that
    /// shows it, whose selection the pane follows.
    /// </summary>
    public class BrabeZoAnnotationViewModel : TradingAnnotationViewModel
    {
        public object Annotation { get; set; }
    }
}
