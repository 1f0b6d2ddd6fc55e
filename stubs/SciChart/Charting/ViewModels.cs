// Stands in for the SciChart chart library: series and annotation view models
// (SciChart.Charting.Model.ChartSeries and the trading-annotation view models). They hold the
// settings they are given; nothing is drawn from them.
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>Anything on a chart that can be selected: a series or an annotation.</summary>
    public interface ISciChartElementViewModel
    {
    }

    public interface IRenderableSeriesViewModel : ISciChartElementViewModel
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
        bool IsSelected { get; set; }
        Color? Stroke { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : IRenderableSeriesViewModel
    {
        private bool _isSelected;

        protected BaseRenderableSeriesViewModel()
        {
            IsVisible = true;
            Opacity = 1;
            StrokeThickness = 1;
            AntiAliasing = true;
        }

        /// <summary>Raised when IsSelected changes.</summary>
        public event EventHandler SelectionChanged;

        public IDataSeries DataSeries { get; set; }
        public bool IsVisible { get; set; }
        public Color? Stroke { get; set; }
        public int StrokeThickness { get; set; }
        public double Opacity { get; set; }
        public bool AntiAliasing { get; set; }
        public IPaletteProvider PaletteProvider { get; set; }
        public BasePointMarker PointMarker { get; set; }
        /// <summary>Key of the style a view applies to the series it makes from this view model.</summary>
        public string StyleKey { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class MountainRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Brush Fill { get; set; }
        public double ZeroLineY { get; set; }
    }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class CandlestickRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class OhlcRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public interface IAnnotationViewModel : ISciChartElementViewModel
    {
        IComparable Y1 { get; set; }
        bool IsEditable { get; set; }
        bool CanEditText { get; set; }
        bool IsSelected { get; set; }
    }

    public abstract class BaseAnnotationViewModel : IAnnotationViewModel
    {
        public IComparable Y1 { get; set; }
        public bool IsEditable { get; set; }
        public bool CanEditText { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHidden { get; set; }
        public Color? Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public double FontSize { get; set; }
    }

    /// <summary>A marker on the Y axis at Y1.</summary>
    public class AxisMarkerAnnotationViewModel : BaseAnnotationViewModel
    {
    }

    /// <summary>A horizontal line at Y1.</summary>
    public class HorizontalLineAnnotationViewModel : BaseAnnotationViewModel
    {
        public bool ShowLabel { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
    }
}

namespace SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels
{
    /// <summary>Base of the annotations a user draws with the trading tools.</summary>
    public abstract class TradingAnnotationViewModel : SciChart.Charting.Model.ChartSeries.BaseAnnotationViewModel
    {
    }
}
