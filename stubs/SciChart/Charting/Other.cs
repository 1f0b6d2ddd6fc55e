// Stands in for the SciChart chart library: annotations, trade-chart panes, viewport managers,
// calendars and coordinate calculators.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum LabelPlacement
    {
        Right,
    }

    /// <summary>An annotation control; raises Selected and Unselected as IsSelected changes.</summary>
    public abstract class AnnotationBase : Control
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(AnnotationBase), new PropertyMetadata(false, OnIsSelectedChanged));

        public event EventHandler Selected;
        public event EventHandler Unselected;

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var annotation = (AnnotationBase)d;
            var handler = (bool)e.NewValue ? annotation.Selected : annotation.Unselected;
            handler?.Invoke(annotation, EventArgs.Empty);
        }
    }
}

namespace SciChart.Charting.Visuals.TradeChart
{
    /// <summary>A pane of a multi-pane chart, as its view model presents it.</summary>
    public interface IChildPane
    {
        string Title { get; set; }
        ICommand ClosePaneCommand { get; set; }
        void ZoomExtents();
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
        void ZoomExtents();
    }

    public class DefaultViewportManager : IViewportManager
    {
        /// <summary>Would fit the surface's axes to its data; nothing is drawn, so nothing changes.</summary>
        public void ZoomExtents()
        {
        }
    }
}

namespace SciChart.Charting.Numerics.Calendars
{
    /// <summary>A calendar that leaves the listed times, weekdays and dates off a date axis.</summary>
    public abstract class DiscontinuousDateTimeCalendarBase
    {
        protected DiscontinuousDateTimeCalendarBase()
        {
            SkipDayTimeRange = new List<TimeSpanRange>();
            SkipDaysInWeek = new List<DayOfWeek>();
            SkipDates = new List<DateTime>();
        }

        public IList<TimeSpanRange> SkipDayTimeRange { get; private set; }
        public IList<DayOfWeek> SkipDaysInWeek { get; private set; }
        public IList<DateTime> SkipDates { get; private set; }
    }
}

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    /// <summary>Maps pixel positions on an axis to data values.</summary>
    public interface ICoordinateCalculator<T>
    {
        T GetDataValue(double pixelCoordinate);
    }

    /// <summary>The calculator of a category axis: pixels map to point indexes.</summary>
    public interface ICategoryCoordinateCalculator<TX> : ICoordinateCalculator<double>
    {
    }
}
