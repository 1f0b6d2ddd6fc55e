// Stands in for the SciChart chart library: renderable series, point markers and palette
// providers. Series are plain controls holding their data series and settings; nothing is
// drawn, so a hit test never finds a point.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.HitTest;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeriesBase
    {
        bool IsVisible { get; set; }
    }

    public interface IRenderableSeries : IRenderableSeriesBase
    {
        IDataSeries DataSeries { get; set; }
        /// <summary>The point drawn nearest to a pixel position.</summary>
        HitTestInfo HitTest(Point rawPoint, bool interpolate);
        SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo);
    }

    /// <summary>What a hit test found: nothing (IsHit false, no values), or a point of the series.</summary>
    public class HitTestInfo
    {
        public bool IsHit { get; set; }
        public int DataSeriesIndex { get; set; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
    }

    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            "DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries));
        public static readonly new DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            "IsVisible", typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Color), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(int), typeof(BaseRenderableSeries), new PropertyMetadata(1));
        public static readonly DependencyProperty PointMarkerProperty = DependencyProperty.Register(
            "PointMarker", typeof(BasePointMarker), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries { get { return (IDataSeries)GetValue(DataSeriesProperty); } set { SetValue(DataSeriesProperty, value); } }
        public new bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public Color Stroke { get { return (Color)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public int StrokeThickness { get { return (int)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public BasePointMarker PointMarker { get { return (BasePointMarker)GetValue(PointMarkerProperty); } set { SetValue(PointMarkerProperty, value); } }

        public HitTestInfo HitTest(Point rawPoint, bool interpolate)
        {
            return HitTester.Miss();
        }

        public SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo)
        {
            return new SeriesInfo(this, hitTestInfo);
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }
}

namespace SciChart.Charting.HitTest
{
    internal static class HitTester
    {
        /// <summary>No point is drawn anywhere, so every hit test misses.</summary>
        internal static HitTestInfo Miss()
        {
            return new HitTestInfo { IsHit = false, DataSeriesIndex = -1 };
        }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public abstract class BasePointMarker : Control
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Color), typeof(BasePointMarker));
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Color), typeof(BasePointMarker));

        public Color Stroke { get { return (Color)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public Color Fill { get { return (Color)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }

    /// <summary>A marker drawn from a control template.</summary>
    public class SpritePointMarker : BasePointMarker
    {
        public static readonly DependencyProperty PointMarkerTemplateProperty = DependencyProperty.Register(
            "PointMarkerTemplate", typeof(ControlTemplate), typeof(SpritePointMarker));

        public ControlTemplate PointMarkerTemplate { get { return (ControlTemplate)GetValue(PointMarkerTemplateProperty); } set { SetValue(PointMarkerTemplateProperty, value); } }
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    /// <summary>Colours single points of a series as it is drawn.</summary>
    public interface IPaletteProvider
    {
        void OnBeginSeriesDraw(IRenderableSeries rSeries);
    }

    public interface IStrokePaletteProvider : IPaletteProvider
    {
        /// <summary>The stroke of the point at index, or null for the series' own.</summary>
        Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }

    public interface IFillPaletteProvider : IPaletteProvider
    {
        /// <summary>The fill of the point at index, or null for the series' own.</summary>
        Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }
}
