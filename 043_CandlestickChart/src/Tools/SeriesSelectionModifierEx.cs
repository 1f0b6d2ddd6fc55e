using System.Linq;
using System.Windows;

using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Extensions;
using SciChart.Charting.HitTest;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace CandlestickChart.Tools
{
    /// <summary>
    /// Overrides the <see cref="SeriesSelectionModifierBase{T}"/> to stop slave/grouped charts from handling selection
    /// </summary>
    public class SeriesSelectionModifierEx : SeriesSelectionModifier
    {

        /// <summary>
        /// Left empty so that a click on a linked pane does not select series in this pane.
        /// Selection happens only in the pane that was clicked.
        /// </summary>
        protected override void HandleSlaveMouseEvent(Point mousePoint)
        { //消除联动
        }
    }
}
