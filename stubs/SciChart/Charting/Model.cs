// Stands in for the SciChart chart library: the wheel action, axis collections, the series info a
// hit test gives, and commands.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting
{
    /// <summary>What a mouse-wheel modifier does with the wheel.</summary>
    public enum ActionType
    {
        Zoom,
        Pan,
    }
}

namespace SciChart.Charting.Model
{
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}

namespace SciChart.Charting.Model.ChartData
{
    /// <summary>The point of a series that a hit test found (values are null when nothing was hit).</summary>
    public class SeriesInfo
    {
        public SeriesInfo(IRenderableSeries renderableSeries, HitTestInfo hitTestInfo)
        {
            RenderableSeries = renderableSeries;
            XValue = hitTestInfo.XValue;
            YValue = hitTestInfo.YValue;
        }

        public IRenderableSeries RenderableSeries { get; private set; }
        public IComparable XValue { get; private set; }
        public IComparable YValue { get; private set; }
    }
}

namespace SciChart.Charting.Common.Helpers
{
    /// <summary>A command that runs an action with its parameter cast to T.</summary>
    public class ActionCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public ActionCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
