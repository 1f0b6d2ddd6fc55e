// Stands in for the SciChart chart library: the chart surface and chart group
// (SciChart.Charting.Visuals). The surface is a plain control holding its axes, series and
// modifier as logical children, so that they take its DataContext for their bindings; it draws
// nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// Keeps the surface's axes, series and modifier as plain collections and properties: setting
    /// XAxis or YAxis adds, replaces or removes the first item of XAxes or YAxes, and each
    /// collection swap or change moves items into or out of the logical children through
    /// SwapLogicalChild. LogicalChildren lists the X axes, then the Y axes, the series and the
    /// modifier last. Unlike SciChart, its ZoomExtents and GridLinesPanel do no layout.
    /// </summary>
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            "XAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).SetFirstAxis(((SciChartSurface)d).XAxes, (IAxis)e.NewValue)));
        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            "YAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).SetFirstAxis(((SciChartSurface)d).YAxes, (IAxis)e.NewValue)));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(
            "ChartModifier", typeof(ChartModifierBase), typeof(SciChartSurface), new PropertyMetadata(null, (d, e) => ((SciChartSurface)d).SwapLogicalChild(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register(
            "ViewportManager", typeof(IViewportManager), typeof(SciChartSurface));

        private AxisCollection _xAxes;
        private AxisCollection _yAxes;

        public SciChartSurface()
        {
            XAxes = new AxisCollection();
            YAxes = new AxisCollection();
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            RenderableSeries.CollectionChanged += OnChildrenChanged;
        }

        public IAxis XAxis { get { return (IAxis)GetValue(XAxisProperty); } set { SetValue(XAxisProperty, value); } }
        public IAxis YAxis { get { return (IAxis)GetValue(YAxisProperty); } set { SetValue(YAxisProperty, value); } }
        public ChartModifierBase ChartModifier { get { return (ChartModifierBase)GetValue(ChartModifierProperty); } set { SetValue(ChartModifierProperty, value); } }
        public IViewportManager ViewportManager { get { return (IViewportManager)GetValue(ViewportManagerProperty); } set { SetValue(ViewportManagerProperty, value); } }

        /// <summary>All X axes; XAxis is the first.</summary>
        public AxisCollection XAxes
        {
            get { return _xAxes; }
            set { _xAxes = SwapCollection(_xAxes, value); }
        }

        /// <summary>All Y axes; YAxis is the first.</summary>
        public AxisCollection YAxes
        {
            get { return _yAxes; }
            set { _yAxes = SwapCollection(_yAxes, value); }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; private set; }

        /// <summary>The plot area; with nothing drawn around it, that is the whole surface.</summary>
        public UIElement GridLinesPanel
        {
            get { return this; }
        }

        /// <summary>Would fit the axes to the data drawn; nothing is drawn, so nothing changes.</summary>
        public void ZoomExtents()
        {
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                children.AddRange(_xAxes.Cast<object>());
                children.AddRange(_yAxes.Cast<object>());
                children.AddRange(RenderableSeries.Cast<object>());
                if (ChartModifier != null)
                {
                    children.Add(ChartModifier);
                }
                return children.GetEnumerator();
            }
        }

        private void SetFirstAxis(AxisCollection axes, IAxis axis)
        {
            if (axis == null)
            {
                if (axes.Count > 0)
                {
                    axes.RemoveAt(0);
                }
            }
            else if (axes.Count == 0)
            {
                axes.Add(axis);
            }
            else
            {
                axes[0] = axis;
            }
        }

        private AxisCollection SwapCollection(AxisCollection oldAxes, AxisCollection newAxes)
        {
            if (oldAxes != null)
            {
                oldAxes.CollectionChanged -= OnChildrenChanged;
                foreach (object axis in oldAxes)
                {
                    SwapLogicalChild(axis, null);
                }
            }
            if (newAxes != null)
            {
                newAxes.CollectionChanged += OnChildrenChanged;
                foreach (object axis in newAxes)
                {
                    SwapLogicalChild(null, axis);
                }
            }
            return newAxes;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object child in e.OldItems)
                {
                    SwapLogicalChild(child, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object child in e.NewItems)
                {
                    SwapLogicalChild(null, child);
                }
            }
        }

        private void SwapLogicalChild(object oldChild, object newChild)
        {
            if (oldChild != null)
            {
                RemoveLogicalChild(oldChild);
            }
            if (newChild != null)
            {
                AddLogicalChild(newChild);
            }
        }
    }

    /// <summary>Shows one surface per item of its ItemsSource, stacked.</summary>
    public class SciChartGroup : ItemsControl
    {
    }
}
